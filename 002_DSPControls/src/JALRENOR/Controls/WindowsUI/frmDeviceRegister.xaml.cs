/*
 * Opens a window whose constructor only loads its declared layout.
 */
using System.Windows;
using System.Windows.Threading;

namespace JALRENOR.Controls.WindowsUI
{
    public partial class frmDeviceRegister : Window
    {
        public frmDeviceRegister()
        {
            InitializeComponent();
        }
    }
}
