/*
 * Turns replies from DSP devices into updates of the shared device tables in DSPdata (arrDevice,
 * DeviceAr, arrDetail, arrFIRdata) and, when a device was asked to feed a group, of the group
 * copies in ManageGroup. DeviceRES is the entry point. It branches first on the type byte in bands
 * of ten, then on the message type, decodes the payload with TConvert.BytesToStuct, and hands the
 * search, connect, DBID, config, status and channel-data replies to private helpers. A search
 * reply passes through CheckSearchRES, DEV_SEARCH_RES and DSPdeviceReciveSearch into
 * DrawDeviceList, which either refreshes a device already known by its MAC or appends a new one
 * and rebuilds the IP-ordered index with ArrDeviceByIP. Results are signalled by setting shared
 * fields such as CtrRES, DSPres, intRES and CreateDeviceModule, and by raising per-device response
 * counters and DSP_Detail_State flags.
 */
using static SyvoRio.lib.kStruct;
using System;
using System.Net;
using System.Threading.Tasks;

namespace SyvoRio.lib
{
    /**
    * DSP Data Recive manager
    */
    public class DSPreciver : ConnDSP
    {
        /***
         * DSP data update
         * @param recive_dev device struct data
         * @param MACdev device text string
         * @param IPdev device text string
         * @param MAC true=MAC confirm
         * @returns DevID
         */
        public static int DrawDeviceList(DataStruct.tag_dev recive_Dev, string MACdev, string IPdev, bool MAC)
        {
            // isNewDevice stays true unless a stored MAC matches. tmpID is only returned when a
            // device is appended; a refresh returns -1 directly from inside the loop.
            bool isNewDevice = true;
            int dev_count = 0;
            int tmpID = -1;

            // A single pass both counts occupied slots and looks for the MAC. Because a match
            // returns at once, the count only matters when no slot matches. Then it is the number
            // of slots holding a non-empty MAC, and it becomes the new device's index: with three
            // such slots, the new device goes to index 3 and the arrays grow to length 4.
            for (int i = 0; i < DSPdata.arrDevice.Length; i++)
            {
                // Slots whose MAC string is null or empty are not counted, so dev_count is the
                // number of named devices and not the array length.
                if (DSPdata.arrDevice[i].devMACstring != null && DSPdata.arrDevice[i].devMACstring != "") dev_count++;
                // Devices are matched by MAC string only. Name, IP and detail are overwritten on
                // every reply, so a device that comes back with a new IP keeps its slot and index.
                if (MACdev == DSPdata.arrDevice[i].devMACstring)
                {

                    isNewDevice = false;
                    tmpID = i;
                    DSPdata.arrDevice[i].DeviceDetail = recive_Dev;
                    DSPdata.arrDevice[i].devName = kStruct.trimChartoString(recive_Dev.deviceName);
                    DSPdata.arrDevice[i].devIPstring = IPdev;
                    Device_Model MODEL = DSPdata.GETmodelData(recive_Dev.modelID);
                    DSPdata.arrDevice[i].ModelData = MODEL;

                    // A device that was rebooting or connected drops back to DIS_CONNETC, so a
                    // fresh connect reply (see DEV_CONN_RES) is needed to mark it CONNECTED again.
                    // Any other mode, for example BOOT_MODE or LOCKED, is left as it was.
                    if (DSPdata.arrDevice[i].dev_Mode == DEV_MODE.REBOOT)
                    {
                        DSPdata.arrDevice[i].dev_Mode = DEV_MODE.DIS_CONNETC;
                    }
                    else if (DSPdata.arrDevice[i].dev_Mode == DEV_MODE.CONNECTED)
                    {
                        DSPdata.arrDevice[i].dev_Mode = DEV_MODE.DIS_CONNETC;
                    }

                    // The device has just answered, so its pending work is marked successful and
                    // its alive counter is reset to zero.
                    DSPdata.DeviceAr[i].SetWorkSuccess();
                    DSPdata.arrDevice[i].AliveCount = 0;
                    // MACpass records the DSPdata.CheckDeviceMAC result that DEV_SEARCH_RES passed
                    // in as MAC.
                    if (MAC) DSPdata.arrDetail[i].MACpass = kSTATE.CTrue;
                    else DSPdata.arrDetail[i].MACpass = kSTATE.CFalse;

                    // Only a PC in MASTER mode sends the alive handshake. Other PCs only update
                    // their tables.
                    if (ConnPC.MyPCdata.pcMode == PC_MODE.MASTER) DSPtrigger.SendAliveHandShake(i);
                    DSPdata.DeviceAr[i].Response.RESdetail++;
                    // -1 tells DSPdeviceReciveSearch that no device was created, which makes it
                    // reopen the CreateDeviceModule gate.
                    return -1;
                }
            }
            if (isNewDevice)
            {
                // The three parallel arrays are resized to the same length so that index dev_count
                // is valid in each. Array.Resize keeps the existing elements, and the new last
                // slot starts at its default value until it is filled below.
                Array.Resize(ref DSPdata.arrDevice, dev_count + 1);
                Array.Resize(ref DSPdata.DeviceAr, dev_count + 1);
                Array.Resize(ref DSPdata.arrDetail, dev_count + 1);

                byte tmpModelID = recive_Dev.modelID;
                Device_Model MODEL = DSPdata.GETmodelData(tmpModelID);

                // The new device record is built from the model id, given devID equal to its array
                // index, and filled with default parameters, levels and model data before anything
                // reads it.
                DSPdata.arrDevice[dev_count] = new kStruct.tag_Device(tmpModelID);
                DSPdata.arrDevice[dev_count].devID = dev_count;
                DSPdata.arrDevice[dev_count].devName = kStruct.trimChartoString(recive_Dev.deviceName);
                DSPdata.arrDevice[dev_count].DeviceDetail = recive_Dev;
                DSPdata.arrDevice[dev_count].devMACstring = MACdev;
                DSPdata.arrDevice[dev_count].devIPstring = IPdev;
                DSPdata.arrDevice[dev_count].Parameter = new DataStruct.tag_parameters(1);
                DSPdata.arrDevice[dev_count].Level = new DataStruct.tag_level(4, 4);
                DSPdata.arrDevice[dev_count].GroupDataSync = false;
                DSPdata.arrDevice[dev_count].ModelData = MODEL;
                // A new device starts as DIS_CONNETC and moves to CONNECTED only when a connect
                // reply arrives in DEV_CONN_RES.
                DSPdata.arrDevice[dev_count].dev_Mode = DEV_MODE.DIS_CONNETC;
                // checksum comes from kStruct.rndnumm(256). The handshake reply later uses it as
                // the key to decode dsp_unique into DSPsn, and DBID_RES_Check skips any device
                // whose checksum length is not 256.
                DSPdata.arrDevice[dev_count].checksum = kStruct.rndnumm(256);

                // Input slots normally follow Input_DSP. A matrix model that reports zero DSP
                // inputs gets as many input slots as outputs: with Matrix 1, Input_DSP 0 and
                // Output_DSP 8, input entries 0 to 7 are created.
                byte inputCOUNT = MODEL.Input_DSP;
                if (MODEL.Matrix == 1 && MODEL.Input_DSP == 0) inputCOUNT = MODEL.Output_DSP;
                for (int i = 0; i < inputCOUNT; i++)
                {
                    DSPdata.arrDevice[dev_count].InputData[i] = new DataStruct.tag_new_input(1);
                }
                for (int i = 0; i < MODEL.Output_DSP; i++)
                {
                    DSPdata.arrDevice[dev_count].OutputData[i] = new DataStruct.tag_new_output(1);
                }

                // DeviceAr holds the runtime DSPdevice object and arrDetail holds the detail
                // record. Both are created at the same index as arrDevice, and DevieID stores that
                // index as a byte.
                DSPdata.DeviceAr[dev_count] = new DSPdevice(dev_count, recive_Dev);
                DSPdata.arrDetail[dev_count] = new kStruct.tag_Device_Detail(0);
                DSPdata.arrDetail[dev_count].DevieID = (byte)dev_count;
                if (MAC) DSPdata.arrDetail[dev_count].MACpass = kSTATE.CTrue;
                else DSPdata.arrDetail[dev_count].MACpass = kSTATE.CFalse;

                tmpID = dev_count;
                // The calling thread is blocked for 200 ms before the master sends the first
                // handshake to the new device.
                System.Threading.Thread.Sleep(200);
                if (ConnPC.MyPCdata.pcMode == PC_MODE.MASTER) DSPtrigger.SendAliveHandShake(dev_count);
                // dev_count is raised only after every array slot at the old value is filled. It
                // is then published as DSPdata.devCount, which ArrDeviceByIP reads, so these steps
                // must stay in this order.
                dev_count++;
                DSPdata.devCount = dev_count;
                // The IP ordering is rebuilt after each addition, so arrDeviceArrange always
                // covers devCount devices.
                ArrDeviceByIP();
                // Adding a device clears DSPtrigger.AlldeviceSceneSuccess.
                DSPtrigger.AlldeviceSceneSuccess = false;
            }

            // Returns the new device's index, which is zero or more; DSPdeviceReciveSearch takes
            // that as a signal to report DEVICE_CREATED.
            return tmpID;
        }

        /// <summary>
        /// Builds DSPdata.arrDeviceArrange as a list of device indices ordered by the last byte of
        /// each device's IP. For last bytes {30, 12, 20} the result is {1, 2, 0}. Array.Sort is not
        /// stable, so devices with the same last byte on different subnets may come out in either
        /// order.
        /// </summary>
        public static void ArrDeviceByIP()
        {
            // Reads devCount and not the array length, so it must run after devCount is updated.
            int num = DSPdata.devCount;
            byte[] tmpArr = new byte[num];
            DSPdata.arrDeviceArrange = new int[num];

            for (int i = 0; i < num; i++)
            {
                // Only the fourth byte of ipaddr is used as the sort key. DeviceRES fills ipaddr
                // from the packet's source address before a device is stored.
                tmpArr[i] = DSPdata.arrDevice[i].DeviceDetail.ipaddr[3];
                DSPdata.arrDeviceArrange[i] = i;
            }

            // key 배열과 value 배열을 동시에 정렬
            Array.Sort(tmpArr, DSPdata.arrDeviceArrange);
        }

        /// <summary>
        /// Guards every index taken from a device payload. It returns false for a null array, a
        /// negative index, or an index at or past the array length.
        /// </summary>
        private static bool InRange(Array arr, int index)
        {
            return arr != null && index >= 0 && index < arr.Length;
        }

        /// <summary>
        /// A search reply is handled only when every check passes: this PC is in MASTER mode; the
        /// case where kStruct.dataRDY is false while ConnServer.CheckSearchRDY() returns true does
        /// not apply; CreateDeviceModule is set; and the progress bar is not Waiting.
        /// </summary>
        private static bool CheckSearchRES()
        {
            if (ConnPC.MyPCdata.pcMode != PC_MODE.MASTER) return false;
            if (!kStruct.dataRDY && ConnServer.CheckSearchRDY()) return false;
            // CreateDeviceModule is a one-at-a-time gate. DEV_SEARCH_RES clears it, and every path
            // after that either sets it again or hands the new device on with DEVICE_CREATED.
            if (!CreateDeviceModule) return false;
            if (kStruct.ProcBar.State == ProcessState.Waiting) return false;
            return true;
        }

        private static void DEV_SEARCH_RES(string ReciveIPstring, string ReciveMACstring, DataStruct.tag_dev tmpDEV)
        {
            // The gate is closed first, so further search replies are dropped until this one is
            // resolved. Each early return below sets the gate again before leaving.
            CreateDeviceModule = false;
            bool devMACcheck = DSPdata.CheckDeviceMAC(ReciveMACstring);
            // In DSP and DSPICO software, a device whose IP is outside the PC's network group
            // (ManageNetwork.CheckIpGroup) is not listed. A config request is sent to its MAC and
            // then without a MAC argument. When the device answers with MSG_DEV_CONFIG_RES,
            // DeviceRES sends it a new search request.
            if (kStruct.SWtype == SoftwareType.DSP || kStruct.SWtype == SoftwareType.DSPICO)
            {
                if (!ManageNetwork.CheckIpGroup(tmpDEV.ipaddr))
                {
                    sendUDP(DataStruct.MsgType.MSG_DEV_CONFIG_REQ, tmpDEV.mac);
                    sendUDP(DataStruct.MsgType.MSG_DEV_CONFIG_REQ);
                    CreateDeviceModule = true;
                    return;
                }
            }

            // A MAC that CheckDeviceMAC rejects is still listed only when kStruct.VUrateRDY is 24
            // or the model id is 104. Otherwise the reply is dropped and the gate is set again.
            if (!devMACcheck)
            {
                if (kStruct.VUrateRDY != 24 && tmpDEV.modelID != 104)
                {
                    CreateDeviceModule = true;
                    return;
                }
            }

            // The MAC check result is passed on so that DrawDeviceList can record it as MACpass.
            DSPdeviceReciveSearch(tmpDEV, ReciveMACstring, ReciveIPstring, devMACcheck);
        }

        private static void DSPdeviceReciveSearch(DataStruct.tag_dev tmpDEV, string ReciveMACstring, string ReciveIPstring, bool devMACcheck)
        {
            // DrawDeviceList returns -1 when it refreshed a known device and the new index when it
            // appended one.
            int newDEVid = DSPreciver.DrawDeviceList(tmpDEV, ReciveMACstring, ReciveIPstring, devMACcheck);

            // Group membership is reset and the device list is saved to the server after every
            // accepted search reply, whether or not a device was added.
            ManageGroup.GroupMemberReset();
            ConnServer.SaveDSPtoServer();

            // A new device is handed on to the screen, which makes its tile and meter and then
            // sets CreateDeviceModule again.
            if (newDEVid < 0) CreateDeviceModule = true;
            else CtrRES = Ctr_Responce.DEVICE_CREATED;
        }

        /// <summary>
        /// resHeader is the preset_no byte of the reply. 0xBE puts the device into BOOT_MODE.
        /// Otherwise, a device in DIS_CONNETC or in mode 0 is promoted to CONNECTED. A device
        /// already past that whose DBID is still Wait gets a DBID request sent to its IP.
        /// </summary>
        private static void DEV_CONN_RES(int devID, byte resHeader, byte[] data)
        {
            if (resHeader == 0xBE)
            {
                DSPdata.arrDevice[devID].dev_Mode = DEV_MODE.BOOT_MODE;
            }
            else if (DSPdata.arrDevice[devID].dev_Mode == DEV_MODE.DIS_CONNETC || (byte)DSPdata.arrDevice[devID].dev_Mode == 0)
            {
                DSPdata.arrDevice[devID].dev_Mode = DEV_MODE.CONNECTED;
            }
            else if (DSPdata.DeviceAr[devID].DBID == kSTATE.Wait)
            {
                ConnDSP.GET_DSP_DBID(DSPdata.arrDevice[devID].devIPstring);
            }

            // Checked after the promotion above, so the first connect reply that promotes a device
            // also resets its alive state, runs the ability check and looks up its group in the
            // same call.
            if (DSPdata.arrDevice[devID].dev_Mode == DEV_MODE.CONNECTED)
            {
                ManageDSP.DSPaliveReset(devID);
                // AbilityCheck runs only when the payload is non-empty. The group lookup and
                // DeviceTagDEVUpdate run either way.
                if (data.Length != 0)
                {
                    DSPdata.DeviceAr[devID].AbilityCheck(data);
                }
                DSPdata.DeviceAr[devID].GroupCheck = ManageGroup.SearchGroupFromMAC(DSPdata.arrDevice[devID].devMACstring);
            }

            DSPdata.DeviceAr[devID].DeviceTagDEVUpdate();
        }

        /// <summary>
        /// Confirms a DBID reply. The first 16 bytes of resData are decoded with kStruct.dbIDKEY
        /// and compared with DSPsn, which the handshake decoded earlier. resData must hold at least
        /// 16 bytes, or Array.Copy throws.
        /// </summary>
        private static void DBID_RES_Check(int devID, byte[] resData)
        {
            // Devices whose checksum is not exactly 256 long are skipped with no state change.
            if (DSPdata.arrDevice[devID].checksum.Length != 256)
            {
                return;
            }

            byte[] tmpARR = new byte[16];
            System.Array.Copy(resData, tmpARR, 16);
            string dsp_id = kStruct.deCodeString(kStruct.dbIDKEY, tmpARR);

            // The mismatch count is tested before it is raised. The first eleven mismatches raise
            // it from 0 to 11, and the twelfth finds it above 10 and sets LOCKED. Each later
            // mismatch keeps the device locked and keeps counting.
            if (DSPdata.arrDevice[devID].DSPsn != dsp_id)
            {
                if (DSPdata.arrDevice[devID].DBidFalseCount > 10)
                {
                    DSPdata.arrDevice[devID].dev_Mode = DEV_MODE.LOCKED;
                }
                DSPdata.arrDevice[devID].DBidFalseCount++;
                return;
            }

            // A match clears the mismatch count, marks the DBID as Success and then applies any
            // stored online configuration.
            DSPdata.arrDevice[devID].DBidFalseCount = 0;
            DSPdata.DeviceAr[devID].DBID = kSTATE.Success;

            OnlineCFGcheck(devID);
        }

        /// <summary>
        /// Runs at most once per device while OnlineConfig is 0. For models with a panel LED, or
        /// with an enabled submodel that is not shown, it pulls the stored online config by MAC and
        /// DSPsn and pushes its LED colour and submodel to the device. All other models are simply
        /// marked done.
        /// </summary>
        private static void OnlineCFGcheck(int devID)
        {
            if (DSPdata.arrDevice[devID].OnlineConfig == 0)
            {
                if (DSPdata.arrDevice[devID].ModelData.Panel_LED > 0 || (DSPdata.arrDevice[devID].ModelData.SubModelEnable > 0 && DSPdata.arrDevice[devID].ModelData.Show_Submodel == 0))
                {
                    kStruct.tag_Device_Online_Config tmpConfig = DSPdata.GETonlineConfig(DSPdata.arrDevice[devID].devMACstring, DSPdata.arrDevice[devID].DSPsn);
                    // An ID below -1 means there is no stored config, so the device is marked
                    // done. Because of this early return, an ID that is negative further down can
                    // only be -1.
                    if (tmpConfig.ID < -1)
                    {
                        DSPdata.arrDevice[devID].OnlineConfig = 1;
                        return;
                    }
                    byte tmpSubModel = DSPdata.arrDevice[devID].DeviceDetail.SubModel;
                    // Only the A channel of devColor is compared with the stored LED_Color.
                    byte color = DSPdata.arrDevice[devID].devColor.A;

                    // With ID -1 and a model that differs from the stored DeviceModel, the method
                    // returns without setting OnlineConfig. The check then runs again on the next
                    // DBID match. With an ID of 0 or more, the model is not compared.
                    if (tmpConfig.ID < 0 && DSPdata.arrDevice[devID].ModelData.ID != tmpConfig.DeviceModel)
                    {
                        return;
                    }

                    if (color != tmpConfig.LED_Color)
                    {
                        // The colour is sent with A set to the stored value and R, G and B fixed
                        // at 255.
                        DataStruct.tag_color tmpCLR = default(DataStruct.tag_color);
                        tmpCLR.A = tmpConfig.LED_Color;
                        tmpCLR.R = 255;
                        tmpCLR.G = 255;
                        tmpCLR.B = 255;
                        ManageDSP.TAG_COLOR_SEND(new kStruct.tag_module_header(devID, 0), tmpCLR);
                    }

                    if (tmpSubModel != tmpConfig.Sub_Model)
                    {
                        // The local submodel is updated first, so SaveDeviceConfig sends the whole
                        // DeviceDetail with the new value.
                        DSPdata.arrDevice[devID].DeviceDetail.SubModel = tmpConfig.Sub_Model;
                        ManageDSP.SaveDeviceConfig(DSPdata.arrDevice[devID].devIPstring, DSPdata.arrDevice[devID].DeviceDetail);
                    }
                    DSPdata.arrDevice[devID].OnlineConfig = 1;
                }
                else
                {
                    DSPdata.arrDevice[devID].OnlineConfig = 1;
                }
            }
        }
        /// <summary>
        /// The payload begins with a msg_Channel header, which must be at least
        /// kStruct.TagMSGchannel bytes, and the body is decoded from offset
        /// DataStruct.SizeMSG_Channel according to DataType. Each branch range-checks Channel_num
        /// before it writes. An out-of-range channel returns early, so CreateRESchData is skipped
        /// for that reply.
        /// </summary>
        private static void ChannelDataRES(int devID, byte[] data)
        {
            if (data.Length < kStruct.TagMSGchannel) return;
            DataStruct.msg_Channel tmpCH = (DataStruct.msg_Channel)TConvert.BytesToStuct(data, typeof(DataStruct.msg_Channel));
            // ReturnDatatype is set only when it matches the data type DeviceAr is waiting for.
            // Other replies are still stored but do not satisfy the wait.
            if (DSPdata.DeviceAr[devID].ReturnDatatype_Wait == tmpCH.DataType) DSPdata.DeviceAr[devID].ReturnDatatype = tmpCH.DataType;

            if (tmpCH.DataType == DataStruct.tag_Channel_Data_type.GEQ)
            {
                DataStruct.tag_geq tmpGEQ = (DataStruct.tag_geq)TConvert.BytesToStuct(data, DataStruct.SizeMSG_Channel, typeof(DataStruct.tag_geq));
                if (tmpCH.IO_type == IOside.INPUT)
                {
                    if (!InRange(DSPdata.arrDetail[devID].Input_GEQ, tmpCH.Channel_num)) return;
                    DSPdata.arrDetail[devID].Input_GEQ[tmpCH.Channel_num] = tmpGEQ;
                    // The group copy is written only when the device was asked to feed a group
                    // (REQdataTOgroup above 0) and Parameter.GroupID is a valid index into
                    // arrGroupDevice. The same rule applies in each branch below.
                    if (DSPdata.DeviceAr[devID].REQdataTOgroup > 0 && InRange(ManageGroup.arrGroupDevice, DSPdata.arrDevice[devID].Parameter.GroupID))
                    {
                        ManageGroup.arrGroupDevice[DSPdata.arrDevice[devID].Parameter.GroupID].Input_GEQ[tmpCH.Channel_num] = tmpGEQ;
                    }
                    DSPdata.DeviceAr[devID].ReciveScene(tmpCH.Channel_num, ParamType.INPUT_GEQ);
                }
                else if (tmpCH.IO_type == IOside.OUTPUT)
                {
                    if (!InRange(DSPdata.arrDetail[devID].Output_GEQ, tmpCH.Channel_num)) return;
                    DSPdata.arrDetail[devID].Output_GEQ[tmpCH.Channel_num] = tmpGEQ;
                    if (DSPdata.DeviceAr[devID].REQdataTOgroup > 0 && InRange(ManageGroup.arrGroupDevice, DSPdata.arrDevice[devID].Parameter.GroupID))
                    {
                        ManageGroup.arrGroupDevice[DSPdata.arrDevice[devID].Parameter.GroupID].Output_GEQ[tmpCH.Channel_num] = tmpGEQ;
                    }
                    DSPdata.DeviceAr[devID].ReciveScene(tmpCH.Channel_num, ParamType.OUTPUT_GEQ);
                }
            }
            else if (tmpCH.DataType == DataStruct.tag_Channel_Data_type.FIR)
            {
                // FIR data is always stored in OutputFIRdata, whatever IO_type says. IO_type only
                // chooses which ParamType is passed to ReciveScene.
                DataStruct.tag_fir tmpFIR = (DataStruct.tag_fir)TConvert.BytesToStuct(data, DataStruct.SizeMSG_Channel, typeof(DataStruct.tag_fir));
                if (!InRange(DSPdata.arrFIRdata[devID].OutputFIRdata, tmpCH.Channel_num)) return;
                DSPdata.arrFIRdata[devID].OutputFIRdata[tmpCH.Channel_num].bypass = (kBYPASS)tmpFIR.bypass;
                for (int i = 0; i < tmpFIR.fir_coefs.Length; i++)
                {
                    DSPdata.arrFIRdata[devID].OutputFIRdata[tmpCH.Channel_num].fir_coefs[i] = tmpFIR.fir_coefs[i];
                }

                // The group copy takes only the coefficients. The bypass flag is stored for the
                // device alone.
                if (DSPdata.DeviceAr[devID].REQdataTOgroup > 0 && InRange(ManageGroup.arrFIRgroupData, DSPdata.arrDevice[devID].Parameter.GroupID))
                {
                    for (int i = 0; i < tmpFIR.fir_coefs.Length; i++)
                    {
                        ManageGroup.arrFIRgroupData[DSPdata.arrDevice[devID].Parameter.GroupID].OutputFIRdata[tmpCH.Channel_num].fir_coefs[i] = tmpFIR.fir_coefs[i];
                    }
                }
                if (tmpCH.IO_type == IOside.INPUT)
                {
                    DSPdata.DeviceAr[devID].ReciveScene(tmpCH.Channel_num, ParamType.INPUT_FIR);
                }
                else if (tmpCH.IO_type == IOside.OUTPUT)
                {
                    DSPdata.DeviceAr[devID].ReciveScene(tmpCH.Channel_num, ParamType.OUTPUT_FIR);
                }
                // RES_IO_SIDE and RES_CHINDEX keep the side and channel of the last FIR reply, and
                // the FIRdata counter is raised.
                RES_IO_SIDE = tmpCH.IO_type;
                RES_CHINDEX = tmpCH.Channel_num;
                DSPdata.DeviceAr[devID].Response.FIRdata++;

            }
            else if (tmpCH.DataType == DataStruct.tag_Channel_Data_type.PORT_DATA)
            {
                DataStruct.tag_port tmpPORT = (DataStruct.tag_port)TConvert.BytesToStuct(data, DataStruct.SizeMSG_Channel, typeof(DataStruct.tag_port));

                // In the first 15 characters of the port name, any character above 255 is replaced
                // with 0.
                for (int i = 0; i < 15; i++)
                {
                    if (tmpPORT.name[i] > 255) tmpPORT.name[i] = (char)0;
                }

                // An IO_type that matches no port branch leaves NON_TYPE, and ReciveScene is still
                // called with it.
                ParamType tmpPARAMtype = ParamType.NON_TYPE;
                if (tmpCH.IO_type == IOside.PORT_ANA_INPUT)
                {
                    if (!InRange(DSPdata.arrDetail[devID].PortInputAnalog, tmpCH.Channel_num)) return;
                    DSPdata.arrDetail[devID].PortInputAnalog[tmpCH.Channel_num] = tmpPORT;
                    tmpPARAMtype = ParamType.PORT_ANALOG_INPUT_DATA;
                }
                else if (tmpCH.IO_type == IOside.PORT_ANA_OUTPUT)
                {
                    if (!InRange(DSPdata.arrDetail[devID].PortOutputAnalog, tmpCH.Channel_num)) return;
                    DSPdata.arrDetail[devID].PortOutputAnalog[tmpCH.Channel_num] = tmpPORT;
                    tmpPARAMtype = ParamType.PORT_ANALOG_OUTPUT_DATA;
                }
                else if (tmpCH.IO_type == IOside.PORT_DIGITAL_INPUT)
                {
                    if (!InRange(DSPdata.arrDetail[devID].PortInputDigital, tmpCH.Channel_num)) return;
                    DSPdata.arrDetail[devID].PortInputDigital[tmpCH.Channel_num] = tmpPORT;
                    // Digital ports are reported to ReciveScene with the DANTE parameter types.
                    tmpPARAMtype = ParamType.PORT_DANTE_INPUT_DATA;
                }
                else if (tmpCH.IO_type == IOside.PORT_DIGITAL_OUTPUT)
                {
                    if (!InRange(DSPdata.arrDetail[devID].PortOutputDigital, tmpCH.Channel_num)) return;
                    DSPdata.arrDetail[devID].PortOutputDigital[tmpCH.Channel_num] = tmpPORT;
                    tmpPARAMtype = ParamType.PORT_DANTE_OUTPUT_DATA;
                }
                DSPdata.DeviceAr[devID].ReciveScene(tmpCH.Channel_num, tmpPARAMtype);
            }
            else if (tmpCH.DataType == DataStruct.tag_Channel_Data_type.RMS_DYNAMIC)
            {
                // An RMS limiter on an input is stored in Input_Dynamic_2 and copied to the
                // group's Input_Dynamic_RMS. On an output, its bypass is also mirrored into
                // OutputData's rms_limit, so both arrays must accept the channel.
                DataStruct.tag_dynamic_exp tmpRMS = (DataStruct.tag_dynamic_exp)TConvert.BytesToStuct(data, DataStruct.SizeMSG_Channel, typeof(DataStruct.tag_dynamic_exp));

                if (tmpCH.IO_type == IOside.INPUT)
                {
                    if (!InRange(DSPdata.arrDetail[devID].Input_Dynamic_2, tmpCH.Channel_num)) return;
                    DSPdata.arrDetail[devID].Input_Dynamic_2[tmpCH.Channel_num] = tmpRMS;
                    if (DSPdata.DeviceAr[devID].REQdataTOgroup > 0 && InRange(ManageGroup.arrGroupDevice, DSPdata.arrDevice[devID].Parameter.GroupID))
                    {
                        ManageGroup.arrGroupDevice[DSPdata.arrDevice[devID].Parameter.GroupID].Input_Dynamic_RMS[tmpCH.Channel_num] = tmpRMS;
                    }
                    DSPdata.DeviceAr[devID].ReciveScene(tmpCH.Channel_num, ParamType.INPUT_LIMITTER_RMS);
                }
                else if (tmpCH.IO_type == IOside.OUTPUT)
                {
                    if (!InRange(DSPdata.arrDetail[devID].Output_Dynamic_RMS, tmpCH.Channel_num) || !InRange(DSPdata.arrDevice[devID].OutputData, tmpCH.Channel_num)) return;
                    DSPdata.arrDetail[devID].Output_Dynamic_RMS[tmpCH.Channel_num] = tmpRMS;
                    DSPdata.arrDevice[devID].OutputData[tmpCH.Channel_num].rms_limit.bypass = tmpRMS.bypass;
                    if (DSPdata.DeviceAr[devID].REQdataTOgroup > 0 && InRange(ManageGroup.arrGroupDevice, DSPdata.arrDevice[devID].Parameter.GroupID))
                    {
                        ManageGroup.arrGroupDevice[DSPdata.arrDevice[devID].Parameter.GroupID].Output_Dynamic_RMS[tmpCH.Channel_num] = tmpRMS;
                    }
                    DSPdata.DeviceAr[devID].ReciveScene(tmpCH.Channel_num, ParamType.OUTPUT_LIMITTER_RMS);
                }
            }
            else if (tmpCH.DataType == DataStruct.tag_Channel_Data_type.PEAK_DYNAMIC)
            {
                // A peak limiter on an input is stored in Input_Dynamic_1 and its bypass is
                // mirrored into InputData's Comp. On an output, the bypass is mirrored into
                // peak_limit.
                DataStruct.tag_dynamic_exp tmpRMS = (DataStruct.tag_dynamic_exp)TConvert.BytesToStuct(data, DataStruct.SizeMSG_Channel, typeof(DataStruct.tag_dynamic_exp));
                if (tmpCH.IO_type == IOside.INPUT)
                {
                    if (!InRange(DSPdata.arrDetail[devID].Input_Dynamic_1, tmpCH.Channel_num) || !InRange(DSPdata.arrDevice[devID].InputData, tmpCH.Channel_num)) return;
                    DSPdata.arrDetail[devID].Input_Dynamic_1[tmpCH.Channel_num] = tmpRMS;
                    DSPdata.arrDevice[devID].InputData[tmpCH.Channel_num].Comp.bypass = tmpRMS.bypass;
                    if (DSPdata.DeviceAr[devID].REQdataTOgroup > 0 && InRange(ManageGroup.arrGroupDevice, DSPdata.arrDevice[devID].Parameter.GroupID))
                    {
                        ManageGroup.arrGroupDevice[DSPdata.arrDevice[devID].Parameter.GroupID].Input_Dynamic_Peak[tmpCH.Channel_num] = tmpRMS;
                    }
                    DSPdata.DeviceAr[devID].ReciveScene(tmpCH.Channel_num, ParamType.INPUT_LIMITTER_PEAK);
                }
                else if (tmpCH.IO_type == IOside.OUTPUT)
                {
                    if (!InRange(DSPdata.arrDetail[devID].Output_Dynamic_Peak, tmpCH.Channel_num) || !InRange(DSPdata.arrDevice[devID].OutputData, tmpCH.Channel_num)) return;
                    DSPdata.arrDetail[devID].Output_Dynamic_Peak[tmpCH.Channel_num] = tmpRMS;
                    DSPdata.arrDevice[devID].OutputData[tmpCH.Channel_num].peak_limit.bypass = tmpRMS.bypass;
                    if (DSPdata.DeviceAr[devID].REQdataTOgroup > 0 && InRange(ManageGroup.arrGroupDevice, DSPdata.arrDevice[devID].Parameter.GroupID))
                    {
                        ManageGroup.arrGroupDevice[DSPdata.arrDevice[devID].Parameter.GroupID].Output_Dynamic_Peak[tmpCH.Channel_num] = tmpRMS;
                    }
                    DSPdata.DeviceAr[devID].ReciveScene(tmpCH.Channel_num, ParamType.OUTPUT_LIMITTER_PEAK);
                }

            }
            else if (tmpCH.DataType == DataStruct.tag_Channel_Data_type.PEQ)
            {
                DataStruct.tag_eq tmpPEQdata = (DataStruct.tag_eq)TConvert.BytesToStuct(data, DataStruct.SizeMSG_Channel, typeof(DataStruct.tag_eq));

                // PEQ data is stored only for INSERT_PORT_INPUT. For any other IO_type it is
                // decoded but not kept, though CreateRESchData still runs.
                if (tmpCH.IO_type == IOside.INSERT_PORT_INPUT)
                {
                    if (!InRange(DSPdata.arrDetail[devID].PortInputPEQ, tmpCH.Channel_num)) return;
                    DSPdata.arrDetail[devID].PortInputPEQ[tmpCH.Channel_num] = tmpPEQdata;
                    DSPdata.DeviceAr[devID].ReciveScene(tmpCH.Channel_num, ParamType.INPUT_PORT_PEQ);
                }
            }

            // Runs for every data type that did not return early, including types with no branch
            // above.
            DeviceRes.CreateRESchData(tmpCH.DataType, devID, tmpCH.IO_type, tmpCH.Channel_num);
        }

        /// <summary>
        /// Applies a config reply by its id. Each handled id marks its own DSP_Detail_State slot:
        /// battery 9, hardware model 3, ability 7 and Wi-Fi list 10.
        /// </summary>
        private static void CONFIG_RES(string ReciveIPstring, string ReciveMACstring, int devID, DataStruct.Cfg cfgData)
        {
            DataStruct.cfg_ID cfgID = cfgData.id;
            switch (cfgData.id)
            {
                case DataStruct.cfg_ID.ID_BATTERY:
                    DSPdata.arrDetail[devID].Battery[0] = cfgData.Bdata[0];
                    DSPdata.arrDetail[devID].Battery[1] = cfgData.Bdata[1];
                    DSPdata.arrDetail[devID].DSP_Detail_State[9].Success();
                    break;

                case DataStruct.cfg_ID.ID_HARDWARE_MODEL:
                    DSPdata.arrDetail[devID].HardwareModel = cfgData.Bdata[0];
                    DSPdata.arrDetail[devID].DSP_Detail_State[3].Success();
                    break;

                // Bdata lists ability codes. Zero entries are skipped, and codes other than
                // OTA_UPDATE and SEND_EQ_TAG are ignored. Responseable is set to Response even
                // when no code is present.
                case DataStruct.cfg_ID.ID_ABILITY:
                    DSPdata.arrDetail[devID].Device_Ability.Responseable = kSTATE.Response;
                    for (int i = 0; i < cfgData.Bdata.Length; i++)
                    {
                        if (cfgData.Bdata[i] == 0) continue;
                        DataStruct.cfg_Ability tmpCMD = (DataStruct.cfg_Ability)cfgData.Bdata[i];

                        switch (tmpCMD)
                        {
                            case DataStruct.cfg_Ability.OTA_UPDATE:
                                DSPdata.arrDetail[devID].Device_Ability.OTA_Update = kSTATE.Enable;
                                break;
                            case DataStruct.cfg_Ability.SEND_EQ_TAG:
                                DSPdata.arrDetail[devID].Device_Ability.tag_EQ_Transfer = kSTATE.Enable;
                                break;
                            default:
                                break;
                        }
                    }
                    DSPdata.arrDetail[devID].DSP_Detail_State[7].Success();

                    break;

                // Each Wi-Fi reply carries one entry, with its index in Bdata[0] and the total
                // count in Bdata[1]. The list is complete when the index equals the total minus
                // one: with a total of 5, the reply with index 4 sets WIFI_LIST_SUCCESS. An entry
                // with index 0 is not stored in Wifi_List.
                case DataStruct.cfg_ID.ID_WIFI_SSID_LIST:
                    if (DSPdata.devCount == 0) return;
                    ManageDSP.DSPaliveReset(devID);
                    if (cfgData.Bdata[0] != 0)
                    {
                        // An index outside Wifi_List ends the reply after the alive reset but
                        // before any result is signalled.
                        if (!InRange(DSPdata.arrDetail[devID].Wifi_List, cfgData.Bdata[0])) return;
                        DSPdata.arrDetail[devID].Wifi_List[cfgData.Bdata[0]] = new kStruct.tag_wifiName(cfgData.Bdata[0], cfgData.Idata[0], cfgData.str1, cfgData.str2);

                        if (cfgData.Bdata[0] == cfgData.Bdata[1] - 1)
                        {
                            DSPdata.DeviceAr[devID].SetWorkSuccess();
                            DSPdata.arrDetail[devID].DSP_Detail_State[10].Success();
                            DSPdata.DeviceAr[devID].Response.WifiSSIDlist++;
                            DSPres = DSP_Responce.WIFI_LIST_SUCCESS;
                        }
                        else
                        {
                            DSPres = DSP_Responce.WIFI_LIST_RES;
                            DSPdata.DeviceAr[devID].SetWorkSuccess();
                        }
                    }
                    else
                    {
                        if (cfgData.Bdata[0] == cfgData.Bdata[1] - 1)
                        {
                            DSPres = DSP_Responce.WIFI_LIST_SUCCESS;
                            DSPdata.arrDetail[devID].DSP_Detail_State[10].Success();
                            DSPdata.DeviceAr[devID].Response.WifiSSIDlist++;
                        }
                        DSPdata.DeviceAr[devID].SetWorkSuccess();
                    }
                    break;

                // ID_WIFI and ID_SUB_MODEL are accepted without any change.
                case DataStruct.cfg_ID.ID_WIFI:
                case DataStruct.cfg_ID.ID_SUB_MODEL:
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Applies a status reply. If stat.GroupID is not a valid index into arrGroupDevice,
        /// nothing is updated and no counter is raised.
        /// </summary>
        public static void DeviceStatusRecive(int DevID, DataStruct.tag_status stat)
        {
            if (!InRange(ManageGroup.arrGroupDevice, stat.GroupID)) return;
            DSPdata.arrDevice[DevID].DSPstatus = stat;
            DSPdata.arrDevice[DevID].Parameter.GroupID = stat.GroupID;
            DSPdata.arrDevice[DevID].Parameter.GroupID = stat.GroupID;
            DSPdata.arrDevice[DevID].Parameter.sys_mute = stat.sys_mute;
            DSPdata.arrDevice[DevID].devGroupName = ManageGroup.arrGroupDevice[stat.GroupID].Name;

            // Mutes go into InputData and OutputData for up to 8 channels, and into the Parameter
            // arrays for up to 4. A model with 12 inputs and 6 outputs updates InputData 0 to 7,
            // OutputData 0 to 5, and Parameter input and output 0 to 3.
            byte inputDSP = DSPdata.arrDevice[DevID].ModelData.Input_DSP;
            byte outputDSP = DSPdata.arrDevice[DevID].ModelData.Output_DSP;

            if (inputDSP > 8) inputDSP = 8;
            if (outputDSP > 8) outputDSP = 8;

            for (int i = 0; i < inputDSP; i++) DSPdata.arrDevice[DevID].InputData[i].Mute = stat.inMute[i];
            for (int i = 0; i < outputDSP; i++) DSPdata.arrDevice[DevID].OutputData[i].Mute = stat.outMute[i];

            if (inputDSP > 4)
                inputDSP = 4;
            if (outputDSP > 4)
                outputDSP = 4;

            for (int i = 0; i < inputDSP; i++)
            {
                DSPdata.arrDevice[DevID].Parameter.input[i].mute = stat.inMute[i];
            }
            for (int i = 0; i < outputDSP; i++)
            {
                DSPdata.arrDevice[DevID].Parameter.output[i].mute = stat.outMute[i];
            }

            // Marks detail slot 1. DeviceRES raises StatusRes again after this call when VUenable
            // is set, so one status reply can add two.
            DSPdata.arrDetail[DevID].DSP_Detail_State[1].Success();
            DSPdata.DeviceAr[DevID].Response.StatusRes++;
        }

        /// <summary>
        /// Main dispatcher. The type byte picks a band (below 10, 20 and so on up to 100), and only
        /// the message types checked inside that band are handled. It returns true for most handled
        /// replies and false when nothing matched or typ is 100 or more. The heartbeat, factory
        /// reset, name list, current preset save, volume, Wi-Fi config, brightness, config and
        /// channel-data branches act and then reach the final return false. A negative DevID marks
        /// an unknown sender, and most branches stop there.
        /// </summary>
        public static bool DeviceRES(int DevID, string ReciveIPstring, string ReciveMACstring, IPAddress IPE, byte[] dev_MAC, byte typ, DataStruct.MsgType msg, byte[] data, byte preset_no, uint DataSize)
        {
            if (typ < 10) //0x01_Parmeter
            {
                if (msg == DataStruct.MsgType.MSG_PARAM_CTRL_RES)
                {
                    //PARAMETER Control Respond
                    DataStruct.Cmd resParam;
                    if (DevID < 0) return true;
                    resParam = (DataStruct.Cmd)TConvert.BytesToStuct(data, 0, typeof(DataStruct.Cmd));

                    // paramResUpdate runs on the thread pool and only when FeedBackEnable is set,
                    // so its updates are not ordered with respect to later replies.
                    if (FeedBackEnable)
                    {
                        Task.Run(() => DSPresponse.paramResUpdate(resParam, DevID, true));
                    }
                    return true;
                }
                else if (msg == DataStruct.MsgType.MSG_SCENE_LOAD_RES)
                {
                    DataStruct.tag_parameters tmpParam;
                    // The parameters are decoded before the size check. They are applied only when
                    // DataSize equals the marshalled size of tag_parameters. Otherwise the
                    // sender's IP goes into SendIP and intRES is set to SCENE_RELOAD.
                    tmpParam = (DataStruct.tag_parameters)TConvert.BytesToStuct(data, 0, typeof(DataStruct.tag_parameters)); //Parameter struct
                    if ((int)System.Runtime.InteropServices.Marshal.SizeOf(typeof(DataStruct.tag_parameters)) == DataSize)
                    {
                        if (DevID < 0) return true;

                        // When SaveSencePass is anything but 255, this reply's parameters are not
                        // applied; ReciveScene still runs, and the flag is then set back to 255.
                        if (SaveSencePass == 255)
                        {
                            DSPdata.arrDevice[DevID].Parameter = tmpParam;
                            ManageDSP.MatrixConverter(DevID);
                            ManageDSP.ParamToNewStruct(DevID, tmpParam);

                            // Here the group index is REQdataTOgroup itself, whereas channel data
                            // uses Parameter.GroupID. The group data is then sent to each PC in
                            // PCdata from index 1 on.
                            if (DSPdata.DeviceAr[DevID].REQdataTOgroup > 0)
                            {
                                ManageGroup.arrGroupDevice[DSPdata.DeviceAr[DevID].REQdataTOgroup].Parameter = tmpParam;
                                ManageDSP.ParamToNewGroupStruct(DSPdata.DeviceAr[DevID].REQdataTOgroup, tmpParam);
                                for (int i = 1; i < ConnPC.PCCount; i++)
                                {
                                    ConnPC.SendGroupDataToPC(ConnPC.PCdata[i].ipString, DSPdata.DeviceAr[DevID].REQdataTOgroup);
                                }
                            }
                            DSPdata.DeviceAr[DevID].SetWorkSuccess();
                        }
                        DSPdata.DeviceAr[DevID].ReciveScene();

                        if (SaveSencePass != 255) SaveSencePass = 255;
                    }
                    else
                    {
                        SendIP = ReciveIPstring;
                        intRES = DSP_Responce.SCENE_RELOAD;
                    }
                    // UDPsuccess is signalled for both a matching and a mismatched size, but not
                    // when the DevID check returned early.
                    DSPdata.DSPtask.UDPsuccess(WorkType.NETWORK);
                    return true;

                }
                else if (msg == DataStruct.MsgType.MSG_SCENE_SAVE_RES)
                {
                    if (DevID < 0) return true;
                    DSPdata.DeviceAr[DevID].RES_Scene_Save();
                    return true;


                }
                else if (msg == DataStruct.MsgType.MSG_PRESET_SAVE_RES)
                {
                    if (DevID < 0) return true;
                    DSPdata.DeviceAr[DevID].RES_Preset_Save();
                    return true;
                }

            }
            else if (typ < 20) //0x01_Parmeter
            {
                if (msg == DataStruct.MsgType.MSG_PRESET_LOAD_RES)
                {
                    if (DevID < 0) return true;
                    // On the master, the system is unmuted and, after 100 ms, muted again when
                    // TMPsysMute is 0 or left unmuted otherwise. The scene is then loaded with
                    // LoadScene(false). A non-master PC only forwards the message with
                    // PC_DEVICE_MSG_REQ_SEND.
                    if (ConnPC.MyPCdata.pcMode == PC_MODE.MASTER)
                    {
                        ManageDSP.SYS_MUTE(DevID, kMUTE.UNMUTE);
                        System.Threading.Thread.Sleep(100);
                        if ((byte)DSPdata.DeviceAr[DevID].TMPsysMute == 0)
                            ManageDSP.SYS_MUTE(DevID, kMUTE.MUTE);
                        else
                            ManageDSP.SYS_MUTE(DevID, kMUTE.UNMUTE);
                        DSPdata.DeviceAr[DevID].LoadScene(false);
                    }
                    else
                    {
                        ConnPC.PC_DEVICE_MSG_REQ_SEND(DevID, msg);
                    }
                    return true;
                }
                else if (msg == DataStruct.MsgType.MSG_HANDSHAKE_RES)
                {
                    if (DevID < 0) return true;
                    DSPdata.DeviceAr[DevID].StopHandShake();

                    // The first 16 payload bytes become dsp_unique and are decoded with this
                    // device's checksum into DSPsn, the value that DBID_RES_Check compares with.
                    // The payload must hold at least 16 bytes.
                    Array.Copy(data, DSPdata.arrDevice[DevID].dsp_unique, 16);
                    DSPdata.arrDevice[DevID].DSPsn = kStruct.deCodeString(DSPdata.arrDevice[DevID].checksum, DSPdata.arrDevice[DevID].dsp_unique);

                    // For the device held in DSPtrigger.DeviceIdentity, the reply stops once DSPsn
                    // is updated. Boot handling, the serial check and CheckStatus are all skipped.
                    if (DSPtrigger.DeviceIdentity == DevID) return true;
                    if (preset_no == 0xBE) //Bootmode
                    {
                        DSPdata.arrDevice[DevID].dev_Mode = DEV_MODE.BOOT_MODE;
                        DSPdata.DeviceAr[DevID].RESHandshakeBootMode();
                    }
                    // Only when the UDP task is idle: a device in a mode above 1 that is not busy
                    // gets a serial check, and a device in mode 0 or 1 triggers a search of its
                    // IP. CheckStatus runs either way.
                    if (!DSPdata.DSPtask.UDPbusy)
                    {
                        if ((byte)DSPdata.arrDevice[DevID].dev_Mode > 1)
                        {
                            if ((byte)DSPdata.arrDevice[DevID].Busy == 0)
                                CheckDEVserial(DevID);
                        }
                        else
                        {
                            SearchDevice(ReciveIPstring);
                        }
                    }

                    DSPdata.DeviceAr[DevID].CheckStatus();
                    return true;
                }
                else if (msg == DataStruct.MsgType.MSG_HEARTBEAT_RES)
                {
                    // A heartbeat from an unknown sender is ignored. Either way the branch reaches
                    // the final return false.
                    if (DevID >= 0) DSPdata.DeviceAr[DevID].RecieveHeartBeat(data);
                }
                else if (msg == DataStruct.MsgType.MSG_DEV_SEARCH_RES)
                {
                    // While a firmware update is running, search replies from any device other
                    // than the one being updated are ignored.
                    if (!CheckSearchRES()) return true;
                    if (FirmwareUpdate && FirmwareUpdateDEVid != DevID) return true;
                    DataStruct.tag_dev tmpDEV;
                    tmpDEV = (DataStruct.tag_dev)TConvert.BytesToStuct(data, 0, typeof(DataStruct.tag_dev));

                    // modelID indexes DeviceModelLIB, so a model id past the library's end is
                    // dropped.
                    if (tmpDEV.modelID < 0 || tmpDEV.modelID >= DeviceModelLIB.Length) return true;

                    // Models with ModelStatus 0 are dropped unless kStruct.VUrateRDY is 24. DSPICO
                    // software ignores DSP_XOVER devices.
                    if (DeviceModelLIB[tmpDEV.modelID].ModelStatus == 0 && kStruct.VUrateRDY != 24) return true;
                    if (kStruct.SWtype == SoftwareType.DSPICO && DeviceModelLIB[tmpDEV.modelID].DeviceTYPE == Device_TYPE.DSP_XOVER) return true;

                    // The packet's source address replaces the IP in the payload. ArrDeviceByIP
                    // and CheckIpGroup later read this value.
                    tmpDEV.ipaddr = IPE.GetAddressBytes();
                    // POWER_CORE devices go to PowerCoreReciver. All other types go through this
                    // class's search handling.
                    if (DeviceModelLIB[tmpDEV.modelID].DeviceTYPE != Device_TYPE.POWER_CORE)
                    {
                        DEV_SEARCH_RES(ReciveIPstring, ReciveMACstring, tmpDEV);
                    }
                    else
                    {
                        PowerCoreReciver.DEV_SEARCH_RES(ReciveIPstring, ReciveMACstring, tmpDEV);
                    }
                    return true;

                }
                else if (msg == DataStruct.MsgType.MSG_DEV_CONFIG_RES)
                {
                    // A config reply is answered with a fresh search request to the same IP, so
                    // the device is listed through the normal search path.
                    sendUDP(ReciveIPstring, DataStruct.MsgType.MSG_DEV_SEARCH_REQ);
                    if (DevID >= 0) DSPdata.DeviceAr[DevID].SetResponse(Ctr_Responce.GET_DEV_1_REQ);
                    return true;
                }
            }
            else if (typ < 30) //0x02_Connect
            {
                if (msg == DataStruct.MsgType.MSG_DEV_CONN_RES)
                {
                    if (DevID < 0) return true;
                    // The preset_no byte serves as the connect header, so 0xBE there means boot
                    // mode in DEV_CONN_RES.
                    DEV_CONN_RES(DevID, preset_no, data);
                    DSPdata.DeviceAr[DevID].Response.RESdetail++;
                    return true;
                }
                else if (msg == DataStruct.MsgType.MSG_STATUS_RES)
                {
                    if (DevID < 0) return true;
                    DataStruct.tag_status tmpSTAT;
                    tmpSTAT = (DataStruct.tag_status)TConvert.BytesToStuct(data, 0, typeof(DataStruct.tag_status));
                    DeviceStatusRecive(DevID, tmpSTAT);
                    // The status is applied to the tables first and then passed to
                    // ConnDSP.StatusRES. StatusRes is raised a second time only when VU metering
                    // is enabled.
                    ConnDSP.StatusRES(ReciveIPstring, DevID);
                    if (!DSPdata.DSPtask.VUenable) return true;
                    DSPdata.DeviceAr[DevID].Response.StatusRes++;
                    return true;
                }
                else if (msg == DataStruct.MsgType.MSG_GPIO_SET_RES)
                {
                    if (DevID < 0) return true;
                    DSPdata.DeviceAr[DevID].GPOset(data);
                    DSPdata.DeviceAr[DevID].Response.StatusRes++;
                    return true;
                }
            }
            else if (typ < 40) //0x02_Connect
            {
                if (msg == DataStruct.MsgType.MSG_GPI_GET_RES)
                {
                    if (DevID < 0) return true;
                    // GPI data also asks the grid and meter views to update through CtrRES and
                    // frmRes, and marks detail slot 5.
                    DSPdata.DeviceAr[DevID].GPIset(data);
                    CtrRES = Ctr_Responce.UPDATE_GRD_DEVICE_DATA;
                    frmRes = Frm_Responce.UPDATE_FRM_METER;
                    DSPdata.arrDetail[DevID].DSP_Detail_State[5].Success();
                    DSPdata.DeviceAr[DevID].Response.StatusRes++;
                    return true;
                }
                else if (msg == DataStruct.MsgType.MSG_GPO_GET_RES)
                {
                    if (DevID < 0) return true;
                    DSPdata.DeviceAr[DevID].GPOset(data);
                    // GPO data marks detail slot 6. The GPIO set reply above uses the same GPOset
                    // call but marks no detail slot.
                    DSPdata.arrDetail[DevID].DSP_Detail_State[6].Success();
                    DSPdata.DeviceAr[DevID].Response.StatusRes++;
                    return true;
                }
                else if (msg == DataStruct.MsgType.MSG_FIR_RES)
                {
                    if (DevID < 0) return true;
                    kStruct.tag_FIR_Array tmpFIR = (kStruct.tag_FIR_Array)TConvert.BytesToStuct(data, 0, typeof(kStruct.tag_FIR_Array));
                    // The device copy loops over its own OutputFIRdata, while the group copy loops
                    // over the reply's out_fir. Each copy takes as many coefficients as the reply
                    // holds.
                    for (int i = 0; i < DSPdata.arrFIRdata[DevID].OutputFIRdata.Length; i++)
                    {
                        Array.Copy(tmpFIR.out_fir[i].fir_coefs, DSPdata.arrFIRdata[DevID].OutputFIRdata[i].fir_coefs, tmpFIR.out_fir[i].fir_coefs.Length);
                    }

                    if (DSPdata.DeviceAr[DevID].REQdataTOgroup > 0 && InRange(ManageGroup.arrFIRgroupData, DSPdata.arrDevice[DevID].Parameter.GroupID))
                    {
                        for (int i = 0; i < tmpFIR.out_fir.Length; i++)
                        {
                            Array.Copy(tmpFIR.out_fir[i].fir_coefs, ManageGroup.arrFIRgroupData[DSPdata.arrDevice[DevID].Parameter.GroupID].OutputFIRdata[i].fir_coefs, tmpFIR.out_fir[i].fir_coefs.Length);
                        }
                    }
                    DSPdata.DeviceAr[DevID].Response.FIRdata++;
                    return true;
                }
                else if (msg == DataStruct.MsgType.MSG_FIR_DATA_RES)
                {
                    // A FIR data acknowledgement clears kStruct.BusyIP if it holds this sender. It
                    // then resets the firCUE entry at SendCue and calls StartSendFIR.
                    if (kStruct.BusyIP == ReciveIPstring) kStruct.BusyIP = "";
                    firCUE[SendCue] = new kStruct.tag_FIR_CUE(0);
                    StartSendFIR();
                    return true;
                }
            }
            else if (typ < 50) //0x03_Update
            {
                if (msg == DataStruct.MsgType.MSG_RUN_BOOTMODE_RES)
                {
                    if (DevID < 0) return true;
                    // A device that is running its own firmware update handles the boot-mode reply
                    // on the thread pool. Otherwise the reply is used only when the PC is in
                    // BOOT_MODE; if not, the device is sent a search request instead.
                    if (DSPdata.DeviceAr[DevID].isFirmwareUpdate)
                    {
                        Task.Run(() => DSPdata.DeviceAr[DevID].RESbootMode());
                    }
                    else
                    {
                        if (kStruct.PCworkState != DEV_MODE.BOOT_MODE)
                        {
                            sendUDP(ReciveIPstring, DataStruct.MsgType.MSG_DEV_SEARCH_REQ);
                            return true;
                        }
                        // The PC moves to UPDATETING and FirmwareUpdate is set, which makes search
                        // replies from other devices ignored. When BootmodeRES returns false,
                        // firmware sending starts from packet 0.
                        kStruct.PCworkState = DEV_MODE.UPDATETING;
                        FirmwareUpdate = true;
                        if (!DSPdata.DSPtask.BootmodeRES(DevID))
                        {
                            SendPKT = 0;
                            intRES = DSP_Responce.FIRMWARE_SEND_PKT;
                            kStruct.ProcBar.Detail = "Sending Firmware ";
                        }
                    }
                    return true;
                }
                else if (msg == DataStruct.MsgType.MSG_UPDATE_SUCCESS_RES)
                {
                    return true;
                }
                else if (msg == DataStruct.MsgType.MSG_FACTORY_RESET_RES)
                {
                    // A factory reset reply only sets DSPres and then reaches the final return
                    // false.
                    DSPres = DSP_Responce.FACTORY_RESET_RES;
                }
            }
            else if (typ < 60) //0x05_Get 
            {
                if (msg == DataStruct.MsgType.MSG_NAME_RES)
                {
                    if (DevID < 0) return true;
                    DataStruct.tag_param_name tmpName;
                    // Reads the fixed-layout name reply: 7 preset names, then input and output
                    // names for the model's DSP counts. devID_return_name records which device
                    // answered.
                    tmpName = (DataStruct.tag_param_name)TConvert.BytesToStuct(data, 0, typeof(DataStruct.tag_param_name));
                    ConnDSP.devID_return_name = DevID;
                    DSPdata.arrDetail[DevID].ReciveData = RECIVE_DATA.PARAM_NAME;
                    for (int i = 0; i < 7; i++)
                    {
                        DSPdata.arrDevice[DevID].PresetName[i].charName = TConvert.SafeChar(tmpName.preset_name[i].name);
                        DSPdata.arrDevice[DevID].PresetName[i].name = kStruct.trimChartoString(DSPdata.arrDevice[DevID].PresetName[i].charName);
                        // All 7 preset names go into PresetName, but detail entries are filled
                        // only for indices up to PresetNum: with PresetNum 4, entries 0 to 4.
                        if (i < DSPdata.arrDevice[DevID].ModelData.PresetNum + 1)
                        {
                            DSPdata.arrDetail[DevID].Preset_name[i].ID = (byte)i;
                            DSPdata.arrDetail[DevID].Preset_name[i].Name_Type = NameType.PRESET_NAME;
                            DSPdata.arrDetail[DevID].Preset_name[i].Name_Char = TConvert.SafeChar(tmpName.preset_name[i].name);
                            DSPdata.arrDetail[DevID].Preset_name[i].Name_String = kStruct.trimChartoString(DSPdata.arrDevice[DevID].PresetName[i].name);
                        }
                    }
                    for (int i = 0; i < DSPdata.arrDevice[DevID].ModelData.Input_DSP; i++)
                    {
                        DSPdata.arrDetail[DevID].Input_name[i].ID = (byte)i;
                        DSPdata.arrDetail[DevID].Input_name[i].Name_Type = NameType.INPUT_NAME;
                        DSPdata.arrDetail[DevID].Input_name[i].Name_Char = TConvert.SafeChar(tmpName.input_name[i].name);
                        DSPdata.arrDetail[DevID].Input_name[i].Name_String = kStruct.trimChartoString(DSPdata.arrDetail[DevID].Input_name[i].Name_Char);
                        DSPdata.arrDevice[DevID].InputData[i].name = DSPdata.arrDetail[DevID].Input_name[i].Name_Char;
                    }
                    for (int i = 0; i < DSPdata.arrDevice[DevID].ModelData.Output_DSP; i++)
                    {
                        DSPdata.arrDetail[DevID].Output_name[i].ID = (byte)i;
                        DSPdata.arrDetail[DevID].Output_name[i].Name_Type = NameType.OUTPUT_NAME;
                        DSPdata.arrDetail[DevID].Output_name[i].Name_Char = TConvert.SafeChar(tmpName.output_name[i].name);
                        DSPdata.arrDetail[DevID].Output_name[i].Name_String = kStruct.trimChartoString(DSPdata.arrDetail[DevID].Output_name[i].Name_Char);
                        DSPdata.arrDevice[DevID].OutputData[i].name = DSPdata.arrDetail[DevID].Output_name[i].Name_Char;
                    }
                    DSPdata.arrDetail[DevID].DSP_Detail_State[2].Success();
                    DSPdata.DeviceAr[DevID].ReciveAbility(kDetail.NAME);
                    return true;
                }
                else if (msg == DataStruct.MsgType.MSG_DBID_RES)
                {
                    if (DevID < 0) return true;

                    // The DBID is checked only when the first payload byte is non-zero. The
                    // pending reboot runs after that check whatever its result: the flag is
                    // cleared and SYS_RESET is sent.
                    if (data[0] != 0)
                    {
                        DBID_RES_Check(DevID, data);
                    }

                    if (DSPdata.DeviceAr[DevID].isReboot)
                    {
                        DSPdata.DeviceAr[DevID].isReboot = false;
                        ManageDSP.SYS_RESET(DevID);
                    }
                    return true;
                }
                else if (msg == DataStruct.MsgType.MSG_COLOR_RES)
                {
                    if (DevID < 0) return true;
                    // The LED colour read here is the one that OnlineCFGcheck compares with the
                    // stored config.
                    DSPdata.arrDevice[DevID].devColor = (DataStruct.tag_color)TConvert.BytesToStuct(data, typeof(DataStruct.tag_color));
                    DSPdata.DeviceAr[DevID].Response.LEDcoorRes++;
                    return true;
                }
            }
            else if (typ < 70) //0x06_Input 
            {
                if (msg == DataStruct.MsgType.MSG_INPUT_LOAD_RES)
                {
                    if (DevID < 0) return true;

                    // Replies shorter than kStruct.TagNewInputLen are dropped before decoding, and
                    // a chID outside InputData is dropped after it.
                    if (DataSize < kStruct.TagNewInputLen) return true;

                    DataStruct.tag_new_input tmpIN;
                    tmpIN = (DataStruct.tag_new_input)TConvert.BytesToStuct(data, 0, typeof(DataStruct.tag_new_input));
                    if (!InRange(DSPdata.arrDevice[DevID].InputData, (int)tmpIN.chID)) return true;
                    int inIndex = DSPdata.arrDevice[DevID].ModelData.Input_DSP;
                    int outIndex = DSPdata.arrDevice[DevID].ModelData.Output_DSP;

                    DSPdata.arrDevice[DevID].InputData[(int)tmpIN.chID] = tmpIN;
                    DSPdata.arrDevice[DevID].InputData[(int)tmpIN.chID].name = TConvert.SafeChar(tmpIN.name);

                    // When ReciveScene reports Success, the whole routing matrix is rebuilt from
                    // every input's SendTO bitmask. Bit out_ch of input in_ch sets Matrix[in_ch *
                    // outIndex + out_ch]: with 4 outputs, input 2 to output 3 is index 11.
                    if (DSPdata.DeviceAr[DevID].ReciveScene(tmpIN.chID, ParamType.INPUT_NEW) == kSTATE.Success)
                    {
                        for (int in_ch = 0; in_ch < inIndex; in_ch++)
                        {
                            for (int out_ch = 0; out_ch < outIndex; out_ch++)
                            {
                                bool isMatrix = TConvert.GetUBit(DSPdata.arrDevice[DevID].InputData[in_ch].SendTO, out_ch);
                                int arrChindex = (in_ch * outIndex) + out_ch;
                                if (isMatrix) DSPdata.arrDevice[DevID].Matrix[arrChindex] = 1;
                                else DSPdata.arrDevice[DevID].Matrix[arrChindex] = 0;
                            }
                        }
                    }
                    return true;
                }
                else if (msg == DataStruct.MsgType.MSG_OUTPUT_LOAD_RES)
                {
                    if (DevID < 0) return true;

                    DataStruct.tag_new_output tmpOBJ;
                    // Unlike the input reply, no payload size is checked before decoding. Only
                    // chID is range-checked.
                    tmpOBJ = (DataStruct.tag_new_output)TConvert.BytesToStuct(data, 0, typeof(DataStruct.tag_new_output));
                    if (!InRange(DSPdata.arrDevice[DevID].OutputData, (int)tmpOBJ.chID)) return true;


                    DSPdata.arrDevice[DevID].OutputData[(int)tmpOBJ.chID] = tmpOBJ;
                    DSPdata.arrDevice[DevID].OutputData[(int)tmpOBJ.chID].name = TConvert.SafeChar(tmpOBJ.name);
                    // The FIR bypass is copied only for models with output FIR and a channel
                    // inside OutputFIRdata. On scene Success the sender's MAC bytes are stored.
                    if (DSPdata.arrDevice[DevID].ModelData.Output_FIR > 0 && InRange(DSPdata.arrFIRdata[DevID].OutputFIRdata, (int)tmpOBJ.chID))
                    {
                        DSPdata.arrFIRdata[DevID].OutputFIRdata[(int)tmpOBJ.chID].bypass = (kBYPASS)tmpOBJ.FirBypass;
                    }
                    if (DSPdata.DeviceAr[DevID].ReciveScene(tmpOBJ.chID, ParamType.OUTPUT_NEW) == kSTATE.Success)
                    {
                        DSPdata.arrDevice[DevID].dsp_MAC = dev_MAC;
                    }
                    return true;
                }
            }
            else if (typ < 80) //0x07_Name 
            {
                if (msg == DataStruct.MsgType.MSG_NEW_PARAM_NAME_RES)
                {
                    // Bytes 0 to 2 give the input, output and preset counts, followed by 15-byte
                    // names: inputs first, then outputs, then presets. With 2 inputs and 2
                    // outputs, output 0 starts at 33 and preset 0 at 63. The counts are stored as
                    // sent, even when the loops below stop early.
                    if (DevID < 0) return false;
                    int inputNUM = data[0];
                    int outputNUM = data[1];
                    int presetNUM = data[2];

                    DSPdata.arrDetail[DevID].ReciveData = RECIVE_DATA.PARAM_NAME_NEW;
                    DSPdata.arrDetail[DevID].PresetNum = (byte)presetNUM;
                    DSPdata.arrDetail[DevID].InputNum = (byte)inputNUM;
                    DSPdata.arrDetail[DevID].OutputNum = (byte)outputNUM;

                    // Each loop stops at the detail array's length or when a name would run past
                    // the payload. Names reach InputData and OutputData only within the model's
                    // DSP counts, and there they are stored without SafeChar.
                    for (int i = 0; i < inputNUM && i < DSPdata.arrDetail[DevID].Input_name.Length; i++)
                    {
                        int pkID = 3 + (i * 15);
                        if (pkID + 15 > data.Length) break;
                        byte[] splitArr = new byte[15];
                        Array.Copy(data, pkID, splitArr, 0, 15);
                        DataStruct.tag_name tmpNAME = (DataStruct.tag_name)TConvert.BytesToStuct(splitArr, 0, typeof(DataStruct.tag_name));

                        DSPdata.arrDetail[DevID].Input_name[i].ID = (byte)i;
                        DSPdata.arrDetail[DevID].Input_name[i].Name_Type = NameType.INPUT_NAME;
                        DSPdata.arrDetail[DevID].Input_name[i].Name_Char = TConvert.SafeChar(tmpNAME.name);
                        DSPdata.arrDetail[DevID].Input_name[i].Name_String = kStruct.trimChartoString(DSPdata.arrDetail[DevID].Input_name[i].Name_Char);
                        if (i < DSPdata.arrDevice[DevID].ModelData.Input_DSP)
                        {
                            DSPdata.arrDevice[DevID].InputData[i].name = tmpNAME.name;
                        }
                    }

                    for (int i = 0; i < outputNUM && i < DSPdata.arrDetail[DevID].Output_name.Length; i++)
                    {

                        int pkID = 3 + ((i + inputNUM) * 15);
                        if (pkID + 15 > data.Length) break;
                        byte[] splitArr = new byte[15];
                        Array.Copy(data, pkID, splitArr, 0, 15);
                        DataStruct.tag_name tmpNAME = (DataStruct.tag_name)TConvert.BytesToStuct(splitArr, 0, typeof(DataStruct.tag_name));

                        DSPdata.arrDetail[DevID].Output_name[i].ID = (byte)i;
                        DSPdata.arrDetail[DevID].Output_name[i].Name_Type = NameType.OUTPUT_NAME;
                        DSPdata.arrDetail[DevID].Output_name[i].Name_Char = TConvert.SafeChar(tmpNAME.name);
                        DSPdata.arrDetail[DevID].Output_name[i].Name_String = kStruct.trimChartoString(DSPdata.arrDetail[DevID].Output_name[i].Name_Char);

                        if (i < DSPdata.arrDevice[DevID].ModelData.Output_DSP)
                            DSPdata.arrDevice[DevID].OutputData[i].name = tmpNAME.name;
                    }

                    for (int i = 0; i < presetNUM && i < DSPdata.arrDetail[DevID].Preset_name.Length; i++)
                    {

                        int pkID = 3 + ((i + inputNUM + outputNUM) * 15);
                        if (pkID + 15 > data.Length) break;
                        byte[] splitArr = new byte[15];
                        Array.Copy(data, pkID, splitArr, 0, 15);
                        DataStruct.tag_name tmpNAME = (DataStruct.tag_name)TConvert.BytesToStuct(splitArr, 0, typeof(DataStruct.tag_name));

                        DSPdata.arrDetail[DevID].Preset_name[i].ID = (byte)i;
                        DSPdata.arrDetail[DevID].Preset_name[i].Name_Type = NameType.PRESET_NAME;
                        DSPdata.arrDetail[DevID].Preset_name[i].Name_Char = TConvert.SafeChar(tmpNAME.name);
                        DSPdata.arrDetail[DevID].Preset_name[i].Name_String = kStruct.trimChartoString(DSPdata.arrDetail[DevID].Preset_name[i].Name_Char);
                    }
                    // Marks detail slot 2 and asks for the next stage with GET_DEV_2_REQ. The
                    // branch then reaches the final return false.
                    DSPdata.arrDetail[DevID].DSP_Detail_State[2].Success();
                    DSPdata.DeviceAr[DevID].ReciveAbility(kDetail.NAME);
                    DSPdata.DeviceAr[DevID].SetResponse(Ctr_Responce.GET_DEV_2_REQ);
                }
                else if (msg == DataStruct.MsgType.MSG_CURRENT_PRESET_SAVE_RES)
                {
                    if (DevID < 0) return true;
                }
                else if (msg == DataStruct.MsgType.MSG_DISABLE_VOLUME_RES)
                {
                    if (DevID < 0) return true;
                    // The volume type is taken from the preset_no byte of the reply.
                    DSPdata.arrDevice[DevID].DeviceDetail.VolumeType = preset_no;
                }
            }
            else if (typ < 90) //0x08_Control 
            {
                if (msg == DataStruct.MsgType.MSG_WIFI_CONFIG_RES)
                {
                    if (DevID < 0) return true;
                    // The preset_no byte is cast to kSTATE to give the Wi-Fi state. Detail slot 8
                    // is marked and the WIFI_CONFIG task is finished.
                    DSPdata.DeviceAr[DevID].WifiEnable = (kSTATE)preset_no;
                    DSPdata.arrDetail[DevID].DSP_Detail_State[8].Success();
                    DSPdata.DeviceAr[DevID].TaskFinish(kDetail.WIFI_CONFIG);
                }
                else if (msg == DataStruct.MsgType.MSG_BRIGHTNESS_SET_RES)
                {
                    if (DevID < 0) return true;
                    // The brightness comes from the first payload byte and raises both the LED
                    // colour counter and the brightness counter.
                    byte bright = data[0];
                    DSPdata.DeviceAr[DevID].Brightness = bright;
                    DSPdata.DeviceAr[DevID].Response.LEDcoorRes++;
                    DSPdata.DeviceAr[DevID].Response.BrightnessRes++;
                    CtrRES = Ctr_Responce.PANEL_BRIGHT;
                }
                else if (msg == DataStruct.MsgType.MSG_CONFIG_RES)
                {
                    if (DevID < 0) return true;
                    DataStruct.Cfg cfgData = (DataStruct.Cfg)TConvert.BytesToStuct(data, 0, typeof(DataStruct.Cfg));
                    CONFIG_RES(ReciveIPstring, ReciveMACstring, DevID, cfgData);
                }
                else if (msg == DataStruct.MsgType.MSG_CHANNEL_DATA_RES)
                {
                    if (DevID < 0) return true;
                    // The sender's MAC bytes are stored before the channel data is parsed, even
                    // when that parsing returns early.
                    DSPdata.arrDevice[DevID].dsp_MAC = dev_MAC;
                    ChannelDataRES(DevID, data);
                }
                else if (msg == DataStruct.MsgType.MSG_POWERCORE_RES)
                {
                    if (DevID < 0) return true;
                    // Only the payload is passed on. The device index serves only to reject
                    // unknown senders.
                    ManagePowerCore.RecivePowerCoreData(data);
                    return true;
                }

            }
            else if (typ < 100) //0x09_Memory
            {
                if (msg == DataStruct.MsgType.MSG_MEMORY_RES)
                {
                    if (DevID < 0) return true;
                    // Any exception from ReciveMemory is caught and discarded, and the reply still
                    // returns true.
                    try
                    {
                        DSPdata.DeviceAr[DevID].ReciveMemory(data, DataSize);
                    }
                    catch (Exception)
                    {

                    }
                    return true;
                }
            }
            // Reached when no band or message matched, and by the branches listed above that act
            // without returning.
            return false;
        }
    }
}
