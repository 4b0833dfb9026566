/*
 * Builds short four-slot command frames for networked DSP devices and sends them over UDP. Most
 * frames are also passed to ConnPC, which relays them to PC clients. Public entry points take a
 * module header carrying device, channel, group and side. When GroupID is above 0, they update the
 * group's stored channel data and repeat the send for each group member. The member's address is
 * looked up from its MAC. Otherwise they update the single device's record in DSPdata.arrDevice.
 * Toggles flip the stored byte, copy it onto the channels GetChannelLink returns, and then send
 * it. Several handlers finish with STATUS_REQ so the device reports its state again.
 */
using System.Threading.Channels;
using System.Timers;

namespace SyvoRio.lib
{
	public partial class ManageDSP : ConnDSP
	{
		/// <summary>
		/// Frame is [OUTPUT side, 0, Ftype, 0], and Ftype is also used as the command byte. PC
		/// clients are notified before the device is sent the frame.
		/// </summary>
		public static void OUTPUT_D_FILETER(string IP, bool SendtoPC, byte Ftype, kStruct.tag_module_header hdr)
		{
			short[] values = new short[4];
			values[0] = (short)IOside.OUTPUT;
			values[1] = 0;
			values[2] = (short)Ftype;
			ConnPC.SendParamToClient(DataStruct.ProcID.ID_DIGITAL_FILTER, Ftype, values, hdr);
			sendUDP(IP, DataStruct.ProcID.ID_DIGITAL_FILTER, Ftype, values);
		}


        /// <summary>
        /// Toggles the group's stored mute the same way SYS_MUTE does: a stored 0 becomes UNMUTE
        /// and anything else becomes MUTE. The result is then pushed with the explicit-value
        /// SYS_MUTE. Members are addressed by their stored id, not through a MAC lookup.
        /// </summary>
        public static void SYS_MUTE_GROUP(int grpID)
        {

            if ((int)ManageGroup.arrGroupDevice[grpID].Parameter.sys_mute == 0)
            {
				ManageGroup.arrGroupDevice[grpID].Parameter.sys_mute = kMUTE.UNMUTE;
            }
            else
            {
                ManageGroup.arrGroupDevice[grpID].Parameter.sys_mute = kMUTE.MUTE;
            }
            for (int i = 0; i < ManageGroup.arrGroupDevice[grpID].MemberCount; i++)
            {
				SYS_MUTE(ManageGroup.arrGroupDevice[grpID].MemberData[i].id, ManageGroup.arrGroupDevice[grpID].Parameter.sys_mute);
            }
			SYS_MUTE_GROUP(grpID, ManageGroup.arrGroupDevice[grpID].Parameter.sys_mute);
        }

		public static void SYS_MUTE_GROUP(int groupID, kMUTE muteData)
		{
		}
		public static void SYS_MUTE(int dspID)
		{
			short[] values = new short[]
							{
								(short)IOside.OUTPUT,
								0,
								0,
								0
							};
			// The toggle reads the device-reported DSPstatus but writes Parameter. A stored 0
			// (MUTE) sends UNMUTE, anything else sends MUTE.
			if((int)DSPdata.arrDevice[dspID].DSPstatus.sys_mute == 0)
			{
				values[2] = (byte)kMUTE.UNMUTE;
			}
			else
			{
				values[2] = (byte)kMUTE.MUTE;
			}
			// Parameter records exactly what goes into slot 2, so the next toggle reads DSPstatus
			// while Parameter holds the value that was sent.
			DSPdata.arrDevice[dspID].Parameter.sys_mute = (kMUTE)(byte)values[2];
			sendUDP(DSPdata.arrDevice[dspID].devIPstring, DataStruct.ProcID.ID_SYSTEM, (byte)DataStruct.DSP_HEADER_CMD.ID_SYSTEM, values);

		}

		/// <summary>
		/// Sets a given mute value with no toggle, storing it in Parameter before sending. The
		/// group fan-out uses this so every member gets the same value.
		/// </summary>
		public static void SYS_MUTE(int dspID, kMUTE MuteData)
		{
			short[] values = new short[]
							{
								(short)IOside.OUTPUT,
								0,
								0,
								0
							};

			values[2] = (byte)MuteData;
			
			DSPdata.arrDevice[dspID].Parameter.sys_mute = MuteData;
			sendUDP(DSPdata.arrDevice[dspID].devIPstring, DataStruct.ProcID.ID_SYSTEM, (byte)DataStruct.DSP_HEADER_CMD.ID_SYSTEM, values);

		}

		public static void SYS_RESET(int dspID)
		{
            // Output channel 0's EQH is copied into the shared SysResetEQH before the reset goes
            // out, so the value survives whatever the device reports after rebooting.
            SysResetEQH = DSPdata.arrDevice[dspID].OutputData[0].EQH;
			sendUDP(DSPdata.arrDevice[dspID].devIPstring, DataStruct.MsgType.BelvoRix_SYSTEM_RESET);
			// The device is marked REBOOT only after the reset message is sent.
			DSPdata.arrDevice[dspID].dev_Mode = kStruct.DEV_MODE.REBOOT;
		}

		public static void SYS_BACKUP(int dspID)
		{
			sendUDP(DSPdata.arrDevice[dspID].devIPstring, DataStruct.MsgType.BelvoRix_BACKUP_PARAMS);
		}
		public static void SYS_SEND_GPO(int dspID, int channel)
		{
			// Sends the device's stored GPO value in a RESP_GPI message.
			sendUDP(DSPdata.arrDevice[dspID].devIPstring, DataStruct.MsgType.BelvoRix_RESP_GPI, DSPdata.arrDevice[dspID].GPO);
		}		

		//입.출력 채널에 이름 적용
		public static void CHANNEL_STRIP(kStruct.tag_module_header hdr, string sName)
		{
			// The name is converted once and the same char array is used for the stored names and
			// every send. A header side that is neither INPUT nor OUTPUT changes nothing and sends
			// nothing.
			char[] pName = kStruct.trimStringtoChar(sName);
			if ((byte)hdr.IOside == (byte)IOside.INPUT)
			{
				if(hdr.GroupID > 0)
				{

					// On the group path only the group's channel name is stored. Member device
					// records are not renamed here; each member is only sent the name.
					ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].name = pName;
					for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
					{
						int id = DSPdata.SearchIDFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring);
						// A member whose MAC does not resolve is skipped, so the members after it
						// in MemberData still receive the name.
						if (id < 0) continue;

						CHANNEL_STRIP(id, IOside.INPUT, hdr.chindex, pName, true);
					}
					
				}
				else
				{
					// A single device keeps the name in three places: its InputData entry and both
					// the char and string forms in arrDetail. All three are set before the send.
					DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].name = pName;
					DSPdata.arrDetail[hdr.DeviceID].Input_name[hdr.chindex].Name_Char = pName;
					DSPdata.arrDetail[hdr.DeviceID].Input_name[hdr.chindex].Name_String = sName;
					CHANNEL_STRIP(hdr.DeviceID, IOside.INPUT, hdr.chindex, pName, true);
				}
				
			}
			else if ((byte)hdr.IOside == (byte)IOside.OUTPUT)
			{
				if (hdr.GroupID > 0)
				{
					
					ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].name = pName;
					for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
					{
						int id = DSPdata.SearchIDFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring);
						// Same as on the input side: an unresolved member is skipped and the
						// remaining members are still updated.
						if (id < 0) continue;

						CHANNEL_STRIP(id, IOside.OUTPUT, hdr.chindex, pName, true);
					}

				}
				else
				{
					// Output mirror of the single-device input case: the InputData and arrDetail
					// fields are replaced by their output counterparts.
					DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].name = pName;
					DSPdata.arrDetail[hdr.DeviceID].Output_name[hdr.chindex].Name_Char = pName;
					DSPdata.arrDetail[hdr.DeviceID].Output_name[hdr.chindex].Name_String = sName;	
					CHANNEL_STRIP(hdr.DeviceID, IOside.OUTPUT, hdr.chindex, pName, true);
				}
			}
		}

		/// <summary>
		/// The side code is written at slot 0.
		/// Slots 1 (channel) and 2 (write flag) are then set unconditionally.
		/// </summary>
		static void CHANNEL_STRIP(int DevID, IOside kWay, int chindex, char[] sName, bool WriteData)
		{
			short[] values = new short[4];
			values[0] = (short)((byte)kWay);
			values[1] = (short)chindex;
			if (WriteData) values[2] = 1;
			else values[2] = 0;

			// Input proc and command are the defaults. A side that is neither INPUT nor OUTPUT is
			// therefore sent as an input name.
			DataStruct.ProcID procID = DataStruct.ProcID.ID_INPUT;
			byte cmdID = (byte)DataStruct.DSP_HEADER_CMD.ID_INPUT_NAME;
			if ((byte)kWay == (byte)IOside.INPUT)
			{
				procID = DataStruct.ProcID.ID_INPUT;
				cmdID = (byte)DataStruct.DSP_HEADER_CMD.ID_INPUT_NAME;
			}
			else if ((byte)kWay == (byte)IOside.OUTPUT)
			{
				procID = DataStruct.ProcID.ID_OUTPUT;
				cmdID = (byte)DataStruct.DSP_HEADER_CMD.ID_OUTPUT_NAME;
			}

			// Sends by device ID together with the name characters, using the four-slot frame
			// built above.
			sendUDP(DevID, procID, cmdID, values, sName);

			if(ConnPC.PCCount > 1)
			{
				// The PC loop starts at index 1, so PCdata[0] is not sent the name here. For
				// example, with PCCount 3 only PCdata[1] and PCdata[2] receive it.
				for(int i = 1; i< ConnPC.PCCount; i++)
				{
					ConnPC.sendPC(ConnPC.PCdata[i].ipString, procID, cmdID, values, sName);
				}
			}
		}

		/// <summary>
		/// Maps the amplifier mode onto an input-source value: Stereo to 1, Parallel to 2, Bridge
		/// to 3, and any other mode to 0. The value is sent for channel 0 through the input-source
		/// frame.
		/// </summary>
		public static void AMP_MODE(int DeviceID, kStruct.InputMode Mode)
		{
			byte v = 0;
			switch(Mode)
            {
				case kStruct.InputMode.Stereo:
					v = 1;
					break;
				case kStruct.InputMode.Parallel:
					v = 2;
					break;
				case kStruct.InputMode.Bridge:
					v = 3;
					break;
			}

			kStruct.tag_module_header hdr = new kStruct.tag_module_header(DeviceID, 0);
			// The stored input_select is not changed; only the frame is sent.
			INPUT_SOURCE(DSPdata.arrDevice[DeviceID].devIPstring, 0, v, hdr);
		}

		/// <summary>
		/// Resends the stored input_select without changing it. On the group path the group's value
		/// goes to every member, and the member IP is used as returned, with no check for an empty
		/// lookup.
		/// </summary>
		public static void INPUT_SOURCE(kStruct.tag_module_header hdr)
		{
			if(hdr.GroupID > 0)
            {
				for (int d = 0; d < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; d++)
				{
					INPUT_SOURCE(DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[d].MACstring), hdr.chindex, (int)ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].input_select, hdr);
				}
            }
            else
            {
				INPUT_SOURCE(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex, (int)DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].input_select, hdr);
			}
			
		}
		/// <summary>
		/// Stores the new source and then sends it.
		/// </summary>
		public static void INPUT_SOURCE(kStruct.tag_module_header hdr, byte SELSource)
		{
            if (hdr.GroupID > 0)
            {
				for(int i=0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount;i++)
                {
					string ip = DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring);
					// The group value is written inside the member loop. A group with MemberCount
					// 0 therefore keeps its old input_select and sends nothing.
					ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].input_select = SELSource;
					INPUT_SOURCE(ip, hdr.chindex, SELSource, hdr);
                }
                
            }
            else
            {
				DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].input_select = SELSource;
				INPUT_SOURCE(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex, (int)DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].input_select, hdr);
			}
		}

		static void INPUT_SOURCE(string ip, int chindex, int source, kStruct.tag_module_header hdr)
		{
			short[] values = new short[4];
			// The slot index comes from the INPUT enum value itself. Slot 1 carries the channel,
			// slot 2 the source, and slot 3 stays 0.
			values[(int)IOside.INPUT] = (short)IOside.INPUT;
			values[1] = (short)chindex;
			values[2] = (short)source;

			// The device is sent the frame first, then PC clients receive the same frame with the
			// original header.
			sendUDP(ip, DataStruct.ProcID.ID_INPUT, (byte)DataStruct.DSP_HEADER_CMD.ID_ROUTER, values);

			ConnPC.SendParamToClient(DataStruct.ProcID.ID_INPUT, (byte)DataStruct.DSP_HEADER_CMD.ID_ROUTER, values, hdr);
		}

		// 입.출력 채널 연동 설정
		public static void INPUT_LINK_PARAM(kStruct.tag_module_header hdr, int Direction, bool LinkAll)
		{
			// LinkAll with a Direction above 0 stores link 1 on every input. A Direction of 0 or
			// below stores 0. The count comes from GetInputPort for the header's device or group.
			// INPUT_LINK_ALL then sends the matching frames.
			if(LinkAll == true)
			{
				int inputCount = DSPdata.GetInputPort(hdr);
				byte linkvalue = 0;

				if (Direction > 0)
				{
					linkvalue = 1;
				}

				for (int i = 0; i < inputCount; i++)
				{
					if (hdr.GroupID > 0)
					{
						ManageGroup.arrGroupDevice[hdr.GroupID].InputData[i].Link = linkvalue;
					}
					else
					{
						DSPdata.arrDevice[hdr.DeviceID].InputData[i].Link = linkvalue;
					}
				}

				INPUT_LINK_ALL(Direction, hdr);
			}
			else
			{
				if (hdr.GroupID > 0)
				{
					// Single-channel linking stores Direction itself as the link byte and sends
					// that same byte.
					ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Link = (byte)Direction;
				}
				else
				{
					DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Link = (byte)Direction;
				}

				INPUT_LINK(hdr, (byte)Direction);

				// Once a link is set, the channel takes its settings from the first channel
				// GetChannelLink reports. An empty result skips the copy.
				if (Direction > 0)
				{
					int[] Chlind = GetChannelLink(hdr);
					if (Chlind.Length > 0)
					{
						COPY_INPUT(hdr, Chlind[0], hdr.chindex);
					}
				}
			}
		}

		/// <summary>
		/// A Direction of 0 sends link 0 to every input. Any other Direction is a 1-based source
		/// channel. For example, with 4 inputs and Direction 2, channel 1 is linked first. Channels
		/// 0, 2 and 3 are then each linked and given channel 1's settings through COPY_INPUT.
		/// </summary>
		static void INPUT_LINK_ALL(int Direction, kStruct.tag_module_header hdr)
        {
			int inputCount = DSPdata.GetInputPort(hdr);
			if(Direction == 0)
            {
				for(int i = 0; i < inputCount; i++)
                {
					INPUT_LINK(new kStruct.tag_module_header(hdr.DeviceID, i, hdr.GroupID, hdr.IOside), 0);
                }
            }
            else
            {
				// The source channel is linked before the loop and skipped inside it, so it never
				// copies onto itself.
				INPUT_LINK(hdr.DeviceID, Direction - 1, hdr.GroupID, 1);
				for (int i = 0; i < inputCount; i++)
				{
					if (i == Direction -1) continue;
                    INPUT_LINK(hdr.DeviceID, i, hdr.GroupID, 1);
                    COPY_INPUT(hdr, Direction - 1, i);
                }
			}
		}

		public static void INPUT_LINK(kStruct.tag_module_header hdr, byte Link)
		{
			if (hdr.GroupID > 0)
			{
				for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
				{
					string ip = "";

					ip = DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring);
					// Group members whose IP lookup returns "" or "0" are skipped. The remaining
					// members still get the link frame.
					if ((ip != "") && ip != "0")
					{
						INPUT_LINK(ip, false, hdr.chindex, Link, hdr);
					}
				}
            }
            else
            {
				INPUT_LINK(DSPdata.arrDevice[hdr.DeviceID].devIPstring, false, hdr.chindex, Link, hdr);
				// After the send, the device's input-side channel links are reset through
				// DeviceAr, which is a different collection from arrDevice. Group headers skip
				// this step.
				DSPdata.DeviceAr[hdr.DeviceID].ResetCHlink(IOside.INPUT);
			}
		}

		/// <summary>
		/// Same fan-out as the header overload, but the header is built from the IDs.
		/// INPUT_LINK_ALL uses this to link channels other than the header's.
		/// </summary>
		public static void INPUT_LINK(int DeviceID, int chindex, int GroupID, byte Link)
		{
			string ip = "";
			kStruct.tag_module_header hdr = new kStruct.tag_module_header(DeviceID, chindex, GroupID);
			if (GroupID > 0)
			{
				for (int i = 0; i < ManageGroup.arrGroupDevice[GroupID].MemberCount; i++)
				{
					ip = DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[GroupID].MemberData[i].MACstring);
					if ((ip != "") && ip != "0")
					{
						INPUT_LINK(ip, false, chindex, Link, hdr);
					}

				}
            }
            else
            {
				INPUT_LINK(DSPdata.arrDevice[DeviceID].devIPstring, false, chindex, Link, hdr);
				DSPdata.DeviceAr[hdr.DeviceID].ResetCHlink(IOside.INPUT);
			}
		}

		
		static void INPUT_LINK(string ip, bool SendtoPC, int chindex, byte Link, kStruct.tag_module_header hdr)
		{
			short[] values = new short[4];
			values[(int)IOside.INPUT] = (short)IOside.INPUT;
			values[1] = (short)chindex;
			// Slot 2 carries the link byte unchanged, so values above 1 from INPUT_LINK_PARAM are
			// sent as given.
			values[2] = Link;

			sendUDP(ip, DataStruct.ProcID.ID_INPUT, (byte)DataStruct.DSP_HEADER_CMD.ID_CH_LINK, values);

			ConnPC.SendParamToClient(DataStruct.ProcID.ID_INPUT, (byte)DataStruct.DSP_HEADER_CMD.ID_CH_LINK, values, hdr);
		}

		
		// 입력 팬텀 전원
		public static void INPUT_PHANTOM(kStruct.tag_module_header hdr)
		{
			// Only single devices are handled. A header with GroupID of 1 or more does nothing.
			// This overload resends the stored phantom value.
			if (hdr.GroupID < 1)
			{
				INPUT_PHANTOM(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Phantom, hdr);
			}
		}

		public static void INPUT_PHANTOM(kStruct.tag_module_header hdr, kPHANTOM cmdPH)
		{
			if (hdr.GroupID < 1)
			{
				// FLIP turns a stored 1 into 0 and any other value into 1; for example, a stored 2
				// becomes 1. Other commands are stored as their byte value. Phantom is also the
				// field INPUT_BT_MUTE toggles, so each changes the other's stored value.
				if (cmdPH == kPHANTOM.FLIP)
				{
					if (DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Phantom == 1)
					{
						DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Phantom = 0;
					}
					else
					{
						DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Phantom = 1;
					}
				}
				else
				{
					DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Phantom = (byte)cmdPH;
				}
				INPUT_PHANTOM(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Phantom, hdr);
			}
		}

		static void INPUT_PHANTOM(string ip, int chindex, byte cmdPH, kStruct.tag_module_header hdr)
		{
			short[] values = new short[4];
			values[(int)IOside.INPUT] = (short)IOside.INPUT;
			values[1] = (short)chindex;
			values[2] = cmdPH;
			// Same frame layout as the other input commands. The command byte here is a literal
			// rather than a DSP_HEADER_CMD member.
			sendUDP(ip, DataStruct.ProcID.ID_INPUT, 13, values);
			ConnPC.SendParamToClient(DataStruct.ProcID.ID_INPUT, 13, values, hdr);
		}

		//채널 입력 뮤트 설정
		public static void INPUT_MUTE_DEVICE(int devID, int chindex)
		{
			kStruct.tag_module_header hdr = new kStruct.tag_module_header(devID, chindex);
			
			// This toggles Parameter.input[].mute, a different store from InputData[].Mute used by
			// INPUT_MUTE. Zero becomes 1 and any nonzero value becomes 0.
			if(DSPdata.arrDevice[devID].Parameter.input[chindex].mute == 0)
			{
				DSPdata.arrDevice[devID].Parameter.input[chindex].mute = 1;
            }
            else
            {
				DSPdata.arrDevice[devID].Parameter.input[chindex].mute = 0;
			}
			// A LinkGroup of 0 means no propagation. Otherwise each other channel below
			// ModelData.Input_DSP that shares the LinkGroup gets the same mute value, but only in
			// the stored data.
			if(DSPdata.arrDevice[devID].Parameter.input[chindex].LinkGroup != 0)
            {
                for (int c = 0; c < DSPdata.arrDevice[devID].ModelData.Input_DSP; c++)
                {
                    if (c != chindex)
                    {
                        if (DSPdata.arrDevice[devID].Parameter.input[chindex].LinkGroup == DSPdata.arrDevice[devID].Parameter.input[c].LinkGroup)
                        {
							DSPdata.arrDevice[devID].Parameter.input[c].mute = DSPdata.arrDevice[devID].Parameter.input[chindex].mute;
                        }
                    }
                }
            }
			// Only the selected channel's frame is sent. A status request follows so the device
			// reports the states of the linked channels.
			INPUT_MUTE(DSPdata.arrDevice[devID].devIPstring, chindex,DSPdata.arrDevice[devID].Parameter.input[chindex].mute, hdr);

			ConnDSP.STATUS_REQ(devID);
			
        }
		public static void INPUT_MUTE(kStruct.tag_module_header hdr, kMUTE cmdMute)
		{
			// The linked channels are read before the mute changes. After the change they get the
			// same stored value, but only hdr.chindex is sent a frame.
			int[] LinkCH = GetChannelLink(hdr);
            if (hdr.GroupID > 0)
            {

                // FLIP turns 0 into 1 and any other value into 0. Other commands are stored as
                // their byte value.
                if (cmdMute == kMUTE.FLIP)
                {
                    if (ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Mute == 0)
                    {
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Mute = 1;
                    }
                    else
                    {
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Mute = 0;
                    }
                }
                else
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Mute = (byte)cmdMute;
                }
                for (byte i = 0; i < LinkCH.Length; i++)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[LinkCH[i]].Mute = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Mute;
                }

                for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
                {
                    string ip = DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring);

					INPUT_MUTE(ip, hdr.chindex, ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Mute, hdr);

					// Each group member is asked for its status right after its own mute frame.
					ConnDSP.STATUS_REQ(ip);
				}
            }
            else
            {
                if (cmdMute == kMUTE.FLIP)
                {
                    if (DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Mute == 0)
                    {
                        DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Mute = 1;
                    }
                    else
                    {
                        DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Mute = 0;
                    }
                }
                else
                {
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Mute = (byte)cmdMute;
                }
                for (byte i = 0; i < LinkCH.Length; i++)
                {
                    DSPdata.arrDevice[hdr.DeviceID].InputData[LinkCH[i]].Mute = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Mute;
                }
                INPUT_MUTE(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Mute, hdr);

                ConnDSP.STATUS_REQ(hdr.DeviceID);
            }
		}

		static void INPUT_MUTE(string ip, int chIndex, byte cmdMute, kStruct.tag_module_header hdr)
		{
			short[] values = new short[4];
			values[(int)IOside.INPUT] = (short)IOside.INPUT;
			values[1] = (short)chIndex;
			values[2] = cmdMute;
			sendUDP(ip, DataStruct.ProcID.ID_INPUT, (byte)DataStruct.DSP_HEADER_CMD.ID_MUTE, values);
			ConnPC.SendParamToClient(DataStruct.ProcID.ID_INPUT, (byte)DataStruct.DSP_HEADER_CMD.ID_MUTE, values, hdr);

		}

		public static void INPUT_AUX_GAIN(kStruct.tag_module_header hdr)
		{
            if (hdr.GroupID > 0)
            {
                for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
                {
                    string ip = DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring);
                    INPUT_AUX_GAIN(ip, false, hdr.chindex, ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Volume, hdr);
                }
            }
            else
            {
				INPUT_AUX_GAIN(DSPdata.arrDevice[hdr.DeviceID].devIPstring, false, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Volume, hdr);
			}
		}

		static void INPUT_AUX_GAIN(string ip, bool SendtoPC, int chIndex, short gain, kStruct.tag_module_header hdr)
		{
			// Gains below -8000 are raised to -8000; for example, -9000 is sent as -8000. There is
			// no upper limit.
			if(gain < -8000)
            {
				gain = -8000;
            }

			short[] values = new short[4];
			values[(int)IOside.INPUT] = (short)IOside.INPUT;
			values[1] = (short)chIndex;
			values[2] = gain;
			sendUDP(ip, DataStruct.ProcID.ID_INPUT, (byte)DataStruct.DSP_HEADER_CMD.ID_INPUT_CH_VOLUME, values);
			ConnPC.SendParamToClient(DataStruct.ProcID.ID_INPUT, (byte)DataStruct.DSP_HEADER_CMD.ID_INPUT_CH_VOLUME, values, hdr);
		}

		/// <summary>
		/// Same flow as INPUT_AUX_GAIN, but it reads the channel's DCA field and sends with the DCA
		/// command.
		/// </summary>
		public static void INPUT_BT_GAIN(kStruct.tag_module_header hdr)
		{
            if (hdr.GroupID > 0)
            {
                for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
                {
                    string ip = DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring);
                    INPUT_BT_GAIN(ip, false, hdr.chindex, ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].DCA, hdr);
                }
            }
            else
            {
				INPUT_BT_GAIN(DSPdata.arrDevice[hdr.DeviceID].devIPstring, false, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].DCA, hdr);
			}
		}

		static void INPUT_BT_GAIN(string ip, bool SendtoPC, int chIndex, short gain, kStruct.tag_module_header hdr)
		{
			if (gain < -8000)
			{
				gain = -8000;
			}

			short[] values = new short[4];
			values[(int)IOside.INPUT] = (short)IOside.INPUT;
			values[1] = (short)chIndex;
			values[2] = gain;
			sendUDP(ip, DataStruct.ProcID.ID_INPUT, (byte)DataStruct.DSP_HEADER_CMD.ID_DCA, values);
			ConnPC.SendParamToClient(DataStruct.ProcID.ID_INPUT,(byte)DataStruct.DSP_HEADER_CMD.ID_DCA, values, hdr);
		}

		/// <summary>
		/// Same toggle-link-send-status flow as INPUT_MUTE, but it acts on Mute_Group and sends the
		/// MUTE_GROUP_ASSIGN command.
		/// </summary>
		public static void INPUT_AUX_MUTE(kStruct.tag_module_header hdr, kMUTE cmdMute)
		{
			int[] LinkCH = GetChannelLink(hdr);
			if (hdr.GroupID > 0)
			{

				if (cmdMute == kMUTE.FLIP)
				{
					if (ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Mute_Group == 0)
					{
						ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Mute_Group = 1;
					}
					else
					{
						ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Mute_Group = 0;
					}
				}
				else
				{
					ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Mute_Group = (byte)cmdMute;
				}
				for (byte i = 0; i < LinkCH.Length; i++)
				{
					ManageGroup.arrGroupDevice[hdr.GroupID].InputData[LinkCH[i]].Mute_Group = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Mute_Group;
				}

				for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
				{
					string ip = DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring);

					INPUT_AUX_MUTE(ip, false, hdr.chindex, ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Mute_Group, hdr);

					ConnDSP.STATUS_REQ(ip);
				}
			}
			else
			{
				if (cmdMute == kMUTE.FLIP)
				{
					if (DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Mute_Group == 0)
					{
						DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Mute_Group = 1;
					}
					else
					{
						DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Mute_Group = 0;
					}
				}
				else
				{
					DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Mute_Group = (byte)cmdMute;
				}
				for (byte i = 0; i < LinkCH.Length; i++)
				{
					DSPdata.arrDevice[hdr.DeviceID].InputData[LinkCH[i]].Mute_Group = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Mute_Group;
				}
				INPUT_AUX_MUTE(DSPdata.arrDevice[hdr.DeviceID].devIPstring, false, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Mute_Group, hdr);
				

                ConnDSP.STATUS_REQ(hdr.DeviceID);
			}
		}
		static void INPUT_AUX_MUTE(string ip, bool SendtoPC, int chIndex, byte cmdMute, kStruct.tag_module_header hdr)
		{
			short[] values = new short[4];
			values[(int)IOside.INPUT] = (short)IOside.INPUT;
			values[1] = (short)chIndex;
			values[2] = cmdMute;
			sendUDP(ip, DataStruct.ProcID.ID_INPUT, (byte)DataStruct.DSP_HEADER_CMD.ID_MUTE_GROUP_ASSIGN, values);
			ConnPC.SendParamToClient(DataStruct.ProcID.ID_INPUT, (byte)DataStruct.DSP_HEADER_CMD.ID_MUTE_GROUP_ASSIGN, values, hdr);
		}

		/// <summary>
		/// The state toggled and sent as the BT mute is kept in the Phantom field of the input
		/// data.
		/// </summary>
		public static void INPUT_BT_MUTE(kStruct.tag_module_header hdr, kMUTE cmdMute)
		{
			// The header's own channel is the only one sent a frame. Linked channels only get the
			// stored value.
			int[] LinkCH = GetChannelLink(hdr);
			if (hdr.GroupID > 0)
			{

				if (cmdMute == kMUTE.FLIP)
				{
					if (ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Phantom == 0)
					{
						ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Phantom = 1;
					}
					else
					{
						ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Phantom = 0;
					}
				}
				else
				{
					ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Phantom = (byte)cmdMute;
				}
				for (byte i = 0; i < LinkCH.Length; i++)
				{
					ManageGroup.arrGroupDevice[hdr.GroupID].InputData[LinkCH[i]].Phantom = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Phantom;
				}

				for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
				{
					string ip = DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring);

					INPUT_BT_MUTE(ip, false, hdr.chindex, ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Phantom, hdr);
				
					ConnDSP.STATUS_REQ(ip);
				}
			}
			else
			{
				if (cmdMute == kMUTE.FLIP)
				{
					if (DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Phantom == 0)
					{
						DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Phantom = 1;
					}
					else
					{
						DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Phantom = 0;
					}
				}
				else
				{
					DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Phantom = (byte)cmdMute;
				}
				for (byte i = 0; i < LinkCH.Length; i++)
				{
					DSPdata.arrDevice[hdr.DeviceID].InputData[LinkCH[i]].Phantom = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Phantom;
				}
				INPUT_BT_MUTE(DSPdata.arrDevice[hdr.DeviceID].devIPstring, false, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Phantom, hdr);

				ConnDSP.STATUS_REQ(hdr.DeviceID);
			}
		}

		static void INPUT_BT_MUTE(string ip, bool SendtoPC, int chIndex, byte cmdMute, kStruct.tag_module_header hdr)
		{
			short[] values = new short[4];
			values[(int)IOside.INPUT] = (short)IOside.INPUT;
			values[1] = (short)chIndex;
			values[2] = cmdMute;
			// The value kept in Phantom goes out under the DCA_ASSIGN command.
			sendUDP(ip, DataStruct.ProcID.ID_INPUT, (byte)DataStruct.DSP_HEADER_CMD.ID_DCA_ASSIGN, values);
			ConnPC.SendParamToClient(DataStruct.ProcID.ID_INPUT, (byte)DataStruct.DSP_HEADER_CMD.ID_DCA_ASSIGN, values, hdr);
		}

		/// <summary>
		/// Always toggles the channel's CUE field; there is no command argument. The result is
		/// copied to the linked channels and sent with the channel-invert command. No status
		/// request follows.
		/// </summary>
		public static void INPUT_AUX_PHASE(kStruct.tag_module_header hdr)
		{
			int[] LinkCH = GetChannelLink(hdr);
			if (hdr.GroupID > 0)
			{
				if (ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].CUE == 0)
				{
					ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].CUE = 1;
				}
				else
				{
					ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].CUE = 0;
				}
				if (LinkCH.Length > 0)
				{
					for (byte i = 0; i < LinkCH.Length; i++)
					{
						ManageGroup.arrGroupDevice[hdr.GroupID].InputData[LinkCH[i]].CUE = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].CUE;
					}

				}
				for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++)
				{
					string ip = DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring);
					INPUT_AUX_PHASE(ip, false, hdr.chindex, ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].CUE, hdr);
				}
			}
			else
			{
				if (DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].CUE == 0)
				{
					DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].CUE = 1;
				}
				else
				{
					DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].CUE = 0;
				}
				if (LinkCH.Length > 0)
				{
					for (byte i = 0; i < LinkCH.Length; i++)
					{
						DSPdata.arrDevice[hdr.DeviceID].InputData[LinkCH[i]].CUE = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].CUE;
					}
				}
				INPUT_AUX_PHASE(DSPdata.arrDevice[hdr.DeviceID].devIPstring, false, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].CUE, hdr);
			}
		}

		static void INPUT_AUX_PHASE(string ip, bool SendtoPC, int chIndex, byte Phase, kStruct.tag_module_header hdr)
		{
			short[] values = new short[4];
			values[(int)IOside.INPUT] = (short)IOside.INPUT;
			values[1] = (short)chIndex;
			values[2] = Phase;
			// Slot 2 carries the CUE byte as the phase value for the invert command.
			sendUDP(ip, DataStruct.ProcID.ID_INPUT, (byte)DataStruct.DSP_HEADER_CMD.ID_INPUT_CH_INVERT, values);
			ConnPC.SendParamToClient(DataStruct.ProcID.ID_INPUT, (byte)DataStruct.DSP_HEADER_CMD.ID_INPUT_CH_INVERT, values, hdr);
		}

	}
}
