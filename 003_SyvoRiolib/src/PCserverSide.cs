/*
 * Handles messages arriving from other PCs on the network. PCdataListen decodes each payload into
 * the struct for its message type and hands it to a private handler, which updates shared static
 * state in ConnPC, kStruct and the inherited device tables and usually answers through
 * ConnPC.sendPC. Alive requests carry the sender's LED state and, when both sides agree on the
 * device count, a status record for each device. Search requests get an acknowledgement that tells
 * whether this PC is master. Device, parameter and name requests are answered from the local
 * device arrays, and a message request can recall a scene on a device.
 */
using System;
using System.Net.Sockets;



namespace SyvoRio.lib
{
    public class PCserverSide : DSPdata
    {
        /// <summary>
        /// CheckPCdata and the PCRes update run before the self-address test, so they also happen
        /// when CheckSelfIP returns true for the sender; after that test, a sender in MASTER mode
        /// sets the shared LED state from its LagTime cast to a byte.
        /// </summary>
        private static void PC_SEARCH_REQ_RECIVE(ConnPC.tag_pcData pcData, string ReciveIP)
        {
            ConnPC.CheckPCdata(pcData);
            ConnPC.PCRes = kStruct.PC_Responce.PC_GRID_UPDATE_DATA;

            if (ManageNetwork.CheckSelfIP(ReciveIP)) return;
            if (pcData.pcMode == kStruct.PC_MODE.MASTER)
                kStruct.ledState = (byte)pcData.LagTime;

            // Comparing the master record's name with this PC's name picks the reply: MASTERSET
            // when they match, a plain ACK otherwise, both carrying this PC's own data.
            if (ConnPC.MasterPCdata.Name == ConnPC.MyPCdata.Name)
            {

                ConnPC.sendPC(pcData.ipString, PCmsgTYPE.MSG_PC_SEARCH_ACK_MASTERSET, ConnPC.MyPCdata);
            }
            else
            {
                ConnPC.sendPC(pcData.ipString, PCmsgTYPE.MSG_PC_SEARCH_ACK, ConnPC.MyPCdata);

            }
            // Counts each acknowledgement sent.
            ConnPC.RESClient++;

        }

        /// <summary>
        /// Stores the sender's parameters and resets its AliveCount, then answers with this PC's
        /// module data, device count, LED state and group count. The search starts at index 1, so
        /// entry 0 of PCdata is never updated here.
        /// </summary>
        private static void PC_ALIVE_REQ_RECIVE(ConnPC.tag_CurrentParameter CurParam, string ReciveIP) // FOR Who recive DATA
        {
            for (int i = 1; i < ConnPC.PCCount; i++)
            {
                if (ConnPC.PCdata[i].ipString == ReciveIP)
                {
                    ConnPC.PCdata[i].CurrentEditData = CurParam;
                    ConnPC.PCdata[i].AliveCount = 0;

                    // A slave sender leaves the LED state unchanged. Values above 99 carry 100
                    // plus the LED state and set MasterPClock: for example 103 gives ledState 3,
                    // and CheckMasterPC runs if the sender is not the recorded master.
                    if (CurParam.LedState == LEDstate.SlaveState) break;
                    if ((byte)CurParam.LedState > 99)
                    {
                        kStruct.ledState = (byte)((byte)CurParam.LedState - 100);
                        kStruct.MasterPClock = true;
                        if (ConnPC.MasterPCdata.ipString != ReciveIP)
                            ConnPC.CheckMasterPC(ReciveIP);

                    }
                    else
                        kStruct.ledState = (byte)CurParam.LedState;
                    break;
                }
            }
            // The reply is built and sent even when no PCdata entry matched the sender.
            ConnPC.tag_CurrentParameter Current = new ConnPC.tag_CurrentParameter();
            Current.ModData = MainModData;
            Current.DeviceCount = devCount;
            Current.LedState = (LEDstate)kStruct.ledState;
            Current.GroupCount = ManageGroup.groupCount;

            ConnPC.sendPC(PCmsgTYPE.MSG_PC_ALIVE_ACK, Current);
        }

        /// <summary>
        /// A devID of -1 asks for the list, but only device 0 is sent, and nothing at all when
        /// there are no devices; any other ID outside 0..devCount-1 is ignored.
        /// </summary>
        private static void PC_DEVICE_REQ_RECIVE(int pcID, ConnPC.tag_send_header reqHeader)
        {
            if (reqHeader.devID == -1)
            {
                if (devCount > 0)
                    SendDeviceToPC(pcID, 0);
            }
            else if (reqHeader.devID >= 0 && reqHeader.devID < devCount)
            {
                SendDeviceToPC(pcID, reqHeader.devID);
            }
        }

        /// <summary>
        /// Packs one device's address strings and raw IP and MAC into a header that also reports
        /// the total device count, then sends it with that device's detail record.
        /// </summary>
        private static void SendDeviceToPC(int pcID, int dspID)
        {
            ConnPC.tag_send_header sendRes = new ConnPC.tag_send_header();
            sendRes.devID = dspID;
            sendRes.devNum = 1;
            sendRes.totalNum = (ushort)devCount;
            sendRes.devIPstring = arrDevice[dspID].devIPstring;
            sendRes.dsp_IP = arrDevice[dspID].DeviceDetail.ipaddr;
            sendRes.macString = arrDevice[dspID].devMACstring;
            sendRes.dsp_MAC = arrDevice[dspID].DeviceDetail.mac;

            ConnPC.sendPC(pcID, PCmsgTYPE.MSG_DSP_IP_SEARCH_RESPONSE, sendRes, arrDevice[dspID].DeviceDetail);
        }

        /// <summary>
        /// Only a GroupID equal to PK_GETDATA for an in-range device is served; the reply header is
        /// rebuilt as PK_MODULEALL for the same device.
        /// </summary>
        private static void PC_DEVICE_PARAM_REQ_RECIVE(int pcID, kStruct.tag_module_header reqHeader)
        {
            if (reqHeader.GroupID == (byte)DataStruct.PacketType.PK_GETDATA)
            {
                if (reqHeader.DeviceID < 0 || reqHeader.DeviceID >= devCount) return;
                kStruct.tag_module_header NewHeader = new kStruct.tag_module_header(reqHeader.DeviceID, (byte)DataStruct.PacketType.PK_MODULEALL, 0);
                // With a scene loaded, the full module data is compressed; DeviceCount carries the
                // raw length and GroupCount the compressed length, so the receiver can size both
                // buffers. Otherwise both fields are -1 and ten zero bytes go out as the payload.
                if (DeviceAr[reqHeader.DeviceID].Response.SceneLoad > 0)
                {
                    byte[] resData = getDeviceData(NewHeader, 0);
                    byte[] Compress = TConvert.DataCompress(resData);
                    ConnPC.tag_CurrentParameter CurData = new ConnPC.tag_CurrentParameter();

                    CurData.ModData = NewHeader;
                    CurData.DeviceCount = resData.Length;
                    CurData.GroupCount = Compress.Length;
                    ConnPC.sendPC(pcID, PCmsgTYPE.MSG_PC_DEVICE_USERDATA_RESPONSE, CurData, Compress);
                }
                else
                {
                    ConnPC.tag_CurrentParameter CurData = new ConnPC.tag_CurrentParameter();
                    CurData.ModData = NewHeader;
                    CurData.DeviceCount = -1;
                    CurData.GroupCount = -1;
                    ConnPC.sendPC(pcID, PCmsgTYPE.MSG_PC_DEVICE_USERDATA_RESPONSE, CurData, new byte[10]); // NO DATA
                }
            }
        }

        /// <summary>
        /// Builds a reply made of the header, eight count bytes, and then fixed-size names for
        /// presets, inputs and outputs, in that order.
        /// </summary>
        private static void PC_DEVICE_NAME_REQ_RECIVE(int pcID, kStruct.tag_module_header reqHeader)
        {
            if (reqHeader.DeviceID < 0 || reqHeader.DeviceID >= devCount) return;
            int PresetCnt = arrDevice[reqHeader.DeviceID].ModelData.PresetNum;
            int InputCnt = arrDevice[reqHeader.DeviceID].ModelData.Input_DSP;
            int OutputCnt = arrDevice[reqHeader.DeviceID].ModelData.Output_DSP;
            // Example: 4 presets, 2 inputs and 2 outputs give nameLen = 8 * TagKNameLen and
            // SendLen = TagModuleHeaderLen + 8 + nameLen.
            int nameLen = (PresetCnt + InputCnt + OutputCnt) * kStruct.TagKNameLen;
            int SendLen = kStruct.TagModuleHeaderLen + 8 + nameLen;
            byte[] headerBytes = TConvert.StructToBytes(reqHeader);
            byte[] Counts = new byte[8];
            byte[] COMPRESS = new byte[nameLen];
            byte[] xBuf = new byte[SendLen];
            // Byte 0 and bytes 4 to 7 stay zero; bytes 1 to 3 hold the three counts in the same
            // order as the names that follow.
            Counts[0] = (byte)0;
            Counts[1] = (byte)PresetCnt;
            Counts[2] = (byte)InputCnt;
            Counts[3] = (byte)OutputCnt;
            int offSet = 0;
            for (int i = 0; i < PresetCnt; i++)
            {
                Array.Copy(TConvert.StructToBytes(arrDetail[reqHeader.DeviceID].Preset_name[i]), 0, COMPRESS, offSet, kStruct.TagKNameLen);
                offSet += kStruct.TagKNameLen;
            }
            for (int i = 0; i < InputCnt; i++)
            {
                Array.Copy(TConvert.StructToBytes(arrDetail[reqHeader.DeviceID].Input_name[i]), 0, COMPRESS, offSet, kStruct.TagKNameLen);
                offSet += kStruct.TagKNameLen;
            }
            for (int i = 0; i < OutputCnt; i++)
            {
                Array.Copy(TConvert.StructToBytes(arrDetail[reqHeader.DeviceID].Output_name[i]), 0, COMPRESS, offSet, kStruct.TagKNameLen);
                offSet += kStruct.TagKNameLen;
            }

            // Only the first TagModuleHeaderLen bytes of the echoed request header are copied.
            Array.Copy(headerBytes, 0, xBuf, 0, kStruct.TagModuleHeaderLen);
            Array.Copy(Counts, 0, xBuf, kStruct.TagModuleHeaderLen, 8);
            Array.Copy(COMPRESS, 0, xBuf, kStruct.TagModuleHeaderLen + 8, nameLen);
            ConnPC.tag_CurrentParameter CurData = new ConnPC.tag_CurrentParameter();
            // DeviceCount carries the total payload length.
            CurData.ModData = reqHeader; CurData.DeviceCount = SendLen;

            ConnPC.sendPC(pcID, PCmsgTYPE.MSG_PC_DEVICE_PRESET_NAME_RESPONSE, CurData, xBuf);
        }

        /// <summary>
        /// Only the SCENE_RECALL channel index acts, loading the scene on that device; other values
        /// and out-of-range devices are ignored.
        /// </summary>
        private static void PC_DEVICE_MESSAGE_REQ_RECIVE(int pcID, kStruct.tag_module_header reqHeader)
        {
            if (reqHeader.DeviceID < 0 || reqHeader.DeviceID >= devCount) return;
            if (reqHeader.chindex == (byte)ChannelIDX.SCENE_RECALL)
                ConnDSP.LoadScene(reqHeader.DeviceID);
        }

        /// <summary>
        /// Dispatches on message type; replies go by pcID or by pcIP depending on the handler.
        /// Types not listed here are ignored.
        /// </summary>
        public static void PCdataListen(int pcID, string pcIP, PCmsgTYPE typ, byte[] data)
        {
            if (typ == PCmsgTYPE.MSG_PC_ALIVE_REQ)
            {
                ConnPC.tag_CurrentParameter cur = new ConnPC.tag_CurrentParameter();
                cur = (ConnPC.tag_CurrentParameter)TConvert.BytesToStuct(data, 0, typeof(ConnPC.tag_CurrentParameter));
                PC_ALIVE_REQ_RECIVE(cur, pcIP);
                // Status records are read only from non-slave senders whose device count matches
                // this PC's devCount.
                if (cur.LedState == LEDstate.SlaveState) return;
                    int devCnt = cur.DeviceCount;
                if (devCnt == devCount) // ALIVE
                {
                    ConnPC.tag_dev_status_send[] sendStatus = new ConnPC.tag_dev_status_send[devCnt];
                    // Records follow the CurrentParameter block: with 3 devices, data must hold
                    // CurrentParamLen + 3 * DevStatusSendLen bytes, or all records are skipped.
                    int Len = ConnPC.CurrentParamLen + devCnt * ConnPC.DevStatusSendLen;
                    if (data.Length < Len) return;

                    for (int i = 0; i < devCnt; i++)
                    {
                        ConnPC.tag_dev_status_send status = new ConnPC.tag_dev_status_send();
                        status = (ConnPC.tag_dev_status_send)TConvert.BytesToStuct(data, ConnPC.CurrentParamLen + i * ConnPC.DevStatusSendLen, typeof(ConnPC.tag_dev_status_send));
                        // The first record with an out-of-range devID stops the loop, so any later
                        // records are dropped.
                        if (status.devID >= 0 && status.devID < devCount)
                        {
                            arrDevice[status.devID].dev_Mode = status.dev_Mode;
                            DeviceAr[status.devID].DevLagAVG = status.DevLagAVG;
                            DeviceAr[status.devID].HandShakeLag = status.HandShakeLag;
                            DSPreciver.DeviceStatusRecive(status.devID, status.stat);
                        }
                        else break;
                    }
                }
                else // Not Init yet
                {
                    // On a count mismatch, a non-master PC asks the master for its device data and
                    // passes the local count.
                    if (ConnPC.MyPCdata.pcMode != kStruct.PC_MODE.MASTER)
                        ConnPC.PC_DEVICE_REQ_SEND(ConnPC.MasterPCdata.ID, devCount);
                }
            }
            else if (typ == PCmsgTYPE.MSG_PC_SEARCH_REQ)
            {
                // The payload is copied into a buffer of exactly the struct size, zero-padded when
                // short and truncated when long, so the conversion always has enough bytes.
                byte[] Buf = new byte[ConnPC.tag_pcDataSize];
                if (data.Length < ConnPC.tag_pcDataSize)
                    Array.Copy(data, 0, Buf, 0, data.Length);
                else
                    Array.Copy(data, 0, Buf, 0, ConnPC.tag_pcDataSize);
                PC_SEARCH_REQ_RECIVE((ConnPC.tag_pcData)TConvert.BytesToStuct(Buf, 0, typeof(ConnPC.tag_pcData)), pcIP);
            }
            else if (typ == PCmsgTYPE.MSG_PC_GET_DEVICE_DATA_REQ)
            {
                ConnPC.tag_send_header getHeader = new ConnPC.tag_send_header();
                getHeader = (ConnPC.tag_send_header)TConvert.BytesToStuct(data, 0, typeof(ConnPC.tag_send_header));
                PC_DEVICE_REQ_RECIVE(pcID, getHeader);
            }
            else if (typ == PCmsgTYPE.MSG_PC_GET_PARAM_DATA_REQ)
            {
                kStruct.tag_module_header GETHeader = new kStruct.tag_module_header();
                GETHeader = (kStruct.tag_module_header)TConvert.BytesToStuct(data, 0, typeof(kStruct.tag_module_header));
                PC_DEVICE_PARAM_REQ_RECIVE(pcID, GETHeader);
            }

            else if (typ == PCmsgTYPE.MSG_PC_GET_DEVICE_NAME_REQ)
            {
                kStruct.tag_module_header GETHeader = new kStruct.tag_module_header();
                GETHeader = (kStruct.tag_module_header)TConvert.BytesToStuct(data, 0, typeof(kStruct.tag_module_header));
                PC_DEVICE_NAME_REQ_RECIVE(pcID, GETHeader);
            }
            else if (typ == PCmsgTYPE.MSG_PC_RECIVE_DEVICE_MESSAGE_REQ)
            {
                kStruct.tag_module_header GETHeader = new kStruct.tag_module_header();
                GETHeader = (kStruct.tag_module_header)TConvert.BytesToStuct(data, 0, typeof(kStruct.tag_module_header));
                PC_DEVICE_MESSAGE_REQ_RECIVE(pcID, GETHeader);

            }
            else if (typ == PCmsgTYPE.MSG_PC_MASTER_REQ)
            {
                // Answers the sender's address with the current master's record.
                ConnPC.sendPC(pcIP, PCmsgTYPE.MSG_PC_MASTER_ACK, ConnPC.MasterPCdata);

            }

        }
    }
}
