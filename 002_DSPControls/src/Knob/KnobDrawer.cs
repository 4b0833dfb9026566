/*
 * Draws a knob from three parts: a grey track over the whole sweep, a coloured arc from the start
 * angle to the current value, and a body circle with a pointer at that same angle. Dragging
 * captures the mouse and turns the pixel distance moved since the press into value steps, added to
 * the value held at the press. The wheel moves one unit per event. Mouse changes go through
 * SetByUser, which clamps the value, skips it if unchanged and raises the event; the property
 * setters only clamp and redraw.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DSP.Controls.Knob
{
    /// <summary>
    /// A round knob drawn in code. Dragging up or right, or turning the wheel up, raises Value
    /// between MinValue and MaxValue; each change made with the mouse raises evnValueChange.
    /// Setting Value from code only redraws.
    /// </summary>
    public class KnobDrawer : Control
    {
        public delegate void ValueChange(int DeviceID, double Value);
        public event ValueChange evnValueChange;

        /// <summary>
        /// Passed back unchanged with every evnValueChange.
        /// </summary>
        public int DeviceID;

        // The scale spans 285 degrees, from -142.5 (MinValue) to +142.5 (MaxValue), 0 at the top.
        private const double SweepAngle = 285d;

        /// <summary>
        /// The default range is 0..100 starting at 0. If MinValue is set above MaxValue, Clamp's
        /// second test wins and every value becomes MinValue.
        /// </summary>
        private double minValue = 0;
        private double maxValue = 100;
        private double knobValue = 0;
        private Color knobColor = Colors.DodgerBlue;

        /// <summary>
        /// Drag state: the press point and the value at the press. Each move is measured from these
        /// rather than added up move by move, so rounding never builds up.
        /// </summary>
        private bool dragging;
        private Point dragStart;
        private double dragValue;

        public KnobDrawer()
        {
            Focusable = false;
            // OnRender swaps the colour to grey when the control is disabled, so a change of
            // IsEnabled needs a redraw.
            IsEnabledChanged += (s, e) => InvalidateVisual();
        }

        public double MinValue
        {
            get { return minValue; }
            // Changing either bound clamps the current value into the new range again, without
            // raising evnValueChange.
            set { minValue = value; knobValue = Clamp(knobValue); InvalidateVisual(); }
        }

        public double MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; knobValue = Clamp(knobValue); InvalidateVisual(); }
        }

        public double Value
        {
            get { return knobValue; }
            set { knobValue = Clamp(value); InvalidateVisual(); }
        }

        public Color KnobColor
        {
            get { return knobColor; }
            set { knobColor = value; InvalidateVisual(); }
        }

        private double Clamp(double v)
        {
            if (v > maxValue) v = maxValue;
            if (v < minValue) v = minValue;
            return v;
        }

        /// <summary>
        /// Value units per pixel of drag: 1, or more for ranges over 200 so the whole range fits
        /// in about 200 pixels.
        /// </summary>
        private double DragStep()
        {
            double range = maxValue - minValue;
            // Range 1000 gives 5 per pixel and range 300 gives Round(1.5) = 2. Range 250 gives
            // Round(1.25) = 1, the same as any range up to 200.
            return range > 200 ? Math.Round(range / 200) : 1;
        }

        private void SetByUser(double v)
        {
            v = Clamp(v);
            // An unchanged value, such as when a drag is already past an end, raises no event and
            // causes no redraw.
            if (v == knobValue) return;
            knobValue = v;
            InvalidateVisual();
            if (evnValueChange != null) evnValueChange(DeviceID, knobValue);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Asks for 40 by 40 pixels, or less when the layout gives less.
            double w = double.IsInfinity(constraint.Width) ? 40 : Math.Min(40, constraint.Width);
            double h = double.IsInfinity(constraint.Height) ? 40 : Math.Min(40, constraint.Height);
            return new Size(w, h);
        }

        protected override void OnRender(DrawingContext dc)
        {
            double size = Math.Min(ActualWidth, ActualHeight);
            if (size <= 4) return;
            Point c = new Point(ActualWidth / 2, ActualHeight / 2);
            double r = size / 2 - 2;
            Color col = IsEnabled ? knobColor : Colors.Gray;

            // hit area, so the whole square takes the mouse
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));

            double range = maxValue - minValue;
            // Fraction of the range, from 0 to 1; a zero range draws at the start. With 0..100 and
            // value 25, part is 0.25 and the angle is -142.5 + 71.25 = -71.25 degrees.
            double part = range > 0 ? (knobValue - minValue) / range : 0;
            double start = -SweepAngle / 2;
            double angle = start + SweepAngle * part;

            // scale track and value arc
            dc.DrawGeometry(null, new Pen(new SolidColorBrush(Color.FromRgb(70, 70, 70)), 3), Arc(c, r, start, SweepAngle / 2));
            // At the minimum the value arc would have no length, so it is not drawn.
            if (part > 0)
                dc.DrawGeometry(null, new Pen(new SolidColorBrush(col), 3), Arc(c, r, start, angle));

            // knob body and pointer
            double br = r - 4;
            if (br <= 1) return;
            dc.DrawEllipse(new SolidColorBrush(Color.FromRgb(40, 40, 40)), new Pen(new SolidColorBrush(col), 1), c, br, br);
            dc.DrawLine(new Pen(Brushes.White, 2), Polar(c, br * 0.3, angle), Polar(c, br * 0.9, angle));
        }

        private static Point Polar(Point c, double r, double deg)
        {
            double rad = deg * Math.PI / 180;
            // Angles run clockwise from the top. Y uses minus cosine because screen Y grows
            // downward, so 90 degrees lands right of the centre.
            return new Point(c.X + r * Math.Sin(rad), c.Y - r * Math.Cos(rad));
        }

        private static Geometry Arc(Point c, double r, double from, double to)
        {
            StreamGeometry g = new StreamGeometry();
            using (StreamGeometryContext ctx = g.Open())
            {
                ctx.BeginFigure(Polar(c, r, from), false, false);
                // Spans over 180 degrees need the large-arc flag, as the 285-degree track does.
                // Clockwise matches values rising with angle.
                ctx.ArcTo(Polar(c, r, to), new Size(r, r), 0, (to - from) > 180, SweepDirection.Clockwise, true, false);
            }
            g.Freeze();
            return g;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            dragging = true;
            dragStart = e.GetPosition(this);
            dragValue = knobValue;
            // Capturing the mouse keeps move and up events coming when the pointer leaves the
            // knob.
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!dragging) return;
            Point p = e.GetPosition(this);
            // Upward and rightward movement both count. A press at (10,10) and a move to (15,2)
            // gives 8 + 5 = 13 pixels, which is +13 with a step of 1.
            double move = (dragStart.Y - p.Y) + (p.X - dragStart.X);
            SetByUser(dragValue + Math.Round(move) * DragStep());
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // An up with no press before it on this control is ignored.
            if (!dragging) return;
            dragging = false;
            ReleaseMouseCapture();
            e.Handled = true;
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            // Losing capture ends the drag, so later moves do nothing until the next press.
            dragging = false;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            // Each wheel event moves the value by one unit, whatever the size of Delta and
            // whatever DragStep gives.
            SetByUser(knobValue + (e.Delta > 0 ? 1 : -1));
            e.Handled = true;
        }
    }
}
