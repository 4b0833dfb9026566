/*
 * A control that edits an RMS limiter's threshold, TC, decay and bypass for one output channel of
 * a shared device or group record. The same values are also copied to every channel listed in
 * chLink. UpdateLimit pulls values from the store into the knobs and text boxes, with RESupdate
 * set so that knob events raised during that load are ignored. A knob change writes the store,
 * raises evnDataChange, and sends to the hardware through ManageDSP, either at once or after a
 * FloodTime timer when kStruct.isFloodTime is set. The Lang and BypassButton dependency properties
 * set the header text and whether the bypass button is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SyvoRio.lib;
namespace DSP.Controls.Dynamics
{
    public partial class RmsLimiter : UserControl
    {
        /// <summary>
        /// GroupID, DeviceID and chindex select the output channel that every accessor reads; the
        /// DSP send calls also receive this header.
        /// </summary>
        public SyvoRio.lib.kStruct.tag_module_header modData;
        /// <summary>
        /// Lists the extra output channel indexes that each accessor setter also writes. It must be
        /// non-null before any setter runs, so UpdateLimit(int[], ...) should be called first.
        /// </summary>
        public int[] chLink;
        public delegate void LimitEvent(int[] chl, SyvoRio.lib.kStruct.Limiter_Param_Type type);
        /// <summary>
        /// Raised after a knob or the bypass button changes a value, with chLink and the parameter
        /// type, so a listener can refresh other views of the same channels.
        /// </summary>
        public event LimitEvent evnDataChange;
        /// <summary>
        /// True only while UpdateLimit loads the knobs; the knob handlers return early during that
        /// time, so loading values does not write them back or send them.
        /// </summary>
        public bool RESupdate = false;
        private static readonly DependencyProperty LangProperty = DependencyProperty.Register("Lang", typeof(SyvoRio.lib.LangType), typeof(RmsLimiter),
            new FrameworkPropertyMetadata(SyvoRio.lib.LangType.English, FrameworkPropertyMetadataOptions.AffectsRender, onLangChange));

        public SyvoRio.lib.LangType Lang
        {
            get { return (SyvoRio.lib.LangType)GetValue(LangProperty); }
            set { SetValue(LangProperty, value); }
        }

        /// <summary>
        /// The Lang setter does not refresh the header itself, so the refresh is done here, where
        /// changes made through bindings or styles also arrive.
        /// </summary>
        private static void onLangChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            RmsLimiter s = obj as RmsLimiter;
            if (s != null)
            {
                s.Lang = (SyvoRio.lib.LangType)args.NewValue;
                s.UpdateLang();
            }
        }

        /// <summary>
        /// A language other than English or Thai leaves the header text as it was.
        /// </summary>
        private void UpdateLang()
        {
            if (Lang == LangType.English) { txtHeader.Text = "RMS Limiter"; }
            else if (LangType.Thai == Lang) { txtHeader.Text = "RMS ลิมิเตอร์"; }

        }

        private static readonly DependencyProperty BypassButtonProperty = DependencyProperty.Register("RMSBypassButton", typeof(bool), typeof(RmsLimiter),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, onBypassButtonChange));

        /// <summary>
        /// Hidden keeps the button's layout space, so the other controls do not move when it is
        /// hidden.
        /// </summary>
        public bool BypassButton
        {
            get { return (bool)GetValue(BypassButtonProperty); }
            set
            {
                SetValue(BypassButtonProperty, value);
                if (value == true)
                    cmdBypass.Visibility = Visibility.Visible;
                else
                    cmdBypass.Visibility = Visibility.Hidden;
            }
        }

        private static void onBypassButtonChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            RmsLimiter s = obj as RmsLimiter;
            if (s != null)
            {
                s.BypassButton = (bool)args.NewValue;
            }
        }

        /// <summary>
        /// Each accessor reads only the primary channel's field. Its setter writes that channel and
        /// then the same field on every chLink channel, in the group record when GroupID is above
        /// zero and in the device record otherwise.
        /// </summary>
        byte rmsBypass
        {
            get
            {
                if (modData.GroupID > 0)
                { return SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.bypass; }
                else
                { return SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.bypass; }
            }
            set
            {
                if (modData.GroupID > 0)
                { SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.bypass = value; }
                else
                { SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.bypass = value; }
                // For example, with chindex 0 and chLink {1, 2}, setting the threshold to -6
                // stores -6 on output channels 0, 1 and 2.
                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        { SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].rms_limit.bypass = value; }
                        else
                        { SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].rms_limit.bypass = value; }
                    }
                }
            }
        }
        short rmsThresh
        {
            get
            {
                if (modData.GroupID > 0)
                { return SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.threshold; }
                else
                { return SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.threshold; }
            }
            set
            {
                if (modData.GroupID > 0)
                { SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.threshold = value; }
                else
                { SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.threshold = value; }
                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        { SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].rms_limit.threshold = value; }
                        else
                        { SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].rms_limit.threshold = value; }
                    }
                }
            }
        }
        ushort rmsTC
        {
            get
            {
                if (modData.GroupID > 0)
                { return SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.rms_tc; }
                else
                { return SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.rms_tc; }
            }
            set
            {
                if (modData.GroupID > 0)
                { SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.rms_tc = value; }
                else
                { SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.rms_tc = value; }
                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        { SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].rms_limit.rms_tc = value; }
                        else
                        { SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].rms_limit.rms_tc = value; }
                    }
                }
            }
        }
        ushort rmsDecay
        {
            get
            {
                if (modData.GroupID > 0)
                { return SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.decay; }
                else
                { return SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.decay; }
            }
            set
            {
                if (modData.GroupID > 0)
                { SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.decay = value; }
                else
                { SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.decay = value; }
                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        { SyvoRio.lib.ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].rms_limit.decay = value; }
                        else
                        { SyvoRio.lib.DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].rms_limit.decay = value; }
                    }
                }
            }
        }
        public RmsLimiter()
        {
            InitializeComponent();
            // Sets the header before any Lang change arrives, because the English default never
            // fires the change callback.
            UpdateLang();
            // Knob ranges: threshold -30 to 24, TC 1 to 500, decay 5 to 23.
            knbThld.MinimumValue = -30;
            knbThld.MaximumValue = 24;
            knbTC.MinimumValue = 1;
            knbTC.MaximumValue = 500;
            knbDecay.MinimumValue = 5;
            knbDecay.MaximumValue = 23;
            tmrThresh.Tick += new System.EventHandler(SendThresh);
            tmrTC.Tick += new System.EventHandler(SendTC);
            tmrDecay.Tick += new System.EventHandler(SendDecay);
            // All three timers share the FloodTime interval, and each parameter has its own timer,
            // so pending sends for different parameters do not delay one another.
            tmrThresh.Interval = ConfigService.FloodTime;
            tmrTC.Interval = ConfigService.FloodTime;
            tmrDecay.Interval = ConfigService.FloodTime;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so these timers already exist when
        /// the constructor attaches their Tick handlers.
        /// </summary>
        System.Windows.Threading.DispatcherTimer tmrThresh = new System.Windows.Threading.DispatcherTimer();
        System.Windows.Threading.DispatcherTimer tmrTC = new System.Windows.Threading.DispatcherTimer();
        System.Windows.Threading.DispatcherTimer tmrDecay = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Stores the link list first, because the accessors read during the load and any later
        /// setter iterate over chLink.
        /// </summary>
        public void UpdateLimit(int[] chli, SyvoRio.lib.kStruct.Limiter_Param_Type limType)
        {
            chLink = chli;
            UpdateLimit(limType);
        }

        public void UpdateLimit(SyvoRio.lib.kStruct.Limiter_Param_Type limType)
        {
            // Must be set before any knob Value is assigned and cleared at the end, or the
            // handlers would write the loaded values back to the store and send them again.
            RESupdate = true;
            switch (limType)
            {
                // OnOff reloads every parameter just as AllPara does. A type with no matching case
                // changes nothing.
                case kStruct.Limiter_Param_Type.AllPara:
                case kStruct.Limiter_Param_Type.OnOff:
                    knbThld.Value = rmsThresh;
                    knbTC.Value = rmsTC;
                    knbDecay.Value = rmsDecay;
                    txtThld.Text = knbThld.Value.ToString();
                    txtHold.Text = rmsTC.ToString();
                    txtRel.Text = rmsDecay.ToString();
                    if (rmsBypass == 0x00) { cmdBypass.Tag = "eq_off_small"; }
                    else { cmdBypass.Tag = "eq_on_small"; }
                    break;
                case kStruct.Limiter_Param_Type.ByPass:
                    if (rmsBypass == 0x00) { cmdBypass.Tag = "eq_off_small"; }
                    else { cmdBypass.Tag = "eq_on_small"; }
                    break;
                case kStruct.Limiter_Param_Type.Threshold:
                    knbThld.Value = rmsThresh;
                    txtThld.Text = rmsThresh.ToString();
                    break;
                case kStruct.Limiter_Param_Type.TC:
                    knbTC.Value = rmsTC;
                    txtHold.Text = rmsTC.ToString();
                    break;
                case kStruct.Limiter_Param_Type.Decay:
                    knbDecay.Value = rmsDecay;
                    txtRel.Text = rmsDecay.ToString();
                    break;
            }
            RESupdate = false;
        }

        /// <summary>
        /// Only modData and the parameter type are passed, so the value sent must already be in the
        /// store, which the knob handler wrote before starting this timer.
        /// </summary>
        private void SendThresh(object sender, EventArgs e)
        {
            tmrThresh.Stop();
            ManageDSP.OUTPUT_LIMIT(modData, SyvoRio.lib.kStruct.Limiter_Param_Type.Threshold);
        }

        private void SendTC(object sender, EventArgs e)
        {
            tmrTC.Stop();
            ManageDSP.OUTPUT_LIMIT(modData, SyvoRio.lib.kStruct.Limiter_Param_Type.TC);
        }

        private void SendDecay(object sender, EventArgs e)
        {
            tmrDecay.Stop();
            ManageDSP.OUTPUT_LIMIT(modData, SyvoRio.lib.kStruct.Limiter_Param_Type.Decay);
        }

        private void knbThld_evnValueChange(int DeviceID, double Value)
        {
            if (RESupdate) { return; }
            // The comparison uses the truncated knob value, so a move from 12.0 to 12.7 matches a
            // stored 12 and causes no write, event or send.
            if (rmsThresh != (short)knbThld.Value)
            {
                rmsThresh = (short)knbThld.Value;
                txtThld.Text = knbThld.Value.ToString();
                // The event is raised before the send, so listeners see the updated store whether
                // or not the send is delayed.
                if (evnDataChange != null) { evnDataChange(chLink, kStruct.Limiter_Param_Type.Threshold); }
                // With flood time on, the first change starts the timer and later changes only
                // update the store. The tick then sends whatever the store holds. With flood time
                // off, every change is sent at once.
                if (kStruct.isFloodTime)
                {
                    if (!tmrThresh.IsEnabled)
                    {
                        tmrThresh.Start();
                    }
                }
                else
                {
                    ManageDSP.OUTPUT_LIMIT(modData, SyvoRio.lib.kStruct.Limiter_Param_Type.Threshold);
                }
            }
        }

        private void knbTC_evnValueChange(int DeviceID, double Value)
        {
            if (RESupdate) { return; }
            if (rmsTC != (ushort)knbTC.Value)
            {
                rmsTC = (ushort)knbTC.Value;
                txtHold.Text = knbTC.Value.ToString();
                if (evnDataChange != null) { evnDataChange(chLink, kStruct.Limiter_Param_Type.TC); }
                if (kStruct.isFloodTime)
                {
                    if (!tmrTC.IsEnabled)
                    {
                        tmrTC.Start();
                    }
                }
                else
                {
                    ManageDSP.OUTPUT_LIMIT(modData, SyvoRio.lib.kStruct.Limiter_Param_Type.TC);
                }
            }
        }

        private void knbDecay_evnValueChange(int DeviceID, double Value)
        {
            if (RESupdate) { return; }
            // Same sequence as the threshold handler, using the decay field, knob and timer.
            if (rmsDecay != (ushort)knbDecay.Value)
            {
                rmsDecay = (ushort)knbDecay.Value;
                txtRel.Text = knbDecay.Value.ToString();
                if (evnDataChange != null) { evnDataChange(chLink, kStruct.Limiter_Param_Type.Decay); }
                if (kStruct.isFloodTime)
                {
                    if (!tmrDecay.IsEnabled)
                    {
                        tmrDecay.Start();
                    }
                }
                else
                {
                    ManageDSP.OUTPUT_LIMIT(modData, SyvoRio.lib.kStruct.Limiter_Param_Type.Decay);
                }
            }
        }

        /// <summary>
        /// The bypass send runs first, and the tag is then set from the bypass byte the call leaves
        /// in the store. Unlike the knob handlers, this handler does not check RESupdate.
        /// </summary>
        private void cmdBypass_Click(object sender, RoutedEventArgs e)
        {
            ManageDSP.OUTPUT_LIMIT(modData, SyvoRio.lib.kStruct.Limiter_Param_Type.ByPass);
            if (rmsBypass == 0x00) { cmdBypass.Tag = "eq_off_small"; }
            else { cmdBypass.Tag = "eq_on_small"; }
            // Listeners are told last, after the send and the button refresh.
            if (evnDataChange != null) { evnDataChange(chLink, kStruct.Limiter_Param_Type.ByPass); }
        }
    }
}
