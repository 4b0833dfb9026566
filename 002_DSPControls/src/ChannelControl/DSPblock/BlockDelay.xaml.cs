/*
 * Presents one delay module as a bypass button, a knob and an editable text box, all backed by a
 * Delay_DATA built from the module header in InitialData. Changes from the knob, the mouse wheel,
 * the Up and Down keys or an Enter-confirmed typed value go into that object. The text and knob
 * are then refreshed, and evnValueChanged reports the header with DELAY. The text is always
 * rendered from DelayData.DelayMS in the unit held in SelectType, which the radio buttons set.
 */
using SyvoRio.lib;
using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.ChannelControl.DSPblock
{
    /// <summary>
    /// BlockDelay.xaml 的互動邏輯
    /// </summary>
    public partial class BlockDelay : UserControl
    {
        public BlockDelay()
        {
            InitializeComponent();
        }
        SyvoRio.lib.kStruct.tag_module_header modData;
        private SyvoRio.lib.ViewModels.Delay_DATA DelayData;
        public delegate void ValueChanged(SyvoRio.lib.kStruct.tag_module_header hdr, SyvoRio.lib.kStruct.MODULE_TYPE modType);
        /// <summary>
        /// DELAY_BLOCK reports a bypass toggle and DELAY reports a delay value change.
        /// </summary>
        public event ValueChanged evnValueChanged;
        public void InitialData(SyvoRio.lib.kStruct.tag_module_header hdr)
        {
            modData = hdr;
            DelayData = new SyvoRio.lib.ViewModels.Delay_DATA(modData);
            // The knob range is 100 times MaxDelay, so a MaxDelay of 20 gives a knob maximum of
            // 2000.
            knbDelay.MaxValue = DelayData.MaxDelay * 100;
        }
        /// <summary>
        /// Display and parse unit for the text box, left at the enum's default until a radio button
        /// is clicked; changing it never alters the stored delay.
        /// </summary>
        private DelayType SelectType;
        public void UpdateLink(int[] chl)
        {
            if (DelayData is null) return;
            DelayData.chLink = chl;
        }
        public void UpdateButton()
        {
            if (DelayData is null) return;
            if (DelayData.bYPASS == kBYPASS.BYPASS)
            {
                cmdDelay.Tag = "delay_off";
            }
            else
            {
                cmdDelay.Tag = "delay_on";
            }
        }
        /// <summary>
        /// Refreshes both text and knob, whereas UpdateData sets the button tag and text but leaves
        /// the knob alone.
        /// </summary>
        public void UpdateDelay()
        {
            if (DelayData is null) return;
            txtDelay.Text = SyvoRio.lib.TConvert.DelayConverter(DelayData.DelayMS, SelectType);
            knbDelay.Value = DelayData.Delay;
        }
        public void UpdateData()
        {
            if (DelayData is null) return;
            if (DelayData.bYPASS == kBYPASS.BYPASS)
            {
                cmdDelay.Tag = "delay_off";
            }
            else
            {
                cmdDelay.Tag = "delay_on";
            }
            txtDelay.Text = SyvoRio.lib.TConvert.DelayConverter(DelayData.DelayMS, SelectType);
        }
        private void rdoMS_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The radio handlers only re-render the same stored DelayMS in the newly chosen unit.
            SelectType = DelayType.MS;
            txtDelay.Text = SyvoRio.lib.TConvert.DelayConverter(DelayData.DelayMS, SelectType);
        }
        private void rdoME_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SelectType = DelayType.M;
            txtDelay.Text = SyvoRio.lib.TConvert.DelayConverter(DelayData.DelayMS, SelectType);
        }
        private void rdoFE_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SelectType = DelayType.FE;
            txtDelay.Text = SyvoRio.lib.TConvert.DelayConverter(DelayData.DelayMS, SelectType);
        }
        private void cmdDelay_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // UpdateData reads bYPASS back after this assignment, so the tag shows whatever state
            // DelayData reports afterwards.
            DelayData.bYPASS = kBYPASS.REVERSE;
            UpdateData();
            if (evnValueChanged != null) evnValueChanged(modData, SyvoRio.lib.kStruct.MODULE_TYPE.DELAY_BLOCK);
        }
        private void knbDelay_evnValueChange(int DeviceID, double Value)
        {
            // The knob value is truncated to UInt16, so 123.7 becomes 123, and in this control
            // only this path calls SendCurrentData.
            DelayData.Delay = (UInt16)(Value);
            DelayData.SendCurrentData();
            txtDelay.Text = SyvoRio.lib.TConvert.DelayConverter(DelayData.DelayMS, SelectType);
            if (evnValueChanged != null) evnValueChanged(modData, SyvoRio.lib.kStruct.MODULE_TYPE.DELAY);
        }
        private void txtDelay_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                DelayData.INCdelay();
                UpdateDelay();
                if (evnValueChanged != null) evnValueChanged(modData, SyvoRio.lib.kStruct.MODULE_TYPE.DELAY);
            }
            else if (e.Delta < 0)
            {
                DelayData.DECdelay();
                UpdateDelay();
                if (evnValueChanged != null) evnValueChanged(modData, SyvoRio.lib.kStruct.MODULE_TYPE.DELAY);
            }
        }
        private void txtDelay_KeyUp(object sender, KeyEventArgs e)
        {
            // Typed values apply only on Enter, and text that fails to parse is left as typed with
            // nothing sent.
            if (e.Key != Key.Enter) return;
            e.Handled = true;
            if (double.TryParse(txtDelay.Text, out double x))
            {
                // Negative input becomes 0 without unit conversion; positive input is converted
                // from the selected unit and capped, so a converted 150 with MaxDelay 100 becomes
                // 100.
                if (x < 0)
                {
                    x = 0;
                }
                else
                {
                    x = TConvert.ConverterDelay(SelectType, x);
                    if (x > DelayData.MaxDelay) x = DelayData.MaxDelay;
                }
                DelayData.DelayMS = x;
                // Rewrites the box with the formatted, clamped value, replacing what was typed.
                UpdateDelay();
                if (evnValueChanged != null) evnValueChanged(modData, SyvoRio.lib.kStruct.MODULE_TYPE.DELAY);
            }
        }

        private void txtDelay_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                DelayData.INCdelay();
                UpdateDelay();
                if (evnValueChanged != null) evnValueChanged(modData, SyvoRio.lib.kStruct.MODULE_TYPE.DELAY);
            }
            else if (e.Key == Key.Down)
            {
                DelayData.DECdelay();
                UpdateDelay();
                if (evnValueChanged != null) evnValueChanged(modData, SyvoRio.lib.kStruct.MODULE_TYPE.DELAY);
            }
        }
        private void SelectAddress(object sender, System.Windows.RoutedEventArgs e)
        {
            TextBox? tb = sender as TextBox;
            tb?.SelectAll();
        }
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Blocks any typed chunk containing a character other than a digit, '.' or '-'; it
            // does not check their order, so "1-2" can be typed and then fails TryParse.
            Regex regex = new Regex("[^0-9.-]+");  //正負號、數字、小數點
            e.Handled = regex.IsMatch(e.Text);
        }
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // Find the TextBox
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                // Only an unfocused box swallows the click, so the first click just focuses it and
                // later clicks reach the TextBox normally.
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
