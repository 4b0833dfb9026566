using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.HeadAmp
{
    /// <summary>
    /// Interaction logic for InputSource.xaml
    /// </summary>
    public partial class InputSource : UserControl
    {
        /// <summary>
        /// Placeholder panel; its XAML is an empty Grid, with no state.
        /// </summary>
        public InputSource()
        {
            InitializeComponent();
        }
    }
}
