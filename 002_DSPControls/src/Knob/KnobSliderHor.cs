/*
 * Horizontal variant of the dB knob, using the same 0–100 to MinDBvalue–MaxDBvalue conversion
 * rounded to 2 decimals, with MinDBvalue at -96 and MaxDBvalue at 0. The sldValue setter writes
 * the slider directly without suppression. Every change, whether dragged or set in code, therefore
 * raises evnValueChange through sldKnob_ValueChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DSP.Controls.Knob {
  public partial class KnobSliderHor : UserControl {
    public double MaxDBvalue;
    public double MinDBvalue = -96;
    public double WheelDB = 0.5;
    private bool wheelDB;
    public delegate void KnobEvn(double dbValue);
    public event KnobEvn evnValueChange = null;
    public double sldValue {
      get {
        return sldKnob.Value;
      }
      set {
        sldKnob.Value = value;
      }
    }
    public double dbValue {
      get {
        return Math.Round(
          SyvoRio.lib.TConvert.Slide2db(sldValue, 0d, 100d,
          MinDBvalue, MaxDBvalue), 2);
      }
      set {
        this.sldValue = Math.Round(
           SyvoRio.lib.TConvert.db2Slide(value, 0d, 100d,
            MinDBvalue, MaxDBvalue), 2);
      }
    }

    public KnobSliderHor() {
      InitializeComponent();
    }

    /// <summary>
    /// Steps by WheelDB dB or one slider unit per notch, and skips the step when the value is
    /// already at the matching end of the range.
    /// </summary>
    private void sldKnob_MouseWheel(object sender, MouseWheelEventArgs e) {
      if (e.Delta > 0) {
        if (this.wheelDB) {
          if (dbValue < MaxDBvalue) {
            dbValue += WheelDB;
            if (evnValueChange != null)
              evnValueChange(dbValue);
           }
        }
        else {
          if (sldValue < sldKnob.Maximum) {
            sldValue++;
            if (evnValueChange != null)
              evnValueChange(dbValue);
          }
        }
      }
      else if (e.Delta < 0) {
        if (this.wheelDB) {
          if (dbValue > MinDBvalue) {
            dbValue -= WheelDB;
            if (evnValueChange != null)
              evnValueChange(dbValue);
           }
        }
        else {
          if (sldValue > sldKnob.Minimum) {
            sldValue--;
            if (evnValueChange != null)
              evnValueChange(dbValue);
          }
        }
      }
      // Marks the wheel event handled so it stops bubbling to ancestor elements.
      e.Handled = true;
    }
    private void sldKnob_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
      if (evnValueChange != null)
        evnValueChange(dbValue);
    }
  }
}
