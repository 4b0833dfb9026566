/*
 * A per-channel output limiter window that shows the current device's RMS and peak limiter
 * settings on sliders and text boxes, animates two level meters, and reports user edits to its
 * owner through events. Updatefrm copies the device parameters into the controls while RESupdate
 * is set, so the ValueChanged handlers ignore those writes. A user change restarts nothing until
 * its own DispatcherTimer fires after FloodTime, and only then is the current slider value raised,
 * so a burst of moves becomes one event. The calculator button derives all six limiter values from
 * speaker and amplifier data and raises every event at once.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static Digit_DSP_wpf.PGMcontrol.frmRMSlimit;

namespace Digit_DSP_wpf.PGMcontrol
{
    /// <summary>
    /// frmRMSlimit.xaml 的互動邏輯
    /// </summary>
    public partial class frmRMSlimit : Window
    {
        /// <summary>
        /// Raised with no value when the bypass button is clicked. The owner decides the new state;
        /// this window only reflects it through Updatefrm.
        /// </summary>
        public event EventToggle evnLimitEnable;
        public event EventToggle evnLimitBypassChange;
        /// <summary>
        /// Carries the RMS threshold already converted to the DSP scale by THremap and truncated to
        /// a short. The other value events carry truncated slider values or table entries.
        /// </summary>
        public event EventValue evnLimitThreshChange;
        public event EventValue evnLimittcChange;
        public event EventValue evnLimitDecayChange;
        public event EventValue evnPeakThreshChange;
        public event EventValue evnPeakHoldChange;
        public event EventValue evnPeakDecayChange;
        /// <summary>
        /// Write-only. The incoming value is shifted by dBdisplay.ValueMin before Value2VU converts
        /// it to a bar position, so it is expected relative to that minimum.
        /// </summary>
        public double ctrVU
        {
            set
            {
                psbOUT.Value = SyvoRio.lib.TConvert.Value2VU(value + SyvoRio.lib.kStruct.dBdisplay.ValueMin,SyvoRio.lib.kStruct.dBdisplay);
            }
        }
        /// <summary>
        /// Write-only. Unlike ctrVU, the value goes straight to the bar with no conversion.
        /// </summary>
        public double ctrThVU
        {
            set
            {
                psbTH.Value = value;
            }
        }
        /// <summary>
        /// Zero-based output index into every per-channel parameter and meter array. It must be set
        /// before the window loads, because Window_Loaded and Updatefrm read it at once.
        /// </summary>
        public int CurChannel;
        /// <summary>
        /// Cleared by the constructor and set once loading has finished. Most ValueChanged handlers
        /// check it so that slider changes raised while the XAML is built are not sent.
        /// </summary>
        public bool LoadPass;
        /// <summary>
        /// True only while Updatefrm writes the controls. Every ValueChanged handler tests it so
        /// that loading values from the device does not echo them back as user edits.
        /// </summary>
        public bool RESupdate;
        public delegate void EventToggle(Object Sender);
        public delegate void EventValue(Object sender, float value);
        /// <summary>
        /// One debounce timer per sent parameter, each with interval FloodTime. A ValueChanged
        /// handler starts the timer only if it is idle, and its tick stops it and sends the slider
        /// value read at that moment.
        /// </summary>
        private DispatcherTimer PeakThreshTimmer = new DispatcherTimer();
        private DispatcherTimer PeakHoldTimmer = new DispatcherTimer();
        private DispatcherTimer PeakDecayTimmer = new DispatcherTimer();
        private DispatcherTimer RmsThreshTimmer = new DispatcherTimer();
        private DispatcherTimer RmsAttTimmer = new DispatcherTimer();
        private DispatcherTimer RmsDecayTimmer = new DispatcherTimer();
        /// <summary>
        /// Drives the meter animation every 20 ms from Window_Loaded until the window unloads.
        /// </summary>
        private DispatcherTimer VUtimmer = new DispatcherTimer();
        /// <summary>
        /// Parallel to strRmsPower and rmsLimit_Decay: the selected comVoice index picks one entry
        /// from each. For index 2 the calculator sends rms_tc 100 and decay 11. All three arrays
        /// have nine entries, so the combo box must not offer more.
        /// </summary>
        public ushort[] rmsLimit_RMS_TC = new ushort[] { 500, 250, 100, 50, 50, 25, 10, 5, 3 };
        public byte[] rmsLimit_Decay = new byte[] { 9, 10, 11, 12, 13, 14, 14, 15, 16 };
        public static string[] strRmsPower = new string[] { "20 - 50W", "50 - 75W", "50 - 100W", "75 - 125W", "75 - 300W", "100 - 500W", "500 - 1000W", "500 - 1500W", "1000 - 2000W" };
        /// <summary>
        /// Hooks each timer to its send method before any can be started. The meters are zeroed so
        /// they rise from empty on the first VU tick.
        /// </summary>
        public frmRMSlimit()
        {

            LoadPass = false;
            InitializeComponent();
            VUtimmer.Tick += new EventHandler(UpdateVUtimmer);
            VUtimmer.Interval = new TimeSpan(0, 0, 0, 0, 20);
            RmsThreshTimmer.Tick += new EventHandler(SendRmsThresh);
            RmsThreshTimmer.Interval = SyvoRio.lib.kStruct.pgmConfig.FloodTime;
            RmsAttTimmer.Tick += new EventHandler(SendRmsAtt);
            RmsAttTimmer.Interval = SyvoRio.lib.kStruct.pgmConfig.FloodTime;
            RmsDecayTimmer.Tick += new EventHandler(SendRmsDecay);
            RmsDecayTimmer.Interval = SyvoRio.lib.kStruct.pgmConfig.FloodTime;
            PeakThreshTimmer.Tick += new EventHandler(SendPeakThresh);
            PeakThreshTimmer.Interval = SyvoRio.lib.kStruct.pgmConfig.FloodTime;
            PeakHoldTimmer.Tick += new EventHandler(SendPeakHold);
            PeakHoldTimmer.Interval = SyvoRio.lib.kStruct.pgmConfig.FloodTime;
            PeakDecayTimmer.Tick += new EventHandler(SendPeakDecay);
            PeakDecayTimmer.Interval = SyvoRio.lib.kStruct.pgmConfig.FloodTime;
            psbOUT.Value = 0;
            psbTH.Value = 0;
        }
        /// <summary>
        /// Reads the channel name from the selected device's output parameters to build a one-based
        /// title, so channel 0 shows as "Channel 1". It then loads the controls, and only after
        /// that sets LoadPass and starts the meter timer.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string namestr = new string(SyvoRio.lib.DSPdata.arrDevice[SyvoRio.lib.DSPdata.MainModData.DeviceID].Parameter.output[CurChannel].name);
            txtTitle.Text = "Output Limiter Channel " + (CurChannel + 1).ToString() + "  " + SyvoRio.lib.kStruct.trimChartoString(namestr);
            Updatefrm(true);
            LoadPass = true;
            VUtimmer.Start();
        }
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            VUtimmer.Stop();
        }
        /// <summary>
        /// Chooses which device's meters to read. For a grouped device it uses the first group
        /// member, found by MAC; if the group has no members, Slave stays 0. An ungrouped device
        /// uses its own devID. A negative result skips the tick.
        /// </summary>
        private void UpdateVUtimmer(object sender, EventArgs e)
        {
            double level, eqval;
            int Slave = 0;
            if (SyvoRio.lib.DSPdata.arrDevice[SyvoRio.lib.DSPdata.MainModData.DeviceID].Parameter.GroupID > 0)//取得Slave
            {
                if (SyvoRio.lib.ManageGroup.arrGroupDevice[SyvoRio.lib.DSPdata.arrDevice[SyvoRio.lib.DSPdata.MainModData.DeviceID].Parameter.GroupID].MemberCount > 0)
                {
                    Slave = SyvoRio.lib.DSPdata.SearchIDFromMAC(SyvoRio.lib.ManageGroup.arrGroupDevice[SyvoRio.lib.DSPdata.arrDevice[SyvoRio.lib.DSPdata.MainModData.DeviceID].Parameter.GroupID].MemberData[0].MACstring);
                }
            }
            else
            {
                Slave = SyvoRio.lib.DSPdata.arrDevice[SyvoRio.lib.DSPdata.MainModData.DeviceID].devID;
            }
            if (Slave < 0)
            {
                return;
            }
            level = SyvoRio.lib.DSPdata.arrDevice[Slave].Level.out_meter[CurChannel];
            eqval = SyvoRio.lib.DSPdata.arrDevice[Slave].Level.limit_meter[CurChannel];
            // Both meter readings are truncated to int, offset by dBdisplay.ValueMin, converted to
            // a bar position and truncated again, so the bars move in whole steps.
            level = (int)SyvoRio.lib.TConvert.Value2VU((int)level + SyvoRio.lib.kStruct.dBdisplay.ValueMin, SyvoRio.lib.kStruct.dBdisplay);
            eqval = (int)SyvoRio.lib.TConvert.Value2VU((int)eqval + SyvoRio.lib.kStruct.dBdisplay.ValueMin, SyvoRio.lib.kStruct.dBdisplay);
            // A bar jumps straight up to a higher level but falls by only 2 per 20 ms tick. For
            // example, a bar at 60 whose new level is 40 reads 58, then 56, and so on, until it
            // meets the level.
            if (psbOUT.Value > level)
            {
                psbOUT.Value = psbOUT.Value - 2;

            }
            else
            {
                psbOUT.Value = level;
            }
            if (psbTH.Value > eqval)
            {
                psbTH.Value = psbTH.Value - 2;
            }
            else
            {
                psbTH.Value = eqval;
            }
        }
        /// <summary>
        /// Pushes the stored parameters for CurChannel into the sliders and text boxes. The RMS
        /// threshold slider holds the THremap display value, but txtThld shows the raw stored
        /// number. RESupdate is set on entry and cleared on exit whatever sldUpdate is, so these
        /// writes trigger no sends.
        /// </summary>
        public void Updatefrm(bool sldUpdate)
        {
            RESupdate = sldUpdate;
            int thld = SyvoRio.lib.DSPdata.arrDevice[SyvoRio.lib.DSPdata.MainModData.DeviceID].Parameter.rms_limit[CurChannel].threshold;
            sldThld.Value = THremap(thld, false);
            sldRmsAtk.Value = SyvoRio.lib.DSPdata.arrDevice[SyvoRio.lib.DSPdata.MainModData.DeviceID].Parameter.rms_limit[CurChannel].rms_tc;
            sldRmsRel.Value = SyvoRio.lib.DSPdata.arrDevice[SyvoRio.lib.DSPdata.MainModData.DeviceID].Parameter.rms_limit[CurChannel].decay;
            sldThldpeak.Value = SyvoRio.lib.DSPdata.arrDevice[SyvoRio.lib.DSPdata.MainModData.DeviceID].Parameter.peak_limit[CurChannel].threshold;
            sldHold.Value = SyvoRio.lib.DSPdata.arrDevice[SyvoRio.lib.DSPdata.MainModData.DeviceID].Parameter.peak_limit[CurChannel].hold;
            sldDecayPeak.Value = SyvoRio.lib.DSPdata.arrDevice[SyvoRio.lib.DSPdata.MainModData.DeviceID].Parameter.peak_limit[CurChannel].decay;
            double atk = sldRmsAtk.Value;
            txtThld.Text = thld.ToString();
            txtRmsAtk.Text = atk.ToString();
            txtRmsRel.Text = sldRmsRel.Value.ToString();
            txtPeakThresh.Text = sldThldpeak.Value.ToString();
            txtPeakHold.Text = sldHold.Value.ToString();
            txtPeakDecay.Text = sldDecayPeak.Value.ToString();
            // A stored bypass of 0 selects the "off" button image through the Tag; any other value
            // selects "on".
            if (SyvoRio.lib.DSPdata.arrDevice[SyvoRio.lib.DSPdata.MainModData.DeviceID].Parameter.rms_limit[CurChannel].bypass == 0)
                cmdBypass.Tag = "limiter_off_small";
            else
                cmdBypass.Tag = "limiter_on_small";
            RESupdate = false;
        }
        /// <summary>
        /// Converts a threshold between slider scale and DSP scale, handling the positive and
        /// negative sides separately. To the DSP, slider 0..20 maps onto 0..24 and -30..0 onto
        /// -24..0; the reverse call swaps the ranges. Zero, or any value Remap is not called for,
        /// returns 0.
        /// </summary>
        private static float THremap(float value, bool toDSP)
        {
            float output = 0f;
            if (toDSP == true)
            {
                if (value > 0)
                    output = SyvoRio.lib.TConvert.Remap(value, 0f, 20f, 0f, 24f);
                else if (value < 0)
                    output = SyvoRio.lib.TConvert.Remap(value, -30f, 0f, -24f, 0f);
            }
            else
            {
                if (value > 0)
                    output = SyvoRio.lib.TConvert.Remap(value, 0f, 24f, 0f, 20f);
                else if (value < 0)
                    output = SyvoRio.lib.TConvert.Remap(value, -24f, 0f, -30f, 0f);
            }
            return output;
        }

        /// <summary>
        /// Unlike the other sliders, this one does not check LoadPass, only RESupdate.
        /// </summary>
        private void SldThld_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (RESupdate == false)
            {
                // Each user-initiated change first calls stopFeedBack, before the debounced send
                // is scheduled.
                stopFeedBack();
                if (RmsThreshTimmer.IsEnabled == false)
                {
                    RmsThreshTimmer.Start();
                }
            }
        }

        /// <summary>
        /// Stops its own timer first so each burst of moves sends once. It then maps the current
        /// slider position to the DSP scale and truncates it to a short.
        /// </summary>
        private void SendRmsThresh(object sender, EventArgs e)
        {
            RmsThreshTimmer.Stop();
            short RMSdataValue = (short)THremap((float)sldThld.Value, true);
            if (evnLimitThreshChange != null)
            {
                evnLimitThreshChange(this, RMSdataValue);
            }
        }
        private void SldRmsAtk_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (LoadPass == true && RESupdate == false)
            {
                stopFeedBack();
                if (RmsAttTimmer.IsEnabled == false)
                {
                    RmsAttTimmer.Start();
                }
            }
            LoadPass = true;
        }

        private void SendRmsAtt(object sender, EventArgs e)
        {
            RmsAttTimmer.Stop();
            if (evnLimittcChange != null)
            {
                evnLimittcChange(this, (int)sldRmsAtk.Value);
            }
        }

        private void SldRmsRel_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (LoadPass == true && RESupdate == false)
            {
                stopFeedBack();
                if (RmsDecayTimmer.IsEnabled == false)
                {
                    RmsDecayTimmer.Start();
                }
            }
            LoadPass = true;
        }

        private void SendRmsDecay(object sender, EventArgs e)
        {
            RmsDecayTimmer.Stop();
            if (evnLimitDecayChange != null)
            {
                evnLimitDecayChange(this, (int)sldRmsRel.Value);
            }
        }

        /// <summary>
        /// Slider wheel handlers only nudge the value by one step in the wheel's direction, so the
        /// ValueChanged handler does the feedback and debounce work. A Delta of zero does nothing.
        /// </summary>
        private void SldThld_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                sldThld.Value += 1;
                return;
            }
            if (e.Delta < 0)
            {
                sldThld.Value -= 1;
                return;
            }
        }

        private void SldRmsAtk_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                sldRmsAtk.Value += 1;
                return;
            }
            if (e.Delta < 0)
            {
                sldRmsAtk.Value -= 1;
                return;
            }
        }

        private void SldRmsRel_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                sldRmsRel.Value += 1;
                return;
            }
            if (e.Delta < 0)
            {
                sldRmsRel.Value -= 1;
                return;
            }
        }

        /// <summary>
        /// Text-box wheel handlers call stopFeedBack themselves and then move the matching slider.
        /// The slider's ValueChanged handler schedules the send.
        /// </summary>
        private void txtThld_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                stopFeedBack();
                sldThld.Value += 1;
                return;
            }
            if (e.Delta < 0)
            {
                stopFeedBack();
                sldThld.Value -= 1;
                return;
            }
        }

        private void txtRmsAtk_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                stopFeedBack();
                sldRmsAtk.Value += 1;
                return;
            }
            if (e.Delta < 0)
            {
                stopFeedBack();
                sldRmsAtk.Value -= 1;
                return;
            }
        }

        private void txtRmsRel_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                stopFeedBack();
                sldRmsRel.Value += 1;
                return;
            }
            if (e.Delta < 0)
            {
                stopFeedBack();
                sldRmsRel.Value -= 1;
                return;
            }
        }

        private void SldThldpeak_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (LoadPass == true && RESupdate == false)
            {
                stopFeedBack();
                if (PeakThreshTimmer.IsEnabled == false)
                {
                    PeakThreshTimmer.Start();
                }
            }
        }

        private void SendPeakThresh(object sender, EventArgs e)
        {
            PeakThreshTimmer.Stop();
            if (evnPeakThreshChange != null)
            {
                evnPeakThreshChange(this, (int)sldThldpeak.Value);
            }
        }

        private void SldHold_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (LoadPass == true && RESupdate == false)
            {
                stopFeedBack();
                if (PeakHoldTimmer.IsEnabled == false)
                {
                    PeakHoldTimmer.Start();
                }
            }
            LoadPass = true;
        }

        private void SendPeakHold(object sender, EventArgs e)
        {
            PeakHoldTimmer.Stop();
            if (evnPeakHoldChange != null)
            {
                evnPeakHoldChange(this, (int)sldHold.Value);
            }
        }

        private void SldDecayPeak_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (LoadPass == true && RESupdate == false)
            {
                stopFeedBack();
                if (PeakDecayTimmer.IsEnabled == false)
                {
                    PeakDecayTimmer.Start();
                }
            }
            LoadPass = true;
        }

        private void SendPeakDecay(object sender, EventArgs e)
        {
            PeakDecayTimmer.Stop();
            if (evnPeakDecayChange != null)
            {
                evnPeakDecayChange(this, (int)sldDecayPeak.Value);
            }
        }

        /// <summary>
        /// The peak threshold slider moves in 0.5 steps from the wheel, but only whole values are
        /// sent, because SendPeakThresh truncates to int.
        /// </summary>
        private void SldThldpeak_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                sldThldpeak.Value += (0.5);
                return;
            }
            if (e.Delta < 0)
            {
                sldThldpeak.Value -= (0.5);
                return;
            }
        }

        private void SldHold_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                sldHold.Value += 1;
                return;
            }
            if (e.Delta < 0)
            {
                sldHold.Value -= 1;
                return;
            }
        }

        private void SldDecayPeak_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                sldDecayPeak.Value += 1;
                return;
            }
            if (e.Delta < 0)
            {
                sldDecayPeak.Value -= 1;
                return;
            }
        }

        private void txtPeakThresh_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                stopFeedBack();
                sldThldpeak.Value += 1;
                return;
            }
            if (e.Delta < 0)
            {
                stopFeedBack();
                sldThldpeak.Value -= 1;
                return;
            }
        }

        private void txtPeakHold_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                stopFeedBack();
                sldHold.Value += 1;
                return;
            }
            if (e.Delta < 0)
            {
                stopFeedBack();
                sldHold.Value -= 1;
                return;
            }
        }

        /// <summary>
        /// The peak decay text box changes by 10 per wheel notch, while its slider wheel handler
        /// changes by 1.
        /// </summary>
        private void txtPeakDecay_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                stopFeedBack();
                sldDecayPeak.Value += 10;
                return;
            }
            if (e.Delta < 0)
            {
                stopFeedBack();
                sldDecayPeak.Value -= 10;
                return;
            }
        }

        private void CmdBypass_Click(object sender, RoutedEventArgs e)
        {
            if (evnLimitEnable != null)
            {
                evnLimitEnable(this);
            }
        }

        /// <summary>
        /// Nothing happens unless all five inputs parse as numbers; the parsed result is discarded
        /// and the texts are converted again. With music power 500, Znom 8, RMS power 250 and gain
        /// 32, Vpk is sqrt(8000) ≈ 89.44 V and Vrms is sqrt(800) ≈ 28.28 V. The peak threshold is
        /// 20·log10(89.44/2.7/32) ≈ 0.30 dB and the RMS threshold is 20·log10(28.28/2.92/32) ≈
        /// -10.38 dB.
        /// </summary>
        private void CmdCalc_Click(object sender, RoutedEventArgs e)
        {
            double parsed;
            if (!double.TryParse(txtMusicP.Text, out parsed) || !double.TryParse(txtZnom.Text, out parsed) || !double.TryParse(txtRmsP.Text, out parsed) || !double.TryParse(txtAmpGain.Text, out parsed) || !double.TryParse(txtMinFrq.Text, out parsed))
            {
                return;
            }
            double Vpk_Sp = CalculateVpeakSpeaker(Convert.ToDouble(txtMusicP.Text), Convert.ToDouble(txtZnom.Text));
            double Vrms_Sp = CalculateVrmsSpeaker(Convert.ToDouble(txtRmsP.Text), Convert.ToDouble(txtZnom.Text));
            double Thd_Pk = CalculatePeakThreshold(Vpk_Sp, Convert.ToDouble(txtAmpGain.Text));
            double Thd_Rms = CalculateRmsThreshold(Vrms_Sp, Convert.ToDouble(txtAmpGain.Text));
            labVpeak.Content = Vpk_Sp.ToString("#0.00") + "V";
            labVrms.Content = Vrms_Sp.ToString("#0.00") + "V";
            labPeakThd.Content = Thd_Pk.ToString("#0.00 ") + "dB";
            labRmsThd.Content = Thd_Rms.ToString("#0.00 ") + "dB";
            int powersel = comVoice.SelectedIndex;
            // The results are displayed even with no power class chosen, but nothing is sent until
            // comVoice has a selection, because its index picks the RMS time constant and decay.
            if (powersel < 0)
            {
                return;
            }
            double timems = PeakDecayReleaseTime(Convert.ToDouble(txtMinFrq.Text));
            // The RMS threshold goes through the same THremap conversion as the slider path. The
            // peak threshold is only truncated to int.
            short RMSdataValue = (short)THremap((float)Thd_Rms, true);

            if (evnLimitThreshChange != null)
            {
                evnLimitThreshChange(this, RMSdataValue);
            }
            if (evnLimittcChange != null)
            {
                evnLimittcChange(this, (float)rmsLimit_RMS_TC[powersel]);
            }
            if (evnLimitDecayChange != null)
            {
                evnLimitDecayChange(this, (float)rmsLimit_Decay[powersel]);
            }
            if (evnPeakThreshChange != null)
            {
                evnPeakThreshChange(this, (int)Thd_Pk);
            }
            if (evnPeakHoldChange != null)
            {
                evnPeakHoldChange(this, (int)PeakHoldTime(Convert.ToDouble(txtMinFrq.Text)));
            }
            // With a minimum frequency of 50 Hz, the release is 4/50·1000 = 80 ms, so the decay
            // sent is 3250/80 = 40.625, truncated to 40. The hold sent is 1/50·1000 = 20.
            if (evnPeakDecayChange != null)
            {
                evnPeakDecayChange(this, (int)Convert_ms_to_dbps(timems));
            }
        }

        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Lets the user drag the window by its title text with the left button.
        /// </summary>
        private void txtTitle_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }


        /// <summary>
        /// Vpk = sqrt(2 · P · Z). For example, 100 W into 8 Ω gives 40 V.
        /// </summary>
        public double CalculateVpeakSpeaker(Double Music_Program_power, Double SpeakerZnom)
        {
            //Vpk參考喇叭
            double VpeakSpeaker = Math.Sqrt(2 * Music_Program_power * SpeakerZnom);
            
            return VpeakSpeaker;
        }
        /// <summary>
        /// Vrms = sqrt(0.4 · P · Z). For example, 100 W into 8 Ω gives sqrt(320) ≈ 17.89 V.
        /// </summary>
        public double CalculateVrmsSpeaker(Double Continuous_AES_RMS_power, Double SpeakerZnom)
        {
            //Vrms參考喇叭
            double VrmsSpeaker = Math.Sqrt(0.4 * Continuous_AES_RMS_power * SpeakerZnom);
            return VrmsSpeaker;
        }
        /// <summary>
        /// Scales the speaker voltage down by 2.92 and by the amplifier gain, then converts the
        /// ratio to dB. A ratio below 1 gives a negative threshold.
        /// </summary>
        public double CalculateRmsThreshold(Double VrmsSpeaker, Double AmpGain)
        {
            //計算門檻值RMS (dB)
            double RmsThreshold = 20 * Math.Log10((VrmsSpeaker / 2.92) / AmpGain);
            return RmsThreshold;
        }
        /// <summary>
        /// Same form as the RMS threshold but with a divisor of 2.7.
        /// </summary>
        public double CalculatePeakThreshold(Double VpeakSpeaker, Double AmpGain)
        {
            //計算門檻值Peak (dB)
            double PeakThreshold = 20 * Math.Log10((VpeakSpeaker / 2.7) / AmpGain);
            return PeakThreshold;
        }
        /// <summary>
        /// The release is four periods of the lowest speaker frequency, in milliseconds. For
        /// example, 40 Hz gives 100 ms.
        /// </summary>
        public double PeakDecayReleaseTime(Double SpkFrqMin)
        {
            //釋放時間
            double ms = 4 / SpkFrqMin * 1000;
            return ms;
        }
        /// <summary>
        /// The hold is one period of the lowest frequency, in milliseconds. For example, 40 Hz
        /// gives 25 ms.
        /// </summary>
        public double PeakHoldTime(Double SpkFrqMin)
        {
            //Hold時間
            double x = 1 / SpkFrqMin * 1000;
            return x;
        }
        /// <summary>
        /// The rate falls as the time grows. For example, 100 ms gives 32.5 and 50 ms gives 65.
        /// </summary>
        public double Convert_ms_to_dbps(double ms)
        {
            //釋放時間轉dbps
            double dbps = 3250 / ms;
            return dbps;
        }

        /// <summary>
        /// Writes three static fields on ConnDSP shared with the connection code: the count to 1,
        /// the one-shot tag to "OUTPUT" and the enable flag to false. It runs before every user
        /// edit is scheduled.
        /// </summary>
        private void stopFeedBack()
        {
            SyvoRio.lib.ConnDSP.FeedBackEnableCount = 1;
            SyvoRio.lib.ConnDSP.FeedBackResOnce = "OUTPUT";
            SyvoRio.lib.ConnDSP.FeedBackEnable = false;
        }
        /// <summary>
        /// Used as a preview handler for typed text. The input is rejected when it contains any
        /// character other than a digit, '.' or '-'. This does not stop several dots or minus
        /// signs, which is why CmdCalc_Click still checks with TryParse.
        /// </summary>
        private void NumberValidationTextBox(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
