/*
 * A head-amp channel strip control that binds its XAML to itself and mirrors one input channel's
 * gain, mute, phase and phantom state from an HA_DATA model. The model is built from the module
 * header passed to the constructor. User input from the buttons, knob, gain text box, arrow keys
 * and mouse wheel changes the model first. It then refreshes the bound strings and the knob, and
 * raises evnDataChange with the channel's link array, channel index and module type. UpdateData
 * pulls the model back into the view without raising that event. The channel name can be edited in
 * place and is written out through ManageDSP.CHANNEL_STRIP.
 */
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;
using SyvoRio.lib.ViewModels;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DSP.Controls.WindowsUI;

namespace DSP.Controls.HeadAmp
{
    /// <summary>
    /// Interaction logic for HActrl.xaml
    /// </summary>
    public partial class HActrl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Every call in this class passes the property name explicitly, because the calls come
        /// from methods rather than from the property getters or setters themselves.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Shows "CH0" until the header constructor or UpdateData replaces it with the name from
        /// DSPdata.GetCHName for this device, channel index and input side.
        /// </summary>
        public string Chname { get; set; } = "CH0";
        /// <summary>
        /// The DeviceID and chindex in this header identify the channel for name lookups, for
        /// evnDataChange and for name writes.
        /// </summary>
        private tag_module_header modData;
        /// <summary>
        /// Holds the gain, mute, phase, phantom and link state that every handler reads and
        /// changes; it is assigned only by the header constructor.
        /// </summary>
        private HA_DATA HAdata;
        #region Dependency property

        /// <summary>
        /// Defaults to false, while the other four flags below default to true.
        /// </summary>
        private static readonly DependencyProperty incButtonProperty =
        DependencyProperty.Register("incButton", typeof(bool),
            typeof(HActrl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onIncButtonChange)
            ));

        /// <summary>
        /// Writes the new value back through the wrapper, which is an equal SetValue and fires no
        /// second callback, and then raises PropertyChanged for listeners that bind through
        /// INotifyPropertyChanged. The other flag callbacks follow the same pattern.
        /// </summary>
        private static void onIncButtonChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var custom = obj as HActrl;
            if (custom is not null)
            {
                custom.incButton = (bool)args.NewValue;
                custom.OnPropertyChanged("incButton");
            }
        }
        public bool incButton
        {
            get => (bool)GetValue(incButtonProperty);
            set => SetValue(incButtonProperty, value);
        }

        private static readonly DependencyProperty ChannelLabelProperty =
        DependencyProperty.Register("ChannelLabel", typeof(bool),
            typeof(HActrl),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onChannelLabelChange)
            ));

        private static void onChannelLabelChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var custom = obj as HActrl;
            if (custom is not null)
            {
                custom.ChannelLabel = (bool)args.NewValue;
                custom.OnPropertyChanged("ChannelLabel");
            }
        }
        public bool ChannelLabel
        {
            get => (bool)GetValue(ChannelLabelProperty);
            set => SetValue(ChannelLabelProperty, value);
        }

        private static readonly DependencyProperty PhantomProperty =
        DependencyProperty.Register("Phantom", typeof(bool),
            typeof(HActrl),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onPhantomChange)
            ));

        private static void onPhantomChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var custom = obj as HActrl;
            if (custom is not null)
            {
                custom.Phantom = (bool)args.NewValue;
                custom.OnPropertyChanged("Phantom");
            }
        }
        public bool Phantom
        {
            get => (bool)GetValue(PhantomProperty);
            set => SetValue(PhantomProperty, value);
        }

        private static readonly DependencyProperty PhaseProperty =
        DependencyProperty.Register("Phase", typeof(bool),
            typeof(HActrl),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onPhaseChange)
            ));

        private static void onPhaseChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var custom = obj as HActrl;
            if (custom is not null)
            {
                custom.Phase = (bool)args.NewValue;
                custom.OnPropertyChanged("Phase");
            }
        }
        public bool Phase
        {
            get => (bool)GetValue(PhaseProperty);
            set => SetValue(PhaseProperty, value);
        }

        /// <summary>
        /// The dependency property is registered under the name "Mute", while its wrapper and the
        /// PropertyChanged notification use "Mutebutton".
        /// </summary>
        private static readonly DependencyProperty MutebuttonProperty =
        DependencyProperty.Register("Mute", typeof(bool),
            typeof(HActrl),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(onMuteChange)
            ));

        private static void onMuteChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var custom = obj as HActrl;
            if (custom is not null)
            {
                custom.Mutebutton = (bool)args.NewValue;
                custom.OnPropertyChanged("Mutebutton");
            }
        }
        public bool Mutebutton
        {
            get => (bool)GetValue(MutebuttonProperty);
            set => SetValue(MutebuttonProperty, value);
        }

        #endregion
        /// <summary>
        /// Raised only for user-initiated gain, phase and mute changes, with Gain.chLink, this
        /// channel's index and the kind of change. Each raise checks for null because no handler
        /// may be attached.
        /// </summary>
        public event ctrDataChange evnDataChange;
        public delegate void ctrDataChange(int[] link, int chindex, MODULE_TYPE modType);
        /// <summary>
        /// These three strings are the resource keys the XAML binds to. They are set only by
        /// UpdateData and the toggle handlers, which raise PropertyChanged after each change.
        /// </summary>
        public string bPhase { get; set; } = "phase_nor";
        public string bMute { get; set; } = "eq_off_small";
        public string bPhantom { get; set; } = "un_mute";

        public string bTxtGain { get; set; } = "0 db";

        /// <summary>
        /// Holds the number of whole gain steps between the minimum and maximum gain. It stays 0
        /// when the step is not positive.
        /// </summary>
        int gainStepCount = 0;
        /// <summary>
        /// This constructor never assigns HAdata, so any handler or property that touches the model
        /// needs an instance built with the header constructor.
        /// </summary>
        public HActrl()
        {
            InitializeComponent();
            this.DataContext = this;
        }
        public HActrl(tag_module_header hdr)
        {
            modData = hdr;
            // The model is created before InitializeComponent so that it exists before the XAML is
            // loaded.
            HAdata = new HA_DATA(modData);
            InitializeComponent();
            this.DataContext = this;

            Chname = DSPdata.GetCHName(modData.DeviceID, modData.chindex, IOside.INPUT);
            OnPropertyChanged("Chname");
            // The check avoids dividing by a zero step. For example, a range of 0 to 60 with a
            // step of 7 gives 60/7 = 8.57, which truncates to 8.
            if (HAdata.Gain.StepGain > 0)
            {
                gainStepCount = (int)((HAdata.Gain.MaxGain - HAdata.Gain.MinGain) / HAdata.Gain.StepGain);
            }
            // The knob only exists after InitializeComponent, so its range is set here from the
            // model's gain limits.
            knbGain.MinimumValue = HAdata.Gain.MinGain;
            knbGain.MaximumValue = HAdata.Gain.MaxGain;

        }

        /// <summary>
        /// Refreshes every bound value from the model and raises no evnDataChange, so a change that
        /// came from elsewhere is not echoed back to listeners.
        /// </summary>
        public void UpdateData()
        {
            bTxtGain = HAdata.Gain.Gain_str;
            OnPropertyChanged("bTxtGain");
            knbGain.Value = HAdata.Gain.Gain_db;
            Chname = DSPdata.GetCHName(modData.DeviceID, modData.chindex, IOside.INPUT);
            OnPropertyChanged("Chname");

            // Mute OFF shows "eq_off_small" and any other value shows "eq_on_small". Below, NORMAL
            // phase maps to "phase_nor", and phantom ON maps to "mute" with anything else mapping
            // to "un_mute".
            if (HAdata.Mute == kMUTE.OFF)
            {
                bMute = "eq_off_small";

            }
            else
            {
                bMute = "eq_on_small";

            }
            OnPropertyChanged("bMute");
            if (HAdata.Phase == kPHASE.NORMAL)
            {
                bPhase = "phase_nor";
            }
            else
            {
                bPhase = "phase_inv";
            }
            OnPropertyChanged("bPhase");

            if (HAdata.Phantom == kPHANTOM.ON)
            {
                bPhantom = "mute";
            }
            else
            {
                bPhantom = "un_mute";
            }
            OnPropertyChanged("bPhantom");

        }

        /// <summary>
        /// Only a HEADAMP_NAME change is handled, by reloading the channel name. Every other module
        /// type is ignored.
        /// </summary>
        public void UpdateData(MODULE_TYPE mod)
        {
            switch (mod)
            {
                case MODULE_TYPE.HEADAMP_NAME:
                    Chname = DSPdata.GetCHName(modData.DeviceID, modData.chindex, IOside.INPUT);
                    OnPropertyChanged("Chname");
                    break;

            }
            
        }
        /// <summary>
        /// Exposes the model's link byte; SetLink changes it through HAdata.LinkSelectChange.
        /// </summary>
        public byte LinkNum
        {
            get
            {
                return HAdata.Link;
            }
        }
        /// <summary>
        /// The order is to step the model, copy its formatted text and dB value into the view, and
        /// then notify listeners. The same sequence repeats in the arrow-key, wheel and Enter
        /// handlers.
        /// </summary>
        private void INCgain_Click(object sender, RoutedEventArgs e)
        {
            HAdata.Gain.INCgain();
            
            bTxtGain = HAdata.Gain.Gain_str;
            OnPropertyChanged("bTxtGain");
            knbGain.Value = HAdata.Gain.Gain_db;
            if(evnDataChange != null)
            evnDataChange(HAdata.Gain.chLink, modData.chindex, MODULE_TYPE.HEADAMP_GAIN);
        }

        private void DECgain_Click(object sender, RoutedEventArgs e)
        {
            HAdata.Gain.DECgain();
            bTxtGain = HAdata.Gain.Gain_str;
            OnPropertyChanged("bTxtGain");
            knbGain.Value = HAdata.Gain.Gain_db;
            if (evnDataChange != null)
                evnDataChange(HAdata.Gain.chLink, modData.chindex, MODULE_TYPE.HEADAMP_GAIN);
        }

        /// <summary>
        /// The setter stores the raw gain, sends it through SendCurrentGain and refreshes the view,
        /// but raises no evnDataChange.
        /// </summary>
        public short GainValue
        {
            get
            {
                return HAdata.Gain.Gain;
            }
            set
            {
                HAdata.Gain.Gain = value;
                HAdata.Gain.SendCurrentGain();

                UpdateData();
            }
        }
        /// <summary>
        /// The setter only stores the value and refreshes the view. Nothing is sent and no event is
        /// raised, and PhaseValue below behaves the same way.
        /// </summary>
        public kMUTE MuteValue
        {
            get
            {
                return HAdata.Mute;
            }
            set
            {
                HAdata.Mute = value;
              

                UpdateData();
            }
        }
        public kPHASE PhaseValue
        {
            get
            {
                return HAdata.Phase;
            }
            set
            {
                HAdata.Phase = value;
                
                UpdateData();
            }
        }
        /// <summary>
        /// The knob is the source here, so its value is not written back. The dB value goes into
        /// the model, the text is refreshed, the gain is sent, and listeners are notified.
        /// </summary>
        private void ctrKnob_evnValueChange(int DeviceID, double Value)
        {
            HAdata.Gain.Gain_db = Value;
            bTxtGain = HAdata.Gain.Gain_str;
            OnPropertyChanged("bTxtGain");
            HAdata.Gain.SendCurrentGain();
            if (evnDataChange != null)
                evnDataChange(HAdata.Gain.chLink, modData.chindex, MODULE_TYPE.HEADAMP_GAIN);
        }
        /// <summary>
        /// Selects the whole text so the next typed value replaces it.
        /// </summary>
        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            TextBox? tb = sender as TextBox;
            if (tb != null)
                tb.SelectAll();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // The regex matches any character other than a digit, '.' or '-', so "a" is rejected
            // while "-3.5" passes. Only the typed characters are checked, not their order.
            Regex regex = new Regex("[^0-9.-]+");

            // Setting Handled to true stops a rejected character from reaching the TextBox.
            e.Handled = regex.IsMatch(e.Text);
        }

       
        /// <summary>
        /// When the box is not yet focused, the click is marked handled and focus is moved by code,
        /// so this click does not place a caret inside the text.
        /// </summary>
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            TextBox? tb = sender as TextBox;
            if (tb != null)
            {
                if (!tb.IsKeyboardFocusWithin)
                {
                    e.Handled = true;
                    tb.Focus();
                }
            }
        }

        private void txtGain_KeyUp(object sender, KeyEventArgs e)
        {
            
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                // gainString parses the typed text into the model. The box is then rewritten from
                // Gain_str, so it shows the value the model holds after parsing rather than the
                // raw input.
                HAdata.Gain.gainString(txtGain.Text);
                bTxtGain = HAdata.Gain.Gain_str;
                OnPropertyChanged("bTxtGain");
                knbGain.Value = HAdata.Gain.Gain_db;
                if (evnDataChange != null)
                    evnDataChange(HAdata.Gain.chLink, modData.chindex, MODULE_TYPE.HEADAMP_GAIN);
            }
        }

        /// <summary>
        /// Handled in the preview phase so Up and Down step the gain before the TextBox processes
        /// the key. Each key press moves the gain by one step.
        /// </summary>
        private void txtGain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                HAdata.Gain.INCgain();
                bTxtGain = HAdata.Gain.Gain_str;
                OnPropertyChanged("bTxtGain");
                knbGain.Value = HAdata.Gain.Gain_db;
                if (evnDataChange != null)
                    evnDataChange(HAdata.Gain.chLink, modData.chindex, MODULE_TYPE.HEADAMP_GAIN);
            }
            else if(e.Key == Key.Down)
            {
                HAdata.Gain.DECgain();
                bTxtGain = HAdata.Gain.Gain_str;
                OnPropertyChanged("bTxtGain");
                knbGain.Value = HAdata.Gain.Gain_db;
                if (evnDataChange != null)
                    evnDataChange(HAdata.Gain.chLink, modData.chindex, MODULE_TYPE.HEADAMP_GAIN);
            }
        }

        /// <summary>
        /// Discards any unconfirmed typing by restoring the text and knob from the model. No event
        /// is raised.
        /// </summary>
        private void txtGain_LostFocus(object sender, RoutedEventArgs e)
        {
            bTxtGain = HAdata.Gain.Gain_str;
            OnPropertyChanged("bTxtGain");
            knbGain.Value = HAdata.Gain.Gain_db;
        }

        /// <summary>
        /// Moves the gain one step per wheel event whatever the size of Delta, so a Delta of 240 is
        /// still one step. A Delta of 0 does nothing.
        /// </summary>
        private void txtGain_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                HAdata.Gain.INCgain();
                
                bTxtGain = HAdata.Gain.Gain_str;
                OnPropertyChanged("bTxtGain");
                knbGain.Value = HAdata.Gain.Gain_db;
                if (evnDataChange != null)
                    evnDataChange(HAdata.Gain.chLink, modData.chindex, MODULE_TYPE.HEADAMP_GAIN);
            }
            else if (e.Delta < 0)
            {
                HAdata.Gain.DECgain();
                bTxtGain = HAdata.Gain.Gain_str;
                OnPropertyChanged("bTxtGain");
                knbGain.Value = HAdata.Gain.Gain_db;
                if (evnDataChange != null)
                    evnDataChange(HAdata.Gain.chLink, modData.chindex, MODULE_TYPE.HEADAMP_GAIN);
            }
        }

        private void cmdPhantom_Click(object sender, RoutedEventArgs e)
        {
            // Turning phantom on needs a YES in the confirmation dialog. Turning it off goes ahead
            // without asking.
            if (HAdata.Phantom == kPHANTOM.OFF)
            {
                frmMessageBox MessBox = new frmMessageBox();
                MessBox.showMessage(typeMessage.SET_PHANTOM);
                MessBox.ShowDialog();
                if (MessBox.result != mssResult.YES)
                    return;
            }
            // The icon is chosen from the value read back after assigning CHANGE. This handler
            // raises no evnDataChange.
            HAdata.Phantom = kPHANTOM.CHANGE;
            if (HAdata.Phantom == kPHANTOM.ON)
            {
                bPhantom = "mute";
            }
            else
            {
                bPhantom = "un_mute";
            }
            OnPropertyChanged("bPhantom");
        }

        private void cmdPhase_Click(object sender, RoutedEventArgs e)
        {
            // As with phantom, the icon follows the phase read back after the CHANGE assignment,
            // and listeners then receive HEADAMP_PHASE.
            HAdata.Phase = kPHASE.CHANGE;
            if (HAdata.Phase == kPHASE.NORMAL)
            {
                bPhase = "phase_nor";

            }
            else
            {
                bPhase = "phase_inv";

            }
            OnPropertyChanged("bPhase");
            if (evnDataChange != null)
                this.evnDataChange(HAdata.Gain.chLink, modData.chindex, MODULE_TYPE.HEADAMP_PHASE);
        }

        private void cmdMute_Click(object sender, RoutedEventArgs e)
        {
            // The icon follows the mute state read back after the CHANGE assignment, and listeners
            // then receive HEADAMP_MUTE.
            HAdata.Mute = kMUTE.CHANGE;
            if (HAdata.Mute == kMUTE.OFF)
            {
                bMute = "eq_off_small";

            }
            else
            {
                bMute = "eq_on_small";

            }
            OnPropertyChanged("bMute");

            if (evnDataChange != null)
                evnDataChange(HAdata.Gain.chLink, modData.chindex, MODULE_TYPE.HEADAMP_MUTE);
           
        }
        public void SetLink(byte link)
        {
            HAdata.LinkSelectChange(link);
        }

        /// <summary>
        /// True while the inline name editor is shown; the XAML binds to it through
        /// PropertyChanged.
        /// </summary>
        public bool bEditName { get; set; } = false;
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A left double-click opens the editor with the current name. A single click while
            // editing commits the name: it hides the editor, updates Chname and writes the name
            // through ManageDSP.CHANNEL_STRIP.
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
            {
                txtEditName.Text = Chname;
                bEditName = true;
                OnPropertyChanged("bEditName");
            }
            else if (e.ClickCount == 1 && bEditName)
            {
                bEditName = false;
                OnPropertyChanged("bEditName");
                Chname = txtEditName.Text;
                OnPropertyChanged("Chname");
                ManageDSP.CHANNEL_STRIP(modData, txtEditName.Text);
            }
        }

        /// <summary>
        /// Enter commits the edited name in the same way as a single click does.
        /// </summary>
        private void txtEditName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                bEditName = false;
                OnPropertyChanged("bEditName");
                Chname = txtEditName.Text;
                OnPropertyChanged("Chname");
                ManageDSP.CHANNEL_STRIP(modData, txtEditName.Text);
            }
        }

        /// <summary>
        /// Commits on every focus loss, even outside edit mode. Pressing Enter and then leaving the
        /// box therefore writes the name twice.
        /// </summary>
        private void txtEditName_LostFocus(object sender, RoutedEventArgs e)
        {
            bEditName = false;
            OnPropertyChanged("bEditName");
            Chname = txtEditName.Text;
            OnPropertyChanged("Chname");

            ManageDSP.CHANNEL_STRIP(modData, txtEditName.Text);
        }
    }
}
