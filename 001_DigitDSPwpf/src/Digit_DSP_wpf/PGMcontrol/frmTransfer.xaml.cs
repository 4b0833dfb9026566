/*
 * A two-button dialog where each button raises evnTransValue with its own Transfer_TYPE value,
 * then closes the window; callers must subscribe before the dialog is shown.
 */
using System.Windows;
using System.Windows.Controls;
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;

namespace Digit_DSP_wpf.PGMcontrol
{
   /// <summary>
   /// frmTransfer.xaml 的互動邏輯
   /// </summary>
   public partial class frmTransfer : Window
   {
        public frmTransfer()
        {
            InitializeComponent();
        }

        public event TransValue evnTransValue;

        public delegate void TransValue(Transfer_TYPE TransType);

        private void cmdG2D_Click(object sender, RoutedEventArgs e)
        {
            // Invoking an event with no subscribers would throw NullReferenceException, so the
            // call is skipped.
            if (evnTransValue != null)
            {
                evnTransValue(Transfer_TYPE.GD2S500);
            }
            // The window closes even when nobody is subscribed.
            this.Close();
        }

        private void cmdD2G_Click(object sender, RoutedEventArgs e)
        {
            if (evnTransValue != null)
            {
                evnTransValue(Transfer_TYPE.S5002GD);
            }
            this.Close();
        }
    }
}
