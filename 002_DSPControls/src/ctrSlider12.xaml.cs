/*
 * Hosts a slider named sli with a strip brush that can be set through styles or bindings. Each
 * slider move is converted by TConvert.Value2db, using the slider range and the bounds -80 to 12.
 * The event handler then passes both numbers to evnSldChange listeners. The control's declared
 * height is pushed to the slider whenever its size changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using SyvoRio.lib;

namespace DSP.Controls
{
    /// <summary>
    /// Interaction logic for ctrSlider12.xaml
    /// </summary>
    public partial class ctrSlider12 : UserControl
    {
        public ctrSlider12()
        {
            this.InitializeComponent();
        }

        public static SolidColorBrush DefaultStripBrush = Brushes.Red;
        /// <summary>
        /// The property callback repaints the strip on any value change. This covers styles and
        /// bindings, which bypass the CLR setter.
        /// </summary>
        public static readonly DependencyProperty StripColorProperty =
            DependencyProperty.Register("StripBrush", //Property value
                typeof(SolidColorBrush), //Property type
                typeof(ctrSlider12), //Property target class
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
            var control = obj as ctrSlider12;
            if (control != null)
            {
                control.sli.Background = (SolidColorBrush)args.NewValue;
                control.InvalidateVisual(); //Updates the view
            }
        }

        /// <summary>
        /// The first argument is the slider position and the second is its converted value.
        /// </summary>
        public delegate void ValueChange(double sldValue, double logValue);
        public event ValueChange evnSldChange;

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // When Height is not set explicitly it is NaN, and the slider then sizes itself.
            this.sli.Height = this.Height;
        }

        private void sli_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double translated = TConvert.Value2db(this.sli.Value,this.sli.Minimum,this.sli.Maximum,-80,12); //report in log function

            // There is no guard here, so moves caused by code are reported the same way as user
            // moves.
            if (evnSldChange != null) { evnSldChange(this.sli.Value,translated);  }

        }



    }
}
