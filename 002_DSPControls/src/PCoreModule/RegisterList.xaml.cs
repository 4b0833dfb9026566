/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.PCoreModule
{
    public partial class RegisterList : UserControl
    {
        public RegisterList()
        {
            InitializeComponent();
        }
    }
}
