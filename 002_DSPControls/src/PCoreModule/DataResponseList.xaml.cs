/*
 * Shows the response values of one register of one power-core device as a list of rows. The (id,
 * ArrID) constructor copies each entry of PowerCoreAr[id].ResponseData[ArrID] into ResData, taking
 * its name, value, unit, visibility and number format. The view binds to ResData through
 * DataContext. UpdateValue is called after construction, on each refresh, to re-read the values
 * and format them with each row's resolution string. Only val raises change notices, so the other
 * columns stay as first loaded.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.PCoreModule
{
    /// <summary>
    /// One row of the list. Only val notifies bound views when it changes; the other fields raise
    /// nothing, so changing them later will not update a bound view.
    /// </summary>
    public class PcoreResponseList:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        public string name { get; set; }

        private string _val = "0";
        public string val { get { return _val; } set { _val = value; OnPropertyChanged("val"); } }

        public string unit { get; set; }
        public string enable { get; set; }
        public string resolution { get; set; }

    }

    public partial class DataResponseList : UserControl,INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        ObservableCollection<PcoreResponseList> _ResData = new ObservableCollection<PcoreResponseList>();
        public ObservableCollection<PcoreResponseList> ResData
        {
            get { return _ResData; }
        }

        public int regArrID;

        public string RegName { get; set; } = "";

        public int ResponseCount;
        public int devID = -1;
        public DataResponseList()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Maps a resolution to a .NET format string that UpdateValue applies. ONE keeps one
        /// decimal, so 12.345 shows "12.3". Any unmatched value gives "0", which rounds to a whole
        /// number, so 12.7 shows "13".
        /// </summary>
        private string ResolutionStr(SyvoRio.lib.PowerCoreReslution reso)
        {
            if(reso == SyvoRio.lib.PowerCoreReslution.ONE)
                return "0.0";
            if (reso == SyvoRio.lib.PowerCoreReslution.TWO)
                return "0.01";
            if (reso == SyvoRio.lib.PowerCoreReslution.THREE)
                return "0.001";
            return "0";
        }
        public DataResponseList(int id, int ArrID)
        {
            devID = id;
            regArrID = ArrID;
            ResponseCount = SyvoRio.lib.PowerCore.PowerCoreAr[devID].ResponseData[regArrID].ResDataCount;
            RegName = SyvoRio.lib.PowerCore.PowerCoreAr[devID].ModbusRegister[regArrID].RegisterName;
            _ResData.Clear();
            for (int i=0;i< ResponseCount; i++)
            {
                // Entries with visible 0 get enable "0"; every other value gives "1".
                string vis = "1";
                if (SyvoRio.lib.PowerCore.PowerCoreAr[devID].ResponseData[regArrID].ResponseData[i].visible == 0)
                    vis = "0";
                // Initial values use plain ToString, so they show full precision until UpdateValue
                // applies the resolution format.
                _ResData.Add(new PcoreResponseList
                {
                    name = SyvoRio.lib.PowerCore.PowerCoreAr[devID].ResponseData[regArrID].ResponseData[i].Name,
                    val = SyvoRio.lib.PowerCore.PowerCoreAr[devID].ResponseData[regArrID].ResponseData[i].Value.ToString(),
                    unit = SyvoRio.lib.PowerCore.PowerCoreAr[devID].ResponseData[regArrID].ResponseData[i].Unit.ToString(),
                    enable = vis,
                    resolution = ResolutionStr(SyvoRio.lib.PowerCore.PowerCoreAr[devID].ResponseData[regArrID].ResponseData[i].Reslution)
                });
            }
            // DataContext is set before InitializeComponent so bindings created while the XAML
            // loads already resolve to this instance and its filled ResData.
            this.DataContext = this;
            InitializeComponent();
        }
        public void UpdateValue()
        {
            // Rows are matched to source entries by index, so ResData must still hold
            // ResponseCount rows in source order. Each val assignment raises PropertyChanged and
            // refreshes its bound cell.
            for (int i = 0; i < ResponseCount; i++)
            {
                double val = SyvoRio.lib.PowerCore.PowerCoreAr[devID].ResponseData[regArrID].ResponseData[i].Value;
                _ResData[i].val = val.ToString(_ResData[i].resolution);
            }
        }
    }
}
