/*
 * A knob-plus-text-box selector that restricts its value to entries of a table picked by SpinType.
 * SpinUpdateType fills Dtable and sizes the knob to its index range. Typing with Enter, arrow
 * keys, the wheel and knob movement all update curIndex, redraw through displayTXT and raise
 * evnDataChange with the chosen entry's value. KiloFormat abbreviates the shown number, and the
 * tooltip holds it in full. In its one-argument display the frequency header reads "Freq".
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SyvoRio.lib;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace DSP.Controls.EQ
{

    public partial class SpinnerKnobRight : UserControl
    {
        /// <summary>
        /// Default SpinType. WPF does not call SpinTypeChange for a default value, so the
        /// constructor loads this type's table directly.
        /// </summary>
        private const SpinFragType DefaultSpin = SpinFragType.EQ_QV;

        /// <summary>
        /// Position of the selection in Dtable; the knob's Value is kept equal to it.
        /// </summary>
        private int curIndex;
        /// <summary>
        /// Allowed values for the current SpinType, chosen from FFTConstaint in SpinUpdateType.
        /// </summary>
        private double[] Dtable;
        /// <summary>
        /// Number last handed to displayTXT. After the Dvalue or Dtxt setters it may be a number
        /// that the table does not hold.
        /// </summary>
        private double txtNumber = 0;

        private static readonly DependencyProperty SpinTypeProperty =
                        DependencyProperty.Register("SpinType", typeof(SpinFragType), typeof(SpinnerKnobRight), new FrameworkPropertyMetadata(DefaultSpin, FrameworkPropertyMetadataOptions.AffectsRender, SpinTypeChange));


        /// <summary>
        /// DataIndex receives the table entry's value rather than its position.
        /// </summary>
        public delegate void ValueChangedEventHandler(object Sender, double DataIndex);
        public event ValueChangedEventHandler evnDataChange;


        [Category("Spinner")]
        public SpinFragType SpinType
        {
            get { return (SpinFragType)GetValue(SpinTypeProperty); }
            set { SetValue(SpinTypeProperty, value); }
        }

        /// <summary>
        /// Called when SpinType's value changes. It reloads Dtable and the knob range for the new
        /// type.
        /// </summary>
        private static void SpinTypeChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {

            SpinnerKnobRight oSpinnerKnob = obj as SpinnerKnobRight;

            if (oSpinnerKnob != null)
            {

                oSpinnerKnob.SpinType = (SpinFragType)args.NewValue;
                oSpinnerKnob.SpinUpdateType();
            }

        }


        /// <summary>
        /// Reading snaps the last shown number to a table entry. Writing moves the knob to the
        /// snapped index but displays the unsnapped number. With entries {1, 2, 4}, writing 3 shows
        /// "3", sets the knob to 2, and reading returns 4.
        /// </summary>
        public double Dvalue
        {
            get { return (Dtable[GetIndex(txtNumber)]); }
            set
            {
                curIndex = GetIndex(value);
                displayTXT(value);
            }
        }

        /// <summary>
        /// Reading gives the index of the last shown number. Writing caps indices past the end at
        /// the last entry and shows it.
        /// </summary>
        public int Dindex
        {
            get { return (GetIndex(txtNumber)); }
            set
            {
                if (value >= Dtable.Length)
                {
                    value = Dtable.Length - 1;
                }
                curIndex = value;
                displayTXT(Dtable[value]);

            }
        }

        public string Dtxt
        {
            get { return txtNumber.ToString(); }
            set
            {
                curIndex = GetIndex(Convert.ToDouble(value));
                displayTXT(Convert.ToDouble(value));
            }
        }

        public SpinnerKnobRight()
        {

            InitializeComponent();
            // Dtable is still null because the default SpinType never triggered the callback, so
            // the default table is loaded here.
            if (Dtable == null) SpinUpdateType();

        }

        public void SpinUpdateType()
        {
            // The knob's range is set to 0 to Length - 1, so each knob position is a table index
            // and can be assigned straight to curIndex.
            knbValue.MinimumValue = 0;
            switch (SpinType)
            {
                case SpinFragType.EQ_QV:
                    Dtable = FFTConstaint.QVFactorTable;
                    knbValue.MaximumValue = FFTConstaint.QVFactorTable.Length - 1;
                    break;
                case SpinFragType.EQ_Freq: // (F type)
                    Dtable = FFTConstaint.FreqTable;
                    knbValue.MaximumValue = FFTConstaint.FreqTable.Length - 1;
                    break;
                case SpinFragType.EQ_Gain: //(GainSys5)
                    Dtable = FFTConstaint.EqGain;
                    knbValue.MaximumValue = FFTConstaint.EqGain.Length - 1;
                    break;
                case SpinFragType.HA_Gain: //(SysVolume)
                    Dtable = FFTConstaint.haGain;
                    knbValue.MaximumValue = FFTConstaint.haGain.Length - 1;

                    break;
            }

            SyvoRio.lib.kStruct.ProcBar.INCtab();

        }


        /// <summary>
        /// Formats value with KiloFormat, keeps the full number as tooltip and sets a per-type
        /// header; HA_Gain keeps whatever header was there. Finally it sets the knob to curIndex,
        /// which therefore has to be updated before the call.
        /// </summary>
        private void displayTXT(double value)
        {
            txtNumber = value;
            switch (SpinType)
            {
                case SpinFragType.EQ_QV:
                    txtHead.Text = "Q";                    
                    txtData.Text = KiloFormat(value);
                    txtData.ToolTip = value.ToString();
                    break;

                case SpinFragType.EQ_Freq: // (F type)
                    txtHead.Text = "Freq";
                    txtData.Text = KiloFormat(value);
                    txtData.ToolTip = value.ToString();
                    break;

                case SpinFragType.EQ_Gain: //(GainSys5)
                    txtHead.Text = "Gain";
                    txtData.Text = KiloFormat(value);
                    txtData.ToolTip = value.ToString();
                    break;

                case SpinFragType.HA_Gain: //(SysVolume)
                    txtData.Text = KiloFormat(value);
                    txtData.ToolTip = value.ToString();
                    break;

            }
            knbValue.Value = curIndex;
        }

        /// <summary>
        /// Gives the same text as the one-argument overload without touching the knob, so
        /// knob-driven changes are not echoed back to it. For EQ_Freq this overload writes "F"
        /// rather than "Freq".
        /// </summary>
        private void displayTXT(double value, bool knob)
        {

            txtNumber = value;
            switch (SpinType)
            {
                case SpinFragType.EQ_QV:
                    txtHead.Text = "Q";
                    txtData.Text = KiloFormat(value);
                    txtData.ToolTip = value.ToString();
                    break;

                case SpinFragType.EQ_Freq: // (F type)
                    txtHead.Text = "F";
                    txtData.Text = KiloFormat(value);
                    txtData.ToolTip = value.ToString();
                    break;

                case SpinFragType.EQ_Gain: //(GainSys5)
                    txtHead.Text = "Gain";
                    txtData.Text = KiloFormat(value);
                    txtData.ToolTip = value.ToString();
                    break;

                case SpinFragType.HA_Gain: //(SysVolume)
                    txtData.Text = KiloFormat(value);
                    txtData.ToolTip = value.ToString();
                    break;


            }
        }


        /// <summary>
        /// Finds the first entry that is not below Sindex, or falls back to the last index. With
        /// entries {1, 2, 4}, 0 maps to 0, 3 to 2 and 5 to 2.
        /// </summary>
        private int GetIndex(double Sindex)
        {
            // system table look-up
            int xi = Dtable.Length - 1;
            for (int i = 0; i < Dtable.Length; i++)
            {
                if (Dtable[i] >= Sindex)
                {
                    xi = i;
                    break;
                }
            }
            return (xi);
        }

        /// <summary>
        /// Abbreviates with K and M suffixes: 1500 becomes "1.5K", 12345 becomes "12.3K", 250000
        /// becomes "250K", 12000000 becomes "12M" and 150000000 becomes "150M". The 1000 to 9999
        /// range is unrounded, so 1234 becomes "1.234K". Anything under 1000, negatives included,
        /// is printed in full.
        /// </summary>
        public static string KiloFormat(double num)
        {
            if (num >= 100000000)
                return (num / 1000000).ToString("#,0M");

            if (num >= 10000000)
                return (num / 1000000).ToString("0.#") + "M";

            if (num >= 100000)
                return (num / 1000).ToString("#,0K");

            if (num >= 10000)
                return (num / 1000).ToString("0.#") + "K";

            if (num >= 1000)
                return (num / 1000).ToString() + "K";

            return num.ToString();
        }


        #region input_filter
        /// <summary>
        /// Blocks typed input containing any character outside digits, '.' and '-' by marking the
        /// event handled.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9.-]+"); // use " [^0-9 ]+ " for text only input
            e.Handled = regex.IsMatch(e.Text);
        }
        #endregion input_filter

        /// <summary>
        /// On Enter, reads the last '-'-separated piece as a number and negates it when a '-'
        /// occurs, so "-3.5" yields -3.5. It then snaps the number to the table, redisplays it and
        /// raises the event. If the text does not parse, for example an abbreviated "1.5K", it only
        /// redraws the current entry.
        /// </summary>
        private void TxtData_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                string[] tt = txtData.Text.Split('-');
                double vv;
                if (!double.TryParse(tt[tt.Length - 1], out vv))
                {
                    displayTXT(Dtable[curIndex]);
                    return;
                }
                // vv - 2·vv equals -vv, e.g. 2 - 4 = -2.
                if (tt.Length > 1) vv -= vv * 2;

                curIndex = GetIndex(vv);
                displayTXT(Dtable[curIndex]);


                if (evnDataChange != null)
                {
                    evnDataChange(this, Dtable[curIndex]);
                }
            }
        }

        /// <summary>
        /// Moves one entry per Up or Down key, bounded by the table ends. The event is raised only
        /// when the index changed.
        /// </summary>
        private void TxtData_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                if (curIndex < (Dtable.Length - 1))
                {
                    curIndex++;
                    displayTXT(Dtable[curIndex]);
                    if (evnDataChange != null)
                    {
                        evnDataChange(this, Dtable[curIndex]);
                    }
                }
            }
            else if (e.Key == Key.Down)
            {
                if (curIndex > 0)
                {
                    curIndex--;
                    displayTXT(Dtable[curIndex]);
                    if (evnDataChange != null)
                    {
                        evnDataChange(this, Dtable[curIndex]);
                    }
                }
            }
        }

        /// <summary>
        /// Leaving the box throws away edits that were never confirmed with Enter by showing the
        /// current entry again.
        /// </summary>
        private void TxtData_LostFocus(object sender, RoutedEventArgs e)
        {

            displayTXT(Dtable[curIndex]);
        }

        /// <summary>
        /// The wheel steps one entry per event in the direction of the delta's sign. The redraw and
        /// event happen even when the index is already at an end.
        /// </summary>
        private void TxtData_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (curIndex < (Dtable.Length - 1))
                {
                    curIndex++;
                }
            }
            else if (e.Delta < 0)
            {
                if (curIndex > 0)
                {
                    curIndex--;
                }
            }

            displayTXT(Dtable[curIndex]);
            if (evnDataChange != null)
            {
                evnDataChange(this, Dtable[curIndex]);
            }
        }

        /// <summary>
        /// Selects the whole text so that new typing overwrites the shown value.
        /// </summary>
        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            var Tb = sender as TextBox;
            Tb?.SelectAll();
        }
        /// <summary>
        /// An unfocused box consumes the click and takes focus instead, so the click does not
        /// replace the focus-time selection with a caret.
        /// </summary>
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null && !tb.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                tb.Focus();
            }
        }

        /// <summary>
        /// The knob's value is truncated to an index into Dtable. The knob-free display overload
        /// avoids setting the knob from inside its own change.
        /// </summary>
        private void knbValue_evnValueChange(int DeviceID, double Value)
        {
            curIndex = (Int32)Value;

            displayTXT(Dtable[curIndex], false);

            if (evnDataChange != null)
            {
                evnDataChange(this, Dtable[curIndex]);
            }
        }

    }
}
