/*
 * Holds the peak and RMS limiter settings of one channel for a bound view and forwards edits to
 * the hardware. Each value is read from and written into a shared store: the group table in
 * ManageGroup when the header's GroupID is above zero, otherwise the device table in DSPdata.
 * Every write is also copied to the linked channels returned by ManageDSP.GetChannelLink. A setter
 * that changes a value caches it and marks it pending through SendData. A Threading.Timer then
 * calls tmrTick, which sends at most one pending parameter per tick through
 * ManageDSP.OUTPUT_LIMIT, disposes itself after a run of idle ticks, and is started again by
 * SendData on the next change.
 */
using System.ComponentModel;
using System.Threading;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib.ViewModels;

/// <summary>
/// Parameter getters re-read the shared store on each call and overwrite the matching _val field,
/// so each _val field holds the last value read or set; that cached value is what tmrTick sends.
/// </summary>
public class Limiter_DATA : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Setters raise this for the _str text names, while INC, DEC and UpdateData raise it for the
    /// numeric names.
    /// </summary>
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Selects the channel. GroupID chooses the group or device store, DeviceID the device, chindex
    /// the channel, and IOside the side that decides the limiter type. The parameterless
    /// constructor keeps this header built from zero.
    /// </summary>
    private kStruct.tag_module_header modData = new((byte)0);
    /// <summary>
    /// Channel indexes that receive a copy of every value written for chindex; when it is empty,
    /// only chindex is written.
    /// </summary>
    public int[] chLink = [];
    /// <summary>
    /// When true, the peak release range comes from the model table; when false it is fixed at 0 to
    /// 100. The header constructor sets it to true.
    /// </summary>
    public bool NewSession;
    private short peakThresh_val = -30;
    private ushort peakHold_val = 0;
    private ushort peakDecay_val = 5;
    /// <summary>
    /// Last bypass byte read by PeakBypassToggle or RmsBypassToggle; their setters send only when
    /// the requested state differs from it.
    /// </summary>
    private byte PeakBypass_val = 0;
    private byte RmsBypass_val = 0;

    private short rmsThresh_val = -30;
    private ushort rmsTC_val = 1;
    private ushort rmsDecay_val = 5;
    /// <summary>
    /// Both are set only in the header constructor, for BLUE_ART devices. Together they override
    /// the output peak limiter type in PeakLimitType.
    /// </summary>
    private bool isDstack = false;
    private bool isEXTamp = false;
    /// <summary>
    /// Set while a tick is sending that parameter; see tmrTick.
    /// </summary>
    private bool sndPeakThresh, sndPeakHold, sndPeakDecay;
    private bool sndRMSthresh, sndRMStc, sndRMSdecay;
    /// <summary>
    /// Periodic timer that drains pending sends; SendData replaces it whenever tmrCount is 0.
    /// </summary>
    private System.Threading.Timer TickTimmer;
    /// <summary>
    /// Number of changes to each parameter since its last send. A nonzero count marks the parameter
    /// pending, and several changes collapse into one send of the latest cached value: five INC
    /// calls on the threshold within one period give a count of 5 but only one send.
    /// </summary>
    private int PeakThreshCount, PeakHoldCount, PeakDecayCount;
    private int RMSthreshCount, RMStcCount, RMSdecayCount;
    /// <summary>
    /// Counts idle ticks. SendData treats 0 as no timer running. Sends do not reset it, so a timer
    /// stops after about 300 idle ticks counted from its start, even across separate bursts of
    /// edits.
    /// </summary>
    private int tmrCount = 0;

    /// <summary>
    /// Raw peak bypass byte of chindex. The setter writes the store and every linked channel but
    /// sends nothing to the hardware; LimiterBypass sends separately after setting it.
    /// </summary>
    public byte PeakLimitBypass
    {
        get => modData.GroupID > 0 ? ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.bypass : DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.bypass;
        set
        {
            if (modData.GroupID > 0)
                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.bypass = value;
            else
                DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.bypass = value;

            if (chLink.Length > 0)
            {
                for (int i = 0; i < chLink.Length; i++)
                {
                    if (modData.GroupID > 0)
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].peak_limit.bypass = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].peak_limit.bypass = value;
                }
            }
        }
    }
    /// <summary>
    /// Same as PeakLimitBypass, for the RMS limiter's bypass byte.
    /// </summary>
    public byte RMSLimitBypass
    {
        get => modData.GroupID > 0 ? ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.bypass : DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.bypass;
        set
        {
            if (modData.GroupID > 0)
                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.bypass = value;
            else
                DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.bypass = value;

            if (chLink.Length > 0)
            {
                for (int i = 0; i < chLink.Length; i++)
                {
                    if (modData.GroupID > 0)
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].rms_limit.bypass = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].rms_limit.bypass = value;
                }
            }
        }
    }

    /// <summary>
    /// The input side reads the model's Input_limit_peak. On the output side, a grouped header
    /// reads the group model. An ungrouped BLUE_ART channel gets AMP_LIMIT below the external-amp
    /// boundary and DSP_LIMIT from it on, and any other device reads its own model. The byte value
    /// of the result indexes kStruct.Peak_Model for the ranges below.
    /// </summary>
    public LimiterFormat PeakLimitType
    {
        get
        {
            return modData.IOside == kStruct.IO_Edge.EDGE_INPUT
                ? modData.GroupID > 0
                    ? ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Input_limit_peak
                    : DSPdata.arrDevice[modData.DeviceID].ModelData.Input_limit_peak
                : modData.GroupID > 0
                    ? ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Output_limit_peak
                    : isDstack
                        ? isEXTamp ? LimiterFormat.DSP_LIMIT : LimiterFormat.AMP_LIMIT
                        : DSPdata.arrDevice[modData.DeviceID].ModelData.Output_limit_peak;
        }
    }
    /// <summary>
    /// Chosen by side and group the same way as PeakLimitType but without the BLUE_ART override;
    /// its byte value indexes kStruct.RMS_Model.
    /// </summary>
    public LimiterFormat RMSlimitType
    {
        get
        {
            return modData.IOside == kStruct.IO_Edge.EDGE_INPUT
                ? modData.GroupID > 0
                    ? ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Input_limit_rms
                    : DSPdata.arrDevice[modData.DeviceID].ModelData.Input_limit_rms
                : modData.GroupID > 0
                    ? ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Output_limit_rms
                    : DSPdata.arrDevice[modData.DeviceID].ModelData.Output_limit_rms;
        }
    }
    /// <summary>
    /// The getter returns -30 when the peak type byte is 0; otherwise it returns the stored
    /// threshold. The stored value always comes from OutputData[chindex], for either IOside.
    /// </summary>
    public short peakThresh
    {
        get
        {
            peakThresh_val = (byte)PeakLimitType == 00 ? (short)-30 : modData.GroupID > 0 ? ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.threshold : DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.threshold;
            return peakThresh_val;
        }
        set
        {
            if (modData.GroupID > 0)
                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.threshold = value;
            else
                DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.threshold = value;

            if (chLink.Length > 0)
            {
                for (int i = 0; i < chLink.Length; i++)
                {
                    if (modData.GroupID > 0)
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].peak_limit.threshold = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].peak_limit.threshold = value;
                }
            }
            // The store and links are written before this test, so the store always takes the
            // value. A send and the text notice happen only when the value differs from the cache:
            // with a cached -30, setting -29 raises PeakThreshCount, and tmrTick later sends -29.
            if (value != peakThresh_val) { peakThresh_val = value; SendData(kStruct.Limiter_Param_Type.PEAK_ThreshHold); OnPropertyChanged("peakThresh_str"); }
        }
    }
    /// <summary>
    /// The getter returns 0 when the peak type byte is 0; the setter follows the same store, link
    /// and send pattern as peakThresh.
    /// </summary>
    public ushort peakHold
    {
        get
        {
            peakHold_val = (byte)PeakLimitType == 00 ? (ushort)0 : modData.GroupID > 0 ? ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.hold : DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.hold;
            return peakHold_val;
        }
        set
        {
            if (modData.GroupID > 0)
                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.hold = value;
            else
                DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.hold = value;

            if (chLink.Length > 0)
            {
                for (int i = 0; i < chLink.Length; i++)
                {
                    if (modData.GroupID > 0)
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].peak_limit.hold = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].peak_limit.hold = value;
                }
            }
            if (peakHold_val != value) { peakHold_val = value; SendData(kStruct.Limiter_Param_Type.PEAK_Hold); OnPropertyChanged("peakHold_str"); }
        }
    }
    /// <summary>
    /// For type 0 the getter returns PeakRelMin. Any value above PeakRelMax is clamped in the
    /// result and the cache but not in the store: with NewSession false, a stored 120 reads as 100.
    /// </summary>
    public ushort peakDecay
    {
        get
        {
            peakDecay_val = (byte)PeakLimitType == 00 ? PeakRelMin : modData.GroupID > 0 ? ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.decay : DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.decay;
            if (peakDecay_val > PeakRelMax) peakDecay_val = PeakRelMax;
            return peakDecay_val;
        }
        set
        {
            if (modData.GroupID > 0)
                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.decay = value;
            else
                DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.decay = value;

            if (chLink.Length > 0)
            {
                for (int i = 0; i < chLink.Length; i++)
                {
                    if (modData.GroupID > 0)
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].peak_limit.decay = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].peak_limit.decay = value;
                }
            }
            if (peakDecay_val != value) { peakDecay_val = value; SendData(kStruct.Limiter_Param_Type.PEAK_Decay); OnPropertyChanged("peakDecay_str"); }
        }
    }
    /// <summary>
    /// The getter returns -30 when the RMS type byte is 0.
    /// </summary>
    public short rmsThresh
    {
        get
        {
            rmsThresh_val = (byte)RMSlimitType == 00 ? (short)-30 : modData.GroupID > 0 ? ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.threshold : DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.threshold;
            return rmsThresh_val;
        }
        set
        {
            if (modData.GroupID > 0)
                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.threshold = value;
            else
                DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.threshold = value;

            if (chLink.Length > 0)
            {
                for (int i = 0; i < chLink.Length; i++)
                {
                    if (modData.GroupID > 0)
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].rms_limit.threshold = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].rms_limit.threshold = value;
                }
            }
            if (rmsThresh_val != value) { rmsThresh_val = value; SendData(kStruct.Limiter_Param_Type.RMS_ThreshHold); OnPropertyChanged("rmsThresh_str"); }
        }
    }
    /// <summary>
    /// The getter returns 1 when the RMS type byte is 0. INC and DEC step this value under
    /// Limiter_CMD.HOLD.
    /// </summary>
    public ushort rmsTC
    {
        get
        {
            rmsTC_val = (byte)RMSlimitType == 00 ? (ushort)1 : modData.GroupID > 0 ? ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.rms_tc : DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.rms_tc;
            return rmsTC_val;
        }
        set
        {
            if (modData.GroupID > 0)
                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.rms_tc = value;
            else
                DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.rms_tc = value;

            if (chLink.Length > 0)
            {
                for (int i = 0; i < chLink.Length; i++)
                {
                    if (modData.GroupID > 0)
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].rms_limit.rms_tc = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].rms_limit.rms_tc = value;
                }
            }
            if (rmsTC_val != value) { rmsTC_val = value; SendData(kStruct.Limiter_Param_Type.RMS_TC); OnPropertyChanged("rmsTC_str"); }
        }
    }
    /// <summary>
    /// The getter returns 5 when the RMS type byte is 0.
    /// </summary>
    public ushort rmsDecay
    {
        get
        {
            rmsDecay_val = (byte)RMSlimitType == 00 ? (ushort)5 : modData.GroupID > 0 ? ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.decay : DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.decay;
            return rmsDecay_val;
        }
        set
        {
            if (modData.GroupID > 0)
                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.decay = value;
            else
                DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.decay = value;

            if (chLink.Length > 0)
            {
                for (int i = 0; i < chLink.Length; i++)
                {
                    if (modData.GroupID > 0)
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].rms_limit.decay = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].rms_limit.decay = value;
                }
            }
            if (rmsDecay_val != value) { rmsDecay_val = value; SendData(kStruct.Limiter_Param_Type.RMS_Decay); OnPropertyChanged("rmsDecay_str"); }
        }
    }

    //.......................>[ MANAGE AMPLIFIER/DSP PEAK LIMITS ]
    public short PeakThreshMin { get { return (short)kStruct.Peak_Model[(byte)PeakLimitType].ThreshMin; } }
    /// <summary>
    /// Limits come from the model table row indexed by the current type byte. INC and DEC stay
    /// within them, but the setters themselves do not clamp.
    /// </summary>
    public ushort PeakThreshMax { get { return (ushort)kStruct.Peak_Model[(byte)PeakLimitType].ThreshMax; } }

    public ushort PeakHoldMin { get { return (ushort)kStruct.Peak_Model[(byte)PeakLimitType].HoldMin; } }
    public ushort PeakHoldMax { get { return (ushort)kStruct.Peak_Model[(byte)PeakLimitType].HoldMax; } }

    /// <summary>
    /// With NewSession false the release range is 0 to 100 for any type.
    /// </summary>
    public ushort PeakRelMin { get { return NewSession ? (ushort)kStruct.Peak_Model[(byte)PeakLimitType].RelMin : (ushort)0; } }
    public ushort PeakRelMax { get { return NewSession ? (ushort)kStruct.Peak_Model[(byte)PeakLimitType].RelMax : (ushort)100; } }

    public short RMSthreshMin { get { return (short)kStruct.RMS_Model[(byte)RMSlimitType].ThreshMin; } }
    public ushort RMSthreshMax { get { return (ushort)kStruct.RMS_Model[(byte)RMSlimitType].ThreshMax; } }

    public ushort RMStcMin { get { return (ushort)kStruct.RMS_Model[(byte)RMSlimitType].tcMin; } }
    public ushort RMStcMax { get { return (ushort)kStruct.RMS_Model[(byte)RMSlimitType].tcMax; } }

    public ushort RMSdecayMin { get { return (ushort)kStruct.RMS_Model[(byte)RMSlimitType].decayMin; } }
    public ushort RMSdecayMax { get { return (ushort)kStruct.RMS_Model[(byte)RMSlimitType].decayMax; } }

    //.............................>[ INFORM PROPERTY CHANGE ]
    public string peakThresh_str { get { return peakThresh.ToString(); } }
    /// <summary>
    /// For AMP_LIMIT the hold value is shown as a level name: 0 is Soft, 1 is Normal and any other
    /// value is Hard. Other types show the number.
    /// </summary>
    public string peakHold_str
    {
        get
        {
            if (PeakLimitType == LimiterFormat.AMP_LIMIT)
            {
                return peakHold == 0 ? "Soft" : peakHold == 1 ? "Normal" : "Hard";
            }
            else
            {
                return peakHold.ToString();
            }
        }
    }
    /// <summary>
    /// Uses the same level names as peakHold_str for AMP_LIMIT, applied to the decay value.
    /// </summary>
    public string peakDecay_str
    {
        get
        {
            if (PeakLimitType == LimiterFormat.AMP_LIMIT)
            {
                return peakDecay == 0 ? "Soft" : peakDecay == 1 ? "Normal" : "Hard";
            }
            else
            {
                return peakDecay.ToString();
            }
        }
    }
    public string rmsThresh_str { get { return rmsThresh.ToString(); } }
    public string rmsTC_str { get { return rmsTC.ToString(); } }
    public string rmsDecay_str { get { return rmsDecay.ToString(); } }

    /// <summary>
    /// True when either the peak or the RMS type byte is nonzero.
    /// </summary>
    public bool ShowLimiber { get { return ShowPeakLimiter || ShowRMSlimiter ? true : false; } }
    public bool ShowPeakLimiter { get { return (byte)PeakLimitType == 0 ? false : true; } }
    public bool ShowRMSlimiter { get { return (byte)RMSlimitType == 0 ? false : true; } }

    /// <summary>
    /// The getter refreshes PeakBypass_val from the store and reports any nonzero byte as true.
    /// When the value differs from that cache, the setter sends both the peak and RMS
    /// bypass-through commands with 1 or 0. It does not write the store, and until the getter has
    /// run the cache is 0, so setting false sends nothing.
    /// </summary>
    public bool PeakBypassToggle
    {
        get
        {
            PeakBypass_val = PeakLimitBypass;
            return PeakLimitBypass == 0 ? false : true;
        }
        set
        {
            byte val;
            if (value) val = 1; else val = 0;
            if (PeakBypass_val != val)
            {
                PeakBypass_val = val;
                ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.PEAK_Bypass_Thru, val);
                ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.RMS_Bypass_Thru, val);
            }
        }
    }
    /// <summary>
    /// Works like PeakBypassToggle but compares against RmsBypass_val; it also sends both the peak
    /// and the RMS command.
    /// </summary>
    public bool RmsBypassToggle
    {
        get
        {
            RmsBypass_val = RMSLimitBypass;
            return RMSLimitBypass == 0 ? false : true;
        }
        set
        {
            byte val;
            if (value) val = 1; else val = 0;
            if (RmsBypass_val != val)
            {
                RmsBypass_val = val;
                ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.PEAK_Bypass_Thru, val);
                ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.RMS_Bypass_Thru, val);
            }
        }
    }

    /// <summary>
    /// Re-raises notices for all six values and their text forms so bound views read the store
    /// again. The getters then refresh every cache.
    /// </summary>
    public void UpdateData()
    {
        OnPropertyChanged("peakThresh");
        OnPropertyChanged("peakThresh_str");
        OnPropertyChanged("peakHold");
        OnPropertyChanged("peakHold_str");
        OnPropertyChanged("peakDecay");
        OnPropertyChanged("peakDecay_str");
        OnPropertyChanged("rmsThresh");
        OnPropertyChanged("rmsThresh_str");
        OnPropertyChanged("rmsTC");
        OnPropertyChanged("rmsTC_str");
        OnPropertyChanged("rmsDecay");
        OnPropertyChanged("rmsDecay_str");
    }

    /// <summary>
    /// Enum view of the peak bypass byte. Setting it writes the store and the links only, with no
    /// send.
    /// </summary>
    public kBYPASS PeakBypass
    {
        get { return (kBYPASS)PeakLimitBypass; }
        set { PeakLimitBypass = (byte)value; }
    }

    /// <summary>
    /// Sends the PEAK_Bypass command with no value and changes no stored byte.
    /// </summary>
    public void SetBypassFlip()
    {
        ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.PEAK_Bypass);
    }

    /// <summary>
    /// Reads UNBYPASS when either byte is 1, else BYPASS. Setting UNBYPASS stores 1 in both bytes
    /// and their links; any value other than FLIP stores 0. Both of these cases then send the two
    /// bypass-through commands. FLIP stores nothing and sends PEAK_Bypass with RMS_Bypass_Thru.
    /// </summary>
    public kBYPASS LimiterBypass
    {
        get
        {
            return PeakLimitBypass == 1 || RMSLimitBypass == 1 ? kBYPASS.UNBYPASS : kBYPASS.BYPASS;
        }
        set
        {
            if (value == kBYPASS.UNBYPASS)
            {
                PeakLimitBypass = 1;
                RMSLimitBypass = 1;
                ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.PEAK_Bypass_Thru);
                ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.RMS_Bypass_Thru);
            }
            else if (value == kBYPASS.FLIP)
            {
                ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.PEAK_Bypass);
                ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.RMS_Bypass_Thru);
            }
            else
            {
                PeakLimitBypass = 0;
                RMSLimitBypass = 0;
                ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.PEAK_Bypass_Thru);
                ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.RMS_Bypass_Thru);
            }
        }
    }
    /// <summary>
    /// Steps one parameter up by one. PEAK targets the peak values and any other typ the RMS ones;
    /// HOLD maps to rmsTC on the RMS side and RELEASE to decay. The ++ runs the getter and then the
    /// setter, so each step is cached, counted and later sent by the timer. Nothing happens at the
    /// maximum: peakThresh -1 with PeakThreshMax 0 steps to 0, and a further INC leaves it at 0.
    /// </summary>
    public void INC(LimiterType typ, Limiter_CMD cmd)
    {
        if (typ == LimiterType.PEAK)
        {
            if (cmd == Limiter_CMD.THRESHOLD)
            {
                if (peakThresh < PeakThreshMax)
                {
                    peakThresh++;
                    OnPropertyChanged("peakThresh");
                }
            }
            else if (cmd == Limiter_CMD.HOLD)
            {
                if (peakHold < PeakHoldMax)
                {
                    peakHold++;
                    OnPropertyChanged("peakHold");
                }
            }
            else if (cmd == Limiter_CMD.RELEASE)
            {
                if (peakDecay < PeakRelMax)
                {
                    peakDecay++;
                    OnPropertyChanged("peakDecay");
                }
            }
        }
        else
        {
            if (cmd == Limiter_CMD.THRESHOLD)
            {
                if (rmsThresh < RMSthreshMax)
                {
                    rmsThresh++;
                    OnPropertyChanged("rmsThresh");
                }
            }
            else if (cmd == Limiter_CMD.HOLD)
            {
                if (rmsTC < RMStcMax)
                {
                    rmsTC++;
                    OnPropertyChanged("rmsTC");
                }
            }
            else if (cmd == Limiter_CMD.RELEASE)
            {
                if (rmsDecay < RMSdecayMax)
                {
                    rmsDecay++;
                    OnPropertyChanged("rmsDecay");
                }
            }
        }
    }

    /// <summary>
    /// Mirror of INC, stepping down only while above the minimum. With NewSession false, peakDecay
    /// 0 stays at 0 because PeakRelMin is 0.
    /// </summary>
    public void DEC(LimiterType typ, Limiter_CMD cmd)
    {
        if (typ == LimiterType.PEAK)
        {
            if (cmd == Limiter_CMD.THRESHOLD)
            {
                if (peakThresh > PeakThreshMin)
                {
                    peakThresh--;
                    OnPropertyChanged("peakThresh");
                }
            }
            else if (cmd == Limiter_CMD.HOLD)
            {
                if (peakHold > PeakHoldMin)
                {
                    peakHold--;
                    OnPropertyChanged("peakHold");
                }
            }
            else if (cmd == Limiter_CMD.RELEASE)
            {
                if (peakDecay > PeakRelMin)
                {
                    peakDecay--;
                    OnPropertyChanged("peakDecay");
                }
            }
        }
        else
        {
            if (cmd == Limiter_CMD.THRESHOLD)
            {
                if (rmsThresh > RMSthreshMin)
                {
                    rmsThresh--;
                    OnPropertyChanged("rmsThresh");
                }
            }
            else if (cmd == Limiter_CMD.HOLD)
            {
                if (rmsTC > RMStcMin)
                {
                    rmsTC--;
                    OnPropertyChanged("rmsTC");
                }
            }
            else if (cmd == Limiter_CMD.RELEASE)
            {
                if (rmsDecay > RMSdecayMin)
                {
                    rmsDecay--;
                    OnPropertyChanged("rmsDecay");
                }
            }
        }
    }


    /// <summary>
    /// Leaves the zero header, an empty link list and no timer; the first SendData starts the
    /// timer.
    /// </summary>
    public Limiter_DATA() { }
    public Limiter_DATA(kStruct.tag_module_header hdr)
    {
        modData = hdr;
        // Fetched once here; every setter copies its value to these channels.
        chLink = ManageDSP.GetChannelLink(modData);
        // Starts ticking at once with tmrCount 0. The first idle tick raises tmrCount to 1, after
        // which SendData starts no further timer until this one disposes itself.
        TickTimmer = new(tmrTick, null, 0, (int)ConfigService.FloodTime.TotalMilliseconds);
        NewSession = true;
        // The device table is checked even for grouped headers, but PeakLimitType uses the result
        // only when GroupID is 0. With OutputAMP 2, chindex 0 to 3 get isEXTamp false and 4 upward
        // get true.
        if (DSPdata.arrDevice[modData.DeviceID].ModelData.DeviceTYPE == kStruct.Device_TYPE.BLUE_ART)
        {
            isDstack = true;
            kStruct.DstackModel DstackDev = new(DSPdata.arrDevice[modData.DeviceID].DeviceDetail.SubModel);
            if (modData.chindex < DstackDev.OutputAMP * 2)
            {
                isEXTamp = false;
            }
            else
            {
                isEXTamp = true;
            }
        }
    }
    /// <summary>
    /// Counts a change for the six parameter commands; any other command is not counted. A new
    /// timer starts only when tmrCount is 0, as after the last timer disposed or in a parameterless
    /// instance. tmrCount is then set to 1 so further changes reuse the running timer.
    /// </summary>
    private void SendData(kStruct.Limiter_Param_Type cmd)
    {
        if (cmd == kStruct.Limiter_Param_Type.PEAK_ThreshHold)
            PeakThreshCount++;
        else if (cmd == kStruct.Limiter_Param_Type.PEAK_Hold)
            PeakHoldCount++;
        else if (cmd == kStruct.Limiter_Param_Type.PEAK_Decay)
            PeakDecayCount++;
        else if (cmd == kStruct.Limiter_Param_Type.RMS_ThreshHold)
            RMSthreshCount++;
        else if (cmd == kStruct.Limiter_Param_Type.RMS_TC)
            RMStcCount++;
        else if (cmd == kStruct.Limiter_Param_Type.RMS_Decay)
            RMSdecayCount++;
        if (tmrCount == 0)
        {
            tmrCount++;
            TickTimmer = new(tmrTick, null, 0, (int)ConfigService.FloodTime.TotalMilliseconds);
        }
    }
    /// <summary>
    /// The else-if chain sends only the first pending parameter per tick, in this order: peak
    /// threshold, hold and decay, then RMS threshold, time constant and decay. If the threshold and
    /// the hold both changed within one period, the threshold goes out on this tick and the hold on
    /// the next. Sends use the cached _val fields, with the unsigned ones cast to short.
    /// </summary>
    private void tmrTick(object? timState)
    {
        if (PeakThreshCount > 0)
        {
            // The flag skips this parameter while a send of it is already under way in an
            // overlapping tick. The counter is cleared before the send, so a change counted during
            // the send goes out on a later tick.
            if (!sndPeakThresh)
            {
                sndPeakThresh = true;
                PeakThreshCount = 0;
                ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.PEAK_ThreshHold, peakThresh_val);
                sndPeakThresh = false;
            }
        }
        else if (PeakHoldCount > 0)
        {
            if (!sndPeakHold)
            {
                sndPeakHold = true;
                PeakHoldCount = 0;
                ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.PEAK_Hold, (short)peakHold_val);
                sndPeakHold = false;
            }
        }
        else if (PeakDecayCount > 0)
        {
            if (!sndPeakDecay)
            {
                sndPeakDecay = true;
                PeakDecayCount = 0;
                ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.PEAK_Decay, (short)peakDecay_val);
                sndPeakDecay = false;
            }
        }
        else if (RMSthreshCount > 0)
        {
            if (!sndRMSthresh)
            {
                sndRMSthresh = true;
                RMSthreshCount = 0;
                ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.RMS_ThreshHold, rmsThresh_val);
                sndRMSthresh = false;
            }
        }
        else if (RMStcCount > 0)
        {
            if (!sndRMStc)
            {
                sndRMStc = true;
                RMStcCount = 0;
                ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.RMS_TC, (short)rmsTC_val);
                sndRMStc = false;
            }
        }
        else if (RMSdecayCount > 0)
        {
            if (!sndRMSdecay)
            {
                sndRMSdecay = true;
                RMSdecayCount = 0;
                ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.RMS_Decay, (short)rmsDecay_val);
                sndRMSdecay = false;
            }
        }
        else
        {
            // Only idle ticks reach this point. Starting from 1 after SendData, the count reaches
            // 301 after 300 idle ticks. The next idle tick disposes the timer and zeroes the count
            // so SendData can start a fresh timer.
            if (tmrCount > 300)
            {
                TickTimmer.Dispose();
                tmrCount = 0;
            }
            else
                tmrCount++;
        }
    }
}
