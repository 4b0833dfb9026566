/*
 * Wraps one module header for data binding. The constructor gets the channel link from ManageDSP,
 * builds the EQ data, then adds one section entry per EQ band. ButtonContext returns one of two
 * strings chosen by the bypass flag.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib.ViewModels
{
    public class PEQ_DATA_VIEW : INotifyPropertyChanged
    {
        public int[] chLink;
        EQ_DATA eqData;

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        public ObservableCollection<EQ_Section_DATA> Section_Data
        {
            get;
            set;
        }

        public string ButtonContext
        {
            get
            {
                // Only an EQbypass of 0 gives "eq_off_small"; any other value gives "eq_on_small".
                if (eqData.EQbypass == 0) return "eq_off_small";
                else return "eq_on_small";
            }
        }

        tag_module_header modData = new((byte)0);

        public PEQ_DATA_VIEW(tag_module_header hdr)
        {
            modData = hdr;

            chLink = ManageDSP.GetChannelLink(modData);
            eqData = new(modData);

            this.Section_Data = new();

            // eqData has to exist before this loop because eqBandNum sets the number of sections;
            // zero bands leaves Section_Data empty.
            for (int i = 0; i < eqData.eqBandNum; i++)
            {
                this.Section_Data.Add(new(modData, i));
            }
        }
    }
}
