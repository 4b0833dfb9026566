// SyvoRio.lib/ViewModels/Xover_DATA.cs
// ─────────────────────────────────────────────────
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib.ViewModels
{
    // =========================================================
    // Xover_DATA  —  HPF/LPF XOVER per-channel data binding
    //
    // HPFparam/LPFparam → FilterDSP 직접 사용
    // ManageDSP.OUTPUT_XOVER() / GetChannelLink() 사용
    // =========================================================
    public class Xover_DATA : INotifyPropertyChanged
    {
        // ── Fields ───────────────────────────────────────────
        kStruct.tag_module_header modData = new kStruct.tag_module_header(0);
        /// <summary>
        /// Channel indices linked to this one, filled by ManageDSP.GetChannelLink in the header
        /// constructor. Every setter below copies its value to each listed index, on the same side
        /// and in the same store as the main channel. It starts as an empty array, so with the
        /// parameterless constructor the link loops run zero times.
        /// </summary>
        public int[]              chLink  = new int[0];

        /// <summary>
        /// Gate for the frequency labels. While false, HPFfreq_str and LPFfreq_str return a fixed
        /// literal without reading the store or the frequency table. Only the header constructor
        /// sets it, and only after UpdateXoverParam has run.
        /// </summary>
        public bool NewSession;

        /// <summary>
        /// Filter descriptors filled from the store by UpdateXoverParam. After that, the frequency
        /// setters keep Freq_DSP in step on each change, while type and bypass are refreshed only
        /// by calling UpdateXoverParam again.
        /// </summary>
        public FilterDSP HPFparam = new FilterDSP();
        public FilterDSP LPFparam = new FilterDSP();

        // ── Backing fields ────────────────────────────────────
        private byte   HPFbypass_val;
        /// <summary>
        /// Cached copies of the last value read or written through this object. Setters compare
        /// against these rather than against the store, which they have already overwritten, to
        /// decide whether to send a DSP command and raise notifications. The type and frequency
        /// getters refresh them on every read.
        /// </summary>
        private byte   HPFtype_val;
        private ushort HPFfreq_val;
        private byte   LPFbypass_val;
        private byte   LPFtype_val;
        private ushort LPFfreq_val;

        /// <summary>
        /// Choice lists for the two type selectors, one instance per filter. Both get identical
        /// entries in the header constructor and stay empty with the parameterless one.
        /// </summary>
        List<XoverType_cls> HPFtypeItemVal = new List<XoverType_cls>();
        List<XoverType_cls> LPFtypeItemVal = new List<XoverType_cls>();

        // ── INotifyPropertyChanged ────────────────────────────
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When a setter calls this with no argument, the compiler supplies that setter's property
        /// name. With no subscribers, the null-conditional call does nothing.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Keeps the default header, an empty link array, empty type lists and NewSession false. No
        /// store lookup happens at construction.
        /// </summary>
        public Xover_DATA() { }

        /// <summary>
        /// The header must be stored first, because GetChannelLink reads it and UpdateXoverParam's
        /// getters route through its GroupID, IOside, DeviceID and chindex.
        /// </summary>
        public Xover_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;

            chLink = ManageDSP.GetChannelLink(modData);

            // Adds one entry per XoverType name, with TypeID equal to its position. For example,
            // the third name gets TypeID 2, matching the type byte value at that index.
            for (int i = 0; i < EQconstaint.XoverType.Length; i++)
            {
                HPFtypeItemVal.Add(new XoverType_cls { TypeID = (byte)i, TypeName = EQconstaint.XoverType[i] });
                LPFtypeItemVal.Add(new XoverType_cls { TypeID = (byte)i, TypeName = EQconstaint.XoverType[i] });
            }

            // Copies current store values into HPFparam and LPFparam. Through the type and
            // frequency getters, it also primes the cached comparison fields before any setter can
            // run.
            UpdateXoverParam();
            NewSession = true;
        }

        // ── HPFbypass ─────────────────────────────────────────
        public byte HPFbypass
        {
            // Routing used by every property here. A GroupID above zero selects the group store
            // indexed by GroupID, otherwise the device store indexed by DeviceID. IOside 0 selects
            // the input channel's HPF block; any other IOside selects the output channel's XOVER
            // block. For example, GroupID 0, DeviceID 2, IOside 1, chindex 3 reads
            // DSPdata.arrDevice[2].OutputData[3].XOVER.highpass.
            get
            {
                if (modData.GroupID > 0)
                    return ((byte)modData.IOside == 0)
                        ? ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF.highpass.bypass
                        : ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.highpass.bypass;

                return ((byte)modData.IOside == 0)
                    ? DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF.highpass.bypass
                    : DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.highpass.bypass;
            }
            // Writes the main channel and then each linked channel, but sends no DSP command and
            // raises no notification. HPFtoggle and HPFbypassState send HP_BYPASS after calling
            // this setter.
            set
            {
                if (modData.GroupID > 0)
                {
                    if ((byte)modData.IOside == 0)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF.highpass.bypass = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.highpass.bypass = value;
                }
                else
                {
                    if ((byte)modData.IOside == 0)
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF.highpass.bypass = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.highpass.bypass = value;
                }

                if (chLink.Length != 0)
                {
                    // Linked channels use the same store and IOside choice as the main channel;
                    // only the channel index changes. For example, chindex 0 with chLink {1} on
                    // the input side writes InputData[0] and then InputData[1].
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if ((byte)modData.IOside == 0)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].HPF.highpass.bypass = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].XOVER.highpass.bypass = value;
                        }
                        else
                        {
                            if ((byte)modData.IOside == 0)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].HPF.highpass.bypass = value;
                            else
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].XOVER.highpass.bypass = value;
                        }
                    }
                }
            }
        }

        // ── HPFtype ───────────────────────────────────────────
        public byte HPFtype
        {
            get
            {
                // Reading also refreshes HPFtype_val, so the setter's change test compares against
                // the value last read or written through this object.
                if (modData.GroupID > 0)
                    HPFtype_val = ((byte)modData.IOside == 0)
                        ? ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF.highpass.type
                        : ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.highpass.type;
                else
                    HPFtype_val = ((byte)modData.IOside == 0)
                        ? DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF.highpass.type
                        : DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.highpass.type;

                return HPFtype_val;
            }
            // The store and the linked channels are written unconditionally. The DSP command and
            // the notification follow only when the value differs from the cached one.
            set
            {
                if (modData.GroupID > 0)
                {
                    if ((byte)modData.IOside == 0)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF.highpass.type = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.highpass.type = value;
                }
                else
                {
                    if ((byte)modData.IOside == 0)
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF.highpass.type = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.highpass.type = value;
                }

                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if ((byte)modData.IOside == 0)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].HPF.highpass.type = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].XOVER.highpass.type = value;
                        }
                        else
                        {
                            if ((byte)modData.IOside == 0)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].HPF.highpass.type = value;
                            else
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].XOVER.highpass.type = value;
                        }
                    }
                }

                if (HPFtype_val != value)
                {
                    HPFtype_val = value;
                    // OUTPUT_XOVER is called once with this object's header, even when linked
                    // channels were also written above.
                    ManageDSP.OUTPUT_XOVER(modData, kStruct.EQ_CMD.HP_TYPE);
                    // With no argument, CallerMemberName makes this raise the change notice for
                    // HPFtype.
                    OnPropertyChanged();
                }
            }
        }

        // ── HPFfreq ───────────────────────────────────────────
        public ushort HPFfreq
        {
            // The value is an index into FFTConstaint.FreqTable, not a frequency in hertz, as
            // HPFfreq_str shows by looking it up there. Reading also refreshes HPFfreq_val.
            get
            {
                if (modData.GroupID > 0)
                    HPFfreq_val = ((byte)modData.IOside == 0)
                        ? ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF.highpass.freq
                        : ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.highpass.freq;
                else
                    HPFfreq_val = ((byte)modData.IOside == 0)
                        ? DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF.highpass.freq
                        : DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.highpass.freq;

                return HPFfreq_val;
            }
            // Same order as the other setters: main channel, then linked channels, then the change
            // test against the cached value.
            set
            {
                if (modData.GroupID > 0)
                {
                    if ((byte)modData.IOside == 0)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF.highpass.freq = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.highpass.freq = value;
                }
                else
                {
                    if ((byte)modData.IOside == 0)
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF.highpass.freq = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.highpass.freq = value;
                }

                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if ((byte)modData.IOside == 0)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].HPF.highpass.freq = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].XOVER.highpass.freq = value;
                        }
                        else
                        {
                            if ((byte)modData.IOside == 0)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].HPF.highpass.freq = value;
                            else
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].XOVER.highpass.freq = value;
                        }
                    }
                }

                // On a change, HPFparam.Freq_DSP is kept in step, HP_FREQ is sent, and only
                // HPFfreq_str is announced. HPFfreq itself is announced by INC_HPF, DEC_HPF and
                // UpdateData.
                if (HPFfreq_val != value)
                {
                    HPFfreq_val         = value;
                    HPFparam.Freq_DSP   = value;   // FilterDSP 갱신
                    ManageDSP.OUTPUT_XOVER(modData, kStruct.EQ_CMD.HP_FREQ);
                    OnPropertyChanged("HPFfreq_str");
                }
            }
        }

        // ── LPFbypass ─────────────────────────────────────────
        public byte LPFbypass
        {
            // Same routing as HPFbypass, but reads the lowpass half of the input HPF or output
            // XOVER block.
            get
            {
                if (modData.GroupID > 0)
                    return ((byte)modData.IOside == 0)
                        ? ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF.lowpass.bypass
                        : ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.lowpass.bypass;

                return ((byte)modData.IOside == 0)
                    ? DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF.lowpass.bypass
                    : DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.lowpass.bypass;
            }
            // Like the HPFbypass setter, this stores the value and copies it to linked channels
            // without sending a command. LPFtoggle and LPFbypassState send LP_BYPASS.
            set
            {
                if (modData.GroupID > 0)
                {
                    if ((byte)modData.IOside == 0)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF.lowpass.bypass = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.lowpass.bypass = value;
                }
                else
                {
                    if ((byte)modData.IOside == 0)
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF.lowpass.bypass = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.lowpass.bypass = value;
                }

                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if ((byte)modData.IOside == 0)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].HPF.lowpass.bypass = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].XOVER.lowpass.bypass = value;
                        }
                        else
                        {
                            if ((byte)modData.IOside == 0)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].HPF.lowpass.bypass = value;
                            else
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].XOVER.lowpass.bypass = value;
                        }
                    }
                }
            }
        }

        // ── LPFtype ───────────────────────────────────────────
        public byte LPFtype
        {
            // Refreshes LPFtype_val on every read, so the setter's change test has a current
            // baseline.
            get
            {
                if (modData.GroupID > 0)
                    LPFtype_val = ((byte)modData.IOside == 0)
                        ? ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF.lowpass.type
                        : ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.lowpass.type;
                else
                    LPFtype_val = ((byte)modData.IOside == 0)
                        ? DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF.lowpass.type
                        : DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.lowpass.type;

                return LPFtype_val;
            }
            set
            {
                if (modData.GroupID > 0)
                {
                    if ((byte)modData.IOside == 0)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF.lowpass.type = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.lowpass.type = value;
                }
                else
                {
                    if ((byte)modData.IOside == 0)
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF.lowpass.type = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.lowpass.type = value;
                }

                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if ((byte)modData.IOside == 0)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].HPF.lowpass.type = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].XOVER.lowpass.type = value;
                        }
                        else
                        {
                            if ((byte)modData.IOside == 0)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].HPF.lowpass.type = value;
                            else
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].XOVER.lowpass.type = value;
                        }
                    }
                }

                // On a change, this sends LP_TYPE once for this header. Unlike HPFtype, it raises
                // no property notification.
                if (LPFtype_val != value)
                {
                    LPFtype_val = value;
                    ManageDSP.OUTPUT_XOVER(modData, kStruct.EQ_CMD.LP_TYPE);
                }
            }
        }

        // ── LPFfreq ───────────────────────────────────────────
        public ushort LPFfreq
        {
            // Index into FFTConstaint.FreqTable, read the same way as HPFfreq. Each read refreshes
            // LPFfreq_val.
            get
            {
                if (modData.GroupID > 0)
                    LPFfreq_val = ((byte)modData.IOside == 0)
                        ? ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF.lowpass.freq
                        : ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.lowpass.freq;
                else
                    LPFfreq_val = ((byte)modData.IOside == 0)
                        ? DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF.lowpass.freq
                        : DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.lowpass.freq;

                return LPFfreq_val;
            }
            set
            {
                if (modData.GroupID > 0)
                {
                    if ((byte)modData.IOside == 0)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF.lowpass.freq = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.lowpass.freq = value;
                }
                else
                {
                    if ((byte)modData.IOside == 0)
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF.lowpass.freq = value;
                    else
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.lowpass.freq = value;
                }

                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if ((byte)modData.IOside == 0)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].HPF.lowpass.freq = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].XOVER.lowpass.freq = value;
                        }
                        else
                        {
                            if ((byte)modData.IOside == 0)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].HPF.lowpass.freq = value;
                            else
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].XOVER.lowpass.freq = value;
                        }
                    }
                }

                // Mirrors HPFfreq: LPFparam.Freq_DSP is updated, LP_FREQ is sent, and LPFfreq_str
                // is announced.
                if (LPFfreq_val != value)
                {
                    LPFfreq_val         = value;
                    LPFparam.Freq_DSP   = value;
                    ManageDSP.OUTPUT_XOVER(modData, kStruct.EQ_CMD.LP_FREQ);
                    OnPropertyChanged("LPFfreq_str");
                }
            }
        }

        // ── 목록 ──────────────────────────────────────────────
        public List<XoverType_cls> HPFtypeItem => HPFtypeItemVal;
        /// <summary>
        /// Both type lists are exposed as the same instances built in the constructor. UpdateType
        /// re-announces them without rebuilding them.
        /// </summary>
        public List<XoverType_cls> LPFtypeItem => LPFtypeItemVal;

        // ── freqMaxIndex: FFTConstaint.FreqTable 사용
        public int freqMaxIndex => FFTConstaint.FreqTable.Length - 1;

        // ── String ────────────────────────────────────────────
        public string HPFfreq_str =>
            NewSession ? TConvert.KiloFormat(FFTConstaint.FreqTable[HPFfreq]) + "hz" : "102hz";

        /// <summary>
        /// Both labels turn the stored index into text. The index selects a FreqTable entry,
        /// TConvert.KiloFormat formats it, and "hz" is appended. Before NewSession is set, the
        /// ternary returns the fixed literal and never evaluates the frequency getter.
        /// </summary>
        public string LPFfreq_str =>
            NewSession ? TConvert.KiloFormat(FFTConstaint.FreqTable[LPFfreq]) + "hz" : "102hz";

        // ── Toggle (HPF/LPF bypass bool) ──────────────────────
        public bool HPFtoggle
        {
            // The getter caches HPFbypass_val so the setter can tell whether the new value
            // differs. Any nonzero byte reads as true.
            get { HPFbypass_val = HPFbypass; return HPFbypass != 0; }
            // True writes 1 and false writes 0 through HPFbypass, which also updates linked
            // channels. HP_BYPASS is sent only when the stored byte differs from the cache. For
            // example, with a cache of 0, setting true stores 1, sends the command and sets the
            // cache to 1; setting true again sends nothing.
            set
            {
                HPFbypass = value ? (byte)1 : (byte)0;
                if (HPFbypass_val != HPFbypass)
                {
                    HPFbypass_val = HPFbypass;
                    ManageDSP.OUTPUT_XOVER(modData, kStruct.EQ_CMD.HP_BYPASS);
                }
            }
        }

        /// <summary>
        /// Lowpass counterpart of HPFtoggle: it caches on read and sends LP_BYPASS only when the
        /// stored byte changes.
        /// </summary>
        public bool LPFtoggle
        {
            get { LPFbypass_val = LPFbypass; return LPFbypass != 0; }
            set
            {
                LPFbypass = value ? (byte)1 : (byte)0;
                if (LPFbypass_val != LPFbypass)
                {
                    LPFbypass_val = LPFbypass;
                    ManageDSP.OUTPUT_XOVER(modData, kStruct.EQ_CMD.LP_BYPASS);
                }
            }
        }

        // ── kBYPASS 3-state ───────────────────────────────────
        public kBYPASS HPFbypassState
        {
            // Maps byte 0 to BYPASS and any nonzero byte to UNBYPASS. This matches HPFtoggle,
            // where true writes 1.
            get => HPFbypass == 0 ? kBYPASS.BYPASS : kBYPASS.UNBYPASS;
            // FLIP inverts the current byte (0 becomes 1, nonzero becomes 0), UNBYPASS writes 1,
            // and any other value writes 0. HP_BYPASS is sent every time, even when nothing
            // changed. HPFbypass_val is not touched, so HPFtoggle's next comparison still uses its
            // own last cached value.
            set
            {
                if (value == kBYPASS.FLIP)      HPFbypass = (byte)(HPFbypass == 0 ? 1 : 0);
                else if (value == kBYPASS.UNBYPASS) HPFbypass = 1;
                else                                HPFbypass = 0;
                ManageDSP.OUTPUT_XOVER(modData, kStruct.EQ_CMD.HP_BYPASS);
            }
        }

        /// <summary>
        /// Lowpass counterpart of HPFbypassState with the same three-way mapping. It always sends
        /// LP_BYPASS.
        /// </summary>
        public kBYPASS LPFbypassState
        {
            get => LPFbypass == 0 ? kBYPASS.BYPASS : kBYPASS.UNBYPASS;
            set
            {
                if (value == kBYPASS.FLIP)      LPFbypass = (byte)(LPFbypass == 0 ? 1 : 0);
                else if (value == kBYPASS.UNBYPASS) LPFbypass = 1;
                else                                LPFbypass = 0;
                ManageDSP.OUTPUT_XOVER(modData, kStruct.EQ_CMD.LP_BYPASS);
            }
        }

        // ── UpdateData ────────────────────────────────────────
        public void UpdateData()
        {
            // Raises change notices for all eight bound properties. Each getter then rereads the
            // store, so the view is refreshed without any DSP command being sent.
            OnPropertyChanged("HPFtoggle");
            OnPropertyChanged("LPFtoggle");
            OnPropertyChanged("HPFtype");
            OnPropertyChanged("LPFtype");
            OnPropertyChanged("HPFfreq");
            OnPropertyChanged("LPFfreq");
            OnPropertyChanged("HPFfreq_str");
            OnPropertyChanged("LPFfreq_str");
        }

        /// <summary>
        /// Narrow refresh: only HP_FREQ and LP_FREQ raise notices, for the index and its label. Any
        /// other command does nothing.
        /// </summary>
        public void UpdateData(kStruct.EQ_CMD cmd)
        {
            if (cmd == kStruct.EQ_CMD.HP_FREQ)
            {
                OnPropertyChanged("HPFfreq");
                OnPropertyChanged("HPFfreq_str");
            }
            else if (cmd == kStruct.EQ_CMD.LP_FREQ)
            {
                OnPropertyChanged("LPFfreq");
                OnPropertyChanged("LPFfreq_str");
            }
        }

        /// <summary>
        /// Re-announces both type lists. They are not rebuilt here, so only changes made to the
        /// existing list instances become visible.
        /// </summary>
        public void UpdateType()
        {
            OnPropertyChanged("HPFtypeItem");
            OnPropertyChanged("LPFtypeItem");
        }

        /// <summary>
        /// Copies the six current store values into the FilterDSP objects. The bypass getters do
        /// not cache; the type and frequency getters also refresh their cached fields as a side
        /// effect.
        /// </summary>
        public void UpdateXoverParam()
        {
            HPFparam.Bypass_DSP = HPFbypass;
            HPFparam.Type_DSP   = HPFtype;
            HPFparam.Freq_DSP   = HPFfreq;
            LPFparam.Bypass_DSP = LPFbypass;
            LPFparam.Type_DSP   = LPFtype;
            LPFparam.Freq_DSP   = LPFfreq;
        }

        // ── INC/DEC ───────────────────────────────────────────
        public void INC_HPF()
        {
            // The upper bound keeps the index inside FreqTable. With a 121-entry table,
            // freqMaxIndex is 120, and an index already at 120 is left unchanged.
            if (HPFfreq < freqMaxIndex)
            {
                // ++ reads through the getter and writes through the setter. The setter therefore
                // already stores the new index, updates linked channels and HPFparam, sends
                // HP_FREQ and announces the label. The call below then sends HP_FREQ again and
                // adds the HPFfreq notice.
                HPFfreq++;
                ManageDSP.OUTPUT_XOVER(modData, kStruct.EQ_CMD.HP_FREQ);
                OnPropertyChanged("HPFfreq");
                OnPropertyChanged("HPFfreq_str");
            }
        }

        public void DEC_HPF()
        {
            // The zero check stops the ushort index from wrapping. An unchecked decrement of 0
            // would yield 65535, far past the end of the table.
            if (HPFfreq != 0)
            {
                HPFfreq--;
                ManageDSP.OUTPUT_XOVER(modData, kStruct.EQ_CMD.HP_FREQ);
                OnPropertyChanged("HPFfreq");
                OnPropertyChanged("HPFfreq_str");
            }
        }

        /// <summary>
        /// Lowpass counterpart of INC_HPF, bounded by freqMaxIndex and issuing LP_FREQ through both
        /// the setter and the explicit call.
        /// </summary>
        public void INC_LPF()
        {
            if (LPFfreq < freqMaxIndex)
            {
                LPFfreq++;
                ManageDSP.OUTPUT_XOVER(modData, kStruct.EQ_CMD.LP_FREQ);
                OnPropertyChanged("LPFfreq");
                OnPropertyChanged("LPFfreq_str");
            }
        }

        public void DEC_LPF()
        {
            // Same zero guard as DEC_HPF, keeping the lowpass index from wrapping below 0.
            if (LPFfreq != 0)
            {
                LPFfreq--;
                ManageDSP.OUTPUT_XOVER(modData, kStruct.EQ_CMD.LP_FREQ);
                OnPropertyChanged("LPFfreq");
                OnPropertyChanged("LPFfreq_str");
            }
        }
    }
}
