/*
 * Edits one limiter module's threshold, hold, release and bypass, and picks one of two data shapes
 * from the device model's limiter format for the module's input or output side. CreateLimiter must
 * run first: it stores the module header, builds the matching data object, sets slider ranges, and
 * loads the theme and language strings. UpdateLimit then copies the data into the sliders, text
 * boxes and bypass button. While it does so, the RESupdate flag makes the slider handlers return,
 * so only user edits write back. LimitType chooses between hold and release sliders (peak) or
 * three-way radio buttons (amplifier), and it toggles the matching visibility properties.
 */
using SyvoRio.lib;
using SyvoRio.lib.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.Dynamics
{
    /// <summary>
    /// minilimiter.xaml 的互動邏輯
    /// </summary>
    public partial class MiniLimiter : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Header passed to CreateLimiter; its DeviceID selects the device whose model data decides
        /// LimFormat.
        /// </summary>
        kStruct.tag_module_header moddata;
        /// <summary>
        /// Assigned only in the old-format branch of CreateLimiter, from the data object's channel
        /// link array.
        /// </summary>
        public int[] chLink;

        const LimiterType DefaultType = LimiterType.peak;
        const bool DefaultShowTable = false;
        /// <summary>
        /// CreateLimiter assigns only one of LimitData and LimitExpData, chosen by LimFormat, and
        /// every handler branches on LimFormat before touching either.
        /// </summary>
        Limiter_DATA LimitData;
        Limiter_EXP_DATA LimitExpData;

        /// <summary>
        /// Registered under the name "LimitType" with peak as the default; each change goes through
        /// LimitTypeChange, which recomputes AmpVisible and DSPvisible.
        /// </summary>
        static readonly DependencyProperty LimiterTypeProperty = DependencyProperty.Register("LimitType", typeof(LimiterType), typeof(MiniLimiter), new FrameworkPropertyMetadata(DefaultType, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(LimitTypeChange)));
        static readonly DependencyProperty ShowTableProperty = DependencyProperty.Register("ShowTable", typeof(bool), typeof(MiniLimiter), new FrameworkPropertyMetadata(DefaultShowTable, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ShowTableChange)));


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The control is its own DataContext, so these notifications reach its XAML bindings; with
        /// no subscriber the method returns without doing anything.
        /// </summary>
        void NotifyPropertyChanged(string p)
        {

            if (this.PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(p));
        }
        /// <summary>
        /// Same notification as NotifyPropertyChanged, but the name defaults to the calling member
        /// when none is passed.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        //============Properity Setting============
        #region Type Setting
        public LimiterType LimitType
        {
            get { return (LimiterType)GetValue(LimiterTypeProperty); }
            set { SetValue(LimiterTypeProperty, value); }
        }
        /// <summary>
        /// Reapplies the new value and then calls UpdateLimitType, so the visibility properties
        /// follow the type set from XAML or code.
        /// </summary>
        static void LimitTypeChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MiniLimiter temp = obj as MiniLimiter;
            if (temp != null)
            {
                temp.LimitType = ((LimiterType)args.NewValue);
                temp.UpdateLimitType();
            }
        }
        /// <summary>
        /// Plain auto-properties: bindings see changes only through the notifications raised in
        /// UpdateLimitType. DSPvisible starts at Visibility's default, Visible, which matches the
        /// default peak type.
        /// </summary>
        public Visibility AmpVisible { get; set; } = Visibility.Collapsed;
        public Visibility DSPvisible { get; set; }

        /// <summary>
        /// For a type other than peak or amplifier both values keep their previous state, but the
        /// two notifications are still raised.
        /// </summary>
        void UpdateLimitType()
        {
            if (LimitType == LimiterType.peak)
            {
                AmpVisible = Visibility.Collapsed;
                DSPvisible = Visibility.Visible;
            }
            else if (LimitType == LimiterType.amplifier)
            {
                AmpVisible = Visibility.Visible;
                DSPvisible = Visibility.Collapsed;
            }
            NotifyPropertyChanged("AmpVisible");
            NotifyPropertyChanged("DSPvisible");
        }
        #endregion
        #region table 
        public bool ShowTable
        {
            get { return (bool)GetValue(ShowTableProperty); }
            set { SetValue(ShowTableProperty, value); }
        }
        /// <summary>
        /// In this code-behind ShowTable has no effect beyond storing the value.
        /// </summary>
        static void ShowTableChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MiniLimiter temp = obj as MiniLimiter;
            if (temp != null)
            {
                temp.ShowTable = ((bool)args.NewValue);
            }
        }
        #endregion
        #region Lang Change

        public string bON{ get; set; }
        public string bOFF{ get; set; }
        public string bBypassTag { get; set; }
        public string bBypassContent{ get; set; }

        /// <summary>
        /// Reads eqON and eqOFF from the control's resources, so the theme dictionary must already
        /// be merged. Only bBypassTag and bBypassContent are notified; bON and bOFF are not.
        /// </summary>
        void UpdateLang()
        {
            bON = FindResource("eqON") as string;
            bOFF = FindResource("eqOFF") as string;

            if (LimitBypass == SyvoRio.lib.kStruct.kBYPASS.OFF)
            {
                bBypassTag = "eq_off_small";
                bBypassContent = bOFF;
            }
            else
            {
                bBypassTag = "eq_on_small";
                bBypassContent = bON;
            }

            OnPropertyChanged("bBypassTag");
            OnPropertyChanged("bBypassContent");
        }
        #endregion

        /// <summary>
        /// Starts true, so slider events raised during setup write nothing until the first
        /// UpdateLimit ends and clears the flag.
        /// </summary>
        bool RESupdate = true;

        /// <summary>
        /// Stays Old when the header's IOside is neither input nor output.
        /// </summary>
        LimiterFormat LimFormat = LimiterFormat.Old;
        public MiniLimiter()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        /// <summary>
        /// LimitType should be set before this call, because the old-format branch reads it. The
        /// Exp data object is always built with LimiterType.peak, whatever LimitType is.
        /// </summary>
        public void CreateLimiter(kStruct.tag_module_header hdr)
        {
            moddata = hdr;
            if (hdr.IOside == IOside.input)
            {
                LimFormat = SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].ModelData.Input_limit_peak;
            }
            else if (hdr.IOside == IOside.output)
            {
                LimFormat = SyvoRio.lib.DSPdata.arrDevice[moddata.DeviceID].ModelData.Output_limit_peak;

            }
            if (LimFormat == LimiterFormat.Exp)
            {
                LimitExpData = new Limiter_EXP_DATA(moddata, LimiterType.peak);
                ctrThresh.MinValue = DynamicConstaint.ThreshMin;
                ctrThresh.MaxValue = DynamicConstaint.ThreshMax;
                ctrHold.MinValue = DynamicConstaint.HoldMin;
                ctrHold.MaxValue = DynamicConstaint.HoldMax;
                ctrRel.MinValue = DynamicConstaint.ReleaseMin;
                ctrRel.MaxValue = DynamicConstaint.ReleaseMax;
            }
            else
            {
                LimitData = new Limiter_DATA(moddata);
                chLink = LimitData.chLink;
                // Old-format threshold range is -30 to 24. Hold and release ranges are set only
                // for peak; amplifier mode uses radio buttons and defaults both to slow.
                ctrThresh.MinValue = -30;
                ctrThresh.MaxValue = 24;

                if (LimitType == LimiterType.peak)
                {
                    ctrHold.MinValue = 0;
                    ctrHold.MaxValue = 202;
                    ctrRel.MinValue = 5;
                    ctrRel.MaxValue = 1000;
                }
                else if (LimitType == LimiterType.amplifier)
                {
                    RdoHoldSlow.IsChecked = true;
                    RdoRelSlow.IsChecked = true;
                }
            }
            // Clearing local resources before merging the current theme keeps the dictionaries
            // from piling up on repeated calls, and it makes UpdateLang below find the theme's
            // eqON and eqOFF strings.
            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(DSP.Controls.Themes.ThemeControl.CurrentTheme);
            UpdateLang();
        }

        /// <summary>
        /// Reloads the theme and re-reads the strings. Only the bound bBypass properties change;
        /// cmdBypass content is rewritten only by UpdateLimit.
        /// </summary>
        public void ThemeChange()
        {
            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(DSP.Controls.Themes.ThemeControl.CurrentTheme);
            UpdateLang();
        }
        public SyvoRio.lib.kStruct.kBYPASS LimitBypass;
        /// <summary>
        /// RESupdate is raised first so the slider value assignments below do not write back into
        /// the data. In amplifier mode, stored hold and decay values 0, 1 and 2 select slow, normal
        /// and fast; any other value leaves the radio buttons as they are.
        /// </summary>
        public void UpdateLimit()
        {
            RESupdate = true;
            if (LimFormat == LimiterFormat.Exp)
            {
                LimitBypass = LimitExpData.bypass;
                ctrThresh.Value = LimitExpData.Threshold;
                ctrHold.Value = LimitExpData.hold;
                ctrRel.Value = LimitExpData.release;
                tbxHold.Text = ctrHold.Value.ToString();
                tbxRel.Text = ctrRel.Value.ToString();


            }
            else
            {
                LimitBypass = LimitData.PeakBypass;
                ctrThresh.Value = LimitData.peakThresh;
                if (LimitType == LimiterType.peak)
                {
                    ctrHold.Value = LimitData.peakHold;
                    ctrRel.Value = LimitData.peakDecay;
                    tbxHold.Text = ctrHold.Value.ToString();
                    tbxRel.Text = ctrRel.Value.ToString();

                }
                else if (LimitType == LimiterType.amplifier)
                {

                    if (LimitData.peakHold == 0) RdoHoldSlow.IsChecked = true;
                    else if (LimitData.peakHold == 1) RdoHoldNor.IsChecked = true;
                    else if (LimitData.peakHold == 2) RdoHoldFast.IsChecked = true;
                    if (LimitData.peakDecay == 0) RdoRelSlow.IsChecked = true;
                    else if (LimitData.peakDecay == 1) RdoRelNor.IsChecked = true;
                    else if (LimitData.peakDecay == 2) RdoRelFast.IsChecked = true;
                }
            }
            if (LimitBypass == SyvoRio.lib.kStruct.kBYPASS.OFF)
            {
                cmdBypass.Tag = "eq_off_small";
                cmdBypass.Content = bOFF;
            }
            else
            {
                cmdBypass.Tag = "eq_on_small";
                cmdBypass.Content = bON;
            }
            // For example, a stored threshold of -6 shows as "-6 db".
            tbxThresh.Text = ctrThresh.Value.ToString() + " db";
            RESupdate = false;
        }
        #region Control Event


        /// <summary>
        /// The slider value is cast to Int16, which truncates toward zero, so -5.7 becomes -5. The
        /// data is written only when the integer differs, so several events at the same step write
        /// once. The Value argument is not read.
        /// </summary>
        private void ctrThresh_evnValueChange(int DeviceID, double Value)
        {
            if (RESupdate) return; //目前更新，跳離
           
            if (LimFormat == LimiterFormat.Exp)
            {
                if (LimitExpData.Threshold != (Int16)ctrThresh.Value)
                {
                    kStruct.kDebug(DebugModuleType.EQ_param, "Threshold Change:" + ctrThresh.Value.ToString());
                    LimitExpData.Threshold = (Int16)ctrThresh.Value;
                    tbxThresh.Text = ctrThresh.Value.ToString() + " db";
                }
            }
            else
            {
                if (LimitData.peakThresh != (Int16)ctrThresh.Value)
                {
                    LimitData.peakThresh = (Int16)ctrThresh.Value;
                    tbxThresh.Text = ctrThresh.Value.ToString() + " db";
                }
            }
        }
        /// <summary>
        /// Same pattern as the threshold handler, with the slider value cast to UInt16.
        /// </summary>
        private void ctrHold_evnValueChange(int DeviceID, double Value)
        {
            if (RESupdate) return; //目前更新，跳離
            if (LimFormat == LimiterFormat.Exp)
            {
              
                if (LimitExpData.hold != (UInt16)ctrHold.Value)
                {
                    kStruct.kDebug(DebugModuleType.EQ_param, "Hold Change:" + ctrHold.Value.ToString());
                    LimitExpData.hold = (UInt16)ctrHold.Value;
                    tbxHold.Text = ctrHold.Value.ToString();
                }
            }
            else
            {
                if (LimitData.peakHold != (UInt16)ctrHold.Value)
                {
                    LimitData.peakHold = (UInt16)ctrHold.Value;
                    tbxHold.Text = ctrHold.Value.ToString();
                }
            }
        }
        private void ctrRel_evnValueChange(int DeviceID, double Value)
        {
            if (RESupdate) return; //目前更新，跳離
            if (LimFormat == LimiterFormat.Exp)
            {
         
                if (LimitExpData.release != (UInt16)ctrRel.Value)
                {
                    kStruct.kDebug(DebugModuleType.EQ_param, "Release Change:" + ctrRel.Value.ToString());
                    LimitExpData.release = (UInt16)ctrRel.Value;
                    tbxRel.Text = ctrRel.Value.ToString();
                }
            }
            else
            {
                if (LimitData.peakDecay != (UInt16)ctrRel.Value)
                {
                    LimitData.peakDecay = (UInt16)ctrRel.Value;
                    tbxRel.Text = ctrRel.Value.ToString();
                }
            }
        }
        #endregion

        #region button
        /// <summary>
        /// The Exp format assigns FlipOnly to its bypass field, while the old format calls
        /// SetBypassFlip. Both then run UpdateLimit, which redraws the button from the stored
        /// bypass state.
        /// </summary>
        private void cmdBypass_Click(object sender, RoutedEventArgs e)
        {
            if (LimFormat == LimiterFormat.Exp)
            {
                LimitExpData.bypass = kBYPASS.FlipOnly;
            }
            else
            {
                LimitData.SetBypassFlip();
            }
            UpdateLimit();
        }

        /// <summary>
        /// Maps the checked hold radio button to 0, 1 or 2 in the old-format data; the Exp format
        /// ignores it.
        /// </summary>
        private void LimiterHold_Click(object sender, RoutedEventArgs e)
        {
            if (LimFormat == LimiterFormat.Exp) return;
            if (RdoHoldSlow.IsChecked == true) LimitData.peakHold = 0;
            else if (RdoHoldNor.IsChecked == true) LimitData.peakHold = 1;
            else if (RdoHoldFast.IsChecked == true) LimitData.peakHold = 2;
        }
        private void LimiterRel_Click(object sender, RoutedEventArgs e)
        {
            if (LimFormat == LimiterFormat.Exp) return;
            if (RdoRelSlow.IsChecked == true) LimitData.peakDecay = 0;
            else if (RdoRelNor.IsChecked == true) LimitData.peakDecay = 1;
            else if (RdoRelFast.IsChecked == true) LimitData.peakDecay = 2;
        }
        #endregion
        #region Text Input
        /// <summary>
        /// Leaving the box redraws it from the data, so text not committed with Enter is discarded.
        /// </summary>
        private void tbxThresh_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateLimit();
        }

        /// <summary>
        /// Up and Down step the threshold through the data object's INC and DEC; any other key
        /// returns before UpdateLimit, so normal typing is left alone. The old format always steps
        /// the peak threshold.
        /// </summary>
        private void tbxThresh_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (LimFormat == LimiterFormat.Exp)
            {
                if (e.Key == Key.Up)
                {
                    LimitExpData.INC(DataStruct.DynamicsCMD.thresh);
                }
                else if (e.Key == Key.Down)
                {
                    LimitExpData.DEC(DataStruct.DynamicsCMD.thresh);
                }
                else return;
            }
            else
            {
                if (e.Key == Key.Up)
                {
                    LimitData.INC(LimiterType.peak, Limiter_CMD.peakThresh);
                }
                else if (e.Key == Key.Down)
                {
                    LimitData.DEC(LimiterType.peak, Limiter_CMD.peakThresh); ;
                }
                else return;
            }
            UpdateLimit();
        }

        private void tbxThresh_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Only plain integers parse: "-12" stores -12, while "-12 db" or "3.5" fail, and
                // the box keeps the typed text with the data unchanged.
                e.Handled = true;
                short a;
                if (short.TryParse(tbxThresh.Text, out a))
                {
                    if (LimFormat == LimiterFormat.Exp)
                    {
                        LimitExpData.Threshold = a;
                    }
                    else
                    {
                        LimitData.peakThresh = a;
                    }

                    UpdateLimit();
                }

            }
        }

        //作為一範例輸入 -----滑鼠點擊時全選所有文字框的文字-----
        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
                tb.SelectAll();
        }

        /// <summary>
        /// Rejects typed input containing any character other than digits, '.' or '-', so "a" is
        /// blocked while "-3.5" gets through.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// The first click on an unfocused box is consumed and only moves focus, so that click does
        /// not place the caret.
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

        #endregion
    }
}
