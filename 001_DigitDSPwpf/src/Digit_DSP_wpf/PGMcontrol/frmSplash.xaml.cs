/*
 * Splash window that fades in and, when VUrateRDY equals 24, shows the shared ProcBar detail,
 * value and progress bar. It fades out and closes once the value reaches 100. A 10 ms
 * DispatcherTimer drives each step. The opacity counter works in fiftieths of full opacity.
 * Clicking the image closes the window, and closing stops the timer.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;

namespace Digit_DSP_wpf.PGMcontrol
{
    /// <summary>
    /// Interaction logic for frmSplash.xaml
    /// </summary>
    public partial class frmSplash : Window
    {
        private DispatcherTimer timm = new DispatcherTimer();
        /// <summary>
        /// Counter scaled by 50 into Window.Opacity; it starts at 0, so the window starts
        /// transparent.
        /// </summary>
        private Int16 opacity;

        public frmSplash()
        {
            InitializeComponent();
            timm.Tick += new EventHandler(opacitytimmer);
            timm.Interval = new TimeSpan(0, 0, 0, 0, 10);
            Opacity = 0;
        }
        private void opacitytimmer(object sender, EventArgs e)
        {
            // Progress fields refresh only in the same mode where Window_Loaded made them visible.
            if (SyvoRio.lib.kStruct.VUrateRDY == 24)
            {
                labDetail.Content = SyvoRio.lib.kStruct.ProcBar.Detail;
                // The format pads to at least two integer digits, so 5 shows as "05".
                labStatus.Content = SyvoRio.lib.kStruct.ProcBar.Value.ToString("0#.##");
                // Values above 101 still reach the label but are kept off the bar.
                if (SyvoRio.lib.kStruct.ProcBar.Value <= 101)
                {
                    psbStatus.Value = SyvoRio.lib.kStruct.ProcBar.Value;
                }
            }
            // Opacity only changes while the counter is at or below 50, so a counter above 50 must
            // first fall back into range before the fade-out shows.
            if (opacity <= 50)
            {
                Opacity = opacity/50.0f;
            }
            if (SyvoRio.lib.kStruct.ProcBar.Value >= 100)
            {
                // Fade-out example: from 50 the counter goes 40, 30, 20, 10, 0, then -10, which
                // closes the window on the sixth tick.
                opacity -= 10;
                if (opacity < 0)
                {
                    Close();
                }
            }
            else
            {
                opacity += (Int16)(1.0f);
            }
        }
        private void digitImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            timm.Start();
            if (SyvoRio.lib.kStruct.VUrateRDY == 24)
            {
                labDetail.Visibility = System.Windows.Visibility.Visible;
                labStatus.Visibility = System.Windows.Visibility.Visible;
                psbStatus.Visibility = System.Windows.Visibility.Visible;
            }
            else
            { 
                labDetail.Visibility = System.Windows.Visibility.Collapsed;
                labStatus.Visibility = System.Windows.Visibility.Collapsed;
                psbStatus.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Stops ticks from reaching a closed window.
            timm.Stop();
        }
    }
}
