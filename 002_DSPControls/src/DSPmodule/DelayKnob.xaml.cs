/*
 * Drives one channel's delay module through a knob and a text box. InitialModule must run first:
 * it builds Delay_DATA from the module header, sets the knob range, fills the display, decides
 * whether the FIR-delay row applies, and loads the current theme. Wheel, arrow keys, Enter and
 * knob drags change DelayData, redraw through updateDelayData, and raise evnDelayChange with the
 * channel-link array so the owner can update linked channels. The SelectType dependency property
 * chooses whether the delay is shown in time, meters or feet. Group modules read from ManageGroup
 * tables indexed by GroupID, and single devices read from DSPdata tables indexed by DeviceID.
 */
using DSP.Controls.Knob;
using DSP.Controls.Themes;
using SyvoRio.lib;
using SyvoRio.lib.ViewModels;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static SyvoRio.lib.kStruct;


namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// DelayKnob.xaml 的互動邏輯
    /// </summary>
    public partial class DelayKnob : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        //--自訂一個 DependencyProperty----------
        private static readonly DependencyProperty DelayTypeProperty = DependencyProperty.Register("SelectType",
            typeof(DelayType), typeof(DelayKnob), new PropertyMetadata(DefaultType));
        /// <summary>
        /// Defaults to DelayType.Time and is used every time txtDelay is formatted or parsed, so it
        /// also sets the unit that typed numbers are read in.
        /// </summary>
        [Category("DelayControl")]
        public DelayType SelectType
        {
            get => (DelayType)GetValue(DelayTypeProperty);
            set => SetValue(DelayTypeProperty, value);
        }
        //----------------------------------------
        private const DelayType DefaultType = DelayType.Time;

        /// <summary>
        /// Stays null until InitialModule runs; UpdateLink and updateDelayData return early while
        /// it is null.
        /// </summary>
        public SyvoRio.lib.ViewModels.Delay_DATA DelayData = null;

        private SyvoRio.lib.kStruct.tag_module_header modData;
        /// <summary>
        /// Set only by InitialModule when the model reports FIR taps on this module's side;
        /// UpdateFirDelay does nothing while it is false.
        /// </summary>
        private bool isFirDelay = false;
        /// <summary>
        /// While true, knbDelay_evnValueChange ignores knob movements, so the value is neither
        /// applied nor sent.
        /// </summary>
        private bool RESupdate = false;    //resource update
        /// <summary>
        /// Handlers receive the link array of channels to keep in sync and the module type that
        /// changed.
        /// </summary>
        public delegate void ctrDataChange(int[] link, MODULE_TYPE modType);
        public event ctrDataChange evnDelayChange;     // delay valie event
        public event ctrDataChange evnBypassChange;     // bypass valie event


        public DelayKnob()
        {
            InitializeComponent();
        }

        public void InitialModule(SyvoRio.lib.kStruct.tag_module_header mod)
        {
            // Only the LANREVO OEM build recolours the knob, using a colour taken from the
            // resources.
            if (SyvoRio.lib.kStruct.OEMid == SyvoRio.lib.OEMname.LANREVO)
            {
                var color = (Color)this.FindResource("OutputControlButtonColor"); // 從資源中獲取
                knbDelay.KnobColor = color;
            }

            DataContext = this;
            modData = mod;
            DelayData = new SyvoRio.lib.ViewModels.Delay_DATA(modData);

            // The knob's Value is loaded from DelayData.Delay, so its ceiling is the delay maximum
            // scaled by 100; for example, a MaxDelay of 500 gives 50000.
            knbDelay.MaxValue = DelayData.MaxDelay * 100;
            // This runs before isFirDelay is worked out below, so the UpdateFirDelay call inside
            // it returns at once on this first pass.
            updateDelayData();

            // Group modules use the model from ManageGroup.arrGroupDevice, and single devices use
            // DSPdata.arrDevice; the Input_FIR or Output_FIR count is checked for the module's own
            // IOside.
            if (modData.GroupID > 0)
            {
                if (modData.IOside == IOside.Input) // input module group
                {
                    if (SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Input_FIR > 0)    //input delay module
                    {
                        isFirDelay = true;
                    }

                }
                else if (modData.IOside == IOside.Output)    //output module group
                {
                    if (SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Output_FIR > 0)    //output delay module
                    {
                        isFirDelay = true;
                    }
                }
            }
            else
            {
                if (modData.IOside == IOside.Input) // input module
                {
                    if (SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].ModelData.Input_FIR > 0)    //input delay module
                    {
                        isFirDelay = true;
                    }
                }
                else if (modData.IOside == IOside.Output)
                {
                    if (SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].ModelData.Output_FIR > 0)    //output delay module
                    {
                        isFirDelay = true;
                    }
                }
            }

            // Clearing first stops theme dictionaries from piling up; from then on, resource
            // lookups on this control resolve through the current theme.
            Resources.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);

        }

        /// <summary>
        /// Swaps in the current theme and reloads the ON/OFF strings from its eqON and eqOFF
        /// resources.
        /// </summary>
        public void ThemeChange()
        {
            //Theme更新
            Resources.Clear();
            Resources.MergedDictionaries.Add(ThemeControl.CurrentTheme);
            bON = this.FindResource("eqON") as string;
            bOFF = this.FindResource("eqOFF") as string;
        }

        /// <summary>
        /// 要同步的Output做Link chlink[]
        /// </summary>
        /// <param name="LinkData"></param>
        public void UpdateLink(Int32[] LinkData)
        {
            // A call made before InitialModule is ignored, because there is no DelayData to
            // receive the link array yet.
            if (DelayData == null)
            {
                return;
            }
            else
            {
                this.DelayData.chLink = LinkData;
            }
        }

        /// <summary>
        /// Shows the FIR delay only for FIR-capable modules: it hides the row when FirBypass is 0,
        /// and otherwise computes the delay from the FIR coefficients and the sample rate.
        /// </summary>
        public void UpdateFirDelay()
        {
            if (isFirDelay == false)
            {
                return;
            }

            if (FIRbypass == 0)
            {
                grdFIRdelay.Visibility = Visibility.Hidden;
                return;
            }

            grdFIRdelay.Visibility = Visibility.Visible;

            //FIR Delay time
            float[] arrFIR = new float[0];
            int samplerate = 48000;
            if (modData.GroupID > 0)
            {
                arrFIR = SyvoRio.lib.ManageGroup.arrFIRgroupData[modData.GroupID].OutputFIRdata[modData.chindex].fir_coefs;

                // The model stores the sample rate in kHz, so 48 becomes 48000; both branches
                // overwrite the 48000 default set above.
                samplerate = SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].ModelData.SampleRate * 1000;
            }
            else
            {
                arrFIR = SyvoRio.lib.DSPdata.arrFIRdata[modData.DeviceID].OutputFIRdata[modData.chindex].fir_coefs;

                samplerate = SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].ModelData.SampleRate * 1000;
            }

            // The delay is worked out from the coefficient array and the sample rate, then shown
            // with three decimal places.
            txtFIRdelay.Text = SyvoRio.lib.TConvert.FirDelayConverter(arrFIR, samplerate).ToString("0.000");

        }

        public void updateDelayData()
        {
            if (this.DelayData == null)
            {
                return;
            }

            // 更新Delay ON/OFF按鈕
            if (this.DelayData.bYPASS == SyvoRio.lib.kStruct.kBYPASS.ON)
            {
                // The Tag string is the only thing marking the button's on/off state.
                cmdDelay.Tag = "delay_on";
            }
            else
            {
                cmdDelay.Tag = "delay_off";
            }

            // The knob takes the raw Delay value, while the text shows DelayMS converted into the
            // selected unit.
            knbDelay.Value = this.DelayData.Delay;

            txtDelay.Text = SyvoRio.lib.TConvert.DelayConverter(this.DelayData.DelayMS, SelectType);
            UpdateFirDelay();
        }

        /// <summary>
        /// 滑鼠滾輪控制增減
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtDelay_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // e.Delta>0 上滾; e.Delta<0 下滾;
            if (e.Delta > 0)
            {
                // Each wheel notch moves the delay one step; a Delta of 0 changes nothing, but the
                // event is still marked handled, so the wheel never scrolls a parent.
                this.DelayData.INCdelay();
                updateDelayData();
                if (evnDelayChange != null)
                {
                    evnDelayChange.Invoke(this.DelayData.chLink, MODULE_TYPE.DELAY);
                }
            }
            else if (e.Delta < 0)
            {
                this.DelayData.DECdelay();
                updateDelayData();
                if (evnDelayChange != null)
                {
                    evnDelayChange.Invoke(this.DelayData.chLink, MODULE_TYPE.DELAY);
                }
            }
            e.Handled = true;
        }

        private void txtDelay_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;

                double val;

                // If the text does not parse, the delay is left as it was, but the current data is
                // still sent and updateDelayData puts the stored value back in the box; typing
                // "abc" simply restores the old number.
                if (double.TryParse(txtDelay.Text, out val))
                {
                    // The typed number is read in the selected unit and converted back into the
                    // form SetDelay takes.
                    this.DelayData.SetDelay(SyvoRio.lib.TConvert.ConverterDelay(SelectType, val));
                }

                this.DelayData.SendCurrentData();
                updateDelayData();

                if (evnDelayChange != null)
                {
                    evnDelayChange.Invoke(this.DelayData.chLink, MODULE_TYPE.DELAY);
                }
            }

        }

        /// <summary>
        /// UP/Down key
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtDelay_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled in PreviewKeyDown so the arrows are caught before the TextBox acts on them;
            // the event is not marked handled, so the TextBox still receives the key afterwards.
            if (e.Key == Key.Up)
            {
                this.DelayData.INCdelay();
                updateDelayData();

                if (evnDelayChange != null)
                {
                    evnDelayChange.Invoke(this.DelayData.chLink, MODULE_TYPE.DELAY);
                }
            }
            else if (e.Key == Key.Down)
            {
                this.DelayData.DECdelay();
                updateDelayData();

                if (evnDelayChange != null)
                {
                    evnDelayChange.Invoke(this.DelayData.chLink, MODULE_TYPE.DELAY);
                }
            }

        }

        /// <summary>
        /// 離開focus自動update
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtDelay_LostFocus(object sender, RoutedEventArgs e)
        {
            // Any text left unconfirmed by Enter is thrown away by redrawing from DelayData.
            updateDelayData();
        }

        private void knbDelay_evnValueChange(int DeviceID, double Value)
        {
            // The knob's double is cut to ushort, so fractions are dropped. Only the text is
            // refreshed here; calling updateDelayData would write the knob's Value back again.
            if (RESupdate) return;
            this.DelayData.Delay = (ushort)Value;
            DelayData.SendCurrentData();
            txtDelay.Text = SyvoRio.lib.TConvert.DelayConverter(this.DelayData.DelayMS, SelectType);
            if (evnDelayChange != null)
            {
                evnDelayChange.Invoke(this.DelayData.chLink, MODULE_TYPE.DELAY);
            }
        }

        /// <summary>
        /// 改變delay單位
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadMS_Click(object sender, RoutedEventArgs e)
        {
            // Switching units only re-formats the display; the stored delay does not change.
            SelectType = DelayType.Time;
            txtDelay.Text = SyvoRio.lib.TConvert.DelayConverter(this.DelayData.DelayMS, SelectType);

        }

        private void RadM_Click(object sender, RoutedEventArgs e)
        {
            SelectType = DelayType.Meters;
            txtDelay.Text = SyvoRio.lib.TConvert.DelayConverter(this.DelayData.DelayMS, SelectType);

        }

        private void RadF_Click(object sender, RoutedEventArgs e)
        {
            SelectType = DelayType.Feet;
            txtDelay.Text = SyvoRio.lib.TConvert.DelayConverter(this.DelayData.DelayMS, SelectType);

        }

        private void CmdDelay_Click(object sender, RoutedEventArgs e)
        {
            // After assigning REVERSE, the button reads bYPASS back to decide which tag to show.
            this.DelayData.bYPASS = SyvoRio.lib.kStruct.kBYPASS.REVERSE;

            if (this.DelayData.bYPASS == SyvoRio.lib.kStruct.kBYPASS.ON)
            {
                cmdDelay.Tag = "delay_on";
            }
            else
            {
                cmdDelay.Tag = "delay_off";
            }

            //----通知MainWin更新link項目----------------
            if (evnDelayChange != null)
            {
                evnDelayChange.Invoke(this.DelayData.chLink, MODULE_TYPE.MUTE);
            }
        }

        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            // Selecting all the text means the next thing typed replaces the whole value.
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                tb.SelectAll();
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text containing characters other than digits, '.' and '-';
            // placement is not checked, so "1-2" gets through and is then rejected by TryParse on
            // Enter.
            Regex regex = new Regex("[^0-9.-]+");     // 只允許輸入范圍
            e.Handled = regex.IsMatch(e.Text);
        }

        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // Find the TextBox
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                // Swallowing the first click stops the mouse-down from placing the caret, so a
                // selection made when focus arrives is kept.
                if (!tb.IsKeyboardFocusWithin)
                {
                    // If the text box is not yet focused, give it the focus and
                    // stop further processing of this click event.
                    e.Handled = true;
                    tb.Focus();
                }
            }
        }

        /// <summary>
        /// Both strings are replaced from the theme whenever ThemeChange runs.
        /// </summary>
        private string bON = "ON";
        private string bOFF = "ON";
        /// <summary>
        /// Read live from the global output-channel data at modData.chindex, using the group table
        /// when GroupID &gt; 0; a value of 0 hides the FIR delay row.
        /// </summary>
        private byte FIRbypass
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].FirBypass;
                }
                else
                {
                    return SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].FirBypass;
                }
            }
        }

    }


}
