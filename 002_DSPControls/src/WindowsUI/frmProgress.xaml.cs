/*
 * Shows a progress window that reads its progress from the shared ProcBar state in
 * SyvoRio.lib.kStruct instead of being told through method calls. A 10 ms DispatcherTimer, started
 * on load, polls that state and copies the value and text lines into the bar and labels. It closes
 * the window at once when ClosedStart is set. Once FinishState is raised, the bar is pinned to its
 * maximum, held for a count of ticks, then faded out before closing. Cancel closes immediately
 * after notifying listeners, and every close clears ShowPSB.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// frmProgress.xaml 的互動邏輯
    /// </summary>
    public partial class frmProgress : Window
    {

        /// <summary>
        /// Polling timer with a 10 ms interval set in the constructor; it is started in
        /// Window_Loaded and stopped on finish or on close.
        /// </summary>
        System.Windows.Threading.DispatcherTimer UpdateStatus = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Counts ticks since FinishState was first seen; it sets how long the full bar is held
        /// before the fade.
        /// </summary>
        int finishCount = 0;
        public delegate void delCancel(int Cancel);
        /// <summary>
        /// Raised with 1 when Cancel is clicked, before the shared bar is finished and the window
        /// closed.
        /// </summary>
        public event delCancel evnCancel;

        public frmProgress()
        {
            InitializeComponent();
            UpdateStatus.Tick += new EventHandler(PSB_Tick);
            UpdateStatus.Interval = new TimeSpan(0, 0, 0, 0, 10);
        }

        /// <summary>
        /// Checks run in order: forced close first, then finish handling, and only otherwise the
        /// normal value update.
        /// </summary>
        void PSB_Tick(object sender, EventArgs e)
        {
            if (SyvoRio.lib.kStruct.ClosedStart)
            {
                this.Close();
                return;
            }

            if (SyvoRio.lib.kStruct.ProcBar.FinishState)
            {
                // Only the first finished tick snaps the bar to maxProgress and refreshes the
                // labels, so the final text is written once.
                if (finishCount == 0)
                {
                    procBar.ProgressValue = (float)procBar.maxProgress;
                    labUpdate((int)SyvoRio.lib.kStruct.ProcBar.Value);
                }
                finishCount++;
                // The fade starts on the 21st finished tick, about 210 ms at the 10 ms interval.
                // The timer is stopped first so no further ticks run while the 0.8 s opacity
                // animation plays.
                if (finishCount > 20)
                {
                    UpdateStatus.Stop();
                    SyvoRio.lib.kStruct.ProcBar.Finish();

                    DoubleAnimation myDoubleAnimation = new DoubleAnimation();
                    myDoubleAnimation.From = 1;
                    myDoubleAnimation.To = 0;
                    myDoubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.8));
                    // When the fade completes, CloseMethod calls Finish on the shared bar again
                    // and closes the window.
                    myDoubleAnimation.Completed += new EventHandler(CloseMethod);
                    this.BeginAnimation(Frame.OpacityProperty, myDoubleAnimation);
                }
                return;
            }

            procBar.ProgressValue = (float)SyvoRio.lib.kStruct.ProcBar.Value;
            labUpdate((int)SyvoRio.lib.kStruct.ProcBar.Value);
        }

        public void CloseMethod(object sender, EventArgs e)
        {
            SyvoRio.lib.kStruct.ProcBar.Finish();
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            double tempVal = 0;
            // If the work had already finished before load, the bar starts at 0 and the first tick
            // snaps it to maximum.
            if (!SyvoRio.lib.kStruct.ProcBar.FinishState)
            {
                tempVal = SyvoRio.lib.kStruct.ProcBar.Value;
            }
            labTitle.Content = this.Title;
            UpdateStatus.Start();
            procBar.ProgressValue = (float)tempVal;
            labUpdate((int)tempVal);
            this.Topmost = true;
        }

        private void labUpdate(int labpercent)
        {
            labContent.Content = SyvoRio.lib.kStruct.ProcBar.Content;
            labDetail1.Content = SyvoRio.lib.kStruct.ProcBar.Detail;
            labDetail2.Content = SyvoRio.lib.kStruct.ProcBar.DetailSUB1;
            labDetail3.Content = SyvoRio.lib.kStruct.ProcBar.DetailSUB2;
            labPercent.Content = labpercent.ToString() + "%  Complete";

        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            if (evnCancel != null) { evnCancel(1); }
            SyvoRio.lib.kStruct.ProcBar.Finish();
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            UpdateStatus.Stop();
            // Runs on every close path (finish, cancel or ClosedStart), so ShowPSB is cleared
            // whichever way the window ends.
            SyvoRio.lib.kStruct.ShowPSB = false;
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

    }
}
