/*
 * Supplies read-only display strings for one DSP device, looked up by index in the shared
 * DSPdata.arrDevice table on every read. A negative DeviceID means no device is bound, and each
 * getter then returns "No Device" without touching the table. Nothing is cached, so values follow
 * whatever the table holds when read. Nothing in this class calls OnPropertyChanged.
 */
using SyvoRio.lib;
using System.ComponentModel;
using static SyvoRio.lib.kStruct;


namespace SyvoRio.lib.ViewModels
{
    public class DSPdeviceBlock : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// -1 marks "no device". Any non-negative value is used as an index into DSPdata.arrDevice
        /// without a range check, and the field is public, so it can be changed after construction.
        /// </summary>
        public int DeviceID = -1;
        public string DeviceName
        {
            get
            {
                if (DeviceID < 0) return "No Device";
                return DSPdata.arrDevice[DeviceID].devName;
            }
        }
        public string DeviceIP
        {
            get
            {
                if (DeviceID < 0) return "No Device";
                return DSPdata.arrDevice[DeviceID].devIPstring;
            }
        }
        public string DeviceMAC
        {
            get
            {
                if (DeviceID < 0) return "No Device";
                return DSPdata.arrDevice[DeviceID].devMACstring;
            }
        }
        public string DeviceVersion
        {
            get
            {
                if (DeviceID < 0) return "No Device";
                // ver is a char array; it is turned into a string first and then passed through
                // kStruct.trimChartoString.
                return kStruct.trimChartoString(new string(DSPdata.arrDevice[DeviceID].DeviceDetail.ver));
            }
        }
        public string DeviceModelName
        {
            get
            {
                if (DeviceID < 0) return "No Device";
                return DSPdata.arrDevice[DeviceID].ModelData.ModelName;
            }
        }

        /// <summary>
        /// DevID is stored as given; pass a negative value to make every property report "No
        /// Device".
        /// </summary>
        public DSPdeviceBlock(int DevID)
        {
            DeviceID = DevID;
        }
      
        public void UpdateVU()
        {
        }
    }
}
