/*
 * Shows a wavelength and delay calculator for frequencies chosen from EQconstaint.FreqTable with a
 * slider, using the sound speed and temperature kept by ConfigService. The slider recomputes
 * results directly. Enter in the speed or temperature box, or the mouse wheel over the speed box,
 * first saves through ConfigService, then calls UpdateTemp, then CalculateLambda for the slider's
 * current table entry. Results are string properties that raise PropertyChanged, with the window
 * as DataContext. A 100 ms DispatcherTimer closes the window once kStruct.ClosedStart becomes
 * true.
 */
using SyvoRio.lib;
using System.Windows;

using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// Interaction logic for frmAudioCalculator.xaml
    /// </summary>
    public partial class frmAudioCalculator : Window, System.ComponentModel.INotifyPropertyChanged
    {
        public frmAudioCalculator()
        {
            InitializeComponent();
            // Computed before the DataContext is assigned. The bindings pick up these strings once
            // the DataContext is set on the next line.
            this.CalculateLambda(SyvoRio.lib.EQconstaint.FreqTable[0]);
            this.DataContext = this;
            // Capping the slider at the table length minus one keeps its truncated value within
            // the table's last index.
            this.sldFreq.Maximum = SyvoRio.lib.EQconstaint.FreqTableLength - 1;

            UpdateAlive.Tick += updateAlive_Tick;
            UpdateAlive.Interval = new TimeSpan(0, 0, 0, 0, 100);
            UpdateAlive.Start();
            // Stopping the timer on close ends the polling once the window is gone.
            Closed += (s, e) => UpdateAlive.Stop();

            UpdateTemp();
        }

        private void updateAlive_Tick(object? sender, EventArgs e)
        {
            // This static flag is polled every 100 ms. A true value closes this window on the next
            // tick.
            var state = SyvoRio.lib.kStruct.ClosedStart;
            if (state)
            {
                this.Close();
            }
        }

        // ===============================
        //  INotifyPropertyChanged
        // ===============================
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        // ===============================
        //  BINDING PROPERTIES
        // ===============================

        public string bSoundSpeed
        {
            get
            {
                // The speed is read fresh on every get and shown as an integer, so raising
                // PropertyChanged for it is enough to refresh the display.
                return ConfigService.GetInt(ConfigKey.Velocity).ToString();
            }
        }

        public string bTemp { get; set; }

        public string bFreqtxt { get; set; }
        public string bLambda { get; set; }
        public string bHLambda { get; set; }
        public string bQLambda { get; set; }
        public string bDelaymsHalf { get; set; }
        
        public string bDelaymsQ { get; set; }
        private System.Windows.Threading.DispatcherTimer UpdateAlive = new System.Windows.Threading.DispatcherTimer();

        // ===============================
        //  SOUND SPEED AND TEMPERATURE
        // ===============================
        private void UpdateTemp()
        {
            this.OnPropertyChanged(nameof(bSoundSpeed));
            // The temperature is formatted with two decimals, so 20 becomes "20.00".
            this.bTemp = ConfigService.GetDouble(ConfigKey.Temperature).ToString("0.00");
            this.OnPropertyChanged(nameof(bTemp));
        }

        // ===============================
        //  SLIDER EVENT
        // ===============================
        private void sldFreq_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates, so a slider value of 3.7 selects table entry 3.
            double nFreq = SyvoRio.lib.EQconstaint.FreqTable[(int)sldFreq.Value];
             CalculateLambda(nFreq);
        }

        // ===============================
        //  CORE CALCULATION
        // ===============================
        private void CalculateLambda(double Freq)
        {
            // The speed is read once, so every result below uses the same value.
            double dSoundSpeed = ConfigService.GetDouble(ConfigKey.Velocity);

            // Frequency Text
            this.bFreqtxt = SyvoRio.lib.TConvert.KiloFormat(Freq);
            this.OnPropertyChanged(nameof(bFreqtxt));

            // Lambda
            double dLambda = dSoundSpeed / Freq;
            // The wavelength is speed divided by frequency. With a speed of 340 at 1000, the three
            // lengths are "0.340", "0.170" and "0.085".
            this.bLambda = dLambda.ToString("0.000");
            this.OnPropertyChanged(nameof(bLambda));

            // Half wavelength
            double dHlambda = dSoundSpeed / Freq / 2;
            this.bHLambda = dHlambda.ToString("0.000");
            this.OnPropertyChanged(nameof(bHLambda));

            // Quarter wavelength
            double dQlambda = dSoundSpeed / Freq / 4;
            this.bQLambda = dQlambda.ToString("0.000");
            this.OnPropertyChanged(nameof(bQLambda));

            // group delay for Half
            double dDelayHalf_MS = dHlambda / dSoundSpeed * 1000;
            this.bDelaymsHalf = dDelayHalf_MS.ToString("0.000");
            this.OnPropertyChanged(nameof(bDelaymsHalf));

            // group delay for Quarter
            double dDelayQ_MS = dQlambda / dSoundSpeed * 1000;
            this.bDelaymsQ = dDelayQ_MS.ToString("0.000");
            this.OnPropertyChanged(nameof(bDelaymsQ));
        }

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                this.DragMove();
        }

        private void FormHeader_evnExit()
        {
            this.Close();
        }

       
        private void txtLenghtRef_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            
            double val;
            // Text that does not parse as a double falls back to 350 before it is saved.
            val = Double.TryParse(this.txtLenghtRef.Text, out val) ? val : 350;
            ConfigService.SaveSoundSpeedByTime(val);
            UpdateTemp();

            double nFreq = SyvoRio.lib.EQconstaint.FreqTable[(int)sldFreq.Value];
            CalculateLambda(nFreq);
        }
        private void txtLenghtRef_LostFocus(object sender, RoutedEventArgs e)
        {
            this.OnPropertyChanged(nameof(bSoundSpeed));
        }

        private void txtLenghtRef_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                // Each wheel notch up adds 1 to the stored velocity, and each notch down subtracts
                // 1.
                ConfigService.SaveSoundSpeedByTime(ConfigService.GetDouble(ConfigKey.Velocity) + 1);  
            }
            else if (e.Delta < 0)
            {
                ConfigService.SaveSoundSpeedByTime(ConfigService.GetDouble(ConfigKey.Velocity) - 1);
            }
            // The refresh runs even when Delta is zero and nothing was saved.
            UpdateTemp();
            CalculateLambda(SyvoRio.lib.EQconstaint.FreqTable[(int)sldFreq.Value]);
        }

        private void txtTemp_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;

            double val;
            // Unparseable temperature text falls back to 20.
            val = Double.TryParse(this.txtTemp.Text, out val) ? val : 20;
            ConfigService.SaveSoundSpeedByTempPrecise(val);
            UpdateTemp();

            double nFreq = SyvoRio.lib.EQconstaint.FreqTable[(int)sldFreq.Value];
            CalculateLambda(nFreq);
        }

        private void txtTemp_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtTemp_MouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            TextBox? tb = sender as TextBox;
            if (tb != null)
            {
                tb.SelectAll();
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed input containing a character other than a digit, '.' or '-'. Text
            // such as "1-.2" still gets through, then fails TryParse and takes the fallback value.
            Regex regex = new Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            TextBox? tb = sender as TextBox;
            // The first click on an unfocused box is swallowed and the box is focused instead, so
            // that click does not move the caret.
            if (tb != null && !tb.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                tb.Focus();
            }
        }

        private void txtLenghtRef_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }
    }
}
