/*
 * Applies output-channel limiter and mute changes to shared state tables and sends them to DSP
 * units and PC clients. The header-based overloads pick the group table
 * (ManageGroup.arrGroupDevice, when GroupID > 0) or the device table (DSPdata.arrDevice). They
 * either flip a bypass or mute flag or read a value already stored there, then assign the result
 * to the channels returned by GetChannelLink. They finish by calling the matching send overload.
 * Each send overload builds a four-short payload of 1, channel, value, 0 and passes it to sendUDP
 * for the DSP's IP and to ConnPC.SendParamToClient with the header. In group mode the send repeats
 * once per group member, with each IP resolved from the member's MAC.
 */
using System;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib {
    //==============================================================================================================
    public partial class ManageDSP : ConnDSP {

        // GROUP CONTROL==========================================
        public static void OUTPUT_LIMIT(tag_module_header hdr, Limiter_Param_Type type) {
            // The one value that goes into the payload; for a type that no case handles it stays 0
            // and is still passed to the send overload.
            short data = 0;
            int[] devArr = { };
            int i,j;

            // A positive GroupID selects group state; GroupID 0 or below falls through to the
            // single-device path keyed by DeviceID.
            if (hdr.GroupID > 0) {
                // Only the plain Bypass cases change state, by flipping a flag. The _Thru and
                // parameter cases just read the value already in the table, so a new threshold,
                // decay and so on must be written there before this call for it to be sent.
                switch (type) {
                    case Limiter_Param_Type.RMS_Bypass:
                        // The flip maps 0 to 1 and any other value to 0, so a stored 1 becomes 0
                        // and a stored 5 also becomes 0.
                        if (ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit.bypass == 0)
                            ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit.bypass = 1;
                        else
                            ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit.bypass = 0;
                        data = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit.bypass;
                        break;
                    case Limiter_Param_Type.RMS_Bypass_Thru:
                        data = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit.bypass;
                        break;
                    case Limiter_Param_Type.RMS_ThreshHold:
                        data = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit.threshold;
                        break;
                    case Limiter_Param_Type.RMS_Decay:
                        // decay and rms_tc need an explicit narrowing to short to fit the short
                        // payload; threshold needs none.
                        data = (short)ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit.decay;
                        break;
                    case Limiter_Param_Type.RMS_TC:
                        data = (short)ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit.rms_tc;
                        break;

                    // The new state follows the peak flag, and rms is forced to the same value.
                    // For example, peak 0 with rms 1 ends as both 1, and peak 1 with rms 0 ends as
                    // both 0.
                    case Limiter_Param_Type.LIMITER_Bypass:
                        if (ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.bypass == 0)
                        {
                            ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.bypass = 1;
                            ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit.bypass = 1;
                        }
                        else
                        {
                            ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.bypass = 0;
                            ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit.bypass = 0;
                        }
                        data = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.bypass;
                        break;
                    // No flip here, but rms bypass is set equal to peak bypass. The sent value is
                    // the peak flag, which the send overload uses for both limiters.
                    case Limiter_Param_Type.LIMITER_Bypass_Thru:
                        data = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.bypass;
                        ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit.bypass = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.bypass;
                        break;
                
                    case Limiter_Param_Type.PEAK_Bypass:
                        if (ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.bypass == 0)
                            ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.bypass = 1;
                        else
                            ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.bypass = 0;
                        data = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.bypass;
                        break;
                    case Limiter_Param_Type.PEAK_Bypass_Thru:
                        data = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.bypass;
                        break;

                    case Limiter_Param_Type.PEAK_ThreshHold:
                        data = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.threshold;
                        break;
                    case Limiter_Param_Type.PEAK_Hold:
                        data = (short)ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.hold;
                        break;
                    case Limiter_Param_Type.PEAK_Decay:
                        data = (short)ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit.decay;
                        break;
                        
                }

                // Every linked channel gets the source channel's whole peak_limit and rms_limit
                // values, not just the field that changed. This keeps linked outputs identical in
                // the group table.
                devArr = GetChannelLink(hdr);
                for (i = 0; i < devArr.Length; i++)
				{
					ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[devArr[i]].peak_limit = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit;
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[devArr[i]].rms_limit= ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit;
				}
                	// One send per member, with the IP looked up from the member's MAC. Only
                	// hdr.chindex goes into the payload, and each call also notifies the PC
                	// clients, so clients get one message per member.
                	for (j = 0; j < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; j++)
                    {
                        OUTPUT_LIMIT(DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[j].MACstring), false, hdr.chindex, data, type, hdr);
                }
                // Returning here keeps group changes from also reaching the single-device switch
                // below.
                return;
            }
			
			//-------------------------------------------------------------------------
			// Single device control 
            switch (type) {
                // Same cases as the group path. Here each case also increments a per-device
                // Response counter: DynamicBypass for bypass types and Dynamic for parameter
                // types.
                case Limiter_Param_Type.RMS_Bypass:
                    if (DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit.bypass == 0)
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit.bypass = 1;
                    else
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit.bypass = 0;
                    data = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit.bypass;
                    DSPdata.DeviceAr[hdr.DeviceID].Response.DynamicBypass++;
                    break;
                case Limiter_Param_Type.RMS_Bypass_Thru:
                    data = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit.bypass;
                    DSPdata.DeviceAr[hdr.DeviceID].Response.DynamicBypass++;
                    break;
                case Limiter_Param_Type.RMS_ThreshHold:
                    data = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit.threshold;
                    DSPdata.DeviceAr[hdr.DeviceID].Response.Dynamic++;
                    break;
                case Limiter_Param_Type.RMS_Decay:
                    data = (short)DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit.decay;
                    DSPdata.DeviceAr[hdr.DeviceID].Response.Dynamic++;
                    break;
                case Limiter_Param_Type.RMS_TC:
                    data = (short)DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit.rms_tc;
                    DSPdata.DeviceAr[hdr.DeviceID].Response.Dynamic++;
                    break;
                case Limiter_Param_Type.PEAK_Bypass:
                    if (DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.bypass == 0)
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.bypass = 1;
                    else
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.bypass = 0;
                    data = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.bypass;
                    DSPdata.DeviceAr[hdr.DeviceID].Response.DynamicBypass++;
                    break;
                case Limiter_Param_Type.PEAK_Bypass_Thru:
                    data = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.bypass;
                    DSPdata.DeviceAr[hdr.DeviceID].Response.DynamicBypass++;
                    break;
                case Limiter_Param_Type.PEAK_ThreshHold:
                    data = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.threshold;
                    DSPdata.DeviceAr[hdr.DeviceID].Response.Dynamic++;
                    break;
                case Limiter_Param_Type.PEAK_Hold:
                    data = (short)DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.hold;
                    DSPdata.DeviceAr[hdr.DeviceID].Response.Dynamic++;
                    break;
                case Limiter_Param_Type.PEAK_Decay:
                    data = (short)DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.decay;
                    DSPdata.DeviceAr[hdr.DeviceID].Response.Dynamic++;
                    break;
                // Same rule as the group case: the peak flag decides the flip, and rms bypass is
                // forced to match it.
                case Limiter_Param_Type.LIMITER_Bypass:
                    if (DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.bypass == 0)
                    {
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.bypass = 1;
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit.bypass = 1;
                    }
                    else
                    {
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.bypass = 0;
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit.bypass = 0;
                    }
                    data = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.bypass;
                    DSPdata.DeviceAr[hdr.DeviceID].Response.DynamicBypass++;
                    break;
                // Syncs rms bypass to the current peak bypass without flipping either flag, so the
                // table agrees with the two messages the send overload emits.
                case Limiter_Param_Type.LIMITER_Bypass_Thru:
                    data = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.bypass;
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit.bypass = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit.bypass;
                    DSPdata.DeviceAr[hdr.DeviceID].Response.DynamicBypass++;
                    break;
            }

            // i is reused as the device index for the link copy and the send below.
            i = hdr.DeviceID;
            devArr = GetChannelLink(hdr);
				// Linked channels on this device take the source channel's full peak and rms
				// limiter values.
				for (int k = 0; k < devArr.Length; k++)
				{
					DSPdata.arrDevice[i].OutputData[devArr[k]].peak_limit = DSPdata.arrDevice[i].OutputData[hdr.chindex].peak_limit;
                    DSPdata.arrDevice[i].OutputData[devArr[k]].rms_limit= DSPdata.arrDevice[i].OutputData[hdr.chindex].rms_limit;
				}
            
            // One send to this device's stored IP, carrying only hdr.chindex.
            OUTPUT_LIMIT(DSPdata.arrDevice[i].devIPstring, false, hdr.chindex, data, type, hdr);
        }

        /// <summary>
        /// Maps the limiter type to a processor ID and a sub-index. For RMS these are 1 bypass, 2
        /// threshold, 3 tc, 4 decay; for PEAK they are 1 bypass, 2 threshold, 3 hold, 4 decay. Each
        /// case sends the same payload to the DSP first and to the PC clients second.
        /// </summary>
        public static void OUTPUT_LIMIT(string dspIP, bool SendtoPC, int chindex, short data, Limiter_Param_Type type, tag_module_header hdr) {
            switch (type)
            {
                //RMS Limiter Function==============================
                case Limiter_Param_Type.RMS_Bypass:
                // Bypass and Bypass_Thru send identical messages; they differ only in whether the
                // caller flipped the flag first.
                case Limiter_Param_Type.RMS_Bypass_Thru:
                    // The payload is fixed constants around the channel and value. For example,
                    // channel 2 with value 1 gives 1, 2, 1, 0.
                    short[] limit = { 1, (short)chindex, data, 0 };
                    sendUDP(dspIP, DataStruct.ProcID.ID_RMS_LIMIT, 1, limit);
                    ConnPC.SendParamToClient(DataStruct.ProcID.ID_RMS_LIMIT, 1, limit, hdr);
                    break;
                case Limiter_Param_Type.RMS_ThreshHold:
                    short[] limit2 = { 1, (short)chindex, data, 0 };
                    sendUDP(dspIP, DataStruct.ProcID.ID_RMS_LIMIT, 2, limit2);
                    ConnPC.SendParamToClient(DataStruct.ProcID.ID_RMS_LIMIT, 2, limit2, hdr);
                    break;
                case Limiter_Param_Type.RMS_TC:
                    short[] limit3 = { 1, (short)chindex, data, 0 };
                    sendUDP(dspIP, DataStruct.ProcID.ID_RMS_LIMIT, 3, limit3);
                    ConnPC.SendParamToClient(DataStruct.ProcID.ID_RMS_LIMIT, 3, limit3, hdr);
                    break;
                case Limiter_Param_Type.RMS_Decay:
                    short[] limit4 = { 1, (short)chindex, data, 0 };
                    sendUDP(dspIP, DataStruct.ProcID.ID_RMS_LIMIT, 4, limit4);
                    ConnPC.SendParamToClient(DataStruct.ProcID.ID_RMS_LIMIT, 4, limit4, hdr);
                    break;
                //PEAK Limiter function==============================
                case Limiter_Param_Type.PEAK_Bypass:
                case Limiter_Param_Type.PEAK_Bypass_Thru:
                    short[] limit5 = { 1, (short)chindex, data, 0 };
                    sendUDP(dspIP, DataStruct.ProcID.ID_PEAK_LIMIT, 1, limit5);
                    ConnPC.SendParamToClient(DataStruct.ProcID.ID_PEAK_LIMIT, 1, limit5, hdr);
                    break;
                case Limiter_Param_Type.PEAK_ThreshHold:
                    short[] limit6 = { 1, (short)chindex, data, 0 };
                    sendUDP(dspIP, DataStruct.ProcID.ID_PEAK_LIMIT, 2, limit6);
                    ConnPC.SendParamToClient(DataStruct.ProcID.ID_PEAK_LIMIT, 2, limit6, hdr);
                    break;
                case Limiter_Param_Type.PEAK_Hold:
                    short[] limit7 = { 1, (short)chindex, data, 0 };
                    sendUDP(dspIP, DataStruct.ProcID.ID_PEAK_LIMIT, 3, limit7);
                    ConnPC.SendParamToClient(DataStruct.ProcID.ID_PEAK_LIMIT, 3, limit7, hdr);
                    break;
                case Limiter_Param_Type.PEAK_Decay:
                    short[] limit8 = { 1, (short)chindex, data, 0 };
                    sendUDP(dspIP, DataStruct.ProcID.ID_PEAK_LIMIT, 4, limit8);
                    ConnPC.SendParamToClient(DataStruct.ProcID.ID_PEAK_LIMIT, 4, limit8, hdr);
                    break;
                
                // Sends two messages, peak sub-index 1 and then RMS sub-index 1, both carrying the
                // peak flag. This matches the state the caller set when it forced rms bypass equal
                // to peak.
                case Limiter_Param_Type.LIMITER_Bypass:
                case Limiter_Param_Type.LIMITER_Bypass_Thru:
                    //Отправка PEAK BYPASS
                    short[] limitPeak = { 1, (short)chindex, data, 0 };
                    sendUDP(dspIP, DataStruct.ProcID.ID_PEAK_LIMIT, 1, limitPeak);
                    ConnPC.SendParamToClient(DataStruct.ProcID.ID_PEAK_LIMIT, 1, limitPeak, hdr);

                    //Отправка RMS BYPASS
                    short[] limitRms = { 1, (short)chindex, data, 0 };
                    sendUDP(dspIP, DataStruct.ProcID.ID_RMS_LIMIT, 1, limitRms);
                    ConnPC.SendParamToClient(DataStruct.ProcID.ID_RMS_LIMIT, 1, limitRms, hdr);
                    break;
            }
        }

        // GROUP CONTROL==========================================
        // MUTE function==========================================
        public static void OUTPUT_MUTE(tag_module_header hdr, kMUTE cmdMute) {
            // Linked channels are resolved once, before the branch, and the same list is used by
            // both the group and device paths.
            int[] devArr = GetChannelLink(hdr);

            if (hdr.GroupID > 0) {
                // FLIP flips 0 to 1 and any other value to 0. Any other kMUTE value is cast to
                // byte and stored as is, so the enum's numeric value is the mute state that gets
                // sent.
                if (cmdMute == kMUTE.FLIP) {
                    if (ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Mute == 0)
                        ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Mute = 1;
                    else
                        ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Mute = 0;
                }
                else
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Mute = (byte)cmdMute;
                }
				
				// Linked channels copy the source channel's mute so the table keeps them in step.
				for (int i = 0; i < devArr.Length; i++)
				{
					ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[devArr[i]].Mute = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Mute;
				}
				
                // Sends the source channel's mute once per group member, each to the IP found from
                // that member's MAC.
                for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
                {
                    OUTPUT_MUTE(DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring), hdr.chindex, ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Mute, hdr);
                }
            }
            else
            {
                if (cmdMute == kMUTE.FLIP) {
                    if (DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Mute == 0)
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Mute = 1;
                    else
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Mute = 0;
                }
                else
                {
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Mute = (byte)cmdMute;
                }
				
				// Same link copy as the group path, applied to this device's channels.
				for (int i = 0; i < devArr.Length; i++)
				{
					DSPdata.arrDevice[hdr.DeviceID].OutputData[devArr[i]].Mute = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Mute;
				}
				
                // One message to this device's IP with the channel's final mute state.
                OUTPUT_MUTE(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Mute, hdr);
            }
            
        }
        /// <summary>
        /// Sends ID_OUTPUT sub-index 2 with payload 1, channel, mute, 0, first to the DSP at IP and
        /// then to the PC clients with hdr.
        /// </summary>
        public static void OUTPUT_MUTE(string IP, int CHIndex, byte CMDmute, tag_module_header hdr) {
            short[] mute = { 1, (short)CHIndex, CMDmute, 0 };
            sendUDP(IP, DataStruct.ProcID.ID_OUTPUT, 2, mute);
            ConnPC.SendParamToClient(DataStruct.ProcID.ID_OUTPUT, 2, mute, hdr);
        }

        // MUTE function==========================================

    }
    //==============================================================================================================

}
