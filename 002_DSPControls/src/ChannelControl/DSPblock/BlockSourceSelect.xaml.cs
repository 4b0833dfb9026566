/*
 * A user control with no logic of its own beyond loading its XAML layout in the constructor.
 */
using System.Windows.Controls;

namespace DSP.Controls.ChannelControl.DSPblock
{
    /// <summary>
    /// Interaktionslogik für BlockSourceSelect.xaml
    /// </summary>
    public partial class BlockSourceSelect : UserControl
    {
        public BlockSourceSelect()
        {
            InitializeComponent();
        }
    }
}
