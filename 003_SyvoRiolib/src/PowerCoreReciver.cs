/*
 * Processes messages and search replies arriving from PowerCore devices. Devices live in two
 * parallel arrays, arrPowerCore and PowerCoreAr, and both are indexed by the same device ID.
 * Search replies go through DrawDeviceList, which refreshes a device with a known MAC or appends
 * one with a new MAC to both arrays. PowerCoreMSGrecive dispatches on message type. It updates
 * connection mode, stores the handshake key, or strips the PowerCore header and passes the payload
 * to PowerCoreDataRecive. That method splits the payload into Modbus blocks for the device.
 */
using System;

namespace SyvoRio.lib
{
    /// <summary>
    /// PowerCore Reciver process
    /// </summary>
    public partial class PowerCoreReciver : PowerCore 
    {
        #region - MSG_RECIVE Processing -
        public static void DEV_SEARCH_RES(string ReciveIPstring, string ReciveMACstring, DataStruct.tag_dev dev)
        {
            int recID;
            // The flag ends up true only when DrawDeviceList returns -1, which happens when the
            // MAC was already listed.
            ConnDSP.CreateDeviceModule = false;
            recID = PowerCoreReciver.DrawDeviceList(dev, ReciveMACstring, ReciveIPstring);
            if (recID < 0) ConnDSP.CreateDeviceModule  = true;        
        }
        /// <summary>
        /// PowerCore Recive Message Debunk
        /// </summary>
        /// <param name="devID">devcce index number</param>
        /// <param name="ip">ip address</param>
        /// <param name="mac">mac address</param>
        /// <param name="typ">Recive Type</param>
        /// <param name="data">Recive Data</param>
        /// <param name="DataLen">Data Length</param>
        /// <param name="preset_no">preset number</param>
        public static void PowerCoreMSGrecive(int devID, string ip, string mac, DataStruct.MsgType typ, byte[] data, uint DataLen, byte preset_no)
        {
            // Both arrays are checked because they are grown together and are indexed with the
            // same ID.
            if (devID < 0 || devID >= arrPowerCore.Length || devID >= PowerCoreAr.Length) return;
            if(typ==DataStruct.MsgType.MSG_DEV_CONN_RES)
            {
                // A preset_no of 190 puts the device in BOOT_MODE.
                if (preset_no == 190)
                {
                    arrPowerCore[devID].dev_Mode = kStruct.DEV_MODE.BOOT_MODE;
                }
                else if(arrPowerCore[devID].dev_Mode == kStruct.DEV_MODE.DIS_CONNETC || arrPowerCore[devID].dev_Mode == 0) 
                {
                    arrPowerCore[devID].dev_Mode = kStruct.DEV_MODE.CONNECTED;
                }
                // Any preset other than 190 leaves the device CONNECTED, whatever mode it had
                // before.
                if (preset_no != 190) arrPowerCore[devID].dev_Mode = kStruct.DEV_MODE.CONNECTED;
                // Resets the alive counter each time a connection reply arrives.
                arrPowerCore[devID].AliveCount = 1;
                return;
            }
            else if(typ == DataStruct.MsgType.MSG_HANDSHAKE_RES)
            {
                // The first 16 bytes of the reply become the device's unique key before the device
                // object is told the handshake completed.
                if (data == null || data.Length < 16) return;
                Array.Copy(data, arrPowerCore[devID].unique, 16);
                PowerCoreAr[devID].HandShakeRes();
                return;
            }
            else if (typ == DataStruct.MsgType.MSG_POWERCORE_RES)
            {
                int pLen;
                PowerCore.msg_PowerCore PcoreMSG;
                if (data.Length < msg_PowerCore_Size) return;
                PcoreMSG = (PowerCore.msg_PowerCore)TConvert.BytesToStuct(data, typeof(PowerCore.msg_PowerCore));
                // Payload length is BlockSize times BlockNum. For example, 8 times 3 means 24
                // bytes must follow the header or the message is dropped.
                pLen = PcoreMSG.BlockSize * PcoreMSG.BlockNum;
                if (data.Length < msg_PowerCore_Size+pLen) return;
                // A zero or negative product (from an empty block count) ends processing before
                // any buffer is allocated.
                if (pLen <= 0) return;
                byte[] pdata = new byte[pLen];
                Array.Copy(data, msg_PowerCore_Size, pdata, 0,pLen);
                PowerCoreDataRecive(devID,PcoreMSG, pdata);
            }
        }
        #endregion
        /// <summary>
        /// PowerCore Recive Data Processing
        /// </summary>
        /// <param name="devID">device index number</param>
        /// <param name="Pmsg">PowerCore Message Structure cast</param>
        /// <param name="data">Recive Data</param>
        private static void PowerCoreDataRecive(int devID, PowerCore.msg_PowerCore Pmsg, byte[] data)
        {
            // Only MODBUS_DATA_RES is handled; other commands are ignored.
            if(Pmsg.CMD==PowerCoreMSG.MODBUS_DATA_RES)
            {
                int dlen, readptr;
                dlen = Pmsg.BlockSize * Pmsg.BlockNum;
                if (data.Length+1 < dlen) return;
                readptr = 0;
                // Blocks are read at a stride of tag_ModbusDataResponse_Size, and each is cast to
                // a ModbusDataResponse and handed to the device in order.
                for (int n = 0; n < Pmsg.BlockNum; n++)
                {
                    PowerCoreAr[devID].ModbusDataRecive((PowerCore.ModbusDataResponse)TConvert.BytesToStuct(data, readptr, typeof(PowerCore.ModbusDataResponse)));
                    readptr += tag_ModbusDataResponse_Size;
                }
                // The response counter rises once per message, not once per block.
                PowerCoreAr[devID].PCoreRes.DataRegister_res++;
               return;
            }
        }

    }
    /// <summary>
    /// DeviceList Add and Update
    /// </summary>
    public partial class PowerCoreReciver : PowerCore
    {
        /// <summary>
        /// Search Reponse DeviceList Update
        /// </summary>
        /// <param name="recive_Dev">Recive Device Structure</param>
        /// <param name="MACdev">mac address</param>
        /// <param name="IPdev">ip address</param>
        public static int DrawDeviceList(DataStruct.tag_dev recive_Dev, string MACdev, string IPdev)
        {
            int cnt;
            #region - exist -
            // The search compares MAC strings against every existing entry, so the MAC is the
            // identity of a device across searches.
            cnt = arrPowerCore.Length;
            for (int n = 0; n < cnt; n++)
            {
                if (arrPowerCore[n].DeviceMAC == MACdev)
                {
                    // respawn device update
                    arrPowerCore[n].DeviceDetail = recive_Dev;
                    arrPowerCore[n].devName = trimChartoString(recive_Dev.deviceName);
                    arrPowerCore[n].DeviceIP = IPdev;
                    arrPowerCore[n].PcoreModelID = recive_Dev.SubModel;
                    // A known device has its details, name, IP and model refreshed and is
                    // reconnected, and the method reports -1 instead of an index.
                    PowerCore.ConnectPowerCore(n);
                    return -1;
                }
            }
            #endregion
            #region - new -
            // A new device takes index cnt, the old length. For example, with 2 devices listed a
            // new MAC grows both arrays to 3 and returns 2.
            Array.Resize(ref arrPowerCore, cnt + 1);
            Array.Resize(ref PowerCoreAr, cnt + 1);
            arrPowerCore[cnt] = new tag_PowerCore_device(cnt);
            arrPowerCore[cnt].DeviceDetail = recive_Dev;
            arrPowerCore[cnt].ID = cnt;
            arrPowerCore[cnt].devName = trimChartoString(recive_Dev.deviceName);
            arrPowerCore[cnt].DeviceMAC = MACdev;
            arrPowerCore[cnt].DeviceIP = IPdev;
            arrPowerCore[cnt].PcoreModelID = recive_Dev.SubModel;
            arrPowerCore[cnt].checksum = rndnumm(256);
            PowerCoreAr[cnt] = new PowerCoreDevice(cnt);
            PdevCount++;
            return cnt;
            #endregion          
        }
    }
}
