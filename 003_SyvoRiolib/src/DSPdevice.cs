/*
 * Holds the client-side state of one networked DSP unit, indexed by DeviceID into the shared
 * DSPdata tables, and drives its longer exchanges one packet or step at a time. A periodic
 * TickRecive resends unacknowledged scene/preset save packets and firmware packets and re-drives
 * an unfinished scene load. Reply handlers (RES_*, RESfirmwareData, ReciveScene, ReturnUDP)
 * advance the same pktNo, SceneLoadCount and WaitMSG state. After each handshake, StopHandShake
 * runs one step of a capability discovery over the kDetail items. Channel link lists are cached
 * per side, and GEQ/FIR channel blocks go out through async senders that wait for each packet's
 * reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SyvoRio.lib;
using System.Runtime.InteropServices.Marshalling;
using System.Text.Json;
using static SyvoRio.lib.DataStruct;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib
{
    public class DSPdevice
    {
        /// <summary>
        /// Cache entry for one channel's link list. Link is only valid while dataRDY is true;
        /// ResetCHlink clears the flag so that the next GetCHlink fetches the list from ManageDSP
        /// again.
        /// </summary>
        private struct tmpCHdata
        {
            public int ch;
            public int[] Link;
            public bool dataRDY;

            /// <summary>
            /// Gives Link an empty array rather than the null a default struct would hold, so a
            /// cached entry always has a usable array.
            /// </summary>
            public tmpCHdata(int n)
            {
                this.ch = n;
                this.Link = new int[0];
                this.dataRDY = false;
            }
        }

        public int GroupCheck;
        /// <summary>
        /// Index into DSPdata.arrDevice, arrDetail and arrFIRdata. The parameterless constructor
        /// leaves it at -1, so any method that indexes those tables needs an instance built with
        /// the two-argument constructor.
        /// </summary>
        public int DeviceID = -1;
        public int ModelID = -1;
        public bool isReboot;
        public string strDeviceName = "";
        public string strFirmwareVersion = "";
        public kStruct.Device_SubModel submodel;

        public kSTATE DeviceState;
        /// <summary>
        /// Its counters (RESupdate, NameRes, GPIdata, GPOdata, LevelSpeed) are incremented on each
        /// event rather than set, so a reader detects a new event by comparing against the last
        /// value it saw.
        /// </summary>
        public tag_Device_RES Response = new tag_Device_RES(0);
        public DataStruct.tag_Channel_Data_type ReturnDatatype_Wait = DataStruct.tag_Channel_Data_type.NON_DATA;
        public DataStruct.tag_Channel_Data_type ReturnDatatype = DataStruct.tag_Channel_Data_type.NON_DATA;

        /// <summary>
        /// Channel and port counts size the six tmpCHdata caches and bound the loop in
        /// ResetCHlink(side). The port counts come either from the model data or from the submodel.
        /// </summary>
        private int InputDSP;
        private int OutputDSP;
        private int InputAnalog;
        private int OutputAnalog;
        private int InputDigital;
        private int OutputDigital;
        public int REQdataTOgroup = 0;

        /// <summary>
        /// Start empty so that an instance made with the parameterless constructor holds arrays;
        /// CreateChannelTemp replaces them with sized ones.
        /// </summary>
        tmpCHdata[] tmpDSPinput = new tmpCHdata[0];
        tmpCHdata[] tmpDSPoutput = new tmpCHdata[0];
        tmpCHdata[] tmpPortInputAnalog = new tmpCHdata[0];
        tmpCHdata[] tmpPortOutputAnaloog = new tmpCHdata[0];
        tmpCHdata[] tmpPortInputDigital = new tmpCHdata[0];
        tmpCHdata[] tmpPortOutputDigital = new tmpCHdata[0];

        public byte Brightness;
        public kSTATE DBID = kSTATE.Wait;
        public kSTATE WifiEnable;
        public kSTATE PanelEQenable;
        public kStruct.DEV_MODE Mode = kStruct.DEV_MODE.DIS_CONNETC;
        public kMUTE TMPsysMute = kMUTE.UNMUTE;

        /// <summary>
        /// The scene or preset block that is currently being saved to the device. It is kept here
        /// so that TickRecive and the RES_*_Save handlers can resend any packet of it.
        /// </summary>
        DataStruct.tag_parameters_send tmpParamData = new DataStruct.tag_parameters_send(0);
        private bool isSendParam;
        /// <summary>
        /// Preset number of the pending save. A value of 0 selects the scene-save message type and
        /// any other value selects preset-save; -1 means no save is pending.
        /// </summary>
        private int tmpParamPreset = -1;
        private int tmpParamSendWait;
        public bool chkFirmwareVersion; //펌웨어 체크 유무
        public bool chkIpGroup;
        public byte[] LevelBuffer = new byte[512];
        public int LevelBufferLength;
        /// <summary>
        /// Last EQ request recorded by REQsend. Only reqEQcmd is cleared afterwards (by ResetRES or
        /// RESprocID); the side, channel and band values stay as they were.
        /// </summary>
        public kStruct.EQ_CMD reqEQcmd = kStruct.EQ_CMD.NON_CMD;
        private IOside reqEQside = IOside.SET_ACTIVE;
        private int reqEQchindex = -1;
        private int reqEQband = -1;
        /// <summary>
        /// DevLag is the LoopCount gap between the two most recent ReturnUDP calls. DevLagAVG holds
        /// the largest such gap seen since TickRecive last reset it to zero.
        /// </summary>
        public int DevLag;
        public int DevLagAVG;
        public uint DevAliveTime;

        private kStruct.Ctr_Responce _REScmd;
        public DataStruct.MsgType ReturnMSG;
        public DataStruct.MsgType ReturnMSG_Wait;

        /// <summary>
        /// LoopCount captured by StartHandShake; StopHandShake subtracts it to produce
        /// HandShakeLag.
        /// </summary>
        private long HSlag;
        public long HandShakeLag;
        byte CheckStatusCount;
        public kDetail DeviceTask;
        public bool chkAbility;
        /// <summary>
        /// Number of kDetail names. The detail-state loops use it as their exclusive upper bound
        /// and start at index 1, so index 0 is never checked.
        /// </summary>
        byte AbiDetailLength = (byte)Enum.GetNames(typeof(kDetail)).Length;
        /// <summary>
        /// Set after a WIFI_LIST request so that the next TickAfterHS returns without sending
        /// another detail request.
        /// </summary>
        private bool abilityBreak;
        /// <summary>
        /// Counts handshakes since the last detail request was sent. WIFI_LIST is held back until
        /// this reaches 30.
        /// </summary>
        byte afterLoader;
        /// <summary>
        /// A value of -1 means no scene load is in progress. While it is 0 or more, TickRecive
        /// counts SceneLoadWait up and resends the sequence once the wait passes 15.
        /// </summary>
        int SceneLoadCount = -1;
        int SceneLoadWait;
        public kSTATE SceneLoadState = kSTATE.Standby;
        public SceneManage.LoadSceneSEQ[] SceneSEQ = new SceneManage.LoadSceneSEQ[0];
        /// <summary>
        /// Receives the device memory dump. ReciveMemory copies at most these 1024 bytes.
        /// </summary>
        private byte[] devMemory = new byte[1024];

        //Firmware Update
        public int pktNo = -1;
        /// <summary>
        /// pktNo (-1 when idle), pktTotal, pktSendWait and pktFailCount are shared by the
        /// scene/preset save and the firmware update. TickRecive tells the two apart by
        /// isFirmwareUpdate and isSendParam.
        /// </summary>
        public int pktTotal;
        byte pktSendWait;
        private int pktFailCount;

        private string UpdateIP = "";
        public ManageFirmware.tag_Firmware_List[] DeviceFirmwareList = new ManageFirmware.tag_Firmware_List[0];
        public double UpdateProgress;
        private byte[] FirmwareData = new byte[0];
        public bool isFirmwareUpdate;
        bool EnableMasterStatus;

        /// <summary>
        /// The firmware packet most recently sent. RESfirmwareData compares its bytes with the data
        /// the device echoes back.
        /// </summary>
        Msg tmpCheck;

        //UDP
        byte UDPpreset;
        /// <summary>
        /// State of SendUDPwait and SendUDPwait_L. WaitMSG is the reply type being awaited, and
        /// ReturnUDP writes incoming types into RetMSG while WaitMSG is set.
        /// </summary>
        int UDPtotalPkt;
        int UDPpktNo = -1;
        private byte[] UDPdata = new byte[0];
        MsgType WaitMSG = MsgType.MSG_NON;
        MsgType RetMSG = MsgType.MSG_NON;
        long UDPlag;

        /// <summary>
        /// Raised only from ReciveScene(), with kSTATE.Success, once a scene load completes.
        /// </summary>
        public delegate void SceneStatus(kSTATE stat, int devID);
        public event SceneStatus evnScene;

        public DSPdevice()
        {
        }

        /// <summary>
        /// Reads the model entry for devID, so DSPdata.arrDevice[devID] must already be filled.
        /// When SubModelEnable is nonzero, the port counts come from the submodel instead of the
        /// model.
        /// </summary>
        public DSPdevice(int devID, DataStruct.tag_dev devData)
        {
            DeviceID = devID;
            ModelID = devData.modelID;
            InputDSP = DSPdata.arrDevice[DeviceID].ModelData.Input_DSP;
            OutputDSP = DSPdata.arrDevice[DeviceID].ModelData.Output_DSP;
            // The submodel is fetched in every case, but it is used only in the else branch below.
            submodel = DSPdata.GETsubModelData(new kStruct.tag_module_header(devID, 0, 0));

            if (DSPdata.arrDevice[DeviceID].ModelData.SubModelEnable == 0)
            {
                InputAnalog = DSPdata.arrDevice[DeviceID].ModelData.input_port_analog;
                OutputAnalog = DSPdata.arrDevice[DeviceID].ModelData.output_port_analog;
                InputDigital = DSPdata.arrDevice[DeviceID].ModelData.input_port_digital;
                OutputDigital = DSPdata.arrDevice[DeviceID].ModelData.output_port_digital;
            }
            else
            {
                InputAnalog = submodel.Port_Input_Analog;
                OutputAnalog = submodel.Port_Output_Analog;
                InputDigital = submodel.Port_Input_Digital;
                OutputDigital = submodel.Port_Output_Digital;
            }

            // The counts above must be set first: CreateChannelTemp and CreateFIRdata size their
            // arrays from them.
            CreateChannelTemp();
            CreateFIRdata();
            DeviceInitial(devData);            
            FirmwareInitial();
        }

        /// <summary>
        /// Converts the fixed char fields of the device record into trimmed strings for the version
        /// and the name.
        /// </summary>
        private void DeviceInitial(DataStruct.tag_dev devData)
        {
            strFirmwareVersion = kStruct.trimChartoString(devData.ver);
            strDeviceName = kStruct.trimChartoString(devData.deviceName);
        }

        /// <summary>
        /// Reloads the name and version from the shared DeviceDetail record, for example after that
        /// record has been replaced.
        /// </summary>
        public void DeviceTagDEVUpdate()
        {
            DeviceInitial(DSPdata.arrDevice[DeviceID].DeviceDetail);
        }

        /// <summary>
        /// Allocates one cache entry per channel on each side, each with an empty Link and dataRDY
        /// false. When a count is zero, the array is simply empty.
        /// </summary>
        private void CreateChannelTemp()
        {
            tmpDSPinput = new tmpCHdata[InputDSP];
            tmpDSPoutput = new tmpCHdata[OutputDSP];
            tmpPortInputAnalog = new tmpCHdata[InputAnalog];
            tmpPortOutputAnaloog = new tmpCHdata[OutputAnalog];
            tmpPortInputDigital = new tmpCHdata[InputDigital];
            tmpPortOutputDigital = new tmpCHdata[OutputDigital];

            for (int i = 0; i < InputDSP; i++)
                tmpDSPinput[i] = new tmpCHdata(i);

            for (int i = 0; i < OutputDSP; i++)
                tmpDSPoutput[i] = new tmpCHdata(i);

            for (int i = 0; i < InputAnalog; i++)
                tmpPortInputAnalog[i] = new tmpCHdata(i);

            for (int i = 0; i < OutputAnalog; i++)
                tmpPortOutputAnaloog[i] = new tmpCHdata(i);

            for (int i = 0; i < InputDigital; i++)
                tmpPortInputDigital[i] = new tmpCHdata(i);

            for (int i = 0; i < OutputDigital; i++)
                tmpPortOutputDigital[i] = new tmpCHdata(i);
        }

        /// <summary>
        /// Grows the shared FIR table so that index DeviceID exists; Array.Resize also creates the
        /// array when it is null. For example, DeviceID 3 with length 2 resizes it to 4. The entry
        /// for this device is always replaced with a fresh one.
        /// </summary>
        private void CreateFIRdata()
        {
            if (DSPdata.arrFIRdata == null || DSPdata.arrFIRdata.Length <= DeviceID)
                Array.Resize(ref DSPdata.arrFIRdata, DeviceID + 1);
            DSPdata.arrFIRdata[DeviceID] = new kStruct.tag_fir_data(InputDSP, OutputDSP);
        }

        /// <summary>
        /// Marks one cached link list stale. EQ_TONE shares the input cache, and sides not listed
        /// here do nothing. ch must be within that side's channel count, or the array access
        /// throws.
        /// </summary>
        public void ResetCHlink(IOside side, int ch)
        {
            if (side == IOside.INPUT || side == IOside.EQ_TONE)
                tmpDSPinput[ch].dataRDY = false;
            else if (side == IOside.OUTPUT)
                tmpDSPoutput[ch].dataRDY = false;
            else if (side == IOside.PORT_ANA_INPUT)
                tmpPortInputAnalog[ch].dataRDY = false;
            else if (side == IOside.PORT_ANA_OUTPUT)
                tmpPortOutputAnaloog[ch].dataRDY = false;
            else if (side == IOside.PORT_DIGITAL_INPUT)
                tmpPortInputDigital[ch].dataRDY = false;
            else if (side == IOside.PORT_DIGITAL_OUTPUT)
                tmpPortOutputDigital[ch].dataRDY = false;
        }

        /// <summary>
        /// Clears every channel of one side. A side with no matching branch leaves the count at 0,
        /// so the loop does not run.
        /// </summary>
        public void ResetCHlink(IOside side)
        {
            int ch = 0;

            if (side == IOside.INPUT || side == IOside.EQ_TONE)
                ch = InputDSP;
            else if (side == IOside.OUTPUT)
                ch = OutputDSP;
            else if (side == IOside.PORT_ANA_INPUT)
                ch = InputAnalog;
            else if (side == IOside.PORT_ANA_OUTPUT)
                ch = OutputAnalog;
            else if (side == IOside.PORT_DIGITAL_INPUT)
                ch = InputDigital;
            else if (side == IOside.PORT_DIGITAL_OUTPUT)
                ch = OutputDigital;

            for (int i = 0; i < ch; i++)
            {
                ResetCHlink(side, i);
            }
        }

        /// <summary>
        /// Returns the cached links for the side and channel, or fetches them from ManageDSP and
        /// caches them. INSERT_PORT_INPUT shares the analog input cache. EQ_TONE returns an empty
        /// array without fetching, and any other side is fetched on every call without caching. The
        /// cached array itself is returned, so a caller that changes it also changes the cache.
        /// </summary>
        public int[] GetCHlink(IOside side, int ch)
        {
            int[] links = new int[0];

            if (side == IOside.INPUT)
            {
                if (tmpDSPinput[ch].dataRDY)
                    links = tmpDSPinput[ch].Link;
                else
                {
                    links = ManageDSP.GetChannelLinkData(new kStruct.tag_module_header(DeviceID, ch, 0, side));
                    // The write goes through the array element, which updates the stored struct.
                    // Copying the element to a local first would leave the cache unchanged.
                    tmpDSPinput[ch].Link = links;
                    tmpDSPinput[ch].dataRDY = true;
                }
            }
            else if (side == IOside.OUTPUT)
            {
                if (tmpDSPoutput[ch].dataRDY)
                    links = tmpDSPoutput[ch].Link;
                else
                {
                    links = ManageDSP.GetChannelLinkData(new kStruct.tag_module_header(DeviceID, ch, 0, side));
                    tmpDSPoutput[ch].Link = links;
                    tmpDSPoutput[ch].dataRDY = true;
                }
            }
            else if (side == IOside.PORT_ANA_INPUT || side == IOside.INSERT_PORT_INPUT)
            {
                if (tmpPortInputAnalog[ch].dataRDY)
                    links = tmpPortInputAnalog[ch].Link;
                else
                {
                    links = ManageDSP.GetChannelLinkData(new kStruct.tag_module_header(DeviceID, ch, 0, side));
                    tmpPortInputAnalog[ch].Link = links;
                    tmpPortInputAnalog[ch].dataRDY = true;
                }
            }
            else if (side == IOside.PORT_ANA_OUTPUT)
            {
                if (tmpPortOutputAnaloog[ch].dataRDY)
                    links = tmpPortOutputAnaloog[ch].Link;
                else
                {
                    links = ManageDSP.GetChannelLinkData(new kStruct.tag_module_header(DeviceID, ch, 0, side));
                    tmpPortOutputAnaloog[ch].Link = links;
                    tmpPortOutputAnaloog[ch].dataRDY = true;
                }
            }
            else if (side == IOside.PORT_DIGITAL_INPUT)
            {
                if (tmpPortInputDigital[ch].dataRDY)
                    links = tmpPortInputDigital[ch].Link;
                else
                {
                    links = ManageDSP.GetChannelLinkData(new kStruct.tag_module_header(DeviceID, ch, 0, side));
                    tmpPortInputDigital[ch].Link = links;
                    tmpPortInputDigital[ch].dataRDY = true;
                }
            }
            else if (side == IOside.PORT_DIGITAL_OUTPUT)
            {
                if (tmpPortOutputDigital[ch].dataRDY)
                    links = tmpPortOutputDigital[ch].Link;
                else
                {
                    links = ManageDSP.GetChannelLinkData(new kStruct.tag_module_header(DeviceID, ch, 0, side));
                    tmpPortOutputDigital[ch].Link = links;
                    tmpPortOutputDigital[ch].dataRDY = true;
                }
            }
            else if (side == IOside.EQ_TONE)
            {

            }
            else
                links = ManageDSP.GetChannelLinkData(new kStruct.tag_module_header(DeviceID, ch, 0, side));

            return links;
        }

        /// <summary>
        /// Maps the stored Mute byte so that 0 gives MUTE and any other value gives UNMUTE. Sides
        /// other than INPUT and OUTPUT always report UNMUTE.
        /// </summary>
        public kMUTE GetCHmute(IOside side, int ch)
        {
            kMUTE ret = kMUTE.UNMUTE;

            if (side == IOside.INPUT)
            {
                if (DSPdata.arrDevice[DeviceID].InputData[ch].Mute == 0)
                    ret = kMUTE.MUTE;
                else
                    ret = kMUTE.UNMUTE;
            }
            else if (side == IOside.OUTPUT)
            {
                if (DSPdata.arrDevice[DeviceID].OutputData[ch].Mute == 0)
                    ret = kMUTE.MUTE;
                else
                    ret = kMUTE.UNMUTE;
            }

            return ret;
        }

        /// <summary>
        /// Setting pktNo to -1 stops TickRecive from resending, and isSendParam false keeps its
        /// save branch off.
        /// </summary>
        private void ClearSendParam()
        {
            isSendParam = false;
            tmpParamPreset = -1;
            pktTotal = -1;
            pktNo = -1;
        }

        public void SendParam(tag_parameters_send param, int PresetNo)
        {
            tmpParamData = param;
            tmpParamPreset = PresetNo;
            isSendParam = true;
            pktFailCount = 0;
            pktSendWait = 0;
            // Set before the first packet goes out: its acknowledgement can be handled before
            // sendUDPpkt returns.
            pktTotal = (System.Runtime.InteropServices.Marshal.SizeOf(param) + DataStruct.MSG_DATA_LEN - 1) / DataStruct.MSG_DATA_LEN;
            // The rounded-up division gives, for example, (1000 + 255) / 256 = 4 for a 1000-byte
            // block with a 256-byte MSG_DATA_LEN. The count returned by sendUDPpkt then replaces
            // it. pktNo 0 makes TickRecive start retrying this first packet.
            pktNo = 0;

            // Preset 0 is sent as a scene save; every other number is sent as a preset save.
            if (tmpParamPreset == 0)
                pktTotal = ConnDSP.sendUDPpkt(DeviceID, DataStruct.MsgType.MSG_SCENE_SAVE_REQ, tmpParamData, tmpParamPreset, 0);
            else
                pktTotal = ConnDSP.sendUDPpkt(DeviceID, DataStruct.MsgType.MSG_PRESET_SAVE_REQ, tmpParamData, tmpParamPreset, 0);
        }

        public void RES_Scene_Save()
        {
            // Passing pktTotal as the acknowledged number makes the check below fail. With
            // pktTotal 4, pktNo becomes 4 and 4 < 3 is false, so the save finishes at once.
            RES_Scene_Save(pktTotal);
        }

        /// <summary>
        /// Handles the acknowledgement of pkt_no. With pktTotal 4, an ack for packet 1 sends packet
        /// 2, and an ack for packet 3 clears the save and finishes the progress bar. Both counters
        /// are reset, so TickRecive's retry timing restarts for the new packet.
        /// </summary>
        public void RES_Scene_Save(int pkt_no)
        {
            pktNo = pkt_no;
            pktSendWait = 0;
            pktFailCount = 0;

            // This handler always sends the scene-save message type for the next packet, whatever
            // tmpParamPreset holds.
            if (pktNo < pktTotal - 1)
            {
                pktNo++;
                ConnDSP.sendUDPpkt(DeviceID, DataStruct.MsgType.MSG_SCENE_SAVE_REQ, tmpParamData, tmpParamPreset, pktNo);
            }
            else //성공
            {
                ClearSendParam();
                kStruct.ProcBar.Finish();
            }
        }

        public void RES_Preset_Save()
        {
            RES_Preset_Save(pktTotal);
        }

        /// <summary>
        /// Same stepping as RES_Scene_Save(pkt_no), but the next packet is sent with the
        /// preset-save message type.
        /// </summary>
        public void RES_Preset_Save(int pkt_no)
        {
            pktNo = pkt_no;
            pktSendWait = 0;
            pktFailCount = 0;

            if (pktNo < pktTotal - 1)
            {
                pktNo++;
                ConnDSP.sendUDPpkt(DeviceID, DataStruct.MsgType.MSG_PRESET_SAVE_REQ, tmpParamData, tmpParamPreset, pktNo);
            }
            else //성공
            {
                ClearSendParam();
                kStruct.ProcBar.Finish();
            }
        }

        /// <summary>
        /// Only records the request; nothing is sent from here.
        /// </summary>
        public void REQsend(kStruct.EQ_CMD cmd, IOside side, int chindex, int band)
        {
            reqEQcmd = cmd;
            reqEQside = side;
            reqEQchindex = chindex;
            reqEQband = band;
        }

        /// <summary>
        /// Each assignment also increments Response.RESupdate. Because SetResponse increments it
        /// once itself before assigning, a SetResponse call advances the counter by two.
        /// </summary>
        public kStruct.Ctr_Responce REScmd
        {
            get { return _REScmd; }
            set
            {
                _REScmd = value;
                Response.RESupdate++;
            }
        }

        /// <summary>
        /// Drops any pending EQ command. StopHandShake calls it on every completed handshake.
        /// </summary>
        private void ResetRES()
        {
            if (reqEQcmd != kStruct.EQ_CMD.NON_CMD)
                reqEQcmd = kStruct.EQ_CMD.NON_CMD;
        }

        /// <summary>
        /// Only an EQ process ID clears the pending EQ command; every other ID is ignored.
        /// </summary>
        public void RESprocID(DataStruct.ProcID id)
        {
            if (id == DataStruct.ProcID.ID_EQ)
            {
                if (reqEQcmd != kStruct.EQ_CMD.NON_CMD)
                    reqEQcmd = kStruct.EQ_CMD.NON_CMD;
            }
        }

        /// <summary>
        /// A NONE response changes nothing at all. The channel is stored as a short.
        /// </summary>
        public void SetResponse(IOside side, int ch, kStruct.Ctr_Responce res)
        {
            if (res == kStruct.Ctr_Responce.NONE)
                return;

            Response.RESupdate++;
            Response.RESside = side;
            Response.RESch = (short)ch;
            REScmd = res;
        }

        public void SetResponse(kStruct.Ctr_Responce res)
        {
            if (res == kStruct.Ctr_Responce.NONE)
                return;

            Response.RESupdate++;
            REScmd = res;
        }

        public void SetProcess(ProcessState proc)
        {
            Response.CurrentProcess = proc;
        }

        /// <summary>
        /// Handshake lag is measured in kStruct.LoopCount units, not in time.
        /// </summary>
        public void StartHandShake()
        {
            HSlag = kStruct.LoopCount;
        }

        /// <summary>
        /// Marks the device alive and clears the pending EQ command. It then runs one discovery
        /// step; any exception from that step is caught and written to UserReport, so it never
        /// reaches the handshake caller.
        /// </summary>
        public void StopHandShake()
        {
            HandShakeLag = kStruct.LoopCount - HSlag;
            DSPdata.arrDevice[DeviceID].AliveCount = 1;
            ResetRES();
            try
            {
                TickAfterHS();
            }
            catch (Exception ex)
            {
                kStruct.UserReport = $@"tckAhs {ex.Message}";
            }

        }

        /// <summary>
        /// Sends an alive status on every fourth call. Starting from 0, the first three calls raise
        /// the count to 3, and the fourth sees 3 &gt; 2, sends, and resets the count.
        /// </summary>
        public void CheckStatus()
        {
            if (CheckStatusCount > 2)
            {
                CheckStatusCount = 0; DSPtrigger.SendAliveStatus(DeviceID);
            }
            else
                CheckStatusCount++;
        }

        /// <summary>
        /// The payload is not read. Receiving a heartbeat only refreshes AliveCount and advances
        /// the progress bar.
        /// </summary>
        public void RecieveHeartBeat(byte[] data)
        {
            DSPdata.arrDevice[DeviceID].AliveCount = 1;
            kStruct.ProcBar.INCtab();
        }

        /// <summary>
        /// Marks the device busy with a detail task and increments the request count for that
        /// detail's state entry.
        /// </summary>
        public void SetTask(kDetail task)
        {
            DeviceTask = task;
            DSPdata.arrDevice[DeviceID].Busy = EbusyType.TaskDetail;
            DSPdata.arrDetail[DeviceID].DSP_Detail_State[(byte)task].INCcount();
        }

        /// <summary>
        /// A WIFI_CONFIG task leaves the busy flag set; every other task returns the device to
        /// NON_BUSY.
        /// </summary>
        public void TaskFinish(kDetail task)
        {
            DeviceTask = kDetail.NON_DETAIL;

            if (task != kDetail.WIFI_CONFIG)
                SetWorkSuccess();
        }

        public void SetBusyStatus(EbusyType busyType)
        {
            DSPdata.arrDevice[DeviceID].Busy = busyType;
        }

        public void SetWorkSuccess()
        {
            DSPdata.arrDevice[DeviceID].Busy = EbusyType.NON_BUSY;
        }

        /// <summary>
        /// Panel EQ is enabled only on models with Panel_EQ above zero, when data[0] is positive or
        /// the model is BLUE_ART, and when the configuration has loaded and its PanelEQenable key
        /// is true. data must then hold at least one byte. Afterwards the completeness check is run
        /// again.
        /// </summary>
        public void AbilityCheck(byte[] data)
        {
            if (DSPdata.arrDevice[DeviceID].ModelData.Panel_EQ > 0)
            {
                if (data[0] > 0 || DSPdata.arrDevice[DeviceID].ModelData.DeviceTYPE == kStruct.Device_TYPE.BLUE_ART)
                {
                    if (ConfigService.ConfigPass)
                        if (ConfigService.GetBool(ConfigKey.PanelEQenable))
                            PanelEQenable = kSTATE.Enable;
                }

            }
            chkAbility = AbilityCheck();
        }

        /// <summary>
        /// Marks as Success every detail the model lacks (GPI, GPO, BLE without WiFi, POWER, and
        /// PanelEQ for non-BLUE_ART models), and marks WIFI_CONFIG and WIFI_LIST as Success on
        /// every call. It returns true only when each detail from index 1 upward is Success or
        /// Fail.
        /// </summary>
        private bool AbilityCheck()
        {
            bool ret = true;

            DSPdata.arrDetail[DeviceID].DSP_Detail_State[(byte)kDetail.WIFI_CONFIG].Success();

            if (DSPdata.arrDevice[DeviceID].ModelData.GPI == 0)
            {
                DSPdata.arrDetail[DeviceID].DSP_Detail_State[(byte)kDetail.GPI].Success();
            }

            if (DSPdata.arrDevice[DeviceID].ModelData.GPO == 0)
            {
                DSPdata.arrDetail[DeviceID].DSP_Detail_State[(byte)kDetail.GPO].Success();
            }

            if (DSPdata.arrDevice[DeviceID].ModelData.WIFI_Enable == 0)
            {
                DSPdata.arrDetail[DeviceID].DSP_Detail_State[(byte)kDetail.BLE].Success();
            }

            if (DSPdata.arrDevice[DeviceID].ModelData.Power_Manage == 0)
            {
                DSPdata.arrDetail[DeviceID].DSP_Detail_State[(byte)kDetail.POWER].Success();
            }

            if (DSPdata.arrDevice[DeviceID].ModelData.DeviceTYPE != kStruct.Device_TYPE.BLUE_ART)
            {
                DSPdata.arrDetail[DeviceID].DSP_Detail_State[(byte)kDetail.PanelEQ].Success();
            }

            DSPdata.arrDetail[DeviceID].DSP_Detail_State[(byte)kDetail.WIFI_LIST].Success();

            // OFF_TIMER triggers a single GET_Ability request and is marked Success right away, so
            // the request is sent only the first time through.
            if (DSPdata.arrDetail[DeviceID].DSP_Detail_State[(byte)kDetail.OFF_TIMER].state != kSTATE.Success)
            {
                ConnDSP.GET_Ability(DeviceID);
                DSPdata.arrDetail[DeviceID].DSP_Detail_State[(byte)kDetail.OFF_TIMER].Success();
            }

            // On the mobile builds the scene detail is marked done, so discovery never loads a
            // scene there.
            if (kStruct.SWtype == kStruct.SoftwareType.DSMobile_Androaid || kStruct.SWtype == kStruct.SoftwareType.DSMobile_iOS)
            {
                DSPdata.arrDetail[DeviceID].DSP_Detail_State[(byte)kDetail.SCENE].Success();
            }

            for (int i = 1; i < AbiDetailLength; i++)
            {
                if (DSPdata.arrDetail[DeviceID].DSP_Detail_State[i].state != kSTATE.Success &&
                    DSPdata.arrDetail[DeviceID].DSP_Detail_State[i].state != kSTATE.Fail)
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// WIFI_LIST is requested at once and its state set to Request. NAME is set back to Wait
        /// and chkAbility cleared, so the next TickAfterHS resumes discovery and sends
        /// GET_DSP_NAME.
        /// </summary>
        public void GetAbility(kDetail detail)
        {
            if (detail == kDetail.WIFI_LIST)
            {
                ConnDSP.GET_WIFI_SSID_LIST(DeviceID);
                DSPdata.arrDetail[DeviceID].DSP_Detail_State[(byte)detail].Request();

            }
            else if (detail == kDetail.NAME)
            {
                DSPdata.arrDetail[DeviceID].DSP_Detail_State[(byte)detail].Wait();
                chkAbility = false;
            }
        }

        /// <summary>
        /// Performs one discovery step per call. If any detail is still in Send or Request, it only
        /// increments the first Request entry's count and waits. Otherwise, the first detail in
        /// Wait (in index order) gets its request sent.
        /// </summary>
        private void GetAbility()
        {
            bool sendWait = false;

            for (byte detailIDX = 1; detailIDX < AbiDetailLength; detailIDX++)
            {
                if (DSPdata.arrDetail[DeviceID].DSP_Detail_State[detailIDX].state == kSTATE.Send)
                {
                    sendWait = true;
                    break;
                }
                else if (DSPdata.arrDetail[DeviceID].DSP_Detail_State[detailIDX].state == kSTATE.Request)
                {
                    sendWait = true;
                    DSPdata.arrDetail[DeviceID].DSP_Detail_State[detailIDX].INCcount();
                    break;
                }
            }

            if (sendWait)
                return;

            // The loop stops at the first detail in Wait whether or not a request is sent. A Wait
            // detail with no branch below blocks every later detail until its state changes
            // elsewhere.
            for (int i = 1; i < AbiDetailLength; i++)
            {
                if (DSPdata.arrDetail[DeviceID].DSP_Detail_State[i].state == kSTATE.Request)
                {
                    DSPdata.arrDetail[DeviceID].DSP_Detail_State[i].INCcount();
                    return;
                }
                else if (DSPdata.arrDetail[DeviceID].DSP_Detail_State[i].state == kSTATE.Wait)
                {
                    if (i == (byte)kDetail.PORT_ID)
                    {
                        ConnDSP.STATUS_REQ(DeviceID);
                        afterLoader = 0;
                        break;
                    }
                    else if (i == (byte)kDetail.NAME)
                    {
                        ConnDSP.GET_DSP_NAME(DeviceID);
                        afterLoader = 0;
                        break;
                    }
                    else if (i == (byte)kDetail.SCENE) //씬
                    {
                        // A scene load is only started from Standby, so a load already in progress
                        // is not restarted by a later pass.
                        if (SceneLoadState == kSTATE.Standby)
                        {
                            ConnDSP.LoadScene(DeviceID);
                        }
                        afterLoader = 0;
                        break;
                    }
                    else if (i == (byte)kDetail.GPI) //GPI
                    {
                        ConnDSP.GPIO_REQ(DeviceID);
                        afterLoader = 0;
                        break;
                    }
                    else if (i == (byte)kDetail.GPO) //GPO
                    {
                        ConnDSP.GPIO_REQ(DeviceID);
                        afterLoader = 0;
                        break;
                    }
                    else if (i == (byte)kDetail.POWER) //전원
                    {
                        ConnDSP.GET_Battery_config(DeviceID);
                        afterLoader = 0;
                        break;
                    }
                    else if (i == (byte)kDetail.PanelEQ)
                    {
                        ConnDSP.GET_Hardware_Model(DeviceID);
                        afterLoader = 0;
                        break;
                    }
                    else if (i == (byte)kDetail.BLE)
                    {
                        ConnDSP.GetWifiStatus(DeviceID);
                        afterLoader = 0;
                        break;
                    }
                    else if (i == (byte)kDetail.WIFI_LIST)
                    {
                        // WIFI_LIST is deferred until 30 handshakes have passed since the previous
                        // request; until then the step does nothing.
                        if (afterLoader < 30)
                            break;

                        ConnDSP.GET_WIFI_SSID_LIST(DeviceID);
                        // Makes the next TickAfterHS skip its discovery step, which leaves one
                        // extra handshake for the SSID list reply.
                        abilityBreak = true;
                        afterLoader = 0;
                        break;
                    }
                    else if (i == (byte)kDetail.MEMORY)
                    {
                        ConnDSP.GET_DSP_MEMORY(DeviceID);
                        afterLoader = 0;
                        break;
                    }

                    break;
                }
            }

        }

        /// <summary>
        /// Marks the detail as Success and reports it through ConnDSP.DetailRES. A NAME reply also
        /// increments Response.NameRes.
        /// </summary>
        public void ReciveAbility(kDetail det)
        {
            DSPdata.arrDetail[DeviceID].DSP_Detail_State[(byte)det].Success();

            if (det == kDetail.NAME)
                Response.NameRes++;
            ConnDSP.DetailRES(DeviceID, det, kSTATE.Success);

        }

        /// <summary>
        /// Runs once per completed handshake. It does nothing for the device that
        /// DSPtrigger.DeviceIdentity names, or once chkAbility is true. Otherwise it counts
        /// afterLoader up and either sends the next detail request or records that discovery is
        /// complete.
        /// </summary>
        private void TickAfterHS()
        {
            if (DSPtrigger.DeviceIdentity == DeviceID)
                return;
            if (chkAbility == false)
            {
                afterLoader++;
                if (AbilityCheck() == false)
                {
                    if (abilityBreak == true)
                    {
                        abilityBreak = false;
                        return;
                    }
                    GetAbility();
                }
                else
                    chkAbility = true;
            }
        }

        /// <summary>
        /// Periodic tick. It publishes how many level messages arrived since the last tick, then
        /// services whichever transfer is active: packet retries while pktNo is 0 or more, or
        /// otherwise scene-load retries.
        /// </summary>
        public void TickRecive()
        {
            DevLagAVG = 0;
            DevAliveTime++;
            Response.LevelSpeed = Response.RESlevel;
            Response.RESlevel = 0;

            // Retry timing: pktSendWait passes 5 on the sixth tick without a reply, which resends
            // the current packet and counts one failure. The eleventh failure abandons the
            // transfer, so about 66 silent ticks end it.
            if (pktNo >= 0)
            {
                if (isFirmwareUpdate)
                {
                    pktSendWait++;
                    if (pktSendWait > 5)
                    {
                        pktSendWait = 0;
                        // The firmware branch does not resend the last packet, but the failure
                        // count still rises.
                        if (pktNo < pktTotal - 1)
                            tmpCheck = ConnDSP.sendFirmware(FirmwareData, pktNo, UpdateIP);
                        pktFailCount++;
                    }

                    if (pktFailCount > 10)
                        ClearFirmwareUpdate();
                }
                else if (isSendParam)
                {
                    pktSendWait++;
                    if (pktSendWait > 5)
                    {
                        pktSendWait = 0;
                        if (tmpParamPreset == 0)
                            ConnDSP.sendUDPpkt(DeviceID, DataStruct.MsgType.MSG_SCENE_SAVE_REQ, tmpParamData, tmpParamPreset, pktNo);
                        else
                            ConnDSP.sendUDPpkt(DeviceID, DataStruct.MsgType.MSG_PRESET_SAVE_REQ, tmpParamData, tmpParamPreset, pktNo);
                        pktFailCount++;
                    }

                    if (pktFailCount > 10)
                        ClearSendParam();
                }
            }
            else if (SceneLoadCount >= 0)
            {
                // The sequence is resent only after 16 quiet ticks (SceneLoadWait counts up to
                // 16). ReciveScene resets the wait whenever a step is confirmed.
                if (SceneLoadWait > 15)
                {
                    SceneLoadWait = 0;
                    // Completion found here is handled inline rather than through ReciveScene(),
                    // so evnScene is not raised on this path.
                    if (SceneManage.SendSEQ(SceneSEQ) == kSTATE.Success)
                    {
                        SetWorkSuccess();
                        SceneLoadState = kSTATE.Standby;
                        SceneLoadCount = -1;
                        DSPdata.DeviceAr[DeviceID].Response.SceneLoad++;
                        ReciveAbility(kDetail.SCENE);
                    }
                }
                else
                    SceneLoadWait++;
            }
        }

        /// <summary>
        /// Starts a scene load only from Standby or Success. A PC that is not the master requests
        /// all channel data from the master PC and returns, leaving the state Loading. The master
        /// builds the step list, marks the device busy, and enables TickRecive's retry by setting
        /// SceneLoadCount.
        /// </summary>
        public void LoadScene(bool StartSend)
        {
            if (SceneLoadState != kSTATE.Standby && SceneLoadState != kSTATE.Success)
                return;

            SceneLoadState = kSTATE.Loading;

            if (ConnPC.MyPCdata.pcMode != kStruct.PC_MODE.MASTER)
            {
                ConnPC.PC_DEVICE_PARAM_REQ_SEND(new kStruct.tag_module_header(DeviceID, 0, 0), ParamType.ALL_CHANNEL_DATA);
                return;
            }
            SceneSEQ = new SceneManage.LoadSceneSEQ[0];
            SceneSEQ = SceneManage.CreateSEQ(DeviceID, true);

            SceneLoadCount = SceneSEQ.Length;
            DSPdata.arrDevice[DeviceID].Busy = EbusyType.SceneLoad;

            // When StartSend is false, the first send comes from TickRecive after its wait has
            // elapsed.
            if (StartSend)
                SceneLoadState = SceneManage.SendSEQ(SceneSEQ);
        }

        /// <summary>
        /// Marks the first step that matches both the type and the channel as done, then lets
        /// SendSEQ continue with the rest. When SendSEQ reports Success, the load is finalized
        /// before the state is returned.
        /// </summary>
        public kSTATE ReciveScene(int chindex , ParamType type)
        {
            SceneLoadWait = 0;

            for (int i = 0; i < SceneSEQ.Length; i++)
            {
                if (SceneSEQ[i].LoadType == type && SceneSEQ[i].Channel == chindex)
                {
                    SceneSEQ[i].SEQstate = kSTATE.Success;
                    break;
                }
            }

            var GetState = SceneManage.SendSEQ(SceneSEQ);

            if (GetState == kSTATE.Success)
                ReciveScene();
            
            return GetState;
        }

        /// <summary>
        /// Ends a scene load. SceneLoadCount -1 stops TickRecive's retries. The scene load and name
        /// counters are bumped, busy is cleared, the SCENE detail is reported done, and evnScene is
        /// raised.
        /// </summary>
        public void ReciveScene()
        {
            SceneLoadCount = -1;
            SceneLoadWait = 0;
            DSPdata.DeviceAr[DeviceID].Response.SceneLoad++;
            DSPdata.DeviceAr[DeviceID].Response.NameRes++;
            DSPdata.DeviceAr[DeviceID].SetWorkSuccess();
            ReciveAbility(kDetail.SCENE);

            SceneLoadState = kSTATE.Success;
            if (evnScene != null)
                evnScene(kSTATE.Success, DeviceID);

        }

        /// <summary>
        /// Copies as many bytes as the model has GPI inputs. data must hold at least that many, or
        /// Array.Copy throws.
        /// </summary>
        public void GPIset(byte[] data)
        {
            var GPIoinfomation = DSPdata.arrDevice[DeviceID].ModelData.GPI;
            Array.Copy(data, DSPdata.arrDevice[DeviceID].GPI, GPIoinfomation);

            Response.GPIdata++;

        }

        /// <summary>
        /// Copies as many bytes as the model has GPO outputs; data must hold at least that many.
        /// </summary>
        public void GPOset(byte[] data)
        {
            var GPOoinfomation = DSPdata.arrDevice[DeviceID].ModelData.GPO;
            Array.Copy(data, DSPdata.arrDevice[DeviceID].GPO, GPOoinfomation);

            Response.GPOdata++;
        }

        /// <summary>
        /// Copies the smallest of data.Length, DataSize and 1024 bytes. For example, 1500 bytes of
        /// data with DataSize 1200 copies 1024.
        /// </summary>
        public void ReciveMemory(byte[] data, uint DataSize)
        {
            var size_memory = data.Length;

            if (DataSize < size_memory)
                size_memory = (int)DataSize;

            if (size_memory > devMemory.Length)
                size_memory = devMemory.Length;

            Array.Copy(data, devMemory, size_memory);
        }

        /// <summary>
        /// Loads the locally stored firmware list for this model.
        /// </summary>
        public void FirmwareInitial()
        {
            DeviceFirmwareList = ManageFirmware.GetLocalFirmwareByModel(ModelID).ToArray();
        }

        /// <summary>
        /// Looks up the list entry with a matching id, returns an empty array when that entry's id
        /// is negative, and otherwise reads the binary from FirmwareRepo.
        /// </summary>
        public byte[] getFirmwareData(int FwID)
        {
            var Firm_ListData = Array.Find(DeviceFirmwareList, x => x.id == FwID);

            if (Firm_ListData.id < 0)
                return new byte[0];

            return FirmwareRepo.GetBinary(ModelID, FwID);
        }

        /// <summary>
        /// Starts an update only when the list entry exists and the stored binary is non-empty and
        /// exactly DataSize bytes long; otherwise it returns silently. MasterStatus decides whether
        /// the progress bar is driven.
        /// </summary>
        public void cmdUpdateFirmware(int ListIDX, int FwID, bool MasterStatus)
        {
            var Firm_ListData = Array.Find(DeviceFirmwareList, x => x.id == FwID);
            var FWdataArray = FirmwareRepo.GetBinary(ModelID, FwID);

            if (Firm_ListData.id < 0)
                return;
            if (FWdataArray.Length != Firm_ListData.DataSize)
                return;
            if (Firm_ListData.DataSize == 0)
                return;

            EnableMasterStatus = MasterStatus;

            UpdateFW(FWdataArray, Firm_ListData.DataSize);
        }

        /// <summary>
        /// Copies the image into FirmwareData and asks the device to enter boot mode. Packets are
        /// only sent once RESbootMode confirms boot mode.
        /// </summary>
        public void UpdateFW(byte[] FWdata, int DataSize)
        {
            if (EnableMasterStatus == true)
                kStruct.ProcBar.Detail = "Starting Bootmode";

            DSPdata.arrDevice[DeviceID].dev_Mode = kStruct.DEV_MODE.BOOT_MODE;

            UpdateIP = DSPdata.arrDevice[DeviceID].devIPstring;
            pktNo = 0;
            pktFailCount = 0;
            pktSendWait = 0;
            UpdateProgress = 0;
            isFirmwareUpdate = true;
            DeviceState = kSTATE.BootMode;
            Array.Resize(ref FirmwareData, DataSize);
            Array.Copy(FWdata, FirmwareData, DataSize);
            ConnDSP.StartBootMode(UpdateIP);
        }

        public void RESHandshakeBootMode()
        {

        }

        /// <summary>
        /// Runs when the device reports boot mode. It sends packet 0 and takes pktTotal from the
        /// returned message, so the packet count is fixed by ConnDSP.sendFirmware.
        /// </summary>
        public void RESbootMode()
        {
            if (EnableMasterStatus == true)
                kStruct.ProcBar.Detail = "Sending Firmware";

            DSPdata.arrDevice[DeviceID].dev_Mode = kStruct.DEV_MODE.UPDATETING;
            pktNo = 0;
            pktFailCount = 0;
            pktSendWait = 0;
            isFirmwareUpdate = true;
            DeviceState = kSTATE.Updateing;
            tmpCheck = ConnDSP.sendFirmware(FirmwareData, pktNo, UpdateIP);
            pktTotal = tmpCheck.pkt_total_num;

            if (EnableMasterStatus == true)
            {
                kStruct.ProcBar.SetTabNumber(pktTotal - 1);
                kStruct.ProcBar.DetailSUB1 = $"Packet {pktNo + 1}/{pktTotal}";
            }

            UpdateProgress = TConvert.percent(pktNo, pktTotal, 0);
        }

        /// <summary>
        /// Handles one packet acknowledgement. The device's packet number is adopted; a nonzero
        /// status with echoed bytes that match the bytes sent advances to the next packet, and
        /// anything else counts a failure. The resulting packet is then sent. With pktTotal 10, a
        /// matching ack for packet 3 sends packet 4; a mismatch sends packet 3 again.
        /// </summary>
        public void RESfirmwareData(int pkt_no, int pkt_total, byte RESstatus, byte[] data, ushort Datalen)
        {
            pktSendWait = 0;
            pktNo = pkt_no;
            if (EnableMasterStatus == true)
                kStruct.ProcBar.DetailSUB1 = $"Packet {pktNo + 1}/{pktTotal}";

            UpdateProgress = TConvert.percent(pktNo, pktTotal, 0);

            // An ack for the last packet sends nothing more; RESfirmwareSuccess ends the update.
            if (pktNo == pktTotal - 1)
                return;

            if (RESstatus == 0)
                pktFailCount++;
            else
            {
                // The comparison only runs when both buffers exist and hold at least Datalen
                // bytes; otherwise the packet counts as a failure.
                bool isTrue = tmpCheck.data != null && data != null &&
                              Datalen <= tmpCheck.data.Length && Datalen <= data.Length;
                for (int i = 0; isTrue && i < Datalen; i++)
                {
                    if (tmpCheck.data[i] != data[i])
                    {
                        isTrue = false;
                        break;
                    }
                }

                if (isTrue)
                {
                    pktNo++;
                    pktFailCount = 0;
                }
                else
                    pktFailCount++;
            }

            if (EnableMasterStatus == true)
                kStruct.ProcBar.INCtab();

            tmpCheck = ConnDSP.sendFirmware(FirmwareData, pktNo, UpdateIP);
        }

        /// <summary>
        /// A nonzero result sets progress to 100 and releases the image buffer. In every case the
        /// device is marked as rebooting and the update state is cleared.
        /// </summary>
        public void RESfirmwareSuccess(byte Data)
        {
            if (Data != 0)
            {
                UpdateProgress = 100;
                FirmwareData = new byte[0];
            }
            DSPdata.arrDevice[DeviceID].dev_Mode = kStruct.DEV_MODE.REBOOT;
            ClearFirmwareUpdate();
        }

        /// <summary>
        /// pktNo -1 stops TickRecive's firmware retries.
        /// </summary>
        private void ClearFirmwareUpdate()
        {
            DeviceState = kSTATE.Standby;
            pktNo = -1;
            isFirmwareUpdate = false;

            if (EnableMasterStatus == true)
                kStruct.ProcBar.Finish();

        }

        /// <summary>
        /// Returns the version of the first entry with a matching id, or the text "No DATA" when
        /// none matches.
        /// </summary>
        public string GETfwVersion(int fwID)
        {
            for (int i = 0; i < DeviceFirmwareList.Length; i++)
            {
                if (DeviceFirmwareList[i].id == fwID)
                {
                    return DeviceFirmwareList[i].FirmwareVer.ToString();
                }

            }
            return "No DATA";
        }

        /// <summary>
        /// Builds a msg_Channel header followed by the channel payload and sends them as one block.
        /// Only GEQ_80BAND on INPUT or OUTPUT and FIR on OUTPUT produce a payload; any other
        /// combination returns without sending.
        /// </summary>
        public async Task ChannelDataSendAsync(IOside side, int chindex, DataStruct.tag_Channel_Data_type typ, bool setProcBar)
        {
            try
            {
                byte[] sendDataArray = new byte[0];

                if (typ == DataStruct.tag_Channel_Data_type.GEQ_80BAND)
                {
                    if (side == IOside.INPUT)
                        sendDataArray = TConvert.StructToBytes(DSPdata.arrDetail[DeviceID].Input_GEQ[chindex]);
                    else if (side == IOside.OUTPUT)
                        sendDataArray = TConvert.StructToBytes(DSPdata.arrDetail[DeviceID].Output_GEQ[chindex]);
                }
                else if (typ == DataStruct.tag_Channel_Data_type.FIR)
                {
                    if (side == IOside.OUTPUT)
                    {
                        // The copy loop runs over the new tag_fir's own coefficient count, so the
                        // stored output FIR must hold at least that many coefficients.
                        var fir = new tag_fir(0);
                        for (int i = 0; i < fir.fir_coefs.Length; i++)
                        {
                            fir.fir_coefs[i] = DSPdata.arrFIRdata[DeviceID].OutputFIRdata[chindex].fir_coefs[i];
                        }
                        sendDataArray = TConvert.StructToBytes(fir);
                    }
                }
                if (sendDataArray.Length == 0)
                    return;

                // The channel index is cast to a byte, so only indexes 0 to 255 are kept as given.
                msg_Channel msg = new()
                {
                    IO_type = side,
                    Channel_num = (byte)chindex,
                    DataType = typ,
                    DataSize = sendDataArray.Length
                };

                byte[] msgArray = TConvert.StructToBytes(msg);
                byte[] sendArray = new byte[msgArray.Length + sendDataArray.Length];

                Array.Copy(msgArray, sendArray, msgArray.Length);
                Array.Copy(sendDataArray, 0, sendArray, msgArray.Length, sendDataArray.Length);

                // FIR blocks use the 1024-byte frame sender, and every other type uses the
                // 256-byte one.
                if (typ == DataStruct.tag_Channel_Data_type.FIR)
                    await SendUDPwait_L(DataStruct.MsgType.MSG_CHANNEL_DATA_SAVE_REQ, sendArray, setProcBar);
                else
                    await SendUDPwait(DataStruct.MsgType.MSG_CHANNEL_DATA_SAVE_REQ, sendArray, setProcBar);

                if (setProcBar)
                    kStruct.ProcBar.Finish();
            }
            catch (Exception)
            {
                // Rethrows the original exception unchanged, so an awaiting caller sees the same
                // error and stack.
                throw;
            }
            
        }

        /// <summary>
        /// Same block as ChannelDataSendAsync, but returns void, so callers cannot await
        /// completion. The progress bar is always driven during sending; setProcBar only controls
        /// the final Finish.
        /// </summary>
        public async void ChannelDataSend(IOside side, int chindex, DataStruct.tag_Channel_Data_type typ, bool setProcBar = false)
        {
            byte[] sendDataArray = new byte[0];

            if (typ == DataStruct.tag_Channel_Data_type.GEQ_80BAND)
            {
                if (side == IOside.INPUT)
                    sendDataArray = TConvert.StructToBytes(DSPdata.arrDetail[DeviceID].Input_GEQ[chindex]);
                else if (side == IOside.OUTPUT)
                    sendDataArray = TConvert.StructToBytes(DSPdata.arrDetail[DeviceID].Output_GEQ[chindex]);
            }
            else if (typ == DataStruct.tag_Channel_Data_type.FIR)
            {
                if (side == IOside.OUTPUT)
                {
                    var fir = new tag_fir(0);
                    for (int i = 0; i < fir.fir_coefs.Length; i++)
                    {
                        fir.fir_coefs[i] = DSPdata.arrFIRdata[DeviceID].OutputFIRdata[chindex].fir_coefs[i];
                    }
                    sendDataArray = TConvert.StructToBytes(fir);
                }
            }

            if (sendDataArray.Length == 0)
                return;

            msg_Channel msg = new()
            {
                IO_type = side,
                Channel_num = (byte)chindex,
                DataType = typ,
                DataSize = sendDataArray.Length
            };

            byte[] msgArray = TConvert.StructToBytes(msg);
            byte[] sendArray = new byte[msgArray.Length + sendDataArray.Length];

            Array.Copy(msgArray, sendArray, msgArray.Length);
            Array.Copy(sendDataArray, 0, sendArray, msgArray.Length, sendDataArray.Length);

            if (typ == DataStruct.tag_Channel_Data_type.FIR)
                await SendUDPwait_L(DataStruct.MsgType.MSG_CHANNEL_DATA_SAVE_REQ, sendArray, true);
            else
                await SendUDPwait(DataStruct.MsgType.MSG_CHANNEL_DATA_SAVE_REQ, sendArray, true);

            if (setProcBar)
                kStruct.ProcBar.Finish();
        }

        /// <summary>
        /// Called for each reply from the device. It records the gap since the previous reply, and
        /// stores the reply type where a waiting sender or a ReturnMSG_Wait watcher can see it.
        /// </summary>
        public void ReturnUDP(DataStruct.MsgType msg)
        {
            DevLag = (int)(kStruct.LoopCount - UDPlag);

            if (DevLag > DevLagAVG)
                DevLagAVG = DevLag;

            UDPlag = kStruct.LoopCount;

            // The type is only recorded while a send loop is waiting, so replies that arrive
            // between sends leave RetMSG alone.
            if (WaitMSG != DataStruct.MsgType.MSG_NON)
                RetMSG = msg;

            if (ReturnMSG_Wait == msg)
                ReturnMSG = msg;
        }

        /// <summary>
        /// Splits the data into 256-byte packets. Each packet waits until ReturnUDP records the
        /// reply type (the request type plus one) or until DataWaitTime loop ticks pass; on timeout
        /// it moves to the next packet without resending. It returns the total number of ticks
        /// spent waiting on replies.
        /// </summary>
        private async Task<int> SendUDPwait(MsgType msg_type, byte[] data, bool procBar)
        {
            UDPdata = data;
            int WaitCount = 0; //debug

            int DataLength = UDPdata.Length;
            MsgType TargetRetMSG = msg_type + 1;

            // pkt_total_num is the rounded-up packet count. For example, 600 bytes gives (600 +
            // 255) / 256 = 3 packets.
            Msg msg = new()
            {
                data = new byte[256],
                magic = 23205,
                pkt_total_num = (ushort)((DataLength + 256 - 1) / 256),
                msg_type = (byte)msg_type,
                preset_no = UDPpreset
            };

            UDPtotalPkt = msg.pkt_total_num;

            if (procBar)
                kStruct.ProcBar.SetTabNumber(msg.pkt_total_num);

            for (byte pkt = 0; pkt < msg.pkt_total_num; pkt++)
            {
                if (procBar) kStruct.ProcBar.INCtab();
                UDPpktNo = pkt;

                // The last packet carries the remainder. For 600 bytes the lengths are 256, 256
                // and 600 - 512 = 88.
                if (pkt == msg.pkt_total_num - 1)
                    msg.data_len = (ushort)(DataLength - (pkt * 256));
                else
                    msg.data_len = 256;

                msg.pkt_no = pkt;
                memcpy(UDPdata, 256 * pkt, msg.data, 0, msg.data_len);

                // The expected reply is set and RetMSG cleared before sending, so a reply handled
                // right after the send is matched, and a reply left over from an earlier packet is
                // not.
                WaitMSG = TargetRetMSG;
                RetMSG = MsgType.MSG_NON;
                ConnDSP.DirectSendUDP(msg, DSPdata.arrDevice[DeviceID].devIPstring);

                int WaitTimeCount = 0;
                long tmpLoopCount = kStruct.LoopCount;
                while (kStruct.LoopCount - tmpLoopCount < kStruct.DataWaitTime)
                {
                    if (RetMSG == WaitMSG)
                    {
                        WaitTimeCount = (int)(kStruct.LoopCount - tmpLoopCount);
                        WaitCount += WaitTimeCount;
                        break;
                    }
                    // Waits for ReturnUDP with one-millisecond delays; the timeout is measured in
                    // LoopCount ticks, not milliseconds.
                    await Task.Delay(1);
                }
            }

            WaitMSG = MsgType.MSG_NON;
            UDPpktNo = -1;
            return WaitCount;
        }

        /// <summary>
        /// The 1024-byte version of SendUDPwait. For example, 4100 bytes becomes five packets, the
        /// last carrying 4 bytes. Each acknowledged packet also refreshes AliveCount.
        /// </summary>
        private async Task<int> SendUDPwait_L(MsgType msg_type, byte[] data, bool procBar)
        {
            UDPdata = data;
            int WaitCount = 0;//debug

            int DataLength = UDPdata.Length;
            MsgType TargetRetMSG = msg_type + 1;

            Msg_l msg = new()
            {
                data = new byte[1024],
                magic = 23207,
                pkt_total_num = (ushort)((DataLength + 1024 - 1) / 1024),
                msg_type = (byte)msg_type,
                preset_no = UDPpreset
            };

            UDPtotalPkt = msg.pkt_total_num;

            // The progress bar is sized at twice the packet count, but it advances only once per
            // packet.
            if (procBar)
                kStruct.ProcBar.SetTabNumber(msg.pkt_total_num * 2);

            for (byte pkt = 0; pkt < msg.pkt_total_num; pkt++)
            {
                // The progress bar is advanced here even when procBar is false.
                kStruct.ProcBar.INCtab();
                UDPpktNo = pkt;

                if (pkt == msg.pkt_total_num - 1)
                    msg.data_len = (ushort)(DataLength - (pkt * 1024));
                else
                    msg.data_len = 1024;

                msg.pkt_no = pkt;
                memcpy(UDPdata, 1024 * pkt, msg.data, 0, msg.data_len);

                WaitMSG = TargetRetMSG;
                RetMSG = MsgType.MSG_NON;
                int WaitTimeCount = 0;

                long tmpLoopCount = kStruct.LoopCount;
                ConnDSP.DirectSendUDP(msg, DSPdata.arrDevice[DeviceID].devIPstring);
                while (kStruct.LoopCount - tmpLoopCount < kStruct.DataWaitTime)
                {
                    if (RetMSG == WaitMSG)
                    {
                        WaitTimeCount = (int)(kStruct.LoopCount - tmpLoopCount);
                        WaitCount += WaitTimeCount;
                        DSPdata.arrDevice[DeviceID].AliveCount = 1;
                        break;
                    }
                    await Task.Delay(1);
                }
            }

            WaitMSG = MsgType.MSG_NON;
            UDPpktNo = -1;
            return WaitCount;
        }
    }
}
