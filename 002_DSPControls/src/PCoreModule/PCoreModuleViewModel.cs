using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DSP.Controls.PCoreModule
{
    /// <summary>
    /// Data of one PowerCore module tile: its name, its Modbus model and the new-data indicator.
    /// </summary>
    public class PCoreModuleViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private int devID = -1;
        public string DeviceName { get; private set; } = "";
        public string ModelName { get; private set; } = "";
        public bool IsBlink { get; private set; }

        public PCoreModuleViewModel()
        {
        }

        public PCoreModuleViewModel(int id)
        {
            devID = id;
            UpdateModuleData();
        }

        public void Blink(bool state)
        {
            if (IsBlink == state)
                return;
            IsBlink = state;
            OnPropertyChanged("IsBlink");
        }

        /// <summary>
        /// Reads the name and model again, e.g. after the setting window changed the model.
        /// </summary>
        public void UpdateModuleData()
        {
            if (devID < 0)
                return;
            DeviceName = SyvoRio.lib.PowerCore.arrPowerCore[devID].devName;
            ModelName = SyvoRio.lib.PowerCore.PowerCoreAr[devID].ModbusModel.DeviceName;
            OnPropertyChanged("DeviceName");
            OnPropertyChanged("ModelName");
        }
    }
}
