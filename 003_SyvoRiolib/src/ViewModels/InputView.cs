/*
 * Holds one module header for an input view and builds an HA_DATA from it in the constructor,
 * exposing it through the public HA field.
 */
using SyvoRio.lib;
using System.ComponentModel;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib.ViewModels
{
    public class InputView : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Replaced by the constructor's header.
        /// </summary>
        tag_module_header modData = new tag_module_header(0);


        /// <summary>
        /// Never assigned here, so it stays null until a caller sets it.
        /// </summary>
        public int[] chLink;

        public HA_DATA HA;

        public InputView(tag_module_header hdr)
        {
            modData = hdr;
            HA = new HA_DATA(modData);
        }
    }
}
