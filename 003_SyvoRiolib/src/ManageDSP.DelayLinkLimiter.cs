/*
 * Pushes delay time, delay bypass, channel link and limiter/dynamics settings for one channel to
 * the hardware over UDP, and passes each payload on through ConnPC.SendParamToClient. The public
 * setters first write the value into the in-memory model and then send it. That model is
 * ManageGroup.arrGroupDevice when hdr.GroupID is positive; otherwise it is DSPdata.arrDevice for
 * INPUT/OUTPUT and DSPdata.arrDetail for the port sides, usually for the addressed channel plus
 * the indexes GetChannelLink returns. Header-only overloads resend what the model already holds,
 * and LIMITER_SEND only reads it. Every packet is a four-short payload of IOside, channel index,
 * value and a fourth word, tagged with a DataStruct.ProcID and a head number that selects the
 * parameter. Single-device delay and limiter sends raise counters in
 * DSPdata.DeviceAr[DeviceID].Response; group sends never do.
 */
using System.Net.Sockets;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib
{
    public partial class ManageDSP : ConnDSP
    {

        /// <summary>
        /// Sets the delay bypass byte for hdr.chindex and for each linked channel in the stored
        /// model, then sends it. All of those channels get the same byte, but only hdr.chindex goes
        /// into the packet. With hdr.GroupID &gt; 0 the group model is written and one packet goes
        /// to each group member IP. Otherwise the device model is written and one packet goes to
        /// that device's devIPstring.
        /// </summary>
        public static void DELAY_BYPASS_SEND(tag_module_header hdr, byte bypass)
        {
            // The linked indexes are fetched once before branching, so the group and the device
            // paths update the same set. An empty array leaves only hdr.chindex updated.
            int[] link = GetChannelLink(hdr);             
            
            //add 2017.07.05
            if (hdr.GroupID > 0)
            {
                // INPUT and OUTPUT keep their delay under Delay in InputData/OutputData, while the
                // four port sides keep it under lowercase delay in the Port* arrays. An IOside
                // matching none of the six changes no stored value, but the packets further down
                // are still sent.
                if (hdr.IOside == IOside.INPUT)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Delay.bypass = bypass;
                    for (int i = 0; i < link.Length; i++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[link[i]].Delay.bypass = bypass;
                }

                else if (hdr.IOside == IOside.OUTPUT)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Delay.bypass = bypass;
                    for (int i = 0; i < link.Length; i++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[link[i]].Delay.bypass = bypass;
                }
                else if (hdr.IOside == IOside.PORT_ANA_INPUT)
                {
                    // Port arrays are indexed with the same hdr.chindex and link values as the
                    // regular channel arrays, so the linked indexes must be valid for whichever
                    // array the side selects.
                    ManageGroup.arrGroupDevice[hdr.GroupID].PortInputAnalog[hdr.chindex].delay.bypass = bypass;
                    for (int i = 0; i < link.Length; i++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].PortInputAnalog[link[i]].delay.bypass = bypass;
                }
                else if (hdr.IOside == IOside.PORT_DIGITAL_INPUT)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].PortInputDigital[hdr.chindex].delay.bypass = bypass;
                    for (int i = 0; i < link.Length; i++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].PortInputDigital[link[i]].delay.bypass = bypass;
                }
                else if (hdr.IOside == IOside.PORT_ANA_OUTPUT)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].PortOutputAnalog[hdr.chindex].delay.bypass = bypass;
                    for (int i = 0; i < link.Length; i++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].PortOutputAnalog[link[i]].delay.bypass = bypass;
                }
                else if (hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].PortOutputDigital[hdr.chindex].delay.bypass = bypass;
                    for (int i = 0; i < link.Length; i++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].PortOutputDigital[link[i]].delay.bypass = bypass;
                }

                // Members are addressed from DSPdata.GroupAr[GroupID].MemberIP, bounded by that
                // entry's MemberCount, not from the ManageGroup member list that DELAY_SEND(hdr,
                // val) walks. Each member gets its own call, so the client notification inside the
                // packet builder repeats once per member. With MemberCount 0 nothing is sent.
                for (int i = 0; i < DSPdata.GroupAr[hdr.GroupID].MemberCount; i++)
                {
                    DELAY_BYPASS_SEND(DSPdata.GroupAr[hdr.GroupID].MemberIP[i], hdr.chindex, bypass, hdr);
                }
            }             
            else
            {
                // Without a group, INPUT/OUTPUT state lives in DSPdata.arrDevice and port state in
                // DSPdata.arrDetail, both indexed by hdr.DeviceID, so the two tables must agree on
                // device ids.
                if (hdr.IOside == IOside.INPUT)
                {
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Delay.bypass = bypass;
                    for (int i = 0; i < link.Length; i++)
                        DSPdata.arrDevice[hdr.DeviceID].InputData[link[i]].Delay.bypass = bypass;
                }

                else if (hdr.IOside == IOside.OUTPUT)
                {
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Delay.bypass = bypass;
                    for (int i = 0; i < link.Length; i++)
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[link[i]].Delay.bypass = bypass;
                }

                //2015.07.04 Port
                else if (hdr.IOside == IOside.PORT_ANA_INPUT)
                {
                    // Port values go to arrDetail, while the send below still takes the IP from
                    // arrDevice for the same DeviceID.
                    DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[hdr.chindex].delay.bypass = bypass;
                    for (int i = 0; i < link.Length; i++)
                        DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[link[i]].delay.bypass = bypass;
                }
                else if (hdr.IOside == IOside.PORT_DIGITAL_INPUT)
                {
                    DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[hdr.chindex].delay.bypass = bypass;
                    for (int i = 0; i < link.Length; i++)
                        DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[link[i]].delay.bypass = bypass;
                }
                else if (hdr.IOside == IOside.PORT_ANA_OUTPUT)
                {
                    DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[hdr.chindex].delay.bypass = bypass;
                    for (int i = 0; i < link.Length; i++)
                        DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[link[i]].delay.bypass = bypass;
                }

                else if (hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
                {
                    DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[hdr.chindex].delay.bypass = bypass;
                    for (int i = 0; i < link.Length; i++)
                        DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[link[i]].delay.bypass = bypass;
                }
                

                // One packet goes to the single device; the packet builder counts it in
                // Response.InputDelayBypass because GroupID is below 1 here.
                DELAY_BYPASS_SEND(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex, bypass, hdr);
            }            
            

        }

        /// <summary>
        /// Resends the bypass byte already held in the model for hdr.chindex without changing
        /// anything. It picks the group or the device model the same way the setter does. bypass
        /// starts at 0, so an IOside outside the six listed cases sends 0.
        /// </summary>
        public static void DELAY_BYPASS_SEND(tag_module_header hdr)
        {
            if (hdr.GroupID > 0)
            {
                byte bypass = 0;

                // Only hdr.chindex is read and sent; linked channels are not resent by this
                // overload.
                if (hdr.IOside == IOside.INPUT)
                    bypass = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Delay.bypass;
                else if (hdr.IOside == IOside.OUTPUT)
                    bypass = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Delay.bypass;
                else if (hdr.IOside == IOside.PORT_ANA_INPUT)
                    bypass = ManageGroup.arrGroupDevice[hdr.GroupID].PortInputAnalog[hdr.chindex].delay.bypass;
                else if (hdr.IOside == IOside.PORT_DIGITAL_INPUT)
                    bypass = ManageGroup.arrGroupDevice[hdr.GroupID].PortInputDigital[hdr.chindex].delay.bypass;
                else if (hdr.IOside == IOside.PORT_ANA_OUTPUT)
                    bypass = ManageGroup.arrGroupDevice[hdr.GroupID].PortOutputAnalog[hdr.chindex].delay.bypass;
                else if (hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
                    bypass = ManageGroup.arrGroupDevice[hdr.GroupID].PortOutputDigital[hdr.chindex].delay.bypass;

                // This uses the same member list and per-member send as the setter, so the stored
                // value reaches every IP in DSPdata.GroupAr[GroupID].MemberIP.
                for (int i = 0; i < DSPdata.GroupAr[hdr.GroupID].MemberCount; i++)
                    DELAY_BYPASS_SEND(DSPdata.GroupAr[hdr.GroupID].MemberIP[i], hdr.chindex, bypass, hdr);
            }
                
            else
            {
                byte bypass = 0;

                // Device-side lookup: arrDevice for INPUT/OUTPUT, arrDetail for the port sides.
                if (hdr.IOside == IOside.INPUT)
                    bypass = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Delay.bypass;
                else if (hdr.IOside == IOside.OUTPUT)
                    bypass = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Delay.bypass;
                else if (hdr.IOside == IOside.PORT_ANA_INPUT)
                    bypass = DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[hdr.chindex].delay.bypass;
                else if (hdr.IOside == IOside.PORT_DIGITAL_INPUT)
                    bypass = DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[hdr.chindex].delay.bypass;
                else if (hdr.IOside == IOside.PORT_ANA_OUTPUT)
                    bypass = DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[hdr.chindex].delay.bypass;
                else if (hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
                    bypass = DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[hdr.chindex].delay.bypass;


                // This is a single-device resend, and the builder raises Response.InputDelayBypass
                // for it.
                DELAY_BYPASS_SEND(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex, bypass, hdr);
            }
            
                
        }

        /// <summary>
        /// Builds and sends a bypass packet as ProcID.ID_DELAY with head 1 and the payload [IOside,
        /// chindex, bypass, 0]. The same array goes first over UDP to ip, then to SendParamToClient
        /// together with the original header. Example: OUTPUT channel 3 with bypass 1 gives
        /// [(byte)OUTPUT, 3, 1, 0].
        /// </summary>
        public static void DELAY_BYPASS_SEND(string ip, int chindex, byte bypass, tag_module_header hdr)
        {
            // Only single-device sends are counted, and the counter rises before the packet goes
            // out. Group callers pass a GroupID of 1 or more and leave Response untouched.
            if (hdr.GroupID < 1)
            {
                DSPdata.DeviceAr[hdr.DeviceID].Response.InputDelayBypass++;
            }

            // data[3] is never assigned here, so it keeps the array default of 0.
            short[] data = new short[4];
            data[0] = (byte)hdr.IOside;
            data[1] = (short)chindex;
            data[2] = (short)bypass;

            ConnDSP.sendUDP(ip, DataStruct.ProcID.ID_DELAY, 1, data);
            ConnPC.SendParamToClient(DataStruct.ProcID.ID_DELAY, 1, data, hdr);
        }


        /// <summary>
        /// Sets the delay in ms for hdr.chindex and each linked channel, then sends it. The group
        /// branch walks ManageGroup.arrGroupDevice[GroupID].MemberData and turns each member's
        /// MACstring into an IP through DSPdata.SearchIPFromMAC. The resend overload instead reads
        /// DSPdata.GroupAr MemberIP.
        /// </summary>
        public static void DELAY_SEND(tag_module_header hdr, ushort val)
        {
            int[] link = GetChannelLink(hdr);

            if (hdr.GroupID > 0)
            {
                // The group values are written inside the member loop, so they are rewritten once
                // per member with the same val. With MemberCount 0, neither the group model nor
                // any device changes.
                for (int j = 0; j < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; j++)
                {
                    if (hdr.IOside == IOside.INPUT)
                    {
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Delay.ms = val;
                        for (int i = 0; i < link.Length; i++)
                            ManageGroup.arrGroupDevice[hdr.GroupID].InputData[link[i]].Delay.ms = val;

                    }
                    else if (hdr.IOside == IOside.OUTPUT)
                    {
                        ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Delay.ms = val;
                        for (int i = 0; i < link.Length; i++)
                            ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[link[i]].Delay.ms = val;
                    }



                    else if (hdr.IOside == IOside.PORT_ANA_INPUT)
                    {
                        // Group port delays live in ManageGroup.arrGroupDevice's Port* arrays
                        // under lowercase delay, just as on the device side.
                        ManageGroup.arrGroupDevice[hdr.GroupID].PortInputAnalog[hdr.chindex].delay.ms = val;
                        for (int i = 0; i < link.Length; i++)
                            ManageGroup.arrGroupDevice[hdr.GroupID].PortInputAnalog[link[i]].delay.ms = val;
                    }
                    else if (hdr.IOside == IOside.PORT_DIGITAL_INPUT)
                    {
                        ManageGroup.arrGroupDevice[hdr.GroupID].PortInputDigital[hdr.chindex].delay.ms = val;
                        for (int i = 0; i < link.Length; i++)
                            ManageGroup.arrGroupDevice[hdr.GroupID].PortInputDigital[link[i]].delay.ms = val;
                    }
                    else if (hdr.IOside == IOside.PORT_ANA_OUTPUT)
                    {
                        ManageGroup.arrGroupDevice[hdr.GroupID].PortOutputAnalog[hdr.chindex].delay.ms = val;
                        for (int i = 0; i < link.Length; i++)
                            ManageGroup.arrGroupDevice[hdr.GroupID].PortOutputAnalog[link[i]].delay.ms = val;
                    }
                    else if (hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
                    {
                        ManageGroup.arrGroupDevice[hdr.GroupID].PortOutputDigital[hdr.chindex].delay.ms = val;
                        for (int i = 0; i < link.Length; i++)
                            ManageGroup.arrGroupDevice[hdr.GroupID].PortOutputDigital[link[i]].delay.ms = val;
                    }

                    // Each member receives a packet for hdr.chindex only. Linked channels are
                    // updated in the model but are not sent here.
                    DELAY_SEND(DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[j].MACstring), hdr.chindex, val, hdr);
                }
                                
            }
            else
            {
                // The device path follows DELAY_BYPASS_SEND: arrDevice for INPUT/OUTPUT, arrDetail
                // for ports, first hdr.chindex and then every linked index.
                if (hdr.IOside == IOside.INPUT)
                {
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Delay.ms = val;
                    for (int i = 0; i < link.Length; i++)
                        DSPdata.arrDevice[hdr.DeviceID].InputData[link[i]].Delay.ms = val;

                }
                else if (hdr.IOside == IOside.OUTPUT)
                {
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Delay.ms = val;
                    for (int i = 0; i < link.Length; i++)
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[link[i]].Delay.ms = val;
                }



                else if (hdr.IOside == IOside.PORT_ANA_INPUT)
                {
                    DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[hdr.chindex].delay.ms = val;
                    for (int i = 0; i < link.Length; i++)
                        DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[link[i]].delay.ms = val;
                }
                else if (hdr.IOside == IOside.PORT_DIGITAL_INPUT)
                {
                    DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[hdr.chindex].delay.ms = val;
                    for (int i = 0; i < link.Length; i++)
                        DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[link[i]].delay.ms = val;
                }
                else if (hdr.IOside == IOside.PORT_ANA_OUTPUT)
                {
                    DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[hdr.chindex].delay.ms = val;
                    for (int i = 0; i < link.Length; i++)
                        DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[link[i]].delay.ms = val;
                }
                else if (hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
                {
                    DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[hdr.chindex].delay.ms = val;
                    for (int i = 0; i < link.Length; i++)
                        DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[link[i]].delay.ms = val;
                }
                
                // One packet goes to the device's devIPstring, and the builder counts it in
                // Response.InputDelay.
                DELAY_SEND(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex, val, hdr);
            }

        }

        /// <summary>
        /// Resends the stored delay in ms for hdr.chindex from the group or the device model. delay
        /// starts at 0, so an unmatched IOside sends a delay of 0.
        /// </summary>
        public static void DELAY_SEND(tag_module_header hdr)
        {
            if (hdr.GroupID > 0)
            {
                ushort delay = 0;

                if (hdr.IOside == IOside.INPUT)
                    delay = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Delay.ms;
                else if (hdr.IOside == IOside.OUTPUT)
                    delay = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Delay.ms;
                else if (hdr.IOside == IOside.PORT_ANA_INPUT)
                    delay = ManageGroup.arrGroupDevice[hdr.GroupID].PortInputAnalog[hdr.chindex].delay.ms;
                else if (hdr.IOside == IOside.PORT_DIGITAL_INPUT)
                    delay = ManageGroup.arrGroupDevice[hdr.GroupID].PortInputDigital[hdr.chindex].delay.ms;
                else if (hdr.IOside == IOside.PORT_ANA_OUTPUT)
                    delay = ManageGroup.arrGroupDevice[hdr.GroupID].PortOutputAnalog[hdr.chindex].delay.ms;
                else if (hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
                    delay = ManageGroup.arrGroupDevice[hdr.GroupID].PortOutputDigital[hdr.chindex].delay.ms;

                // Here members come from DSPdata.GroupAr, with one packet per MemberIP entry up to
                // MemberCount.
                for (int i = 0; i < DSPdata.GroupAr[hdr.GroupID].MemberCount; i++)
                    DELAY_SEND(DSPdata.GroupAr[hdr.GroupID].MemberIP[i], hdr.chindex, delay, hdr);
            }
            else
            {
                ushort delay = 0;

                // Device lookup uses arrDevice for INPUT/OUTPUT and arrDetail for the port sides,
                // reading only hdr.chindex.
                if (hdr.IOside == IOside.INPUT)
                    delay = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Delay.ms;
                else if (hdr.IOside == IOside.OUTPUT)
                    delay = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Delay.ms;
                else if (hdr.IOside == IOside.PORT_ANA_INPUT)
                    delay = DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[hdr.chindex].delay.ms;
                else if (hdr.IOside == IOside.PORT_DIGITAL_INPUT)
                    delay = DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[hdr.chindex].delay.ms;
                else if (hdr.IOside == IOside.PORT_ANA_OUTPUT)
                    delay = DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[hdr.chindex].delay.ms;
                else if (hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
                    delay = DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[hdr.chindex].delay.ms;


                DELAY_SEND(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex, delay, hdr);
            }            
            
        }

        /// <summary>
        /// Builds and sends a delay packet as ProcID.ID_DELAY with head 2 and the payload [IOside,
        /// chindex, delay, 0]. Tdelay is a ushort cast to short, which keeps its 16 bits. For
        /// example, 40000 becomes -25536 in data[2], because 40000 − 65536 = −25536.
        /// </summary>
        public static void DELAY_SEND(string ip, int chindex, ushort Tdelay, tag_module_header hdr)
        {
            if(hdr.GroupID < 1)
            { 
                // Only single-device sends are counted. The count always goes to
                // Response.InputDelay, whatever the IOside, so outputs and ports included.
                DSPdata.DeviceAr[hdr.DeviceID].Response.InputDelay++;
            }            
            
            short[] data = new short[4];
            data[0] = (byte)hdr.IOside;
            data[1] = (short)chindex;
            data[2] = (short)Tdelay;

            // UDP goes out first, then the client copy, both with the same array and head 2.
            ConnDSP.sendUDP(ip, DataStruct.ProcID.ID_DELAY, 2, data);
            ConnPC.SendParamToClient(DataStruct.ProcID.ID_DELAY, 2, data, hdr);
        }

        public static void LINK_SEND_ALL(tag_module_header hdr, byte sLink)
        {
        }

        /// <summary>
        /// Stores a channel-link value and, for a single device, sends it. For INPUT/OUTPUT in a
        /// group, the group model gets sLink at hdr.chindex and at each GetChannelLink index, and
        /// then each member is resent through LINK_SEND(hdr). For a single device only hdr.chindex
        /// is written. Port sides are stored only without a group; in a group they are ignored.
        /// </summary>
        public static void LINK_SEND(tag_module_header hdr, byte sLink)
        {
            // The linked indexes are used only by the group branches; the device branches write
            // hdr.chindex alone.
            int[] link = GetChannelLink(hdr);

            if (hdr.IOside == IOside.INPUT)
            {
                if (hdr.GroupID > 0)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Link = sLink;
                    for (int i = 0; i < link.Length; i++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[link[i]].Link = sLink;

                    // SearchIDFromMAC turns each member's MACstring into a device id for the
                    // rebuilt header. The header keeps hdr.GroupID, so LINK_SEND(hdr) takes its
                    // group branch and reads back the group model written just above.
                    for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
                    {
                        int id = DSPdata.SearchIDFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring);
                        LINK_SEND(new tag_module_header(id, hdr.chindex, hdr.GroupID, hdr.IOside));
                    }
                }
                else
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Link = sLink;

            }
            else if (hdr.IOside == IOside.OUTPUT)
            {
                if (hdr.GroupID > 0)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Link = sLink;
                    for (int i = 0; i < link.Length; i++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[link[i]].Link = sLink;

                    for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
                    {
                        int id = DSPdata.SearchIDFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring);
                        LINK_SEND(new tag_module_header(id, hdr.chindex, hdr.GroupID, hdr.IOside));
                    }
                }
                else
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Link = sLink;

            }

            //2015.09.25 Port
            else if (hdr.IOside == IOside.PORT_ANA_INPUT)
            {
                // Port links use a <= 0 test, so a group port request stores nothing and, given
                // the check at the end, sends nothing either.
                if (hdr.GroupID <= 0)
                    DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[hdr.chindex].Link = sLink;
            }
            else if (hdr.IOside == IOside.PORT_DIGITAL_INPUT)
            {
                if (hdr.GroupID <= 0)
                    DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[hdr.chindex].Link = sLink;
            }
            else if (hdr.IOside == IOside.PORT_ANA_OUTPUT)
            {
                if (hdr.GroupID <= 0)
                    DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[hdr.chindex].Link = sLink;
            }
            else if (hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
            {
                if (hdr.GroupID <= 0)
                    DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[hdr.chindex].Link = sLink;
            }

            // The send comes after the store because LINK_SEND(hdr) reads the value back from the
            // model. Only a GroupID of exactly 0 sends here; group INPUT/OUTPUT cases have already
            // sent inside their member loops.
            if (hdr.GroupID == 0)
                LINK_SEND(hdr);
        }

        /// <summary>
        /// Sends the link value held in the model. In a group it loops over the ManageGroup members
        /// and sends the group's INPUT or OUTPUT link for hdr.chindex to each member's device id;
        /// group port sides send nothing. Without a group it sends the device's stored link for the
        /// given side. If that link is nonzero, it passes the first linked channel to a COPY_
        /// routine, and then it calls ResetCHlink for that side.
        /// </summary>
        public static void LINK_SEND(tag_module_header hdr)
        {
            if (hdr.GroupID > 0)
            {
                // Members are taken from ManageGroup.arrGroupDevice here, not from DSPdata.GroupAr
                // as in the delay resends.
                for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
                {
                    int id = DSPdata.SearchIDFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring);
                    // hdr2 carries the member's device id, so the packet builder takes that
                    // member's devIPstring from DSPdata.arrDevice.
                    tag_module_header hdr2 = new tag_module_header(id, hdr.chindex, hdr.GroupID, hdr.IOside);
                    if (hdr.IOside == IOside.INPUT)
                        LINK_SEND(hdr2, ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Link, "");
                    else if (hdr.IOside == IOside.OUTPUT)
                        LINK_SEND(hdr2, ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Link, "");
                }

            }
            else
            {
                if (hdr.IOside == IOside.INPUT)
                {
                    // The link packet goes out before any copy. The copy runs only for a nonzero
                    // link that has at least one linked channel, and ch[0] is the first entry
                    // GetChannelLink returns.
                    byte tLink = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Link;
                    LINK_SEND(hdr, tLink, "");

                    //2017.08.14 수정
                    if (tLink > 0)
                    {
                        int[] ch = GetChannelLink(hdr);

                        // An empty link list skips the copy, so ch[0] is never read from an empty
                        // array.
                        if(ch.Length > 0)
                            COPY_INPUT(hdr, ch[0], hdr.chindex);
                    }
                }
                else if (hdr.IOside == IOside.OUTPUT)
                {
                    // The OUTPUT handling follows INPUT, reading arrDevice OutputData.
                    byte tLink = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Link;
                    LINK_SEND(hdr, tLink, "");

                    if (tLink > 0)
                    {
                        int[] ch = GetChannelLink(hdr);

                        // COPY_OUTPUT receives only the header and ch[0], while COPY_INPUT and
                        // COPY_PORT also receive hdr.chindex.
                        if(ch.Length > 0)
                            COPY_OUTPUT(hdr, ch[0]);
                    }
                }

                //2015.09.25 Port
                else if (hdr.IOside == IOside.PORT_ANA_INPUT)
                {
                    // All four port sides follow the same steps: read the Link from
                    // DSPdata.arrDetail, send it, and if it is nonzero call COPY_PORT with ch[0]
                    // and hdr.chindex.
                    byte link = DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[hdr.chindex].Link;
                    //2015.07.09일 추가본 
                    LINK_SEND(hdr, link, "");

                    if (link > 0)
                    {
                        int[] ch = GetChannelLink(hdr);

                        if(ch.Length > 0)
                            COPY_PORT(hdr, ch[0], hdr.chindex);
                    }
                }
                else if (hdr.IOside == IOside.PORT_DIGITAL_INPUT)
                {
                    byte link = DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[hdr.chindex].Link;
                    LINK_SEND(hdr, link, "");

                    if (link > 0)
                    {
                        int[] ch = GetChannelLink(hdr);

                        if(ch.Length > 0)
                            COPY_PORT(hdr, ch[0], hdr.chindex);
                    }
                }
                else if (hdr.IOside == IOside.PORT_ANA_OUTPUT)
                {
                    byte link = DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[hdr.chindex].Link;
                    LINK_SEND(hdr, link, "");

                    if (link > 0)
                    {
                        int[] ch = GetChannelLink(hdr);

                        if(ch.Length > 0)
                            COPY_PORT(hdr, ch[0], hdr.chindex);
                    }
                }
                else if (hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
                {
                    byte link = DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[hdr.chindex].Link;
                    LINK_SEND(hdr, link, "");

                    if (link > 0)
                    {
                        int[] ch = GetChannelLink(hdr);

                        if(ch.Length > 0)
                            COPY_PORT(hdr, ch[0], hdr.chindex);
                    }
                }

                //2018.02.08 추가
                DSPdata.DeviceAr[hdr.DeviceID].ResetCHlink(hdr.IOside);
            }
        }

        /// <summary>
        /// Builds and sends a link packet with the payload [IOside, chindex, sLink, 0]. Input
        /// sides, ports included, go as ProcID.ID_INPUT with head 5, and output sides as ID_OUTPUT
        /// with head 4. An unmatched IOside keeps the ID_INPUT/5 defaults. The UDP target is always
        /// DSPdata.arrDevice[hdr.DeviceID].devIPstring, so the header must hold a device id even
        /// inside a group. No Response counter is raised for links.
        /// </summary>
        private static void LINK_SEND(tag_module_header hdr, byte sLink, string IP)
        {
            short[] data = new short[4];
            data[0] = (byte)hdr.IOside;
            data[1] = (short)hdr.chindex;
            data[2] = (short)sLink;
            data[3] = 0;

            // These defaults match the INPUT case, so any IOside not listed below is sent as an
            // input link.
            byte head = 5;
            DataStruct.ProcID type = DataStruct.ProcID.ID_INPUT;
            if (hdr.IOside == IOside.INPUT)
            {
                head = 5;
                type = DataStruct.ProcID.ID_INPUT;
            }
            else if (hdr.IOside == IOside.OUTPUT)
            {
                head = 4;
                type = DataStruct.ProcID.ID_OUTPUT;
            }
            //2015.09.25 Port
            else if (hdr.IOside == IOside.PORT_ANA_INPUT)
            {
                head = 5;
                type = DataStruct.ProcID.ID_INPUT;
            }
            else if (hdr.IOside == IOside.PORT_DIGITAL_INPUT)
            {
                head = 5;
                type = DataStruct.ProcID.ID_INPUT;
            }
            else if (hdr.IOside == IOside.PORT_ANA_OUTPUT)
            {
                head = 4;
                type = DataStruct.ProcID.ID_OUTPUT;
            }
            else if (hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
            {
                head = 4;
                type = DataStruct.ProcID.ID_OUTPUT;
            }
            // Example: PORT_DIGITAL_OUTPUT channel 2 with link 1 goes as ID_OUTPUT, head 4,
            // [(byte)PORT_DIGITAL_OUTPUT, 2, 1, 0]. The client is notified once per call.
            ConnDSP.sendUDP(DSPdata.arrDevice[hdr.DeviceID].devIPstring, type, head, data);
            ConnPC.SendParamToClient(type, head, data, hdr);
        }

        /// <summary>
        /// Sends one limiter or dynamics parameter read from the stored model; nothing is written
        /// to the model. Only param values at or after Limiter_Param_Type.BYPASS in enum order are
        /// handled. Any earlier value returns at once, with no send and no counter change.
        /// </summary>
        public static void LIMITER_SEND(tag_module_header hdr, Limiter_Param_Type param, LimiterType typ)
        {
            bool gp_send_flag = false;

            if (param >= Limiter_Param_Type.BYPASS)
            {
                // data starts as a newly constructed tag_dynamic_exp. A typ other than RMS or PEAK
                // therefore leaves it unassigned, and the field of that default value is what gets
                // sent.
                DataStruct.tag_dynamic_exp data = new DataStruct.tag_dynamic_exp();
                short value = 0;

                // Only INPUT reads the input tables. Every other IOside, port sides included,
                // reads the output tables at hdr.chindex.
                if (hdr.IOside == IOside.INPUT)
                {
                    if (hdr.GroupID > 0)
                    {
                        // gp_send_flag marks a group send so that the per-device Response counters
                        // in the switch stay untouched.
                        gp_send_flag = true;
                        if (typ == LimiterType.RMS)
                            data = ManageGroup.arrGroupDevice[hdr.GroupID].Input_Dynamic_RMS[hdr.chindex];
                        else if (typ == LimiterType.PEAK)
                            data = ManageGroup.arrGroupDevice[hdr.GroupID].Input_Dynamic_Peak[hdr.chindex];
                    }
                    else
                    {
                        // On a single device, RMS reads Input_Dynamic_2 and PEAK reads
                        // Input_Dynamic_1, while the output side uses Output_Dynamic_RMS and
                        // Output_Dynamic_Peak.
                        if (typ == LimiterType.RMS)
                            data = DSPdata.arrDetail[hdr.DeviceID].Input_Dynamic_2[hdr.chindex];
                        else if (typ == LimiterType.PEAK)
                            data = DSPdata.arrDetail[hdr.DeviceID].Input_Dynamic_1[hdr.chindex];
                    }

                }
                else
                {
                    // This is the group output side, selected for any non-INPUT IOside, with RMS
                    // and Peak tables in ManageGroup.arrGroupDevice.
                    if (hdr.GroupID > 0)
                    {
                        gp_send_flag = true;
                        if (typ == LimiterType.RMS)
                            data = ManageGroup.arrGroupDevice[hdr.GroupID].Output_Dynamic_RMS[hdr.chindex];
                        else if (typ == LimiterType.PEAK)
                            data = ManageGroup.arrGroupDevice[hdr.GroupID].Output_Dynamic_Peak[hdr.chindex];
                    }
                    else
                    {
                        if (typ == LimiterType.RMS)
                            data = DSPdata.arrDetail[hdr.DeviceID].Output_Dynamic_RMS[hdr.chindex];
                        else if (typ == LimiterType.PEAK)
                            data = DSPdata.arrDetail[hdr.DeviceID].Output_Dynamic_Peak[hdr.chindex];
                    }

                }

                // Each case copies one field of the selected record into value, casting to short
                // where needed. BYPASS raises Response.DynamicBypass and every other handled case
                // raises Response.Dynamic, in both cases only for a single-device send. A param
                // with no case sets dynamic_flag and returns before anything is sent or counted.
                bool dynamic_flag = false;
                switch (param)
                {
                    case Limiter_Param_Type.THRESHOLD:
                        value = data.threshold;
                        if(gp_send_flag == false)
                        {                       
                            DSPdata.DeviceAr[hdr.DeviceID].Response.Dynamic++;
                        }
                        break;
                    case Limiter_Param_Type.RATIO:
                        value = (short)data.ratio;
                        if (gp_send_flag == false)
                        {
                            DSPdata.DeviceAr[hdr.DeviceID].Response.Dynamic++;
                        }
                        break;
                    case Limiter_Param_Type.ATTACK:
                        value = (short)data.attack;
                        if (gp_send_flag == false)
                        {
                            DSPdata.DeviceAr[hdr.DeviceID].Response.Dynamic++;
                        }
                        break;
                    case Limiter_Param_Type.HOLD:
                        value = (short)data.hold;
                        if (gp_send_flag == false)
                        {
                            DSPdata.DeviceAr[hdr.DeviceID].Response.Dynamic++;
                        }
                        break;
                    case Limiter_Param_Type.RELEASE:
                        value = (short)data.release;
                        if (gp_send_flag == false)
                        {
                            DSPdata.DeviceAr[hdr.DeviceID].Response.Dynamic++;
                        }
                        break;
                    case Limiter_Param_Type.KNEE:
                        value = (short)data.knee;
                        if (gp_send_flag == false)
                        {
                            DSPdata.DeviceAr[hdr.DeviceID].Response.Dynamic++;
                        }
                        break;
                    case Limiter_Param_Type.BYPASS:
                        value = data.bypass;
                        if (gp_send_flag == false)
                        {
                            DSPdata.DeviceAr[hdr.DeviceID].Response.DynamicBypass++;
                        }
                        break;
                    case Limiter_Param_Type.TYPE:
                        value = data.type;
                        if (gp_send_flag == false)
                        {
                            DSPdata.DeviceAr[hdr.DeviceID].Response.Dynamic++;
                        }
                        break;
                    default:
                        dynamic_flag = true;
                        break;
                }
                if (dynamic_flag) return;

                // value, param and typ are passed on so the builder can pick the ProcID, the head
                // and the fourth payload word.
                LIMITER_SEND(hdr, value, param, typ, "");


            }
        }

        /// <summary>
        /// Builds and sends a limiter packet with the payload [IOside, chindex, value, typ]. For
        /// param from BYPASS onward, the ProcID is ID_DYNAMICS whatever typ is, so RMS versus PEAK
        /// travels only in type_data[3]. head picks the field: BYPASS 1, THRESHOLD 2, RATIO 3,
        /// ATTACK 4, HOLD 5, RELEASE 6, KNEE 7, TYPE 9. Example: an RMS RATIO of 4 on input channel
        /// 0 goes as ID_DYNAMICS, head 3, [(byte)INPUT, 0, 4, (byte)RMS].
        /// </summary>
        private static void LIMITER_SEND(tag_module_header hdr, short data, Limiter_Param_Type param, LimiterType typ, string IP)
        {
            short[] type_data = new short[4];
            type_data[0] = (byte)hdr.IOside;
            type_data[1] = (short)hdr.chindex;
            type_data[2] = (short)data;
            type_data[3] = (byte)typ;

            byte head = 1;
            DataStruct.ProcID proc_type = DataStruct.ProcID.ID_PEAK_LIMIT;
            //2016.04.14 ******
            if (typ == LimiterType.RMS)
                proc_type = DataStruct.ProcID.ID_RMS_LIMIT;
            //*************************

            bool UDP_Flag = false;
            // Below BYPASS only PEAK_Bypass is sent, always as ID_PEAK_LIMIT with head 1, even for
            // an RMS typ. Any other low value sets UDP_Flag, and nothing is sent.
            if (param < Limiter_Param_Type.BYPASS)
            {
                if (param == Limiter_Param_Type.PEAK_Bypass)
                {
                    head = 1;
                    proc_type = DataStruct.ProcID.ID_PEAK_LIMIT;
                }
                else UDP_Flag = true;
            }
            else
            {
                proc_type = DataStruct.ProcID.ID_DYNAMICS;
                // A param with no case here sets UDP_Flag, so it is neither sent nor reported to
                // the client.
                switch (param)
                {
                    case Limiter_Param_Type.BYPASS:
                        head = 1;
                        break;
                    case Limiter_Param_Type.THRESHOLD:
                        head = 2;
                        break;
                    case Limiter_Param_Type.RATIO:
                        head = 3;
                        break;
                    case Limiter_Param_Type.ATTACK:
                        head = 4;
                        break;
                    case Limiter_Param_Type.HOLD:
                        head = 5;
                        break;
                    case Limiter_Param_Type.RELEASE:
                        head = 6;
                        break;
                    case Limiter_Param_Type.KNEE:
                        head = 7;
                        break;
                    case Limiter_Param_Type.TYPE:
                        head = 9;
                        break;
                    default:
                        UDP_Flag = true;
                        break;
                }
            }


            // Once UDP_Flag is set, no UDP packet and no client notification go out.
            if (UDP_Flag) return;

            // For a group, the method returns early when there are no members, so the client is
            // not notified either. Otherwise each IP from ManageGroup.GroupMemberIP receives the
            // packet, looping MemberCount times, so that list must hold at least MemberCount
            // entries.
            if (hdr.GroupID > 0)
            {
                string[] ip_list = new string[0];
                int cnt = 0;

                if (ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount <= 0)
                    return;
                cnt = ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount;
                ip_list = new string[cnt];
                ip_list = ManageGroup.GroupMemberIP(hdr.GroupID);
                for (int i = 0; i < cnt; i++)
                {
                    ConnDSP.sendUDP(ip_list[i], proc_type, head, type_data);
                }
            }
            else
                ConnDSP.sendUDP(DSPdata.arrDevice[hdr.DeviceID].devIPstring, proc_type, head, type_data);
            // The client is notified once per call, after all member sends, unlike the delay
            // builders, which notify once per member.
            ConnPC.SendParamToClient(proc_type, head, type_data, hdr);
        }


    }
}
