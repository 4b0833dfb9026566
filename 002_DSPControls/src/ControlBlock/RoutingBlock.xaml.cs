/*
 * A WPF user control whose content comes entirely from its XAML markup.
 */
using System.Windows.Controls;

namespace DSP.Controls.ControlBlock
{
    public partial class RoutingBlock : UserControl
    {
        public RoutingBlock()
        {
            // Builds the XAML-declared content, so named child elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
