/*
 * Edits a delay value that is stored in hundredths of the shown millisecond figure and displayed
 * in the text box as milliseconds, meters or feet. Every change goes through the Delay setter,
 * which clamps negatives to zero, refreshes the text through updateDelayType and raises
 * evnDelayChange only when the value differs from tmpDelay. Text typed in the box is turned back
 * into stored units by TextToDelay on Enter or on loss of focus. The wheel and arrow keys step the
 * stored value directly. A separate on/off state, DelayEnable, drives the button Tag and its own
 * change event.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Digit_DSP_wpf.DSPcontrol

{
    /// <summary>
    /// ctrDelay.xaml 的互動邏輯
    /// </summary>
    public partial class ctrDelay : UserControl
    {
        const DelayTypeS DefaultType = DelayTypeS.Delay_Ms;
        const double DefaultDelay = 0;
        const double DelayMin = 0.00;
        const double DelayMAX = 10.00;
        /// <summary>
        /// Last value reported through evnDelayChange, and the fallback when typed text does not
        /// parse.
        /// </summary>
        public double tmpDelay = 0;

        bool DelayStatus = false;

        /// <summary>
        /// Text last written by updateDelayType; TextToDelay compares the box against it to tell
        /// whether the user changed anything.
        /// </summary>
        string dispDelay = "";

        /// <summary>
        /// Read-only property that only code holding this private key can set; its default is the
        /// text of DefaultDelay.
        /// </summary>
        private static readonly DependencyPropertyKey FormattedValueKey =
            DependencyProperty.RegisterAttachedReadOnly("FormattedValue", typeof(string), typeof(ctrDelay),
            new PropertyMetadata(DefaultDelay.ToString()));
        private static readonly DependencyProperty FormattedValueProperty = FormattedValueKey.DependencyProperty;

        //DelayTypeS
        private static readonly DependencyProperty DelayTypeProperty =
           DependencyProperty.Register("SelectType",
           typeof(DelayTypeS), typeof(ctrDelay),
           new PropertyMetadata(DefaultType));

        /// <summary>
        /// Setting this property directly, as a binding or SetValue would, skips the clamping, text
        /// refresh and event in the Delay wrapper below.
        /// </summary>
        public static readonly DependencyProperty DelayValue = DependencyProperty.Register("Delay",
            typeof(double), typeof(ctrDelay), new PropertyMetadata(DefaultDelay));

        public delegate void ValueDataChanged(object Sender, double Data);
        public event ValueDataChanged evnDelayChange;

        public delegate void ValueChangedState(object Sender, bool Data);
        public event ValueChangedState evnBypass;

        public event ValueChangedState evnBypassChange;
        public ctrDelay()
        {
            InitializeComponent();
            // Fills the box with 0.00 before any Delay is set.
            updateDelayType(0);
        }

        public string FormattedValue { get { return (string)GetValue(FormattedValueProperty); } }

        [Category("DelayControl")]
        public DelayTypeS SelectType
        {
            get { return (DelayTypeS)GetValue(DelayTypeProperty); }
            set { SetValue(DelayTypeProperty, value); }
        }
        public void updateDelayType(double val)
        {
            
            string disp = "";
            // Stored values are hundredths of the shown millisecond value: 250 becomes 2.5 and
            // shows as 2.50 in ms, or as 0.2108 × 2.5 = 0.527, rounded to 0.53, in meters.
            val = (float)val / 100;
            switch (SelectType)
            {
                case DelayTypeS.Delay_Ms:
                    disp = val.ToString("#,##0.00");
                    break;
                case DelayTypeS.Delay_Meter:
                    disp = (Math.Round(0.2108f * val, 2)).ToString("#,##0.00");
                    break;
                case DelayTypeS.Delay_Feet:
                    disp = (Math.Round(0.6915927f * val, 2)).ToString("#,##0.00");
                    break;
            }
            txtDelay.Text = disp;
            dispDelay = disp;
        }

        [Category("DelayControl")]
        public double Delay
        {
            get { return (double)GetValue(DelayValue); }
            set
            {
                // Negative input, such as a wheel step below zero, is clamped to 0 before it is
                // displayed and stored.
                if (value <0)
                    value =0;
                updateDelayType(value);
                SetValue(DelayValue, value);

                // Comparing with tmpDelay rather than the old property value means repeated sets
                // to the same number raise evnDelayChange only once.
                if (value != tmpDelay)
                {
                    tmpDelay = value;
                    if (evnDelayChange != null)
                        evnDelayChange(this, value);
                }
            }
        }

        public static void DelayChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }



        public bool DelayEnable
        {
            set
            {
                // evnBypassChange fires only on a real change, but the button Tag is rewritten on
                // every set.
                if (DelayStatus != value)
                {
                    DelayStatus = value;
                    if (evnBypassChange != null)
                        evnBypassChange(this, DelayEnable);
                }
                if (value)
                    cmdDelay.Tag = ("delay_on");
                else
                    cmdDelay.Tag = ("delay_off");
            }
            get { return DelayStatus; }
        }

        /// <summary>
        /// Sound Delay 的Mouse滾輪
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtDelay_MouseWheel(object sender, MouseWheelEventArgs e)
        {

            // Each wheel notch moves the stored value by delayScrollmsStep times 100, the same
            // scale that typed millisecond text gets; the selected unit plays no part, and a zero
            // Delta does nothing.
            if (e.Delta > 0)
                Delay =(float) Delay + (float)((SyvoRio.lib.kStruct.delayScrollmsStep) * 100);
            else if (e.Delta < 0)
                Delay = (float)Delay - (float)((SyvoRio.lib.kStruct.delayScrollmsStep) * 100);
            
        }

        private void txtDelay_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;
            e.Handled = true;
            double tmp;
            // The typed number is read in the shown unit and scaled back to stored units.
            if (double.TryParse(txtDelay.Text, out tmp))
                Delay = TextToDelay(tmp);
            else
                Delay = tmpDelay;
        }

        /// <summary>
        /// 方向鍵
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtDelay_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The arrow keys use the same step as the wheel; because this is a preview handler it
            // runs before the TextBox sees the key.
            if (e.Key == Key.Up)
                Delay = (float)Delay + (float)((SyvoRio.lib.kStruct.delayScrollmsStep) * 100);
            else if (e.Key == Key.Down)
                Delay = (float)Delay -(float) ((SyvoRio.lib.kStruct.delayScrollmsStep) * 100);
        }

        private void txtDelay_LostFocus(object sender, RoutedEventArgs e)
        {
            double tmp;
            // Same path as pressing Enter, so leaving the box commits the text; text that does not
            // parse puts back the last reported value.
            if (double.TryParse(txtDelay.Text, out tmp))
                Delay = TextToDelay(tmp);
            else
                Delay = tmpDelay;
        }

        private double TextToDelay(double tmp)
        {
            // Unchanged text returns the current Delay as it is, so leaving a meter or feet
            // display does not turn a rounded figure into a slightly different stored value.
            if (txtDelay.Text == dispDelay)
                return Delay;
            switch (SelectType)
            {
                case DelayTypeS.Delay_Meter:
                    // Inverse of updateDelayType: 0.53 m gives 0.53 / 0.2108 × 100 ≈ 251.4, not
                    // the 250 it was shown from.
                    return tmp / 0.2108f * 100;
                case DelayTypeS.Delay_Feet:
                    return tmp / 0.6915927f * 100;
            }
            // Milliseconds, and any other unit, are simply scaled by 100.
            return tmp * 100;
        }

        private void RadMS_Click(object sender, RoutedEventArgs e)
        {
            // Redisplays the same stored value in the new unit without changing Delay.
            SelectType = DelayTypeS.Delay_Ms;
            updateDelayType(Delay);
        }

        private void RadM_Click(object sender, RoutedEventArgs e)
        {
            SelectType = DelayTypeS.Delay_Meter;
            updateDelayType(Delay);
        }

        private void RadF_Click(object sender, RoutedEventArgs e)
        {
            SelectType = DelayTypeS.Delay_Feet;
            updateDelayType(Delay);
        }


        private void CmdDelay_Click(object sender, RoutedEventArgs e)
        {
            // Reports the current DelayEnable state without toggling it here.
            if (evnBypass != null)
                evnBypass(this, DelayEnable);
                
        }

        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null)
            {
                tb.SelectAll();
            }
        }

        // http://stackoverflow.com/questions/1268552/how-do-i-get-a-textbox-to-only-accept-numeric-input-in-wpf
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Blocks typed text containing any character other than digits, '.' or '-'; input such
            // as '1.2.3' still gets through and falls back through TryParse.
            Regex regex = new Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        //http://stackoverflow.com/questions/660554/how-to-automatically-select-all-text-on-focus-in-wpf-textbox
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null)
            {
                // Only the first click on an unfocused box is swallowed, so it takes focus without
                // the click moving the caret; later clicks act normally.
                if (!tb.IsKeyboardFocusWithin)
                {
                    e.Handled = true;
                    tb.Focus();
                }
            }
        }
    }
}
