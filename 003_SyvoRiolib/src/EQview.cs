/*
 * Wraps one module header as a bindable object: the constructor derives the channel link and EQ
 * data from the header, then builds one section entry per band, and ButtonContext maps the bypass
 * flag to a resource key.
 */
using SyvoRio.lib.ViewModels;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyvoRio.lib
{
    public class EQview : INotifyPropertyChanged
    {
        /// <summary>
        /// This event will be fired when property changed
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Notify property changed
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The constructor always replaces this initial value with its argument.
        /// </summary>
        private kStruct.tag_module_header modData = new kStruct.tag_module_header(0);
        public int[] chLink;
        private EQ_DATA eqData;
        public System.Collections.ObjectModel.ObservableCollection<EQ_Section_DATA>? Section_Data  { get;set; }

        public string ButtonContext
        {
            get
            {
                // A bypass value of 0 gives "eq_off_small"; any other value gives "eq_on_small".
                // No change notification is raised for this property here.
                if (eqData.EQbypass == 0)
                {
                    return "eq_off_small";
                }
                else
                {
                    return "eq_on_small";
                }
            }
        }

        public EQview(kStruct.tag_module_header hdr)
        {
            // Assigned first because the channel link, EQ data and band sections below are all
            // built from this header.
            modData = hdr;
            chLink = ManageDSP.GetChannelLink(modData);
            eqData = new EQ_DATA(modData);

            Section_Data = new System.Collections.ObjectModel.ObservableCollection<EQ_Section_DATA>();

            // Band indices run from 0 to eqBandNum - 1, so with eqBandNum 3 the sections get
            // indices 0, 1 and 2; with 0 or less the collection stays empty.
            for (int i = 0; i < eqData.eqBandNum; i++)
            {
                Section_Data.Add(new EQ_Section_DATA(modData, i));
            }
        }
    }
}
