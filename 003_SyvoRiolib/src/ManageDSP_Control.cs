/*
 * Applies input and output channel settings to DSP units, either to one device or to every member
 * of a group. Each public method updates the static model (DSPdata.arrDevice, or
 * ManageGroup.arrGroupDevice when GroupID is positive) and usually copies the new value onto the
 * channels GetChannelLink returns. It then hands the value to a private sender. The sender packs a
 * four-element short frame and passes it to ConnDSP.sendUDP for the unit and to
 * ConnPC.SendParamToClient for the client. For a group, each member's address is looked up from
 * its MAC string. FIR coefficients go a different way: they are queued in the shared
 * ConnDSP.firCUE slots and sent by ConnDSP.StartSendFIR.
 */
using System;
using System.Net.NetworkInformation;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib
{
    public partial class ManageDSP : ConnDSP
    {
        #region INPUT_CONTROLS
        /// <summary>
        /// Flips the addressed input channel's Group byte, copies the result onto its linked
        /// channels and sends it. A stored 0 becomes 1 and any other value becomes 0, so 2 also
        /// turns into 0. A positive GroupID selects the group model; any other value indexes
        /// DSPdata.arrDevice by DeviceID.
        /// </summary>
        public static void INPUT_BT_PHASE(kStruct.tag_module_header hdr)
        {
            // The link list is taken before the toggle and is used only as InputData indexes, so
            // each entry must be a valid input channel of the same model.
            int[] ChLink = GetChannelLink(hdr);
            if (hdr.GroupID > 0)
            {
                if (ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Group == 0)
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Group = 1;
                else
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Group = 0;

                // With an empty link list, only the addressed channel changes.
                if (ChLink.Length != 0)
                {
                    for(int j = 0; j < ChLink.Length; j ++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[ChLink[j]].Group = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Group;
                }
                // Every member gets the same channel, value and header, so the client is also
                // notified once per member.
                for (int n = 0; n < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; n++)
                {
                    INPUT_BT_PHASE(DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[n].MACstring), false,
                        hdr.chindex,
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Group,
                        hdr);
                }
            }
            else
            {
                if (DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Group == 0)
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Group = 1;
                else
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Group = 0;

                if (ChLink.Length != 0)
                {
                    for (int j = 0; j < ChLink.Length; j++)
                        DSPdata.arrDevice[hdr.DeviceID].InputData[ChLink[j]].Group = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Group;
                }

                // A single unit is addressed by its stored devIPstring, not by a MAC lookup.
                INPUT_BT_PHASE(DSPdata.arrDevice[hdr.DeviceID].devIPstring, false, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Group, hdr);
            }
        }
        /// <summary>
        /// Builds the frame {0, channel, value, 0} and sends it under ProcID.ID_INPUT with sub-code
        /// 12, first to the unit and then to the client. For example, channel 3 set to 1 gives {0,
        /// 3, 1, 0}.
        /// </summary>
        private static void INPUT_BT_PHASE(string ip, bool SendtoPC, int chIndex, byte Phase,
         kStruct.tag_module_header hdr)
        {
            short[] tempData = new short[4];
            tempData[0] = 0;
            tempData[1] = (short)chIndex;
            tempData[2] = (short)Phase;
            ConnDSP.sendUDP(ip, DataStruct.ProcID.ID_INPUT, 12, tempData);
            ConnPC.SendParamToClient(DataStruct.ProcID.ID_INPUT, 12, tempData, hdr);
        }
        /// <summary>
        /// Sets polarity to the given byte instead of toggling it. The byte is stored without a
        /// range check, so any value reaches the frame unchanged. The link copy and the per-member
        /// send work the same way as in the toggle overloads.
        /// </summary>
        public static void INPUT_PHASE(kStruct.tag_module_header hdr, byte pol)
        {

            int[] ChLink;
            int n;
            if (hdr.GroupID > 0)
            {
                ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].pol = pol;
                ChLink = GetChannelLink(hdr);
                if (ChLink.Length != 0)
                {
                    for (int j = 0; j < ChLink.Length; j++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[ChLink[j]].pol = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].pol;
                }
                for (n = 0; n < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; n++)
                {
                    INPUT_PHASE(DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[n].MACstring), false,
                        hdr.chindex,
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].pol,
                        hdr);
                }
            }
            else
            {
                DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].pol = pol;
                int[] ChLink1 = GetChannelLink(hdr);
                if (ChLink1.Length != 0)
                {
                    for (int j = 0; j < ChLink1.Length; j++)
                        DSPdata.arrDevice[hdr.DeviceID].InputData[ChLink1[j]].pol = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].pol;
                }

                INPUT_PHASE(DSPdata.arrDevice[hdr.DeviceID].devIPstring, false, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].pol, hdr);
            }
        }
        /// <summary>
        /// Toggle form of INPUT_PHASE: a stored 0 becomes 1, anything else becomes 0. Linked
        /// channels then follow, and the result goes out with sub-code 3.
        /// </summary>
        public static void INPUT_PHASE(kStruct.tag_module_header hdr)
        {
            int[] ChLink = GetChannelLink(hdr);
            if (hdr.GroupID > 0)
            {
                if (ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].pol == 0)
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].pol = 1;
                else
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].pol = 0;

                if (ChLink.Length != 0)
                {
                    for (int j = 0; j < ChLink.Length; j++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[ChLink[j]].pol = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].pol;
                }
                for (int n = 0; n < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; n++)
                {
                    INPUT_PHASE(DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[n].MACstring), false,
                        hdr.chindex,
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].pol,
                        hdr);
                }
            }
            else
            {
                if (DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].pol == 0)
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].pol = 1;
                else
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].pol = 0;

                if (ChLink.Length != 0)
                {
                    for (int j = 0; j < ChLink.Length; j++)
                        DSPdata.arrDevice[hdr.DeviceID].InputData[ChLink[j]].pol = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].pol;
                }

                INPUT_PHASE(DSPdata.arrDevice[hdr.DeviceID].devIPstring, false, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].pol, hdr);
            }
        }
        /// <summary>
        /// Uses the same frame layout as the Group sender, {0, channel, polarity, 0}, but with
        /// sub-code 3 of ProcID.ID_INPUT.
        /// </summary>
        private static void INPUT_PHASE(string ip, bool SendtoPC, int chIndex, byte Phase, 
            kStruct.tag_module_header hdr)
        {
            short[] tempData = new short[4];
            tempData[0] = 0;
            tempData[1] = (short)chIndex;
            tempData[2] = (short)Phase;
            ConnDSP.sendUDP(ip,DataStruct.ProcID.ID_INPUT, 3, tempData);
            ConnPC.SendParamToClient(DataStruct.ProcID.ID_INPUT, 3, tempData, hdr);
        }
        /// <summary>
        /// Stores the given Delay.bypass byte on the channel and on each linked channel, then sends
        /// it. There is no length test here; the for loop simply does nothing for an empty link
        /// list.
        /// </summary>
        public static void INPUT_DELAY_BYPASS(kStruct.tag_module_header hdr, byte bypass)
        {
            int[] ChLink = GetChannelLink(hdr);
            if (hdr.GroupID > 0)
            {
                ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Delay.bypass = bypass;
                for(int j = 0; j < ChLink.Length; j ++)
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[ChLink[j]].Delay.bypass = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Delay.bypass;
                for (int n = 0; n < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; n++)
                {
                    INPUT_DELAY_BYPASS(DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[n].MACstring), false,
                        hdr.chindex,
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Delay.bypass,
                        hdr);
                }
            }
            else
            {
                DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Delay.bypass = bypass;
                for (int j = 0; j < ChLink.Length; j++)
                    DSPdata.arrDevice[hdr.DeviceID].InputData[ChLink[j]].Delay.bypass = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Delay.bypass;

                INPUT_DELAY_BYPASS(DSPdata.arrDevice[hdr.DeviceID].devIPstring, false, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Delay.bypass, hdr);
            }
        }
        /// <summary>
        /// Toggle form of the delay bypass: 0 becomes 1 and any other value becomes 0, followed by
        /// the same link copy and send.
        /// </summary>
        public static void INPUT_DELAY_BYPASS(kStruct.tag_module_header hdr)
        {
            int[] ChLink = GetChannelLink(hdr);
            if (hdr.GroupID > 0)
            {
                if (ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Delay.bypass == 0)
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Delay.bypass = 1;
                else
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Delay.bypass = 0;
                for (int j = 0; j < ChLink.Length; j++)
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[ChLink[j]].Delay.bypass = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Delay.bypass;
                for (int n = 0; n < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; n++)
                {
                    INPUT_DELAY_BYPASS(DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[n].MACstring), false,
                        hdr.chindex,
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Delay.bypass,
                        hdr);
                }
            }
            else
            {
                if (DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Delay.bypass == 0)
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Delay.bypass = 1;
                else
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Delay.bypass = 0;
                for (int j = 0; j < ChLink.Length; j++)
                    DSPdata.arrDevice[hdr.DeviceID].InputData[ChLink[j]].Delay.bypass = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Delay.bypass;


                INPUT_DELAY_BYPASS(DSPdata.arrDevice[hdr.DeviceID].devIPstring, false, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Delay.bypass, hdr);
            }
        }
        /// <summary>
        /// Each call increments Response.InputDelayBypass of DSPdata.DeviceAr at hdr.DeviceID
        /// before sending. In the group path this happens once per member, so three members add 3
        /// to the counter of the header's DeviceID. The frame {0, channel, bypass, 0} goes out
        /// under ProcID.ID_DELAY with sub-code 1.
        /// </summary>
        private static void INPUT_DELAY_BYPASS(string ip, bool SendtoPC, int chIndex, byte Bypass, kStruct.tag_module_header hdr)
        {
            DSPdata.DeviceAr[hdr.DeviceID].Response.InputDelayBypass++;
            short[] tempData = new short[4];
            tempData[0] = 0;
            tempData[1] = (short)chIndex;
            tempData[2] = Bypass;
            ConnDSP.sendUDP(ip, DataStruct.ProcID.ID_DELAY, 1, tempData);
            ConnPC.SendParamToClient(DataStruct.ProcID.ID_DELAY, 1, tempData, hdr);
        }
        /// <summary>
        /// Writes val directly into Delay.ms of the channel and of each linked channel, then sends
        /// the stored value.
        /// </summary>
        public static void INPUT_DELAY(kStruct.tag_module_header hdr, ushort val)
        {
            int[] ChLink = GetChannelLink(hdr);
            if (hdr.GroupID > 0)
            {
                ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Delay.ms = val;
                for (int j = 0; j < ChLink.Length; j++)
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[ChLink[j]].Delay.ms = val;

                for (int n = 0; n < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; n++)
                {
                    // The ushort delay is cast to short for the frame. The cast keeps the bit
                    // pattern, so 40000 is sent as -25536 while the model still holds 40000.
                    INPUT_DELAY(DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[n].MACstring),
                        hdr.chindex,
                        (short)ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Delay.ms,
                        hdr);
                }
            }
            else
            {
                DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Delay.ms = val;
                for (int j = 0; j < ChLink.Length; j++)
                    DSPdata.arrDevice[hdr.DeviceID].InputData[ChLink[j]].Delay.ms = val;


                INPUT_DELAY(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex,
            (short)DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Delay.ms, hdr);
            }
        }
        /// <summary>
        /// Resends the stored delay without changing the model or touching linked channels.
        /// </summary>
        public static void INPUT_DELAY(kStruct.tag_module_header hdr)
        {
            if (hdr.GroupID > 0)
            {
                for (int n = 0; n < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; n++)
                {
                    INPUT_DELAY(DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[n].MACstring),
                        hdr.chindex,
                        (short)ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Delay.ms,
                        hdr);
                }
            }
            else
                INPUT_DELAY(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex,
                    (short)DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Delay.ms, hdr);
        }
        /// <summary>
        /// Increments Response.InputDelay once per call, then sends {0, channel, delay, 0} under
        /// ProcID.ID_DELAY with sub-code 2.
        /// </summary>
        private static void INPUT_DELAY(string ip, int chIndex, short Tdelay,kStruct.tag_module_header hdr)
        {
            DSPdata.DeviceAr[hdr.DeviceID].Response.InputDelay++;
            short[] tempData = new short[4];
            tempData[0] = 0;
            tempData[1] = (short)chIndex;
            tempData[2] = Tdelay;
            ConnDSP.sendUDP(ip, DataStruct.ProcID.ID_DELAY, 2, tempData);
            ConnPC.SendParamToClient(DataStruct.ProcID.ID_DELAY, 2, tempData, hdr);
        }
        #endregion

        #region OUTPUT_CONTROLS
        /// <summary>
        /// Turns link into a routing byte (1 or 0), stores the 64-bit mtx as SendTO of input
        /// Source, and sends the crosspoint. In the group path the store runs inside the member
        /// loop and only for members whose address is neither empty nor "0". If no member
        /// qualifies, the group model keeps its old SendTO.
        /// </summary>
        public static void OUTPUT_MATRIX(kStruct.tag_module_header hdr, UInt64 mtx, int Source, int Dest,bool link)
        {
            
            byte routing = 0;
            if (link)
                routing = 1;
            else
                routing = 0;
            if (hdr.GroupID > 0)
            {
                for (int n = 0; n < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; n++)
                {
                    string ip = "";
                    ip = DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[n].MACstring);
                    if (ip != "" && ip != "0")
                    {
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[Source].SendTO = mtx;
                        // Dest is passed in the channel position and Source in the matrix-input
                        // position, so the frame reads {Source, Dest, routing, 0}.
                        OUTPUT_MATRIX(ip, Dest, Source, 0, routing, hdr);
                    }
                }
            }
            else
            {
                DSPdata.arrDevice[hdr.DeviceID].InputData[Source].SendTO = mtx;
                OUTPUT_MATRIX(DSPdata.arrDevice[hdr.DeviceID].devIPstring, Dest, Source, 0, routing, hdr);
            }
        }
        /// <summary>
        /// Picks the matrix path from the model type returned by DSPdata.GETmodelData. DSPICO_RACK
        /// goes to SEND_OUTPUT_MATRIX; every other type goes to INPUT_SENDTO.
        /// </summary>
        public static void OUTPUT_MATRIX(kStruct.tag_module_header hdr, int MatrixIN)
        {
            if(DSPdata.GETmodelData(hdr).DeviceTYPE == Device_TYPE.DSPICO_RACK)
            {
                SEND_OUTPUT_MATRIX(hdr, MatrixIN);
            }
            else
            {
                INPUT_SENDTO(hdr, MatrixIN);
            }
        }
        /// <summary>
        /// Toggles one cell of the flat routing matrix. The row is the matrix input MTX, the column
        /// is the output channel hdr.chindex, and the row width is GetOutputPort. A cell holding 1
        /// becomes 0, and any other value becomes 1.
        /// </summary>
        static void INPUT_SENDTO(kStruct.tag_module_header hdr, int MTX)
        {
            int outputPort = DSPdata.GetOutputPort(hdr);
            if (hdr.GroupID > 0)
            {
                // For example, with 8 outputs, input 2 and channel 3 the cell is 2*8+3 = 19.
                int mtxIndex = MTX* outputPort + hdr.chindex; //given input sendto raw matrix index
                if (ManageGroup.arrGroupDevice[hdr.GroupID].Matrix[mtxIndex] == 1)
                    ManageGroup.arrGroupDevice[hdr.GroupID].Matrix[mtxIndex] = 0;
                else
                    ManageGroup.arrGroupDevice[hdr.GroupID].Matrix[mtxIndex] = 1;
                for (int n = 0; n < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; n++)
                {
                    string ip = "";
                    ip = DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[n].MACstring);
                    // Here only the address "0" is skipped.
                    if (ip != "0")
                    {
                        OUTPUT_MATRIX(ip, hdr.chindex, MTX, mtxIndex,
                        ManageGroup.arrGroupDevice[hdr.GroupID].Matrix[mtxIndex], hdr);
                    }
                }
            }
            else
            {

                int mtxIndex = MTX * outputPort + hdr.chindex; //given input sendto raw matrix index
                if (DSPdata.arrDevice[hdr.DeviceID].Matrix[mtxIndex] == 1)
                    DSPdata.arrDevice[hdr.DeviceID].Matrix[mtxIndex] = 0;
                else 
                    DSPdata.arrDevice[hdr.DeviceID].Matrix[mtxIndex] = 1;
                OUTPUT_MATRIX(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex, MTX, mtxIndex, DSPdata.arrDevice[hdr.DeviceID].Matrix[mtxIndex], hdr);
            }
        }
        /// <summary>
        /// Toggles a crosspoint for crossover and rack models. The type is read from the stored
        /// ModelData of the group or device. For groups, both DSP_XOVER and DSPICO_RACK use a fixed
        /// row width of 4. For a single DSP_XOVER the width is 4; for a single DSPICO_RACK it is
        /// Output_DSP. Any other type changes nothing and sends nothing.
        /// </summary>
        static void SEND_OUTPUT_MATRIX(kStruct.tag_module_header hdr, int MatrixIN)
        {
            int mtxIndex = 0; //given input sendto raw matrix index
            if (hdr.GroupID > 0)
            {
                if (ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.DeviceTYPE == Device_TYPE.DSP_XOVER || 
                    ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.DeviceTYPE == Device_TYPE.DSPICO_RACK)
                {
                    // For example, MatrixIN 1 on channel 2 gives cell 1*4+2 = 6.
                    mtxIndex = MatrixIN * 4 + hdr.chindex;
                    if (ManageGroup.arrGroupDevice[hdr.GroupID].Matrix[mtxIndex] == 1)
                        ManageGroup.arrGroupDevice[hdr.GroupID].Matrix[mtxIndex] = 0;
                    else
                        ManageGroup.arrGroupDevice[hdr.GroupID].Matrix[mtxIndex] = 1;
                    // source is chindex*4 + MatrixIN - 4, so channel 2 with MatrixIN 1 gives 5.
                    // This value is passed as mIndex.
                    int source = hdr.chindex * 4 + MatrixIN;
                    source -= 4;
                    for (int n = 0; n < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; n++)
                    {
                        string ip = "";
                        ip = DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[n].MACstring);
                        if (ip != "0")
                        {
                            OUTPUT_MATRIX(ip, hdr.chindex, MatrixIN, source,
                            ManageGroup.arrGroupDevice[hdr.GroupID].Matrix[mtxIndex], hdr);
                        }
                    }
                }
            }
            else
            {
                // For a single unit, the crossover and rack models toggle the stored matrix and send
                // the change to the unit.
                if (DSPdata.arrDevice[hdr.DeviceID].ModelData.DeviceTYPE == Device_TYPE.DSP_XOVER)
                {
                    // Same width-4 layout as the group path: MatrixIN 1 on channel 2 again toggles
                    // cell 6.
                    mtxIndex = MatrixIN * 4 + hdr.chindex;
                    if (DSPdata.arrDevice[hdr.DeviceID].Matrix[mtxIndex] == 1)
                        DSPdata.arrDevice[hdr.DeviceID].Matrix[mtxIndex] = 0;
                    else
                        DSPdata.arrDevice[hdr.DeviceID].Matrix[mtxIndex] = 1;
                    int source = hdr.chindex * 4 + MatrixIN;
                    source -= 4;
                    OUTPUT_MATRIX(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex, MatrixIN, source, DSPdata.arrDevice[hdr.DeviceID].Matrix[mtxIndex], hdr);
                }
                else if (DSPdata.arrDevice[hdr.DeviceID].ModelData.DeviceTYPE == Device_TYPE.DSPICO_RACK)
                {
                    // For a single rack unit, the row width is the unit's output count, the layout
                    // GetOutputMatrix and the input-load reply use.
                    mtxIndex = MatrixIN * DSPdata.arrDevice[hdr.DeviceID].ModelData.Output_DSP + hdr.chindex;
                    if (DSPdata.arrDevice[hdr.DeviceID].Matrix[mtxIndex] == 1)
                        DSPdata.arrDevice[hdr.DeviceID].Matrix[mtxIndex] = 0;
                    else
                        DSPdata.arrDevice[hdr.DeviceID].Matrix[mtxIndex] = 1;
                    // In the rack branch the cell index itself is passed as mIndex.
                    OUTPUT_MATRIX(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex, MatrixIN, mtxIndex, DSPdata.arrDevice[hdr.DeviceID].Matrix[mtxIndex], hdr);
                }
            }
        }
        /// <summary>
        /// Builds the crosspoint frame {input, output channel, routing, 0} and sends it under
        /// ProcID.ID_MIXER with sub-code 1, first to the unit and then to the client.
        /// </summary>
        public static void OUTPUT_MATRIX(string ip, int chindex, int mInput, int mIndex, byte mRouting,
            kStruct.tag_module_header hdr)
        {
            short[] tempData = new short[4];
            tempData[0] = (short)mInput;
            tempData[1] = (short)chindex;
            tempData[2] = (short)mRouting;
            ConnDSP.sendUDP(ip, DataStruct.ProcID.ID_MIXER, 1, tempData);
            ConnPC.SendParamToClient(DataStruct.ProcID.ID_MIXER, 1, tempData, hdr);
        }
        /// <summary>
        /// Works on single units only. When GroupID is 0 or negative it stores mtx as SendTO of
        /// output Source and sends the crosspoint. With a positive GroupID nothing is stored or
        /// sent.
        /// </summary>
        public static void OUTPUT_SEND_PORT(kStruct.tag_module_header hdr, UInt64 mtx, int Source, int Dest, bool link)
        {
            byte routing = 0;
            if (link)
                routing = 1;
            else
                routing = 0;
            if (hdr.GroupID <= 0)
            {
                DSPdata.arrDevice[hdr.DeviceID].OutputData[Source].SendTO = mtx;
                OUTPUT_SEND_PORT(DSPdata.arrDevice[hdr.DeviceID].devIPstring, Dest, Source, 0, routing, hdr);
            }
        }
        /// <summary>
        /// Uses the same layout as the matrix frame, {input, channel, routing, 0}, but with
        /// sub-code 2 of ProcID.ID_MIXER.
        /// </summary>
        private static void OUTPUT_SEND_PORT(string ip, int chindex, int mInput, int mIndex, byte mRouting,
      kStruct.tag_module_header hdr)
        {
            short[] tempData = new short[4];
            tempData[0] = (short)mInput;
            tempData[1] = (short)chindex;
            tempData[2] = (short)mRouting;
            ConnDSP.sendUDP(ip, DataStruct.ProcID.ID_MIXER, 2, tempData);
            ConnPC.SendParamToClient(DataStruct.ProcID.ID_MIXER, 2, tempData, hdr);
        }
        /// <summary>
        /// Sets output linking. With LinkAll, every output's Link becomes 1 when Direction is
        /// positive and 0 otherwise, and the private overload sends the changes. Without LinkAll,
        /// Direction itself is stored as the addressed channel's Link and sent. When Direction is
        /// positive and the channel has link partners, COPY_OUTPUT is then called with the first
        /// partner.
        /// </summary>
        public static void OUTPUT_LINK_PARAM(kStruct.tag_module_header hdr, int Direction, bool LinkAll)
        {
            if (LinkAll)
            {
                int outputCount = DSPdata.GetOutputPort(hdr);
                // route reduces Direction to 0 or 1, so Direction 3 stores 1 here, whereas the
                // single-channel branch stores 3.
                byte route = 0; if (Direction > 0) route = 1;
                for(int j= 0; j < outputCount; j ++)
                {
                    if (hdr.GroupID > 0)
                        ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[j].Link = route;
                    else
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[j].Link = route;
                }
                OUTPUT_LINK_PARAM(Direction, hdr);
            }
            else
            {
                if (hdr.GroupID > 0)
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Link = (byte)Direction;
                else
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Link = (byte)Direction;
                OUTPUT_LINK(hdr, (byte)Direction);
                if (Direction > 0)
                {
                    int[] ch = GetChannelLink(hdr);
                    if (ch.Length != 0)//link
                        COPY_OUTPUT(hdr, ch[0]);
                }
            }
        }
        /// <summary>
        /// Direction 0 sends link 0 to every output. A positive Direction n names channel n - 1 as
        /// the source. For example, Direction 3 sends link 1 to channel 2 first, then to every
        /// other output, and finally calls COPY_OUTPUT with a header whose chindex is 2.
        /// </summary>
        private static void OUTPUT_LINK_PARAM(int Direction, kStruct.tag_module_header hdr)
        {
            int outputCount = DSPdata.GetOutputPort(hdr);
            if (Direction == 0)
            {
                for (int j = 0; j < outputCount; j++)
                    OUTPUT_LINK(hdr.DeviceID, j, hdr.GroupID, 0);
            }
            else
            {
                int send = Direction - 1;
                OUTPUT_LINK(hdr.DeviceID, send, hdr.GroupID, 1);
                for (int j = 0; j < outputCount; j++)
                {
                    if (j != send)
                        OUTPUT_LINK(hdr.DeviceID, j, hdr.GroupID, 1);
                }
                kStruct.tag_module_header hdrX = hdr;
                hdrX.chindex = send;
                COPY_OUTPUT(hdrX);
            }
        }
        /// <summary>
        /// Sends the given link byte for hdr.chindex without changing the model. In the group path,
        /// members whose address is empty or "0" are skipped.
        /// </summary>
        public static void OUTPUT_LINK(kStruct.tag_module_header hdr, byte Link)
        {
            if (hdr.GroupID > 0)
            {
                for (int n = 0; n < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; n++)
                {
                    string ip = "";
                    ip = DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[n].MACstring);
                    if (ip != "" && ip != "0")
                    {
                        OUTPUT_LINK(ip, false, hdr.chindex, Link, hdr);
                    }
                }
            }
            else
            {
                OUTPUT_LINK(DSPdata.arrDevice[hdr.DeviceID].devIPstring, false, hdr.chindex, Link, hdr);
                // ResetCHlink on the output side runs only in the single-unit path, after the
                // frame has been sent.
                DSPdata.DeviceAr[hdr.DeviceID].ResetCHlink(kStruct.IOside.dspPORT_OUTPUT);
            }
        }
        /// <summary>
        /// Builds an output-side header from raw ids, so loops that only hold a channel number can
        /// use the same send path as header-based callers.
        /// </summary>
        public static void OUTPUT_LINK(int DeviceID, int chindex, int GroupID, byte Link)
        {
            kStruct.tag_module_header hdr = new kStruct.tag_module_header(DeviceID, chindex, GroupID, kStruct.IOside.dspPORT_OUTPUT);
            if (GroupID > 0)
            {
                for (int n = 0; n < ManageGroup.arrGroupDevice[GroupID].MemberCount; n++)
                {
                    string ip = "";
                    ip = DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[GroupID].MemberData[n].MACstring);
                    if (ip != "" && ip != "0")
                    {
                        OUTPUT_LINK(ip, false, chindex, Link, hdr);
                    }
                }
            }
            else
            {
                OUTPUT_LINK(DSPdata.arrDevice[DeviceID].devIPstring, false, chindex, Link, hdr);
                DSPdata.DeviceAr[hdr.DeviceID].ResetCHlink(kStruct.IOside.dspPORT_OUTPUT);
            }
        }
        /// <summary>
        /// Index 0 of this frame is 1, whereas the input senders put 0 there. The frame {1,
        /// channel, link, 0} goes out under ProcID.ID_OUTPUT with sub-code 4.
        /// </summary>
        private static void OUTPUT_LINK(string ip, bool SendtoPC, int chindex, byte LinkData, kStruct.tag_module_header hdr)
        {
            short[] tempData = new short[4];
            tempData[0] = 1;
            tempData[1] = (short)chindex;
            tempData[2] = LinkData;
            ConnDSP.sendUDP(ip, DataStruct.ProcID.ID_OUTPUT, 4, tempData);
            ConnPC.SendParamToClient(DataStruct.ProcID.ID_OUTPUT, 4, tempData, hdr);
        }
        /// <summary>
        /// Sends a DSP_FIR_REQ message to the stored address of the given device; the request
        /// carries no channel.
        /// </summary>
        public static void OUTPUT_FIR_REQ(int dspID)
        {
            ConnDSP.sendUDP(DSPdata.arrDevice[dspID].devIPstring, DataStruct.MsgType.DSP_FIR_REQ);
        }
        /// <summary>
        /// Same FIR request, with a preset number added to the message.
        /// </summary>
        public static void OUTPUT_FIR_REQ(int dspID, int preset_no)
        {
            ConnDSP.sendUDP(DSPdata.arrDevice[dspID].devIPstring, DataStruct.MsgType.DSP_FIR_REQ, preset_no);
        }
        /// <summary>
        /// Fits the coefficients to the model's tap count. It allocates a fir_tabs array, which
        /// starts at zero, and copies at most fir_tabs values into it. With 512 taps, 300 values
        /// leave the last 212 at zero, and 600 values keep only the first 512. The result is stored
        /// on the channel and on each linked channel, and then an upload is queued.
        /// </summary>
        public static void OUTPUT_FIR_SEND(kStruct.tag_module_header hdr, float[] firData)
        {
            int fir_tabs = DSPdata.GetFIRtabs(hdr);
            float[] firMax = new float[fir_tabs];
            int[] linkCH = GetChannelLink(hdr);
            if (firData.Length > fir_tabs)
                Array.Copy(firData, firMax, fir_tabs);
            else
                Array.Copy(firData, firMax, firData.Length);
            if (hdr.GroupID > 0)
            {
                ManageGroup.arrFIRgroupData[hdr.GroupID].OutputFIRdata[hdr.chindex].fir_coefs = firMax;
            }
            else
            {
                DSPdata.arrFIRdata[hdr.DeviceID].OutputFIRdata[hdr.chindex].fir_coefs = firMax;
            }
            if (linkCH.Length != 0)
            {
                for (int j = 0; j < linkCH.Length; j++)
                {
                    if (hdr.GroupID > 0)
                        ManageGroup.arrFIRgroupData[hdr.GroupID].OutputFIRdata[linkCH[j]].fir_coefs = firMax;
                    else
                        DSPdata.arrFIRdata[hdr.DeviceID].OutputFIRdata[linkCH[j]].fir_coefs = firMax;
                }
            }
            // The upload queued next carries only hdr.chindex's coefficients and header.
            OUTPUT_FIR_SEND(hdr);
        }
        /// <summary>
        /// Copies the stored coefficients into the first inactive slot of ConnDSP.firCUE for each
        /// target, then starts sending if any slot was taken. The scan covers slots 0 to 254; if
        /// all are active, that target is skipped without an error. Array.Copy needs the stored
        /// coefficient array to hold at least fir_tabs values.
        /// </summary>
        public static void OUTPUT_FIR_SEND(kStruct.tag_module_header hdr)
        {
            bool CUE_Active = false;
            int fir_tabs = DSPdata.GetFIRtabs(hdr);
            if (hdr.GroupID > 0)
            {
                for (int n = 0; n < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; n++)
                {
                    string ip = "";
                    ip = DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[n].MACstring);

                    // Only the address "0" is skipped here, and each qualifying member takes its
                    // own queue slot.
                    if (ip != "0")
                    {
                        for (int k = 0; k < 255; k++)
                        {
                            if (!ConnDSP.firCUE[k].Active)
                            {
                                // The slot is replaced with a fresh tag_FIR_CUE(0) and filled in;
                                // Active is set only after the header, address, tap count and
                                // coefficients are in place.
                                ConnDSP.firCUE[k] = new kStruct.tag_FIR_CUE(0);
                                ConnDSP.firCUE[k].modData = hdr;
                                ConnDSP.firCUE[k].IPsend = ip;
                                ConnDSP.firCUE[k].Tabs = fir_tabs;
                                Array.Copy(ManageGroup.arrFIRgroupData[hdr.GroupID].OutputFIRdata[hdr.chindex].fir_coefs,
                                ConnDSP.firCUE[k].firData.fir_coefs, fir_tabs);
                                ConnDSP.firCUE[k].Active = true;
                                CUE_Active = true;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                for (int k = 0; k < 255; k++)
                {
                    if (!ConnDSP.firCUE[k].Active)
                    {
                        ConnDSP.firCUE[k] = new kStruct.tag_FIR_CUE(0);
                        ConnDSP.firCUE[k].modData = hdr;
                        // The single-unit path takes the address from DSPdata.GetDeviceIP(hdr)
                        // rather than from devIPstring.
                        ConnDSP.firCUE[k].IPsend = DSPdata.GetDeviceIP(hdr);
                        ConnDSP.firCUE[k].Tabs = fir_tabs;
                        Array.Copy(DSPdata.arrFIRdata[hdr.DeviceID].OutputFIRdata[hdr.chindex].fir_coefs,
                        ConnDSP.firCUE[k].firData.fir_coefs, fir_tabs);
                        ConnDSP.firCUE[k].Active = true;
                        CUE_Active = true;
                        break;
                    }
                }
            }
            // StartSendFIR runs only when at least one slot was filled during this call.
            if (CUE_Active)
                ConnDSP.StartSendFIR();
        }
        /// <summary>
        /// Resends the stored FirBypass byte without changing it. Response.FIRBypass is incremented
        /// only in the single-unit path, and only after the send.
        /// </summary>
        public static void OUTPUT_FIR_BYPASS(kStruct.tag_module_header hdr)
        {
            if(hdr.GroupID > 0)
            {
                for (int n = 0; n < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; n++)
                {
                    string ip = "";
                    ip = DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[n].MACstring);
                    if (ip != "0")
                    {
                        OUTPUT_FIR_BYPASS(ip, false,
                            hdr.chindex,
                            ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].FirBypass, hdr);
                    }
                }
            }
            else
            {
                OUTPUT_FIR_BYPASS(DSPdata.arrDevice[hdr.DeviceID].devIPstring, false,
                    hdr.chindex,
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].FirBypass, hdr);
                DSPdata.DeviceAr[hdr.DeviceID].Response.FIRBypass++;
            }
        }
        /// <summary>
        /// Builds the frame {1, channel, bypass, 0} and sends it under ProcID.ID_FIR with sub-code
        /// 1, to the unit and then to the client.
        /// </summary>
        private static void OUTPUT_FIR_BYPASS(string dspIP, bool SendtoPC, int chindex, byte Bypass, kStruct.tag_module_header hdr)
        {
            short[] tempData = new short[4];
            tempData[0] = 1;
            tempData[1] = (short)chindex;
            tempData[2] = (short)Bypass;
            ConnDSP.sendUDP(dspIP, DataStruct.ProcID.ID_FIR, 1, tempData);
            ConnPC.SendParamToClient(DataStruct.ProcID.ID_FIR, 1, tempData, hdr);
        }
        /// <summary>
        /// Stores val as the output's Delay.ms and sends it; linked channels are not touched. The
        /// group path takes member addresses directly from DSPdata.GroupAr instead of looking them
        /// up by MAC, and sends val itself. The single path re-reads the stored value. The short
        /// cast turns values above 32767 negative, so 40000 is sent as -25536.
        /// </summary>
        public static void OUTPUT_DELAY(int DeviceID, int chindex, int GroupID, ushort val)
        {
            kStruct.tag_module_header hdr = new kStruct.tag_module_header(DeviceID, chindex, GroupID, kStruct.IOside.dspPORT_OUTPUT);
            if (GroupID > 0)
            {
                ManageGroup.arrGroupDevice[GroupID].OutputData[chindex].Delay.ms = val;
                for (int n = 0; n < DSPdata.GroupAr[GroupID].MemberCount; n++)
                {
                    OUTPUT_DELAY(DSPdata.GroupAr[GroupID].MemberIP[n], chindex, (short)val, hdr);
                }
            }
            else
            {
                DSPdata.arrDevice[DeviceID].OutputData[chindex].Delay.ms = val;
                OUTPUT_DELAY(DSPdata.arrDevice[DeviceID].devIPstring, chindex, 
                    (short)DSPdata.arrDevice[DeviceID].OutputData[chindex].Delay.ms, hdr);
            }
        }
        #endregion
    }
}
