/*
 * Horizontal gain strip for one speaker-side channel: it shows and edits that channel's gain, mute
 * state and name, using an HA_DATA built from the module header. Gain changes from the slider or
 * the text box are written into HAdata.Gain. They are pushed to the device only when
 * SendDirectData is set, and evnGainChange is raised either way. The control is its own
 * DataContext, so the plain properties bChannelLabel, bMuteTag and bEditName reach the XAML only
 * through the explicit OnPropertyChanged calls after each write. The header constructor must run,
 * or SetModdata and a modData assignment must happen, before any data method touches HAdata or
 * modData.
 */
using DSP.Controls.Themes;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SyvoRio.lib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyvoRio.lib.ViewModels;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.DSPmodule
{
    public partial class GainSliderHor : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Handlers receive HAdata.Gain.chLink and the module type OUTPUT_GAIN.
        /// </summary>
        public delegate void ctrDataChange(int[] link, kStruct.MODULE_TYPE modType);
        public event ctrDataChange? evnGainChange;

        static double DefaultMAXdb = 0;
        public double MaxDBvalue
        {
            get { return (double)(GetValue(MaxDBproperty)); }
            set
            {
                SetValue(MaxDBproperty, value);
            }
        }
        private static readonly DependencyProperty MaxDBproperty = DependencyProperty.Register("MAXdbValue", typeof(double), typeof(GainSliderHor), 
            new FrameworkPropertyMetadata(DefaultMAXdb, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onMAXdbChange)));
        /// <summary>
        /// Copies the new maximum into the inner slider and reselects the scale grid. Setting
        /// MaxDBvalue to the value it already holds raises no further change, so the callback does
        /// not recurse.
        /// </summary>
        private static void onMAXdbChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            GainSliderHor? gOBJ = obj as GainSliderHor;
            if (gOBJ != null)
            {
                gOBJ.MaxDBvalue = (double)(args.NewValue);
                gOBJ.sliDB.MaxDBvalue = (double)(args.NewValue);
                gOBJ.SetLabel();
            }
        }

        private static readonly DependencyProperty ChannelLabelProperty = DependencyProperty.Register("ChannelLabel", typeof(bool), typeof(GainSliderHor),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onChannelLabelChange)));
        public bool ChannelLabel
        {
            get { return (bool)(GetValue(ChannelLabelProperty)); }
            set
            {
                SetValue(ChannelLabelProperty, value);
            }
        }
        private static void onChannelLabelChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            GainSliderHor? gOBJ = obj as GainSliderHor;
            if (gOBJ != null)
            {
                // Raises PropertyChanged as well, so bindings that reach ChannelLabel through the
                // DataContext see the new value.
                gOBJ.ChannelLabel = (bool)(args.NewValue);
                gOBJ.OnPropertyChanged(nameof(ChannelLabel));
            }
        }

        private static readonly DependencyProperty MuteButtonProperty = DependencyProperty.Register("MuteButton", typeof(bool), typeof(GainSliderHor),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onMuteButtonChange)));
        public bool MuteButton
        {
            get { return (bool)(GetValue(MuteButtonProperty)); }
            set
            {
                SetValue(MuteButtonProperty, value);
            }
        }
        private static void onMuteButtonChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            GainSliderHor? gOBJ = obj as GainSliderHor;
            if (gOBJ != null)
            {
                gOBJ.MuteButton = (bool)(args.NewValue);
                gOBJ.OnPropertyChanged(nameof(MuteButton));
            }
        }

        /// <summary>
        /// While true, slider change events are ignored. It starts true, so slider changes do
        /// nothing until the first UpdateGain finishes.
        /// </summary>
        bool RESupdate = true;
        public string bChannelLabel { get; set; } = "";
        public string bMuteTag { get; set; } = "";
        private kStruct.tag_module_header modData;
        private HA_DATA HAdata;
        private kStruct.Device_TYPE devType;
        /// <summary>
        /// When true, gain edits are also sent to the device through SendCurrentGain before
        /// evnGainChange is raised.
        /// </summary>
        public bool SendDirectData = false;

        public GainSliderHor()
        {
            InitializeComponent();
            this.DataContext = this;
            SetLabel();
        }
        public GainSliderHor(kStruct.tag_module_header hdr)
        {
            InitializeComponent();
            this.DataContext = this;
            // modData must be assigned before UpdateData, which reads its DeviceID and chindex.
            modData = hdr;
            SetModdata(hdr);
            SetLabel();
            UpdateData();

            // Drops any local resources and merges the current theme, so styles follow
            // ThemeControl.CurrentTheme. ThemeChange repeats this when the theme switches.
            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
        }
        public void ThemeChange()
        {
            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
            UpdateLang();
        }
        /// <summary>
        /// Builds and loads a new HAdata for the header, then takes the gain ceiling from it.
        /// Setting MaxDBvalue fires onMAXdbChange, which updates the slider and scale grid.
        /// </summary>
        public void SetModdata(kStruct.tag_module_header hdr)
        {
            devType = SyvoRio.lib.DSPdata.GETmodelData(hdr).DeviceTYPE;
            HAdata = new HA_DATA(hdr);
            HAdata.UpdateData();
            this.MaxDBvalue = HAdata.Gain.MaxGain;
            UpdateGain();
        }
        /// <summary>
        /// Any positive ceiling, for example 12, shows grd12Scale; a ceiling of 0 or below shows
        /// grd0Scale.
        /// </summary>
        private void SetLabel()
        {
            if (MaxDBvalue > 0)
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
        public void UpdateData()
        {
            bChannelLabel = SyvoRio.lib.DSPdata.GetCHName(modData.DeviceID, modData.chindex, IOside.SpeakerSide);
            OnPropertyChanged(nameof(bChannelLabel));
            bMuteTag = HAdata.MuteStyle;
            OnPropertyChanged(nameof(bMuteTag));
            UpdateGain();
        }
        /// <summary>
        /// Refreshes only the part named by mod. Module types other than CH_NAME, OUTPUT_GAIN and
        /// MUTE are ignored.
        /// </summary>
        public void UpdateData(kStruct.MODULE_TYPE mod)
        {
            if (mod == kStruct.MODULE_TYPE.CH_NAME)
            {
                bChannelLabel = SyvoRio.lib.DSPdata.GetCHName(modData.DeviceID, modData.chindex, IOside.SpeakerSide);
                OnPropertyChanged(nameof(bChannelLabel));
                return;
            }
            else if (mod == kStruct.MODULE_TYPE.OUTPUT_GAIN)
            {
                UpdateGain();
                return;
            }
            if (mod == kStruct.MODULE_TYPE.MUTE)
            {
                bMuteTag = HAdata.MuteStyle;
                OnPropertyChanged(nameof(bMuteTag));
                return;
            }
        }
        /// <summary>
        /// Pushes the stored gain to the slider and text with RESupdate raised, so any
        /// evnValueChange raised by the slider meanwhile is discarded rather than written back.
        /// </summary>
        public void UpdateGain()
        {
            RESupdate = true;
            sliDB.dbValue = HAdata.Gain.Gain_db;
            txtDB.Text = HAdata.Gain.Gain_str_short;
            RESupdate = false;
        }

        /// <summary>
        /// User slider move: the new dB is stored in HAdata, the short text is refreshed, and
        /// listeners are notified.
        /// </summary>
        private void sliDB_evnValueChange(double dbValue)
        {
            if (RESupdate) return;
            HAdata.Gain.Gain_db = dbValue;
            txtDB.Text = HAdata.Gain.Gain_str_short;
            if (SendDirectData)
            {
                HAdata.Gain.SendCurrentGain();
                if (evnGainChange != null) evnGainChange(HAdata.Gain.chLink, kStruct.MODULE_TYPE.OUTPUT_GAIN);
            }
            else
            {
                if (evnGainChange != null) evnGainChange(HAdata.Gain.chLink, kStruct.MODULE_TYPE.OUTPUT_GAIN);
            }
        }
        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Spaces are removed from the clicked label's content before parsing, so "- 6" becomes
            // -6, which is then set on the slider.
            string? strValue = (sender as Label)!.Content.ToString()!.Replace(" ", "");
            double dvalue = double.Parse(strValue);
            sliDB.dbValue = dvalue;
        }
        private void cmdMute_Click(object sender, RoutedEventArgs e)
        {
            // FLIP toggles the mute in HAdata; the tag is then reread so the button style follows.
            HAdata.Mute = kMUTE.FLIP;
            bMuteTag = HAdata.MuteStyle;
            OnPropertyChanged(nameof(bMuteTag));
        }

        public bool bEditName { get; set; } = false;
        /// <summary>
        /// A left double-click opens the name editor seeded with the current label. A single click
        /// while editing commits the edited text to the label and to the device through
        /// CHANNEL_STRIP.
        /// </summary>
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
            {
                txtEditName.Text = bChannelLabel;
                bEditName = true;
                OnPropertyChanged(nameof(bEditName));
            }
            else if (e.ClickCount == 1 && bEditName == true)
            {
                bChannelLabel = txtEditName.Text;
                OnPropertyChanged(nameof(bChannelLabel));
                bEditName = false;
                OnPropertyChanged(nameof(bEditName));
                SyvoRio.lib.ManageDSP.CHANNEL_STRIP(modData, txtEditName.Text);
            }
        }
        /// <summary>
        /// Enter commits the edited name the same way a click or focus loss does. Other keys are
        /// left to the TextBox.
        /// </summary>
        private void txtEditName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            bEditName = false;
            OnPropertyChanged(nameof(bEditName));
            bChannelLabel = txtEditName.Text;
            OnPropertyChanged(nameof(bChannelLabel));
            SyvoRio.lib.ManageDSP.CHANNEL_STRIP(modData, txtEditName.Text);
        }
        private void txtEditName_LostFocus(object sender, RoutedEventArgs e)
        {
            bChannelLabel = txtEditName.Text;
            OnPropertyChanged(nameof(bChannelLabel));
            bEditName = false;
            OnPropertyChanged(nameof(bEditName));
            SyvoRio.lib.ManageDSP.CHANNEL_STRIP(modData, txtEditName.Text);
        }

        //Gain
        private void txtDB_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            e.Handled = true;
            // Splitting on '-' keeps only the last piece as the number, so "-6" gives ["", "6"]
            // and "3-5" gives ["3", "5"].
            string?[] num = (sender as TextBox)!.Text.Split('-');
            double dB;
            // Unparsable text is discarded by redisplaying the stored gain.
            if (!double.TryParse(num[num.Length - 1], out dB))
            {
                UpdateGain();
                return;
            }
            // Any '-' in the text makes the value negative: 6 - 12 = -6.
            if (num.Length > 1) dB -= (dB * 2);

            // Clamps to the gain range, for example 20 with MaxGain 12 becomes 12.
            if (dB > HAdata.Gain.MaxGain) dB = HAdata.Gain.MaxGain;
            else if (dB < HAdata.Gain.MinGain) dB = HAdata.Gain.MinGain;

            HAdata.Gain.Gain_db = dB;
            UpdateGain();
            if (SendDirectData)
            {
                HAdata.Gain.SendCurrentGain();
                if (evnGainChange != null) evnGainChange(HAdata.Gain.chLink, kStruct.MODULE_TYPE.OUTPUT_GAIN);
            }
            else
            {
                if (evnGainChange != null) evnGainChange(HAdata.Gain.chLink, kStruct.MODULE_TYPE.OUTPUT_GAIN);
            }
        }
        /// <summary>
        /// Up and Down arrows step the stored gain and refresh the display. This path neither sends
        /// the gain nor raises evnGainChange.
        /// </summary>
        private void txtDB_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                HAdata.Gain.INCgain();
                UpdateGain();
            }
            else if (e.Key == Key.Down)
            {
                HAdata.Gain.DECgain();
                UpdateGain();
            }
        }
        /// <summary>
        /// Leaving the box drops any text typed without Enter and shows the stored gain again.
        /// </summary>
        private void txtDB_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateGain();
        }
        private void txtDB_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                HAdata.Gain.INCgain();
                UpdateGain();
            }
            else if (e.Delta < 0)
            {
                HAdata.Gain.DECgain();
                UpdateGain();
            }
            // Marking the wheel event handled keeps it from scrolling a parent.
            e.Handled = true;
        }
        /// <summary>
        /// The first click on an unfocused box only focuses it; marking the click handled stops it
        /// from placing the caret.
        /// </summary>
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            TextBox? textBox = sender as TextBox;
            if (textBox != null
                && !textBox.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                textBox.Focus();
            }
        }
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed text containing any character other than digits, '.' or '-'.
            System.Text.RegularExpressions.Regex regex = new("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            TextBox? tb = sender as TextBox;
            if (tb != null)
            {
                tb.SelectAll();
            }
        }

        private void UpdateLang()
        {
            // Sets the gain caption and its right margin for Thai or for any other language; this
            // runs from ThemeChange.
            if (ConfigService.SWlang == LangType.TH_lang)
            {
                txtGain.Text = "ความดัง";
                txtGain.Margin = new Thickness(0, 3, 1, 0);
            }
            else
            {
                txtGain.Text = "GAIN";
                txtGain.Margin = new Thickness(0, 3, 5, 0);
            }
        }
    }
}
