/*
 * Topmost progress window that copies the shared ProcBar text and value into its labels and bar
 * every 10 ms. It stops the timer and closes once FinishState is set. Loading clears
 * MainWindow.ProgressCancel to 0, and Cancel sets it to 1 before closing, so other code can poll
 * that flag to learn whether the user cancelled.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Digit_DSP_wpf.PGMcontrol
{
    /// <summary>
    /// Interaction logic for frmStatusProgress.xaml
    /// </summary>
    public partial class frmStatusProgress : Window
    {
        private DispatcherTimer UpdateStatus = new DispatcherTimer();

        public frmStatusProgress()
        {
            InitializeComponent();
            UpdateStatus.Tick += new EventHandler(PSB_Tick);
            UpdateStatus.Interval = new TimeSpan(0, 0, 0, 0, 10);
        } 

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            labTitle.Content = Title;
            labUpdate();
            UpdateStatus.Start();
            if (SyvoRio.lib.kStruct.ProcBar.Value <= 101)
            {
                psbUpdate.Value = SyvoRio.lib.kStruct.ProcBar.Value;
            }
            labUpdate();
            Topmost = true;
            // Clears any cancel request left from an earlier progress window.
            MainWindow.ProgressCancel = 0;
        }
        private void PSB_Tick(object sender, EventArgs e)
        {
            if (SyvoRio.lib.kStruct.ProcBar.FinishState)
            {
                UpdateStatus.Stop();
                Close();
            }
            else
            {
                psbUpdate.Value = SyvoRio.lib.kStruct.ProcBar.Value;
            }
            labUpdate();
        }
        private void labUpdate()
        {
            // The cast truncates, so 45.8 shows as "45%  Complete".
            Int16 prog = (Int16)(SyvoRio.lib.kStruct.ProcBar.Value);
            labDetail1.Content = SyvoRio.lib.kStruct.ProcBar.Content;
            labDetail1.Content = SyvoRio.lib.kStruct.ProcBar.Detail;
            labDetail2.Content = SyvoRio.lib.kStruct.ProcBar.DetailSUB1;
            labDetail3.Content = SyvoRio.lib.kStruct.ProcBar.DetailSUB2;
            labPercent.Content = prog.ToString() + "%  Complete";
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            // Signals cancellation through shared state; this window does not stop the work
            // itself.
            MainWindow.ProgressCancel = 1;
            Close();
        }
    }
}
