/*
 * Defines a templated control, styled by its default style key, whose Redraw method invalidates
 * rendering to force a repaint.
 */
using DSP.Controls.EQ;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace DSP.Controls.EQfft
{
    public class DrawerControl : Control
    {
        static DrawerControl()  { DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawerControl), new FrameworkPropertyMetadata(typeof(DrawerControl))); }

        public void Redraw() { InvalidateVisual(); }
    }
}
