/*
 * Wraps an inner control, sldKnob, that works on a fixed 0 to 10 scale, and exposes it as a Value
 * between MinValue and MaxValue. Setting Value from outside remaps it onto sldKnob, while moving
 * sldKnob remaps back into Value and raises evnValueChange. The RESupdate flag keeps these two
 * paths from feeding into each other. The mouse wheel steps Value by whole units, and two brush
 * properties recolour sldKnob.
 */
using SyvoRio.lib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace DSP.Controls.Knob
{
    /// <summary>
    /// Interaction logic for SmallSlider.xaml
    /// </summary>
    public partial class SmallSlider : UserControl
    {
        private static SolidColorBrush DefaultSLDbrush = new SolidColorBrush(Color.FromArgb(255, 208, 55, 55));
        public static readonly DependencyProperty SLDbrushProperty =
            DependencyProperty.Register("SLDbrush", typeof(SolidColorBrush), typeof(SmallSlider),
                new FrameworkPropertyMetadata(DefaultSLDbrush, FrameworkPropertyMetadataOptions.None, onSLDcolorChange));
        public SolidColorBrush SLDbrush
        {
            get { return (SolidColorBrush)GetValue(SLDbrushProperty); }
            set { SetValue(SLDbrushProperty, value); }
        }
        /// <summary>
        /// Runs only when SLDbrush changes, so until a brush is set sldKnob keeps its own
        /// Background; the new brush is then applied to sldKnob.Background.
        /// </summary>
        private static void onSLDcolorChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SmallSlider cntrl)
            { cntrl.sldKnob.Background = (SolidColorBrush)e.NewValue; }
        }

        private static SolidColorBrush DefaultKnobBrush = new SolidColorBrush(Color.FromArgb(255, 208, 55, 55));
        public static readonly DependencyProperty KnobBrushProperty =
            DependencyProperty.Register("KnobBrush", typeof(SolidColorBrush), typeof(SmallSlider),
                new FrameworkPropertyMetadata(DefaultKnobBrush, FrameworkPropertyMetadataOptions.None, onKnobcolorChange));
        public SolidColorBrush KnobBrush
        {
            get { return (SolidColorBrush)GetValue(KnobBrushProperty); }
            set { SetValue(KnobBrushProperty, value); }
        }
        /// <summary>
        /// Same pattern as onSLDcolorChange, but KnobBrush is applied to sldKnob.Foreground.
        /// </summary>
        private static void onKnobcolorChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SmallSlider cntrl)
            { cntrl.sldKnob.Foreground = (SolidColorBrush)e.NewValue; }
        }

        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(double), typeof(SmallSlider),
                new FrameworkPropertyMetadata((double)0.0, FrameworkPropertyMetadataOptions.None, onMinValueChange));
        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(SmallSlider),
                new FrameworkPropertyMetadata((double)100.0, FrameworkPropertyMetadataOptions.None, onMaxValueChange));

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(SmallSlider),
                new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.None, onValueChange));
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        /// <summary>
        /// True only while onValueChange writes sldKnob.Value, which marks that knob change as
        /// programmatic.
        /// </summary>
        private bool RESupdate = false;
        private static void onValueChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SmallSlider cntrl)
            {
                cntrl.Value = (double)e.NewValue;
                // Raised around the assignment so sldKnob_ValueChanged, if fired by it, returns
                // early instead of remapping back into Value and raising evnValueChange.
                cntrl.RESupdate = true;
                // The knob position is computed from Value using the current MinValue and MaxValue
                // against the knob's 0 to 10 scale.
                cntrl.sldKnob.Value = TConvert.Remap(cntrl.Value, cntrl.MinValue, cntrl.MaxValue, 0, 10);
                cntrl.RESupdate = false;
            }
        }
        /// <summary>
        /// Bound changes are only stored; sldKnob is not repositioned until Value next changes.
        /// </summary>
        private static void onMaxValueChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { if (d is SmallSlider cntrl) { cntrl.MaxValue = (double)e.NewValue; } }

        private static void onMinValueChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { if (d is SmallSlider cntrl) { cntrl.MinValue = (double)e.NewValue; } }

        public delegate void KnobEvn(double dbValue);
        public event KnobEvn? evnValueChange;

        public SmallSlider()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Handles movement of sldKnob: the 0 to 10 position is remapped into the MinValue to
        /// MaxValue range, stored in Value and passed to evnValueChange subscribers.
        /// </summary>
        private void sldKnob_ValueChanged(object? sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (RESupdate) return;

            double ovalue = TConvert.Remap(sldKnob.Value, 0, 10, MinValue, MaxValue);
            // Setting Value re-enters onValueChange, which writes the knob again under RESupdate,
            // so this handler returns early on that second pass.
            Value = ovalue;
            if (evnValueChange != null) evnValueChange(ovalue);
        }
        /// <summary>
        /// Only the sign of Delta is used, so each wheel event moves Value by exactly 1 whatever
        /// its size. No step is taken once Value has reached the bound in that direction, and a
        /// Delta of 0 does nothing.
        /// </summary>
        private void sldKnob_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            { if (Value < MaxValue) { Value = Value + 1; if (evnValueChange != null) evnValueChange(Value); } }
            else if (e.Delta < 0)
            { if (Value > MinValue) { Value = Value - 1; if (evnValueChange != null) evnValueChange(Value); } }
        }
    }
}
