/*
 * Code-behind for a user control whose constructor only loads its XAML layout through
 * InitializeComponent, with no further state or handlers.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.GroupCtr
{
    /// <summary>
    /// Interaction logic for ctrGroupPanel.xaml
    /// </summary>
    public partial class ctrGroupPanel : UserControl
    {
        public ctrGroupPanel()
        {
            InitializeComponent();
        }
    }
}
