/*
 * Lets a user pick one value from a fixed table chosen by SpinType, using a text box, arrow keys,
 * the mouse wheel or a knob whose positions are table indices. SpinUpdateType loads the table and
 * sets the knob range. After that, curIndex tracks the selected entry, and each input path snaps
 * to an entry, redraws the text through displayTXT and raises evnDataChange with that entry's
 * value. The text is shortened by KiloFormat, and the full number is shown as a tooltip. The table
 * must be loaded before any property or handler indexes into it, and the constructor makes sure it
 * is.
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

    public partial class SpinnerKnob : UserControl
    {
        /// <summary>
        /// Default SpinType. The constructor loads this type's table itself, because WPF does not
        /// call SpinTypeChange for a property's default value.
        /// </summary>
        private const SpinFragType DefaultSpin = SpinFragType.EQ_QV;

        /// <summary>
        /// Index of the selected entry in Dtable; the knob's Value mirrors it.
        /// </summary>
        private int curIndex;
        /// <summary>
        /// Table of allowed values for the current SpinType, taken from FFTConstaint by
        /// SpinUpdateType.
        /// </summary>
        private double[] Dtable;
        /// <summary>
        /// Last number passed to displayTXT. After the Dvalue or Dtxt setter runs, it may hold a
        /// number that is not in the table.
        /// </summary>
        private double txtNumber = 0;

        private static readonly DependencyProperty SpinTypeProperty =
                        DependencyProperty.Register("SpinType", typeof(SpinFragType), typeof(SpinnerKnob), new FrameworkPropertyMetadata(DefaultSpin, FrameworkPropertyMetadataOptions.AffectsRender, SpinTypeChange));


        /// <summary>
        /// DataIndex carries the selected table value, not its index.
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
        /// Runs when SpinType's value changes, and reloads the table and knob range for the new
        /// type.
        /// </summary>
        private static void SpinTypeChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {

            SpinnerKnob oSpinnerKnob = obj as SpinnerKnob;

            if (oSpinnerKnob != null)
            {

                oSpinnerKnob.SpinType = (SpinFragType)args.NewValue;
                oSpinnerKnob.SpinUpdateType();
            }

        }


        /// <summary>
        /// The getter snaps the last shown number back to a table entry. The setter moves the knob
        /// to the snapped index but shows the number as given. For example, with entries {1, 2, 4},
        /// setting 3 shows "3", puts the knob on index 2, and later reads back 4.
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
        /// The getter returns the index of the last shown number. The setter clamps indices past
        /// the end to the last entry and shows that entry.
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

        public SpinnerKnob()
        {

            InitializeComponent();
            // The property callback has not run for the default SpinType, so Dtable is still null
            // here and the default table has to be loaded explicitly.
            if (Dtable == null) SpinUpdateType();

        }

        public void SpinUpdateType()
        {
            // Knob positions 0 to Length - 1 map one to one onto table indices, so a knob value
            // can be used directly as curIndex.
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
        /// Shows value through KiloFormat with the full number as tooltip and sets the header per
        /// type; HA_Gain leaves the header unchanged. It then moves the knob to curIndex, so
        /// callers must set curIndex first.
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
            knbValue.Value = curIndex;
        }

        /// <summary>
        /// Gives the same display as the one-argument overload but never sets the knob. A change
        /// that comes from the knob therefore does not write its own position back to it.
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
        /// Returns the first index whose entry is at least Sindex, or the last index when there is
        /// none. With entries {1, 2, 4}, 0 gives 0, 3 gives 2 and 5 gives 2.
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
        /// Shortens large numbers: 1500 gives "1.5K", 12345 gives "12.3K", 250000 gives "250K",
        /// 12000000 gives "12M" and 150000000 gives "150M". From 1000 to 9999 the quotient is not
        /// rounded, so 1234 gives "1.234K". Values below 1000, negatives included, print in full.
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
        /// Rejects typed text that holds any character other than a digit, '.' or '-'. Marking the
        /// event handled keeps that text out of the box.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9.-]+"); // use " [^0-9 ]+ " for text only input
            e.Handled = regex.IsMatch(e.Text);
        }
        #endregion input_filter

        /// <summary>
        /// On Enter, parses only the text after the last '-' and negates it if any '-' was present,
        /// so "-3.5" becomes -3.5. The result is snapped to a table entry, shown and reported. Text
        /// that does not parse, such as a shown "1.5K", just redisplays the current entry.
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
                // Subtracting twice the value negates it, e.g. 3.5 - 7 = -3.5.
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
        /// Up and Down step one entry and stay within the table. The event fires only when the
        /// index actually moved.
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
        /// Discards edits that were never confirmed with Enter by redrawing the current entry.
        /// </summary>
        private void TxtData_LostFocus(object sender, RoutedEventArgs e)
        {

            displayTXT(Dtable[curIndex]);
        }

        /// <summary>
        /// Any positive delta steps up one entry and any negative delta steps down one, whatever
        /// its size. The text is redrawn and the event raised even when the index is already at a
        /// table end.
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
        /// Selects all the text so that typing replaces the shown value.
        /// </summary>
        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            var Tb = sender as TextBox;
            Tb?.SelectAll();
        }
        /// <summary>
        /// When the box is not focused yet, the click is swallowed and the box is focused instead.
        /// This stops the click from placing a caret over the selection made on focus.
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
        /// The knob's value is truncated to an index into Dtable. The overload that leaves the knob
        /// alone is used so the knob is not set again from its own change.
        /// </summary>
        private void knbValue_evnValueChange(int DeviceID, double Value)
        {
            curIndex = (Int32)Value;

            displayTXT(Dtable[curIndex],false);

            if (evnDataChange != null)
            {
                evnDataChange(this, Dtable[curIndex]);
            }
        }

    }
}
