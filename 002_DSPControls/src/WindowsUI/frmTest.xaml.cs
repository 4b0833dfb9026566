/*
 * Shows a test window holding only its XAML-defined content.
 */
using System.Windows;

namespace DSP.Controls.WindowsUI
{
    public partial class frmTest : Window
    {
        public frmTest()
        {
            InitializeComponent();
        }
    }
}
