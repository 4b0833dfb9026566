/*
 * Turns vertical mouse drags and wheel steps on the dial into a numeric Value held within
 * [MinimumValue, MaximumValue]. It rotates two transforms to show that value and reports changes
 * through evnValueChange, tagged with DeviceID. CreateControl derives the degrees-per-unit scale
 * and the drag acceleration from the range, and runs on construction and after each range change.
 * During a drag, PositionValue steps Value by MultiplyValue, which checkTimmer enlarges for moves
 * that arrive inside the 10 ms window of valChangetimmer. valSendtimmer delays the first report of
 * a burst by 33 ms, while wheel steps are one unit and are reported at once.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DSP.Controls
{
    /// <summary>
    /// Interaction logic for ctrKnob.xaml
    /// </summary>
    public partial class ctrKnob : UserControl
    {
        /// <summary>
        /// Last raw value passed to the Value setter, before clamping; the setter ignores any
        /// assignment equal to it.
        /// </summary>
        private double tmpValue;
        /// <summary>
        /// Passed as the first argument of every evnValueChange call so one handler can tell knobs
        /// apart.
        /// </summary>
        public int DeviceID;
        /// <summary>
        /// Acceleration factor read by checkTimmer; a value of 0 disables acceleration, so drag
        /// steps stay at one unit.
        /// </summary>
        public int MouseSens;
        /// <summary>
        /// Span of the range, MaximumValue minus MinimumValue, refreshed by CreateControl.
        /// </summary>
        private double ValueDiff;
        /// <summary>
        /// Degrees of rotation per unit of value.
        /// </summary>
        private double ValueAngle;
        /// <summary>
        /// Pointer position from the previous PositionValue call; only its Y is compared, to find
        /// the drag direction.
        /// </summary>
        private Point OldMousePos;
        
        public ctrKnob()
        {
            InitializeComponent();
            valChangetimmer.Tick += CalcValueChange;
            // Fires once 10 ms after checkTimmer starts it, and its tick resets the step size, so
            // only moves arriving inside that window accelerate.
            valChangetimmer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            valSendtimmer.Tick += SendValue;
            // Delays the report for the first step of a drag burst; SendValue then raises the
            // event with whatever Value holds by then.
            valSendtimmer.Interval = new TimeSpan(0, 0, 0, 0, 33);
            SyvoRio.lib.kStruct.ProcBar.INCtab();
            // Runs after InitializeComponent because UpdateMarkerPosition writes to transforms
            // loaded from XAML; with the default range 0..100 the scale becomes 2.85 degrees per
            // unit.
            CreateControl();
        }

        static SolidColorBrush DefaultBackGround = Brushes.Gray;

        public static readonly DependencyProperty KnobBackgroundProperty = DependencyProperty.Register(
            "KnobBackground", typeof(SolidColorBrush),
            typeof(ctrKnob),
            new FrameworkPropertyMetadata(DefaultBackGround, FrameworkPropertyMetadataOptions.AffectsRender, onBackGround));

        public SolidColorBrush KnobBackground
        {
            get
            {
                return (SolidColorBrush)GetValue(KnobBackgroundProperty);
            }
            set
            {
                SetValue(KnobBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Copies only the brush's Color into the KnobC gradient stop, so the knob's colour follows
        /// KnobBackground while the rest of the gradient is untouched.
        /// </summary>
        static void onBackGround(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var control = obj as ctrKnob;
            if (control != null)
            {
                var color = (SolidColorBrush)args.NewValue;
                control.KnobC.Color = color.Color;
            }
        }

        [Bindable(true)]
        [System.ComponentModel.DesignerSerializationVisibility
        (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(ctrKnob),
            new FrameworkPropertyMetadata(0.0, OnValueChanged));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set
            {
                // The guard compares with the last raw assignment, not the stored value, so
                // repeating the same raw value does nothing even when clamping changed what was
                // stored.
                if (value != tmpValue)
                {
                    // SetValue triggers OnValueChanged, which assigns Value again with the clamped
                    // number; the nesting stops because the property system raises the callback
                    // only when the stored value really changes.
                    SetValue(ValueProperty, Math.Min(Math.Max(value, MinimumValue), MaximumValue));
                    UpdateMarkerPosition();
                    tmpValue = value;
                }
            }
        }

        /// <summary>
        /// Routes writes made directly on the dependency property (bindings, styles, SetValue)
        /// through the Value setter, so they are clamped and move the marker too.
        /// </summary>
        private static void OnValueChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((ctrKnob)d).OnValueChanged(e);
        }

        protected virtual void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null) Value = (double)e.NewValue;
        }


        [Bindable(true)]
        [System.ComponentModel.DesignerSerializationVisibility
        (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public static readonly DependencyProperty MinimumValueProperty =
            DependencyProperty.Register("MinimumValue", typeof(double), typeof(ctrKnob),
            new FrameworkPropertyMetadata(0.0, OnMinimumValueChanged));

        public double MinimumValue
        {
            get { return (double)GetValue(MinimumValueProperty); }
            set
            {
                SetValue(MinimumValueProperty, value);
                CreateControl();
            }
        }

        private static void OnMinimumValueChanged(DependencyObject d,
         DependencyPropertyChangedEventArgs e)
        {
            ((ctrKnob)d).OnMinimumValueChanged(e);
        }
        /// <summary>
        /// Any change of the minimum clamps Value into the new range.
        /// </summary>
        protected virtual void OnMinimumValueChanged(DependencyPropertyChangedEventArgs e)
        {
            // Clamps against the new bounds and then rescales, e.g. raising the minimum from 0 to
            // 20 while Value is 10 moves Value to 20 and the marker back to 0 degrees.
            if (e.NewValue != null) Value = Math.Min(Math.Max(Value, MinimumValue), MaximumValue);
            CreateControl();
        }


        public static readonly DependencyProperty MaximumValueProperty =
            DependencyProperty.Register("MaximumValue", typeof(double), typeof(ctrKnob),
                new FrameworkPropertyMetadata(100.0, OnMaximunValueChanged));
        public double MaximumValue
        {
            get { return (double)GetValue(MaximumValueProperty); }
            set
            {
                SetValue(MaximumValueProperty, value);
                CreateControl();
            }
        }
        private static void OnMaximunValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ctrKnob)d).OnMaximunValueChanged(e);
        }
        /// <summary>
        /// Any change of the maximum clamps Value into the new range.
        /// </summary>
        protected virtual void OnMaximunValueChanged(DependencyPropertyChangedEventArgs e)
        {
            // E.g. lowering the maximum from 100 to 50 while Value is 80 pulls Value down to 50
            // before the scale is rebuilt for the new span.
            if (e.NewValue != null) Value = Math.Min(Math.Max(Value, MinimumValue), MaximumValue);
            CreateControl();
        }

        //event controls
        public event ValueChange evnValueChange;
        /// <summary>
        /// Arguments are the knob's DeviceID and its current, already clamped Value.
        /// </summary>
        public delegate void ValueChange(int DeviceID, double Value);

        //Timmer
        private DispatcherTimer valChangetimmer = new DispatcherTimer();
        private DispatcherTimer valSendtimmer = new DispatcherTimer();
        /// <summary>
        /// Units added or removed per drag step; reset to 1 whenever a new acceleration window
        /// opens or valChangetimmer ticks.
        /// </summary>
        private int MultiplyValue = 1;


        /// <summary>
        /// Recomputes the scale from the range. It runs at construction and whenever
        /// MinimumValue or MaximumValue changes.
        /// </summary>
        private void CreateControl()
        {

            ValueDiff = MaximumValue - MinimumValue;
            // Spreads the range over a 285-degree sweep: 0..100 gives 2.85 degrees per unit,
            // -20..20 gives 285/40 = 7.125.
            ValueAngle = 285 / ValueDiff;
            // Only spans over 200 set acceleration, e.g. 0..1000 gives MouseSens 10; smaller spans
            // leave MouseSens as it was.
            if (ValueDiff > 200) MouseSens = (int)(ValueDiff / 100);
            UpdateMarkerPosition();
        }

        private void UpdateMarkerPosition()
        {
            // Angle is measured from MinimumValue, so the minimum sits at 0 degrees and the
            // maximum at 285, e.g. Value 50 in 0..100 gives 142.5; both transforms get the same
            // angle so the image and the knob turn together.
            double tmpMove = (Value - MinimumValue) * ValueAngle;
            knobAngle.Angle = tmpMove;
            imgAng.Angle = tmpMove;
        }

        /// <summary>
        /// Closes the acceleration window so the next drag step starts again at one unit.
        /// </summary>
        private void CalcValueChange(object sender, EventArgs e)
        {
            valChangetimmer.Stop();
            MultiplyValue = 1;
        }

        /// <summary>
        /// Example with range 0..300 (MouseSens 3): the first step opens the window at 1, the
        /// second gives 2+3=5, the third 6+3=9, the fourth 10, and later steps add only 1 each;
        /// with range 0..1000 (MouseSens 10) the second step gives 2*10=20.
        /// </summary>
        private void checkTimmer()
        {

            MultiplyValue++;
            if (!valChangetimmer.IsEnabled) { valChangetimmer.Start(); MultiplyValue = 1; } else
             if (MultiplyValue < 10)
                    if (ValueDiff < 500)
                        MultiplyValue += MouseSens;
                    else
                        MultiplyValue *= MouseSens;
        }

        /// <summary>
        /// Reports the latest Value when the 33 ms delay ends and also closes the acceleration
        /// window without resetting MultiplyValue; the next checkTimmer call finds the window
        /// closed and resets it to 1.
        /// </summary>
        private void SendValue(object sender, EventArgs e)
        {
            valSendtimmer.Stop();
            valChangetimmer.Stop();
            if (evnValueChange != null) { evnValueChange(DeviceID, Value); }
        }

        /// <summary>
        /// Only the vertical direction counts: moving down (larger Y) lowers Value and moving up
        /// raises it, by MultiplyValue per call whatever the distance moved; purely horizontal
        /// moves change nothing but still update OldMousePos.
        /// </summary>
        private void PositionValue(Point cap)
        {
            if (OldMousePos != cap)
            {
                if (OldMousePos.Y < cap.Y)
                {
                    // At the bound no step is taken and no event is raised.
                    if (Value > MinimumValue)
                    {
                        if (MouseSens > 0) checkTimmer();

                        Value -= MultiplyValue;
                        if (Value < MinimumValue) Value = MinimumValue;
                        // The first step of a burst only starts the send delay; steps made while
                        // it runs report immediately, and SendValue reports once more when it
                        // ends.
                        if (!valSendtimmer.IsEnabled) valSendtimmer.Start(); else

                        if (evnValueChange != null) { evnValueChange(DeviceID, Value); }
                    }
                }
                else
                if (OldMousePos.Y > cap.Y)
                {
                    if (Value < MaximumValue)
                    {
                        if (MouseSens > 0) checkTimmer();

                        Value += MultiplyValue;
                        if (Value > MaximumValue) Value = MaximumValue;
                        if (!valSendtimmer.IsEnabled) valSendtimmer.Start(); else
                        if (evnValueChange != null) { evnValueChange(DeviceID, Value); }
                    }
                }
                OldMousePos = cap;
            }
        }

        private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_ellipseOuterDial.InputHitTest(e.GetPosition(_ellipseOuterDial)) != null)
            {

            }
            else
                e.Handled = false;
        }

        private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_ellipseOuterDial.InputHitTest(e.GetPosition(_ellipseOuterDial)) != null)
            {

            }
            else
                e.Handled = false;
        }


        /// <summary>
        /// A drag starts only when the press lands on the dial ellipse; capturing the mouse keeps
        /// moves and the release reaching this control after the pointer leaves the dial.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_ellipseOuterDial.InputHitTest(e.GetPosition(_ellipseOuterDial)) != null)
            {
                PositionValue(e.GetPosition(_ellipseOuterDial));
                _ellipseOuterDial.CaptureMouse();
            }
            else
                e.Handled = false;
        }


        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Mouse capture doubles as the drag-in-progress flag: it is set by a press over the
            // dial and cleared on button release.
            if (_ellipseOuterDial.IsMouseCaptured)
            {
                PositionValue(e.GetPosition(_ellipseOuterDial));
                _ellipseOuterDial.CaptureMouse();
            }
        }


        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_ellipseOuterDial.IsMouseCaptured)
            {
                _ellipseOuterDial.ReleaseMouseCapture();
            }
        }


        /// <summary>
        /// Marks left presses handled so that bubbling MouseDown handlers on ancestors, which skip
        /// handled events, do not react to knob clicks.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Wheel steps change Value by exactly one unit whatever the range or acceleration and
        /// report at once without the send delay; at a bound nothing is raised.
        /// </summary>
        private void UserControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (Value < MaximumValue)
                {
                    Value++;
                    if (evnValueChange != null) { evnValueChange(DeviceID, Value); }
                }
            }
            else if (e.Delta < 0)
                if (Value > MinimumValue)
                {
                    Value--;
                    if (evnValueChange != null) { evnValueChange(DeviceID, Value); }
                }
        }


    }
}
