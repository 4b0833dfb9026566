/*
 * View model exposing a settable Section number and a PropertyChanged event for bindings.
 */
using System.ComponentModel;

namespace DSP.Controls.ViewModels
{
    public class EQviewModel:INotifyPropertyChanged
    {
        
        public int Section { get; set; }
        

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
