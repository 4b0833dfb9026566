/*
 * Code-behind for a user control whose constructor only loads the XAML layout and adds no
 * behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.ControlBlock
{
    /// <summary>
    /// BlockInputSource.xaml 的互動邏輯
    /// </summary>
    public partial class BlockInputSource : UserControl
    {
        public BlockInputSource()
        {
            InitializeComponent();
        }



    }
}
