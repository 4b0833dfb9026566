/*
 * A WPF control that edits one dynamics module's parameters: threshold, ratio, attack, hold,
 * release, knee, mode and bypass. Input from knobs, the knee slider, the curve control, Enter in a
 * text box, Up/Down arrow keys or the mode combo is written into the shared expData object.
 * UpdateData(param) then pulls that one parameter back out to its widgets, and evnDataChange is
 * raised with chLink and the parameter type. UpdateData() refreshes every widget from expData,
 * with RESupdate set so the combo handler does not echo the change back. An instance needs the
 * header constructor, or the default constructor followed by InitialData, before any data method
 * runs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DSP.Controls;
using DSP.Controls.Meter;
using DSP.Controls.ViewModels;
using DSP.Controls.Knob;
using System.Text.RegularExpressions;
using SyvoRio.lib;
using SyvoRio.lib.ViewModels;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.Dynamics
{
    /// <summary>
    /// Interaction logic for GraphLimiter.xaml
    /// </summary>
    public partial class GraphLimiter : UserControl
    {
        // Language var
        public LangType Lang
        {
            get { return (LangType)GetValue(LangProperty); }
            set { SetValue(LangProperty, value); }
        }
        // Limiter var
        public LimiterType LimitType
        {
            get { return (LimiterType)GetValue(LimitTypeProperty); }
            set { SetValue(LimitTypeProperty, value); }
        }
        // Using a DependencyProperty as the backing store for Lang.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty LangProperty =
            DependencyProperty.Register("Lang", typeof(LangType), typeof(GraphLimiter),
                new FrameworkPropertyMetadata(LangType.English, FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(onLangChange)));

        // Using a DependencyProperty as the backing store for Limiter.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty LimitTypeProperty =
            DependencyProperty.Register("LimitType", typeof(LimiterType), typeof(GraphLimiter),
                new FrameworkPropertyMetadata(LimiterType.Peak, FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(onLimitTypeChange)));

        /// <summary>
        /// Refreshes the header and bypass captions when Lang changes. Assigning the value the
        /// property already holds raises no further change, so the callback does not recurse.
        /// </summary>
        static void onLangChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            GraphLimiter instance = obj as GraphLimiter;
            if (instance != null)
            {
                instance.Lang = (LangType)args.NewValue;
                instance.UpdateLang();
            }
        }
        /// <summary>
        /// Shows or hides the attack panel and refreshes the header when LimitType changes. As in
        /// onLangChange, re-assigning the same value does not fire again.
        /// </summary>
        static void onLimitTypeChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            GraphLimiter instance = obj as GraphLimiter;
            if (instance != null)
            {
                instance.LimitType = (LimiterType)args.NewValue;
                instance.UpdateType();
            }
        }
        /// <summary>
        /// Reads strings with FindResource, which throws if a key is missing, so the theme
        /// dictionary must already be merged. The header uses limTypeRMS only for RMS; every other
        /// type gets limTypePeak. The on/off captions are cached in contON/contOFF so
        /// UpdateData(switchs) can reuse them without another lookup.
        /// </summary>
        void UpdateLang()
        {
            if (LimitType == LimiterType.RMS)
                this.txtHeader.Text = FindResource("limTypeRMS").ToString();
            else
                this.txtHeader.Text=FindResource("limTypePeak").ToString();

            contON = FindResource("eqON").ToString();
            contOFF = FindResource("eqOF").ToString();
            // In the bypassed state the button gets the off tag and caption and the VU meter is
            // disabled. The other branch only restores the tag and caption.
            if (expData.bypass == kBYPASS.EQ_BYPASS)
            {
                cmdBypass.Tag = "eq_off_small";
                cmdBypass.Content = contOFF;
                ctrVULimit.DisableVU();
            }
            else
            {
                cmdBypass.Tag = "eq_on_small";
                cmdBypass.Content = contON;
            }
        }
        /// <summary>
        /// Replaces the local resources with the current theme dictionary. UpdateLang must run
        /// again because the captions were copied into Text and Content as plain strings, not bound
        /// to the resources.
        /// </summary>
        public void ThemeChange()
        {
            this.Resources.Clear();
            this.Resources.MergedDictionaries.Add(DSP.Controls.Themes.ThemeControl.CurrentTheme);
            UpdateLang();
        }
        /// <summary>
        /// Builds only the visual tree. expData stays the field's default object and chLink stays
        /// null until InitialData is called.
        /// </summary>
        public GraphLimiter()
        {
            InitializeComponent();
        }
        /// <summary>
        /// modData is stored before InitializeComponent. LimitType is set only afterwards because
        /// its callback touches named controls. If typ equals the default Peak, no change is
        /// raised, so UpdateType is called explicitly to cover that case.
        /// </summary>
        public GraphLimiter(kStruct.tag_module_header hdr, LimiterType typ)
        {
            modData = hdr;
            InitializeComponent();
            LimitType = typ;
            UpdateType();
            // chLink is copied once from expData and passed with every evnDataChange event.
            expData = new Limiter_EXP_DATA(modData, typ);
            chLink = expData.chLink;

            // The ratio range is fixed at 1 to 100, the same bounds used by Slide2db, db2Slide and
            // the clamp in txtRatio_KeyUp.
            knbThld.MinValue = DynamicConstaint.ThreshMin; knbThld.MaxValue = DynamicConstaint.ThreshMax;
            knbRatio.MinValue = 1d ; knbRatio.MaxValue = 100d;
            knbAtt.MinValue = DynamicConstaint.AttackMin ; knbAtt.MaxValue = DynamicConstaint.AttackMax;
            knbHold.MinValue = DynamicConstaint.HoldMin ; knbHold.MaxValue = DynamicConstaint.HoldMax;
            knbRel.MinValue = DynamicConstaint.ReleaseMin ; knbRel.MaxValue = DynamicConstaint.ReleaseMax;

            sldKnee.MinValue = DynamicConstaint.KneeMin ; sldKnee.MaxValue = DynamicConstaint.KneeMax;
            // Runs again now that expData belongs to the module. The earlier call made through
            // UpdateType read the bypass state of the default object.
            UpdateLang();
        }
        /// <summary>
        /// Performs the constructor's setup for an instance built with the default constructor. Its
        /// last UpdateLang runs inside UpdateType, before expData is replaced. The bypass button
        /// therefore keeps the earlier state until UpdateData or UpdateLang runs again.
        /// </summary>
        public void InitialData(kStruct.tag_module_header hdr, LimiterType typ)
        {
            modData = hdr;
            InitializeComponent();
            LimitType = typ;
            UpdateType();
            expData = new Limiter_EXP_DATA(modData, typ);
            chLink = expData.chLink;

            knbThld.MinValue = DynamicConstaint.ThreshMin; knbThld.MaxValue = DynamicConstaint.ThreshMax;
            knbRatio.MinValue = 1d; knbRatio.MaxValue = 100d;
            knbAtt.MinValue = DynamicConstaint.AttackMin; knbAtt.MaxValue = DynamicConstaint.AttackMax;
            knbHold.MinValue = DynamicConstaint.HoldMin; knbHold.MaxValue = DynamicConstaint.HoldMax;
            knbRel.MinValue = DynamicConstaint.ReleaseMin; knbRel.MaxValue = DynamicConstaint.ReleaseMax;

            sldKnee.MinValue = DynamicConstaint.KneeMin; sldKnee.MaxValue = DynamicConstaint.KneeMax;
        }
        /// <summary>
        /// Passes the raw signed level to the meter and stores the position it returns.
        /// </summary>
        public void UpdateVU(sbyte vuLevel)
        {
            ctrVULimit.posvalue = ctrVULimit.UpdateVisuals(vuLevel);
        }
        /// <summary>
        /// The attack panel is visible for RMS and collapsed for Peak; any other LimiterType value
        /// leaves it as it was.
        /// </summary>
        void UpdateType()
        {
            if (LimitType == LimiterType.RMS)
                stkAttack.Visibility = Visibility.Visible;
            else if (LimitType == LimiterType.Peak)
                stkAttack.Visibility = Visibility.Collapsed;

            UpdateLang();
        }
        /// <summary>
        /// Copies one parameter from expData to its widgets. It writes nothing to expData and
        /// raises no event, so input handlers call it after storing a value to show what expData
        /// actually holds.
        /// </summary>
        public void UpdateData(kStruct.Limiter_Param_Type param)
        {

            switch (param)
            {
                case kStruct.Limiter_Param_Type.switchs:
                    if (expData.bypass == kBYPASS.EQ_BYPASS)
                    {
                        cmdBypass.Tag = "eq_off_small";
                        cmdBypass.Content = contOFF;
                        ctrVULimit.DisableVU();
                    }
                    else
                    {
                        cmdBypass.Tag = "eq_on_small";
                        cmdBypass.Content = contON;
                    }
                    break;
                // The threshold drives three views: the knob, a text box with two decimals, and
                // the curve's threshold marker.
                case kStruct.Limiter_Param_Type.Threshold:
                    knbThld.Value=expData.Threshold;
                    txtThld.Text = expData.Threshold.ToString("0.00");
                    dynLimiter.ThresholdPos = expData.Threshold;
                    break;
                // The knob position is derived from the stored ratio through Slide2db, the inverse
                // of the db2Slide call in knbRatio_evnValueChange. The text shows one decimal, and
                // the curve receives the raw ratio.
                case kStruct.Limiter_Param_Type.Ratio:
                    knbRatio.Value=TConvert.Slide2db(expData.UserRatio, 1d,
                        100d, 1d,
                        100d);
                    txtRatio.Text = expData.UserRatio.ToString("0.0");
                    dynLimiter.Ratio = expData.UserRatio;
                    break;
                // Attack and hold have no representation on the curve, so only the knob and text
                // change.
                case kStruct.Limiter_Param_Type.Attack:
                    knbAtt.Value=expData.attack;
                    txtAtt.Text = expData.attack.ToString("0");
                    break;
                case kStruct.Limiter_Param_Type.Hold:
                    knbHold.Value=expData.hold;
                    txtHold.Text = expData.hold.ToString("0");
                    break;
                case kStruct.Limiter_Param_Type.Release:
                    knbRel.Value=expData.release;
                    txtRel.Text = expData.release.ToString("0");
                    // Release values below 81 are drawn red: 80 shows red, 81 shows white.
                    if (expData.release < 81)
                        txtRel.Foreground = Brushes.Red;
                    else
                        txtRel.Foreground = Brushes.White;
                    break;
                // The knee updates the slider, the text and the curve.
                case kStruct.Limiter_Param_Type.Knee:
                    sldKnee.Value=expData.knee;
                    txtKnee.Text = expData.knee.ToString("0");
                    dynLimiter.Knee = expData.knee;
                    break;
                case kStruct.Limiter_Param_Type.Mode:
                    // An index beyond the combo's item count leaves the previous selection
                    // untouched. Setting SelectedIndex raises SelectionChanged, which is ignored
                    // during a full refresh because RESupdate is set.
                    if (expData.type < cboMode.Items.Count)
                        cboMode.SelectedIndex = expData.type;
                    // The ratio panel is hidden for the LimiterA and Limiter dynamics types and
                    // shown for any other type.
                    if (expData.dynamicType == DynamicsType.LimiterA || expData.dynamicType == DynamicsType.Limiter)
                        stkRatio.Visibility = Visibility.Collapsed;
                    else
                        stkRatio.Visibility = Visibility.Visible;

                    dynLimiter.ctrDynamicType = expData.dynamicType;
                    break;
            }
        }
        /// <summary>
        /// Full refresh from expData. RESupdate is set first so the programmatic combo selection is
        /// not written back. BreakRedraw brackets the batch of curve assignments, and a single
        /// Redraw follows once it is cleared. Mode is refreshed last.
        /// </summary>
        public void UpdateData()
        {
            RESupdate = true;
            expData.UpdateData();
            dynLimiter.BreakRedraw = true;
            UpdateData(kStruct.Limiter_Param_Type.Threshold);
            UpdateData(kStruct.Limiter_Param_Type.Ratio);
            UpdateData(kStruct.Limiter_Param_Type.Attack);
            UpdateData(kStruct.Limiter_Param_Type.Hold);
            UpdateData(kStruct.Limiter_Param_Type.Release);
            UpdateData(kStruct.Limiter_Param_Type.Knee);
            UpdateData(kStruct.Limiter_Param_Type.switchs);
            UpdateData(kStruct.Limiter_Param_Type.Mode);
            dynLimiter.BreakRedraw = false;
            dynLimiter.Redraw();
            RESupdate = false;
        }
        private void cmdBypass_Click(object sender, RoutedEventArgs e)
        {
            // Assigns kBYPASS.FLIP instead of a fixed state. UpdateData(switchs) then reads back
            // whatever state expData now holds.
            expData.bypass = kBYPASS.FLIP;
            UpdateData(kStruct.Limiter_Param_Type.switchs);
            if (evnDataChange != null)
                evnDataChange(chLink, kStruct.Limiter_Param_Type.switchs);
        }


        private void sldKnee_evnValueChange(double dbValue)
        {
            // The cast to ushort drops the fraction, so a slider value of 3.9 is stored as 3. The
            // text then shows 3.
            expData.knee =(ushort) dbValue;
             UpdateData(kStruct.Limiter_Param_Type.Knee);
            if (evnDataChange != null)
                evnDataChange(chLink, kStruct.Limiter_Param_Type.Knee);

        }
        /// <summary>
        /// Subscribers receive the channel link array from expData and the parameter that changed.
        /// They must read the new value elsewhere, because the value itself is not passed.
        /// </summary>
        public delegate void LimitEvent(int[] chl, kStruct.Limiter_Param_Type type);
        public event LimitEvent evnDataChange;
        public int[] chLink;
        public kStruct.tag_module_header modData;
        /// <summary>
        /// Localized on/off captions. They stay empty until UpdateLang has run.
        /// </summary>
        string contON = "", contOFF = "";
        /// <summary>
        /// Placeholder object until the constructor or InitialData replaces it with one built from
        /// the module header.
        /// </summary>
        Limiter_EXP_DATA expData = new Limiter_EXP_DATA();
        /// <summary>
        /// True only during a full UpdateData(); only the mode combo handler checks it.
        /// </summary>
        public bool RESupdate = false;
        private void cboMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (RESupdate)
                return;


            // The selected index is stored directly as the mode byte, so the combo items must be
            // in mode order.
            expData.type = (byte)cboMode.SelectedIndex;
            UpdateData(kStruct.Limiter_Param_Type.Mode);
            if (evnDataChange != null)
                evnDataChange(chLink, kStruct.Limiter_Param_Type.Mode);
        }

        private void knbThld_evnValueChange(int DeviceID, double Value)
        {
            // The cast to short truncates toward zero, so a knob value of -12.7 becomes -12.
            // UpdateData then shows it as "-12.00".
            expData.Threshold = (short)Value;
            UpdateData(kStruct.Limiter_Param_Type.Threshold);
            if (evnDataChange != null)
                evnDataChange(chLink, kStruct.Limiter_Param_Type.Threshold);
        }

        private void knbRatio_evnValueChange(int DeviceID, double Value)
        {
            // The knob reports a position that db2Slide maps back into the 1 to 100 ratio range.
            // It uses the same bounds as Slide2db, so position and ratio convert both ways.
            double Ratio = TConvert.db2Slide(Value, 1d, 
                100d, 1d,
                100d);

            expData.UserRatio = Ratio;
            UpdateData(kStruct.Limiter_Param_Type.Ratio);
            if (evnDataChange != null)
                evnDataChange(chLink, kStruct.Limiter_Param_Type.Ratio);

        }

        private void knbAtt_evnValueChange(int DeviceID, double Value)
        {
            // The knob itself is the source of the value, so only the text is refreshed rather
            // than calling UpdateData. The cast to ushort drops any fraction.
            expData.attack = (ushort)Value;
            txtAtt.Text = expData.attack.ToString("0");
            if (evnDataChange != null)
                evnDataChange(chLink, kStruct.Limiter_Param_Type.Attack);
        }

        private void knbHold_evnValueChange(int DeviceID, double Value)
        {
            // Same pattern as attack: the text is refreshed and the knob is left alone.
            expData.hold= (ushort)Value;
            txtHold.Text = expData.hold.ToString("0");
            if (evnDataChange != null)
                evnDataChange(chLink, kStruct.Limiter_Param_Type.Hold);
        }

        private void knbRel_evnValueChange(int DeviceID, double Value)
        {
            // Repeats the below-81 red rule from UpdateData because UpdateData is bypassed here.
            expData.release = (ushort)Value;
            txtRel.Text = expData.release.ToString("0");
            if (expData.release < 81)
                txtRel.Foreground = Brushes.Red;
            else
                txtRel.Foreground = Brushes.White;
            if (evnDataChange != null)
                evnDataChange(chLink, kStruct.Limiter_Param_Type.Release);
        }

        /// <summary>
        /// Dragging the threshold on the curve follows the same path as the threshold knob,
        /// including the truncating cast.
        /// </summary>
        private void dynLimiter_evnValueChange(int DeviceID, double Value)
        {
            expData.Threshold =(short) Value;
            UpdateData(kStruct.Limiter_Param_Type.Threshold);
            if (evnDataChange != null)
                evnDataChange(chLink, kStruct.Limiter_Param_Type.Threshold);
        }

        /// <summary>
        /// Leaving a text box without pressing Enter restores the text from expData. Only Enter in
        /// the matching KeyUp handler commits typed text.
        /// </summary>
        private void txtThld_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateData(kStruct.Limiter_Param_Type.Threshold);
        }

        private void txtRatio_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateData(kStruct.Limiter_Param_Type.Ratio);
        }

        private void txtAtt_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateData(kStruct.Limiter_Param_Type.Attack);
        }

        private void txtHold_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateData(kStruct.Limiter_Param_Type.Hold);
        }

        private void txtRel_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateData(kStruct.Limiter_Param_Type.Release);
        }
        /// <summary>
        /// Selects the whole text so a new value replaces the old one.
        /// </summary>
        private void SelectAddress(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                tb.SelectAll();
            }
        }
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Blocks any typed text containing a character other than a digit, '.' or '-'.
            // Character order is not checked: "1-2" can be typed, but it fails TryParse on Enter
            // and is ignored.
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }
        /// <summary>
        /// On the first click into an unfocused box, the click is marked handled so it does not
        /// place the caret and undo a selection made on focus. Focus is then set explicitly.
        /// </summary>
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // Find the TextBox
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
        #region xy
        private void txtThld_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down step the value through expData's INC and DEC, which set the step size.
            // All other keys pass through untouched.
            if (e.Key == Key.Up)
            {
                expData.INC(DataStruct.DynamicsCMD.Threshold);
                UpdateData(kStruct.Limiter_Param_Type.Threshold);
                if (evnDataChange != null)
                    evnDataChange(chLink, kStruct.Limiter_Param_Type.Threshold);
            }
            else if (e.Key == Key.Down)
            {
                expData.DEC(DataStruct.DynamicsCMD.Threshold);
                UpdateData(kStruct.Limiter_Param_Type.Threshold);
                if (evnDataChange != null)
                    evnDataChange(chLink, kStruct.Limiter_Param_Type.Threshold);

            }


        }

        private void txtRatio_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ratio steps go through expData, then the knob is repositioned with Slide2db by
            // UpdateData.
            if (e.Key == Key.Up)
            {
                expData.INC(DataStruct.DynamicsCMD.Ratio);
                UpdateData(kStruct.Limiter_Param_Type.Ratio);
                if (evnDataChange != null)
                    evnDataChange(chLink, kStruct.Limiter_Param_Type.Ratio);

            }
            else if (e.Key == Key.Down)
            {
                expData.DEC(DataStruct.DynamicsCMD.Ratio);
                UpdateData(kStruct.Limiter_Param_Type.Ratio);
                if (evnDataChange != null)
                    evnDataChange(chLink, kStruct.Limiter_Param_Type.Ratio);

            }
        }

        private void txtAtt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Same Up/Down stepping for attack.
            if (e.Key == Key.Up)
            {
                expData.INC(DataStruct.DynamicsCMD.Attack);
                UpdateData(kStruct.Limiter_Param_Type.Attack);
                if (evnDataChange != null)
                    evnDataChange(chLink, kStruct.Limiter_Param_Type.Attack);

            }
            else if (e.Key == Key.Down)
            {
                expData.DEC(DataStruct.DynamicsCMD.Attack);
                UpdateData(kStruct.Limiter_Param_Type.Attack);
                if (evnDataChange != null)
                    evnDataChange(chLink, kStruct.Limiter_Param_Type.Attack);


            }

        }

        private void txtHold_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Same Up/Down stepping for hold.
            if (e.Key == Key.Up)
            {
                expData.INC(DataStruct.DynamicsCMD.Hold);
                UpdateData(kStruct.Limiter_Param_Type.Hold);
                if (evnDataChange != null)
                    evnDataChange(chLink, kStruct.Limiter_Param_Type.Hold);

            }
            else if (e.Key == Key.Down)
            {
                expData.DEC(DataStruct.DynamicsCMD.Hold);
                UpdateData(kStruct.Limiter_Param_Type.Hold);
                if (evnDataChange != null)
                    evnDataChange(chLink, kStruct.Limiter_Param_Type.Hold);


            }
        }

        private void txtRel_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Same Up/Down stepping for release; UpdateData also reapplies the red colour rule.
            if (e.Key == Key.Up)
            {
                expData.INC(DataStruct.DynamicsCMD.Release);
                UpdateData(kStruct.Limiter_Param_Type.Release);
                if (evnDataChange != null)
                    evnDataChange(chLink, kStruct.Limiter_Param_Type.Release);
            }
            else if (e.Key == Key.Down)
            {
                expData.DEC(DataStruct.DynamicsCMD.Release);
                UpdateData(kStruct.Limiter_Param_Type.Release);
                if (evnDataChange != null)
                    evnDataChange(chLink, kStruct.Limiter_Param_Type.Release);
            }
        }
        #endregion

        /// <summary>
        /// Commits typed text only on Enter. Text that does not parse is ignored and left as typed.
        /// A parsed value outside ThreshMin to ThreshMax is pulled to the nearer bound, then
        /// truncated to short.
        /// </summary>
        private void txtThld_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            e.Handled = true;

            double dOut;
            if (!Double.TryParse(this.txtThld.Text, out dOut)) return;
            double value = Double.Parse(this.txtThld.Text);
            if (value < DynamicConstaint.ThreshMin) value = DynamicConstaint.ThreshMin;
            if (value > DynamicConstaint.ThreshMax) value = DynamicConstaint.ThreshMax;

            expData.Threshold = (short)value;
            UpdateData(kStruct.Limiter_Param_Type.Threshold);
            if (evnDataChange != null)
                evnDataChange(chLink, kStruct.Limiter_Param_Type.Threshold);
        }

        private void txtRatio_KeyUp(object sender, KeyEventArgs e)
        {
            // Ratio text is clamped to 1 to 100 and stored without truncation: "150" becomes 100,
            // "0.5" becomes 1, "2.5" stays 2.5.
            if (e.Key != Key.Enter) return;
            e.Handled = true;


            double dOut;
            if (!Double.TryParse(this.txtRatio.Text, out dOut)) return;
            double value = Double.Parse(this.txtRatio.Text);
            if (value < 1d) value = 1d;
            if (value > 100d) value = 100d;

            expData.UserRatio = value;
            UpdateData(kStruct.Limiter_Param_Type.Ratio);
            if (evnDataChange != null)
                evnDataChange(chLink, kStruct.Limiter_Param_Type.Ratio);
        }

        /// <summary>
        /// Clamped to the attack range, then the ushort cast drops the fraction: "12.8" is stored
        /// as 12.
        /// </summary>
        private void txtAtt_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            e.Handled = true;

            double dOut;
            if (!Double.TryParse(this.txtAtt.Text, out dOut)) return;
            double value = Double.Parse(this.txtAtt.Text);
            if (value < DynamicConstaint.AttackMin) value = DynamicConstaint.AttackMin;
            if (value > DynamicConstaint.AttackMax) value = DynamicConstaint.AttackMax;

            expData.attack = (ushort)value;
            UpdateData(kStruct.Limiter_Param_Type.Attack);
            if (evnDataChange != null)
                evnDataChange(chLink, kStruct.Limiter_Param_Type.Attack);
        }

        /// <summary>
        /// Clamped to the hold range and truncated to ushort, as for attack.
        /// </summary>
        private void txtHold_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            e.Handled = true;

            double dOut;
            if (!Double.TryParse(this.txtHold.Text, out dOut)) return;
            double value = Double.Parse(this.txtHold.Text);
            if (value < DynamicConstaint.HoldMin) value = DynamicConstaint.HoldMin;
            if (value > DynamicConstaint.HoldMax) value = DynamicConstaint.HoldMax;

            expData.hold =(ushort) value;
            UpdateData(kStruct.Limiter_Param_Type.Hold);
            if (evnDataChange != null)
                evnDataChange(chLink, kStruct.Limiter_Param_Type.Hold);
        }

        /// <summary>
        /// Clamped to the release range and truncated to ushort. UpdateData then applies the
        /// below-81 red rule.
        /// </summary>
        private void txtRel_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            e.Handled = true;

            double dOut;
            if (!Double.TryParse(this.txtRel.Text, out dOut)) return;
            double value = Double.Parse(this.txtRel.Text);
            if (value < DynamicConstaint.ReleaseMin) value = DynamicConstaint.ReleaseMin;
            if (value > DynamicConstaint.ReleaseMax) value = DynamicConstaint.ReleaseMax;

            expData.release =(ushort) value;
            UpdateData(kStruct.Limiter_Param_Type.Release);
            if (evnDataChange != null)
                evnDataChange(chLink, kStruct.Limiter_Param_Type.Release);
        }
    }
}
