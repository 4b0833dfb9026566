/*
 * Keeps a slider and a dB value in step in both directions. Assigning dbValue runs UpdateSLD,
 * which moves the slider through TConvert.db2Value with bounds -80 and MaxGain; the upd flag makes
 * sli_ValueChanged ignore the event this causes. A user move instead runs TConvert.Value2db,
 * stores the result in dbValue and raises evnSldChange. UpdateType chooses MaxGain and the slider
 * style, which fixes the range used by later conversions. Mouse-wheel events step the slider one
 * unit within its range.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using SyvoRio.lib;

namespace DSP.Controls
{
    /// <summary>
    /// Interaction logic for ctrSliderLabel.xaml
    /// </summary>
    public partial class ctrSliderLabel : UserControl
    {
        /// <summary>
        /// Only UpdateSLD sets this, so a change seen while it is true came from code.
        /// </summary>
        bool upd;
        /// <summary>
        /// Upper dB bound for both conversions. It stays 0 until UpdateType sets it to 0 or 12.
        /// </summary>
        public double MaxGain;

        public ctrSliderLabel()
        {
            this.InitializeComponent();

           
        }

        #region Private Properties Setup


        public static SolidColorBrush DefaultStripBrush = Brushes.Red; //This is the Default Indicator Strip Style

        public static readonly DependencyProperty StripColorProperty =
            DependencyProperty.Register("StripBrush", //Property value
                typeof(SolidColorBrush), //Property type
                typeof(ctrSliderLabel), //Property target class
            new FrameworkPropertyMetadata(DefaultStripBrush, //Set Default Value
                FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(strBackgroundChange)));
        public SolidColorBrush StripBrush
        {
            get { return (SolidColorBrush)GetValue(StripColorProperty); }
            set
                {
                    SetValue(StripColorProperty, value);

                    this.sli.Background = this.StripBrush;
                    
                }
        }

        private static void strBackgroundChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        { //Changes the strip brush of the Control
            var control = obj as ctrSliderLabel;
            if (control != null)
            {
                control.sli.Background = (SolidColorBrush)args.NewValue;
                control.InvalidateVisual(); //Updates the view
            }
        }

        public static double Defaultdb = 0;
        public static readonly DependencyProperty dbValueProperty =
            DependencyProperty.Register("dbValue", //Property value
                typeof(double), //Property type
                typeof(ctrSliderLabel), //Property target class
            new FrameworkPropertyMetadata(Defaultdb, //Set Default Value
                FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(dbChange)));
        /// <summary>
        /// Only assignments through this CLR property move the slider. Bindings and SetValue calls
        /// reach the dependency property directly, and its dbChange callback does nothing.
        /// </summary>
        public double dbValue
        {
            get { return (double)GetValue(dbValueProperty); }
            set
            {
                SetValue(dbValueProperty, value);
                UpdateSLD();
            }
        }

        private static void dbChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            
        }

        #endregion
        #region Update Functions

        /// <summary>
        /// Moves the slider to dbValue mapped from -80 to MaxGain. ValueChanged fires inside the
        /// assignment, so upd is cleared right after it even when the position did not change.
        /// </summary>
        public void UpdateSLD()
        {
            upd = true;
            this.sli.Value = TConvert.db2Value(this.dbValue,this.sli.Minimum,this.sli.Maximum, -80, MaxGain); //report in log function
            upd = false;
        }

        /// <summary>
        /// Any dbType other than 0 selects the 12 dB range. The slider is not repositioned here, so
        /// it keeps the position mapped with the old MaxGain until dbValue is next assigned.
        /// </summary>
        public void UpdateType(int dbType)
        {
            if (dbType == 0)
            {
                MaxGain = 0;
                this.sli.Style = (Style)FindResource("CL5slider0db");
            }
            else
            {
                MaxGain = 12;
                this.sli.Style = (Style)FindResource("CL5slider");
            }

        }
        #endregion

        #region Events Handling
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.sli.Height = this.Height;
        }

        public delegate void ValueChange(double sldValue, double logValue);
        public event ValueChange evnSldChange;

        private void sli_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // This early return keeps a programmatic move from UpdateSLD from writing dbValue back
            // or raising evnSldChange.
            if (upd) { upd = false; return; }

            double translated;
            if (this.sli.Value == this.sli.Maximum)
            {
                translated = TConvert.Value2db(this.sli.Maximum, this.sli.Minimum, this.sli.Maximum, -80, MaxGain); //report in log function
            }
            else
            { 
                translated = TConvert.Value2db(this.sli.Value, this.sli.Minimum, this.sli.Maximum, -80, MaxGain); //report in log function
            }


            //-96 to 0 SLI
            TConvert.VU2Value(TConvert.Remap((float)this.sli.Value, (float)this.sli.Minimum, (float)this.sli.Maximum, 0f, 96f) - 96f, TConvert.dbfsConst());

            // Uses SetValue rather than the dbValue setter, so storing the user's value does not
            // run UpdateSLD and move the slider again.
            SetValue(dbValueProperty, translated);



            // Listeners get a value rounded to two places, for example -3.14159 becomes -3.14.
            // dbValue keeps the unrounded number.
            if (evnSldChange != null) { evnSldChange(this.sli.Value, Math.Round(translated, 2)); }

        }

        private void sli_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel event moves the value by exactly one, whatever the size of Delta. The
            // range checks stop steps at Minimum and Maximum.
            if (e.Delta > 0)
            {
                if (this.sli.Value < this.sli.Maximum) { this.sli.Value++; }
            }
            else if (e.Delta < 0)
            {
                if (this.sli.Value > this.sli.Minimum) { this.sli.Value--; }
            }
        }
        #endregion
    }

}
