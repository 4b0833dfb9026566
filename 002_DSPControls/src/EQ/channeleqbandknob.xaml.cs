/*
 * Binds one EQ band's Q, frequency and gain to three knob controls and relays edits as events
 * carrying the band number. Knob change handlers write the knob value into EQband and raise the
 * matching event. updateBand goes the other way, pushing EQband and FreqIndex onto the knobs with
 * RESupdate set so those handlers stay silent. Right-clicking a knob resets that value to a
 * default, notifies listeners, then resyncs through updateBand. EQband must be assigned before
 * updateBand runs or any knob changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SyvoRio.lib;
using static SyvoRio.lib.GeneralFunc;
namespace DSP.Controls.EQ
{
    /// <summary>
    /// Interaction logic for ChannelEQbandKnob.xaml
    /// </summary>
    public partial class ChannelEQbandKnob : UserControl
    {
        public delegate void ValueChangedEventHandler(int band);
        public event ValueChangedEventHandler? evnBypass;
        public event ValueChangedEventHandler? evnTypeChange;
        public event ValueChangedEventHandler? evnEQgainChange;
        public event ValueChangedEventHandler? evnEQfreqChange;
        public event ValueChangedEventHandler? evnEQqChange;
        public event ValueChangedEventHandler? evnEQreset;
        public int band;
        /// <summary>
        /// Set only while updateBand writes the knobs, so the resulting evnDataChange callbacks
        /// update EQband without echoing events back to listeners.
        /// </summary>
        public bool RESupdate = false;
        public EQbandParam EQband { get; set; }
        /// <summary>
        /// Index into FFTConstaint.FreqTable; wherever this control sets the frequency, EQband.Freq
        /// is recomputed from this index.
        /// </summary>
        public int FreqIndex { get; set; }
        private static SolidColorBrush DefaultBackGround = System.Windows.Media.Brushes.Gray;
        public SolidColorBrush GridBackground
        {
            get { return (SolidColorBrush)GetValue(GridBrushProperty); }
            set { SetValue(GridBrushProperty, value); }
        }
        public static readonly DependencyProperty GridBrushProperty =
        DependencyProperty.Register("GridBackground", typeof(SolidColorBrush), typeof(ChannelEQbandKnob),
        new FrameworkPropertyMetadata(DefaultBackGround, FrameworkPropertyMetadataOptions.AffectsRender, onBackGround));
        /// <summary>
        /// Mirrors the new brush onto the bor element's background so the property change shows on
        /// screen.
        /// </summary>
        private static void onBackGround(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ChannelEQbandKnob? ctrl = obj as ChannelEQbandKnob;
            if (ctrl != null)
            {
                ctrl.GridBackground = (SolidColorBrush)args.NewValue;
                ctrl.bor.Background = ctrl.GridBackground;
            }
        }
        public System.Windows.Media.Brush BGborder = new SolidColorBrush();
        public ChannelEQbandKnob()
        {
            InitializeComponent();
        }

        public void updateBand()
        {

            RESupdate = true;
            // A Q outside (0, last QVFactorTable entry] falls back to 3. The event is raised
            // directly, so the correction is reported even though RESupdate is set.
            if (EQband.QValue <= 0 || EQband.QValue > FFTConstaint.QVFactorTable[FFTConstaint.QVFactorTable.Length - 1])
            {
                EQband.QValue = 3;
                if (evnEQqChange != null)
                    evnEQqChange(band);
            }
            spQ.Dvalue = EQband.QValue;
            // An index past the end of FreqTable falls back to 0 and is reported the same way.
            if (FreqIndex >= FFTConstaint.FreqTable.Length)
            {
                FreqIndex = 0;
                if (evnEQfreqChange != null)
                    evnEQfreqChange(band);
            }
            spF.Dindex = FreqIndex;
            // Freq is always taken from the table here, matching what spF_evnDataChange
            // stores in it.
            EQband.Freq = FFTConstaint.FreqTable[FreqIndex];

            if (EQband.Gain > FFTConstaint.EqGain[FFTConstaint.EqGain.Length - 1])
            {
                EQband.Gain = 0f;
                if (evnEQgainChange != null)
                    evnEQgainChange(band);
            }
            spG.Dvalue = EQband.Gain;
            RESupdate = false;
        }
        /// <summary>
        /// Refreshes one knob named by cmd without the range checks above, so the model values must
        /// already be valid; other commands change nothing.
        /// </summary>
        public void updateBand(kStruct.EQ_CMD cmd)
        {
            RESupdate = true;
            switch (cmd)
            {
                case kStruct.EQ_CMD.EQ_Q:
                    spQ.Dvalue = EQband.QValue;
                    break;
                case kStruct.EQ_CMD.EQ_FREQ:
                    spF.Dindex = FreqIndex;
                    EQband.Freq = FFTConstaint.FreqTable[FreqIndex];
                    break;
                case kStruct.EQ_CMD.EQ_GAIN:
                    spG.Dvalue = EQband.Gain;
                    break;
            }
            RESupdate = false;
        }

        private void spQ_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Listeners are told first, then updateBand redraws the knobs; RESupdate keeps that
            // redraw from raising the event a second time.
            EQband.QValue = 3;
            if (evnEQqChange != null)
                evnEQqChange(band);
            updateBand();
        }

        private void spF_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The default index depends on the band, so band must be a valid index into
            // DefaultEQfreq4.
            FreqIndex = kStruct.DefaultEQfreq4[band];
            EQband.Freq = FFTConstaint.FreqTable[FreqIndex];
            if (evnEQfreqChange != null)
                evnEQfreqChange(band);
            updateBand();
        }

        private void spG_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            EQband.Gain = 0;
            if (evnEQgainChange != null)
                evnEQgainChange(band);
            updateBand();
        }

        private void spQ_evnDataChange(object Sender, double DataIndex)
        {
            // RESupdate only gates the event; EQband is written either way, which keeps the model
            // in step with the knob during updateBand.
            EQband.QValue = spQ.Dvalue;
            if (!RESupdate && evnEQqChange != null)
                evnEQqChange(band);
        }

        private void spF_evnDataChange(object Sender, double DataIndex)
        {
            // Takes the frequency from the table at the knob's index.
            FreqIndex = spF.Dindex;
            EQband.Freq = FFTConstaint.FreqTable[FreqIndex];
            if (!RESupdate && evnEQfreqChange != null)
                evnEQfreqChange(band);
        }

        private void spG_evnDataChange(object Sender, double DataIndex)
        {
            EQband.Gain = spG.Dvalue;
            if (!RESupdate && evnEQgainChange != null)
                evnEQgainChange(band);
        }
    }
}
