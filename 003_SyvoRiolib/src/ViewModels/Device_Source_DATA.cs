/*
 * Keeps an input channel's source selection in shared state and forwards changes to ManageDSP. The
 * header's GroupID picks the table: a value above zero uses ManageGroup.arrGroupDevice at that
 * GroupID, and otherwise DSPdata.arrDevice at DeviceID. In both cases chindex picks the input
 * channel. Reading SourceSEL fetches input_select from that table each time, while writing stores
 * it there and then passes the header and new value to ManageDSP.INPUT_SOURCE.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyvoRio.lib.ViewModels
{
    public class Device_Source_DATA : INotifyPropertyChanged
    {
        public int ModelID;
        kStruct.tag_module_header modData = new kStruct.tag_module_header(0);

        byte _SourceSEL;

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public byte SourceSEL
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    // The backing field is refreshed on every read, so a change made elsewhere in
                    // the shared table shows up here.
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
                // SetSource writes the table first, so ManageDSP.INPUT_SOURCE runs after the
                // stored value has changed; no PropertyChanged event is raised.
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

        
        public Device_Source_DATA()
        {
        }
        /// <summary>
        /// ModelID is looked up once here; the parameterless constructor leaves it 0 and modData as
        /// a header built from 0.
        /// </summary>
        public Device_Source_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            ModelID = SyvoRio.lib.DSPdata.GETmodelData(modData).ID;
        }
    }
}
