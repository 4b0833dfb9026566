
/*
 * Exposes the peak and RMS output limiter settings of one device module to data-bound UI controls,
 * as numbers and as display strings. The constructor looks up the device model from the module
 * header and creates a Limiter_EXP_DATA block for each limiter type the model supports, so either,
 * both or neither block may exist. Every property reads and writes through those blocks and falls
 * back to its minimum when the block is absent. INC and DEC step one value at a time within the
 * fixed ranges, while UpdateData raises change notifications after the underlying data has changed
 * elsewhere.
 */
using static SyvoRio.lib.kStruct;
using System.ComponentModel;

namespace SyvoRio.lib.ViewModels
{
    public class Limiter_EXP_mobile : INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by the header constructor; it decides in CreateLimitData which limiter blocks
        /// exist.
        /// </summary>
        Device_Model  devModel;
        /// <summary>
        /// These limits bound only INC and DEC; the property setters accept any value. The same
        /// threshold, hold, release and knee ranges serve both limiters, and the attack range is
        /// used only by the RMS limiter.
        /// </summary>
        public short ThreshMin { get; } = -90;
        public byte RatioMin { get; } = 1;
        public byte RatioMax { get; } = 100;
        public short AttackMin { get; } = 1;
        public short AttackMax { get; } = 10000;
        public short HoldMax { get; } = 2000;
        public short HoldMin { get; } = 0;
        public short ReleaseMin { get; } = 5;
        public short ReleaseMax { get; } = 10000;
        public short ThreshMax { get; } = 0;
        public short KneeMin { get; } = 0;
        public short KneeMax { get; } = 20;



        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, but every call in this class
        /// passes an explicit nameof, so the names raised are the ones listed.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts as an empty header for the parameterless constructor and is replaced by the
        /// header passed to the other constructor; both limiter blocks are built from it.
        /// </summary>
        tag_module_header modData = new tag_module_header(0);
        /// <summary>
        /// Either block stays null when the device model does not use the matching limiter format,
        /// and every property below checks for null before touching it.
        /// </summary>
        private Limiter_EXP_DATA PeakData;
        private Limiter_EXP_DATA RMSdata;
       
        /// <summary>
        /// Lets the UI hide the peak controls when the device has no peak limiter block.
        /// </summary>
        public bool ShowPeakLimiter { get { if (PeakData != null) return true;  return false; } }
        public bool ShowRMSlimiter { get { if (RMSdata != null) return true; return  false; } }

        /// <summary>
        /// True when any existing block is unbypassed, checking peak first. For example, peak
        /// BYPASS with RMS UNBYPASS reads as true, and with both blocks null it reads as false.
        /// </summary>
        bool LimiterBypassCheck {
            get
            {
                if (PeakData != null)
                    if (PeakData.bypass == kBYPASS.UNBYPASS)
                        return true;
                if (RMSdata != null)
                    if (RMSdata.bypass == kBYPASS.UNBYPASS)
                        return true;
                return false;
            }
        }
        /// <summary>
        /// True means the limiter is active (UNBYPASS). The setter raises no notification, so the
        /// view learns of the change through UpdateData(Limiter_CMD.BYPASS) or UpdateData().
        /// </summary>
        public bool LimiterBypass {
            get
            {
                return LimiterBypassCheck;
            }
            set
            {
                // Compares against the combined state rather than a single block. With peak
                // bypassed and RMS unbypassed the getter already reads true, so setting true
                // writes nothing.
                if(LimiterBypassCheck != value)
                {
                    // Maps the bool onto the enum: false gives BYPASS and true gives UNBYPASS.
                    var val = kBYPASS.BYPASS;
                    if (value) val = kBYPASS.UNBYPASS;

                    // One write is enough: the Limiter_EXP_DATA bypass setter stores and sends
                    // both the peak and the RMS block. RMSdata is used when there is no peak
                    // limiter.
                    if (PeakData != null)
                        PeakData.bypass = val;
                    else if (RMSdata != null)
                        RMSdata.bypass = val;
                }
            }
        }


        //peak limiter

        public short peakThresh
        {
            // Without a peak block the getter returns ThreshMin (-90), so bound controls show the
            // bottom of the range instead of failing.
            get
            {
                if (PeakData == null) return ThreshMin;
                return PeakData.Threshold;
            }
            // A missing block turns the write into a no-op. Only the string twin is notified here;
            // INC and DEC raise the numeric name themselves, and UpdateData covers changes made
            // elsewhere.
            set
            {
                if (PeakData == null) return;
                if (PeakData.Threshold != value) {
                    PeakData.Threshold = value;
                    OnPropertyChanged(nameof(peakThresh_str));
                }
            }
        }

        /// <summary>
        /// Read-only text form of the threshold, refreshed by the notifications the setter, INC,
        /// DEC and UpdateData raise.
        /// </summary>
        public string peakThresh_str
        {
            get
            {
                if (PeakData == null) return ThreshMin.ToString();
                return PeakData.Threshold.ToString();
            }
        }

        /// <summary>
        /// The hold value is unsigned, so the short minimum is cast for the fallback. DEC's check
        /// against HoldMin (0) keeps a decrement from wrapping below zero.
        /// </summary>
        public ushort peakHold
        {
            get
            {
                if (PeakData == null) return (ushort)HoldMin;
                return PeakData.hold;
            }
            set
            {
                if (PeakData == null) return;
                if (PeakData.hold != value)
                {
                    PeakData.hold = value;
                    OnPropertyChanged(nameof(peakHold_str));
                }
            }
        }

        public string peakHold_str
        {
            get
            {
                if (PeakData == null) return HoldMin.ToString();
                return PeakData.hold.ToString();
            }
        }

        /// <summary>
        /// The fallback is ReleaseMin (5), not zero, which matches the lower bound DEC enforces.
        /// </summary>
        public ushort peakRelease
        {
            get
            {
                if (PeakData == null) return (ushort)ReleaseMin;
                return PeakData.release;
            }
            set
            {
                if (PeakData == null) return;
                if (PeakData.release != value)
                {
                    PeakData.release = value;
                    OnPropertyChanged(nameof(peakRelease_str));
                }
            }
        }

        public string peakRelease_str
        {
            get
            {
                if (PeakData == null) return ReleaseMin.ToString();
                return PeakData.release.ToString();
            }
        }

        /// <summary>
        /// The knee follows the same pattern as the other peak values, with KneeMin (0) as the
        /// fallback and 0 to 20 as the stepping range.
        /// </summary>
        public ushort peakKnee
        {
            get
            {
                if (PeakData == null) return (ushort)KneeMin;
                return PeakData.knee;
            }
            set
            {
                if (PeakData == null) return;
                if (PeakData.knee != value)
                {
                    PeakData.knee = value;
                    OnPropertyChanged(nameof(peakKnee_str));
                }
            }
        }

        public string peakKnee_str
        {
            get
            {
                if (PeakData == null) return KneeMin.ToString();
                return PeakData.knee.ToString();
            }
        }


        //RMS LIMITER

        public short rmsThresh
        {
            // Mirrors the peak threshold but reads and writes the RMS block, which is null when
            // the device model has no RMS limiter.
            get
            {
                if (RMSdata == null) return ThreshMin;
                return RMSdata.Threshold;
            }
            set
            {
                if (RMSdata == null) return;
                if (RMSdata.Threshold != value) {
                    RMSdata.Threshold = value;
                    OnPropertyChanged(nameof(rmsThresh_str));
                }
            }
        }

        public string rmsThresh_str
        {
            get
            {
                if (RMSdata == null) return ThreshMin.ToString();
                return RMSdata.Threshold.ToString();
            }
        }


        /// <summary>
        /// Attack exists only on the RMS side; no peak property or INC/DEC branch handles it.
        /// </summary>
        public ushort rmsAttack
        {
            get
            {
                if (RMSdata == null) return (ushort)AttackMin;
                return RMSdata.attack;
            }
            set
            {
                if (RMSdata == null) return;
                if (RMSdata.attack != value)
                {
                    RMSdata.attack = value;
                    OnPropertyChanged(nameof(rmsAttack_str));
                }
            }
        }

        public string rmsAttack_str
        {
            get
            {
                if (RMSdata == null) return AttackMin.ToString();
                return RMSdata.attack.ToString();
            }
        }

        /// <summary>
        /// Shares HoldMin and HoldMax with the peak hold, and both are stepped by the same HOLD
        /// command with a different LimiterType.
        /// </summary>
        public ushort rmsHold
        {
            get
            {
                if (RMSdata == null) return (ushort)HoldMin;
                return RMSdata.hold;
            }
            set
            {
                if (RMSdata == null) return;
                if (RMSdata.hold != value)
                {
                    RMSdata.hold = value;
                    OnPropertyChanged(nameof(rmsHold_str));
                }
            }
        }

        public string rmsHold_str
        {
            get
            {
                if (RMSdata == null) return HoldMin.ToString();
                return RMSdata.hold.ToString();
            }
        }

        /// <summary>
        /// Shares ReleaseMin and ReleaseMax with the peak release value.
        /// </summary>
        public ushort rmsRelease
        {
            get
            {
                if (RMSdata == null) return (ushort)ReleaseMin;
                return RMSdata.release;
            }
            set
            {
                if (RMSdata == null) return;
                if (RMSdata.release != value)
                {
                    RMSdata.release = value;
                    OnPropertyChanged(nameof(rmsRelease_str));
                }
            }
        }

        public string rmsRelease_str
        {
            get
            {
                if (RMSdata == null) return ReleaseMin.ToString();
                return RMSdata.release.ToString();
            }
        }

        /// <summary>
        /// Shares KneeMin and KneeMax with the peak knee value.
        /// </summary>
        public ushort rmsKnee
        {
            get
            {
                if (RMSdata == null) return (ushort)KneeMin;
                return RMSdata.knee;
            }
            set
            {
                if (RMSdata == null) return;
                if (RMSdata.knee != value)
                {
                    RMSdata.knee = value;
                    OnPropertyChanged(nameof(rmsKnee_str));
                }
            }
        }

        public string rmsKnee_str
        {
            get
            {
                if (RMSdata == null) return KneeMin.ToString();
                return RMSdata.knee.ToString();
            }
        }




        /// <summary>
        /// Raises one parameter by a single unit, but only while it is below its maximum, so
        /// repeated calls stop at the limit. For example, rmsRelease at 9999 becomes 10000 and the
        /// next call changes nothing. Any LimiterType other than PEAK takes the RMS branch, and a
        /// command with no branch for that type, such as ATTACK with PEAK, does nothing.
        /// </summary>
        public void INC(Limiter_CMD cmd, LimiterType typ)
        {
            if (typ == LimiterType.PEAK)
            {
                // Without a peak block the getter reads ThreshMin, which is below ThreshMax, so
                // the guard passes. The increment then hits the setter's null check and stores
                // nothing, although the notifications still fire.
                if (cmd == Limiter_CMD.THRESHOLD)
                {
                    if (this.peakThresh < ThreshMax)
                    {
                        this.peakThresh++;
                        OnPropertyChanged(nameof(peakThresh));
                        OnPropertyChanged(nameof(peakThresh_str));

                    }
                }
                else if (cmd == Limiter_CMD.HOLD)
                {
                    if (this.peakHold < HoldMax)
                    {
                        this.peakHold++;
                        OnPropertyChanged(nameof(peakHold));
                        OnPropertyChanged(nameof(peakHold_str));
                    }
                }
                else if (cmd == Limiter_CMD.RELEASE)
                {
                    if (this.peakRelease < ReleaseMax)
                    {
                        this.peakRelease++;
                        OnPropertyChanged(nameof(peakRelease));
                        OnPropertyChanged(nameof(peakRelease_str));
                    }

                }
                else if (cmd == Limiter_CMD.KNEE)
                {
                    if (this.peakKnee < KneeMax)
                    {
                        this.peakKnee++;
                        OnPropertyChanged(nameof(peakKnee));
                        OnPropertyChanged(nameof(peakKnee_str));
                    }
                }
            }
            else
            {

                // The RMS branch handles ATTACK in addition to the four commands the peak branch
                // handles.
                if (cmd == Limiter_CMD.THRESHOLD)
                {
                    if (this.rmsThresh < ThreshMax)
                    {
                        this.rmsThresh++;
                        OnPropertyChanged(nameof(rmsThresh));
                        OnPropertyChanged(nameof(rmsThresh_str));
                    }
                }
                else if (cmd == Limiter_CMD.ATTACK)
                {
                    // rmsAttack is unsigned while AttackMax is short; both are promoted to int for
                    // the comparison, so 10000 is the cap.
                    if (this.rmsAttack < AttackMax)
                    {
                        this.rmsAttack++;
                        OnPropertyChanged(nameof(rmsAttack));
                        OnPropertyChanged(nameof(rmsAttack_str));
                    }

                }
                else if (cmd == Limiter_CMD.HOLD)
                {
                    if (this.rmsHold < HoldMax)
                    {
                        this.rmsHold++;
                        OnPropertyChanged(nameof(rmsHold));
                        OnPropertyChanged(nameof(rmsHold_str));

                    }
                }
                else if (cmd == Limiter_CMD.RELEASE)
                {
                    if (this.rmsRelease < ReleaseMax)
                    {
                        this.rmsRelease++;
                        OnPropertyChanged(nameof(rmsRelease));
                        OnPropertyChanged(nameof(rmsRelease_str));

                    }
                }
                else if (cmd == Limiter_CMD.KNEE)
                {
                    if (this.rmsKnee < KneeMax)
                    {
                        this.rmsKnee++;
                        OnPropertyChanged(nameof(rmsKnee));
                        OnPropertyChanged(nameof(rmsKnee_str));
                    }
                }

            }

        }
        /// <summary>
        /// Counterpart of INC: lowers one parameter by a single unit while it is above its minimum.
        /// For example, a peak threshold of -89 becomes -90 and then stays there. Type and command
        /// routing match INC.
        /// </summary>
        public void DEC(Limiter_CMD cmd, LimiterType typ)
        {
            if (typ == LimiterType.PEAK)
            {
                if (cmd == Limiter_CMD.THRESHOLD)
                {

                    // ThreshMin is negative, so the threshold moves within -90 to 0 and the lower
                    // guard is what stops it at -90.
                    if (this.peakThresh > ThreshMin)
                    {
                        this.peakThresh--;
                        OnPropertyChanged(nameof(peakThresh));
                        OnPropertyChanged(nameof(peakThresh_str));
                    }
                }
                else if (cmd == Limiter_CMD.HOLD)
                {
                    // The "> HoldMin" check is what keeps the unsigned decrement from wrapping
                    // from 0 to 65535.
                    if (this.peakHold > HoldMin)
                    {
                        this.peakHold--;
                        OnPropertyChanged(nameof(peakHold));
                        OnPropertyChanged(nameof(peakHold_str));
                    }
                }
                else if (cmd == Limiter_CMD.RELEASE)
                {
                    if (this.peakRelease > ReleaseMin)
                    {
                        this.peakRelease--;
                        OnPropertyChanged(nameof(peakRelease));
                        OnPropertyChanged(nameof(peakRelease_str));
                    }

                }
                else if (cmd == Limiter_CMD.KNEE)
                {
                    if (this.peakKnee > KneeMin)
                    {
                        this.peakKnee--;
                        OnPropertyChanged(nameof(peakKnee));
                        OnPropertyChanged(nameof(peakKnee_str));
                    }
                }
            }
            else
            {
                // RMS decrements use the same minima as the peak side, plus AttackMin (1) for
                // attack.
                if (cmd == Limiter_CMD.THRESHOLD)
                {
                    if (this.rmsThresh > ThreshMin)
                    {
                        this.rmsThresh--;
                        OnPropertyChanged(nameof(rmsThresh));
                        OnPropertyChanged(nameof(rmsThresh_str));
                    }
                }
                else if (cmd == Limiter_CMD.ATTACK)
                {
                    if (this.rmsAttack > AttackMin)
                    {
                        this.rmsAttack--;
                        OnPropertyChanged(nameof(rmsAttack));
                        OnPropertyChanged(nameof(rmsAttack_str));
                    }

                }
                else if (cmd == Limiter_CMD.HOLD)
                {
                    if (this.rmsHold > HoldMin)
                    {
                        this.rmsHold--;
                        OnPropertyChanged(nameof(rmsHold));
                        OnPropertyChanged(nameof(rmsHold_str));

                    }
                }
                else if (cmd == Limiter_CMD.RELEASE)
                {
                    if (this.rmsRelease > ReleaseMin)
                    {
                        this.rmsRelease--;
                        OnPropertyChanged(nameof(rmsRelease));
                        OnPropertyChanged(nameof(rmsRelease_str));

                    }
                }
                else if (cmd == Limiter_CMD.KNEE)
                {
                    if (this.rmsKnee > KneeMin)
                    {
                        this.rmsKnee--;
                        OnPropertyChanged(nameof(rmsKnee));
                        OnPropertyChanged(nameof(rmsKnee_str));
                    }
                }

            }

        }
        /// <summary>
        /// Raises change notifications for every bindable value, including both forms of each
        /// parameter and the bypass state, so the view re-reads everything after the blocks change
        /// outside this class. Properties whose block is absent simply report their fallback
        /// minimum again.
        /// </summary>
        public void UpdateData()
        {
            OnPropertyChanged(nameof(LimiterBypass));

            OnPropertyChanged(nameof(peakThresh));
            OnPropertyChanged(nameof(peakThresh_str));


            OnPropertyChanged(nameof(rmsThresh));
            OnPropertyChanged(nameof(rmsThresh_str));


            OnPropertyChanged(nameof(rmsAttack));
            OnPropertyChanged(nameof(rmsAttack_str));


            OnPropertyChanged(nameof(peakHold));
            OnPropertyChanged(nameof(peakHold_str));

            OnPropertyChanged(nameof(rmsHold));
            OnPropertyChanged(nameof(rmsHold_str));


            OnPropertyChanged(nameof(peakRelease));
            OnPropertyChanged(nameof(peakRelease_str));

            OnPropertyChanged(nameof(rmsRelease));
            OnPropertyChanged(nameof(rmsRelease_str));

            OnPropertyChanged(nameof(peakKnee));
            OnPropertyChanged(nameof(peakKnee_str));

            OnPropertyChanged(nameof(rmsKnee));
            OnPropertyChanged(nameof(rmsKnee_str));

        }

        /// <summary>
        /// Refreshes only the group tied to one command, notifying both the peak and RMS forms,
        /// because the command does not say which limiter changed.
        /// </summary>
        public void UpdateData(Limiter_CMD cmd)
        {
            // A zero command means a full refresh through the parameterless overload.
            if (cmd == 0)
            {
                UpdateData();
            }
            else
            {
                // A non-zero command with no matching branch raises no notifications at all.
                if (cmd == Limiter_CMD.BYPASS)
                {
                    OnPropertyChanged(nameof(LimiterBypass));
                }
                else if (cmd == Limiter_CMD.THRESHOLD)
                {
                    OnPropertyChanged(nameof(peakThresh));
                    OnPropertyChanged(nameof(peakThresh_str));
                    OnPropertyChanged(nameof(rmsThresh));
                    OnPropertyChanged(nameof(rmsThresh_str));
                }
                else if (cmd == Limiter_CMD.ATTACK)
                {
                    OnPropertyChanged(nameof(rmsAttack));
                    OnPropertyChanged(nameof(rmsAttack_str));
                }
                else if (cmd == Limiter_CMD.HOLD)
                {
                    OnPropertyChanged(nameof(peakHold));
                    OnPropertyChanged(nameof(peakHold_str));
                    OnPropertyChanged(nameof(rmsHold));
                    OnPropertyChanged(nameof(rmsHold_str));
                }
                else if (cmd == Limiter_CMD.RELEASE)
                {
                    OnPropertyChanged(nameof(peakRelease));
                    OnPropertyChanged(nameof(peakRelease_str));
                    OnPropertyChanged(nameof(rmsRelease));
                    OnPropertyChanged(nameof(rmsRelease_str));
                }
                else if (cmd == Limiter_CMD.KNEE)
                {
                    OnPropertyChanged(nameof(peakKnee));
                    OnPropertyChanged(nameof(peakKnee_str));
                    OnPropertyChanged(nameof(rmsKnee));
                    OnPropertyChanged(nameof(rmsKnee_str));
                }
          

            }
        }


        /// <summary>
        /// Leaves both blocks null, so Show* report false, LimiterBypass reads false and every
        /// getter returns its minimum.
        /// </summary>
        public Limiter_EXP_mobile() { }

        /// <summary>
        /// The header must be assigned before CreateLimitData runs, because both the device lookup
        /// and the new limiter blocks read it.
        /// </summary>
        public Limiter_EXP_mobile(tag_module_header hdr)
        {
            modData = hdr;
            // DeviceID is used directly as an index, so the device array must already hold an
            // entry for it.
            devModel = DSPdata.arrDevice[modData.DeviceID].ModelData;
            CreateLimitData();

        }
        /// <summary>
        /// Each limiter is created independently: a model may use the ADAU1452_LIMIT format for
        /// peak, for RMS, for both or for neither, and any other format leaves that block null.
        /// </summary>
        private void CreateLimitData()
        {
          

            if (devModel.Output_limit_peak == LimiterFormat.ADAU1452_LIMIT)
            {
                PeakData = new Limiter_EXP_DATA(modData, LimiterType.PEAK);
            }
            // Not an else-branch, so a model that supports both gets both blocks and the view
            // shows both sets of controls.
            if(devModel.Output_limit_rms == LimiterFormat.ADAU1452_LIMIT)
            {
                RMSdata = new Limiter_EXP_DATA(modData, LimiterType.RMS);
            }

        }
    }
}
