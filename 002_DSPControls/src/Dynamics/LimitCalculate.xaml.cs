/*
 * Turns a speaker's rated powers, impedance, amplifier gain and lowest frequency, typed into the
 * control's text boxes, into peak and RMS limiter settings and sends them to a DSP output channel.
 * CalcData parses the inputs, shows the intermediate voltages and dB thresholds, and fills the two
 * limiter fields. SendDSP writes those fields into the group or single-device output data chosen
 * by modData, issues one OUTPUT_LIMIT call per parameter, then raises evnDataChange with ALL. The
 * send button recalculates first, so what is sent matches the current text boxes.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

using SyvoRio.lib;
using System.Text.RegularExpressions;

namespace DSP.Controls.Dynamics
{
    /// <summary>
    /// LimitCalculate.xaml 的互動邏輯
    /// </summary>
    public partial class LimitCalculate : UserControl 
    {
        public event LimitEvent evnDataChange;
        public delegate void LimitEvent(kStruct.Limiter_Param_Type limitType);

        /// <summary>
        /// GroupID above 0 selects the group array, otherwise DeviceID selects the device array;
        /// chindex picks the output channel in either one.
        /// </summary>
        public kStruct.tag_module_header modData;
        public int[] chLink;
		
        /// <summary>
        /// Filled by CalcData and read by SendDSP, so the values only match the screen after a
        /// CalcData run that did not throw.
        /// </summary>
        DataStruct.tag_dynamic rmsData;				//暫存目前頁面的Rms數值
        DataStruct.tag_dynamic peakData;			//暫存目前頁面的Peak數值

        public LimitCalculate()
        {
            InitializeComponent();
        }
        private void CmdCalc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CalcData();

            }
            catch  { }

        }
        private void cmdSendDsp_Click(object sender, RoutedEventArgs e)
        {

            // If the calculation throws, SendDSP is skipped, so fields left half-updated by the
            // failed run are not written out.
            try
            {
                CalcData();
            }
            catch { return; }
            SendDSP();
        }
        private void SendDSP()
        {
            // The bypass flags are taken from the stored channel data before the assignment, so
            // writing the new limiter values keeps the channel's current bypass state.
            if (modData.GroupID > 0)
            {
                peakData.bypass = SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.bypass;
                rmsData.bypass = SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.bypass;

                SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit = peakData;
                SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit = rmsData;
            }
            else
            {
                peakData.bypass = SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.bypass;
                rmsData.bypass = SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.bypass;

                SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit = peakData;
                SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit = rmsData;
            }

			//傳送到DSP
            SyvoRio.lib.ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.PEAK_TH);
            SyvoRio.lib.ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.PEAK_HOLD);
            SyvoRio.lib.ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.PEAK_DECAY);

            SyvoRio.lib.ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.RMS_TH);
            SyvoRio.lib.ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.RMS_RC);
            SyvoRio.lib.ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.RMS_DC);

            if (evnDataChange != null)
            {
                evnDataChange(kStruct.Limiter_Param_Type.ALL);
            }
        }
        /// <summary>
        /// Both arrays are indexed by comVoice.SelectedIndex, so the combo box needs no more than
        /// nine items; index 0 gives rms_tc 500 and decay 9.
        /// </summary>
        public ushort[] rmsLimit_RMS_TC = { 500, 250, 100, 50, 50, 25, 10, 5, 3 };
        public byte[] rmsLimit_Decay = { 9, 10, 11, 12, 13, 14, 14, 15, 16 };
        private void CalcData()
        {
            // Example: music power 100 and impedance 8 give sqrt(1600) = 40 V; with gain 20 the
            // peak threshold is 20*log10(40/2.7/20) ≈ -2.61 dB.
            double VpeakSpeaker = CalculateVpeakSpeaker(Convert.ToDouble(txtMusicP.Text), Convert.ToDouble(txtZnom.Text));
            double VrmsSpeaker = CalculateVrmsSpeaker(Convert.ToDouble(txtRmsP.Text), Convert.ToDouble(txtZnom.Text));

            double peakThreshold = CalculatePeakThreshold(VpeakSpeaker, Convert.ToDouble(txtAmpGain.Text));
            double rmsThreshold = CalculateRmsThreshold(VrmsSpeaker, Convert.ToDouble(txtAmpGain.Text));

            labVpeak.Content = VpeakSpeaker.ToString("#0.00") + "V";
            labVrms.Content = VrmsSpeaker.ToString("#0.00") + "V";

            labPeakThd.Content = peakThreshold.ToString("#0.00") + " dB";
            labRmsThd.Content = rmsThreshold.ToString("#0.00") + " dB";

			int index = comVoice.SelectedIndex;
            double timePeakDecayRelease = PeakDecayReleaseTime(Convert.ToDouble(txtMinFrq.Text));
            // With RMS power 100, impedance 8 and gain 20, Vrms ≈ 17.89 V and the threshold is
            // about -10.28 dB, which THremap maps from the -30..0 range onto -24..0 before the
            // cast.
            short Threshold = (short)THremap((float)rmsThreshold, true);    //轉換Dynamic threshold

            rmsData.threshold = Threshold;
            rmsData.rms_tc = rmsLimit_RMS_TC[index];
            rmsData.decay = rmsLimit_Decay[index];

            // The cast truncates toward zero, so -2.61 dB is stored as -2.
            peakData.threshold = (short)peakThreshold;
            peakData.hold = (ushort)PeakHoldTime(Convert.ToDouble(txtMinFrq.Text));
            // With a lowest frequency of 50 Hz, hold is 20 ms and the release time is 80 ms,
            // giving 3250/80 = 40.625, stored as 40.
            peakData.decay = (ushort)Convert_ms_to_dbps(timePeakDecayRelease);
        }
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        /// <summary>
        /// Positive and negative values are scaled with separate ranges, and exactly 0 falls
        /// through both branches and returns 0.
        /// </summary>
        private static float THremap(float value, bool toDSP)
        {
            float result = 0f;
            if (toDSP)        //轉DSP
            {
                if (value > 0) { result = SyvoRio.lib.TConvert.Remap(value, 0f, 20f, 0f, 24f); }
                else if (value < 0) { result = SyvoRio.lib.TConvert.Remap(value, -30f, 0f, -24f, 0f); }
            }
            else    //DSP轉調整器
            {
                if (value > 0) { result = SyvoRio.lib.TConvert.Remap(value, 0f, 24f, 0f, 20f); }
                else if (value < 0) { result = SyvoRio.lib.TConvert.Remap(value, -24f, 0f, -30f, 0f); }
            }
            return result;
        }

        public double CalculateVpeakSpeaker(double Music_Program_power, double SpeakerZnom)
        {
            return Math.Sqrt(2 * Music_Program_power * SpeakerZnom);
        }
        public double CalculateVrmsSpeaker(double Continuous_AES_RMS_power, double SpeakerZnom)
        {
            return Math.Sqrt(0.4 * Continuous_AES_RMS_power * SpeakerZnom);
        }
        public double CalculateRmsThreshold(double VrmsSpeaker, double AmpGain)
        {
            return 20 * Math.Log10(VrmsSpeaker / 2.92 / AmpGain);
        }
        public double CalculatePeakThreshold(double VpeakSpeaker, double AmpGain)
        {
            return 20 * Math.Log10(VpeakSpeaker / 2.7 / AmpGain);
        }
        /// <summary>
        /// Four periods of the lowest frequency in milliseconds, while PeakHoldTime uses one.
        /// </summary>
        public double PeakDecayReleaseTime(double SpkFrqMin)
        {
            return 4.0 / SpkFrqMin * 1000;
        }
        public double PeakHoldTime(double SpkFrqMin)
        { 
            return 1.0 / SpkFrqMin * 1000; 
        }
        public double Convert_ms_to_dbps(double ms)
        {
            return 3250 / ms;
        }
    }
}
