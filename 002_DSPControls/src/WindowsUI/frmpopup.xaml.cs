using SyvoRio.lib;
using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.WindowsUI;

/// <summary>
/// Interaction logic for frmPopup.xaml
/// </summary>
public partial class frmPopup : Window
{
    /// <summary>
    /// The XAML for this window holds only an empty Grid.
    /// </summary>
    public frmPopup()
    {
        this.InitializeComponent();
    }
}
