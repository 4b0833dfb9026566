/*
 * Draws a dynamics transfer curve in WPF, with output level against input level in dB over a grid,
 * shaped by threshold, ratio, knee and the selected dynamics type. It also turns mouse presses and
 * drags into dB values raised through evnValueChange. Each dependency property callback stores the
 * new value, clamped for threshold and ratio, and calls Redraw, which invalidates the visual
 * unless BreakRedraw is set. OnRender then sizes the plot into wd and ht, resets the dB range with
 * SetRange, draws the grid and then the curve. All drawing goes through cPoint and
 * logValue_ToFFTScreenY, which share GapX, GapY, ht, MinDB and MaxDB; the mouse handlers use the
 * inverse mapping with the ht from the last render.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Media.TextFormatting;
using static DSP.Controls.Dynamics.DynamicDrawer;

namespace DSP.Controls.Dynamics
{
    public class DynamicDrawer : Control
    {
        /// <summary>
        /// Signature of evnValueChange; this control always passes 0 as DeviceID and a whole dB
        /// value clamped to MinDB..MaxDB.
        /// </summary>
        public delegate void ValueChange(int DeviceID,double Value);
        /// <summary>
        /// Raised on mouse down and on each mouse move while the button is held; the control does
        /// not change ThresholdPos itself, so subscribers decide what the value is applied to.
        /// </summary>
        public event ValueChange evnValueChange;
        static SolidColorBrush DefaultBackBrush = Brushes.Black;
        static SolidColorBrush DefaultGridBrush = Brushes.LightGray;
        static SolidColorBrush DefaultGridSubBrush = Brushes.Blue;
        static SolidColorBrush DefaultLimitBrush = Brushes.Yellow;
        static SolidColorBrush DefaultLabelBrush = Brushes.White;
        /// <summary>
        /// Comp18DB has no branch of its own in SetRange and gets the -70 to 18 dB range of its
        /// fallback case.
        /// </summary>
        const DrawerType DefaultDynamicLevleType = DrawerType.Comp18DB;
        const int Defaulhreshold = 0; // dB
        public const double DefaultRatio = 1;
        public const int DefaultKnee = 10; // dB
        public static string[] str24dbMark = new string[] { "24", "18", "12", "6", "0", "-6", "-12", "-18", "-24", "" };
        /// <summary>
        /// Grid marks for the -30 to 24 range; DrawGrid labels every second entry from these
        /// numbers and draws lines for the rest only for Comp24DB.
        /// </summary>
        public static int[] val24dbMark = new int[] { 24, 18, 12, 6, 0, -6, -12, -18, -24, -30 };
        public static string[] str18dbMark = new string[] { "18", "", "0", "", "-20", "", "-40", "", "-60" };
        /// <summary>
        /// Marks for the -70 to 18 range; with 9 entries the labelled ones are 18, 0, -20, -40 and
        /// -60.
        /// </summary>
        public static int[] val18dbMark = new int[] { 18, 9, 0, -10, -20, -30, -40, -50, -60 };
        static string[] str0dbMark = new string[] { "0", "-3", "-6", "-9", "-12", "-15", "-18", "-24", "", "-50" };
        /// <summary>
        /// Marks for the -90 to 0 range in 5 dB steps; the labelled, even-indexed ones fall every
        /// 10 dB from 0 to -80.
        /// </summary>
        public static int[] val0dbMark = new int[] { 0, -5, -10, -15, -20, -25, -30, -35, -40, -45, -50, -55, -60, -65, -70, -75, -80, -85 };
        /// <summary>
        /// Culture used to format the grid label numbers.
        /// </summary>
        static readonly System.Globalization.CultureInfo CIR = System.Globalization.CultureInfo.CurrentCulture;
        public static readonly DependencyProperty BackBrushProperty = DependencyProperty.Register("BackBrush", typeof(SolidColorBrush), typeof(DynamicDrawer), new FrameworkPropertyMetadata(DefaultBackBrush, FrameworkPropertyMetadataOptions.None, onBackBrushChange));

        #region property BackBrush
        public SolidColorBrush BackBrush
        {
            get => (SolidColorBrush)GetValue(BackBrushProperty);
            set => SetValue(BackBrushProperty, value);
        }

        /// <summary>
        /// Writing the new value back does not raise another change, because WPF sees it equal to
        /// the current value, so the callback's effect is the redraw. The other brush callbacks
        /// follow the same pattern.
        /// </summary>
        private static void onBackBrushChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DynamicDrawer ctrl = obj as DynamicDrawer;
            if (ctrl != null)
            {
                ctrl.BackBrush = (SolidColorBrush)args.NewValue;
                ctrl.Redraw();
            }
        }
        #endregion
        public static readonly DependencyProperty GridBrushProperty = DependencyProperty.Register("GridBrush", typeof(SolidColorBrush), typeof(DynamicDrawer), new FrameworkPropertyMetadata(DefaultGridBrush, FrameworkPropertyMetadataOptions.None, onGridBrushChange));

        #region property GridBrush
        public SolidColorBrush GridBrush
        {
            get => (SolidColorBrush)GetValue(GridBrushProperty);
            set => SetValue(GridBrushProperty, value);
        }

        private static void onGridBrushChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DynamicDrawer ctrl = obj as DynamicDrawer;
            if (ctrl != null)
            {
                ctrl.GridBrush = (SolidColorBrush)args.NewValue;
                ctrl.Redraw();
            }
        }
        #endregion
        public static readonly DependencyProperty GridSubBrushProperty = DependencyProperty.Register("GridSubBrush", typeof(SolidColorBrush), typeof(DynamicDrawer), new FrameworkPropertyMetadata(DefaultGridSubBrush, FrameworkPropertyMetadataOptions.None, onGridSubBrushChange));

        #region property GridSubBrush
        public SolidColorBrush GridSubBrush
        {
            get => (SolidColorBrush)GetValue(GridSubBrushProperty);
            set => SetValue(GridSubBrushProperty, value);
        }

        private static void onGridSubBrushChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DynamicDrawer ctrl = obj as DynamicDrawer;
            if (ctrl != null)
            {
                ctrl.GridSubBrush = (SolidColorBrush)args.NewValue;
                ctrl.Redraw();
            }
        }
        #endregion
        public static readonly DependencyProperty LimitBrushProperty = DependencyProperty.Register("LimitBrush", typeof(SolidColorBrush), typeof(DynamicDrawer), new FrameworkPropertyMetadata(DefaultLimitBrush, FrameworkPropertyMetadataOptions.None, onLimitBrushChange));

        #region property LimitBrush
        public SolidColorBrush LimitBrush
        {
            get => (SolidColorBrush)GetValue(LimitBrushProperty);
            set => SetValue(LimitBrushProperty, value);
        }

        private static void onLimitBrushChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DynamicDrawer ctrl = obj as DynamicDrawer;
            if (ctrl != null)
            {
                ctrl.LimitBrush = (SolidColorBrush)args.NewValue;
                ctrl.Redraw();
            }
        }
        #endregion
        public static readonly DependencyProperty LabelBrushProperty = DependencyProperty.Register("LabelBrush", typeof(SolidColorBrush), typeof(DynamicDrawer), new FrameworkPropertyMetadata(DefaultLabelBrush, FrameworkPropertyMetadataOptions.None, onLabelBrushChange));

        #region property LabelBrush
        public SolidColorBrush LabelBrush
        {
            get => (SolidColorBrush)GetValue(LabelBrushProperty);
            set => SetValue(LabelBrushProperty, value);
        }

        private static void onLabelBrushChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DynamicDrawer ctrl = obj as DynamicDrawer;
            if (ctrl != null)
            {
                ctrl.LabelBrush = (SolidColorBrush)args.NewValue;
                ctrl.Redraw();
            }
        }
        #endregion
        /// <summary>
        /// Selects the dB range and the mark set that SetRange applies to both axes.
        /// </summary>
        public static readonly DependencyProperty DynamicLevleTypeProperty = DependencyProperty.Register("DynamicLevleType", typeof(DrawerType), typeof(DynamicDrawer), new FrameworkPropertyMetadata(DefaultDynamicLevleType, FrameworkPropertyMetadataOptions.None, onDrawerchange));
        public DrawerType DynamicLevleType
        {
            set { SetValue(DynamicLevleTypeProperty, value); }
            get { return (DrawerType)GetValue(DynamicLevleTypeProperty); }
        }

        private static void onDrawerchange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DynamicDrawer ctrl = obj as DynamicDrawer;
            if (ctrl != null)
            {
                ctrl.DynamicLevleType = (DrawerType)args.NewValue;
                // Each type gets its range here at once, so a threshold set before the next render
                // is clamped to the right range.
                ctrl.SetRange();
                ctrl.Redraw();
            }
        }
        /// <summary>
        /// Threshold in whole dB, kept within MinDB..MaxDB by its callback; the default is 0 dB.
        /// </summary>
        public static readonly DependencyProperty ThresholdPosProperty = DependencyProperty.Register("ThresholdPos", typeof(int), typeof(DynamicDrawer), new FrameworkPropertyMetadata(Defaulhreshold, FrameworkPropertyMetadataOptions.None, onThreshchange));

        #region property ThresholdPos
        [Bindable(true)]
        [Category("LimitValue")]
        public int ThresholdPos
        {
            set { SetValue(ThresholdPosProperty, value); }
            get { return (int)GetValue(ThresholdPosProperty); }
        }

        private static void onThreshchange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DynamicDrawer ctrl = obj as DynamicDrawer;
            if (ctrl != null)
            {
                int new_val = (int)args.NewValue;
                // The clamp uses the range of the current type, which SetRange gives MinDB and
                // MaxDB at construction and on each type change.
                if (new_val > ctrl.MaxDB)
                {
                    new_val = ctrl.MaxDB;
                }
                if (new_val < ctrl.MinDB)
                {
                    new_val = ctrl.MinDB;
                }
                // Assigning the clamped value re-enters this callback once; the second pass finds
                // it in range and stores it as is. A threshold already set is not re-clamped when
                // DynamicLevleType later changes the range.
                ctrl.ThresholdPos = new_val;
                ctrl.Redraw();
            }
        }
        #endregion
        public static readonly DependencyProperty RatioProperty = DependencyProperty.Register("Ratio", typeof(double), typeof(DynamicDrawer), new FrameworkPropertyMetadata(DefaultRatio, FrameworkPropertyMetadataOptions.None, onRatiochange));

        #region property Ratio
        [Bindable(true)]
        [Category("LimitValue")]
        public double Ratio
        {
            set { SetValue(RatioProperty, value); }
            get { return (double)GetValue(RatioProperty); }
        }

        private static void onRatiochange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DynamicDrawer ctrl = obj as DynamicDrawer;
            if (ctrl != null)
            {
                // Ratio is kept in 1..100; an out-of-range value is replaced, which re-enters the
                // callback with the in-range value. For example 0.5 becomes 1 and 250 becomes 100.
                if ((double)args.NewValue < 1)
                {
                    ctrl.Ratio = 1;
                }
                else if ((double)args.NewValue > 100)
                {
                    ctrl.Ratio = 100;
                }
                else
                {
                    ctrl.Ratio = (double)args.NewValue;
                }
                ctrl.Redraw();
            }
        }
        #endregion
        /// <summary>
        /// Picks the curve shape in DrawLine: Limter forces a ratio of 100, Sectom and NoiseGate0dB
        /// draw an expander-style slope below the threshold, and other types use Ratio directly.
        /// </summary>
        public static readonly DependencyProperty DynamicTypeProperty = DependencyProperty.Register("ctrDynamicType", typeof(SyvoRio.lib.DynamicsType), typeof(DynamicDrawer), new FrameworkPropertyMetadata(SyvoRio.lib.DynamicsType.Limter, FrameworkPropertyMetadataOptions.None, onDynamicTypechange));

        #region property ctrDynamicType
        public SyvoRio.lib.DynamicsType ctrDynamicType
        {
            set { SetValue(DynamicTypeProperty, value); }
            get { return (SyvoRio.lib.DynamicsType)GetValue(DynamicTypeProperty); }
        }

        private static void onDynamicTypechange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DynamicDrawer ctrl = obj as DynamicDrawer;
            if (ctrl != null)
            {
                ctrl.ctrDynamicType = (SyvoRio.lib.DynamicsType)args.NewValue;
                ctrl.Redraw();
            }
        }
        #endregion
        /// <summary>
        /// Knee width in dB; 0 selects the hard-knee drawing in DrawLine and any other value the
        /// soft-knee curve.
        /// </summary>
        public static readonly DependencyProperty KneeProperty = DependencyProperty.Register("Knee", typeof(int), typeof(DynamicDrawer), new FrameworkPropertyMetadata(DefaultKnee, FrameworkPropertyMetadataOptions.None, onKneechange));
        #region property Knee
        [Bindable(true)]
        [Category("LimitValue")]
        public int Knee
        {
            set { SetValue(KneeProperty, value); }
            get { return (int)GetValue(KneeProperty); }
        }

        private static void onKneechange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DynamicDrawer ctrl = obj as DynamicDrawer;
            if (ctrl != null)
            {
                ctrl.Knee = (int)args.NewValue;
                ctrl.Redraw();
            }
        }
        #endregion
        string[] strMark;
        int[] valMark;
        /// <summary>
        /// Lower and upper dB limits of both axes; the mapping methods, the threshold clamp and the
        /// mouse clamp all read them.
        /// </summary>
        public int MinDB = -30;
        public int MaxDB;
        /// <summary>
        /// Plot width and height in pixels, set in OnRender and read by the mapping methods and the
        /// mouse handlers, so they follow the last rendered size.
        /// </summary>
        double wd, ht;
        /// <summary>
        /// Pixel margins: GapX on the left for the dB labels and GapY below the plot for the bottom
        /// labels.
        /// </summary>
        double GapX = 16, GapY = 10;
        /// <summary>
        /// SetRange runs here so MinDB and MaxDB match the default type before any threshold is
        /// clamped.
        /// </summary>
        public DynamicDrawer()
        {
            SetRange();
        }
        /// <summary>
        /// While true, Redraw does nothing, so property changes do not invalidate the visual; other
        /// WPF invalidations still run OnRender.
        /// </summary>
        public bool BreakRedraw = false;
        public void Redraw()
        {
            if (BreakRedraw == true)
                return;
            InvalidateVisual();
        }
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // wd is the width right of the GapX margin; ht works out to ActualHeight - GapX, so a
            // height of 200 gives ht 184, leaving GapY = 10 pixels below the plot and GapX - GapY
            // = 6 above it.
            wd = ActualWidth - GapX;
            ht = ActualHeight - GapY - (GapX - GapY);

            // The background spans the plot area from its bottom-left origin to (wd, ht); the Pen
            // has no brush, so no outline is drawn.
            dc.DrawRectangle(BackBrush, new Pen(), new Rect(cPoint(0,0), cPoint(wd,ht)));
            // SetRange must come before DrawGrid and DrawLine because both read MinDB, MaxDB and
            // valMark.
            SetRange();

            DrawGrid(dc);
            DrawLine(dc);
        }
        /// <summary>
        /// MinDB, MaxDB and the grid marks are reset from DynamicLevleType at construction, on each
        /// type change and on every render, so values written to the public fields last only until
        /// then. The ranges are Noise0dB -90 to 0, Comp24DB -30 to 24, and -70 to 18 for any other
        /// type. MaxDB - MinDB must stay nonzero for the scale mapping.
        /// </summary>
        void SetRange()
        {
            if (DynamicLevleType == DrawerType.Noise0dB)
            {
                MinDB = -90;
                MaxDB = 0;
                valMark = val0dbMark;
            }
            else if( DynamicLevleType == DrawerType.Comp24DB)
            {
                MinDB = -30;
                MaxDB = 24;
                valMark = val24dbMark;
            }
            else
            {
                MinDB = -70;
                MaxDB = 18;
                valMark = val18dbMark;
            }
        }
        /// <summary>
        /// Draws the left and bottom axes, then one vertical and one horizontal line per mark at
        /// the same dB on both axes, labelling every second mark starting with the first.
        /// </summary>
        protected void DrawGrid(DrawingContext dc)
        {
            //Vertical Grid
            dc.DrawLine(new Pen(GridBrush, 2), cPoint(0, 0), cPoint(0, ht));

            //Horizontal Grid
            dc.DrawLine(new Pen(GridBrush, 2), cPoint(0, 0), cPoint(wd, 0));

            bool b_onlyLabel = true;
            for (int i = 0; i < valMark.Length; i++)
            {
                // Both axes share the ht-based scale, so yy is the mark's offset from the bottom
                // and, used as x, from the left edge too; e.g. for the -70..18 range with ht 176,
                // mark 0 gives 176 * 70 / 88 = 140.
                double yy = ht - logValue_ToFFTScreenY(valMark[i]);
                if (b_onlyLabel == true)
                {

                    dc.DrawLine(new Pen(GridBrush, 1), cPoint(yy, 0), cPoint(yy, ht));
                    dc.DrawLine(new Pen(GridBrush, 1), cPoint(0, yy), cPoint(wd, yy));
                    FormattedText st = new FormattedText(valMark[i].ToString(), CIR, System.Windows.FlowDirection.LeftToRight, new System.Windows.Media.Typeface("Verdana"), 10, LabelBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                    // The axis label is placed in raw screen coordinates: ht - yy is GapX - GapY
                    // pixels above the line's screen position, and the text ends two pixels left
                    // of the axis.
                    dc.DrawText(st, new System.Windows.Point(GapX - 2- st.Width, ht - yy));
                    // The bottom label is centred on the vertical line, with its top on the bottom
                    // axis so it falls in the GapY margin.
                    dc.DrawText(st, cPoint(yy - st.Width / 2, 0));
                }
                else
                {
                    // Odd marks get lines only in the Comp24DB scale, giving lines every 6 dB
                    // there; other scales show only the labelled lines.
                    if( DynamicLevleType == DrawerType.Comp24DB)
                    {
                        dc.DrawLine(new Pen(GridBrush, 1), cPoint(yy, 0), cPoint(yy, ht));
                        dc.DrawLine(new Pen(GridBrush, 1), cPoint(0, yy), cPoint(wd, yy));
                    }
                }
                // Toggling makes the labelled and unlabelled marks alternate, starting with a
                // labelled one.
                b_onlyLabel = !b_onlyLabel;
            }
        }
        /// <summary>
        /// Draws the transfer curve with input dB on x and output dB on y, both through the same
        /// scale. The local ratio divides the slope above threshold: 100 for Limter, 1 for Sectom
        /// and NoiseGate0dB, and Ratio otherwise; sectom_value is where the below-threshold segment
        /// meets the floor.
        /// </summary>
        private void DrawLine(DrawingContext dc)
        {
            double a = Knee;
            // 섹텀할 경우
            // ((요구음압-Threshold)/Ratio) + Threshold
            double yy = ht - logValue_ToFFTScreenY(ThresholdPos);
            double ratio;
            double sectom_value = 0;
            double mnDB = 0;
            double y;

            ratio = Ratio; // 이걸 별로 쓰지 않는다.
            if (ctrDynamicType == SyvoRio.lib.DynamicsType.Limter )
            {
                ratio = 100;
            }
            else if (ctrDynamicType == SyvoRio.lib.DynamicsType.Sectom)
            {
                ratio = 1;
                // mnDB is the input whose output reaches MinDB on the slope T + (in - T) * Ratio;
                // e.g. range -70..18, threshold -40 and Ratio 3 give -40 + (-30 / 3) = -50.
                mnDB = (MinDB - ThresholdPos) / Ratio;
                mnDB = ThresholdPos + mnDB;
                sectom_value = ht - logValue_ToFFTScreenY(mnDB);
            }
            else if (ctrDynamicType == SyvoRio.lib.DynamicsType.NoiseGate0dB)
            {
                ratio = 1;
                // Uses a fixed factor of 100 instead of Ratio, so the floor point sits just below
                // the threshold; e.g. threshold -40 in -90..0 gives -40 + (-50 / 100) = -40.5.
                mnDB = (MinDB - ThresholdPos) / 100f;
                mnDB = ThresholdPos + mnDB;
                sectom_value = ht - logValue_ToFFTScreenY(mnDB);
            }
            // Hard knee: one straight segment from the floor point (sectom_value, 0) to the
            // threshold on the diagonal, then one to the right edge. For types other than Sectom
            // and NoiseGate0dB sectom_value stays 0, so the first segment is the unity diagonal
            // from the bottom-left corner.
            if (a == 0)
            {
                // threshold
                dc.DrawLine(new Pen(LimitBrush, 2), cPoint(sectom_value, 0), cPoint(yy, yy));
                // Output at the right end is T + (MaxDB - T) / ratio, drawn at x = wd; e.g. range
                // -70..18, threshold -20 and Ratio 4 give -20 + 38 / 4 = -10.5 dB, and Limter with
                // ratio 100 gives -19.62 dB.
                double distance = (MaxDB - ThresholdPos) / ratio;
                double ratio_value = ht - logValue_ToFFTScreenY(distance + ThresholdPos);
                dc.DrawLine(new Pen(LimitBrush, 2), cPoint(yy, yy), cPoint(wd, ratio_value));
            }
            else
            {
                // Bounds T - a and T + a of the knee region walked by the stepped branch; for
                // Sectom the lower bound is raised to mnDB.
                double dudge_range1 = ThresholdPos - a;
                double dudge_range2 = ThresholdPos + a;
                if(ctrDynamicType == SyvoRio.lib.DynamicsType.Sectom && dudge_range1 < mnDB)
                {
                    dudge_range1 = mnDB;
                }
                // The curve starts at the floor point for Sectom and NoiseGate0dB and at the
                // bottom-left corner otherwise.
                Point start_pos = cPoint(sectom_value, 0);
                if (ctrDynamicType == SyvoRio.lib.DynamicsType.Sectom || ctrDynamicType == SyvoRio.lib.DynamicsType.NoiseGate0dB)
                {
                    // Expander branch: evaluates the curve at each whole dB from MinDB to MaxDB
                    // and joins consecutive points.
                    Point pre_ypos = cPoint(0, 0);
                    double half_Ratio = 1 - Ratio;
                    double pow_half = a / 2;
                    double pow_a = 2 * a;
                    for (int i = MinDB; i <= MaxDB; i++)
                    {
                        double x = i;
                        double on_distance = x - ThresholdPos;
                        double compare_distance = 2 * on_distance;
                        // Below the knee the slope is Ratio, above it unity, and within |x - T| <=
                        // a/2 a quadratic joins them; at x = T + a/2 it equals x and at x = T -
                        // a/2 it equals x + (1 - Ratio) * a / 2, the expansion line's value there,
                        // so the curve is continuous.
                        if (compare_distance < -a)
                        {
                            y = ThresholdPos + on_distance * Ratio;
                        }
                        else if (compare_distance > a)
                        {
                            y = x;
                        }
                        else
                        {
                            double dis_adder = on_distance - pow_half;
                            // E.g. threshold -40, knee 10, Ratio 3 at x = -40: dis_adder = -5 and
                            // y = -40 + (-2) * 25 / 20 = -42.5.
                            y = x + half_Ratio * ((dis_adder * dis_adder) / pow_a);
                        }
                        // Outputs below the floor are held at MinDB, which maps to yy = 0.
                        if (y < MinDB)
                        {
                            y = MinDB;
                        }
                        yy = ht - logValue_ToFFTScreenY(y);
                        // The input position uses the same ht-based scale as the output.
                        double xx = ht - logValue_ToFFTScreenY(i);
                        Point pp = cPoint(xx, yy);
                        // Segments ending on the floor are not drawn, but pre_ypos still advances,
                        // so the visible curve begins from the last floor point.
                        if (yy > 0)
                        {
                            dc.DrawLine(new Pen(LimitBrush, 2), pre_ypos, pp);
                        }
                        pre_ypos = pp;
                    }
                }
                else
                { // sectom이나.. NoiseGate0dB가 아닌것
                    // Compressor and limiter branch: walks whole dB values but draws only at the
                    // knee bounds and inside the knee, so the straight parts become single long
                    // segments.
                    for (int i = MinDB; i <= MaxDB; i++)
                    {
                        if (i <= dudge_range1)
                        {
                            // decay 영역
                            if (i == dudge_range1)
                            {
                                // 상단
                                double dimageValue = logValue_ToFFTScreenY(dudge_range1);
                                // At the lower bound the point lies on the diagonal. Knee and
                                // ThresholdPos are ints, so the bound is a whole dB and can match;
                                // if it is below MinDB no step hits it and the curve starts from
                                // start_pos.
                                yy = ht - dimageValue;
                                double xx = ht - dimageValue;
                                if (ctrDynamicType == SyvoRio.lib.DynamicsType.Sectom)
                                {
                                    yy = logValue_ToFFTScreenY(ThresholdPos + (ThresholdPos + a - ThresholdPos) / Ratio);
                                }
                                Point pp = cPoint(xx, yy);
                                dc.DrawLine(new Pen(LimitBrush, 2), start_pos, pp);
                                start_pos = pp;
                            }
                        }
                        else if (i >= dudge_range2)
                        {
                            // At the upper bound one segment runs from the last knee point to the
                            // right edge at the same end output as the hard knee; if threshold +
                            // Knee exceeds MaxDB this step is never reached and no edge segment is
                            // drawn.
                            if (i == dudge_range2)
                            {
                                // 하단
                                double distance = (MaxDB - ThresholdPos) / ratio;
                                double imageValue = ht - logValue_ToFFTScreenY(distance + ThresholdPos);
                                dc.DrawLine(new Pen(LimitBrush, 2), start_pos, cPoint(wd, imageValue));
                            }
                        }
                        else
                        {
                            double use_ratio = ratio;
                            if (ctrDynamicType == SyvoRio.lib.DynamicsType.Sectom)
                            {
                                use_ratio = Ratio;
                            }
                            // The soft-knee output x + (1/r - 1)(x - T + a/2)^2 / (2a) holds for
                            // |x - T| <= a/2; the branches below replace it outside. E.g.
                            // threshold -20, knee 10, ratio 4: x = -20 gives -20 - 0.75 * 25 / 20
                            // = -20.9375, and x = -15 gives -18.75 from both forms.
                            double x = i;
                            // dydge droop 영역
                            y = x + (1 / use_ratio - 1) * ((x - ThresholdPos + a / 2) * (x - ThresholdPos + a / 2)) / (2 * a);
                            double pow_d = 2 * Math.Abs((x - ThresholdPos));
                            // Left of the quadratic zone but inside the knee bounds the curve
                            // follows the unity line, and right of it the slope 1/r.
                            if ((2 * (x - ThresholdPos)) < -a)
                            {
                                // 아래 초기값은 dydge droop 을 고려하지 않아 이렇게되었으나.
                                if (ctrDynamicType == SyvoRio.lib.DynamicsType.Sectom)
                                {
                                    y = ThresholdPos + ((x - ThresholdPos) / use_ratio);
                                }
                                else
                                {
                                    y = x;
                                }
                            }
                            else if (pow_d <= a)
                            {
                            }
                            else if ((2 * (x - ThresholdPos)) > a)
                            {
                                // 기존
                                y = ThresholdPos + (x - ThresholdPos) / use_ratio; // Ratio
                            }

                            // 실제 수치 들어갈 영역
                            yy = ht - logValue_ToFFTScreenY(y);
                            double xx = ht - logValue_ToFFTScreenY(i);
                            // Each inner point is joined to the previous one and becomes the start
                            // of the next segment or of the final edge segment.
                            Point pp = cPoint(xx, yy);
                            dc.DrawLine(new Pen(LimitBrush, 2), start_pos, pp);
                            start_pos = pp;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Maps plot coordinates (origin bottom-left, y up) to control pixels: x shifts right by
        /// GapX and y flips about ActualHeight - GapY; e.g. with height 200, (0, 0) becomes (16,
        /// 190).
        /// </summary>
        Point cPoint(double x, double y)
        {
            return new Point(x + GapX, ActualHeight - GapY - y);
        }
        /// <summary>
        /// Returns the offset from the top of the plot for a dB value: MinDB gives ht and MaxDB
        /// gives 0, so callers use ht minus the result as the offset from the bottom. E.g. -70..18
        /// with ht 176: -26 dB gives 88.
        /// </summary>
        public double logValue_ToFFTScreenY(double y)
        {
            return ht - ht * (y - MinDB) / (MaxDB - MinDB);
        }
        /// <summary>
        /// Inverse of logValue_ToFFTScreenY: a top-relative offset back to dB; with -70..18 and ht
        /// 176, 88 returns -26.
        /// </summary>
        public double fftScreenY_ToLogValueY(double y)
        {
            return (ht - y) * (MaxDB - MinDB) / ht + MinDB;
        }

        /// <summary>
        /// True between mouse down and mouse up; gates OnMouseMove.
        /// </summary>
        bool isTouched = false;
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            isTouched = true;
            // Capture keeps move and up events coming while the pointer is outside the control.
            CaptureMouse();
            Mouse.SetCursor(Cursors.Hand);
            var pos = e.GetPosition(this);
            // Only the vertical position is used; it is shifted by GapY before the inverse
            // mapping.
            double y = pos.Y - GapY;
            // One dB is subtracted and the cast to short truncates toward zero; e.g. a mapped 17.6
            // becomes 16 and -20.4 becomes -21.
            short nvalue = (short)(fftScreenY_ToLogValueY(y) - 1);
            // The value is clamped to the current range before the event is raised.
            if (nvalue > MaxDB) { nvalue = (short)MaxDB; }
            if (nvalue < MinDB) { nvalue = (short)MinDB; }

            if (evnValueChange != null)
            {
                evnValueChange(0, nvalue);
            }
        }
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            isTouched = false;
            ReleaseMouseCapture();
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Moves report values only while a press that started on this control is held, using
            // the same conversion as OnMouseDown.
            if (isTouched == true)
            {
                Mouse.SetCursor(Cursors.Hand);
                var pos = e.GetPosition(this);
                double y = pos.Y - GapY;
                short nvalue = (short)(fftScreenY_ToLogValueY(y) - 1);
                if (nvalue > MaxDB) { nvalue = (short)MaxDB; }
                if (nvalue < MinDB) { nvalue = (short)MinDB; }
                if (evnValueChange != null)
                {
                    evnValueChange(0, nvalue);
                }
            }
        }
	}
}
