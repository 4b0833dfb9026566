/*
 * Exposes the peak and RMS limiter settings of one device module as bindable properties, each with
 * a fixed range and one-step controls. The header constructor reads the device model and creates a
 * Limiter_EXP_DATA block for each limiter kind whose format is ADAU1452_LIMIT. A missing block
 * stays null, and the properties for that kind then report range minimums and ignore writes. INC
 * and DEC move one setting by one unit inside its range and raise change events for both the
 * number and its text form. UpdateData re-raises events so bound views reread values that changed
 * elsewhere.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyvoRio.lib
{
    public class Limiter_EXP_mobile : INotifyPropertyChanged
    {
        /// <summary>
        /// Header of the module this view serves. The header constructor replaces this default, and
        /// CreateLimitData passes it on to each data block.
        /// </summary>
        private kStruct.tag_module_header modData = new kStruct.tag_module_header((byte)0);
        /// <summary>
        /// Model data of the header's device, read once in the constructor. Its two limiter format
        /// fields decide which data blocks exist.
        /// </summary>
        private kStruct.Device_Model devModel;
        /// <summary>
        /// Null when the model's peak format is not ADAU1452_LIMIT or when the parameterless
        /// constructor was used. ShowPeakLimiter and every peak property test this before use.
        /// </summary>
        private Limiter_EXP_DATA PeakData;
        private Limiter_EXP_DATA RMSdata;

        /// <summary>
        /// Inclusive bounds used by INC and DEC, and fallbacks for getters when a block is missing.
        /// ThreshMax, HoldMin and KneeMin have no initializer and hold 0. So threshold runs from
        /// -90 to 0, and hold and knee start at 0.
        /// </summary>
        public short ThreshMin { get; } = -90;
        public short ThreshMax { get; }

        public byte RatioMin { get; } = 1;
        public byte RatioMax { get; } = 100;

        /// <summary>
        /// Attack bounds are checked only on the RMS side, because INC and DEC have no peak attack
        /// case.
        /// </summary>
        public short AttackMin { get; } = 1;
        public short AttackMax { get; } = 10000;

        public short HoldMax { get; } = 2000;
        public short HoldMin { get; }
        public short ReleaseMin { get; } = 5;
        public short ReleaseMax { get; } = 10000;

        public short KneeMax { get; } = 20;
        public short KneeMin { get; }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every call in this class passes the property name explicitly, so the CallerMemberName
        /// default is never relied on.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// True only when a peak data block was created.
        /// </summary>
        public bool ShowPeakLimiter
        {
            get
            {
                if (PeakData != null) return true;
                else return false;
            }
        }

        public bool ShowRMSlimiter
        {
            get
            {
                if (RMSdata != null) return true;
                else return false;
            }
        }

        /// <summary>
        /// True when at least one existing block is UNBYPASS, and false when both blocks are
        /// absent. Example: peak BYPASS and RMS UNBYPASS gives true.
        /// </summary>
        private Boolean LimiterBypassCheck
        {
            get
            {
                if (PeakData != null && PeakData.bypass == kBYPASS.UNBYPASS)
                    return true;
                if (RMSdata != null && RMSdata.bypass == kBYPASS.UNBYPASS)
                    return true;
                return false;
            }
        }

        public Boolean LimiterBypass
        {
            get
            {
                return LimiterBypassCheck;
            }
            set
            {

                // A write equal to the current combined state does nothing. The block is written
                // only when the requested state differs.
                if (this.LimiterBypassCheck != value)
                {
                    kBYPASS send = kBYPASS.BYPASS;
                    if (value) send = kBYPASS.UNBYPASS;
                    // The bypass setter writes and sends both blocks, so one write is enough.
                    if (PeakData != null)
                        PeakData.bypass = send;
                    else if (RMSdata != null)
                        RMSdata.bypass = send;
                }
            }
        }

        /// <summary>
        /// Reads ThreshMin when there is no peak block, and writes are dropped then. The setter
        /// itself does no range check; only INC and DEC keep the value inside ThreshMin..ThreshMax.
        /// </summary>
        public short peakThresh
        {
            get
            {
                if (PeakData == null) return this.ThreshMin;
                return PeakData.Threshold;
            }
            set
            {
                if (PeakData == null) return;
                if (PeakData.Threshold != value)
                {
                    PeakData.Threshold = value;
                    // Only the text name is announced here. INC and DEC raise the numeric name
                    // themselves after calling this setter.
                    OnPropertyChanged("peakThresh_str");
                }
            }
        }

        public String peakThresh_str
        {
            get
            {
                if (PeakData == null) return this.ThreshMin.ToString();
                return PeakData.Threshold.ToString();
            }
        }

        /// <summary>
        /// HoldMin is 0, so casting it to ushort keeps its value. HoldMax is compared as an int
        /// against the ushort hold.
        /// </summary>
        public ushort peakHold
        {
            get
            {
                if (PeakData == null) return (ushort)this.HoldMin;
                return PeakData.hold;
            }
            set
            {
                if (PeakData == null) return;
                if (PeakData.hold != value)
                {
                    PeakData.hold = value;
                    OnPropertyChanged("peakHold_str");
                }
            }
        }

        public string peakHold_str
        {
            get
            {
                if (PeakData == null) return this.HoldMin.ToString();
                return PeakData.hold.ToString();
            }
        }

        public ushort peakRelease
        {
            get
            {
                if (PeakData == null) return (ushort)this.ReleaseMin;
                return PeakData.release;
            }
            set
            {
                if (PeakData == null) return;
                if (PeakData.release != value)
                {
                    PeakData.release = value;
                    OnPropertyChanged("peakRelease_str");
                }
            }
        }

        public String peakRelease_str
        {
            get
            {

                if (PeakData == null) return this.ReleaseMin.ToString();
                return PeakData.release.ToString();
            }
        }

        public ushort peakKnee
        {
            get
            {
                if (PeakData == null) return (ushort)this.KneeMin;
                return PeakData.knee;
            }
            set
            {
                if (PeakData == null) return;
                if (PeakData.knee != value)
                {
                    PeakData.knee = value;
                    OnPropertyChanged("peakKnee_str");
                }
            }
        }

        public String peakKnee_str
        {
            get
            {
                if (PeakData == null) return this.KneeMin.ToString();
                return PeakData.knee.ToString();
            }
        }

        /// <summary>
        /// The RMS properties mirror the peak ones against RMSdata, plus attack, which has no peak
        /// counterpart.
        /// </summary>
        public short rmsThresh
        {
            get
            {
                if (RMSdata == null) return this.ThreshMin;
                return RMSdata.Threshold;
            }
            set
            {
                if (RMSdata == null) return;
                if (RMSdata.Threshold != value)
                {
                    RMSdata.Threshold = value;
                    OnPropertyChanged("rmsThresh_str");
                }
            }
        }
        public string rmsThresh_str
        {
            get
            {
                if (RMSdata == null) return this.ThreshMin.ToString();
                return RMSdata.Threshold.ToString();
            }
        }

        /// <summary>
        /// Missing RMS block reads as AttackMin, which is 1.
        /// </summary>
        public ushort rmsAttack
        {
            get
            {
                if (RMSdata == null) return (ushort)this.AttackMin;
                return RMSdata.attack;
            }
            set
            {
                if (RMSdata == null) return;
                if (RMSdata.attack != value)
                {
                    RMSdata.attack = value;
                    OnPropertyChanged("rmsAttack_str");
                }
            }
        }
        public string rmsAttack_str
        {
            get
            {
                if (RMSdata == null) return this.AttackMin.ToString();
                return RMSdata.attack.ToString();
            }
        }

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
                    OnPropertyChanged("rmsHold_str");
                }
            }
        }
        public string rmsHold_str
        {
            get
            {
                if (RMSdata == null) return this.HoldMin.ToString();
                return RMSdata.hold.ToString();
            }
        }

        public ushort rmsRelease
        {
            get
            {
                if (RMSdata == null) return (ushort)this.ReleaseMin;
                return RMSdata.release;
            }
            set
            {
                if (this.RMSdata == null) return;
                if (RMSdata.release != value)
                {
                    RMSdata.release = value;
                    OnPropertyChanged("rmsRelease_str");

                }
            }
        }

        public string rmsRelease_str
        {
            get
            {
                if (RMSdata == null) return this.ReleaseMin.ToString();
                return this.RMSdata.release.ToString();
            }
        }

        public ushort rmsKnee
        {
            get
            {
                if (this.RMSdata == null) return (ushort)this.KneeMin;
                return RMSdata.knee;
            }
            set
            {
                if (RMSdata == null) return;
                if (RMSdata.knee != value)
                {
                    RMSdata.knee = value;
                    OnPropertyChanged("rmsKnee_str");
                }
            }
        }

        public string rmsKnee_str
        {
            get
            {
                if (RMSdata == null) return this.KneeMin.ToString();
                return RMSdata.knee.ToString();
            }
        }

        /// <summary>
        /// Raises one setting of the chosen limiter by one unit when it is below its maximum, then
        /// announces both names. Any typ other than PEAK selects the RMS side. Example: rmsAttack
        /// at 9999 becomes 10000; a second call finds 10000 not below AttackMax and changes
        /// nothing.
        /// </summary>
        public void INC(Limiter_CMD cmd, LimiterType typ)
        {
            if (typ == LimiterType.PEAK)
            {
                // Each cmd has its own test, so at most one branch runs. ATTACK has no peak case,
                // and BYPASS or ALL match nothing here.
                if (cmd == Limiter_CMD.THRESHOLD)
                { if (peakThresh < this.ThreshMax) { peakThresh++; OnPropertyChanged("peakThresh"); OnPropertyChanged("peakThresh_str"); } }
                if (cmd == Limiter_CMD.HOLD)
                { if (this.peakHold < this.HoldMax) { peakHold++; OnPropertyChanged("peakHold"); OnPropertyChanged("peakHold_str"); } }
                if (cmd == Limiter_CMD.RELEASE)
                { if (this.peakRelease < this.ReleaseMax) { peakRelease++; OnPropertyChanged("peakRelease"); OnPropertyChanged("peakRelease_str"); } }
                if (cmd == Limiter_CMD.KNEE)
                { if (this.peakKnee < this.KneeMax) { peakKnee++; OnPropertyChanged("peakKnee"); OnPropertyChanged("peakKnee_str"); } }
            }
            else
            {
                if (cmd == Limiter_CMD.THRESHOLD)
                { if (rmsThresh < this.ThreshMax) { rmsThresh++; OnPropertyChanged("rmsThresh"); OnPropertyChanged("rmsThresh_str"); } }
                if (cmd == Limiter_CMD.ATTACK)
                { if (rmsAttack < this.AttackMax) { rmsAttack++; OnPropertyChanged("rmsAttack"); OnPropertyChanged("rmsAttack_str"); } }
                if (cmd == Limiter_CMD.HOLD)
                { if (rmsHold < this.HoldMax) { rmsHold++; OnPropertyChanged("rmsHold"); OnPropertyChanged("rmsHold_str"); } }
                if (cmd == Limiter_CMD.RELEASE)
                { if (rmsRelease < this.ReleaseMax) { rmsRelease++; OnPropertyChanged("rmsRelease"); OnPropertyChanged("rmsRelease_str"); } }
                if (cmd == Limiter_CMD.KNEE)
                { if (rmsKnee < this.KneeMax) { rmsKnee++; OnPropertyChanged("rmsKnee"); OnPropertyChanged("rmsKnee_str"); } }
            }
        }


        /// <summary>
        /// Lowers one setting by one unit only while it is above its minimum. Example: peakRelease
        /// at 5 equals ReleaseMin, so it stays at 5. Hold and knee stop at 0, so their ushort
        /// values never step below zero.
        /// </summary>
        public void DEC(Limiter_CMD cmd, LimiterType typ)
        {
            if (typ == LimiterType.PEAK)
            {
                if (cmd == Limiter_CMD.THRESHOLD)
                { if (peakThresh > this.ThreshMin) { peakThresh--; OnPropertyChanged("peakThresh"); OnPropertyChanged("peakThresh_str"); } }
                if (cmd == Limiter_CMD.HOLD)
                { if (peakHold > this.HoldMin) { peakHold--; OnPropertyChanged("peakHold"); OnPropertyChanged("peakHold_str"); } }
                if (cmd == Limiter_CMD.RELEASE)
                { if (peakRelease > this.ReleaseMin) { peakRelease--; OnPropertyChanged("peakRelease"); OnPropertyChanged("peakRelease_str"); } }
                if (cmd == Limiter_CMD.KNEE)
                { if (peakKnee > this.KneeMin) { peakKnee--; OnPropertyChanged("peakKnee"); OnPropertyChanged("peakKnee_str"); } }
            }
            else
            {
                if (cmd == Limiter_CMD.THRESHOLD)
                {
                    if (rmsThresh > this.ThreshMin)
                    {
                        rmsThresh--;
                        OnPropertyChanged("rmsThresh"); OnPropertyChanged("rmsThresh_str");
                    }
                }
                if (cmd == Limiter_CMD.ATTACK)
                { if (this.rmsAttack > this.AttackMin) { rmsAttack--; OnPropertyChanged("rmsAttack"); OnPropertyChanged("rmsAttack_str"); } }
                if (cmd == Limiter_CMD.HOLD)
                { if (rmsHold > this.HoldMin) { rmsHold--; OnPropertyChanged("rmsHold"); OnPropertyChanged("rmsHold_str"); } }
                if (cmd == Limiter_CMD.RELEASE)
                { if (rmsRelease > this.ReleaseMin) { rmsRelease--; OnPropertyChanged("rmsRelease"); OnPropertyChanged("rmsRelease_str"); } }
                if (cmd == Limiter_CMD.KNEE)
                { if (rmsKnee > this.KneeMin) { rmsKnee--; OnPropertyChanged("rmsKnee"); OnPropertyChanged("rmsKnee_str"); } }
            }
        }

        /// <summary>
        /// Announces LimiterBypass and every numeric and text limiter property on both sides. The
        /// LimiterBypass setter raises no event itself, so this call is how bound views learn of a
        /// changed bypass.
        /// </summary>
        public void UpdateData()
        {
            OnPropertyChanged("LimiterBypass");
            OnPropertyChanged("peakThresh");
            OnPropertyChanged("peakThresh_str");
            OnPropertyChanged("rmsThresh");
            OnPropertyChanged("rmsThresh_str");
            OnPropertyChanged("rmsAttack");
            OnPropertyChanged("rmsAttack_str");
            OnPropertyChanged("peakHold");
            OnPropertyChanged("peakHold_str");
            OnPropertyChanged("rmsHold"); ;
            OnPropertyChanged("rmsHold_str");
            OnPropertyChanged("peakRelease");
            OnPropertyChanged("peakRelease_str");
            OnPropertyChanged("rmsRelease"); ;
            OnPropertyChanged("rmsRelease_str");
            OnPropertyChanged("peakKnee");
            OnPropertyChanged("peakKnee_str");
            OnPropertyChanged("rmsKnee");
            OnPropertyChanged("rmsKnee_str");
        }

        /// <summary>
        /// Announces only the properties tied to cmd, on both limiter kinds, and ALL delegates to
        /// the full overload. A cmd matching none of the branches raises nothing.
        /// </summary>
        public void UpdateData(Limiter_CMD cmd)
        {
            if (cmd == Limiter_CMD.ALL)
            {
                UpdateData();
                return;
            }

            if(cmd == Limiter_CMD.BYPASS)
            {
                OnPropertyChanged("LimiterBypass"); return;
            }

            if(cmd == Limiter_CMD.THRESHOLD)
            {
                OnPropertyChanged("peakThresh");
                OnPropertyChanged("peakThresh_str");
                OnPropertyChanged("rmsThresh");
                OnPropertyChanged("rmsThresh_str");
                return;
            }

            if(cmd== Limiter_CMD.ATTACK)
            {
                OnPropertyChanged("rmsAttack");
                OnPropertyChanged("rmsAttack_str");
                return;
            }

            if(cmd == Limiter_CMD.HOLD)
            {
                OnPropertyChanged("peakHold");
                OnPropertyChanged("peakHold_str");
                OnPropertyChanged("rmsHold");
                OnPropertyChanged("rmsHold_str");
                return;
            }
            
            if(cmd == Limiter_CMD.RELEASE)
            {
                OnPropertyChanged("peakRelease");
                OnPropertyChanged("peakRelease_str");
                OnPropertyChanged("rmsRelease");
                OnPropertyChanged("rmsRelease_str");
                return;
            }

            if(cmd == Limiter_CMD.KNEE)
            {
                OnPropertyChanged("peakKnee");
                OnPropertyChanged("peakKnee_str");
                OnPropertyChanged("rmsKnee");
                OnPropertyChanged("rmsKnee_str");
                return;
            }
        }

        /// <summary>
        /// Leaves both blocks null, so neither limiter shows and every getter returns its minimum.
        /// </summary>
        public Limiter_EXP_mobile()
        { }

        /// <summary>
        /// hdr.DeviceID must index DSPdata.arrDevice. devModel must be set before CreateLimitData,
        /// which reads it.
        /// </summary>
        public Limiter_EXP_mobile(kStruct.tag_module_header hdr)
        {
            this.modData = hdr;
            this.devModel = DSPdata.arrDevice[modData.DeviceID].ModelData;
            CreateLimitData();
        }

        /// <summary>
        /// The two checks are independent, so a device can get a peak block, an RMS block, both or
        /// neither.
        /// </summary>
        void CreateLimitData()
        {
            if (devModel.Output_limit_peak == LimiterFormat.ADAU1452_LIMIT)
            {
                this.PeakData = new Limiter_EXP_DATA(modData, LimiterType.PEAK);
            }
            if (devModel.Output_limit_rms == LimiterFormat.ADAU1452_LIMIT)
            {
                this.RMSdata = new Limiter_EXP_DATA(modData, LimiterType.RMS);
            }
        }
    }
}
