/*
 * Presents sldKnob as a gain knob whose position is mirrored in the sldValue dependency property
 * and shown as text through bValue, with the control as its own DataContext for XAML bindings.
 * Knob movement updates bValue, writes sldValue and raises evnValueChange, while outside writes to
 * sldValue move the knob. SelfChange and UpdateValue each swallow the echo of one direction. The
 * wheel steps by 0.5 within minValue and maxValue, and a double-click resets to 0.
 */
using SyvoRio.lib;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DSP.Controls.Knob
{
    /// <summary>
    /// Interaction logic for knobEQgainSlider.xaml
    /// </summary>
    public partial class knobEQgainSlider : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by onsldValueChange before it moves sldKnob, so the resulting knob event updates
        /// bValue but neither rewrites sldValue nor raises evnValueChange.
        /// </summary>
        private bool UpdateValue = false;
        /// <summary>
        /// Set by sldKnob_ValueChanged before it writes sldValue, so onsldValueChange skips pushing
        /// the same value back into sldKnob.
        /// </summary>
        private bool SelfChange = false;

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public static readonly DependencyProperty sldValueProperty =
            DependencyProperty.Register("sldValue", typeof(double), typeof(knobEQgainSlider),
                new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsRender, onsldValueChange));
        public double sldValue
        {
            get { return (double)GetValue(sldValueProperty); }
            set { SetValue(sldValueProperty, value); }
        }
        private static void onsldValueChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is knobEQgainSlider cntrl)
            {
                if (cntrl.SelfChange)
                {
                    cntrl.SelfChange = false;
                    return;
                }

                cntrl.sldValue = (double)e.NewValue;

                cntrl.UpdateValue = true;
                cntrl.sldKnob.Value = cntrl.sldValue;
            }
        }

        public delegate void KnobEvn(double dbValue);
        public event KnobEvn? evnValueChange;

        public knobEQgainSlider()
        {
            InitializeComponent();
            // connect to as "DataContext"
            this.DataContext = this;
        }
        /// <summary>
        /// Has no change notification of its own; sldKnob_ValueChanged raises PropertyChanged for
        /// it by hand. A knob value of 6 shows as "6.0" and -4.5 as "-4.5".
        /// </summary>
        public string bValue { get; set; } = "0.0";
        public int minValue { get; set; } = -18;
        public int maxValue { get; set; } = 18;

        private void sldKnob_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            bValue = e.NewValue.ToString("0.0");
            OnPropertyChanged("bValue");

            if (UpdateValue)
            {
                UpdateValue = false;
                return;
            }
            SelfChange = true;
            sldValue = e.NewValue;
            if (evnValueChange != null) evnValueChange(e.NewValue);
        }
        /// <summary>
        /// A wheel step sets sldValue, which runs onsldValueChange to move the knob. The event is
        /// then raised here directly, because the knob handler returns early on UpdateValue.
        /// </summary>
        private void sldKnob_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            { if (sldValue < maxValue) { sldValue = sldValue + 0.5; if (evnValueChange != null) evnValueChange(sldValue); } }
            else if (e.Delta < 0)
            { if (sldValue > minValue) { sldValue = sldValue - 0.5; if (evnValueChange != null) evnValueChange(sldValue); } }
        }
        private void sldKnob_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        { sldValue = 0.0; if (evnValueChange != null) evnValueChange(0); }
    }
}
