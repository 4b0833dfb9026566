/*
 * A WPF user control that shows and edits one gain value in dB through a slider (sliDB), a text
 * box (txtDB) and clickable scale labels, backed by a Gain_DATA object built from a module header.
 * Gain stays null until InitialModule runs, so that call has to come before any handler that
 * touches Gain. Edits from the slider, labels, arrow keys, mouse wheel or Enter are written into
 * Gain and raised through evnGainChange with the channel link array and module type. Refreshes
 * from code set RESupdate so that the slider's change callback does not send them back out.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DSP.Controls.Themes;
using SyvoRio.lib;
using SyvoRio.lib.ViewModels;
using kStruct = SyvoRio.lib.kStruct;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.DSPmodule
{
    public partial class GainSlider : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Listeners receive the current channel link array and the module type that this slider
        /// reports.
        /// </summary>
        public delegate void ctrDataChange(int[] link, kStruct.MODULE_TYPE modType);

        public event ctrDataChange evnGainChange;

        public Gain_DATA Gain { get; set; }

        /// <summary>
        /// Normal is the default, which matches the initial GAIN value of mod_type.
        /// </summary>
        private static GainType DefaultGainType = GainType.Normal;

        private static readonly DependencyProperty SliderGainTypeProperty = DependencyProperty.Register(
            "SliderGainType", typeof(GainType), typeof(GainSlider),
            new FrameworkPropertyMetadata(DefaultGainType, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(GainTypeChange)));

        public GainType SliderGainType
        {
            get { return (GainType)GetValue(SliderGainTypeProperty); }
            set { SetValue(SliderGainTypeProperty, value); }
        }

        /// <summary>
        /// Maps the gain type to the module type reported in evnGainChange. A value other than
        /// Normal, Input or Output leaves mod_type as it was.
        /// </summary>
        private static void GainTypeChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            GainSlider slider = obj as GainSlider;
            if (slider != null)
            {
                slider.SliderGainType = (GainType)args.NewValue;
                if (slider.SliderGainType == GainType.Normal)
                {
                    slider.mod_type = kStruct.MODULE_TYPE.GAIN;
                }
                else if (slider.SliderGainType == GainType.Input)
                {
                    slider.mod_type = kStruct.MODULE_TYPE.INPUT_GAIN;
                }
                else if (slider.SliderGainType == GainType.Output)
                {
                    slider.mod_type = kStruct.MODULE_TYPE.OUTPUT_GAIN;
                }
            }
        }

        private static double DefaultMAXdb = 0d;

        /// <summary>
        /// With the default of 0 dB, SetLabel shows grd0Scale; a maximum above zero switches it to
        /// grd12Scale.
        /// </summary>
        private static readonly DependencyProperty MaxDBproperty = DependencyProperty.Register(
            "MAXdbValue", typeof(double), typeof(GainSlider),
            new FrameworkPropertyMetadata(DefaultMAXdb, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onMAXdbChange)));

        public double MaxDBvalue
        {
            get { return (double)GetValue(MaxDBproperty); }
            set { SetValue(MaxDBproperty, value); }
        }

        /// <summary>
        /// Copies the new maximum onto the inner slider and reruns SetLabel so the visible scale
        /// follows the range.
        /// </summary>
        private static void onMAXdbChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            GainSlider slider = obj as GainSlider;
            if (slider != null)
            {
                slider.MaxDBvalue = (double)args.NewValue;
                slider.sliDB.MaxDBvalue = (double)args.NewValue;
                slider.SetLabel();
            }
        }

        /// <summary>
        /// The default lower bound of the range is -80 dB.
        /// </summary>
        private static double DefaultMINdb = -80d;

        private static readonly DependencyProperty MinDBproperty = DependencyProperty.Register(
            "MINdbValue", typeof(double), typeof(GainSlider),
            new FrameworkPropertyMetadata(DefaultMINdb, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onMINdbChange)));

        public double MinDBvalue
        {
            get { return (double)GetValue(MinDBproperty); }
            set { SetValue(MinDBproperty, value); }
        }

        /// <summary>
        /// SetLabel reads only the maximum, so a new minimum reapplies the same scale choice.
        /// </summary>
        private static void onMINdbChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            GainSlider slider = obj as GainSlider;
            if (slider != null)
            {
                slider.MinDBvalue = (double)args.NewValue;
                slider.sliDB.MinDBvalue = (double)args.NewValue;
                slider.SetLabel();
            }
        }

        private kStruct.tag_module_header modData = new kStruct.tag_module_header(0);
        /// <summary>
        /// Starts true, so slider callbacks are ignored until the first UpdateGain clears the flag.
        /// </summary>
        private bool RESupdate = true;
        private kStruct.MODULE_TYPE mod_type = kStruct.MODULE_TYPE.GAIN;

        /// <summary>
        /// Header font size for bindings. InitialModule does not call UpdateLang, so the value
        /// stays 16 until ThemeChange runs.
        /// </summary>
        public int bHeaderSize { get; set; } = 16;

        public GainSlider()
        {
            InitializeComponent();
            // Binding to itself lets the XAML reach Gain and bHeaderSize.
            DataContext = this;
            SetLabel();
        }

        /// <summary>
        /// The order matters: the header is adjusted first, then Gain is built, then the range is
        /// set, then the value is synced.
        /// </summary>
        public void InitialModule(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            // Only Input and Output override IOside. For Normal, the header's own IOside is kept.
            if (SliderGainType == GainType.Input)
            {
                modData.IOside = IOside.InputGain;
            }
            else if (SliderGainType == GainType.Output)
            {
                modData.IOside = IOside.OutputGain;
            }
            // PropertyChanged lets existing bindings pick up the new Gain object.
            Gain = new Gain_DATA(modData);
            OnPropertyChanged("Gain");
            DataContext = this;
            // The property callbacks fire only when a value actually changes, so the next two
            // lines push the range to sliDB directly in case the values match the current ones.
            MaxDBvalue = Gain.MaxGain;
            MinDBvalue = Gain.MinGain;
            sliDB.MinDBvalue = MinDBvalue;
            sliDB.MaxDBvalue = MaxDBvalue;
            UpdateGain();
            Resources.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
        }

        /// <summary>
        /// Reapplies the current theme and then refreshes the header size for the interface
        /// language.
        /// </summary>
        public void ThemeChange()
        {
            Resources.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
            UpdateLang();
        }

        private void UpdateLang()
        {
            if (ConfigService.SWlang == LangType.Chinese)
            {
                bHeaderSize = 18;
            }
            else
            {
                bHeaderSize = 16;
            }
            OnPropertyChanged("bHeaderSize");
        }

        /// <summary>
        /// Picks one of two scale grids from the maximum alone. For example, a maximum of 6 shows
        /// grd12Scale, while a maximum of 0 or below shows grd0Scale.
        /// </summary>
        private void SetLabel()
        {
            if (MaxDBvalue > 0d)
            {
                grd0Scale.Visibility = Visibility.Collapsed;
                grd12Scale.Visibility = Visibility.Visible;
            }
            else
            {
                grd12Scale.Visibility = Visibility.Collapsed;
                grd0Scale.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The link array set here is what every later evnGainChange event carries.
        /// </summary>
        public void UpdateLink(int[] LinkData)
        {
            Gain.chLink = LinkData;
        }

        /// <summary>
        /// RESupdate is held true while sliDB.dbValue is set, so the slider's change event is not
        /// taken as user input and is not raised again.
        /// </summary>
        public void UpdateGain()
        {
            RESupdate = true;
            Gain.UpdateData();
            sliDB.dbValue = Gain.Gain_db;
            RESupdate = false;
        }

        public void UpdateGainLabel()
        {
            // SetCurrentValue keeps txtDB's Gain.Gain_str_short binding in place.
            txtDB.SetCurrentValue(TextBox.TextProperty, Gain.Gain_str_short);
        }

        public void SendCurrentGain()
        {
            Gain.SendCurrentGain();
        }

        /// <summary>
        /// Ignored during refreshes from code. Otherwise the slider value becomes the gain and
        /// listeners are told.
        /// </summary>
        private void sliDB_evnValueChange(double dbValue)
        {
            if (RESupdate)
            {
                return;
            }
            Gain.Gain_db = dbValue;
            evnGainChange?.Invoke(Gain.chLink, mod_type);
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Spaces are removed before parsing, so a label showing "- 12" becomes -12.
            double value = double.Parse((sender as Label).Content.ToString().Replace(" ", ""));
            sliDB.dbValue = value;
            Gain.Gain_db = value;
            evnGainChange?.Invoke(Gain.chLink, mod_type);
        }

        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                textBox.SelectAll();
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Blocks any typed text that has a character other than a digit, dot or minus. The
            // order of those characters is not checked, so "1-2" can still be typed and is
            // rejected later by TryParse in txtDB_KeyUp.
            Regex regex = new Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// A click on an unfocused box is swallowed and only gives it focus, so the click does not
        /// replace a selection made when focus arrives.
        /// </summary>
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null && !textBox.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                textBox.Focus();
            }
        }

        private void txtDB_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down step the gain through Gain, then move the slider to Gain.Gain_db and
            // raise the change event.
            if (e.Key == Key.Up)
            {
                Gain.INCgain();
                sliDB.dbValue = Gain.Gain_db;
                evnGainChange?.Invoke(Gain.chLink, mod_type);
            }
            else if (e.Key == Key.Down)
            {
                Gain.DECgain();
                sliDB.dbValue = Gain.Gain_db;
                evnGainChange?.Invoke(Gain.chLink, mod_type);
            }
        }

        /// <summary>
        /// Only Enter commits the text. Other keys leave the text unapplied.
        /// </summary>
        private void txtDB_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
            {
                return;
            }
            e.Handled = true;
            double value;
            if (double.TryParse(txtDB.Text, out value))
            {
                sliDB.dbValue = value;
                Gain.Gain_db = value;
                evnGainChange?.Invoke(Gain.chLink, mod_type);
            }
            else
            {
                // On text that does not parse, Gain refreshes its data under RESupdate, so nothing
                // is sent out.
                RESupdate = true;
                Gain.UpdateData();
                RESupdate = false;
            }
        }

        private void txtDB_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The sign of Delta gives the direction, and a zero delta does nothing.
        /// </summary>
        private void txtDB_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                Gain.INCgain();
                sliDB.dbValue = Gain.Gain_db;
                evnGainChange?.Invoke(Gain.chLink, mod_type);
            }
            else if (e.Delta < 0)
            {
                Gain.DECgain();
                sliDB.dbValue = Gain.Gain_db;
                evnGainChange?.Invoke(Gain.chLink, mod_type);
            }
        }
    }
}
