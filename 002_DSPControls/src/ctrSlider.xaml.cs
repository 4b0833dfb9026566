/*
 * Wraps a slider named sli in a control with a styleable strip colour, and reports each movement
 * in two forms. When the slider moves, sli_ValueChanged passes the slider's position and range,
 * with the fixed bounds -80 and 12, to TConvert.Value2db. It then raises evnSldChange with the raw
 * position and that result. Resizing the control copies its Height to the slider.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using SyvoRio.lib;

namespace DSP.Controls
{
    /// <summary>
    /// Interaction logic for ctrSlider.xaml
    /// </summary>
    public partial class ctrSlider : UserControl
    {
        public ctrSlider()
        {
            this.InitializeComponent();
        }

        public static SolidColorBrush DefaultStripBrush = Brushes.Red;
        /// <summary>
        /// Registered as StripBrush. The change callback updates sli.Background even when a style
        /// or binding sets the value, because those never run the CLR setter below.
        /// </summary>
        public static readonly DependencyProperty StripColorProperty =
            DependencyProperty.Register("StripBrush", //Property value
                typeof(SolidColorBrush), //Property type
                typeof(ctrSlider), //Property target class
            new FrameworkPropertyMetadata(DefaultStripBrush, //Set Default Value
                FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(strBackgroundChange)));
        public SolidColorBrush StripBrush
        {
            get { return (SolidColorBrush)GetValue(StripColorProperty); }
            set { SetValue(StripColorProperty, value);

                this.sli.Background = this.StripBrush;

            }
        }

        private static void strBackgroundChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        { //Changes the strip brush of the Control
            var control = obj as ctrSlider;
            if (control != null)
            {
                control.sli.Background = (SolidColorBrush)args.NewValue;
                control.InvalidateVisual(); //Updates the view
            }
        }

        /// <summary>
        /// Subscribers get the raw slider position first and the converted value second.
        /// </summary>
        public delegate void ValueChange(double sldValue, double logValue);
        public event ValueChange evnSldChange;

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Uses the declared Height rather than ActualHeight, so a control whose height is left
            // to layout hands NaN, meaning auto, to the slider.
            this.sli.Height = this.Height;
        }

        private void sli_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double translated = TConvert.Value2db(this.sli.Value,this.sli.Minimum,this.sli.Maximum,-80,12); //report in log function

            // Raised for every change, including changes made from code, because no flag filters
            // programmatic moves here.
            if (evnSldChange != null) { evnSldChange(this.sli.Value,translated);  }

        }



    }
}
