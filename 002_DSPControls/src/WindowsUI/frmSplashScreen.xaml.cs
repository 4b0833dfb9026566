/*
 * Shows a splash window whose logo and visible controls depend on the configured OEM, then polls
 * the shared progress object SyvoRio.lib.kStruct.ProcBar on a DispatcherTimer started when the
 * window loads. Each tick copies the shared value into the progress bar, also fills the detail and
 * percent labels when VUrateRDY is 24, and bumps ProcessScreenShow. Once FinishState is set, the
 * timer stops and a 0.3 s opacity fade ends by closing the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.ComponentModel;
using DSP.Controls;

namespace DSP.Controls.WindowsUI
{
    public partial class frmSplashScreen : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool bDetail { get; set; }
        public bool bProgressStatus { get; set; }
        public bool bProgStatus { get; set; }

        private DispatcherTimer timm = new DispatcherTimer();

        public frmSplashScreen()
        {
            InitializeComponent();
            // Lets XAML bindings resolve against this window's own properties, such as the three
            // flags below.
            this.DataContext = this;
            this.timm.Tick += new EventHandler(opacitytimmer);
            // Asks for a tick every millisecond, so the bar follows the shared value as closely as
            // the dispatcher allows.
            this.timm.Interval = new TimeSpan(0, 0, 0, 0, 1);

            // Each recognised OEM gets its own logo and hides the progress bar and percent label;
            // any other value keeps the XAML defaults.
            if (SyvoRio.lib.kStruct.OEMid == SyvoRio.lib.OEMname.NORRERA)
            {
                this.imgSplash.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/norreraBIG.png", UriKind.Relative));
                this.psbNew.Visibility = Visibility.Hidden;
                this.labProcess.Visibility = Visibility.Hidden;
            }
            else if (SyvoRio.lib.kStruct.OEMid == SyvoRio.lib.OEMname.SOLLAZA)
            {
                this.imgSplash.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/sollaza.png", UriKind.Relative));
                this.psbNew.Visibility = Visibility.Hidden;
                this.labProcess.Visibility = Visibility.Hidden;
            }
            else if (SyvoRio.lib.kStruct.OEMid == SyvoRio.lib.OEMname.PHANTOM)
            {
                this.imgSplash.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/phantom.png", UriKind.Relative));
                this.psbNew.Visibility = Visibility.Hidden;
                this.labProcess.Visibility = Visibility.Hidden;
            }
            else if (SyvoRio.lib.kStruct.OEMid == SyvoRio.lib.OEMname.VA)
            {
                this.imgSplash.Source = new BitmapImage(new Uri("/DSP.Controls;component/Images/valogo4.png", UriKind.Relative));
                this.psbNew.Visibility = Visibility.Hidden;
                this.labProcess.Visibility = Visibility.Hidden;
            }

            // Same VUrateRDY test that gates the label text updates in the tick handler.
            if (SyvoRio.lib.kStruct.VUrateRDY == 24)
            {
                this.labDetail.Visibility = Visibility.Visible;
            }
            else
            {
                this.labDetail.Visibility = Visibility.Hidden;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Polling starts only after load, so the controls exist before the first tick writes
            // to them.
            this.timm.Start();
            // This increment is not capped, unlike the one in the tick handler.
            SyvoRio.lib.kStruct.ProcBar.ProcessScreenShow += 1;
        }

        private void opacitytimmer(object sender, EventArgs e)
        {
            if (SyvoRio.lib.kStruct.VUrateRDY == 24)
            {
                this.labDetail.Content = "[" + SyvoRio.lib.kStruct.ProcBar.Content + "]  " + SyvoRio.lib.kStruct.ProcBar.Detail;
                // Format 0#.## pads to two integer digits and drops trailing zeros, e.g. 5.5 shows
                // as 05.5 and 7 as 07.
                this.labProcess.Content = SyvoRio.lib.kStruct.ProcBar.Value.ToString("0#.##");
            }

            this.psbNew.ProgressValue = (float)(SyvoRio.lib.kStruct.ProcBar.Value);

            if (SyvoRio.lib.kStruct.ProcBar.FinishState)
            {
                // Stopping first keeps later ticks from restarting the fade while it runs.
                this.timm.Stop();

                DoubleAnimation dd = new DoubleAnimation();
                dd.From = 1;
                dd.To = 0;
                dd.Duration = TimeSpan.FromSeconds(0.3);
                dd.Completed += new EventHandler(CloseMethod);
                this.BeginAnimation(Window.OpacityProperty, dd);
            }

            // Tick increments stop at 255: from 254 it becomes 255, then stays there.
            if (SyvoRio.lib.kStruct.ProcBar.ProcessScreenShow < 255)
            {
                SyvoRio.lib.kStruct.ProcBar.ProcessScreenShow += 1;
            }
        }

        public void CloseMethod(System.Object sender, EventArgs e)
        {
            this.Close();
        }

        private void Image_MouseDown(System.Object sender, MouseButtonEventArgs e)
        {
            // Closes immediately, without waiting for FinishState or the fade.
            this.Close();
        }
    }
}
