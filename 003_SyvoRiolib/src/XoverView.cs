/*
 * Presents one channel's crossover as bindable values, with xovType choosing the high-pass or the
 * low-pass side. Every getter first refreshes XoverData through GetXovData, using the group copy
 * when the header's GroupID is above 0 and the device copy otherwise. Setters write through
 * XoverAt to this channel first, then to each channel listed in chLink. ButtonContext and
 * FreqContext follow the side xovType selects. For that reason SetXover sets the type before
 * assigning a value, so the notifications raised by the setter describe the right side.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib.ViewModels
{
    public class XoverView : INotifyPropertyChanged
    {
        /// <summary>
        /// Values compared against xovType. Anything other than XovTypeLPF, including the default
        /// 0, counts as high-pass.
        /// </summary>
        private const byte XovTypeHPF = 8;
        private const byte XovTypeLPF = 9;

        /// <summary>
        /// Channels linked to this one, from ManageDSP.GetChannelLink. Every setter reads its
        /// Length, so it must not be null; UpdateLINK refreshes it.
        /// </summary>
        public int[] chLink;
        /// <summary>
        /// Crossover last read for this channel, overwritten by GetXovData on each getter call.
        /// </summary>
        public DataStruct.tag_crossover XoverData;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        //업데이트
        public void UpdateContext()
        {
            // Getters reload on their own too; this call refreshes XoverData for code that reads
            // the field directly.
            GetXovData();
            OnPropertyChanged("ButtonContext");
            OnPropertyChanged("FreqContext");
        }

        /// <summary>
        /// Highest valid index of FFTConstaint.FreqTable. For a table of n entries it is n - 1.
        /// </summary>
        public int MaxFreq
        {
            get
            {
                return (FFTConstaint.FreqTable.Length - 1);
            }
        }

        public byte xovType
        { get; set; }

        /// <summary>
        /// On the side xovType selects, a bypass field of 0 maps to BYPASS and any nonzero value to
        /// UNBYPASS.
        /// </summary>
        public kBYPASS xovBypass
        {
            get
            {
                if (xovType == XovTypeLPF)
                {
                    if (LPFbypass == 0) return kBYPASS.BYPASS;
                    else return kBYPASS.UNBYPASS;
                }
                else
                {
                    if (HPFbypass == 0) return kBYPASS.BYPASS;
                    else return kBYPASS.UNBYPASS;
                }
            }
        }

        /// <summary>
        /// Returns a resource name. It gives the off key when the selected side's bypass field is
        /// 0, and otherwise binding_EQ_on, which SetTheme may have replaced.
        /// </summary>
        public string ButtonContext
        {
            get
            {
                if (xovType == XovTypeLPF)
                {
                    if (LPFbypass == 0) return "eq_off_small";
                    else return binding_EQ_on;
                }
                else
                {
                    if (HPFbypass == 0) return "eq_off_small";
                    else return binding_EQ_on;
                }
            }
        }
        public int FreqContext
        {
            get
            {
                if (xovType == XovTypeLPF)
                    return LPFfreq;
                else
                    return HPFfreq;
            }
        }

        /// <summary>
        /// The getter reloads XoverData before reading, so it reflects writes made through XoverAt
        /// or elsewhere.
        /// </summary>
        public byte HPFbypass
        {
            get {
                GetXovData();
                return XoverData.highpass.bypass; 
            }
            // Only ButtonContext is announced; HPFbypass itself raises no event.
            set
            {
                //원본
                XoverAt(modData.chindex).highpass.bypass = value;
                //변경
                if (chLink.Length > 0)
                {
                    for (var i = 0; i < chLink.Length; i++)
                    {
                        XoverAt(chLink[i]).highpass.bypass = value;
                    }
                }
                OnPropertyChanged("ButtonContext");
            }
        }
        public ushort HPFfreq
        {
            get
            {
                GetXovData();

                return XoverData.highpass.freq;
            }
            set
            {
                //원본
                XoverAt(modData.chindex).highpass.freq = value;
                //변경
                if (chLink.Length > 0)
                {
                    for (var i = 0; i < chLink.Length; i++)
                    {
                        XoverAt(chLink[i]).highpass.freq = value;
                    }
                }
                OnPropertyChanged("FreqContext");
            }
        }
        public byte HPFtype
        {
            get
            {
                GetXovData();

                return XoverData.highpass.type;
            }
            // Type setters propagate to linked channels the same way but raise no notification.
            set
            {
                //원본
                XoverAt(modData.chindex).highpass.type = value;
                //변경
                if (chLink.Length > 0)
                {
                    for (var i = 0; i < chLink.Length; i++)
                    {
                        XoverAt(chLink[i]).highpass.type = value;
                    }
                }
            }
        }
        public byte LPFbypass
        {
            get
            {
                GetXovData();
                return XoverData.lowpass.bypass; 
            }
            set
            {
                //원본
                XoverAt(modData.chindex).lowpass.bypass = value;
                //변경
                if (chLink.Length > 0)
                {
                    for (var i = 0; i < chLink.Length; i++)
                    {
                        XoverAt(chLink[i]).lowpass.bypass = value;
                    }
                }
                // ButtonContext depends on this value whenever xovType selects the low-pass.
                OnPropertyChanged("ButtonContext");
            }
        }
        public ushort LPFfreq
        {
            get
            {
                GetXovData();
                return XoverData.lowpass.freq;
                 
            }
            set
            {
                //원본
                XoverAt(modData.chindex).lowpass.freq = value;
                //변경
                if (chLink.Length > 0)
                {
                    for (var i = 0; i < chLink.Length; i++)
                    {
                        XoverAt(chLink[i]).lowpass.freq = value;
                    }
                }
                OnPropertyChanged("FreqContext");
            }
        }
        public byte LPFtype
        {
            get
            {
                GetXovData();
                return XoverData.lowpass.type;
            }
            set
            {
                //원본
                XoverAt(modData.chindex).lowpass.type = value;
                //변경
                if (chLink.Length > 0)
                {
                    for (var i = 0; i < chLink.Length; i++)
                    {
                        XoverAt(chLink[i]).lowpass.type = value;
                    }
                }
            }
        }

        /// <summary>
        /// 상태변경용 !!
        /// </summary>
        public void HPFflip()
        {
            // Only 0 turns into 1; any nonzero value, such as 2, turns into 0. The write goes
            // through the setter, so linked channels follow.
            if (HPFbypass == 0) HPFbypass = 1;
            else HPFbypass = 0;
        }

        public void LPFflip()
        {
            if (LPFbypass == 0) LPFbypass = 1;
            else LPFbypass = 0;

        }

        /// <summary>
        /// Copies the one field named by cmd from setData into this channel and its links. Setting
        /// xovType first makes the setter's ButtonContext or FreqContext event read the matching
        /// side. Any other cmd changes nothing.
        /// </summary>
        public void SetXover(kStruct.EQ_CMD cmd, DataStruct.tag_crossover setData)
        {
            switch (cmd)
            {
                case kStruct.EQ_CMD.HP_BYPASS:
                    xovType = XovTypeHPF;
                    HPFbypass = setData.highpass.bypass; break;
                case kStruct.EQ_CMD.HP_FREQ:
                    xovType = XovTypeHPF;
                    HPFfreq = setData.highpass.freq; break;
                case kStruct.EQ_CMD.HP_TYPE:
                    xovType = XovTypeHPF;
                    HPFtype = setData.highpass.type; break;
                case kStruct.EQ_CMD.LP_BYPASS:
                    xovType = XovTypeLPF;
                    LPFbypass = setData.lowpass.bypass; break;
                case kStruct.EQ_CMD.LP_FREQ:
                    xovType = XovTypeLPF;
                    LPFfreq = setData.lowpass.freq; break;
                case kStruct.EQ_CMD.LP_TYPE:
                    xovType = XovTypeLPF;
                    LPFtype = setData.lowpass.type; break;
            }
        }

        /// <summary>
        /// Selects the side from cmd without writing any data. Any other cmd leaves xovType as it
        /// is.
        /// </summary>
        public void getXoverType(kStruct.EQ_CMD cmd)
        {
            switch (cmd)
            {
                case kStruct.EQ_CMD.HP_BYPASS:
                case kStruct.EQ_CMD.HP_FREQ:
                case kStruct.EQ_CMD.HP_TYPE:
                    xovType = XovTypeHPF;
                    break;
                case kStruct.EQ_CMD.LP_BYPASS:
                case kStruct.EQ_CMD.LP_FREQ:
                case kStruct.EQ_CMD.LP_TYPE:
                    xovType = XovTypeLPF;
                    break;
            }
        }

        /// <summary>
        /// The stored crossover of channel ch on this view's side: an input's own HPF, any other
        /// side's XOVER, in the group copy when GroupID is above 0 and in the device otherwise.
        /// </summary>
        ref DataStruct.tag_crossover XoverAt(int ch)
        {
            // The ref return lets callers' field writes land in the stored element itself.
            if (modData.GroupID > 0)
            {
                if (modData.IOside == IOside.INPUT) return ref ManageGroup.arrGroupDevice[modData.GroupID].InputData[ch].HPF;
                return ref ManageGroup.arrGroupDevice[modData.GroupID].OutputData[ch].XOVER;
            }
            if (modData.IOside == IOside.INPUT) return ref DSPdata.arrDevice[modData.DeviceID].InputData[ch].HPF;
            return ref DSPdata.arrDevice[modData.DeviceID].OutputData[ch].XOVER;
        }
        void GetXovData()
        {
            // Mirrors XoverAt for the header's own channel with one difference. An IOside other
            // than INPUT or OUTPUT leaves XoverData unchanged here, where XoverAt treats it as
            // output.
            if (modData.GroupID > 0)
            {
                if (modData.IOside == IOside.INPUT)
                {
                    XoverData = ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF;
                }
                else if (modData.IOside == IOside.OUTPUT)
                {
                    XoverData = ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER;
                }
            }
            else
            {
                if (modData.IOside == IOside.INPUT)
                {
                    XoverData = DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF;
                }
                else if (modData.IOside == IOside.OUTPUT)
                {
                    XoverData = DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER;
                }
            }
        }

        /// <summary>
        /// The header's GroupID, IOside, DeviceID and chindex together select the stored crossover.
        /// </summary>
        private kStruct.tag_module_header modData = new kStruct.tag_module_header((byte)0);
        /// <summary>
        /// Resource name shown while the selected filter is active.
        /// </summary>
        private string binding_EQ_on = "eq_on_small";
        /// <summary>
        /// 생성자
        /// </summary>
        public XoverView(kStruct.tag_module_header hdr)
        {
            // chLink must be set before any setter runs, and GetXovData fills XoverData for the
            // first direct read.
            this.modData = hdr;
            this.chLink = ManageDSP.GetChannelLink(modData);
            GetXovData();
            SetTheme();
            OnPropertyChanged("MaxFreq");
        }
        public XoverView(kStruct.tag_module_header hdr, byte type)
        {
            // Same as the other constructor, but it also fixes the side to type up front.
            this.modData = hdr;
            this.chLink = ManageDSP.GetChannelLink(modData);
            this.xovType = type;
            GetXovData();
            SetTheme();
            OnPropertyChanged("MaxFreq");
        }
        /// <summary>
        /// 테마에 따른 컬러변경
        /// </summary>
        void SetTheme()
        {
            // Only this OEM id swaps the on-key; all others keep the default.
            if (kStruct.OEMid == OEMname.Phantom)
            {
                this.binding_EQ_on = "phantom_eq_on";
            }
        }
        /// <summary>
        /// Sends one crossover field of this channel to the device.
        /// </summary>
        public void SendDataToDSP(kStruct.EQ_CMD cmd)
        {
            ManageDSP.OUTPUT_XOVER(modData, cmd);
        }
        public void UpdateLINK()
        {
            // Rereads the links so later setters propagate to the current set of channels.
            this.chLink = ManageDSP.GetChannelLink(modData);
        }
    }
}
