using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls
{
    /// <summary>
    /// Interaction logic for ctrSAoutput.xaml
    /// </summary>
    public partial class ctrSAoutput : UserControl
    {
        /// <summary>
        /// Output channel strip; all child controls and layout come from the XAML, so the
        /// constructor only loads it.
        /// </summary>
        public ctrSAoutput()
        {
            this.InitializeComponent();
        }
    }

}
