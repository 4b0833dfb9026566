/*
 * A window that only loads its XAML layout, with no behaviour of its own beyond construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// Interaction logic for frmGEQ.xaml
    /// </summary>
    public partial class frmGEQ : Window
    {
       
        
        public frmGEQ()
        {
            
            InitializeComponent();
        }

        
    }
}
