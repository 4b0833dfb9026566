/*
 * Wraps a slider as a knob that reports its position in decibels. The sldValue and dbValue
 * properties convert between a 0–100 slider scale and the MinDBvalue–MaxDBvalue range through
 * SyvoRio.lib.TConvert, and evnValueChange publishes the dB value. Dragging raises the event
 * through sldKnob_ValueChanged, while writes through sldValue are kept silent by RESupdate. The
 * wheel handler steps the value itself and then raises the event once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace DSP.Controls.Knob {
  public partial class KnobSlider : UserControl {
    public delegate void KnobEvn(double dbValue);
    public event KnobEvn evnValueChange = null;
    public double sldValue {
      get {
        return sldKnob.Value;
      }
      set {
        // While this flag is set, sldKnob_ValueChanged returns early, so a code-driven change
        // fires evnValueChange only if the caller raises it.
        RESupdate = true;
        sldKnob.Value = value;
        RESupdate = false;
      }
    }
    public double dbValue {
      get {
        return Math.Round(
          SyvoRio.lib.TConvert.Slide2db(sldValue, 0d, 100d,
          MinDBvalue, MaxDBvalue), 2);
      }
      // Both directions round to 2 decimals, so reading dbValue back may differ slightly from the
      // value just assigned.
      set {
        this.sldValue = Math.Round(
           SyvoRio.lib.TConvert.db2Slide(value, 0d, 100d,
            MinDBvalue, MaxDBvalue), 2);
      }
    }
    private bool RESupdate;
    private static SolidColorBrush DefaultSLDbrush = new SolidColorBrush(Color.FromArgb(255, 208, 55, 55));
    public static readonly DependencyProperty SLDbrushProperty =
    DependencyProperty.Register("SLDbrush", typeof(SolidColorBrush),
        typeof(KnobSlider),
       new FrameworkPropertyMetadata(DefaultSLDbrush,
       new PropertyChangedCallback(onSLDcolorChange)));
    public SolidColorBrush SLDbrush {
      get {
        return (SolidColorBrush)GetValue(SLDbrushProperty);
      }
      set {
        SetValue(SLDbrushProperty, value);
      }
    }
    /// <summary>
    /// Copies each new brush onto the inner slider's Background; the default brush does not reach
    /// the slider this way, since the callback runs only on change.
    /// </summary>
    private static void onSLDcolorChange(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      KnobSlider conUnit = d as KnobSlider;
      if (conUnit != null) {
        conUnit.sldKnob.Background = (SolidColorBrush)e.NewValue;
      }
    }

    /// <summary>
    /// Left at 0, so the dB range starts as -80 to 0.
    /// </summary>
    public double MaxDBvalue;
    public double MinDBvalue = -80;
    public double WheelDB = 0.5;
    private bool wheelDB;
    public KnobSlider() {
      InitializeComponent();
    }
    private void sldKnob_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
      if (RESupdate) return;
      if (evnValueChange != null) evnValueChange(dbValue);
    }
    /// <summary>
    /// Each notch moves by WheelDB dB or by one slider unit, and nothing happens once the matching
    /// bound is reached.
    /// </summary>
    private void sldKnob_MouseWheel(object sender, MouseWheelEventArgs e) {
      if (e.Delta > 0) {
        if (this.wheelDB) {
          if (dbValue < MaxDBvalue) {
            dbValue += WheelDB;
            if (evnValueChange != null)
              evnValueChange(dbValue);
            return;
          }
        }
        else {
          if (sldValue < sldKnob.Maximum) {
            sldValue++;
            if (evnValueChange != null)
              evnValueChange(dbValue);
            return;
          }
        }
      }
      else if (e.Delta < 0) {
        if (this.wheelDB) {
          if (dbValue > MinDBvalue) {
            dbValue -= WheelDB;
            if (evnValueChange != null)
              evnValueChange(dbValue);
            return;
          }
        }
        else {
          if (sldValue > sldKnob.Minimum) {
            sldValue--;
            if (evnValueChange != null)
              evnValueChange(dbValue);
            return;
          }
        }
      }
    }
  }
}
