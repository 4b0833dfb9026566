/*
 * Window holding only its XAML content; the constructor does nothing beyond InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using DSP.Controls;

namespace DSP.Controls.WindowsUI
{
    public partial class frmDnetSetting : Window
    {
        public frmDnetSetting()
        {
            InitializeComponent();

        }
    }
}
