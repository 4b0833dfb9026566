/*
 * Hosts one DrawingVisual inside a FrameworkElement; callers repaint it by passing a drawing
 * callback, and the two overrides expose that visual to WPF's visual tree.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Media = System.Windows.Media;

namespace DSP.Controls.Device
{
    public class RoutingLinesVisual : FrameworkElement
    {
        private readonly VisualCollection _children;
        private readonly DrawingVisual _drawingVisual;
        public RoutingLinesVisual()
        {
            _children = new VisualCollection(this);
            _drawingVisual = new DrawingVisual();
            _children.Add(_drawingVisual);
        }

        public void Redraw(Action<DrawingContext> drawAction)
        {
            // RenderOpen discards the previous content, so each Redraw replaces the whole drawing
            // instead of adding to it.
            using (var dc = _drawingVisual.RenderOpen())
            {
                drawAction(dc);
            }
        }

        protected override int VisualChildrenCount => _children.Count;

        protected override Visual GetVisualChild(int index) => _children[index];

    }
}
