/*
 * Shows one value picked from a fixed table chosen by SpinType (Q factor, frequency, EQ gain or HA
 * gain) and tracks its position in curIndex. The up and down buttons, the mouse wheel and the
 * arrow keys move that position by one, stopping at either end. Enter snaps typed text to the
 * first table entry at or above it. Each of these raises evnDataChange with the table value. Every
 * path shows its value through displayTXT, which updates txtNumber; Dvalue and Dindex read that
 * number back by searching the table.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DSP.Controls.EQ
{
    /// <summary>
    /// Interaction logic for Spinner.xaml
    /// </summary>
    public partial class Spinner : UserControl
    {
        /// <summary>
        /// Changing the type swaps the table behind Dtable, so the callback must re-check curIndex
        /// against the new length.
        /// </summary>
        private static readonly DependencyProperty SpinTypeProperty = DependencyProperty.Register("SpinType",
                                              typeof(SpinFragType),
                                              typeof(Spinner),
                                              new FrameworkPropertyMetadata(SpinFragType.EQ_QV,
                                             FrameworkPropertyMetadataOptions.AffectsRender,
                                             onSpinTypeChange));

        private static void onSpinTypeChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var sp = obj as Spinner;
            if (sp != null)
            {
                sp.SpinType = (SpinFragType)args.NewValue;
                // Clamps a position that is past the end of the new table; for example, index 40
                // in a 30-entry table becomes 29.
                if (sp.curIndex >= sp.Dtable.Length) sp.curIndex = sp.Dtable.Length - 1;
                sp.displayTXT(sp.Dtable[sp.curIndex]);
            }
        }

        [System.ComponentModel.Category("Spinner")]
        public SpinFragType SpinType
        {
            get { return (SpinFragType)GetValue(SpinTypeProperty); }
            set
            {
                SetValue(SpinTypeProperty, value);
            }
        }
        const SpinFragType DefaultSpin = SpinFragType.EQ_QV;
               
        /// <summary>
        /// The second argument carries the table value itself, not its position.
        /// </summary>
        public delegate void ValueChangedEventHandler(object Sender, double DataIndex);

        [System.ComponentModel.Category("Spinner")]
        public event ValueChangedEventHandler evnDataChange;


        /// <summary>
        /// Position in Dtable of the value last chosen; stepping keeps it between 0 and Length - 1.
        /// </summary>
        int curIndex;
        double[] Dtable
        {
            get
            {
                switch (SpinType)
                {
                    case SpinFragType.EQ_Freq:
                        return SyvoRio.lib.FFTConstaint.FreqTable;
                    case SpinFragType.EQ_Gain:
                        return SyvoRio.lib.FFTConstaint.EqGain;
                    case SpinFragType.HA_Gain:
                        return SyvoRio.lib.FFTConstaint.haGain;
                    default:
                        return SyvoRio.lib.FFTConstaint.QVFactorTable;
                }
            }
        }
        /// <summary>
        /// The getter returns the first table entry at or above the displayed number. The setter
        /// shows the given value unchanged in the text while moving curIndex to that snapped entry.
        /// </summary>
        public double Dvalue
        {
            get
            {
                return Dtable[GetIndex(txtNumber)];
            }
            set
            {
                displayTXT(value);
                curIndex = GetIndex(value);
            }
        }
        /// <summary>
        /// Positions past the end are clamped to the last entry before display.
        /// </summary>
        public int Dindex
        {
            get
            {
                return GetIndex(txtNumber);
            }
            set
            {   if (value >= Dtable.Length) value = Dtable.Length - 1;
                displayTXT(Dtable[value]);
                curIndex = value;
            }
        }
        public string Dtxt
        {
            get { return txtNumber.ToString(); }
            set
            {
                displayTXT(Convert.ToDouble(value));
                curIndex = GetIndex(txtNumber);
            }
        }

        /// <summary>
        /// Values set by the parent are applied after construction, so SpinType is normally still
        /// EQ_QV here; other types are first shown by onSpinTypeChange.
        /// </summary>
        public Spinner()
        {
            InitializeComponent();
            if (SpinType == SpinFragType.EQ_QV) displayTXT(Dtable[curIndex]);
        }      
        public void SpinUpdateType()
        {
            switch (SpinType)
            {
                case SpinFragType.EQ_QV:
                    break;
                case SpinFragType.EQ_Gain:
                    break;
                case SpinFragType.EQ_Freq:
                    break;
            }
        }

        /// <summary>
        /// Raw number last passed to displayTXT, which may be off-table when set through Dvalue or
        /// Dtxt.
        /// </summary>
        double txtNumber;
        /// <summary>
        /// The tooltip holds the full value, since KiloFormat can shorten it; HA_Gain leaves the
        /// header label as it was.
        /// </summary>
        private void displayTXT(double value)
        {
            txtNumber = value;
            switch (SpinType)
            {
                case SpinFragType.EQ_QV:
                    labHead.Content = "Q";
                    txtData.Text = KiloFormat(value);
                    txtData.ToolTip= value.ToString();
                    break;
                case SpinFragType.EQ_Freq:
                    labHead.Content = "Freq";
                    txtData.Text = KiloFormat(value);
                    txtData.ToolTip = value.ToString();
                    break;
                case SpinFragType.EQ_Gain:
                    labHead.Content = "Gain";
                    txtData.Text = KiloFormat(value);
                    txtData.ToolTip = value.ToString();
                    break;
                case SpinFragType.HA_Gain:
                    txtData.Text = KiloFormat(value);
                    txtData.ToolTip = value.ToString();
                    break;
            }            
        }
        /// <summary>
        /// Linear search for the first entry not below the input, falling back to the last index.
        /// For a table 0.5, 1, 2: input 1.2 gives 2, input 0 gives 0, and input 5 gives 2.
        /// </summary>
        private int GetIndex(double Sindex)
        {
            int index = Dtable.Length - 1;
            for (int i = 0; i < Dtable.Length; i++)
            {
                if (Dtable[i] >= Sindex) { index = i; break; }
            }
            return index;
        }

        /// <summary>
        /// Same thresholds and output as HightPassFilter.KiloFormat; for example, 1500 shows as
        /// "1.5K".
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

        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)  tb.SelectAll();
        }
        /// <summary>
        /// Blocks any typed text with a character other than a digit, '.' or '-'.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        private void TxtData_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                // Only the part after the last '-' is parsed, and any '-' makes it negative: "-3"
                // gives -3, and so does "2-3".
                var str = txtData.Text.Split('-');
                double inx;
                if (!double.TryParse(str[str.Length - 1], out inx))
                {
                    // Unparsable text is replaced by the current table value, and no event is
                    // raised.
                    displayTXT(Dtable[curIndex]);
                    return;
                }
                // Subtracting twice the value negates it.
                if (str.Length > 1) inx -= inx * 2;
                curIndex = GetIndex(inx); displayTXT(Dtable[curIndex]);
                if (evnDataChange != null)evnDataChange(this, Dtable[curIndex]);                
            }
        }

        /// <summary>
        /// Unlike the buttons and the wheel, the arrow keys raise the event only when the position
        /// actually moves.
        /// </summary>
        private void TxtData_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            { if (curIndex < Dtable.Length - 1) { curIndex++; displayTXT(Dtable[curIndex]); if (evnDataChange != null) evnDataChange(this, Dtable[curIndex]); } }
            else if (e.Key == Key.Down)
            { if (curIndex > 0) { curIndex--; displayTXT(Dtable[curIndex]); if (evnDataChange != null) evnDataChange(this, Dtable[curIndex]); } }
        }

        /// <summary>
        /// Throws away unconfirmed typing by showing the current table value again.
        /// </summary>
        private void TxtData_LostFocus(object sender, RoutedEventArgs e)
        {
            displayTXT(Dtable[curIndex]);
        }

        /// <summary>
        /// A Delta of zero or a step at either end still redisplays and raises the event with the
        /// unchanged value.
        /// </summary>
        private void TxtData_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if(e.Delta > 0)
            {
                if (curIndex < Dtable.Length - 1) curIndex++;
            }
            else if(e.Delta < 0)
            {
                if (curIndex > 0) curIndex--;
            }
            displayTXT(Dtable[curIndex]);
            if (evnDataChange != null)evnDataChange(this, Dtable[curIndex]);
        }

        /// <summary>
        /// On the first click into an unfocused box, marking the click handled stops it from
        /// placing the caret, so any selection made on focus stays.
        /// </summary>
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                if (!tb.IsKeyboardFocusWithin)
                {
                    e.Handled = true;
                    tb.Focus();
                }
            }
        }

        /// <summary>
        /// The event is raised even at the top of the table, with the same value as before.
        /// </summary>
        private void cmdINC_Click(object sender, RoutedEventArgs e)
        {
            if (curIndex < Dtable.Length - 1) curIndex++;
            displayTXT(Dtable[curIndex]); if (evnDataChange != null) evnDataChange(this, Dtable[curIndex]);
        }

        private void cmdDEC_Click(object sender, RoutedEventArgs e)
        {
            if (curIndex > 0) curIndex--;
            displayTXT(Dtable[curIndex]); if (evnDataChange != null) evnDataChange(this, Dtable[curIndex]);
        }
    }
}
