/*
 * Exposes one channel's input-source selection for data binding. The header passed to the
 * constructor picks the device or group and the channel. The getter reads input_select from the
 * group's stored parameters when GroupID is above zero, and from the device's otherwise. The
 * setter writes that same slot and then passes the value to ManageDSP.INPUT_SOURCE.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyvoRio.lib
{
    public class Device_Source_DATA : INotifyPropertyChanged
    {
        public int ModelID;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private Byte _SourceSEL;
        public Byte SourceSEL
        {
            get
            {
                // Every read overwrites the backing field from the shared arrays, so what is
                // stored there always wins over the last value set.
                if (modData.GroupID > 0)
                {
                    _SourceSEL = ManageGroup.arrGroupDevice[modData.GroupID].Parameter.input[modData.chindex].input_select;
                }
                else
                {
                    _SourceSEL = DSPdata.arrDevice[modData.DeviceID].Parameter.input[modData.chindex].input_select;
                }
                return _SourceSEL;
            }
            set
            {
                _SourceSEL = value;
                SetSource(value);
            }
        }

        private void SetSource(byte Source)
        {
            if (modData.GroupID > 0)
            {
                ManageGroup.arrGroupDevice[modData.GroupID].Parameter.input[modData.chindex].input_select = Source;
                ManageDSP.INPUT_SOURCE(modData, Source);
            }
            else
            {
                DSPdata.arrDevice[modData.DeviceID].Parameter.input[modData.chindex].input_select = Source;
                ManageDSP.INPUT_SOURCE(modData, Source);
            }
        }

        /// <summary>
        /// Header built from zero for the parameterless constructor, which also leaves ModelID at
        /// 0.
        /// </summary>
        private kStruct.tag_module_header modData = new kStruct.tag_module_header((Byte)0);

        public Device_Source_DATA() { }
        public Device_Source_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            ModelID = DSPdata.GETmodelData(modData).ID;
        }
    }
}
