/*
 * Draws a WPF control with a filled background and two axis lines inset by a fixed margin, and
 * computes static gain curves that map input levels to output levels point by point, in two shapes
 * chosen by mode. OnRender works out the plot size into wd and ht before DrawGrid reads them.
 * Every drawing call goes through cPoint, which flips the y axis so the origin sits at the lower
 * left. Each brush dependency property repaints the control through Redraw when its value changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DSP.Controls.Dynamics
{
    public class CompDrawer : Control {

        public CompDrawer()
        {
        }

        /// <summary>
        /// Only marks the visual invalid; WPF later calls OnRender, which recomputes the plot size
        /// and repaints everything.
        /// </summary>
        public void Redraw()
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Gain curve settings read by GenGraph. Threshold and knee are in the same units as the
        /// input levels. The ratio divides the slope above the threshold in mode 0 and multiplies
        /// the distance below it in mode 1.
        /// </summary>
        private struct Acomp_exp
        {
            public float threshdb;		/* threshold in dB                     */
            public float knee;			/* knee softness parameter range 0-1   */
            public float ratio;			/* compression ratio (linear)          */
            public byte mode;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // ht simplifies to ActualHeight - GapX. For a 200 by 100 control, wd is 190 and ht is
            // 90, so cPoint(wd, ht) lands at (200, 0), the top right corner.
            wd = ActualWidth - GapX;
            ht = ActualHeight - GapY - (GapX - GapY);

            // VureBackBrush
            dc.DrawRectangle(BackBrush, new Pen(), new Rect(cPoint(0, 0), cPoint(wd, ht)));
            DrawGrid(dc);
        }

        /// <summary>
        /// Draws the left edge and the bottom edge of the plot as 2-pixel lines. It relies on wd
        /// and ht having been set by OnRender first.
        /// </summary>
        protected void DrawGrid(DrawingContext dc)
        {
            // Vertical grid
            dc.DrawLine(new Pen(GridBrush, 2), cPoint(0, 0), cPoint(0, ht));
            // Horizontal grid
            dc.DrawLine(new Pen(GridBrush, 2), cPoint(0, 0), cPoint(wd, 0));

        }
        /// <summary>
        /// Converts plot coordinates (y growing upward) to control coordinates (y growing
        /// downward), shifted right by GapX and up by GapY. For example, with ActualHeight 100, (0,
        /// 0) becomes (10, 90).
        /// </summary>
        private Point cPoint(double x, double y)
        {
            return new Point(x + GapX, ActualHeight - GapY - y);
        }

        /// <summary>
        /// Scales knee from its 0-1 range to 0.01-6.01, so 0 gives 0.01 and 1 gives 6.01. The
        /// offset keeps the knee above zero, so the 2 * knee width that GenGraph divides by is not
        /// zero for settings built here.
        /// </summary>
        private Acomp_exp SetParam(float thresh, float knee, float ratio, byte mode)
        {
            return new Acomp_exp
            {
                threshdb = thresh,
                knee = (6.0f * knee + 1E-2f),
                ratio = ratio,
                mode = mode
            };
        }

        private Acomp_exp CompGenerater(float input, float output, int n_samples)
        {
            return new Acomp_exp();
        }

        /// <summary>
        /// Writes one output level for each of the first n_samples input levels and returns the
        /// settings it used; both arrays need at least n_samples elements, and for a mode other
        /// than 0 or 1 output is not written. The knee region covers inputs within knee/2 of the
        /// threshold, and its quadratic term over width 2 * knee meets both straight segments at
        /// the region's edges.
        /// </summary>
        private CompDrawer.Acomp_exp GenGraph(float[] input, float[] output, uint n_samples)
        {
            CompDrawer.Acomp_exp cext = new CompDrawer.Acomp_exp();
            float threshdb = cext.threshdb;
            float ratio = cext.ratio;
            float knee = cext.knee;
            float halfKnee = knee / 2f;
            float kneeWidth = 2f * knee;
            if (cext.mode == 0)
            {
                // Mode 0: below the knee the level passes unchanged, and above it the slope is
                // 1/ratio. Example with threshold -20, ratio 4, knee 6: input -10 gives -20 + 10/4
                // = -17.5; input -20 falls in the knee, delta = 3, giving -20 + (0.25 - 1) * 9 /
                // 12 = -20.5625; input -30 stays -30.
                float recipRatio = 1f / ratio - 1f;
                for (int i = 0; i < n_samples; i++)
                {
                    float gainIn = input[i];
                    float overThresh = gainIn - threshdb;
                    float overThreshX2 = 2f * overThresh;
                    float gainOut;
                    if (overThreshX2 < -knee)
                    {
                        gainOut = gainIn;
                    }
                    else if (overThreshX2 > knee)
                    {
                        gainOut = threshdb + overThresh / ratio;
                    }
                    else
                    {
                        float delta = overThresh + halfKnee;
                        gainOut = gainIn + recipRatio * (delta * delta) / kneeWidth;
                    }
                    output[i] = gainOut;
                }
            }
            else if (cext.mode == 1)
            {
                // Mode 1: above the knee the level passes unchanged, and below it the distance
                // under the threshold is multiplied by ratio. Example with threshold -40, ratio 3
                // and a small knee: input -70 gives -40 + (-30 * 3) = -130, which the check below
                // raises to -80.
                float invRatio = 1f - ratio;
                for (int i = 0; i < n_samples; i++)
                {
                    float gainIn = input[i];
                    float overThresh = gainIn - threshdb;
                    float overThreshX2 = 2f * overThresh;
                    float gainOut;
                    if (overThreshX2 < -knee)
                    {
                        gainOut = threshdb + overThresh * ratio;
                    }
                    else if (overThreshX2 > knee)
                    {
                        gainOut = gainIn;
                    }
                    else
                    {
                        float delta = overThresh - halfKnee;
                        gainOut = gainIn + invRatio * (delta * delta) / kneeWidth;
                    }
                    if (gainOut < THRESHOLD_MIN)
                    {
                        gainOut = THRESHOLD_MIN;
                    }
                    output[i] = gainOut;
                }
            }
            return cext;
        }


        static SolidColorBrush DefaultBackBrush = Brushes.Black;
        public static readonly DependencyProperty BackBrushProperty =
            DependencyProperty.Register("BackBrush", typeof(SolidColorBrush),
                                        typeof(CompDrawer),
            new FrameworkPropertyMetadata(DefaultBackBrush,
                FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(onBackBrushChange)));

        public SolidColorBrush BackBrush
        {
            set { SetValue(BackBrushProperty, value); }
            get { return (SolidColorBrush)GetValue(BackBrushProperty); }
        }

        /// <summary>
        /// Repaints the control after BackBrush changes; each brush property below follows the same
        /// pattern.
        /// </summary>
        private static void onBackBrushChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            CompDrawer cmgdraw = obj as CompDrawer;
            if (cmgdraw != null)
            {
                cmgdraw.BackBrush = (SolidColorBrush)args.NewValue;
                cmgdraw.Redraw();
            }
        }

        static SolidColorBrush DefaultGridBrush = Brushes.LightGray;
        public static readonly DependencyProperty GridBrushProperty =
               DependencyProperty.Register("GridBrush", typeof(SolidColorBrush),
                                           typeof(CompDrawer),
                new FrameworkPropertyMetadata(DefaultGridBrush,
                   FrameworkPropertyMetadataOptions.None,
                   new PropertyChangedCallback(onGridBrushChange)));

        public SolidColorBrush GridBrush {
            set { SetValue(GridBrushProperty, value); }
            get { return (SolidColorBrush)GetValue(GridBrushProperty); }
        }

        private static void onGridBrushChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            CompDrawer cmgdraw = obj as CompDrawer;
            if (cmgdraw != null)
            {
                cmgdraw.GridBrush = (SolidColorBrush)args.NewValue;
                cmgdraw.Redraw();
            }
        }

        static SolidColorBrush DefaultLimitBrush = Brushes.Yellow;
        public static readonly DependencyProperty LimitBrushProperty =
               DependencyProperty.Register("LimitBrush", typeof(SolidColorBrush),
                                           typeof(CompDrawer),
                new FrameworkPropertyMetadata(DefaultLimitBrush,
                   FrameworkPropertyMetadataOptions.None,
                   new PropertyChangedCallback(onLimitBrushChange)));

        public SolidColorBrush LimitBrush
        {
            set { SetValue(LimitBrushProperty, value); }
            get { return (SolidColorBrush)GetValue(LimitBrushProperty); }
        }

        private static void onLimitBrushChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            CompDrawer cmgdraw = obj as CompDrawer;
            if (cmgdraw != null)
            {
                cmgdraw.LimitBrush = (SolidColorBrush)args.NewValue;
                cmgdraw.Redraw();
            }
        }

        static SolidColorBrush DefaultLabelBrush = Brushes.White;
        public static readonly DependencyProperty LabelBrushProperty =
               DependencyProperty.Register("LabelBrush", typeof(SolidColorBrush),
                                           typeof(CompDrawer),
                new FrameworkPropertyMetadata(DefaultLabelBrush, FrameworkPropertyMetadataOptions.None,
                   new PropertyChangedCallback(onLabelBrushChange)));

        public SolidColorBrush LabelBrush {
            set { SetValue(LabelBrushProperty, value); }
            get { return (SolidColorBrush)GetValue(LabelBrushProperty); }
        }

        private static void onLabelBrushChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            CompDrawer cmgdraw = obj as CompDrawer;
            if (cmgdraw != null)
            {
                cmgdraw.LabelBrush = (SolidColorBrush)args.NewValue;
                cmgdraw.Redraw();
            }
        }

        /// <summary>
        /// Lowest level that mode 1 of GenGraph may output; mode 0 output is not clamped.
        /// </summary>
        float THRESHOLD_MIN = -80.0f;
        float THRESHOLD_MAX;
        /// <summary>
        /// Plot width and height, written by each OnRender before DrawGrid reads them.
        /// </summary>
        double wd = 0;
        double ht = 0;
        /// <summary>
        /// Left and bottom margins between the control edge and the plot origin, applied through
        /// cPoint.
        /// </summary>
        double GapX = 10;
        double GapY = 10;
    }
}
