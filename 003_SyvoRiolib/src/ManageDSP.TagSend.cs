/*
 * Static helpers of ManageDSP that keep output-channel settings in step across channels and send
 * per-channel settings to DSP units. Most methods pick their storage from the header: a GroupID
 * above 0 selects the ManageGroup.arrGroupDevice record, and otherwise DeviceID selects
 * DSPdata.arrDevice for channel settings and DSPdata.arrDetail for GEQ and dynamics tables. The
 * channel-data senders serialize a settings struct, put a msg_Channel header in front of it, and
 * send the result with sendUDPwait as MSG_CHANNEL_DATA_SAVE_REQ. Where a sender also updates the
 * cache, the Task variants write it before sending and the async void GEQ and dynamics variants
 * write it after the send. Pitch-shift calls change or read the AFS state first and then notify
 * both the PC client and each target device.
 */
using System;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;

namespace SyvoRio.lib
{
    public partial class ManageDSP : ConnDSP
    {
        /// <summary>
        /// copy source output channel setting value to target channel
        /// </summary>
        /// <param name="hdr"></param>
        public static void COPY_OUTPUT(kStruct.tag_module_header hdr, int SourceCH)
        {
            DataStruct.tag_new_output temp_output = new DataStruct.tag_new_output();

            DataStruct.tag_geq temp_GEQ = new DataStruct.tag_geq(0);
            DataStruct.tag_dynamic_exp temp_dynamic = new DataStruct.tag_dynamic_exp();
            DataStruct.tag_dynamic_exp temp_dynamicPeak = new DataStruct.tag_dynamic_exp();
            // A group target (GroupID above 0) edits only the group record; any other value edits
            // the single device addressed by DeviceID.
            if (hdr.GroupID > 0)
            {
                // Only the fields assigned below are taken from SourceCH. Link and every other
                // field keep the target's own values, so the target channel stays in its current
                // link set.
                temp_output = copyOutputChannel(ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[SourceCH]);
                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Gain = temp_output.Gain;
                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].pol = temp_output.pol;
                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Mute = temp_output.Mute;
                // Gain, pol, Mute, Delay and FirBypass are assigned as they are, while EQ, XOVER
                // and both limiters pass through the copy helpers before they are stored.
                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].EQ = copyEQ(temp_output.EQ);
                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].XOVER = copyXover(temp_output.XOVER);
                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Delay = temp_output.Delay;
                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].FirBypass = temp_output.FirBypass;
                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit = copyDynamic(temp_output.peak_limit);
                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit = copyDynamic(temp_output.rms_limit);
                // GEQ and the RMS and peak dynamics are held in separate per-channel tables, not
                // in OutputData, so they are copied as a second step from SourceCH to chindex.
                temp_GEQ = copyGEQ(ManageGroup.arrGroupDevice[hdr.GroupID].Output_GEQ[SourceCH]);
                ManageGroup.arrGroupDevice[hdr.GroupID].Output_GEQ[hdr.chindex] = temp_GEQ;
                temp_dynamic = copyDynamic(ManageGroup.arrGroupDevice[hdr.GroupID].Output_Dynamic_RMS[SourceCH]);
                ManageGroup.arrGroupDevice[hdr.GroupID].Output_Dynamic_RMS[hdr.chindex] = temp_dynamic;
                temp_dynamicPeak = copyDynamic(ManageGroup.arrGroupDevice[hdr.GroupID].Output_Dynamic_Peak[SourceCH]);
                ManageGroup.arrGroupDevice[hdr.GroupID].Output_Dynamic_Peak[hdr.chindex] = temp_dynamicPeak;
            }
            else
            {
                // The device path has the same shape as the group path but uses arrDevice for
                // channel settings.
                temp_output = copyOutputChannel(DSPdata.arrDevice[hdr.DeviceID].OutputData[SourceCH]);
                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Gain = temp_output.Gain;
                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].pol = temp_output.pol;
                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Mute = temp_output.Mute;
                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].EQ = copyEQ(temp_output.EQ);
                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].XOVER = copyXover(temp_output.XOVER);
                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Delay = temp_output.Delay;
                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].FirBypass = temp_output.FirBypass;
                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit = copyDynamic(temp_output.peak_limit);
                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit = copyDynamic(temp_output.rms_limit);
                // On the device path the GEQ and dynamics tables come from arrDetail, not
                // arrDevice.
                temp_GEQ = copyGEQ(DSPdata.arrDetail[hdr.DeviceID].Output_GEQ[SourceCH]);
                DSPdata.arrDetail[hdr.DeviceID].Output_GEQ[hdr.chindex] = temp_GEQ;
                temp_dynamic = copyDynamic(DSPdata.arrDetail[hdr.DeviceID].Output_Dynamic_RMS[SourceCH]);
                DSPdata.arrDetail[hdr.DeviceID].Output_Dynamic_RMS[hdr.chindex] = temp_dynamic;
                temp_dynamicPeak = copyDynamic(DSPdata.arrDetail[hdr.DeviceID].Output_Dynamic_Peak[SourceCH]);
                DSPdata.arrDetail[hdr.DeviceID].Output_Dynamic_Peak[hdr.chindex] = temp_dynamicPeak;
            }

        }


        /// <summary>
        /// Pushes the settings of channel chindex onto every other output channel with the same
        /// nonzero Link value. Example: with Link values [1,0,1,2] and chindex 0, only channel 2 is
        /// overwritten. Unlike the two-argument overload, FirBypass and the GEQ and dynamics tables
        /// are not copied.
        /// </summary>
        public static void COPY_OUTPUT(kStruct.tag_module_header hdr)
        {
            if (hdr.GroupID > 0)
            {
                // A Link of 0 marks an unlinked channel, and nothing is propagated from it.
                if (ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Link != 0)
                {
                    // The scalar settings are read once before the loop, and every matching
                    // channel gets these same values.
                    short gainValue = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Gain;
                    DataStruct.tag_delay delayData = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Delay;
                    byte polarity = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].pol;
                    byte mute = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Mute;

                    // Only the first Output_DSP channels of the model are scanned, so linked
                    // entries beyond that count are left unchanged.
                    for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Output_DSP; i++)
                    {
                        // The source channel is skipped so it is never overwritten with copies of
                        // itself.
                        if (i != hdr.chindex && ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[i].Link == ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Link)
                        {
                            ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[i].Gain = gainValue;
                            ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[i].Delay = delayData;
                            ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[i].pol = polarity;
                            ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[i].Mute = mute;
                            ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[i].EQ = copyEQ(ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].EQ);
                            ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[i].XOVER = copyXover(ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].XOVER);
                            ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[i].peak_limit = copyDynamic(ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit);
                            ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[i].rms_limit = copyDynamic(ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit);
                        }
                    }
                }

            }
            else
            {
                // Same propagation for a single device, using arrDevice and its model's Output_DSP
                // count.
                if (DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Link != 0)
                {
                    short gainValue = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Gain;
                    DataStruct.tag_delay delayData = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Delay;
                    byte polarity = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].pol;
                    byte mute = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Mute;
                    for (int i = 0; i < DSPdata.arrDevice[hdr.DeviceID].ModelData.Output_DSP; i++)
                    {
                        if (i != hdr.chindex && DSPdata.arrDevice[hdr.DeviceID].OutputData[i].Link == DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Link)
                        {
                            DSPdata.arrDevice[hdr.DeviceID].OutputData[i].Gain = gainValue;
                            DSPdata.arrDevice[hdr.DeviceID].OutputData[i].Delay = delayData;
                            DSPdata.arrDevice[hdr.DeviceID].OutputData[i].pol = polarity;
                            DSPdata.arrDevice[hdr.DeviceID].OutputData[i].Mute = mute;
                            DSPdata.arrDevice[hdr.DeviceID].OutputData[i].EQ = copyEQ(DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].EQ);
                            DSPdata.arrDevice[hdr.DeviceID].OutputData[i].XOVER = copyXover(DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].XOVER);
                            DSPdata.arrDevice[hdr.DeviceID].OutputData[i].peak_limit = copyDynamic(DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit);
                            DSPdata.arrDevice[hdr.DeviceID].OutputData[i].rms_limit = copyDynamic(DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit);
                        }
                    }
                }

            }
        }
        /// <summary>
        /// copy device part setting value to link part
        /// </summary>
        /// <param name="DeviceID">DSP device ID</param>
        /// <param name="chSource">link source channel number</param>
        public static void LINK_DEVICE_OUTPUT(int DeviceID, int chSource)
        {
            // Unlike COPY_OUTPUT, this copies EQH and FirBypass as well, and assigns every field
            // directly without the copy helpers.
            DataStruct.tag_new_output tempOutput = new DataStruct.tag_new_output();
            int linkparam = 0;

            linkparam = DSPdata.arrDevice[DeviceID].OutputData[chSource].Link;
            // An unlinked source channel (Link 0) leaves every channel as it is.
            if (linkparam == 0)
                return;

            // Every linked channel receives the values held in tempOutput, which is read from
            // chSource once before the loop.
            tempOutput = DSPdata.arrDevice[DeviceID].OutputData[chSource];
            for (int i = 0; i < DSPdata.arrDevice[DeviceID].ModelData.Output_DSP; i++)
            {
                // Matches on the source's Link value across the model's Output_DSP channels and
                // skips the source itself.
                if (i != chSource && (DSPdata.arrDevice[DeviceID].OutputData[i].Link) == linkparam)
                {
                    DSPdata.arrDevice[DeviceID].OutputData[i].EQ = tempOutput.EQ;
                    DSPdata.arrDevice[DeviceID].OutputData[i].EQH = tempOutput.EQH;
                    DSPdata.arrDevice[DeviceID].OutputData[i].Delay = tempOutput.Delay;
                    DSPdata.arrDevice[DeviceID].OutputData[i].XOVER = tempOutput.XOVER;
                    DSPdata.arrDevice[DeviceID].OutputData[i].rms_limit = tempOutput.rms_limit;
                    DSPdata.arrDevice[DeviceID].OutputData[i].peak_limit = tempOutput.peak_limit;
                    DSPdata.arrDevice[DeviceID].OutputData[i].FirBypass = tempOutput.FirBypass;
                    DSPdata.arrDevice[DeviceID].OutputData[i].Gain = tempOutput.Gain;
                    DSPdata.arrDevice[DeviceID].OutputData[i].Mute = tempOutput.Mute;
                    DSPdata.arrDevice[DeviceID].OutputData[i].pol = tempOutput.pol;
                }
            }

        }
        /// <summary>
        /// copy group part setting value to link part
        /// </summary>
        /// <param name="GroupID">DSP group ID</param>
        /// <param name="chSource">link source channel number</param>
        public static void LINK_GROUP_OUTPUT(int GroupID, int chSource)
        {
            // The group-table version of LINK_DEVICE_OUTPUT, working on
            // ManageGroup.arrGroupDevice[GroupID] with the same field list.
            DataStruct.tag_new_output tempOutput = new DataStruct.tag_new_output();
            int linkparam = 0;

            // Link 0 on the source means there is no link set, so the method returns at once.
            linkparam = ManageGroup.arrGroupDevice[GroupID].OutputData[chSource].Link;
            if (linkparam == 0)
                return;

            tempOutput = ManageGroup.arrGroupDevice[GroupID].OutputData[chSource];
            for (int i = 0; i < ManageGroup.arrGroupDevice[GroupID].ModelData.Output_DSP; i++)
            {
                if (i != chSource && (ManageGroup.arrGroupDevice[GroupID].OutputData[i].Link) == linkparam)
                {
                    ManageGroup.arrGroupDevice[GroupID].OutputData[i].EQ = tempOutput.EQ;
                    ManageGroup.arrGroupDevice[GroupID].OutputData[i].EQH = tempOutput.EQH;
                    ManageGroup.arrGroupDevice[GroupID].OutputData[i].Delay = tempOutput.Delay;
                    ManageGroup.arrGroupDevice[GroupID].OutputData[i].XOVER = tempOutput.XOVER;
                    ManageGroup.arrGroupDevice[GroupID].OutputData[i].rms_limit = tempOutput.rms_limit;
                    ManageGroup.arrGroupDevice[GroupID].OutputData[i].peak_limit = tempOutput.peak_limit;
                    ManageGroup.arrGroupDevice[GroupID].OutputData[i].FirBypass = tempOutput.FirBypass;
                    ManageGroup.arrGroupDevice[GroupID].OutputData[i].Gain = tempOutput.Gain;
                    ManageGroup.arrGroupDevice[GroupID].OutputData[i].Mute = tempOutput.Mute;
                    ManageGroup.arrGroupDevice[GroupID].OutputData[i].pol = tempOutput.pol;
                }
            }

        }

        /// <summary>
        /// DSP Pitch shift on/off
        /// </summary>
        /// <param name="hdr">key data</param>
        /// <param name="cmd">pitch shift command</param>
        public static void PITCH_SHIFT(kStruct.tag_module_header hdr, DataStruct.Pitch_ShiftCmd cmd)
        {
            // SHIFT_BYPASS flips the stored bypass and sends it, SHIFT_BYPASS_THRU resends the
            // stored bypass unchanged, and SHIFT_LEVEL sends the stored AFS val. Any other command
            // does nothing.
            switch (cmd)
            {
                case DataStruct.Pitch_ShiftCmd.SHIFT_BYPASS:
                    // The toggle maps 0 to 1 and any nonzero value to 0. Example: a stored 2
                    // becomes 0, and a later toggle makes it 1.
                    if (hdr.GroupID > 0)
                    {
                        if (ManageGroup.arrGroupDevice[hdr.GroupID].AFS[hdr.chindex].bypass == 0)
                        { ManageGroup.arrGroupDevice[hdr.GroupID].AFS[hdr.chindex].bypass = 1; }
                        else
                        { ManageGroup.arrGroupDevice[hdr.GroupID].AFS[hdr.chindex].bypass = 0; }
                        // Every group member gets the same channel and bypass value. Each member's
                        // IP is looked up from its MACstring, and one call goes out per member up
                        // to MemberCount.
                        for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++) { PITCH_SHIFT(DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring), false, hdr.chindex, ManageGroup.arrGroupDevice[hdr.GroupID].AFS[hdr.chindex].bypass, hdr); }
                    }
                    else
                    {
                        // For a single device the toggle edits arrDevice and the message goes
                        // straight to that device's stored IP.
                        if (DSPdata.arrDevice[hdr.DeviceID].AFS[hdr.chindex].bypass == 0)
                        { DSPdata.arrDevice[hdr.DeviceID].AFS[hdr.chindex].bypass = 1; }
                        else
                        { DSPdata.arrDevice[hdr.DeviceID].AFS[hdr.chindex].bypass = 0; }
                        // The compile-time type of the value picks the overload. The byte bypass
                        // goes to the overload that sends flag 0b0001.
                        PITCH_SHIFT(DSPdata.arrDevice[hdr.DeviceID].devIPstring, false, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].AFS[hdr.chindex].bypass, hdr);
                    }
                    break;
                case DataStruct.Pitch_ShiftCmd.SHIFT_BYPASS_THRU:
                    // The stored bypass is sent without toggling, so the client and the devices
                    // can be resynchronised to the cached state.
                    if (hdr.GroupID > 0)
                    { for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++) { PITCH_SHIFT(DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring), false, hdr.chindex, ManageGroup.arrGroupDevice[hdr.GroupID].AFS[hdr.chindex].bypass, hdr); } }
                    else { PITCH_SHIFT(DSPdata.arrDevice[hdr.DeviceID].devIPstring, false, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].AFS[hdr.chindex].bypass, hdr); }
                    break;
                case DataStruct.Pitch_ShiftCmd.SHIFT_LEVEL:
                    // The AFS val goes to the overload matching its type. The short overload sends
                    // flag 0b0010, so the level and the bypass use different parameter flags under
                    // the same ID_PITCH_SHIF.
                    if (hdr.GroupID > 0)
                    { for (int i = 0; i < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i++) { PITCH_SHIFT(DSPdata.SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].MACstring), false, hdr.chindex, ManageGroup.arrGroupDevice[hdr.GroupID].AFS[hdr.chindex].val, hdr); } }
                    else { PITCH_SHIFT(DSPdata.arrDevice[hdr.DeviceID].devIPstring, false, hdr.chindex, DSPdata.arrDevice[hdr.DeviceID].AFS[hdr.chindex].val, hdr); }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds a four-short payload [0, channel, value, 0]. data[3] stays 0 from array
        /// initialisation.
        /// </summary>
        private static void PITCH_SHIFT(string ip, bool SendtoPC, int chIndex, short PShift, kStruct.tag_module_header hdr)
        {
            short[] data = new short[4];
            data[0] = 0;
            data[1] = (short)chIndex;
            data[2] = PShift;
            // The PC client is notified before the UDP message goes to the device. In a group this
            // runs once per member, so the client receives one message per member.
            ConnPC.SendParamToClient(DataStruct.ProcID.ID_PITCH_SHIF, 0b0010, data, hdr);
            ConnDSP.sendUDP(ip, DataStruct.ProcID.ID_PITCH_SHIF, 0b0010, data);
        }

        /// <summary>
        /// The bypass variant has the same layout as the level variant. The byte value is widened
        /// into data[2], and the flag is 0b0001.
        /// </summary>
        private static void PITCH_SHIFT(string ip, bool SendtoPC, int chIndex, byte Bypass, kStruct.tag_module_header hdr)
        {
            short[] data = new short[4];
            data[0] = 0;
            data[1] = (short)chIndex;
            data[2] = Bypass;
            ConnPC.SendParamToClient(DataStruct.ProcID.ID_PITCH_SHIF, 0b0001, data, hdr);
            ConnDSP.sendUDP(ip, DataStruct.ProcID.ID_PITCH_SHIF, 0b0001, data);
        }

        /// <summary>
        /// New struct input/output data send to DSP
        /// </summary>
        /// <param name="hdr">key data</param>
        /// <param name="data">New struct input struct</param>
        public static async void TAG_NEW_INPUT_SEND(kStruct.tag_module_header hdr, DataStruct.tag_new_input data)
        {
            // The whole input struct is serialized and sent as one save request to the device
            // selected by DeviceID; the device stores it on the channel chID names.
            data.chID = (byte)hdr.chindex;
            // The cache is not updated here. Because the method is async void, the caller regains
            // control at the first await and cannot wait for the send or observe its failure.
            byte[] DSPTxData = TConvert.StructToBytes(data);
            await sendUDPwait(hdr.DeviceID, DataStruct.MsgType.MSG_INPUT_SAVE_REQ, DSPTxData, 0);
        }

        /// <summary>
        /// New struct input/output data send to DSP
        /// </summary>
        /// <param name="hdr">key data</param>
        /// <param name="data">New struct output struct</param>
        public static async void TAG_NEW_OUTPUT_SEND(kStruct.tag_module_header hdr, DataStruct.tag_new_output data)
        {
            // chindex is cast to byte, so a channel index above 255 wraps. Example: 256 is stored
            // as 0.
            data.chID = (byte)hdr.chindex;
            byte[] DSPTxData = TConvert.StructToBytes(data);
            await sendUDPwait(hdr.DeviceID, DataStruct.MsgType.MSG_OUTPUT_SAVE_REQ, DSPTxData, 0);
        }

        /// <summary>
        /// GEQ module data send to DSP
        /// </summary>
        /// <param name="hdr">key data</param>
        public static async void TAG_GEQ_SEND(kStruct.tag_module_header hdr)
        {
            // Sends the GEQ already held in the device cache and reads only arrDetail, so group
            // tables are never consulted here.
            DataStruct.tag_geq setGEQ;
            // INPUT selects Input_GEQ. Every other IOside value, OUTPUT included, selects
            // Output_GEQ.
            if ((byte)hdr.IOside == (byte)IOside.INPUT)
            {
                setGEQ = DSPdata.arrDetail[hdr.DeviceID].Input_GEQ[hdr.chindex];
            }
            else
            {
                setGEQ = DSPdata.arrDetail[hdr.DeviceID].Output_GEQ[hdr.chindex];
            }

            // The message is the serialized msg_Channel header followed directly by the GEQ bytes,
            // and DataSize carries the payload length only. Example: a header of h bytes and a
            // payload of p bytes give an h+p byte message with the payload starting at offset h.
            byte[] DSPTxData = TConvert.StructToBytes(setGEQ);
            DataStruct.msg_Channel inout = new DataStruct.msg_Channel();
            inout.IO_type = hdr.IOside;
            inout.Channel_num =(byte) hdr.chindex;
            inout.DataType = DataStruct.tag_Channel_Data_type.GEQ;
            inout.DataSize = DSPTxData.Length;
            byte[] inoutBytes = TConvert.StructToBytes(inout);
            // Both arrays are copied back to back with no padding, so the receiver finds the
            // payload right after the header.
            byte[] combinedMessage = new byte[inoutBytes.Length + DSPTxData.Length];
            Array.Copy(inoutBytes, combinedMessage, inoutBytes.Length);
            Array.Copy(DSPTxData, 0, combinedMessage, inoutBytes.Length, DSPTxData.Length);
            await sendUDPwait(hdr.DeviceID, DataStruct.MsgType.MSG_CHANNEL_DATA_SAVE_REQ, combinedMessage, 0);
        }

        /// <summary>
        /// GEQ module data send to DSP
        /// </summary>
        /// <param name="hdr">key data</param>
        /// <param name="data">GEQ struct</param>
        public static async Task TAG_GEQ_SEND_Async(kStruct.tag_module_header hdr, DataStruct.tag_geq data)
        {
            try
            {

                // The cache is written before the send, so it holds the new GEQ even if
                // sendUDPwait later throws.
                if ((byte)hdr.IOside == (byte)IOside.INPUT)
                {
                    DSPdata.arrDetail[hdr.DeviceID].Input_GEQ[hdr.chindex] = ManageDSP.copyGEQ(data);
                }
                else
                {
                    DSPdata.arrDetail[hdr.DeviceID].Output_GEQ[hdr.chindex] = ManageDSP.copyGEQ(data);
                }

                byte[] DSPTxData = TConvert.StructToBytes(data);
                DataStruct.msg_Channel inout = new DataStruct.msg_Channel();
                inout.IO_type = hdr.IOside;
                inout.Channel_num = (byte)hdr.chindex;
                inout.DataType = DataStruct.tag_Channel_Data_type.GEQ;
                inout.DataSize = DSPTxData.Length;
                byte[] inoutBytes = TConvert.StructToBytes(inout);
                byte[] combinedMessage = new byte[inoutBytes.Length + DSPTxData.Length];
                Array.Copy(inoutBytes, combinedMessage, inoutBytes.Length);
                Array.Copy(DSPTxData, 0, combinedMessage, inoutBytes.Length, DSPTxData.Length);
                await sendUDPwait(hdr.DeviceID, DataStruct.MsgType.MSG_CHANNEL_DATA_SAVE_REQ, combinedMessage, 0);
            }
            catch (Exception ex)
            {
                // The rethrow keeps the original stack trace, and the exception reaches whoever
                // awaits the returned Task.
                throw;
            }
        }

        /// <summary>
        /// Unlike TAG_GEQ_SEND_Async, this writes the cache only after sendUDPwait completes. If
        /// the send throws, the cache keeps its previous GEQ, and the exception is not returned to
        /// the caller because the method is async void.
        /// </summary>
        public static async void TAG_GEQ_SEND(kStruct.tag_module_header hdr, DataStruct.tag_geq data)
        {
            byte[] DSPTxData = TConvert.StructToBytes(data);
            DataStruct.msg_Channel inout = new DataStruct.msg_Channel();
            inout.IO_type = hdr.IOside;
            inout.Channel_num = (byte)hdr.chindex;
            inout.DataType = DataStruct.tag_Channel_Data_type.GEQ;
            inout.DataSize = DSPTxData.Length;
            byte[] inoutBytes = TConvert.StructToBytes(inout);
            byte[] combinedMessage = new byte[inoutBytes.Length + DSPTxData.Length];
            Array.Copy(inoutBytes, combinedMessage, inoutBytes.Length);
            Array.Copy(DSPTxData, 0, combinedMessage, inoutBytes.Length, DSPTxData.Length);
            await sendUDPwait(hdr.DeviceID, DataStruct.MsgType.MSG_CHANNEL_DATA_SAVE_REQ, combinedMessage, 0);
            if ((byte)hdr.IOside == (byte)IOside.INPUT)
            {
                DSPdata.arrDetail[hdr.DeviceID].Input_GEQ[hdr.chindex] = ManageDSP.copyGEQ(data);
            }
            else
            {
                DSPdata.arrDetail[hdr.DeviceID].Output_GEQ[hdr.chindex] = ManageDSP.copyGEQ(data);
            }
        }

        /// <summary>
        /// FIR module data send to DSP (+ set DSPdata)
        /// </summary>
        /// <param name="hdr">key data</param>
        /// <param name="data">FIR 데이터</param>
        public static void TAG_FIR_SEND(kStruct.tag_module_header hdr, kStruct.tag_NEW_fir data)
        {
            // Converts the kStruct FIR form into DataStruct.tag_fir with TConvert.FIRconverter and
            // forwards it with setProcBar set to true.
            TAG_FIR_SEND(hdr, TConvert.FIRconverter(data), true);
        }


        public static async Task TAG_FIR_SEND_Async(kStruct.tag_module_header hdr, DataStruct.tag_fir data)
        {
            try
            {
                // INPUT and OUTPUT are tested explicitly. Any other IOside leaves the FIR cache
                // untouched but still reaches the send below.
                if ((byte)hdr.IOside == (byte)IOside.INPUT)
                {
                    // The number of coefficients copied comes from the model's Input_FIR count,
                    // not from the array length. Both data.fir_coefs and the cached array must
                    // hold at least that many elements, or Array.Copy throws. Extra source
                    // coefficients are ignored.
                    int firArrayLeng = DSPdata.arrDevice[hdr.DeviceID].ModelData.Input_FIR;
                    Array.Copy(data.fir_coefs, DSPdata.arrFIRdata[hdr.DeviceID].InputFIRdata[hdr.chindex].fir_coefs, firArrayLeng);
                    DSPdata.arrFIRdata[hdr.DeviceID].InputFIRdata[hdr.chindex].bypass = (kBYPASS)data.bypass;
                }
                else if (hdr.IOside == IOside.OUTPUT)
                {
                    // Same rule on the output side, using the model's Output_FIR count. Example:
                    // an Output_FIR of 512 copies exactly the first 512 coefficients.
                    int firArrayLeng = DSPdata.arrDevice[hdr.DeviceID].ModelData.Output_FIR;
                    Array.Copy(data.fir_coefs, DSPdata.arrFIRdata[hdr.DeviceID].OutputFIRdata[hdr.chindex].fir_coefs, firArrayLeng);
                    DSPdata.arrFIRdata[hdr.DeviceID].OutputFIRdata[hdr.chindex].bypass = (kBYPASS)data.bypass;
                }

                // The FIR send goes through the device object's ChannelDataSendAsync with the FIR
                // data type. The cache has already been written by the time this runs.
                await DSPdata.DeviceAr[hdr.DeviceID].ChannelDataSendAsync(hdr.IOside, hdr.chindex, DataStruct.tag_Channel_Data_type.FIR, false);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// FIR module data send to DSP (+ set DSPdata)
        /// </summary>
        /// <param name="hdr">key data</param>
        /// <param name="data">FIR 데이터</param>
        /// <param name="setProcBar">Progressbar value set? </param>
        public static async void TAG_FIR_SEND(kStruct.tag_module_header hdr, DataStruct.tag_fir data, bool setProcBar)
        {
            byte[] DSPTxData = TConvert.StructToBytes(data);
            DataStruct.msg_Channel inout = new DataStruct.msg_Channel();
            inout.IO_type = hdr.IOside;
            inout.Channel_num = (byte)hdr.chindex;
            inout.DataType = DataStruct.tag_Channel_Data_type.FIR;
            inout.DataSize = DSPTxData.Length;
            byte[] inoutBytes = TConvert.StructToBytes(inout);
            byte[] combinedMessage = new byte[inoutBytes.Length + DSPTxData.Length]; 
            Array.Copy(inoutBytes, combinedMessage, inoutBytes.Length);              
            Array.Copy(DSPTxData, 0, combinedMessage, inoutBytes.Length, DSPTxData.Length);

            // Stores the coefficients and bypass in arrFIRdata with the same rules as
            // TAG_FIR_SEND_Async, so the coefficient counts come from the model.
            if ((byte)hdr.IOside == (byte)IOside.INPUT)
            {
                int firArrayLeng = DSPdata.arrDevice[hdr.DeviceID].ModelData.Input_FIR;
                Array.Copy(data.fir_coefs, DSPdata.arrFIRdata[hdr.DeviceID].InputFIRdata[hdr.chindex].fir_coefs, firArrayLeng);
                DSPdata.arrFIRdata[hdr.DeviceID].InputFIRdata[hdr.chindex].bypass = (kBYPASS)data.bypass;
            }
            else if (hdr.IOside == IOside.OUTPUT)
            {
                int firArrayLeng = DSPdata.arrDevice[hdr.DeviceID].ModelData.Output_FIR;
                Array.Copy(data.fir_coefs, DSPdata.arrFIRdata[hdr.DeviceID].OutputFIRdata[hdr.chindex].fir_coefs, firArrayLeng);
                DSPdata.arrFIRdata[hdr.DeviceID].OutputFIRdata[hdr.chindex].bypass = (kBYPASS)data.bypass;
            }

            // As in the async variant, the device object's ChannelDataSendAsync carries the FIR
            // data after the cache update.
            await DSPdata.DeviceAr[hdr.DeviceID].ChannelDataSendAsync(hdr.IOside, hdr.chindex, DataStruct.tag_Channel_Data_type.FIR, false);
        }

        /// <summary>
        /// Dynamic data send to DSP
        /// </summary>
        /// <param name="hdr">key data</param>
        /// <param name="data">Dynamic data - rms or peak</param>
        public static async Task TAG_DYNAMIC_EXP_SEND_Async(kStruct.tag_module_header hdr, DataStruct.tag_dynamic_exp data, LimiterType typ)
        {
            try
            {
                // The limiter type picks the channel data type. Any type other than RMS or PEAK
                // returns before the cache or the network is touched.
                DataStruct.tag_Channel_Data_type ctTYP;
                if (typ == LimiterType.RMS) { ctTYP = DataStruct.tag_Channel_Data_type.RMS_DYNAMIC; }
                else if (typ == LimiterType.PEAK) { ctTYP = DataStruct.tag_Channel_Data_type.PEAK_DYNAMIC; }
                else { return; }

                // The result is always cached in the Output_Dynamic tables, whatever hdr.IOside
                // is, although the header still carries hdr.IOside.
                if (typ == LimiterType.RMS)
                    DSPdata.arrDetail[hdr.DeviceID].Output_Dynamic_RMS[hdr.chindex] = ManageDSP.copyDynamic(data);
                else if (typ == LimiterType.PEAK)
                    DSPdata.arrDetail[hdr.DeviceID].Output_Dynamic_Peak[hdr.chindex] = ManageDSP.copyDynamic(data);

                // The framing is the same as for GEQ: msg_Channel header, then the serialized
                // dynamics struct, with DataSize set to the payload length.
                byte[] DSPTxData = TConvert.StructToBytes(data);
                DataStruct.msg_Channel inout = new DataStruct.msg_Channel();
                inout.IO_type = hdr.IOside;
                inout.Channel_num = (byte)hdr.chindex;
                inout.DataType = ctTYP;
                inout.DataSize = DSPTxData.Length;
                byte[] inoutBytes = TConvert.StructToBytes(inout);
                byte[] combinedMessage = new byte[inoutBytes.Length + DSPTxData.Length];
                Array.Copy(inoutBytes, combinedMessage, inoutBytes.Length);
                Array.Copy(DSPTxData, 0, combinedMessage, inoutBytes.Length, DSPTxData.Length);
                await sendUDPwait(hdr.DeviceID, DataStruct.MsgType.MSG_CHANNEL_DATA_SAVE_REQ, combinedMessage, 0);
            }
            catch (Exception ex)
            {
                // Rethrown unchanged to the awaiting caller.
                throw;
            }
        }

        /// <summary>
        /// The async void version serializes first and returns on an unknown limiter type before
        /// anything is sent. For known types the cache is written only after sendUDPwait completes.
        /// </summary>
        public static async void TAG_DYNAMIC_EXP_SEND(kStruct.tag_module_header hdr, DataStruct.tag_dynamic_exp data, LimiterType typ)
        {
            byte[] DSPTxData = TConvert.StructToBytes(data);
            DataStruct.msg_Channel inout = new DataStruct.msg_Channel();
            inout.IO_type = hdr.IOside;
            inout.Channel_num = (byte)hdr.chindex;
            if (typ == LimiterType.RMS)
            { inout.DataType = DataStruct.tag_Channel_Data_type.RMS_DYNAMIC; }
            else if (typ == LimiterType.PEAK)
            { inout.DataType = DataStruct.tag_Channel_Data_type.PEAK_DYNAMIC; }
            else { return; }
            inout.DataSize = DSPTxData.Length;
            byte[] inoutBytes = TConvert.StructToBytes(inout);
            byte[] combinedMessage = new byte[inoutBytes.Length + DSPTxData.Length];
            Array.Copy(inoutBytes, combinedMessage, inoutBytes.Length);
            Array.Copy(DSPTxData, 0, combinedMessage, inoutBytes.Length, DSPTxData.Length);
            await sendUDPwait(hdr.DeviceID, DataStruct.MsgType.MSG_CHANNEL_DATA_SAVE_REQ, combinedMessage, 0);

            if (typ == LimiterType.RMS)
                DSPdata.arrDetail[hdr.DeviceID].Output_Dynamic_RMS[hdr.chindex] = ManageDSP.copyDynamic(data);
            else if (typ == LimiterType.PEAK)
                DSPdata.arrDetail[hdr.DeviceID].Output_Dynamic_Peak[hdr.chindex] = ManageDSP.copyDynamic(data);
        }



        /// <summary>
        /// DD450K Port data Save
        /// </summary>
        /// <param name="hdr">key data</param>
        /// <param name="data">Port data struct</param>
        public static async Task TAG_PORT_SEND_Async(kStruct.tag_module_header hdr, DataStruct.tag_port data)
        {
            // Frames the port struct as PORT_DATA and sends it. No cache is updated for port data.
            try
            {
                byte[] DSPTxData = TConvert.StructToBytes(data);
                DataStruct.msg_Channel inout = new DataStruct.msg_Channel();
                inout.IO_type = hdr.IOside;
                inout.Channel_num = (byte)hdr.chindex;
                inout.DataType = DataStruct.tag_Channel_Data_type.PORT_DATA;
                inout.DataSize = DSPTxData.Length;
                byte[] inoutBytes = TConvert.StructToBytes(inout);
                byte[] combinedMessage = new byte[inoutBytes.Length + DSPTxData.Length];
                Array.Copy(inoutBytes, combinedMessage, inoutBytes.Length);
                Array.Copy(DSPTxData, 0, combinedMessage, inoutBytes.Length, DSPTxData.Length);

                await sendUDPwait(hdr.DeviceID, DataStruct.MsgType.MSG_CHANNEL_DATA_SAVE_REQ, combinedMessage, 0);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// DD450K Port data Save
        /// </summary>
        /// <param name="hdr">key data</param>
        /// <param name="data">Port data struct</param>
        public static async void TAG_PORT_SEND(kStruct.tag_module_header hdr, DataStruct.tag_port data)
        {
            // Fire-and-forget form of TAG_PORT_SEND_Async with the same framing. It has no try
            // block, and exceptions do not reach the caller.
            byte[] DSPTxData = TConvert.StructToBytes(data);
            DataStruct.msg_Channel inout = new DataStruct.msg_Channel();
            inout.IO_type = hdr.IOside;
            inout.Channel_num = (byte)hdr.chindex;
            inout.DataType = DataStruct.tag_Channel_Data_type.PORT_DATA;
            inout.DataSize = DSPTxData.Length;
            byte[] inoutBytes = TConvert.StructToBytes(inout);
            byte[] combinedMessage = new byte[inoutBytes.Length + DSPTxData.Length];
            Array.Copy(inoutBytes, combinedMessage, inoutBytes.Length);
            Array.Copy(DSPTxData, 0, combinedMessage, inoutBytes.Length, DSPTxData.Length);

            await sendUDPwait(hdr.DeviceID, DataStruct.MsgType.MSG_CHANNEL_DATA_SAVE_REQ, combinedMessage, 0);
        }
        
        /// <summary>
        /// DD450K Color data Save
        /// </summary>
        /// <param name="hdr">key data</param>
        /// <param name="colorData">DD450K color data struct</param>
        public static void TAG_COLOR_SEND(kStruct.tag_module_header hdr, DataStruct.tag_color colorData)
        {
            // Color settings go by the device's stored IP through sendUDP. They carry no
            // msg_Channel header and nothing waits for the send.
            string ip = DSPdata.arrDevice[hdr.DeviceID].devIPstring;
            byte[] DSPTxData = TConvert.StructToBytes(colorData);

            sendUDP(ip, DataStruct.MsgType.MSG_COLOR_SETTING_SAVE_REQ, DSPTxData);

        }

        /// <summary>
        /// DD450K Color request
        /// </summary>
        /// <param name="hdr">key data</param>
        public static void TAG_COLOR_GET(kStruct.tag_module_header hdr)
        {
            string ip = DSPdata.arrDevice[hdr.DeviceID].devIPstring;

            // The request carries only the message type and no payload.
            ConnDSP.sendUDP(ip, DataStruct.MsgType.MSG_COLOR_SETTING_REQ);
        }

        /// <summary>
        /// DD450K 디스플레이 bright 요청
        /// </summary>
        /// <param name="hdr">key data</param>
        public static void TAG_BRIGHT_GET(kStruct.tag_module_header hdr)
        {
            string ip = DSPdata.arrDevice[hdr.DeviceID].devIPstring;

            // Sends DISPLAY_CTRL_REQ to the device's stored IP with a single argument of 0.
            ConnDSP.sendUDP(ip, DataStruct.MsgType.DISPLAY_CTRL_REQ, 0);
        }

        /// <summary>
        /// DSP current data save to preset parts
        /// </summary>
        /// <param name="PresetNum">preset number</param>
        /// <param name="PresetName">if string is empty make number name</param>
        public static void SaveCurrentDatatoPRESET(int devID, int PresetNum, string PresetName)
        {
            // An empty name is replaced by the two-digit number. Example: preset 3 with "" becomes
            // "03", giving the char name "0303". A null name is not replaced and makes ToCharArray
            // throw.
            if (PresetName == "") { PresetName = PresetNum.ToString("00"); }
            char[] chTemp = PresetName.ToCharArray();
            char[] chNum = PresetNum.ToString("00").ToCharArray();
            // Fixed 15-char name: two digits of the preset number, then up to 13 characters of the
            // name. Unused positions stay '\0'. Example: preset 3 named "Stage" gives "03Stage"
            // followed by 8 nulls.
            char[] presetname = new char[15];
            // Only the first two digit characters are used, so a preset number of 100 or more
            // keeps just its leading two digits. Example: 123 becomes "12".
            presetname[0] = chNum[0];
            presetname[1] = chNum[1];
            var namelength = chTemp.Length;
            if (PresetName.Length > 0)
            {
                // Names longer than 13 characters are cut off at index 14 of the buffer.
                for (int i = 2; i < 15; i++)
                {
                    // Stops as soon as the name runs out, which leaves the rest of the buffer as
                    // nulls.
                    if (namelength <= (i - 2))
                        break;
                    else
                        presetname[i] = chTemp[i - 2];
                }
            }

            // Every preset number is recorded in arrDetail. Name_String joins the number and the
            // full, untruncated name.
            DSPdata.arrDetail[devID].Preset_name[PresetNum].Name_Char = presetname;
            DSPdata.arrDetail[devID].Preset_name[PresetNum].Name_String = PresetNum.ToString("00") + PresetName;
            // Only presets 0 to 6 are also mirrored into the arrDevice PresetName list.
            if (PresetNum < 7)
            {
                DSPdata.arrDevice[devID].PresetName[PresetNum].name = PresetNum.ToString("00") + PresetName;
                DSPdata.arrDevice[devID].PresetName[PresetNum].charName = presetname;
            }

            // All four shorts carry the preset number. The same number is also passed as a byte,
            // which wraps above 255.
            short[] buff = new short[4];
            buff[0] = (short)PresetNum;
            buff[1] = (short)PresetNum;
            buff[2] = (short)PresetNum;
            buff[3] = (short)PresetNum;
            ConnDSP.sendUDP(devID, DataStruct.MsgType.DSP_CTRL_SAVE_REQ, buff, presetname, (byte)PresetNum);
            // Runs after the save request has gone to sendUDP, when both the arrDetail and
            // arrDevice entries already hold the new name.
            DSPdata.DeviceAr[devID].GetAbility(kDetail.PRESET);


        }
    }
}
