/*
 * Binds a gain slider and text box to a Gain_DATA created from the module header, with the control
 * as its own DataContext so XAML reaches gainData through the property. Changes by mouse wheel,
 * arrow keys, Enter or clicking the reset text go through gainData and then raise evnValueChanged
 * with GAIN. Slider moves raise the same event, except while UpdateGain refreshes gainData. During
 * that refresh the UpdateRES flag mutes them, so a refresh is not reported as a user change.
 */
using SyvoRio.lib;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DSP.Controls.ChannelControl.DSPblock
{
    /// <summary>
    /// BlockGain.xaml 的互動邏輯
    /// </summary>
    public partial class BlockGain : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public BlockGain()
        {
            InitializeComponent();
            // Bindings resolve against this control, so replacing gainData must raise
            // PropertyChanged for them to follow the new object.
            DataContext = this;
        }
        SyvoRio.lib.kStruct.tag_module_header modData;
        public SyvoRio.lib.ViewModels.Gain_DATA gainData { set; get; }
        public delegate void ValueChanged(SyvoRio.lib.kStruct.tag_module_header hdr, SyvoRio.lib.kStruct.MODULE_TYPE modType);
        public event ValueChanged evnValueChanged;

        public void InitialData(SyvoRio.lib.kStruct.tag_module_header hdr)
        {
            modData = hdr;
            gainData = new SyvoRio.lib.ViewModels.Gain_DATA(modData);
            OnPropertyChanged("gainData");
            // Runs after the notification so the refresh applies to the object the UI is now bound
            // to.
            UpdateGain();
        }
        public void UpdateLink(int[] chl)
        {
            if (gainData is null) return;
            gainData.chLink = chl;
        }
        public void UpdateGain()
        {
            // The flag is cleared in finally, so an exception in UpdateData cannot leave slider
            // changes muted.
            UpdateRES = true;
            try
            {
                gainData.UpdateData();
            }
            finally
            {
                UpdateRES = false;
            }
        }

        private bool UpdateRES = false;
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only raises GAIN; this handler writes nothing to gainData itself.
            if (UpdateRES) return;
            if (evnValueChanged != null) evnValueChanged(modData, kStruct.MODULE_TYPE.GAIN);
        }

        #region private
        private void TextBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marked handled so the wheel does nothing else with this event, and a zero Delta
            // changes nothing.
            e.Handled = true;
            if (e.Delta > 0)
            {
                gainData.INCgain();
                if (evnValueChanged != null) evnValueChanged(modData, kStruct.MODULE_TYPE.GAIN);
            }
            else if (e.Delta < 0)
            {
                gainData.DECgain();
                if (evnValueChanged != null) evnValueChanged(modData, kStruct.MODULE_TYPE.GAIN);
            }
        }
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking resets gain to 0 dB and sends it at once.
            gainData.Gain_db = 0;  //update textbox;
            gainData.SendCurrentGain();
            if (evnValueChanged != null) evnValueChanged(modData, kStruct.MODULE_TYPE.GAIN);
        }
        
        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            e.Handled = true;
            // Only Enter applies, the parsed value goes to Gain_db without any clamping in this
            // control, and unparseable text is ignored.
            if (double.TryParse(txtGain.Text, out double x))
            {
                gainData.Gain_db = x;
                gainData.SendCurrentGain();
                if (evnValueChanged != null) evnValueChanged(modData, kStruct.MODULE_TYPE.GAIN);
            }
        }
        #endregion

        private void txtGain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys other than Up and Down pass through to the TextBox untouched.
            if (e.Key == Key.Up)
            {
                gainData.INCgain();
                if (evnValueChanged != null) evnValueChanged(modData, kStruct.MODULE_TYPE.GAIN);
            }
            else if (e.Key == Key.Down)
            {
                gainData.DECgain();
                if (evnValueChanged != null) evnValueChanged(modData, kStruct.MODULE_TYPE.GAIN);
            }
        }
        private void SelectAddress(object sender, System.Windows.RoutedEventArgs e)
        {
            TextBox? tb = sender as TextBox;
            tb?.SelectAll();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // A chunk with any character besides digits, '.' and '-' is blocked, regardless of
            // order.
            Regex regex = new Regex("[^0-9.-]+");  //正負號、數字、小數點
            e.Handled = regex.IsMatch(e.Text);
        }

        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // Find the TextBox
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                // Only an unfocused box swallows the click, so the first click just focuses it.
                if (!tb.IsKeyboardFocusWithin)
                {
                    // If the text box is not yet focussed, give it the focus and
                    // stop further processing of this click event.
                    e.Handled = true;
                    tb.Focus();
                }
            }
        }
    }
}
