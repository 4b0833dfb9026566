using System.Net;
using System.Windows;
using System.Windows.Input;

namespace Digit_DSP_wpf.PGMcontrol
{
    /// <summary>
    /// Asks for one device IP. The address is left in MainWindow.SearchIP, which the caller hands
    /// to ConnDSP.SearchDevice once the dialog closes; closing without a valid address leaves it
    /// empty.
    /// </summary>
    public partial class frmIPSearch : Window
    {
        public frmIPSearch()
        {
            InitializeComponent();
            MainWindow.SearchIP = "";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtTitle.Text = this.Title;
            txtIP.Focus();
        }

        private void cmdSearch_Click(object sender, RoutedEventArgs e)
        {
            IPAddress ip;
            if (IPAddress.TryParse(txtIP.Text.Trim(), out ip))
            {
                MainWindow.SearchIP = ip.ToString();
            }
            this.Close();
        }

        private void txtIP_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                cmdSearch_Click(sender, e);
            }
        }

        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.SearchIP = "";
            this.Close();
        }

        private void grdHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
