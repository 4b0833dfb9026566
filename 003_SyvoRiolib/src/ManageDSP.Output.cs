/*
 * Pushes output-channel settings to DSP units: delay time, delay bypass, gain, polarity and
 * limiter parameters. Each public setter first writes the new value into the in-memory model and
 * copies it onto every channel that GetChannelLink returns. The model is the group's copy in
 * ManageGroup.arrGroupDevice when hdr.GroupID is above zero, and the device's copy in
 * DSPdata.arrDevice otherwise. A low-level overload then runs once per target address, packing a
 * four-element Int16 payload of SET, channel index and value, sending it with sendUDP and echoing
 * the same array to PC clients through ConnPC.SendParamToClient. Overloads that take only the
 * header either resend what the model already holds or flip a two-state value, so the model must
 * already be filled when they are called.
 */
using System;

namespace SyvoRio.lib
{
    public partial class ManageDSP : ConnDSP
    {
        /// <summary>
        /// Stores val as the delay for hdr.chindex and its linked channels, then sends it. In group
        /// mode the group's copy is written and one packet goes to each GroupAr member address.
        /// Otherwise only the device's copy changes, and one packet goes to its devIPstring.
        /// </summary>
        public static void OUTPUT_DELAY(kStruct.tag_module_header hdr, UInt16 val)
        {
            // Indexes of channels linked to hdr.chindex; an empty array leaves only hdr.chindex
            // changed.
            int[] chLink = GetChannelLink(hdr);
            if (hdr.GroupID > 0)
            {
                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Delay.ms = val;
                //출력체널 링크 제어
                for (int i = 0; i < chLink.Length; i++)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[(int)chLink[i]].Delay.ms = val;
                }
                // Members are the first MemberCount entries of DSPdata.GroupAr's MemberIP list.
                // The gain, phase and limit setters instead resolve member addresses from MAC
                // strings.
                for (int i = 0; i < DSPdata.GroupAr[hdr.GroupID].MemberCount; i++)
                {
                    // The value sent is read back from the model after the store, narrowed to
                    // short, so the packet carries what was stored for hdr.chindex.
                    OUTPUT_DELAY(DSPdata.GroupAr[hdr.GroupID].MemberIP[i], hdr.chindex, (short)ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Delay.ms, hdr);
                }
            }
            else
            {
                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Delay.ms = val;
                //출력체널 링크 제어
                for (int i = 0; i < chLink.Length; i++)
                {
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[(int)chLink[i]].Delay.ms = val;
                }
                // Only hdr.chindex is sent; linked channels change in the model but get no packet
                // of their own from this call.
                OUTPUT_DELAY(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex, (short)DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Delay.ms, hdr);
            }

        }
        /// <summary>
        /// Resends the delay already held in the model for hdr.chindex without changing anything.
        /// Linked channels are neither updated nor sent.
        /// </summary>
        public static void OUTPUT_DELAY(kStruct.tag_module_header hdr)
        {
            if (hdr.GroupID > 0)
            {
                for (int i = 0; i < DSPdata.GroupAr[hdr.GroupID].MemberCount; i++)
                {
                    OUTPUT_DELAY(DSPdata.GroupAr[hdr.GroupID].MemberIP[i], hdr.chindex, (short)ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Delay.ms, hdr);
                }
            }
            else
            {
                OUTPUT_DELAY(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex, (short)DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Delay.ms, hdr);
            }
        }
        /// <summary>
        /// Sends one delay-time packet. Response.OutputDelay on DeviceAr[hdr.DeviceID] is
        /// incremented on every call, so a group send to three members raises it by three.
        /// </summary>
        static void OUTPUT_DELAY(string dspIP, int chindex, Int16 Tdelay, kStruct.tag_module_header hdr)
        {
            DSPdata.DeviceAr[hdr.DeviceID].Response.OutputDelay++;
            // Payload layout is [SET, channel, value, 0]. Index 3 is never written and keeps the
            // array default of zero.
            Int16[] recv_val = new Int16[4];
            recv_val[0] = (byte)ConfigSET.SET;
            recv_val[1] = (Int16)chindex;
            recv_val[2] = Tdelay;
            // ParameterID.ID_DELAY is narrowed to byte and cast to ProcID, so its numeric value
            // becomes the packet id. Status DATA marks the payload as the delay time, as opposed
            // to BYPASS for the flag.
            sendUDP(dspIP, (DataStruct.ProcID)(byte)DataStruct.ParameterID.ID_DELAY, (byte)ConfigStatus.DATA, recv_val);
            // The client echo reuses the same array but tags it with ProcID.ID_DELAY and passes
            // the original header.
            ConnPC.SendParamToClient(DataStruct.ProcID.ID_DELAY, (int)ConfigStatus.DATA, recv_val, hdr);
        }
        /// <summary>
        /// Sets the delay bypass byte exactly as given, with no check against the ConfigBypass
        /// values, copies it to linked channels and sends it. Group members are addressed through
        /// GroupAr's MemberIP list, as in OUTPUT_DELAY.
        /// </summary>
        public static void OUTPUT_DELAY_BYPASS(kStruct.tag_module_header hdr, byte bypass)
        {
            int[] chLink = GetChannelLink(hdr);
            if (hdr.GroupID > 0)
            {
                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Delay.bypass = bypass;
                for (int i = 0; i < chLink.Length; i++)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[(int)chLink[i]].Delay.bypass = bypass;
                }
                for (int i = 0; i < DSPdata.GroupAr[hdr.GroupID].MemberCount; i++)
                {
                    // The value sent is read back from the group model, which at this point equals
                    // the bypass argument.
                    OUTPUT_DELAY_BYPASS(DSPdata.GroupAr[hdr.GroupID].MemberIP[i], false, hdr.chindex, ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Delay.bypass, hdr);
                }
            }

            else
            {
                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Delay.bypass = bypass;
                for (int i = 0; i < chLink.Length; i++)
                {
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[(int)chLink[i]].Delay.bypass = bypass;
                }
                OUTPUT_DELAY_BYPASS(DSPdata.arrDevice[hdr.DeviceID].devIPstring, false, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Delay.bypass, hdr);
            }


        }
        /// <summary>
        /// Toggles delay bypass on hdr.chindex. OFF becomes ON, and every other stored value
        /// becomes OFF. The new state is then copied to linked channels and sent.
        /// </summary>
        public static void OUTPUT_DELAY_BYPASS(kStruct.tag_module_header hdr)
        {
            int[] chLink = GetChannelLink(hdr);
            if (hdr.GroupID > 0)
            {
                // Example: a stored OFF turns into ON. A stored ON, or any stray byte that is not
                // OFF, turns into OFF, so two calls in a row do not always return to the starting
                // value.
                if (ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Delay.bypass == (byte)ConfigBypass.OFF)
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Delay.bypass = (byte)ConfigBypass.ON;
                else
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Delay.bypass = (byte)ConfigBypass.OFF;
                for (int i = 0; i < chLink.Length; i++)
                {
                    // Linked channels take the freshly toggled value rather than being toggled
                    // themselves, so they end up equal to hdr.chindex even if they differed
                    // before.
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[(int)chLink[i]].Delay.bypass = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Delay.bypass;
                }
                for (int i = 0; i < DSPdata.GroupAr[hdr.GroupID].MemberCount; i++)
                {
                    OUTPUT_DELAY_BYPASS(DSPdata.GroupAr[hdr.GroupID].MemberIP[i], false, hdr.chindex, ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Delay.bypass, hdr);
                }
            }
            else
            {
                if (DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Delay.bypass == (byte)ConfigBypass.OFF)
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Delay.bypass = (byte)ConfigBypass.ON;
                else
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Delay.bypass = (byte)ConfigBypass.OFF;
                for (int i = 0; i < chLink.Length; i++)
                {
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[(int)chLink[i]].Delay.bypass = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Delay.bypass;
                }
                OUTPUT_DELAY_BYPASS(DSPdata.arrDevice[hdr.DeviceID].devIPstring, false, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Delay.bypass, hdr);
            }
        }
        /// <summary>
        /// Sets delay bypass from raw ids and builds an OUTPUT-side header to carry on the sends.
        /// It does not call GetChannelLink, so only chindex changes, even when other channels are
        /// linked to it.
        /// </summary>
        public static void OUTPUT_DELAY_BYPASS(int DeviceID, int chindex, int GroupID, byte Bypass)
        {
            kStruct.tag_module_header hdr = new kStruct.tag_module_header(DeviceID, chindex, GroupID, (IOside)(byte)IOside.OUTPUT);
            if (GroupID > 0)
            {
                ManageGroup.arrGroupDevice[GroupID].OutputData[chindex].Delay.bypass = Bypass;
                for (int i = 0; i < DSPdata.GroupAr[GroupID].MemberCount; i++)
                {
                    OUTPUT_DELAY_BYPASS(DSPdata.GroupAr[GroupID].MemberIP[i], false, chindex, ManageGroup.arrGroupDevice[GroupID].OutputData[chindex].Delay.bypass, hdr);
                }
            }
            else
            {
                DSPdata.arrDevice[DeviceID].OutputData[chindex].Delay.bypass = Bypass;
                OUTPUT_DELAY_BYPASS(DSPdata.arrDevice[DeviceID].devIPstring, false, chindex, DSPdata.arrDevice[DeviceID].OutputData[chindex].Delay.bypass, hdr);
            }
        }
        /// <summary>
        /// Sends one delay-bypass packet to dspIP with status BYPASS, then always echoes it to PC
        /// clients after the UDP send.
        /// </summary>
        public static void OUTPUT_DELAY_BYPASS(string dspIP, bool SendtoPC, int chindex, byte Bypass, kStruct.tag_module_header hdr)
        {
            // The OutputDelayBypass counter is bumped only for single-device sends (GroupID zero
            // or below); group sends leave it unchanged.
            if (hdr.GroupID < 1)
                DSPdata.DeviceAr[hdr.DeviceID].Response.OutputDelayBypass++;
            Int16[] recv_val = new Int16[4];
            recv_val[0] = (byte)ConfigSET.SET;
            recv_val[1] = (Int16)chindex;
            // The bypass byte widens to Int16 without change, e.g. a byte of 1 is sent as 1.
            recv_val[2] = Bypass;

            sendUDP(dspIP, (DataStruct.ProcID)(byte)DataStruct.ParameterID.ID_DELAY, (byte)ConfigStatus.BYPASS, recv_val);
            ConnPC.SendParamToClient(DataStruct.ProcID.ID_DELAY, (int)ConfigStatus.BYPASS, recv_val, hdr);
        }
        /// <summary>
        /// Stores gain for the channel and its links, then sends it. Group members are found by
        /// passing each MemberData MAC string to DSPdata.SearchIPFromMAC. The loop runs over
        /// ManageGroup's own MemberCount, not GroupAr's.
        /// </summary>
        public static void OUTPUT_GAIN(kStruct.tag_module_header hdr, short val)
        {
            int[] chLink = GetChannelLink(hdr);
            if (hdr.GroupID > 0)
            {
                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Gain = val;
                for (int i = 0; i < chLink.Length; i++)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[(int)chLink[i]].Gain = val;
                }
                for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
                {
                    // In group mode val is sent as passed, not re-read from the model; the two are
                    // equal after the stores above.
                    OUTPUT_GAIN(DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring), hdr.chindex, val, hdr);
                }

            }
            else
            {
                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Gain = val;
                for (int i = 0; i < chLink.Length; i++)
                {
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[(int)chLink[i]].Gain = val;
                }
                OUTPUT_GAIN(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex, val, hdr);
            }
        }
        /// <summary>
        /// Resends the gain already stored for hdr.chindex to the device or to every group member,
        /// changing nothing.
        /// </summary>
        public static void OUTPUT_GAIN(kStruct.tag_module_header hdr)
        {
            if (hdr.GroupID > 0)
            {
                for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
                {
                    OUTPUT_GAIN(DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring), hdr.chindex, ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Gain, hdr);
                }

            }
            else
            {
                OUTPUT_GAIN(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Gain, hdr);
            }
        }
        /// <summary>
        /// Gain packets go out under ParameterID.ID_OUTPUT with status GAIN. Unlike the delay
        /// sender, this one increments no response counter.
        /// </summary>
        static void OUTPUT_GAIN(string dspIP, int chindex, Int16 gain, kStruct.tag_module_header hdr)
        {
            Int16[] recv_val = new Int16[4];
            recv_val[0] = (byte)ConfigSET.SET;
            recv_val[1] = (Int16)chindex;
            recv_val[2] = gain;
            sendUDP(dspIP, (DataStruct.ProcID)(byte)DataStruct.ParameterID.ID_OUTPUT, (byte)ConfigStatus.GAIN, recv_val);
            ConnPC.SendParamToClient(DataStruct.ProcID.ID_OUTPUT, (int)ConfigStatus.GAIN, recv_val, hdr);
        }
        /// <summary>
        /// Stores the polarity byte as given for the channel and its links, then sends the stored
        /// value to the device or to each MAC-resolved group member.
        /// </summary>
        public static void OUTPUT_PHASE(kStruct.tag_module_header hdr, byte pol)
        {
            int[] chLink = GetChannelLink(hdr);
            if (hdr.GroupID > 0)
            {
                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].pol = pol;
                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[(int)chLink[i]].pol = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].pol;
                    }
                }
                for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
                {
                    OUTPUT_PHASE(DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring), hdr.chindex, ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].pol, hdr);
                }

            }
            else
            {
                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].pol = pol;
                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[(int)chLink[i]].pol = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].pol;
                    }
                }
                OUTPUT_PHASE(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].pol, hdr);
            }
        }
        /// <summary>
        /// Toggles polarity on hdr.chindex. NORMAL becomes INVERT, and any other stored value
        /// becomes NORMAL. Linked channels then copy the new value, and it is sent.
        /// </summary>
        public static void OUTPUT_PHASE(kStruct.tag_module_header hdr)
        {
            int[] chLink = GetChannelLink(hdr);
            if (hdr.GroupID > 0)
            {
                // Example: NORMAL turns into INVERT, while INVERT or any stray byte turns into
                // NORMAL.
                if (ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].pol == (byte)ConfigPhase.NORMAL)
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].pol = (byte)ConfigPhase.INVERT;
                else
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].pol = (byte)ConfigPhase.NORMAL;
                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[(int)chLink[i]].pol = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].pol;
                    }
                }
                for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
                {
                    OUTPUT_PHASE(DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring), hdr.chindex, ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].pol, hdr);
                }
            }
            else
            {
                if (DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].pol == (byte)ConfigPhase.NORMAL)
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].pol = (byte)ConfigPhase.INVERT;
                else
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].pol = (byte)ConfigPhase.NORMAL;
                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[(int)chLink[i]].pol = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].pol;
                    }
                }
                OUTPUT_PHASE(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].pol, hdr);
            }
        }

        /// <summary>
        /// Public single-target phase sender. It shares ParameterID.ID_OUTPUT with gain, and the
        /// PHASE status tells the two apart. It writes no model and bumps no counter, so calling it
        /// directly leaves the stored pol unchanged.
        /// </summary>
        public static void OUTPUT_PHASE(string ip, int chindex, byte cmdPhase, kStruct.tag_module_header hdr)
        {
            Int16[] recv_val = new Int16[4];
            recv_val[0] = (byte)ConfigSET.SET;
            recv_val[1] = (Int16)chindex;
            recv_val[2] = cmdPhase;

            sendUDP(ip, (DataStruct.ProcID)(byte)DataStruct.ParameterID.ID_OUTPUT, (byte)ConfigStatus.PHASE, recv_val);
            ConnPC.SendParamToClient(DataStruct.ProcID.ID_OUTPUT, (int)ConfigStatus.PHASE, recv_val, hdr);
        }
        /// <summary>
        /// Calls the two-argument OUTPUT_LIMIT once for each of eight limiter parameters, the four
        /// peak ones first and then the four RMS ones, in the order written. Bypass is passed as
        /// the _Thru kinds, not as the RMS_Bypass or PEAK_Bypass kinds that the three-argument
        /// overload below treats as toggles.
        /// </summary>
        public static void OUTPUT_LIMIT_ALL(kStruct.tag_module_header hdr)
        {
            OUTPUT_LIMIT(hdr, kStruct.Limiter_Param_Type.PEAK_ThreshHold);
            OUTPUT_LIMIT(hdr, kStruct.Limiter_Param_Type.PEAK_Hold);
            OUTPUT_LIMIT(hdr, kStruct.Limiter_Param_Type.PEAK_Decay);
            OUTPUT_LIMIT(hdr, kStruct.Limiter_Param_Type.PEAK_Bypass_Thru);

            OUTPUT_LIMIT(hdr, kStruct.Limiter_Param_Type.RMS_ThreshHold);
            OUTPUT_LIMIT(hdr, kStruct.Limiter_Param_Type.RMS_TC);
            OUTPUT_LIMIT(hdr, kStruct.Limiter_Param_Type.RMS_Decay);
            OUTPUT_LIMIT(hdr, kStruct.Limiter_Param_Type.RMS_Bypass_Thru);
        }

        /// <summary>
        /// Applies the single limiter parameter named by rType to hdr.chindex, copies the limiter
        /// settings to linked channels, and sends. snd starts as Val and is replaced only by the
        /// two toggle kinds, where it becomes the new bypass state. An rType with no matching case
        /// changes no field, but the copy to linked channels and the send of Val still happen.
        /// </summary>
        public static void OUTPUT_LIMIT(kStruct.tag_module_header hdr, kStruct.Limiter_Param_Type rType, short Val)
        {
            short snd = Val;

            if (hdr.GroupID > 0)
            {
                switch (rType)
                {
                    case kStruct.Limiter_Param_Type.RMS_Bypass:
                        {
                            // Example: a stored OFF becomes ON and snd is set to ON, so the
                            // caller's Val is ignored for this kind.
                            if (ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit.bypass == (byte)ConfigBypass.OFF)
                                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit.bypass = (byte)ConfigBypass.ON;
                            else
                                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit.bypass = (byte)ConfigBypass.OFF;
                            snd = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit.bypass;
                            break;
                        }
                    // The (byte) cast keeps only the low eight bits, e.g. Val 256 stores 0, while
                    // snd still carries the full 256 to the devices.
                    case kStruct.Limiter_Param_Type.RMS_Bypass_Thru: ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit.bypass = (byte)Val; break;
                    case kStruct.Limiter_Param_Type.RMS_ThreshHold: ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit.threshold = Val; break;
                    // The (UInt16) cast reinterprets the short's bits, e.g. Val -1 is stored as
                    // 65535. The same applies to decay and hold.
                    case kStruct.Limiter_Param_Type.RMS_TC: ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit.rms_tc = (UInt16)Val; break;
                    case kStruct.Limiter_Param_Type.RMS_Decay: ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit.decay = (UInt16)Val; break;


                    case kStruct.Limiter_Param_Type.PEAK_Bypass:
                        {
                            if (ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.bypass == (byte)ConfigBypass.OFF)
                                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.bypass = (byte)ConfigBypass.ON;
                            else
                                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.bypass = (byte)ConfigBypass.OFF;
                            snd = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.bypass;
                            break;
                        }
                    case kStruct.Limiter_Param_Type.PEAK_Bypass_Thru: ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.bypass = (byte)Val; break;


                    case kStruct.Limiter_Param_Type.PEAK_ThreshHold: ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.threshold = Val; break;
                    case kStruct.Limiter_Param_Type.PEAK_Hold: ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.hold = (UInt16)Val; break;
                    case kStruct.Limiter_Param_Type.PEAK_Decay: ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.decay = (UInt16)Val; break;


                }
                // Copies the whole peak and RMS limiter settings, not just the field that changed,
                // so every linked channel ends up matching hdr.chindex in all limiter values.
                int[] chLink = GetChannelLink(hdr);
                for (int i = 0; i < chLink.Length; i++)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[(int)chLink[i]].peak_limit = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit;
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[(int)chLink[i]].rms_limit = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit;
                }
                for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
                {
                    // Each member's address comes from its MAC, and snd and rType are passed to
                    // the address-based OUTPUT_LIMIT overload, once per member.
                    OUTPUT_LIMIT(DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring), false, (int)hdr.chindex, snd, rType, hdr);
                }
            }
            else
            {
                // The single-device path repeats the group switch and also bumps response counters
                // on DeviceAr[hdr.DeviceID]. The four bypass kinds raise DynamicBypass, and
                // thresholds, time constant, hold and decay raise Dynamic. The group path above
                // bumps neither.
                switch (rType)
                {
                    case kStruct.Limiter_Param_Type.RMS_Bypass:
                        {
                            if (DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit.bypass == (byte)ConfigBypass.OFF)
                                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit.bypass = (byte)ConfigBypass.ON;
                            else
                                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit.bypass = (byte)ConfigBypass.OFF;
                            snd = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit.bypass;
                            // The counter rises once per toggle call, whichever direction the
                            // bypass flipped.
                            DSPdata.DeviceAr[hdr.DeviceID].Response.DynamicBypass++;
                        }
                        break;
                    case kStruct.Limiter_Param_Type.RMS_Bypass_Thru:
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit.bypass = (byte)Val;
                        DSPdata.DeviceAr[hdr.DeviceID].Response.DynamicBypass++;
                        break;
                    case kStruct.Limiter_Param_Type.RMS_ThreshHold:
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit.threshold = Val;
                        DSPdata.DeviceAr[hdr.DeviceID].Response.Dynamic++;
                        break;
                    case kStruct.Limiter_Param_Type.RMS_TC:
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit.rms_tc = (UInt16)Val;
                        DSPdata.DeviceAr[hdr.DeviceID].Response.Dynamic++;
                        break;
                    case kStruct.Limiter_Param_Type.RMS_Decay:
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit.decay = (UInt16)Val;
                        DSPdata.DeviceAr[hdr.DeviceID].Response.Dynamic++;
                        break;


                    case kStruct.Limiter_Param_Type.PEAK_Bypass:
                        {
                            if (DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.bypass == (byte)ConfigBypass.OFF)
                                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.bypass = (byte)ConfigBypass.ON;
                            else
                                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.bypass = (byte)ConfigBypass.OFF;
                            snd = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.bypass;
                            DSPdata.DeviceAr[hdr.DeviceID].Response.DynamicBypass++;
                        }
                        break;
                    case kStruct.Limiter_Param_Type.PEAK_Bypass_Thru:
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.bypass = (byte)Val;
                        DSPdata.DeviceAr[hdr.DeviceID].Response.DynamicBypass++;
                        break;


                    case kStruct.Limiter_Param_Type.PEAK_ThreshHold:
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.threshold = Val;
                        DSPdata.DeviceAr[hdr.DeviceID].Response.Dynamic++;
                        break;
                    case kStruct.Limiter_Param_Type.PEAK_Hold:
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.hold = (UInt16)Val;
                        DSPdata.DeviceAr[hdr.DeviceID].Response.Dynamic++;
                        break;
                    case kStruct.Limiter_Param_Type.PEAK_Decay:
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.decay = (UInt16)Val;
                        DSPdata.DeviceAr[hdr.DeviceID].Response.Dynamic++;
                        break;


                }
                // Linked channels take both full limiter settings from hdr.chindex, as in the
                // group path.
                int[] chLink = GetChannelLink(hdr);
                for (int i = 0; i < chLink.Length; i++)
                {
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[(int)chLink[i]].peak_limit = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit;
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[(int)chLink[i]].rms_limit = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit;
                }
                // One send to the device's own address carries snd, which for a toggle is the new
                // bypass state rather than Val.
                OUTPUT_LIMIT(DSPdata.arrDevice[hdr.DeviceID].devIPstring, false, (int)hdr.chindex, snd, rType, hdr);
            }
        }
    }
}
