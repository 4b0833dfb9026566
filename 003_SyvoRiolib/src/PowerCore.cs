/*
 * Defines the marshaled structures and static tables for Modbus gateway devices, together with the
 * UDP senders that talk to them. Model, register and detail libraries sit in static arrays with
 * separate count fields, and connected devices live in arrPowerCore, indexed by the same device ID
 * every sender here takes. Commands go out as a header-only message, as a msg_PowerCore header
 * alone or followed by one register record, or split into 256-byte packets by sendUDP. The size
 * fields are computed once from the marshaled layouts, and two of them size the command buffers.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace SyvoRio.lib
{
    public class PowerCore : kStruct
    {
        /// <summary>
        /// Sizes come from Marshal.SizeOf, so they include the fixed ByValArray and ByValTStr
        /// lengths declared on each struct.
        /// </summary>
        public static int msg_PowerCore_Size = Marshal.SizeOf(typeof(msg_PowerCore));
        public static int tag_ModbusModelLIB_Size = Marshal.SizeOf(typeof(tag_ModbusModelLIB));
        public static int tag_ModbusRegisterLIB_Size = Marshal.SizeOf(typeof(tag_ModbusRegisterLIB));
        public static int tag_ModbusRegisterDetailLIB_Size = Marshal.SizeOf(typeof(tag_ModbusRegisterDetail));
        public static int tag_ModbusRegisterData_Size = Marshal.SizeOf(typeof(ModbusRegisterData));
        public static int tag_ModbusDataResponse_Size = Marshal.SizeOf(typeof(ModbusDataResponse));
        /// <summary>
        /// Command header placed at the start of each PowerCore request; BlockSize and BlockNum
        /// describe any records that follow it, and the constructor allocates Reserved at its
        /// declared 32 bytes.
        /// </summary>
        public struct msg_PowerCore
        {
            public PowerCoreMSG CMD;
            public int BlockSize;
            public int BlockNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] Reserved;
            public msg_PowerCore(PowerCoreMSG msg)
            {
                CMD = msg;
                BlockSize = 0;
                BlockNum = 0;
                Reserved = new byte[32];
            }
        }

        public struct tag_ModbusModelLIB
        {
            public int ID;
            public ushort ManufacturerID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string DeviceName;
            public ushort DeviceTypeID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public byte[] spare;

            /// <summary>
            /// The byte parameter is never read; calling this constructor sets every field, with an
            /// empty name and spare allocated at its declared 255 bytes.
            /// </summary>
            public tag_ModbusModelLIB(byte n)
            {
                ID = 0; ManufacturerID = 0; DeviceName = ""; DeviceTypeID = 0;
                spare = new byte[255];
            }

        }

        /// <summary>
        /// Holds one value with its display metadata; unlike the library structs it has no
        /// marshaling attributes, so Name is an ordinary managed string.
        /// </summary>
        public struct tag_ModbusResponse
        {

            public ushort SlaveAddress; // modbus slave address
            public ushort RegisterAddress; // modbus register address
            public string Name; // register, child name
            public PowerCoreUnitType Unit;
            public PowerCoreDataType DataType;
            public PowerCoreReslution Reslution;
            public double Value;
            public byte visible;

            public tag_ModbusResponse(ushort addr, ushort reg, string regName, byte vis,
                PowerCoreUnitType unit, PowerCoreDataType datatype, PowerCoreReslution reslution)
            {
                SlaveAddress = addr; RegisterAddress = reg; Name = regName; Unit = unit;
                DataType = datatype; Reslution = reslution; visible = vis; Value = 0;
            }
        }
        /// <summary>
        /// One library register: the model it belongs to, its start address, RequestNum registers
        /// to read, the function code, and Enable, which must be above zero for a device to use it.
        /// </summary>
        public struct tag_ModbusRegisterLIB
        {
            public int ID;
            public ushort ModelID; // modbus slave model id
            public ushort RegisterAddress; // modbus register address
            public byte RegisterSize;
            public byte RequestNum;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string RegisterName; // register name

            public PowerCoreUnitType UnitType;
            public PowerCoreDataType DataType;
            public PowerCoreReslution Reslution;
            public ModbusFunctionCode FunctionCode;
            public byte Enable;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public byte[] spare;
            /// <summary>
            /// Defaults to a disabled read-holding-registers entry with resolution RES_1.
            /// </summary>
            public tag_ModbusRegisterLIB(byte n)
            {
                ID = 0;
                ModelID = 0; RegisterAddress = 0; RegisterSize = 0; RequestNum = 0; RegisterName = "";
                UnitType = PowerCoreUnitType.UNKNOWN; DataType = PowerCoreDataType.UNKNOWN;
                Reslution = PowerCoreReslution.RES_1;
                FunctionCode = ModbusFunctionCode.ReadHoldingRegisters;
                Enable = 0;
                spare = new byte[255];
            }
        }

        /// <summary>
        /// Child field of a register, linked by RegisterID to tag_ModbusRegisterLIB.ID; ByteNum,
        /// the types and Enable are passed on when a device builds its response table.
        /// </summary>
        public struct tag_ModbusRegisterDetail
        {
            public int ID;
            public int RegisterID; // modbus register id
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string DetailName; // register, child name
            public byte ByteNum;
            public PowerCoreUnitType UnitType;
            public PowerCoreDataType DataType;
            public PowerCoreReslution Reslution;
            public byte Enable;
            public byte ShowMainPage;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public byte[] spare;

            public tag_ModbusRegisterDetail(byte n)
            {
                ID = 0;
                RegisterID = 0; DetailName = ""; ByteNum = 0; UnitType = PowerCoreUnitType.UNKNOWN; DataType = PowerCoreDataType.UNKNOWN;
                Reslution = PowerCoreReslution.RES_1; Enable = 0; ShowMainPage = 0; spare = new byte[255];
            }
        }

        /// <summary>
        /// Entry 0 of each name table is a placeholder for no manufacturer or no type.
        /// </summary>
        public static string[] Manufacturer = new string[] { "NON_MANUFACTURER", "Siemens", "Schneider", "ABB",
            "Mitsubishi", "Omron", "Delta", "LSIS", "Panasonic", "Fuji" };
        public static string[] Device_Type = new string[] { "NON_TYPE", "PLC", "HMI", "Inverter", "Meter", "Temperature Controller", "I/O Module" };
        //--------------Device----------------
        public struct tag_PowerCore_device
        {
            public DataStruct.tag_dev DeviceDetail;

            public int ID;
            /// <summary>
            /// PcoreModelID is used as an index into ModbusModelLIB, not matched against its ID
            /// field.
            /// </summary>
            public int PcoreModelID; // ModbusModelLIB ID
            public int PcoreSlaveAddress; // modbus slave address
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string DeviceIP;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string DeviceMAC;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string devName;
            public kStruct.DEV_MODE dev_Mode;

            /// <summary>
            /// checksum goes out with every handshake, and together with unique it is decoded into
            /// serial when a handshake reply is handled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] checksum; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] unique;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public string serial;
            /// <summary>
            /// AliveCount rises on each alive-check tick and is set back to 1 by a handshake reply;
            /// the check uses it to mark the device offline or to stop connect retries.
            /// </summary>
            public int AliveCount;
            /// <summary>
            /// Stores n as ID and leaves the mode at UN_KNOW, so the alive check starts by sending
            /// connect requests.
            /// </summary>
            public tag_PowerCore_device(int n)
            {
                PcoreSlaveAddress = 0; DeviceDetail = new DataStruct.tag_dev();
                ID = n; PcoreModelID = 0; DeviceIP = ""; DeviceMAC = "";
                devName = ""; dev_Mode = DEV_MODE.UN_KNOW; checksum = new byte[16]; unique = new byte[16]; serial = "";
                AliveCount = 0;
            }
        }

        /// <summary>
        /// Reading returned by a device; Data holds DataCount valid bytes of a 255-byte block and
        /// is matched to a register by RegisterAddress.
        /// </summary>
        public struct ModbusDataResponse
        {
            public ushort SlaveModel;
            public byte SlaveAddress;
            public ModbusFunctionCode FunctionCode;
            public ushort RegisterAddress;
            public ushort Quantity;
            public byte DataCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public byte[] Data;
        }

        /// <summary>
        /// One register-read setup sent to a device, built from a library register and the chosen
        /// slave address.
        /// </summary>
        public struct ModbusRegisterData
        {
            public ushort SlaveModel;
            public byte SlaveAddress;
            public ModbusFunctionCode FunctionCode;
            public ushort StartAddress;
            public ushort Quantity;
            public PowerCoreUnitType UnitType;
            public PowerCoreDataType DataType;
            public PowerCoreReslution Reslution;
            public byte RegisterCount;
        }
        /// <summary>
        /// Count fields are kept apart from their arrays, which start empty; device setup loops
        /// over registers up to ModbusRegisternum, not the array length.
        /// </summary>
        public static int ModbusModelnum = 0;
        public static tag_ModbusModelLIB[] ModbusModelLIB = new tag_ModbusModelLIB[0];

        public static int ModbusRegisternum = 0;
        public static tag_ModbusRegisterLIB[] ModbusRegisterLIB = new tag_ModbusRegisterLIB[0];

        public static int ModbusRegisterDetailnum = 0;
        public static tag_ModbusRegisterDetail[] ModbusRegisterDetailLIB = new tag_ModbusRegisterDetail[0];


        /// <summary>
        /// Four scale factors, one decade apart, from 1 down to 0.001.
        /// </summary>
        public static double[] Reslution_Value = new double[] { 1.0, 0.1, 0.01, 0.001 };

        /// <summary>
        /// PdevCount bounds the loops over arrPowerCore in the alive check.
        /// </summary>
        public static int PdevCount = 0;

        public static tag_PowerCore_device[] arrPowerCore = new tag_PowerCore_device[0];

        public static PowerCoreDevice[] PowerCoreAr = new PowerCoreDevice[0];

        /// <summary>
        /// Resets the count and both device arrays together so they stay in step.
        /// </summary>
        public static void ClearDevice()
        {
            PdevCount = 0;
            arrPowerCore = new tag_PowerCore_device[0];
            PowerCoreAr = new PowerCoreDevice[0];
        }

        /// <summary>
        /// Sends the stored checksum bytes with the current LED state in the preset_no slot.
        /// </summary>
        public static void SendHandShake(int devID)
        {
            sendUDP(arrPowerCore[devID].DeviceIP, DataStruct.MsgType.MSG_POWERCORE_HANDSHAKE_RESPONSE, arrPowerCore[devID].checksum, kStruct.ledState);
        }

        public static void ConnectPowerCore(int devID)
        {
            sendUDP(arrPowerCore[devID].DeviceIP, DataStruct.MsgType.MSG_POWERCORE_CNCT_REQ);
        }

        public static void SetDeviceWIFIhost(int devID, string ssid, string password)
        {
            // Both strings are cut to 64 characters; the loop reads exactly 64 entries from each
            // result and writes them into str1 and str2.
            char[] ssd = trimStringtoChar(ssid, 64);
            char[] pas = trimStringtoChar(password, 64);
            DataStruct.Cfg Setting = new DataStruct.Cfg(0);
            Setting.id = DataStruct.cfg_ID.ID_WIFI;
            Setting.cmd = 1;
            for (int i = 0; i < 64; i++)
            {
                Setting.str1[i] = ssd[i];
                Setting.str2[i] = pas[i];
            }
            byte[] bData = TConvert.StructToBytes(Setting);
            // The config struct goes through the fragmenting sendUDP with ledFP 0.
            sendUDP(arrPowerCore[devID].DeviceIP, DataStruct.MsgType.MSG_CFG_REQ, bData, 0);
        }

        public static void GetDeviceRegister(int devID)
        {

        }



        /// <summary>
        /// Splits data into 256-byte packets numbered from 0, with the last one carrying the
        /// remainder. Example: 600 bytes give pkt_total_num = (600 + 255) / 256 = 3, sent with
        /// data_len 256, 256 and 88, each as data_len + Msgheader bytes. Empty data sends nothing.
        /// </summary>
        public static void sendUDP(string ip, DataStruct.MsgType msg_type, byte[] data, byte ledFP)
        {
            int nLen = data.Length;
            DataStruct.Msg IntrospecifictionMessage = new DataStruct.Msg();
            IntrospecifictionMessage = new DataStruct.Msg();
            IntrospecifictionMessage.data = new byte[256];
            IntrospecifictionMessage.magic = DataStruct.MSG_MAGIG;
            IntrospecifictionMessage.pkt_total_num = (UInt16)((nLen + 256 - 1) / 256);
            IntrospecifictionMessage.msg_type = (byte)msg_type;
            IntrospecifictionMessage.preset_no = ledFP;
            for (byte i = 0; i < IntrospecifictionMessage.pkt_total_num; i++)
            {
                if (i == (IntrospecifictionMessage.pkt_total_num - 1))
                    IntrospecifictionMessage.data_len = (UInt16)(nLen - i * 256);
                else
                    IntrospecifictionMessage.data_len = 256;
                IntrospecifictionMessage.pkt_no = i;
                DataStruct.memcpy(data, 256 * i, IntrospecifictionMessage.data, 0, IntrospecifictionMessage.data_len);

                ConnDSP.sendUDPmsg(IntrospecifictionMessage, IntrospecifictionMessage.data_len + DataStruct.Msgheader, ip);

            }
        }
        /// <summary>
        /// Sends a header-only message of the given type straight to the address.
        /// </summary>
        public static void sendUDP(string ip, DataStruct.MsgType msg_type)
        {
            DataStruct.Msg IntrospecifictionMessage = new DataStruct.Msg(msg_type, 2, 1, 0, 0);
            byte[] senddata = TConvert.StructToBytes(IntrospecifictionMessage);
            ConnDSP.DirectSendUDP(IntrospecifictionMessage, ip);
        }

        /// <summary>
        /// Sends a lone msg_PowerCore header whose length field is msg_PowerCore_Size.
        /// </summary>
        public static void sendPCoreData(int PCoreDevID, PowerCoreMSG cmdMSG)
        {
            msg_PowerCore PcoreUdpCMD = new msg_PowerCore(cmdMSG);
            byte[] Buf = TConvert.StructToBytes(PcoreUdpCMD);
            DataStruct.Msg IntrospecifictionMessage = new DataStruct.Msg(DataStruct.MsgType.MSG_POWERCORE_REQ, (ushort)msg_PowerCore_Size, 1, 0, 0);
            Array.Copy(Buf, IntrospecifictionMessage.data, Buf.Length);
            ConnDSP.DirectSendUDP(IntrospecifictionMessage, arrPowerCore[PCoreDevID].DeviceIP);
        }

        /// <summary>
        /// Sends one datagram per register record, each a msg_PowerCore header with BlockSize of
        /// one record and BlockNum 1, followed by that record. Three records give three datagrams
        /// of msg_PowerCore_Size + tag_ModbusRegisterData_Size bytes; an empty array sends nothing.
        /// </summary>
        public static void sendPCoreData(int PCoreDevID, PowerCoreMSG cmdMSG, ModbusRegisterData[] data)
        {
            int ArLen = data.Length;
            if (ArLen <= 0) return;
            int Len = 0;
            for (int k = 0; k < ArLen; k++)
            {
                byte[] Buf = new byte[msg_PowerCore_Size + tag_ModbusRegisterData_Size];
                Len = 0;
                msg_PowerCore PcoreUdpCMD = new msg_PowerCore(cmdMSG);
                PcoreUdpCMD.BlockSize = tag_ModbusRegisterData_Size; PcoreUdpCMD.BlockNum = 1;
                byte[] headerBuf = TConvert.StructToBytes(PcoreUdpCMD);
                Array.Copy(headerBuf, 0, Buf, Len, headerBuf.Length);
                Len += msg_PowerCore_Size;

                headerBuf = TConvert.StructToBytes(data[k]);
                Array.Copy(headerBuf, 0, Buf, Len, headerBuf.Length);

                ConnDSP.DirectSendUDP(DataStruct.MsgType.MSG_POWERCORE_REQ_EX, arrPowerCore[PCoreDevID].DeviceIP, Buf);
            }

        }
    }
}
