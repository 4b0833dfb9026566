/*
 * A WPF user control that shows an editable value for one EQ parameter, with increment and
 * decrement buttons. The txt and EQtype dependency properties bind two-way. A change to EQtype
 * recomputes the header text eqTypeName and raises PropertyChanged so bindings refresh. The
 * buttons do not change the value themselves; they raise evnINC or evnDEC with the current EQtype
 * and leave the change to subscribers.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.EQ
{
    public partial class SpinnerEQ : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public delegate void ButtonCMD(EQ_CMD cmd);
        public event ButtonCMD? evnINC;
        public event ButtonCMD? evnDEC;

        /// <summary>
        /// Defaults to "0" and binds two-way by default, so edited text is written back to the
        /// bound source.
        /// </summary>
        public static readonly DependencyProperty txtProperty = DependencyProperty.Register(nameof(txt), typeof(string), typeof(SpinnerEQ),
            new FrameworkPropertyMetadata("0", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, onTXTchange));
        public string txt
        {
            get => (string)GetValue(txtProperty);
            set => SetValue(txtProperty, value);
        }
        private static void onTXTchange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Raises PropertyChanged for txt on top of the dependency-property notification.
            if (obj is SpinnerEQ user) { user.txt = (string)args.NewValue; user.OnPropertyChanged(nameof(user.txt)); }
        }
        public static readonly DependencyProperty EQtypeProperty = DependencyProperty.Register(nameof(EQtype), typeof(EQ_CMD), typeof(SpinnerEQ),
            new FrameworkPropertyMetadata(EQ_CMD.Undef, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, onHeaderChange));

        public EQ_CMD EQtype
        {
            get => (EQ_CMD)GetValue(EQtypeProperty);
            set => SetValue(EQtypeProperty, value);
        }

        private static void onHeaderChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is SpinnerEQ user) { user.EQtype = (EQ_CMD)args.NewValue; user.UpdateEQtype(); }
        }

        /// <summary>
        /// The default "Q" matches the header UpdateEQtype picks for any EQtype other than Freq or
        /// Gain, including Undef.
        /// </summary>
        public string eqTypeName { get; set; } = "Q";

        public SpinnerEQ()
        {
            InitializeComponent();
            // Makes the control its own binding source, so the XAML can bind to txt and eqTypeName
            // directly.
            DataContext = this;
        }

        private void UpdateEQtype()
        {
            string EQ_header = "Q";
            if (EQtype is EQ_CMD.Freq) EQ_header = "Freq";
            else if (EQtype is EQ_CMD.Gain) EQ_header = "Gain";
            // Notifies only on a real change. For example, Freq to Gain raises it, but Undef to Q
            // does not, since both show "Q".
            if (eqTypeName != EQ_header) { eqTypeName = EQ_header; OnPropertyChanged(nameof(eqTypeName)); }
        }

        private void INC_Click(object sender, RoutedEventArgs e)
        {
            // Passes EQtype so one shared handler can tell the Freq, Gain and Q spinners apart.
            if (evnINC != null) evnINC(EQtype);
        }

        private void DEC_Click(object sender, RoutedEventArgs e)
        {
            if (evnDEC != null) evnDEC(EQtype);
        }

        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
                textBox.SelectAll();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Any typed chunk with a character other than a digit, dot or minus is rejected. Each
            // chunk is checked alone, so "1.-2" still passes.
            Regex regex = new Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBox textBox)
                if (!textBox.IsKeyboardFocusWithin)
                {
                    // When the box is not yet focused, the click is swallowed and the box takes
                    // focus instead, so the click does not place the caret.
                    e.Handled = true;
                    textBox.Focus();
                }
        }
    }
}
