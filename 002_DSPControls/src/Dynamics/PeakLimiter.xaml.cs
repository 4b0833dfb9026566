/*
 * A WPF control that edits one output channel's peak-limiter settings (threshold, hold,
 * decay/release and bypass) in a shared in-memory store and sends each change to the DSP through
 * ManageDSP.OUTPUT_LIMIT. Private accessors choose between the group store and the device store
 * using modData, and their setters copy each written value to every channel listed in chLink. Knob
 * handlers write to the store, raise evnDataChange, and then either send at once or wait for a
 * per-parameter timer. UpdateLimit goes the other way, copying stored values into the knobs and
 * text boxes while RESupdate holds back the knob handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;

namespace DSP.Controls.Dynamics
{
    /// <summary>
    /// Peak Limiter widget: threshold, hold, release control plus bypass.
    /// </summary>
    public partial class PeakLimiter : UserControl, IComponentConnector
    {
        /// <summary>
        /// Identifies where this channel's data lives: GroupID above zero selects
        /// ManageGroup.arrGroupDevice, otherwise DeviceID selects DSPdata.arrDevice, and chindex
        /// picks the output within either one. The same header is passed to every OUTPUT_LIMIT
        /// call.
        /// </summary>
        public SyvoRio.lib.kStruct.tag_module_header modData;
        /// <summary>
        /// Extra output indexes that get the same values as chindex on every setter write; it is
        /// also passed to evnDataChange listeners. It is dereferenced without a null check, so it
        /// must be assigned before any setter runs.
        /// </summary>
        public int[] chLink;
        /// <summary>
        /// Set to true only for the duration of UpdateLimit so the knob value-change handlers
        /// return early and do not write the displayed values back or resend them.
        /// </summary>
        public bool RESupdate;

        /// <summary>
        /// Raised after a user edit has been written to the store, with the linked channel list and
        /// the parameter that changed.
        /// </summary>
        public delegate void LimitEvent(int[] chl, Limiter_Param_Type type);
        public event LimitEvent evnDataChange;

        // ─── Language ────────────────────────────────────────────────
        public LangType Lang
        {
            get { return (LangType)GetValue(LangProperty); }
            set { SetValue(LangProperty, value); }
        }

        private static readonly DependencyProperty LangProperty =
            DependencyProperty.Register("Lang", typeof(LangType), typeof(PeakLimiter),
                new FrameworkPropertyMetadata(LangType.ENG, FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(onLangChange)));

        /// <summary>
        /// Runs when Lang changes and refreshes the header text for the new language.
        /// </summary>
        private static void onLangChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            PeakLimiter ctrl = obj as PeakLimiter;
            if (ctrl != null) { ctrl.Lang = (LangType)args.NewValue; ctrl.UpdateLang(); }
        }

        private void UpdateLang()
        {
            // Only ENG and THAI set text; any other LangType leaves the header as it was.
            if (Lang == LangType.ENG) { txtHeader.Text = "Peak Limiter"; }
            else if (Lang == LangType.THAI) { txtHeader.Text = "พีค ลิมิเตอร์"; }
        }

        // ─── Bypass-button visibility ────────────────────────────────
        public bool BypassButton
        {
            get { return (bool)GetValue(BypassButtonProperty); }
            set
            {
                SetValue(BypassButtonProperty, value);
                // Hidden, not Collapsed, so the button keeps its layout space when not shown.
                if (value) cmdBypass.Visibility = Visibility.Visible;
                else cmdBypass.Visibility = Visibility.Hidden;
            }
        }

        private static readonly DependencyProperty BypassButtonProperty =
            DependencyProperty.Register("PeakBypassButton", typeof(bool), typeof(PeakLimiter),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(onBypassButtonChange)));

        /// <summary>
        /// Forwards a dependency-property change through the CLR setter so the button's Visibility
        /// follows the value.
        /// </summary>
        private static void onBypassButtonChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            PeakLimiter ctrl = obj as PeakLimiter;
            if (ctrl != null) ctrl.BypassButton = (bool)args.NewValue;
        }

        // ─── Effective-state accessors ──────────────────────────────
        private byte peakBypass
        {
            get
            {
                // All four accessors use the same rule: a positive GroupID reads from and writes
                // to the group store, and anything else uses the device store.
                if (modData.GroupID > 0)
                    return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.bypass;
                return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.bypass;
            }
            set
            {
                if (modData.GroupID > 0)
                {
                    ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.bypass = value;
                    // With rmsLink on, the RMS limiter's bypass is given the same value, so peak
                    // and RMS are switched together.
                    if (rmsLink) ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.bypass = value;
                }
                else
                {
                    DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.bypass = value;
                    if (rmsLink) DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.bypass = value;
                }
                // An empty link list means only chindex is written; the loop below would do
                // nothing anyway.
                if (chLink.Length == 0) return;
                // Each linked index is written in the same store that was chosen for chindex,
                // including the RMS bypass when rmsLink is on.
                foreach (int index in chLink)
                {
                    if (modData.GroupID > 0)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[index].peak_limit.bypass = value;
                        if (rmsLink) ManageGroup.arrGroupDevice[modData.GroupID].OutputData[index].rms_limit.bypass = value;
                    }
                    else
                    {
                        DSPdata.arrDevice[modData.DeviceID].OutputData[index].peak_limit.bypass = value;
                        if (rmsLink) DSPdata.arrDevice[modData.DeviceID].OutputData[index].rms_limit.bypass = value;
                    }
                }
            }
        }

        private short peakThresh
        {
            get
            {
                if (modData.GroupID > 0)
                    return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.threshold;
                return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.threshold;
            }
            set
            {
                if (modData.GroupID > 0)
                    ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.threshold = value;
                else
                    DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.threshold = value;
                if (chLink.Length == 0) return;
                foreach (int index in chLink)
                {
                    if (modData.GroupID > 0)
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[index].peak_limit.threshold = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[index].peak_limit.threshold = value;
                }
            }
        }

        private ushort peakHold
        {
            get
            {
                if (modData.GroupID > 0)
                    return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.hold;
                return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.hold;
            }
            set
            {
                if (modData.GroupID > 0)
                    ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.hold = value;
                else
                    DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.hold = value;
                if (chLink.Length == 0) return;
                foreach (int index in chLink)
                {
                    if (modData.GroupID > 0)
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[index].peak_limit.hold = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[index].peak_limit.hold = value;
                }
            }
        }

        private ushort peakDecay
        {
            get
            {
                if (modData.GroupID > 0)
                    return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.decay;
                return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.decay;
            }
            set
            {
                if (modData.GroupID > 0)
                    ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.decay = value;
                else
                    DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.decay = value;
                if (chLink.Length == 0) return;
                foreach (int index in chLink)
                {
                    if (modData.GroupID > 0)
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[index].peak_limit.decay = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[index].peak_limit.decay = value;
                }
            }
        }

        // ─── Pairing switch with RMS Limiter ────────────────────────
        // When true, bypass changes also reach the RMS limiter.
        public bool rmsLink = true;

        // ─── Per-control flood-time debounce timers ─────────────────
        // One timer per control so dragging threshold doesn't cancel a
        // still-pending hold/decay update.
        private DispatcherTimer tmrThresh = new DispatcherTimer();
        private DispatcherTimer tmrHold = new DispatcherTimer();
        private DispatcherTimer tmrRel = new DispatcherTimer();

        public PeakLimiter()
        {
            InitializeComponent();
            UpdateLang();

            // Knob ranges: threshold -30 to 24, hold 0 to 202, release 5 to 1000. Threshold is
            // stored as short; hold and decay are stored as ushort.
            knbThld.MinimumValue = -30; knbThld.MaximumValue = 24;
            knbHold.MinimumValue = 0; knbHold.MaximumValue = 202;
            knbRel.MinimumValue = 5; knbRel.MaximumValue = 1000;

            tmrThresh.Tick += new System.EventHandler(tckThresh);
            tmrHold.Tick += new System.EventHandler(tckHold);
            tmrRel.Tick += new System.EventHandler(tckRel);

            // All three timers share ConfigService.FloodTime, which is the delay between the first
            // change in a burst and the send.
            tmrThresh.Interval = ConfigService.FloodTime;
            tmrHold.Interval = ConfigService.FloodTime;
            tmrRel.Interval = ConfigService.FloodTime;
        }

        /// <summary>
        /// Replaces the linked channel list before refreshing, so later edits and events use the
        /// new links.
        /// </summary>
        public void UpdateLimit(int[] chli, Limiter_Param_Type limType)
        {
            chLink = chli; UpdateLimit(limType);
        }

        public void UpdateLimit(Limiter_Param_Type limType)
        {
            // Setting knob values below can trigger their value-change events; this flag makes
            // those handlers return, so a refresh never writes back to the store or sends to the
            // DSP.
            RESupdate = true;
            switch (limType)
            {
                // ALL falls through to PEAK, and both refresh every peak field and the bypass tag.
                // Parameter types not listed here change nothing.
                case Limiter_Param_Type.ALL:
                case Limiter_Param_Type.PEAK:
                    knbThld.Value = peakThresh;
                    knbHold.Value = peakHold;
                    knbRel.Value = peakDecay;
                    txtThld.Text = peakThresh.ToString();
                    txtHold.Text = peakHold.ToString();
                    txtRel.Text = peakDecay.ToString();
                    // The button's Tag is chosen from the bypass byte: zero gives "eq_off_small"
                    // and any other value gives "eq_on_small".
                    if (peakBypass == 0) cmdBypass.Tag = "eq_off_small";
                    else cmdBypass.Tag = "eq_on_small";
                    break;
                case Limiter_Param_Type.PEAK_BYPASS:
                    if (peakBypass == 0) cmdBypass.Tag = "eq_off_small";
                    else cmdBypass.Tag = "eq_on_small";
                    break;
                case Limiter_Param_Type.PEAK_THRESH:
                    knbThld.Value = peakThresh;
                    txtThld.Text = peakThresh.ToString();
                    break;
                case Limiter_Param_Type.PEAK_HOLD:
                    knbHold.Value = peakHold;
                    txtHold.Text = peakHold.ToString();
                    break;
                case Limiter_Param_Type.PEAK_DECAY:
                    knbRel.Value = peakDecay;
                    txtRel.Text = peakDecay.ToString();
                    break;
            }
            RESupdate = false;
        }

        /// <summary>
        /// Copies the current knob values into the text boxes without reading the store.
        /// </summary>
        public void UpdateTxt()
        {
            txtThld.Text = knbThld.Value.ToString();
            txtHold.Text = knbHold.Value.ToString();
            txtRel.Text = knbRel.Value.ToString();
        }

        // ─── Debounce tick handlers ──────────────────────────────────
        private void tckThresh(object sender, System.EventArgs e)
        {
            // Stopping first makes each tick send only once. Because the send reads the store at
            // tick time, it carries the latest value even if several knob changes happened while
            // the timer was waiting.
            tmrThresh.Stop();
            ManageDSP.OUTPUT_LIMIT(modData, Limiter_Param_Type.PEAK_THRESH);
        }
        private void tckHold(object sender, System.EventArgs e)
        {
            tmrHold.Stop();
            ManageDSP.OUTPUT_LIMIT(modData, Limiter_Param_Type.PEAK_HOLD);
        }
        private void tckRel(object sender, System.EventArgs e)
        {
            tmrRel.Stop();
            ManageDSP.OUTPUT_LIMIT(modData, Limiter_Param_Type.PEAK_DECAY);
        }

        // ─── Knob / button events ────────────────────────────────────
        private void knbThld_evnValueChange(int DeviceID, double Value)
        {
            // Ignores changes that UpdateLimit makes to the knob.
            if (RESupdate) return;
            // The cast truncates toward zero (3.7 becomes 3, -2.5 becomes -2), so small knob moves
            // that land on the same stored integer cause no write or send.
            if (peakThresh != (short)knbThld.Value)
            {
                peakThresh = (short)knbThld.Value;
                txtThld.Text = knbThld.Value.ToString();
                if (evnDataChange != null) evnDataChange(chLink, Limiter_Param_Type.PEAK_THRESH);
                // When isFloodTime is true, the first change starts the timer and later changes
                // only update the store until the tick sends them. When it is false, every change
                // is sent immediately.
                if (isFloodTime)
                {
                    if (!tmrThresh.IsEnabled) tmrThresh.Start();
                }
                else
                {
                    ManageDSP.OUTPUT_LIMIT(modData, Limiter_Param_Type.PEAK_THRESH);
                }
            }
        }

        private void knbHold_evnValueChange(int DeviceID, double Value)
        {
            if (RESupdate) return;
            // ushort cast of a 0 to 202 knob value; a fractional value such as 12.9 is stored as
            // 12.
            if (peakHold != (ushort)knbHold.Value)
            {
                peakHold = (ushort)knbHold.Value;
                txtHold.Text = knbHold.Value.ToString();
                if (evnDataChange != null) evnDataChange(chLink, Limiter_Param_Type.PEAK_HOLD);
                if (isFloodTime)
                {
                    if (!tmrHold.IsEnabled) tmrHold.Start();
                }
                else
                {
                    ManageDSP.OUTPUT_LIMIT(modData, Limiter_Param_Type.PEAK_HOLD);
                }
            }
        }

        private void knbRel_evnValueChange(int DeviceID, double Value)
        {
            if (RESupdate) return;
            // Release is kept in the decay field and sent as PEAK_DECAY. The knob's minimum of 5
            // keeps it away from zero.
            if (peakDecay != (ushort)knbRel.Value)
            {
                peakDecay = (ushort)knbRel.Value;
                txtRel.Text = knbRel.Value.ToString();
                if (evnDataChange != null) evnDataChange(chLink, Limiter_Param_Type.PEAK_DECAY);
                if (isFloodTime)
                {
                    if (!tmrRel.IsEnabled) tmrRel.Start();
                }
                else
                {
                    ManageDSP.OUTPUT_LIMIT(modData, Limiter_Param_Type.PEAK_DECAY);
                }
            }
        }

        /// <summary>
        /// Bypass is not delayed by a timer: each click toggles the value and sends it at once.
        /// </summary>
        private void cmdBypass_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between 0 and 1; any nonzero stored value becomes 0. The setter also updates
            // linked channels and, when rmsLink is on, the RMS bypass.
            if (peakBypass == 0) peakBypass = 1; else peakBypass = 0;
            ManageDSP.OUTPUT_LIMIT(modData, Limiter_Param_Type.PEAK_ONOFF);
            // The tag is recalculated from the stored value after the send, using the same rule as
            // UpdateLimit.
            if (peakBypass == 0) cmdBypass.Tag = "eq_off_small";
            else cmdBypass.Tag = "eq_on_small";
            // The setter has already changed the RMS bypass in the store when rmsLink is on, so it
            // is sent here as a separate parameter.
            if (rmsLink) ManageDSP.OUTPUT_LIMIT(modData, Limiter_Param_Type.RMS_BYPASS);
            // Listeners are notified after both sends, with the same chLink list used for the
            // writes.
            if (evnDataChange != null) evnDataChange(chLink, Limiter_Param_Type.PEAK_BYPASS);
        }
    }
}
