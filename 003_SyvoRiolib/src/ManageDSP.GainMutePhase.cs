
/*
 * Pushes per-channel FIR bypass, gain, mute and phase settings from the in-memory model to DSP
 * devices over UDP, and reports each packet it sends to the connected PC clients. Gain, mute and
 * phase each have a public setter that takes a new value, writes the stored copy (the group's
 * record when GroupID is positive, otherwise the device record or its port detail), copies it to
 * the channels from GetChannelLink, and then transmits. A public one-argument overload of every
 * parameter, FIR included, resends what is already stored. A private three-argument overload
 * builds the four-short packet and sends it to one device, so group headers fan out into one
 * member header per device. IOside picks both the stored field and the ProcID and sub-id the
 * packet carries.
 */
namespace SyvoRio.lib
{
    public partial class ManageDSP : ConnDSP
    {
        /**********************************************/
        /**************** FIR SEND ********************/
        /**********************************************/
        /*
         *
         * インプットにFIRを掛ける
         *
         * @：UDP FIR
         *
         */



        //デバイスID8ビット、0x101のようなグループIDだけでは、どこの要素かわからない値になるので、この番号が渡ってきたときは、
        //特定モジュールの受信処理ではなく、リスト要素が該当するすべてのDSPに対してFIRを反映した状態で送信することが必要
        public static void FIR_SEND(kStruct.tag_module_header hdr)
        {
            kBYPASS bypass;

            // A positive GroupID sends every member the group's stored bypass instead of each
            // device's own FIR record. Zero or a negative GroupID takes the device path below.
            if (hdr.GroupID > 0)
            {
                // The channel index for this lookup is hdr.chindex, the same index used for the
                // member headers below.
                bypass = ManageGroup.arrFIRgroupData[hdr.GroupID].OutputFIRdata[hdr.chindex].bypass;
                // Members come from DSPdata.GroupAr's MemberID list. Each member gets a header
                // with its own device ID but the caller's chindex, GroupID and IOside, so the
                // private overload sends to that member's IP. A group with MemberCount 0 sends
                // nothing.
                for (int i = 0; i < DSPdata.GroupAr[hdr.GroupID].MemberCount; i++)
                {
                    FIR_SEND(new kStruct.tag_module_header(DSPdata.GroupAr[hdr.GroupID].MemberID[i], hdr.chindex, hdr.GroupID, hdr.IOside), bypass, "");

                }
                // Returning here keeps the device lookup below from also running with the group
                // header.
                return;
            }
            // The BYPASS initializer is replaced on the next line. The value sent is whatever the
            // device's OutputFIRdata entry holds for chindex, whatever IOside the header carries.
            kBYPASS value = kBYPASS.BYPASS; ;
            value = DSPdata.arrFIRdata[hdr.DeviceID].OutputFIRdata[hdr.chindex].bypass;

            FIR_SEND(hdr, value, "");

        }
        /// <summary>
        /// Builds the packet [IOside, chindex, bypass, 0]. It sends the packet over UDP to the
        /// device named by hdr.DeviceID and then hands the same array and header to ConnPC, so
        /// clients see exactly what was sent.
        /// </summary>
        private static void FIR_SEND(kStruct.tag_module_header hdr, kBYPASS bypass, string str)
        {
            //#0:bypass on/off
            short[] pkt = new short[4];
            // IOside and bypass pass through a byte cast before landing in the short slots, so
            // only their low eight bits reach the packet.
            pkt[0] = (byte)hdr.IOside;
            pkt[1] = (short)hdr.chindex;
            pkt[2] = (byte)bypass;
            // The fourth slot is zero in every packet built in this file.
            pkt[3] = 0;

            // The target address is the devIPstring of arrDevice[hdr.DeviceID]. For group sends
            // this is the member ID built by the public overload, not a group number.
            sendUDP(DSPdata.arrDevice[hdr.DeviceID].devIPstring, (DataStruct.ProcID)5, 1, pkt);
            // Client notification runs after the UDP send, using ProcID.ID_FIR with sub-id 1 and
            // the caller's header.
            ConnPC.SendParamToClient(DataStruct.ProcID.ID_FIR, 1, pkt, hdr);
        }

        /*----------------------------------------*/
        /*-------------- GAIN SEND ---------------*/
        /*----------------------------------------*/
        public static void GAIN_SEND(kStruct.tag_module_header hdr, short GainValue)
        {
            //グループリンク情報を吸い出し
            int[] ChannelLink = GetChannelLink(hdr);

            //単体のパラメータ設定
            if (hdr.IOside == 0)
            {
                // For INPUT with a positive GroupID, only the group's InputData record and its
                // linked channels are written. The value then reaches devices through the member
                // loop below, and no arrDevice entry is written in this branch.
                if (hdr.GroupID > 0)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].gain = GainValue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        // ChannelLink holds channel indices produced by GetChannelLink for this
                        // header. Each one is set to the same value, and an empty array leaves
                        // only hdr.chindex changed.
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[ChannelLink[i]].gain = GainValue;
                    }
                    //グループメンバー同期
                    for (int i = 0; i < DSPdata.GroupAr[hdr.GroupID].MemberCount; i++)
                    {
                        // Passing three arguments selects the private sender, so each member
                        // receives a packet directly instead of re-entering this setter. Gain and
                        // FIR take members from GroupAr.MemberID, while mute and phase resolve
                        // them by MAC address.
                        GAIN_SEND(new kStruct.tag_module_header(DSPdata.GroupAr[hdr.GroupID].MemberID[i], hdr.chindex, hdr.GroupID, hdr.IOside), GainValue, "");
                    }
                }
                else
                {
                    // Without a group, the device's own record is written. The packet is sent
                    // once, at the end of the method.
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].gain = GainValue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        // Linked channels change in memory only. The final send carries just
                        // hdr.chindex, so a device sees the linked values only when they are
                        // resent separately.
                        DSPdata.arrDevice[hdr.DeviceID].InputData[ChannelLink[i]].gain = GainValue;
                    }
                }
            }
            else if (hdr.IOside == IOside.OUTPUT)
            {
                if (hdr.GroupID > 0)
                {
                    // OUTPUT records use the capitalised Gain field on both the group and the
                    // device copy. The private sender switches ProcID to ID_OUTPUT for this side.
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Gain = GainValue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[ChannelLink[i]].Gain = GainValue;
                    }

                    //グループメンバー同期
                    for (int i = 0; i < DSPdata.GroupAr[hdr.GroupID].MemberCount; i++)
                    {
                        GAIN_SEND(new kStruct.tag_module_header(DSPdata.GroupAr[hdr.GroupID].MemberID[i], hdr.chindex, hdr.GroupID, hdr.IOside), GainValue, "");
                    }
                }
                else
                {
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Gain = GainValue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[ChannelLink[i]].Gain = GainValue;
                    }
                }
            }
            else if (hdr.IOside == IOside.AUXin)
            {
                if (hdr.GroupID > 0)
                {
                    // AUXin reuses the InputData records but stores the value in Volume instead of
                    // gain. The private sender tags it with sub-id 7.
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Volume = GainValue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[ChannelLink[i]].Volume = GainValue;
                    }
                    //グループメンバー同期
                    for (int i = 0; i < DSPdata.GroupAr[hdr.GroupID].MemberCount; i++)
                    {
                        GAIN_SEND(new kStruct.tag_module_header(DSPdata.GroupAr[hdr.GroupID].MemberID[i], hdr.chindex, hdr.GroupID, hdr.IOside), GainValue, "");
                    }
                }
                else
                {
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Volume = GainValue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        DSPdata.arrDevice[hdr.DeviceID].InputData[ChannelLink[i]].Volume = GainValue;
                    }
                }
            }
            else if (hdr.IOside == IOside.BTin)
            {
                if (hdr.GroupID > 0)
                {
                    // BTin also writes InputData, into the DCA field. The private sender tags it
                    // with sub-id 10.
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].DCA = GainValue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[ChannelLink[i]].DCA = GainValue;
                    }
                    //グループメンバー同期
                    for (int i = 0; i < DSPdata.GroupAr[hdr.GroupID].MemberCount; i++)
                    {
                        GAIN_SEND(new kStruct.tag_module_header(DSPdata.GroupAr[hdr.GroupID].MemberID[i], hdr.chindex, hdr.GroupID, hdr.IOside), GainValue, "");
                    }
                }
                else
                {
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].DCA = GainValue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        DSPdata.arrDevice[hdr.DeviceID].InputData[ChannelLink[i]].DCA = GainValue;
                    }
                }
            }
            else if (hdr.IOside == IOside.PORT_ANA_INPUT)
            {
                // Port sides are stored in arrDetail, which has no group copy. With a positive
                // GroupID this branch stores nothing, and the final check below sends nothing
                // either.
                if (hdr.GroupID <= 0)
                {
                    DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[hdr.chindex].gain = GainValue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[ChannelLink[i]].gain = GainValue;
                    }
                }
            }
            else if (hdr.IOside == IOside.PORT_DIGITAL_INPUT)
            {
                // Digital port inputs follow the same rule as analog ones: per device only, and
                // only the gain field.
                if (hdr.GroupID <= 0)
                {
                    DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[hdr.chindex].gain = GainValue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[ChannelLink[i]].gain = GainValue;
                    }
                }
            }
            else if (hdr.IOside == IOside.PORT_ANA_OUTPUT)
            {
                // Analog port outputs are stored per device. The sender maps them to ID_OUTPUT
                // with sub-id 1.
                if (hdr.GroupID <= 0)
                {
                    DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[hdr.chindex].gain = GainValue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[ChannelLink[i]].gain = GainValue;
                    }
                }
            }
            else if (hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
            {
                // Digital port outputs follow the same pattern, and a positive GroupID again
                // leaves them untouched.
                if (hdr.GroupID <= 0)
                {
                    DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[hdr.chindex].gain = GainValue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[ChannelLink[i]].gain = GainValue;
                    }
                }
            }



            // Only a GroupID of exactly 0 sends here, because group values already went out in the
            // member loops. A negative GroupID updates memory through the device branches but
            // sends nothing. Example: GroupID 0, IOside AUXin, chindex 3, value -200 stores Volume
            // -200 on channel 3 and its linked channels, then sends one packet with chindex 3 and
            // value -200 under ID_INPUT, sub-id 7.
            if (hdr.GroupID == 0)
            {
                GAIN_SEND(hdr, GainValue, "");
            }
        }
        /// <summary>
        /// Resends the stored gain-type value for the header without changing the model.
        /// </summary>
        public static void GAIN_SEND(kStruct.tag_module_header hdr)
        {
            // For a group, only INPUT and OUTPUT are handled. For any other IOside the member loop
            // still runs, but no packet is sent.
            if (hdr.GroupID > 0)
            {
                for (int i = 0; i < DSPdata.GroupAr[hdr.GroupID].MemberCount; i++)
                {
                    // Each member gets its own header. The value always comes from the group's
                    // record at hdr.chindex, never from the member's arrDevice entry.
                    kStruct.tag_module_header hdr_member = new kStruct.tag_module_header(DSPdata.GroupAr[hdr.GroupID].MemberID[i], hdr.chindex, hdr.GroupID, hdr.IOside);
                    if (hdr.IOside == 0)//INPUT
                    {
                        GAIN_SEND(hdr_member,
                              ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].gain, "");
                    }
                    else if (hdr.IOside == IOside.OUTPUT)
                    {
                        GAIN_SEND(hdr_member,
                             ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Gain, "");
                    }

                }
                // The return keeps a group header from reaching the per-device lookups below.
                return;
            }

            // Without a group, IOside selects the same field the setter writes: gain, Gain,
            // Volume, DCA, or a port gain in arrDetail. Unlike the setter, a negative GroupID also
            // arrives here and does send.
            if (hdr.IOside == 0)//INPUT
            {
                GAIN_SEND(hdr,
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].gain, "");

            }
            else if (hdr.IOside == IOside.OUTPUT)
            {
                GAIN_SEND(hdr,
                     DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Gain, "");
            }
            else if (hdr.IOside == IOside.AUXin)
            {
                GAIN_SEND(hdr,
                     DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Volume, "");

            }
            else if (hdr.IOside == IOside.BTin)
            {
                GAIN_SEND(hdr,
                     DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].DCA, "");

            }
            else if (hdr.IOside == IOside.PORT_ANA_INPUT)
            {
                // Port values are read from arrDetail, the same per-device detail records the
                // setter writes.
                GAIN_SEND(hdr,
                     DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[hdr.chindex].gain, "");

            }
            else if (hdr.IOside == IOside.PORT_DIGITAL_INPUT)
            {
                GAIN_SEND(hdr,
                     DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[hdr.chindex].gain, "");

            }
            else if (hdr.IOside == IOside.PORT_ANA_OUTPUT)
            {
                GAIN_SEND(hdr,
                     DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[hdr.chindex].gain, "");

            }
            else if (hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
            {
                GAIN_SEND(hdr,
                     DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[hdr.chindex].gain, "");

            }

        }

        /// <summary>
        /// Builds the packet [IOside, chindex, value, 0] and chooses ProcID and sub-id from IOside.
        /// It then sends to the device's IP and reports the same packet to the PC clients.
        /// </summary>
        private static void GAIN_SEND(kStruct.tag_module_header hdr, short GainValue, string IP)
        {
            short[] pkt = new short[4];

            pkt[0] = (byte)hdr.IOside;
            pkt[1] = (short)hdr.chindex;
            pkt[2] = GainValue;
            pkt[3] = 0;

            // The defaults, ID_INPUT and sub-id 1, apply to INPUT and any IOside not matched
            // below. Only the output sides switch ProcID; AUXin and BTin keep ID_INPUT and change
            // only the sub-id.
            byte subid = 1;//SET
            var procids = DataStruct.ProcID.ID_INPUT;
            if (hdr.IOside == IOside.OUTPUT)
            {
                procids = DataStruct.ProcID.ID_OUTPUT;
                subid = 1;//SET
            }
            else if (hdr.IOside == IOside.AUXin)
            {
                // AUXin values are the Volume field, sent under ID_INPUT with sub-id 7.
                subid = 7;//SET_VOLUME
            }
            else if (hdr.IOside == IOside.BTin)
            {
                // BTin values are the DCA field, sent under ID_INPUT with sub-id 10.
                subid = 10;//SET_DCA
            }
            else if (hdr.IOside == IOside.PORT_ANA_INPUT
                || hdr.IOside == IOside.PORT_DIGITAL_INPUT)
            {
                // This repeats the default, so port inputs share INPUT's ProcID and sub-id. The
                // device can tell them apart only by the IOside in pkt[0].
                procids = DataStruct.ProcID.ID_INPUT;
            }
            else if (hdr.IOside == IOside.PORT_ANA_OUTPUT
                || hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
            {
                // OUTPUT and both port output sides end up with ID_OUTPUT and sub-id 1, and are
                // again told apart only by pkt[0].
                procids = DataStruct.ProcID.ID_OUTPUT;
                subid = 1;//SET
            }

            // Both the UDP send and the client report use the ProcID and sub-id just chosen.
            sendUDP(DSPdata.arrDevice[hdr.DeviceID].devIPstring, procids, subid, pkt);
            ConnPC.SendParamToClient(procids, subid, pkt, hdr);
        }

        /*----------------------------------------*/
        /*-------------- MUTE SEND ---------------*/
        /*----------------------------------------*/
        public static void MUTE_SEND(kStruct.tag_module_header hdr, kMUTE mute)
        {
            //グループリンク情報を吸い出し
            int[] ChannelLink = GetChannelLink(hdr);

            //単体のパラメータ設定
            byte mutevalue = (byte)mute;
            // mutevalue starts as the raw byte of mute. Each FLIP branch below replaces it with 1
            // or 0, so the state stored and sent is absolute, never the FLIP code.
            if (hdr.IOside == 0)
            {
                if (hdr.GroupID > 0)
                {
                    // FLIP reads the group's current state: 0 becomes 1, and any non-zero value
                    // becomes 0. Example: stored Mute 1 gives mutevalue 0, which goes to the group
                    // record, its linked channels and every member.
                    if (mute == kMUTE.FLIP)
                    {
                        if (ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Mute == 0)
                        {
                            mutevalue = 1;
                        }
                        else
                        {
                            mutevalue = 0;
                        }
                    }
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Mute = mutevalue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        // Linked channels get the resolved value, not a separate toggle each. A
                        // linked channel that was already out of step is forced to the same state.
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[ChannelLink[i]].Mute = mutevalue;
                    }

                    //グループメンバー同期
                    for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
                    {
                        // Members here come from arrGroupDevice.MemberData. SearchIDFromMAC turns
                        // each MAC string into the device ID that the private sender uses to index
                        // arrDevice.
                        int DeviceID = DSPdata.SearchIDFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring);
                        // The resolved value is sent, not FLIP, so every member ends in the same
                        // state whatever its own previous mute was.
                        MUTE_SEND(new kStruct.tag_module_header(DeviceID, hdr.chindex, hdr.GroupID, hdr.IOside), (short)mutevalue, "");
                    }


                }
                else
                {
                    // Without a group, FLIP toggles the device's own InputData mute, using the
                    // same 0 to 1 and non-zero to 0 rule.
                    if (mute == kMUTE.FLIP)
                    {
                        if (DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Mute == 0)
                        {
                            mutevalue = 1;
                        }
                        else
                        {
                            mutevalue = 0;
                        }
                    }
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Mute = mutevalue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        DSPdata.arrDevice[hdr.DeviceID].InputData[ChannelLink[i]].Mute = mutevalue;
                    }
                }
            }
            else if (hdr.IOside == IOside.OUTPUT)
            {
                if (hdr.GroupID > 0)
                {
                    // OUTPUT follows the INPUT logic on OutputData, for both the group copy and
                    // the device copy.
                    if (mute == kMUTE.FLIP)
                    {
                        if (ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Mute == 0)
                        {
                            mutevalue = 1;
                        }
                        else
                        {
                            mutevalue = 0;
                        }
                    }
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Mute = mutevalue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[ChannelLink[i]].Mute = mutevalue;
                    }

                    //グループメンバー同期
                    for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
                    {
                        int DeviceID = DSPdata.SearchIDFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring);
                        MUTE_SEND(new kStruct.tag_module_header(DeviceID, hdr.chindex, hdr.GroupID, hdr.IOside), (short)mutevalue, "");
                    }


                }
                else
                {
                    if (mute == kMUTE.FLIP)
                    {
                        if (DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Mute == 0)
                        {
                            mutevalue = 1;
                        }
                        else
                        {
                            mutevalue = 0;
                        }
                    }
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Mute = mutevalue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[ChannelLink[i]].Mute = mutevalue;
                    }
                }
            }
            else if (hdr.IOside == IOside.PORT_ANA_INPUT)
            {
                // Port mutes use the lowercase mute field in arrDetail and exist only per device.
                // A positive GroupID skips them.
                if (hdr.GroupID <= 0)
                {
                    if (mute == kMUTE.FLIP)
                    {
                        if (DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[hdr.chindex].mute == 0)
                        {
                            mutevalue = 1;
                        }
                        else
                        {
                            mutevalue = 0;
                        }
                    }
                    DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[hdr.chindex].mute = mutevalue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[ChannelLink[i]].mute = mutevalue;
                    }
                }
            }
            else if (hdr.IOside == IOside.PORT_DIGITAL_INPUT)
            {
                if (hdr.GroupID <= 0)
                {
                    if (mute == kMUTE.FLIP)
                    {
                        if (DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[hdr.chindex].mute == 0)
                        {
                            mutevalue = 1;
                        }
                        else
                        {
                            mutevalue = 0;
                        }
                    }
                    DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[hdr.chindex].mute = mutevalue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[ChannelLink[i]].mute = mutevalue;
                    }
                }
            }
            else if (hdr.IOside == IOside.PORT_ANA_OUTPUT)
            {
                if (hdr.GroupID <= 0)
                {
                    if (mute == kMUTE.FLIP)
                    {
                        if (DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[hdr.chindex].mute == 0)
                        {
                            mutevalue = 1;
                        }
                        else
                        {
                            mutevalue = 0;
                        }
                    }
                    DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[hdr.chindex].mute = mutevalue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[ChannelLink[i]].mute = mutevalue;
                    }
                }
            }
            else if (hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
            {
                if (hdr.GroupID <= 0)
                {
                    if (mute == kMUTE.FLIP)
                    {
                        if (DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[hdr.chindex].mute == 0)
                        {
                            mutevalue = 1;
                        }
                        else
                        {
                            mutevalue = 0;
                        }
                    }
                    DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[hdr.chindex].mute = mutevalue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[ChannelLink[i]].mute = mutevalue;
                    }
                }
            }



            // Only GroupID 0 sends here. For AUXin and BTin no branch above stores or resolves
            // anything, so the raw byte of mute, FLIP included, is what gets sent.
            if (hdr.GroupID == 0)
            {
                MUTE_SEND(hdr, (short)mutevalue, "");
            }
        }
        /// <summary>
        /// Resends stored mute states. Group members are resolved by MAC address, as in the setter,
        /// and only INPUT and OUTPUT are sent for groups.
        /// </summary>
        public static void MUTE_SEND(kStruct.tag_module_header hdr)
        {
            if (hdr.GroupID > 0)
            {
                for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
                {
                    int DeviceID = DSPdata.SearchIDFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring);
                    kStruct.tag_module_header hdr_member = new kStruct.tag_module_header(DeviceID, hdr.chindex, hdr.GroupID, hdr.IOside);
                    if (hdr.IOside == 0)//INPUT
                    {
                        MUTE_SEND(hdr_member,
                             (short)ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Mute, "");
                    }
                    else if (hdr.IOside == IOside.OUTPUT)
                    {
                        MUTE_SEND(hdr_member,
                     (short)ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Mute, "");
                    }

                }
                return;
            }

            // Device path: each IOside reads the field listed in the branch and sends it through
            // the mute packet unchanged.
            if (hdr.IOside == 0)//INPUT
            {
                MUTE_SEND(hdr,
                     (short)DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Mute, "");

            }
            else if (hdr.IOside == IOside.OUTPUT)
            {
                MUTE_SEND(hdr,
                     (short)DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Mute, "");
            }
            else if (hdr.IOside == IOside.AUXin)
            {
                // For AUXin the value read is the Mute_Group field, and for BTin it is the Phantom
                // field below. Both travel in a mute packet with sub-id 2.
                MUTE_SEND(hdr,
                     (short)DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Mute_Group, "");

            }
            else if (hdr.IOside == IOside.BTin)
            {
                MUTE_SEND(hdr,
                     (short)DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Phantom, "");

            }
            else if (hdr.IOside == IOside.PORT_ANA_INPUT)
            {
                // Port resends read the same arrDetail mute fields that the setter writes.
                MUTE_SEND(hdr,
                     (short)DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[hdr.chindex].mute, "");

            }
            else if (hdr.IOside == IOside.PORT_DIGITAL_INPUT)
            {
                MUTE_SEND(hdr,
                     (short)DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[hdr.chindex].mute, "");

            }
            else if (hdr.IOside == IOside.PORT_ANA_OUTPUT)
            {
                MUTE_SEND(hdr,
                     (short)DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[hdr.chindex].mute, "");

            }
            else if (hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
            {
                MUTE_SEND(hdr,
                     (short)DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[hdr.chindex].mute, "");

            }

        }
        /// <summary>
        /// Builds the packet [IOside, chindex, mute, 0]. Every side uses sub-id 2; only ProcID
        /// differs.
        /// </summary>
        private static void MUTE_SEND(kStruct.tag_module_header hdr, short mute, string IP)
        {
            short[] pkt = new short[4];
            pkt[0] = (byte)hdr.IOside;
            pkt[1] = (short)hdr.chindex;
            pkt[2] = mute;
            pkt[3] = 0;

            byte subid = 2;//MUTE
            DataStruct.ProcID procids = DataStruct.ProcID.ID_INPUT;
            // INPUT and both port input sides go to ID_INPUT, and OUTPUT and both port output
            // sides go to ID_OUTPUT. AUXin, BTin and any other IOside match neither and keep the
            // ID_INPUT default.
            if ((byte)hdr.IOside == 0
                || hdr.IOside == IOside.PORT_ANA_INPUT
                || hdr.IOside == IOside.PORT_DIGITAL_INPUT
                )//INPUT
            {
                procids = DataStruct.ProcID.ID_INPUT;
                subid = 2;//MUTE
            }
            else if (hdr.IOside == IOside.OUTPUT
                || hdr.IOside == IOside.PORT_ANA_OUTPUT
                || hdr.IOside == IOside.PORT_DIGITAL_OUTPUT
                )
            {
                procids = DataStruct.ProcID.ID_OUTPUT;
                subid = 2;//MUTE
            }
            // The device address comes from arrDevice by the header's DeviceID, which for group
            // sends is the MAC-resolved member ID.
            sendUDP(DSPdata.arrDevice[hdr.DeviceID].devIPstring, procids, subid, pkt);
            ConnPC.SendParamToClient(procids, subid, pkt, hdr);
        }

        /*----------------------------------------*/
        /*------------- PHASE SEND ---------------*/
        /*----------------------------------------*/
        public static void PHASE_SEND(kStruct.tag_module_header hdr, kPHASE phase)
        {
            //グループリンク情報を吸い出し
            int[] ChannelLink = GetChannelLink(hdr);

            //単体のパラメータ設定
            byte phasevalue = (byte)phase;
            // phasevalue is what the final send uses. Device and port branches overwrite it with
            // their resolved state; group branches use their own set_phasevalue and send from the
            // member loop instead.
            if (hdr.IOside == 0)
            {
                if (hdr.GroupID > 0)
                {
                    byte set_phasevalue = (byte)phase;
                    // FLIP toggles the group's stored pol: 0 becomes 1, and any non-zero value
                    // becomes 0.
                    if (phase == kPHASE.FLIP)
                    {
                        if (ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].pol == 0)
                        {
                            set_phasevalue = 1;
                        }
                        else
                        {
                            set_phasevalue = 0;
                        }
                    }

                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].pol = set_phasevalue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        // Linked channels receive the same absolute polarity as hdr.chindex.
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[ChannelLink[i]].pol = set_phasevalue;
                    }
                    //グループメンバー同期
                    for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
                    {
                        int DeviceID = DSPdata.SearchIDFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring);
                        // As with mute, members are resolved from MAC strings, and each one is
                        // sent the resolved value, never FLIP.
                        PHASE_SEND(new kStruct.tag_module_header(DeviceID, hdr.chindex, hdr.GroupID, hdr.IOside), (short)set_phasevalue, "");
                    }
                }
                else
                {
                    byte set_phasevalue = (byte)phase;
                    if (phase == kPHASE.FLIP)
                    {
                        // Without a group, FLIP reads the device's InputData pol.
                        if (DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].pol == 0)
                        {
                            set_phasevalue = 1;
                        }
                        else
                        {
                            set_phasevalue = 0;
                        }
                    }

                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].pol = set_phasevalue;
                    // Copying into phasevalue makes the final send carry the toggled state.
                    // Example: stored pol 0 with FLIP gives set_phasevalue 1, which is stored and
                    // then sent as 1.
                    phasevalue = set_phasevalue;
                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        DSPdata.arrDevice[hdr.DeviceID].InputData[ChannelLink[i]].pol = set_phasevalue;
                    }
                }
            }
            else if (hdr.IOside == IOside.OUTPUT)
            {
                if (hdr.GroupID > 0)
                {
                    byte set_phasevalue = (byte)phase;
                    if (phase == kPHASE.FLIP)
                    {
                        // OUTPUT repeats the INPUT logic on OutputData.pol for the group copy.
                        if (ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].pol == 0)
                        {
                            set_phasevalue = 1;
                        }
                        else
                        {
                            set_phasevalue = 0;
                        }
                    }
                    // The group's stored phase is updated, copied to linked channels and sent to
                    // every member.
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].pol = set_phasevalue;

                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[ChannelLink[i]].pol = set_phasevalue;
                    }
                    //グループメンバー同期
                    for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
                    {
                        int DeviceID = DSPdata.SearchIDFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring);
                        PHASE_SEND(new kStruct.tag_module_header(DeviceID, hdr.chindex, hdr.GroupID, hdr.IOside), (short)set_phasevalue, "");
                    }

                }
                else
                {
                    byte set_phasevalue = (byte)phase;
                    if (phase == kPHASE.FLIP)
                    {
                        if (DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].pol == 0)
                        {
                            set_phasevalue = 1;
                        }
                        else
                        {
                            set_phasevalue = 0;
                        }
                    }
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].pol = set_phasevalue;

                    // The resolved output phase replaces phasevalue for the final send.
                    phasevalue = set_phasevalue;
                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[ChannelLink[i]].pol = set_phasevalue;
                    }
                }
            }
            else if (hdr.IOside == IOside.PORT_ANA_INPUT)
            {
                // Port phase lives in the phase field of arrDetail and exists only per device. A
                // positive GroupID skips it.
                if (hdr.GroupID <= 0)
                {
                    byte set_phasevalue = (byte)phase;
                    if (phase == kPHASE.FLIP)
                    {
                        if (DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[hdr.chindex].phase == 0)
                        {
                            set_phasevalue = 1;
                        }
                        else
                        {
                            set_phasevalue = 0;
                        }
                    }
                    DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[hdr.chindex].phase = set_phasevalue;
                    phasevalue = set_phasevalue;
                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[ChannelLink[i]].phase = set_phasevalue;
                    }
                }
            }
            else if (hdr.IOside == IOside.PORT_DIGITAL_INPUT)
            {
                if (hdr.GroupID <= 0)
                {
                    byte set_phasevalue = (byte)phase;
                    if (phase == kPHASE.FLIP)
                    {
                        if (DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[hdr.chindex].phase == 0)
                        {
                            set_phasevalue = 1;
                        }
                        else
                        {
                            set_phasevalue = 0;
                        }
                    }
                    DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[hdr.chindex].phase = set_phasevalue;
                    phasevalue = set_phasevalue;
                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[ChannelLink[i]].phase = set_phasevalue;
                    }
                }
            }
            else if (hdr.IOside == IOside.PORT_ANA_OUTPUT)
            {
                if (hdr.GroupID <= 0)
                {
                    byte set_phasevalue = (byte)phase;
                    if (phase == kPHASE.FLIP)
                    {
                        if (DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[hdr.chindex].phase == 0)
                        {
                            set_phasevalue = 1;
                        }
                        else
                        {
                            set_phasevalue = 0;
                        }
                    }
                    DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[hdr.chindex].phase = set_phasevalue;
                    phasevalue = set_phasevalue;
                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[ChannelLink[i]].phase = set_phasevalue;
                    }
                }
            }
            else if (hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
            {
                if (hdr.GroupID <= 0)
                {
                    byte set_phasevalue = (byte)phase;
                    if (phase == kPHASE.FLIP)
                    {
                        if (DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[hdr.chindex].phase == 0)
                        {
                            set_phasevalue = 1;
                        }
                        else
                        {
                            set_phasevalue = 0;
                        }
                    }
                    DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[hdr.chindex].phase = set_phasevalue;
                    phasevalue = set_phasevalue;
                    //リンク情報で同時設定する場合、同じグループ内にあるリンクチャンネルはすべて同値になるようにする
                    for (int i = 0; i < ChannelLink.Length; i++)
                    {
                        DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[ChannelLink[i]].phase = set_phasevalue;
                    }
                }
            }



            // Only GroupID 0 sends. For a non-FLIP request set_phasevalue equals (byte)phase, so
            // both arms send the same number. For AUXin or BTin nothing resolved phasevalue, so a
            // FLIP request sends its raw byte.
            if (hdr.GroupID == 0)
            {
                if (phase == kPHASE.FLIP)
                {
                    PHASE_SEND(hdr, (short)phasevalue, "");
                }
                else
                {
                    PHASE_SEND(hdr, (short)(byte)phase, "");
                }

            }
        }
        /// <summary>
        /// Resends stored phase values. Groups resolve members by MAC and send only INPUT and
        /// OUTPUT; the device path covers every IOside.
        /// </summary>
        public static void PHASE_SEND(kStruct.tag_module_header hdr)
        {
            if (hdr.GroupID > 0)
            {
                for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
                {
                    int DeviceID = DSPdata.SearchIDFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring);
                    kStruct.tag_module_header hdr_member = new kStruct.tag_module_header(DeviceID, hdr.chindex, hdr.GroupID, hdr.IOside);
                    if (hdr.IOside == 0)//INPUT
                    {
                        PHASE_SEND(hdr_member,
                             (short)ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].pol, "");
                    }
                    else if (hdr.IOside == IOside.OUTPUT)
                    {
                        PHASE_SEND(hdr_member,
                             (short)ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].pol, "");
                    }

                }
                return;
            }

            // Device path: pol for INPUT and OUTPUT, and the phase field for the port sides.
            if (hdr.IOside == 0)//INPUT
            {
                PHASE_SEND(hdr,
                     (short)DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].pol, "");

            }
            else if (hdr.IOside == IOside.OUTPUT)
            {
                PHASE_SEND(hdr,
                     (short)DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].pol, "");
            }
            else if (hdr.IOside == IOside.AUXin)
            {
                // For AUXin the value read is the CUE field, and for BTin the Group field below.
                // Both go out in a phase packet with sub-id 3.
                PHASE_SEND(hdr,
                     (short)DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].CUE, "");

            }
            else if (hdr.IOside == IOside.BTin)
            {
                PHASE_SEND(hdr,
                     (short)DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Group, "");

            }
            else if (hdr.IOside == IOside.PORT_ANA_INPUT)
            {
                PHASE_SEND(hdr,
                     (short)DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[hdr.chindex].phase, "");

            }
            else if (hdr.IOside == IOside.PORT_DIGITAL_INPUT)
            {
                PHASE_SEND(hdr,
                     (short)DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[hdr.chindex].phase, "");

            }
            else if (hdr.IOside == IOside.PORT_ANA_OUTPUT)
            {
                PHASE_SEND(hdr,
                     (short)DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[hdr.chindex].phase, "");

            }
            else if (hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
            {
                PHASE_SEND(hdr,
                     (short)DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[hdr.chindex].phase, "");

            }
        }
        /// <summary>
        /// Builds the packet [IOside, chindex, phase, 0]. Sub-id is 3 in every branch, so the if
        /// chain only splits ProcID.
        /// </summary>
        private static void PHASE_SEND(kStruct.tag_module_header hdr, short phase, string IP)
        {
            short[] pkt = new short[4];
            pkt[0] = (byte)hdr.IOside;
            pkt[1] = (short)hdr.chindex;
            pkt[2] = phase;
            pkt[3] = 0;

            byte subid = 3;//PHASE
            DataStruct.ProcID procids = DataStruct.ProcID.ID_INPUT;
            // Input kinds (INPUT and the port inputs) map to ID_INPUT and output kinds to
            // ID_OUTPUT. AUXin, BTin and any other IOside keep the ID_INPUT default.
            if ((byte)hdr.IOside == 0)//INPUT
            {
                procids = DataStruct.ProcID.ID_INPUT;
                subid = 3;//PHASE
            }
            else if (hdr.IOside == IOside.OUTPUT)
            {
                procids = DataStruct.ProcID.ID_OUTPUT;
                subid = 3;//PHASE
            }
            else if (hdr.IOside == IOside.PORT_ANA_INPUT)
            {
                procids = DataStruct.ProcID.ID_INPUT;
                subid = 3;//PHASE
            }
            else if (hdr.IOside == IOside.PORT_DIGITAL_INPUT)
            {
                procids = DataStruct.ProcID.ID_INPUT;
                subid = 3;//PHASE
            }
            else if (hdr.IOside == IOside.PORT_ANA_OUTPUT)
            {
                procids = DataStruct.ProcID.ID_OUTPUT;
                subid = 3;//PHASE
            }
            else if (hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
            {
                procids = DataStruct.ProcID.ID_OUTPUT;
                subid = 3;//PHASE
            }
            // As in every sender here, the UDP send to the device comes first, followed by the
            // client report with the same packet and header.
            sendUDP(DSPdata.arrDevice[hdr.DeviceID].devIPstring, procids, subid, pkt);
            ConnPC.SendParamToClient(procids, subid, pkt, hdr);
        }
    }
}
