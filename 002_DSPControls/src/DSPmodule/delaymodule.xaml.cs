/*
 * Backs a delay control that stores one delay value in hundredths of a millisecond and shows it in
 * milliseconds, or in the m or f unit through fixed scale factors. Every edit path (mouse wheel,
 * Up/Down keys, Enter or losing focus) goes through the Delay setter. That setter clamps negatives
 * to zero, rewrites the text box and raises evnDelayChange only when the value differs from
 * tmpDelay. Bypass state lives in DelayStatus: assigning DelayEnable raises evnBypassChange, while
 * the button click just reports the state through evnBypass.
 */
using SyvoRio.lib;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace DSP.Controls.DSPmodule
{
    public class lstGroup
    {
        public int ID { get; set; }
        public string Name { get; set; }

        public lstGroup() { }
    }
    public partial class DelayModule
    {
        public delegate void ValueDataChanged(object Sender, double Data);

        public event ValueDataChanged? evnDelayChange;

        public delegate void ValueChangedState(object Sender, bool Data);

        public event ValueChangedState? evnBypass;

        public event ValueChangedState? evnBypassChange;

        private static readonly DependencyPropertyKey FormattedValueKey =
        DependencyProperty.RegisterAttachedReadOnly("FormattedValue", typeof(string), typeof(DelayModule),
        new PropertyMetadata(0d.ToString()));
        private static readonly DependencyProperty FormattedValueProperty = FormattedValueKey.DependencyProperty;
        /// <summary>
        /// Registered under the name SelectType and defaulting to ms, so a new control shows
        /// milliseconds.
        /// </summary>
        private static readonly DependencyProperty DelayTypeProperty = DependencyProperty.Register("SelectType", typeof(DelayType), typeof(DelayModule), new PropertyMetadata(DelayType.ms));
        public static readonly DependencyProperty DelayValue = DependencyProperty.Register("Delay", typeof(double),
            typeof(DelayModule), new PropertyMetadata(DefaultDelay));
        private const DelayType DefaultType = 0;
        private const double DefaultDelay = 0;
        private const double DelayMin = 0;
        private const double DelayMAX = 10;
        /// <summary>
        /// Last value reported through evnDelayChange. The setter compares against it to suppress
        /// repeat events, and failed parses restore it.
        /// </summary>
        public double tmpDelay;
        public static int DeviceID = 0;
        private bool DelayStatus;
        private string dispDelay = "";
        public string FormattedValue
        {
            get { return (string)GetValue(FormattedValueProperty); }
        }

        [Category("DelayControl")]
        public DelayType SelectType
        {
            get { return (DelayType)GetValue(DelayTypeProperty); }
            set { SetValue(DelayTypeProperty, value); }
        }

        /// <summary>
        /// Takes a stored value in hundredths; for example 150 becomes 1.5. That shows as 1.50 in
        /// ms, 0.32 in m (0.2108 × 1.5 = 0.3162, rounded) or 1.04 in f (0.69159266 × 1.5 ≈ 1.037).
        /// A SelectType outside the three cases leaves the text empty.
        /// </summary>
        public void updateDelayType(double val)
        {
            string stmp = "";
            val = (float)val / 100.0f;
            //0:ms  1:m  2:f
            switch ((int)SelectType)
            {
                case (int)DelayType.ms:
                    stmp = string.Format("{0:#,##0.00}", (double)val);
                    break;
                case (int)DelayType.m:
                    stmp = string.Format("{0}", Math.Round((0.2108f * val), 2).ToString("#,##0.00"));
                    break;
                case (int)DelayType.f:
                    stmp = string.Format("{0}", Math.Round((0.691592660f * val), 2).ToString("#,##0.00"));
                    break;
            }
            txtDelay.Text = stmp;
            // Remembering the exact shown text lets TextToDelay tell whether the user edited it.
            dispDelay = stmp;
        }
        [Category("DelayControl")]
        public double Delay
        {
            get => (double)GetValue(DelayValue);
            set
            {
                // Negative input, such as a wheel or arrow step below zero, is clamped to 0 before
                // display and storage.
                if (value < 0)
                {
                    value = 0;
                }
                // The text is refreshed even when the value is unchanged, which is how a failed
                // parse restores the display.
                updateDelayType(value);
                SetValue(DelayValue, value);
                // The event compares against tmpDelay rather than the old property value, so
                // setting the same number twice fires once.
                if (value != tmpDelay)
                {
                    tmpDelay = value;
                    if (evnDelayChange != null)
                    {
                        evnDelayChange(this, value);
                    }
                }
            }
        }
        public static void DelayChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {

        }

        public bool DelayEnable
        {
            get { return DelayStatus; }
            set
            {
                // evnBypassChange fires only on a real change, but the button Tag is rewritten on
                // every assignment.
                if (DelayStatus != value)
                {
                    DelayStatus = value;
                    if (evnBypassChange != null) { evnBypassChange(this, DelayEnable); }
                }
                if (value)
                {
                    cmdDelay.Tag = "delay_on";
                }
                else
                {
                    cmdDelay.Tag = "delay_off";
                }
            }
        }

        public DelayModule()
        {
            InitializeComponent();
            updateDelayType(DefaultDelay);
        }

        private void TxtDelay_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                // Each step is kStruct.delayScrollmsStep milliseconds, scaled by 100 into stored
                // hundredths. The float casts can round the sum.
                Delay = (float)Delay + (float)kStruct.delayScrollmsStep * 100.0f;

            }
            else if (e.Delta < 0)
            {
                Delay = (float)Delay - (float)kStruct.delayScrollmsStep * 100.0f;
            }
        }

        private void txtDelay_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) { return; }
            e.Handled = true;
            if (double.TryParse(txtDelay.Text, out double tmpval))
            {
                // The typed number is read in the shown unit and scaled into stored hundredths.
                Delay = TextToDelay(tmpval);
            }
            else
            {
                // Unparsable text falls back to the last reported value, and the setter rewrites
                // the text box with it.
                Delay = tmpDelay;
            }
        }

        private void txtDelay_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                Delay = (float)Delay + (float)kStruct.delayScrollmsStep * 100.0f;
            }
            else if (e.Key == Key.Down)
            {
                Delay = (float)Delay - (float)kStruct.delayScrollmsStep * 100.0f;
            }
        }

        private void txtDelay_LostFocus(object sender, RoutedEventArgs e)
        {
            // This also runs after an Enter commit. Unchanged text keeps the stored value, so no
            // second event fires.
            if (double.TryParse(txtDelay.Text, out double tmpval))
            {
                Delay = TextToDelay(tmpval);
            }
            else
            {
                Delay = tmpDelay;
            }
        }

        private double TextToDelay(double tmpval)
        {
            // Untouched text is the rounded display, so parsing it again would drift. For example,
            // 150 shows as 0.32 in m, and 0.32 / 0.2108 × 100 ≈ 151.8. Returning Delay keeps 150.
            if (txtDelay.Text == dispDelay)
            {
                return Delay;
            }
            switch (SelectType)
            {
                case DelayType.m:
                    return tmpval / 0.2108f * 100;
                case DelayType.f:
                    return tmpval / 0.691592660f * 100;
            }
            // Milliseconds and any other type: typing 1.5 becomes 150.
            return tmpval * 100;
        }

        private void RadMS_Click(object sender, RoutedEventArgs e)
        {
            SelectType = DelayType.ms;
            // Only the display changes. The stored value stays the same, so no delay event fires.
            updateDelayType(Delay);
        }

        private void RadM_Click(object sender, RoutedEventArgs e)
        {
            SelectType = DelayType.m;
            updateDelayType(Delay);
        }

        private void RadF_Click(object sender, RoutedEventArgs e)
        {
            SelectType = DelayType.f;
            updateDelayType(Delay);
        }
        private void stopFeedBack()
        {
            ConnDSP.FeedBackEnableCount = 1;
            ConnDSP.FeedBackResOnce = "INPUT";
            ConnDSP.FeedBackEnable = false;
        }

        private void CmdDelay_Click(object sender, RoutedEventArgs e)
        {
            // Reports the current state. The click itself does not change DelayEnable.
            if (evnBypass != null) { evnBypass(this, DelayEnable); }
        }
        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            TextBox? tb = sender as TextBox;
            if (tb != null)
            {
                // Selecting everything on entry lets a typed number replace the old one.
                tb.SelectAll();
            }
        }
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            // Only the characters are checked, not where they sit, so text like 1-2 can still be
            // typed. TryParse then fails and the value reverts to tmpDelay.
            e.Handled = regex.IsMatch(e.Text);
        }

        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            TextBox? textBox = sender as TextBox;
            if (textBox != null && !textBox.IsKeyboardFocusWithin)
            {
                // If the text box is not yet focused, stop further processing
                // of this click event and give it the focus.
                e.Handled = true;
                textBox.Focus();
            }
        }
    }
}
