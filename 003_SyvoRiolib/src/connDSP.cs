/*
 * Handles UDP traffic between this PC and DSP devices over one shared UdpClient, which is bound to
 * DSPport and joined to a multicast group. The sendUDP overloads build outgoing requests as Msg
 * structs and split them into MSG_DATA_LEN-sized packets; UDPsender sends them. ReciveUDP takes
 * each incoming datagram, re-arms itself and hands the datagram to ReciveDSPdataTask. That method
 * decodes one of three header layouts, matches the sender by IP or MAC, rebuilds multi-packet
 * replies in per-sender buffers, and dispatches to level handlers, DSPreciver, PowerCoreReciver,
 * or the firmware and backup logic. Sends that must follow a reply are posted in the static intRES
 * field and run by the 1 ms LoopTimmerFunction; nearly all state lives in static fields these
 * paths share.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using SyvoRio.lib;

namespace SyvoRio.lib;

/// <summary>
/// UDP communication with DSP
/// </summary>
public class ConnDSP : DSPdata
{
    #region Data Window
    /// <summary>
    /// Used as the socket receive timeout in milliseconds, and also as the pause SearchBoardcastDSP
    /// takes before it starts its address sweep.
    /// </summary>
    private const int UDP_timeout = 1000;
    /// <summary>
    /// Socket receive buffer of 1048576 bytes (1024 × 1024), set in UDPconnect so bursts of
    /// multi-packet replies can queue while a callback is still handling an earlier datagram.
    /// </summary>
    private const int UDP_buffer = 1048576;
    /// <summary>
    /// Both the local port bound in UDPconnect and the destination port of every send, so devices
    /// reply to the same port number the PC sends from.
    /// </summary>
    private static int DSPport = 6001;
    public const int Device_buffer = 4096000;
    /// <summary>
    /// Multicast group as a string; DisConnectDSP and sendUDP(msg_type) send to it, and MultIP must
    /// stay a parseable IPv4 address because mcastAddress is parsed from it once, when the type
    /// loads.
    /// </summary>
    public static string MultIP = "224.0.2.3";
    public static System.Net.IPAddress mcastAddress = System.Net.IPAddress.Parse(MultIP);
    /// <summary>
    /// The one client that every send and receive in this class uses; UDPconnect configures and
    /// binds it and UDPdisconnect closes it.
    /// </summary>
    static UdpClient DSPconn = new UdpClient();
    /// <summary>
    /// Create device in memory if DSP not found
    /// </summary>
    public static bool CreateDeviceModule = true;
    #region Firmware update variable
    public static kStruct.tag_module_header FirmwareUpdateHeader = new kStruct.tag_module_header((byte)0);
    /// <summary>
    /// Firmware image that InitialFirmware resizes to binSize and fills. The sendFirmware overloads
    /// slice it into packets and SendUPD uploads it whole; while it is empty the computed packet
    /// total is 0.
    /// </summary>
    static byte[] buffFirmware = new byte[0];
    /// <summary>
    /// DSP IP string for firmware update
    /// </summary>
    public static string SendFirmwareIP;
    /// <summary>
    /// Firmware init packet number
    /// </summary>
    public static int SendFirmwarePKTno = 0;
    /// <summary>
    /// Device no. for firmware update
    /// </summary>
    public static int FirmwareUpdateDEVid;
    /// <summary>
    /// Version string for firmware update
    /// </summary>
    public static string FirmwareUpdateVersion;
    /// <summary>
    /// Taken from the target device's model data in InitialFirmware, together with
    /// FirmwareUpdateDEVid and SendFirmwareIP.
    /// </summary>
    public static kStruct.Device_MCU_TYPE FirmwareMCUupdateType;
    /// <summary>
    /// State flag for device firmware update
    /// </summary>
    public static bool FirmwareUpdate = false;
    /// <summary>
    /// Update backup data to preset
    /// </summary>
    public static int FirmwareUpdateBackupParam = 0;
    /// <summary>
    /// cancel update firmware process 
    /// </summary>
    public static bool FirmwareUpdateCancel = false;
    /// <summary>
    /// restore backup parameter data when firmeware update success
    /// </summary>
    public static bool RestoreBackupData = false;
    #endregion Firmware Update variable
    public static bool SendSceneGroupData = false;

    #region DSP data
    public static int devID_return_name;
    public static kStruct.tag_Param_RES DSP_Param_RES = default(kStruct.tag_Param_RES);
    /// <summary>
    /// One slot per backed-up preset, indexed by preset_no of MSG_BACKUP_RES; replies with
    /// preset_no of 7 or more are dropped before any copy.
    /// </summary>
    public static DataStruct.tag_parameters_send[] BackupParam = new DataStruct.tag_parameters_send[7];
    /// <summary>
    /// False while SearchBoardcastDSP is sweeping the subnet and set true when the sweep loop ends.
    /// </summary>
    public static bool BoardcastSend = false;

    public static bool FeedBackEnable = true;
    public static string FeedBackResOnce = "";
    public static int FeedBackEnableCount = 0;
    public static int FeedBackLAG = 0;
    #endregion
    public static int frmRes_Channel = 0;
    /// <summary>
    /// data = ParamValDataTable()
    /// data[0] = channel value
    /// data[1] = Func value
    /// data[2] = set= channel , get on dsp = dsp no.
    /// 
    /// Function 
    /// Param Pressed = 0,  ret= GAIN refresh
    /// Level Get = 1 
    /// Param Name Get = 2 
    /// Param Gain = 3 , Get Save
    /// Param Value = 4 , Get Form
    /// Param List = 5, Get Form
    /// Param History = 6, Get Form
    /// Level Set = 7 , Set Slider
    /// </summary>
    public static kStruct.Frm_Responce frmRes = kStruct.Frm_Responce.NON_RES;
    public static kStruct.Ctr_Responce CtrRES = kStruct.Ctr_Responce.NON_RES;
    public static kStruct.Ctr_Responce[] CtrRESproperty = new kStruct.Ctr_Responce[10];
    /// <summary>
    /// Response code of the last parameter reply (DSPresponse.paramResUpdate); the main window
    /// handles it and sets it back to NONE.
    /// </summary>
    public static kStruct.Ctr_Responce paramRES = kStruct.Ctr_Responce.NONE;
    /// <summary>
    /// Address bytes of the network adapter in use.
    /// </summary>
    public static byte[] NetworkIP { get { return ManageNetwork.CurrentAdapter.IPbyte; } }

    /// <summary>
    /// Outcome flag for firmware and backup work: the receive path writes FIRMWARE_UPDATE_FALSE,
    /// FIRMWARE_UPDATE_SUCCESS or BACKUP_SUCCESS here for other code to read.
    /// </summary>
    public static kStruct.DSP_Responce DSPres = kStruct.DSP_Responce.NONres;
    /// <summary>
    /// One-slot mailbox from the receive path to LoopTimmerFunction, which reads and clears it on
    /// each tick; when two requests are written before a tick, only the later one is acted on.
    /// </summary>
    public static kStruct.DSP_Responce intRES = kStruct.DSP_Responce.NONres;

    public static int RESdevice = 0;

    //FIR transection
    public static bool CoeffsSend = false;

    //************** Xover save Round Robin ************************
    public static kStruct.tag_RES_xover Proc_Xover_RES;
    /// <summary>
    /// Destination of the scene load request that LoopTimmerFunction sends when intRES is
    /// SCENE_SAVE_SUCCESS.
    /// </summary>
    public static string intRES_IPstring;
    //************** Save Round Robin ************************
    public static bool SaveSence = false;
    public static int SaveSencePass = 255;//wait for DSP respond

    /// <summary>
    /// Packet number for the next FIR or firmware send by LoopTimmerFunction. The receive path sets
    /// it to the acknowledged packet plus one to move on, or to the same packet to resend it.
    /// </summary>
    public static int SendPKT;
    /// <summary>
    /// IP String for CUE send
    /// </summary>
    public static string SendIP;
    /// <summary>
    /// Index of the firCUE entry that StartSendFIR picked.
    /// </summary>
    public static int SendCue;

    /// <summary>
    /// firIPcue, firDataCue and firChannelCue form a 32-slot queue of pending FIR sends kept in
    /// parallel arrays; a null or empty IP marks a free slot, and when all 32 are taken SendFIRcue
    /// does not store the new entry.
    /// </summary>
    private static string[] firIPcue = new string[32];
    private static DataStruct.tag_fir[] firDataCue = new DataStruct.tag_fir[32];
    private static int[] firChannelCue = new int[32];
    /// <summary>
    /// True from the moment SendCueFIR starts a queued FIR transfer until the last packet of its
    /// MSG_FIR_DATA_RES arrives, so only one queued FIR transfer is in flight at a time.
    /// </summary>
    private static bool firCueBusy = false;

    /// <summary>
    /// Reassembly buffer for one backed-up preset: the size of tag_parameters_send plus 16 bytes of
    /// slack. CopyPacket rejects any packet that would run past its end.
    /// </summary>
    private static byte[] BackupBuff = new byte[System.Runtime.InteropServices.Marshal.SizeOf(typeof(DataStruct.tag_parameters_send)) + 16];
    /// <summary>
    /// Number of bytes copied from a reassembled level buffer into the device's LevelBuffer when a
    /// classic-layout level reply completes.
    /// </summary>
    public static int ClassicTagLevelLen = System.Runtime.InteropServices.Marshal.SizeOf(typeof(DataStruct.tag_level));
    static int tagNameSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(DataStruct.tag_param_name)) + 16;
    /// <summary>
    /// Per-sender reassembly buffers, found or grown by getBufferID. The single default element is
    /// not counted by BufferNum, so the first sender overwrites it rather than adding a second
    /// slot.
    /// </summary>
    private static kStruct.tag_dev_buff[] arrDevBuff = new kStruct.tag_dev_buff[1];

    /// <summary>
    /// Counts idle 1 ms loop ticks; it resets after reaching 34, which is when a master PC sends
    /// device levels.
    /// </summary>
    private static byte msCount = 0;
    /// <summary>
    /// Number of arrDevBuff slots in use, and the search bound in getBufferID; it matches the array
    /// length once the first sender has been registered.
    /// </summary>
    static int BufferNum = 0;
    public static IOside RES_IO_SIDE = IOside.INPUT;
    public static int RES_CHINDEX = 0;
    public static int GEQ_Load_ID = 0;
    private static byte[] testbuf = new byte[102400];
    #endregion

    /// <summary>
    /// Channel number sent with every packet of the FIR transfer in progress.
    /// </summary>
    public static int SendFIRchannel, SendFIRgroupMember;
    /// <summary>
    /// Coefficients of the FIR transfer in progress. StartSendFIR sets them, and LoopTimmerFunction
    /// resends them one packet at a time.
    /// </summary>
    static DataStruct.tag_fir tmpFIRsend;
    /// <summary>
    /// FIR send list of 255 entries; StartSendFIR uses only the first entry whose Active flag is
    /// set.
    /// </summary>
    public static kStruct.tag_FIR_CUE[] firCUE = new kStruct.tag_FIR_CUE[255];

    #region Events
    /// <summary>
    /// DSP Device response event reference IP address &
    /// frmRes_Message = 99 DSP found
    ///                = 98 No response for reset DSP
    ///                = 100 DSP Coeffs  trans complete
    /// </summary>
    /// <param name="ReciveType"></param>
    /// <param name="devID"></param>
    public delegate void DSPevent(kStruct.DSP_Responce ReciveType, int devID);
    /// <summary>
    /// Return DSP Responce Detail
    /// </summary>
    public static event DSPevent evnReciveData;
    /// <summary>
    /// Value Return Event
    /// </summary>
    /// <param name="chindex">DSP channel index</param>
    /// <param name="res">preset respond detail</param>
    public delegate void DSPparamRES(int chindex, kStruct.Ctr_Responce res);

    /// <summary>
    /// Send command responce event
    /// </summary>
    /// <param name="sender">DSP Object that send data</param>
    /// <param name="ReciveType">Recive Respond Type</param>
    /// <param name="ctrRes">Reference Detail</param>
    public delegate void ValueResponce(object sender, DataStruct.MsgType ReciveType, kStruct.Ctr_Responce ctrRes);
    #endregion

    public delegate void TimerAlive(byte State);
    public static event TimerAlive evnAliveTick;

    public delegate void DSPstatusEvent(string DSPip, int id);
    /// <summary>
    /// Raised for every status reply with the device's IP and index.
    /// </summary>
    public static event DSPstatusEvent evnStatus;
    public delegate void DEVresponseEvent(int devID, kDetail DetailRES, kSTATE stat);
    /// <summary>
    /// Raised when a device has answered one of its details.
    /// </summary>
    public static event DEVresponseEvent evnDEVresponse;
    /// <summary>
    /// Raises evnStatus; when no handler is attached, the null-conditional call does nothing.
    /// </summary>
    public static void StatusRES(string DSPip, int id) { evnStatus?.Invoke(DSPip, id); }
    /// <summary>
    /// Raises evnDEVresponse for one device detail and its state; it does nothing when no handler
    /// is attached.
    /// </summary>
    public static void DetailRES(int devID, kDetail det, kSTATE stat) { evnDEVresponse?.Invoke(devID, det, stat); }

    /// <summary>
    /// Must run before SearchDevice, which calls tmrSearchDevice.Start and would fail on the null
    /// timer otherwise. The search timer gets a 1 ms interval but stays stopped, while the loop
    /// timer starts at once with a 1 ms period.
    /// </summary>
    public static void SetTimer()
    {
        tmrSearchDevice = new System.Timers.Timer(1);
        tmrSearchDevice.Elapsed += SearchTimer_Tick;
        LoopTimmer = new System.Threading.Timer(LoopTimmerFunction, null, 0, 1);
    }
    /// <summary>
    /// Reads intRES into a local and clears it before acting, so a request the receive path writes
    /// after the clear is kept for the next tick instead of being overwritten here.
    /// </summary>
    private static async void LoopTimmerFunction(Object? timerState)
    {

        kStruct.DSP_Responce _intRES_ = intRES;
        intRES = kStruct.DSP_Responce.NONres;

        switch (_intRES_)
        {
            // Idle tick: msCount goes 1, 2 … 34, and at 34 it resets to 0, so a master PC sends
            // device levels about every 34 ms; the return skips the cases below.
            case kStruct.DSP_Responce.NONres:
                msCount++;
                if (msCount > 33)
                {
                    msCount = 0;
                    if (ConnPC.MyPCdata.pcMode == kStruct.PC_MODE.MASTER)
                    { await ConnPC.PC_DEVICE_LEVEL_SEND_ASYNC(); }
                }
                return;

            // After a successful scene save, asks the device at intRES_IPstring to load scene 0 so
            // that the saved data is reloaded.
            case kStruct.DSP_Responce.SCENE_SAVE_SUCCESS:
                sendUDP(intRES_IPstring, DataStruct.MsgType.MSG_SCENE_LOAD_REQ, 0);
                break;
            // Asks the device at SendIP for its full parameter set again.
            case kStruct.DSP_Responce.SCENE_RELOAD:
                sendUDP(SendIP, DataStruct.MsgType.MSG_PARAM_GET_REQ);
                break;
            // Sends packet SendPKT of tmpFIRsend to SendIP. The receive path has already set
            // SendPKT to the device's acknowledged packet plus one.
            case kStruct.DSP_Responce.FIR_SEND_PKT:
                sendUDP(SendIP, DataStruct.MsgType.MSG_FIR_DATA_SAVE_RES, tmpFIRsend, SendFIRchannel, SendPKT);
                break;
            // Sends packet SendPKT of the firmware image to SendFirmwareIP; it is either the same
            // packet again after an error, or the next one after a verified echo.
            case kStruct.DSP_Responce.FIRMWARE_SEND_PKT:
                sendFirmware(buffFirmware, SendPKT);
                break;
        }
    }
    /// <summary>
    /// Closes the shared client; a later send then throws inside UDPsender, whose catch reports the
    /// network state as false.
    /// </summary>
    public static void UDPdisconnect()
    {
        DSPconn.Close();
    }
    /// <summary>
    /// The order of steps matters: ExclusiveAddressUse must be set before Bind, the multicast join
    /// needs the bound socket, and BeginReceive comes last to start the receive callback chain. Any
    /// exception sets kStruct.erCode to 5 and leaves no receive pending.
    /// </summary>
    public static void UDPconnect()
    {
        try
        {

            DSPconn.ExclusiveAddressUse = false;
            DSPconn.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.IpTimeToLive, true);
            DSPconn.Client.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Any, DSPport));
            DSPconn.Client.ReceiveTimeout = UDP_timeout;
            DSPconn.Client.ReceiveBufferSize = UDP_buffer;
            // Joins the group on the adapter in use so that multicast replies reach this socket;
            // the next line sends outgoing multicast out of that same adapter.
            DSPconn.JoinMulticastGroup(mcastAddress, ManageNetwork.CurrentAdapter.IP);
            DSPconn.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.IP, System.Net.Sockets.SocketOptionName.MulticastInterface, ManageNetwork.CurrentAdapter.IP.GetAddressBytes());
            // Loopback is off so the PC does not receive its own multicast requests as replies.
            DSPconn.MulticastLoopback = false;
            DSPconn.BeginReceive(new AsyncCallback(ReciveUDP), DSPconn);
        }
        catch (Exception error)
        {
            kStruct.erCode = 5;
        }
    }
    private static void ReciveLoopUDP(IAsyncResult Result)
    {
        UdpClient recvUdp = (UdpClient)Result.AsyncState;
        IPEndPoint IPE = new IPEndPoint(IPAddress.Parse("0.0.0.0"), DSPport);
        while (!kStruct.ClosedStart)
        {
            UdpReceiveResult recv = recvUdp.ReceiveAsync().Result;
            byte[] Buffer_recive = recv.Buffer;
            IPE = recv.RemoteEndPoint;
            ReciveDSPdata(Buffer_recive, IPE.Address);
        }
    }
    /// <summary>
    /// Completes one pending receive and passes the datagram on, then starts the next BeginReceive,
    /// so exactly one receive is outstanding at any time. A SocketException is swallowed so that
    /// the chain keeps running; any other exception skips the re-arm, and the chain ends.
    /// </summary>
    private static void ReciveUDP(IAsyncResult Result)
    {
        // ClosedStart is checked both before and after handling, so a shutdown that begins
        // mid-handling stops the chain without issuing another receive.
        if (kStruct.ClosedStart) return;
        UdpClient recvUdp = (UdpClient)Result.AsyncState;
        IPEndPoint IPE = new IPEndPoint(IPAddress.Any, DSPport);
        try
        {
            // ReciveDSPdata is async void, so it may return before the datagram is fully handled,
            // and the next receive can start while earlier handling is still running.
            ReciveDSPdata(recvUdp.EndReceive(Result, ref IPE), IPE.Address);
        }
        catch (SocketException)
        {
        }

        if (kStruct.ClosedStart) return;

        recvUdp.BeginReceive(new AsyncCallback(ReciveUDP), recvUdp);

    }
    /// <summary>
    /// Returns the reassembly slot for a sender. When the sender reports a MAC, it matches on MAC;
    /// otherwise it matches on IP. A new sender takes the first slot whose devIP is null or empty,
    /// or else a slot appended at the end, and either way its BufferDataSize is reset to 0.
    /// </summary>
    private static int getBufferID(string devIP, string MAC)
    {
        int ret = BufferNum;
        int nullID = 0;
        bool nullFound;
        if (MAC != "")
        { for (int z = 0; z < ret; z++) { if (arrDevBuff[z].dsp_MAC == MAC) return z; } }
        else
        { for (int z = 0; z < ret; z++) { if (arrDevBuff[z].devIP == devIP) return z; } }

        nullFound = true;
        // nullFound stays true only when no free slot exists; finding one sets it false and
        // records that slot in nullID.
        for (int z = 0; z < ret; z++) { if (arrDevBuff[z].devIP == null || arrDevBuff[z].devIP== "") { nullFound = false; nullID = z; break; } }
        if (nullFound)
        {
            // First call: the array length is 1 and BufferNum is 0, so the resize keeps length 1
            // and slot 0 is overwritten, with BufferNum becoming 1. Each later new sender grows
            // the array by one.
            Array.Resize(ref arrDevBuff, ret + 1);
            arrDevBuff[ret] = new kStruct.tag_dev_buff(0);
            arrDevBuff[ret].devIP = devIP; arrDevBuff[ret].dsp_MAC = MAC; arrDevBuff[ret].BufferDataSize = 0;
            BufferNum++;
            return ret;
        }
        arrDevBuff[nullID].devIP = devIP; arrDevBuff[nullID].dsp_MAC = MAC; arrDevBuff[nullID].BufferDataSize = 0;
        return nullID;
    }
    /// <summary>
    /// Places one packet's payload at offset pkt_no × pktSize in dest. Example: pkt_no 3, pktSize
    /// 256, len 100 writes bytes 768–867, so dest needs at least 868 bytes. It returns false,
    /// copying nothing, on null arrays, on len larger than data, or on an end past dest.
    /// </summary>
    private static bool CopyPacket(byte[] data, byte[] dest, int pkt_no, int pktSize, uint len)
    {
        long offset = (long)pkt_no * pktSize;
        if (data == null || dest == null || len > (uint)data.Length || offset + len > dest.Length) return false;
        Array.Copy(data, 0, dest, offset, len);
        return true;
    }
    public static async void ReciveDSPdata(byte[] buffer, System.Net.IPAddress IPE)
    {
        // A search clears the device list (ClearDeviceData) while a reply may be in handling with
        // an index of the old list; that reply is dropped instead of ending the program.
        try { await ReciveDSPdataTask(buffer, IPE); }
        catch (Exception ex) { kStruct.UserReport = "ReciveDSPdata Error " + ex.Message; }
    }
    /// <summary>
    /// The steps run in this order: mark the network as up, gate on the readiness flags, decode the
    /// header, pick the reassembly slot, resolve the device, handle level replies, dispatch single
    /// or multi-packet messages, then run the firmware and backup handling by type. That last
    /// section runs after the general dispatch, so a single-packet reply of those types also
    /// reaches DSPreciver.DeviceRES first.
    /// </summary>
    private static async Task ReciveDSPdataTask(byte[] buffer, System.Net.IPAddress IPE)
    {
        DataStruct.MsgType MSGtyp;
        byte msgType;
        string ipString = IPE.ToString(); string devMACstring = ""; int devID = -1;
        uint data_len = 0; ushort pkt_total_num = 0; byte preset_no = 0;
        byte[] data = new byte[1]; byte[] dev_MAC = new byte[6];
        ushort pkt_no=0;
        ushort MSGdataSize;  int devBufSizeID = 0; int q = -1;


        // Any received datagram marks the network as up, even one that is filtered out below.
        await ManageNetwork.SetNetworkState(true);

        // Returns only when all three checks fail: serial not ready, VU rate not 24, and model not
        // ready; passing any one of them lets the packet through.
        if (!kStruct.DSPserialRDY && kStruct.VUrateRDY != 24 && !kStruct.DSPmodelRDY) return;
        // The senders send data_len + 16 bytes, so 16 is the header length; anything shorter
        // cannot carry a full header.
        if (buffer.Length < 16) return;

        // The first two bytes form a little-endian magic value that picks the layout. Msg uses
        // 256-byte payload slots, Msg_m uses MSG_DATA_LEN_M and Msg_l uses 1024; the slot size,
        // MSGdataSize, becomes the stride that CopyPacket uses when it places packets.
        short header = (short)(buffer[0] + (buffer[1] << 8));
        if (header == MSG_MAGIG)
        {
            DataStruct.Msg msgR = (DataStruct.Msg)TConvert.BytesToStuct(buffer, 0, typeof(DataStruct.Msg));
            MSGtyp = (DataStruct.MsgType)msgR.msg_type; msgType = msgR.msg_type;
            MSGdataSize = 256;
            data_len = msgR.data_len;
            pkt_no = msgR.pkt_no; pkt_total_num = msgR.pkt_total_num; preset_no = msgR.preset_no;
            data = msgR.data; dev_MAC = msgR.dsp_MAC;
        }
        else if (header == MSG_MAGIC_M)
        {
            DataStruct.Msg_m msgR = (DataStruct.Msg_m)TConvert.BytesToStuct(buffer, 0, typeof(DataStruct.Msg_m));
            MSGtyp = (DataStruct.MsgType)msgR.msg_type; msgType = msgR.msg_type;
            MSGdataSize = MSG_DATA_LEN_M;
            data_len = msgR.data_len;
            pkt_no = msgR.pkt_no; pkt_total_num = msgR.pkt_total_num; preset_no = msgR.preset_no;
            data = msgR.data; dev_MAC = msgR.dsp_MAC;
        }
        else if (header == MSG_MAGIC_L)
        {
            DataStruct.Msg_l msgR = (DataStruct.Msg_l)TConvert.BytesToStuct(buffer, 0, typeof(DataStruct.Msg_l));
            MSGtyp = (DataStruct.MsgType)msgR.msg_type; msgType = msgR.msg_type;
            MSGdataSize = 1024;
            data_len = msgR.data_len;
            pkt_no = msgR.pkt_no; pkt_total_num = msgR.pkt_total_num; preset_no = msgR.preset_no;
            data = msgR.data; dev_MAC = msgR.dsp_MAC;
        }
        else return;

        // A data_len longer than the parsed payload array is rejected before any copy or dispatch.
        if (data == null || data_len > data.Length) return;

        ipString = IPE.ToString();
        devMACstring = "";
        devID = -1;

        // The MAC from the header, as a string, is used both to find the reassembly slot and to
        // match devices.
        devMACstring = kStruct.trimBytetoString(dev_MAC);

        // The slot is chosen before the device lookup, so even a sender not in the device list
        // gets a reassembly buffer.
        devBufSizeID = getBufferID(ipString, devMACstring);
       

        // Search replies match on MAC and update the stored IP, so a device whose address changed
        // keeps its index. They are ignored unless searching is enabled. When no DSP matches, the
        // PowerCore list is searched by MAC and its index goes into q.
        if (MSGtyp == DataStruct.MsgType.MSG_DEV_SEARCH_RES)
        {
            if (!DSPtask.SearchDeviceEnable) return;
            for (int z = 0; z < devCount; z++) { if (arrDevice[z].devMACstring == devMACstring) { arrDevice[z].devIPstring = ipString; devID = z; break; } }
            if (devID < 0) { for (int z = 0; z < PowerCore.PdevCount; z++) { if (PowerCore.arrPowerCore[z].DeviceMAC == devMACstring) { q = z; break; } } }
        }
        else
        {
            // Every other message matches on the sender IP and takes the MAC from the device list;
            // when no device matches, the PowerCore list is checked with the header MAC.
            for (int z = 0; z < devCount; z++) { if (arrDevice[z].devIPstring == ipString) { devID = z; devMACstring = arrDevice[z].devMACstring; break; } }
            if (devID < 0) { for (int z = 0; z < PowerCore.PdevCount; z++) { if (PowerCore.arrPowerCore[z].DeviceMAC == devMACstring) { q = z; break; } } }
        }


        // Every reply from a known device resets its alive counter and reports the message type to
        // its device object.
        if (devID >= 0)
        {
            ManageDSP.DSPaliveReset(devID);
            DeviceAr[devID].ReturnUDP(MSGtyp);
        }
        // Level replies are rebuilt in BufferLevel. With pkt_total_num 3, packets 0 and 1 are only
        // copied, and packet 2 copies and then triggers parsing. Parsing happens whenever the
        // last-numbered packet arrives, whether or not the others did; a pkt_no at or past the
        // total is ignored. RESlevel counts every packet.
        if (MSGtyp == DataStruct.MsgType.MSG_LEVEL_GET_RES)//=====================================================================================
        {
            if (devID < 0) { return; }

            DeviceAr[devID].Response.RESlevel++;
            if (pkt_no==(pkt_total_num-1))//last packet
            {
                if (!CopyPacket(data, arrDevBuff[devBufSizeID].BufferLevel, pkt_no, MSGdataSize, data_len)) { return; }
                DataStruct.tag_level Tlevel = (DataStruct.tag_level)TConvert.BytesToStuct(arrDevBuff[devBufSizeID].BufferLevel, 0, typeof(DataStruct.tag_level));
                Array.Copy(arrDevBuff[devBufSizeID].BufferLevel, DeviceAr[devID].LevelBuffer, ClassicTagLevelLen);
                await DSPresponse.LevelResponseClassic(devID, Tlevel);
            }
            else if(pkt_no < (pkt_total_num))//middle
            {
                if (!CopyPacket(data, arrDevBuff[devBufSizeID].BufferLevel, pkt_no, MSGdataSize, data_len)) { return; }
            }
            return;
        }
        
        // This level reply is rebuilt the same way. Model ID 111 is parsed with the classic
        // tag_level layout; any other model gets the raw buffer through LevelResponse.
        if (MSGtyp == DataStruct.MsgType.MSG_NEW_TYPE_LEVEL_RES)//=====================================================================================
        {
            if (devID < 0) { return; }

            DeviceAr[devID].Response.RESlevel++;
            if (pkt_no == (pkt_total_num - 1))//last packet
            {
                if (!CopyPacket(data, arrDevBuff[devBufSizeID].BufferLevel, pkt_no, MSGdataSize, data_len)) { return; }
                if(arrDevice[devID].ModelData.ID==111)
                {
                    DataStruct.tag_level Tlevel = (DataStruct.tag_level)TConvert.BytesToStuct(arrDevBuff[devBufSizeID].BufferLevel, 0, typeof(DataStruct.tag_level));
                    Array.Copy(arrDevBuff[devBufSizeID].BufferLevel, DeviceAr[devID].LevelBuffer, ClassicTagLevelLen);
                    await DSPresponse.LevelResponseClassic(devID, Tlevel);
                }
                else await DSPresponse.LevelResponse(arrDevBuff[devBufSizeID].BufferLevel, devID);
            }
            else if (pkt_no < (pkt_total_num))//middle
            {
                if (!CopyPacket(data, arrDevBuff[devBufSizeID].BufferLevel, pkt_no, MSGdataSize, data_len)) { return; }
            }
            return;
        }

        // Single-packet messages are dispatched straight from the packet payload. PowerCore
        // devices go to PowerCoreReciver; everything else goes to DSPreciver, where devID can be
        // -1, for example for a search reply from a device not yet listed.
        if (pkt_total_num == 1)
        {
            if (q >= 0) { PowerCoreReciver.PowerCoreMSGrecive(q, ipString, devMACstring, MSGtyp, data, data_len, preset_no); return; }
            DSPreciver.DeviceRES(devID, ipString, devMACstring, IPE, dev_MAC, msgType, MSGtyp, data, preset_no, data_len);
        }
        else
        {
            // Multi-packet messages are copied into BufferData at pkt_no × MSGdataSize, and
            // BufferDataSize adds each packet's data_len. For example, lengths 256, 256 and 40
            // give 552 at the last packet; a packet received twice is counted twice. The size
            // returns to 0 after dispatch.
            if (!CopyPacket(data, arrDevBuff[devBufSizeID].BufferData, pkt_no, MSGdataSize, data_len)) { return; }
            if (pkt_no == (pkt_total_num - 1))//last packet
            {
                arrDevBuff[devBufSizeID].BufferDataSize += data_len;
                if (q >= 0)
                {
                    PowerCoreReciver.PowerCoreMSGrecive(q, ipString, devMACstring, MSGtyp, arrDevBuff[devBufSizeID].BufferData, arrDevBuff[devBufSizeID].BufferDataSize, preset_no);
                    arrDevBuff[devBufSizeID].BufferDataSize = 0; return;
                }
                DSPreciver.DeviceRES(devID, ipString, devMACstring, IPE, dev_MAC, msgType, MSGtyp, arrDevBuff[devBufSizeID].BufferData, preset_no, arrDevBuff[devBufSizeID].BufferDataSize);
                arrDevBuff[devBufSizeID].BufferDataSize = 0;
                // The end of a FIR reply frees the queue and starts the next queued FIR transfer,
                // if there is one.
                if (MSGtyp == DataStruct.MsgType.MSG_FIR_DATA_RES) { firCueBusy = false; SendCueFIR(); }
            }
            else
            {
                arrDevBuff[devBufSizeID].BufferDataSize += data_len;
                // Some types act on each intermediate packet. A scene load reply queues a device
                // search, for the known device with its MAC stored or a general one. Scene and
                // preset save replies report the packet number. FIR replies advance the progress
                // bar and ask for the next packet.
                if(MSGtyp == DataStruct.MsgType.MSG_SCENE_LOAD_RES)
                    if (devID < 0)
                        DSPtask.SetWork(WorkType.SearchDevice);
                    else
                    {
                        arrDevice[devID].dsp_MAC = dev_MAC;
                        DSPtask.SetWork(WorkType.SearchDevice, devID);
                    }
                else if(MSGtyp== DataStruct.MsgType.MSG_SCENE_SAVE_RES)
                {
                    if (devID < 0) { return; }
                    DeviceAr[devID].RES_Scene_Save((int)pkt_no);
                }
                else if(MSGtyp== DataStruct.MsgType.MSG_PRESET_SAVE_RES)
                {
                    if (devID < 0) { return; }
                    DeviceAr[devID].RES_Preset_Save((int)pkt_no);
                }
                else if (MSGtyp == DataStruct.MsgType.MSG_FIR_DATA_RES)
                {
                    // The first packet sets one progress tab per remaining intermediate packet.
                    if (pkt_no == 0) { kStruct.ProcBar.SetTabNumber(pkt_total_num-1); }
                    kStruct.ProcBar.INCtab();
                    SendIP = ipString;
                    // The device has acknowledged pkt_no, so LoopTimmerFunction will send packet
                    // pkt_no + 1 to this sender.
                    SendPKT = pkt_no+1;
                    intRES = kStruct.DSP_Responce.FIR_SEND_PKT;
                }
            }
        }

        #region FIRMWARE UPDATE
        // Devices whose object reports an update in progress get this reply on the thread pool.
        // Otherwise the reply is used only while the PC work state is UPDATETING.
        if (MSGtyp == DataStruct.MsgType.MSG_FIRMWARE_UPDATE_RES)
        {
            if (devID < 0) { return; }
            if (DeviceAr[devID].isFirmwareUpdate) 
            {
                await Task.Run(() =>
                {
                    DeviceAr[devID].RESfirmwareData(pkt_no, pkt_total_num, preset_no, data, MSGdataSize);
                });
                return;
            }

            if (kStruct.PCworkState != kStruct.DEV_MODE.UPDATETING) { return; }
            // Shows the packet number counted from 1, for example "Packet 4/120" for pkt_no 3.
            kStruct.ProcBar.DetailSUB1 = "Packet " + (pkt_no + 1).ToString() + "/" + pkt_total_num.ToString();

            if (pkt_no == 0) { kStruct.ProcBar.SetTabNumber(pkt_total_num-1); }

            // On every packet except the last, preset_no carries the device status: 0 and 2 mean a
            // failed write and cause the same packet to be sent again. Any other value leads to
            // comparing the echoed data with what was sent.
            if (pkt_no < pkt_total_num - 1)
            {
                // Stops once the next packet would start at or past the end of the image, (pkt_no
                // + 1) × MSG_DATA_LEN.
                if ((long)(pkt_no + 1) * MSG_DATA_LEN >= buffFirmware.Length) { return; }
                arrDevice[FirmwareUpdateDEVid].dev_Mode = kStruct.DEV_MODE.UPDATETING;
                kStruct.ProcBar.INCtab();
                DSPtask.SetWork(WorkType.Firmware,devID);
                if (preset_no == 0) //Error Write Memory
                {
                    SendPKT = pkt_no;
                    kStruct.ProcBar.DetailSUB2 = "Error Write Memory" + (pkt_no + 1).ToString();
                    intRES = kStruct.DSP_Responce.FIRMWARE_SEND_PKT;
                }
                else if (preset_no == 2) //Error Write Memory Compare Flash Memory false
                {
                    SendPKT = pkt_no;
                    kStruct.ProcBar.DetailSUB2 = "Error Write Memory Compare Flash Memory False" + (pkt_no + 1).ToString();
                    intRES = kStruct.DSP_Responce.FIRMWARE_SEND_PKT;
                }
                else //Pass
                {
                    // Rebuilds packet pkt_no without sending it and compares its bytes with the
                    // echo. A match advances SendPKT; a data_len longer than the rebuilt payload,
                    // or any differing byte, repeats the packet.
                    DataStruct.Msg tMsg = sendFirmware(buffFirmware, (int)pkt_no, true);
                    Boolean Pass = data_len <= tMsg.data.Length;
                    for (int z = 0; z < data_len; z++) { if (tMsg.data[z] != data[z]) { Pass = false; } }
                    
                    if (Pass)
                    {
                        SendPKT = pkt_no+1;
                        intRES = kStruct.DSP_Responce.FIRMWARE_SEND_PKT;
                    }
                    else
                    {
                        kStruct.ProcBar.DetailSUB2 = "Error PKT " + (pkt_no + 1).ToString();
                        SendPKT = pkt_no;
                        intRES = kStruct.DSP_Responce.FIRMWARE_SEND_PKT;
                    }
                }
            }
            else
            {
                // When the last packet is acknowledged, the work state returns to STANDBY and the
                // bar holds at 98 until the success reply finishes it.
                kStruct.PCworkState = kStruct.DEV_MODE.STANDBY;
                kStruct.ProcBar.Value = 98;
            }
        }
        // DSP Firmware ready to check sum
        else if (MSGtyp == DataStruct.MsgType.MSG_UPDATE_SUCCESS_RES)
        {
            if (devID < 0) { return; }
            if (DeviceAr[devID].isFirmwareUpdate)
            {
                await Task.Run(() =>
                {
                    DeviceAr[devID].RESfirmwareSuccess(data[0]);
                });
                    return;
            }

            // data[0] of zero reports failure and any other value reports success. Either way, the
            // device is marked REBOOT with AliveCount 5, the work item completes, and the global
            // update flag is cleared.
            if (data[0] == 0)
            {
                DSPres = kStruct.DSP_Responce.FIRMWARE_UPDATE_FALSE;
            }
            else
            {
                DSPres = kStruct.DSP_Responce.FIRMWARE_UPDATE_SUCCESS;
            }
            arrDevice[devID].dev_Mode = kStruct.DEV_MODE.REBOOT;
            arrDevice[devID].AliveCount = 5; //reboot
            DSPtask.UDPsuccess(devID, WorkType.FirmwareComplete);
            FirmwareUpdate = false;
            kStruct.PCworkState = kStruct.DEV_MODE.STANDBY;
            kStruct.ProcBar.Finish();
        }
        #endregion

        else if (MSGtyp == DataStruct.MsgType.MSG_BACKUP_RES)
        {
            // Each preset arrives as a multi-packet reply in BackupBuff. The first packet sets
            // (pkt_total_num − 1) × 7 tabs, so one bar covers all seven presets.
            if (devID < 0) { return; }
            if (pkt_no == 0) { kStruct.ProcBar.SetTabNumber((pkt_total_num - 1) * 7); }
            if (pkt_no < pkt_total_num - 1)
            { 
                if (!CopyPacket(data, BackupBuff, pkt_no, MSGdataSize, data_len)) { return; }
                kStruct.ProcBar.INCtab();
            }

            else if (pkt_no == pkt_total_num - 1)
            {
                // A preset number beyond the seven BackupParam slots is dropped before the final
                // copy.
                if (preset_no >= BackupParam.Length) { return; }
                if (!CopyPacket(data, BackupBuff, pkt_no, MSGdataSize, data_len)) { return; }

                BackupParam[preset_no] = (DataStruct.tag_parameters_send)TConvert.BytesToStuct(BackupBuff, 0, typeof(DataStruct.tag_parameters_send));
                kStruct.ProcBar.INCtab();
                kStruct.ProcBar.Detail = "Saveing Preset : " + (preset_no + 1).ToString();
                int presetCount = arrDevice[devID].ModelData.PresetNum;
                // The backup is complete when preset_no equals the model's PresetNum. For example,
                // PresetNum 6 means presets 0 to 6 fill all seven slots before
                // FirmwareUpdateBackupParam becomes 2.
                if (preset_no == presetCount)
                    {
                        FirmwareUpdateBackupParam = 2;
                        DSPres = kStruct.DSP_Responce.BACKUP_SUCCESS;
                        kStruct.ProcBar.Finish();
                    }
            }
        }
    }
    /// <summary>
    /// Builds a msg_Channel header followed by the channel payload and sends it with sendUDPwait,
    /// which waits for a reply after each packet. GEQ takes the input or output GEQ struct. FIR is
    /// built only for a non-input side, from that channel's output coefficients. Any other case
    /// leaves the payload empty, and nothing is sent.
    /// </summary>
    public static async void ChannelDataSend(int devID, IOside ioside, int chindex, DataStruct.tag_Channel_Data_type typ)
    {

            byte[] pData = new byte[0];
        
            if (typ== DataStruct.tag_Channel_Data_type.GEQ)
            {
                if (ioside == IOside.INPUT) pData = TConvert.StructToBytes(DSPdata.arrDetail[devID].Input_GEQ[chindex]);
                else if (ioside == IOside.OUTPUT) pData = TConvert.StructToBytes(DSPdata.arrDetail[devID].Output_GEQ[chindex]);
            }
            else if (typ == DataStruct.tag_Channel_Data_type.FIR)
            {
                if (ioside != IOside.INPUT)
                {

                    DataStruct.tag_fir f = new DataStruct.tag_fir(0);
                    for (int z = 0; z < f.fir_coefs.Length; z++) { f.fir_coefs[z] = DSPdata.arrFIRdata[devID].OutputFIRdata[chindex].fir_coefs[z]; }
                    pData = TConvert.StructToBytes(f);
                }
                
            }
            if(pData.Length== 0) { return; }

            DataStruct.msg_Channel msgCh = new DataStruct.msg_Channel();
            // DataSize holds the payload byte count; the channel index is cut to a byte.
            msgCh.IO_type = ioside;  msgCh.Channel_num = (byte)chindex;    msgCh.DataType = typ;    msgCh.DataSize = pData.Length;
            byte[] tmpBuf = TConvert.StructToBytes(msgCh);
            byte[] tmpM = new byte[tmpBuf.Length + pData.Length];

            Array.Copy(tmpBuf, tmpM, tmpBuf.Length);
            Array.Copy(pData, 0, tmpM, tmpBuf.Length, pData.Length);

            await sendUDPwait(devID, DataStruct.MsgType.MSG_CHANNEL_DATA_SAVE_REQ,tmpM, 0);
    }
    /// <summary>
    /// Sends kStruct.dbIDKEY as the payload; this overload uses the device-index sendUDP, which
    /// returns early while that device is updating.
    /// </summary>
    public static void GET_DSP_DBID (int devID)
    {
        sendUDP(devID, DataStruct.MsgType.MSG_DBID_REQ, kStruct.dbIDKEY);
    }
    /// <summary>
    /// This overload addresses the device by IP; its sendUDP returns early while the global
    /// FirmwareUpdate flag is set.
    /// </summary>
    public static void GET_DSP_DBID (string ip)
    {
        sendUDP(ip, DataStruct.MsgType.MSG_DBID_REQ, kStruct.dbIDKEY);
    }
    /// <summary>
    /// The payload is 256 bytes from kStruct.rndnumm, with the first 16 overwritten by
    /// kStruct.deCodeByte of the device's checksum and dsp_unique. After sending, it saves the
    /// device to the server and repeats the search for this IP.
    /// </summary>
    public static void devipdst(int devID)
    {
        byte[] buffip = new byte[256];
        buffip = kStruct.rndnumm(256); //slip 16 data
        Array.Copy(kStruct.deCodeByte(arrDevice[devID].checksum, arrDevice[devID].dsp_unique), buffip, 16);
        sendUDP(arrDevice[devID].devIPstring, DataStruct.MsgType.MSG_IPLIST_SAVE_REQ, buffip);
        ConnServer.SaveDSPtoServer();
        SearchDevice(arrDevice[devID].devIPstring);
    }
    /// <summary>
    /// Sends a fresh 256-byte kStruct.rndnumm payload as MSG_IPLIST_SAVE_REQ, with nothing else
    /// added.
    /// </summary>
    public static void SET_DSP_ID(int devID,bool Lock)
    {
        sendUDP(arrDevice[devID].devIPstring, DataStruct.MsgType.MSG_IPLIST_SAVE_REQ, kStruct.rndnumm(256));      
    }
    /// <summary>
    /// Linear search of kStruct.dspTable by serial number; it returns false when no entry matches,
    /// including when the table is empty.
    /// </summary>
    public static bool CheckDeviceSerialTable(string sn)
    {
        bool pass = false;
        for (int z = 0; z < kStruct.dspTable.Length; z++)
        { if (sn == kStruct.dspTable[z].dsp_SN) { pass = true; break; } }
        return pass;
    }
    /// <summary>
    /// Returns false and marks the device UN_KNOW when its serial is empty or there is no table. An
    /// unlisted serial sets SNpass false and counts a miss. Misses 1 to 10 still return true, but
    /// the 11th locks the device, sends SET_DSP_ID and returns false. A listed serial clears both
    /// counters.
    /// </summary>
    public static bool CheckDEVserial(int devID)
    {   
        if (arrDevice[devID].DSPsn == "")
        { arrDevice[devID].dev_Mode = kStruct.DEV_MODE.UN_KNOW; return false; }
        if (kStruct.dspTable == null)
        { arrDevice[devID].dev_Mode = kStruct.DEV_MODE.UN_KNOW; return false; }
        
        ConnServer.SetDSPsearchFile(devID);
        
        //Return True, False if DB_ID not match
        if (!CheckDeviceSerialTable(arrDevice[devID].DSPsn))
        {
                arrDetail[devID].SNpass = kSTATE.CFalse;
            arrDevice[devID].DBidFalseCount++;
            if (arrDevice[devID].DBidFalseCount > 10)
            {
                arrDevice[devID].dev_Mode = kStruct.DEV_MODE.LOCKED;
                SET_DSP_ID(devID,true);
                return false;
            }
        }
        else
        {
            arrDetail[devID].SNpass = kSTATE.CTrue;
            arrDevice[devID].AliveCount = 0;
            arrDevice[devID].DBidFalseCount = 0;
        }
        return true;
    }
    public static void STATUS_REQ(string dspIP)
    {
        sendUDP(dspIP, DataStruct.MsgType.MSG_STATUS_REQ);
    }
    public static void STATUS_REQ(int devID)
    {
        // Marks detail 1 as requested unless it already succeeded. The indexes used in this class
        // are 1 status, 2 name, 3 hardware, 4 scene, 5 GPIO, 8 Wi-Fi status, 9 battery, 10 SSID
        // list and 11 memory.
        if (arrDetail[devID].DSP_Detail_State[1].state != kSTATE.Success) { arrDetail[devID].DSP_Detail_State[1].Request(); }
        sendUDP(arrDevice[devID].devIPstring, DataStruct.MsgType.MSG_STATUS_REQ);
    }
    public static void DEVICE_HANDSHAKE(int devID, byte lstate)
    {
        // Sends the device checksum as the payload, with lstate in the header's preset_no field
        // through the ledFP overload.
        sendUDP(arrDevice[devID].devIPstring, DataStruct.MsgType.MSG_HANDSHAKE_REQ, arrDevice[devID].checksum, lstate);
    }
    public static void GET_DSP_NAME(int dspID)
    {
        if (arrDetail[dspID].DSP_Detail_State[2].state != kSTATE.Success) { arrDetail[dspID].DSP_Detail_State[2].Request(); }
        sendUDP(arrDevice[dspID].devIPstring, DataStruct.MsgType.MSG_SCENE_NAME_REQ);
    }
    public static void GET_DSP_MEMORY(int dspID)
    {
        // Unlike status and name, this marks detail 11 as requested again even after it has
        // succeeded.
        arrDetail[dspID].DSP_Detail_State[11].Request();
        sendUDP(arrDevice[dspID].devIPstring, DataStruct.MsgType.MSG_MEMORY_GET_REQ);
    }
    /// <summary>
    /// Sends a 256-byte payload starting with a msg_Channel header whose DataSize is 0, with the
    /// rest left zero; GET_DSP_CHANNEL_DATA builds the identical request.
    /// </summary>
    public static void GET_DSP_DYNAMIC(int devID, IOside ioside, int chindex, DataStruct.tag_Channel_Data_type typ)
    {
        DataStruct.msg_Channel msgCh = new DataStruct.msg_Channel();
        msgCh.IO_type = ioside; msgCh.Channel_num = (byte)chindex; msgCh.DataType = typ; msgCh.DataSize = 0;
        byte[] tmpBuf = TConvert.StructToBytes(msgCh);

        byte[] tmpM = new byte[256];
        Array.Copy(tmpBuf, tmpM, tmpBuf.Length);
        sendUDP(arrDevice[devID].devIPstring, DataStruct.MsgType.MSG_CHANNEL_DATA_REQ, tmpM);
    }
    public static void GET_DSP_CHANNEL_DATA(int devID, IOside ioside, int chindex, DataStruct.tag_Channel_Data_type typ)
    {
        DataStruct.msg_Channel msgCh = new DataStruct.msg_Channel();
        msgCh.IO_type = ioside; msgCh.Channel_num = (byte)chindex; msgCh.DataType = typ; msgCh.DataSize = 0;
        byte[] tmpBuf = TConvert.StructToBytes(msgCh);

        byte[] tmpM = new byte[256];
        Array.Copy(tmpBuf, tmpM, tmpBuf.Length);
        sendUDP(arrDevice[devID].devIPstring, DataStruct.MsgType.MSG_CHANNEL_DATA_REQ, tmpM);
    }
    /// <summary>
    /// The GEQ, port and FIR requests below follow the same form with a fixed data type. The FIR
    /// one goes through the device-index overload, which is skipped only while that device updates.
    /// </summary>
    public static void GET_DSP_GEQ(int devID, IOside ioside, int chindex)
    {
        DataStruct.msg_Channel msgCh = new DataStruct.msg_Channel();
        msgCh.IO_type = ioside; msgCh.Channel_num = (byte)chindex; msgCh.DataType = DataStruct.tag_Channel_Data_type.GEQ; msgCh.DataSize = 0;
        byte[] tmpBuf = TConvert.StructToBytes(msgCh);

        byte[] tmpM = new byte[256];
        Array.Copy(tmpBuf, tmpM, tmpBuf.Length);
        sendUDP(arrDevice[devID].devIPstring, DataStruct.MsgType.MSG_CHANNEL_DATA_REQ, tmpM);
    }
    public static void GET_PORT_DATA(int devID, IOside ioside, int chindex)
    {
        DataStruct.msg_Channel msgCh = new DataStruct.msg_Channel();
        msgCh.IO_type = ioside; msgCh.Channel_num = (byte)chindex; msgCh.DataType = DataStruct.tag_Channel_Data_type.PORT_DATA; msgCh.DataSize = 0;
        byte[] tmpBuf = TConvert.StructToBytes(msgCh);

        byte[] tmpM = new byte[256];
        Array.Copy(tmpBuf, tmpM, tmpBuf.Length);
        sendUDP(arrDevice[devID].devIPstring, DataStruct.MsgType.MSG_CHANNEL_DATA_REQ, tmpM);
    }
    public static void GET_FIR_DATA(int devID, IOside ioside, int chindex)
    {
        DataStruct.msg_Channel msgCh = new DataStruct.msg_Channel();
        msgCh.IO_type = ioside; msgCh.Channel_num = (byte)chindex; msgCh.DataType = DataStruct.tag_Channel_Data_type.FIR; msgCh.DataSize = 0;
        byte[] tmpBuf = TConvert.StructToBytes(msgCh);

        byte[] tmpM = new byte[256];
        Array.Copy(tmpBuf, tmpM, tmpBuf.Length);
        sendUDP(devID, DataStruct.MsgType.MSG_CHANNEL_DATA_REQ, tmpM);
    }
    /// <summary>
    /// Sets the awaited type and clears the received one before sending, so an older reply cannot
    /// end the wait. sendUDPwait first waits for the message-level reply. Then this method polls
    /// until the FIR data type arrives or kStruct.LoopCount has advanced by DataWaitTime, and
    /// returns the number of polls.
    /// </summary>
    public static async Task< Int32> GET_FIR_DATA_Await(int devID, IOside ioside, int chindex)
    {
        int retWait = 0;

        DataStruct.msg_Channel msgCh = new DataStruct.msg_Channel();
        msgCh.IO_type = ioside; msgCh.Channel_num = (byte)chindex; msgCh.DataType = DataStruct.tag_Channel_Data_type.FIR; msgCh.DataSize = 0;
        byte[] tmpBuf = TConvert.StructToBytes(msgCh);

        byte[] tmpM = new byte[256];
        Array.Copy(tmpBuf, tmpM, tmpBuf.Length);

        DeviceAr[devID].ReturnDatatype_Wait = DataStruct.tag_Channel_Data_type.FIR;
        DeviceAr[devID].ReturnDatatype = DataStruct.tag_Channel_Data_type.NON_DATA;
       await sendUDPwait(devID, DataStruct.MsgType.MSG_CHANNEL_DATA_REQ, tmpM, 0);
            long tmpLoopCount = kStruct.LoopCount;
            while(kStruct.LoopCount- tmpLoopCount < kStruct.DataWaitTime)
            {   retWait++;
                if (DeviceAr[devID].ReturnDatatype == DeviceAr[devID].ReturnDatatype_Wait) { break; }
                await Task.Delay(1);
            }
       return retWait;
    }

    /// <summary>
    /// Runs on the thread pool and fetches every FIR channel in turn: Input_DSP channels when side
    /// is 0, Output_DSP otherwise. It polls up to DataWaitTime times with 1 ms delays per channel,
    /// resets both type fields when done, and returns the total poll count.
    /// </summary>
    public static async Task<Int32> GET_ALL_FIR_DATA_AI(int devID, IOside side)
    {
       return await Task.Run(async() =>
        {
            int WaitCount = 0;

            int FIRchannel = (byte)side == 0 ? arrDevice[devID].ModelData.Input_DSP : arrDevice[devID].ModelData.Output_DSP;
            DeviceAr[devID].ReturnDatatype_Wait = DataStruct.tag_Channel_Data_type.FIR;
            for (int i = 0; i < FIRchannel; i++)
            {
                DeviceAr[devID].ReturnDatatype = DataStruct.tag_Channel_Data_type.NON_DATA;
                GET_FIR_DATA(devID, side, i);
                for (int w = 0; w < kStruct.DataWaitTime; w++)
                {
                    WaitCount++;
                    if (DeviceAr[devID].ReturnDatatype == DeviceAr[devID].ReturnDatatype_Wait) { break; }
                    await Task.Delay(1);
                }
            }
            DeviceAr[devID].ReturnDatatype_Wait = DataStruct.tag_Channel_Data_type.NON_DATA;
            DeviceAr[devID].ReturnDatatype = DataStruct.tag_Channel_Data_type.NON_DATA;
            return WaitCount;
        });
    }
    /// <summary>
    /// Same sequence as GET_ALL_FIR_DATA_AI, but the calling thread is blocked with Thread.Sleep
    /// and an already-completed task is returned.
    /// </summary>
    public static Task<Int32> GET_ALL_FIR_DATA(int devID, IOside side)
    {
        int WaitCount = 0;
            int FIRchannel = (int)side == 0 ? arrDevice[devID].ModelData.Input_DSP : arrDevice[devID].ModelData.Output_DSP;
            DeviceAr[devID].ReturnDatatype_Wait = DataStruct.tag_Channel_Data_type.FIR;
            for (int i = 0; i < FIRchannel; i++)
            {
                DeviceAr[devID].ReturnDatatype = DataStruct.tag_Channel_Data_type.NON_DATA;
                GET_FIR_DATA(devID, side, i);
                for (int w = 0; w < kStruct.DataWaitTime; w++)
                {
                    WaitCount++;
                    if (DeviceAr[devID].ReturnDatatype == DeviceAr[devID].ReturnDatatype_Wait) { break; }
                    Thread.Sleep(1);
                }
            }
            DeviceAr[devID].ReturnDatatype_Wait = DataStruct.tag_Channel_Data_type.NON_DATA;
            DeviceAr[devID].ReturnDatatype = DataStruct.tag_Channel_Data_type.NON_DATA;
        return Task.FromResult(WaitCount);
    }
    /// <summary>
    /// Sends two requests to the same device, a front-panel read followed by a GPIO read.
    /// </summary>
    public static void GPIO_REQ(string dspIP)
    {
        sendUDP(dspIP, DataStruct.MsgType.MSG_FP_READ);
        sendUDP (dspIP, DataStruct.MsgType.MSG_GPIO_READ);
    }
    public static void GPIO_REQ(int devID)
    {
        arrDetail[devID].DSP_Detail_State[5].Request();
        string devIP = arrDevice[devID].devIPstring;
        sendUDP(devIP, DataStruct.MsgType.MSG_FP_READ);
        sendUDP(devIP, DataStruct.MsgType.MSG_GPIO_READ);
    }
    public static void GET_Ability(int devID)
    {
        arrDetail[devID].Device_Ability.Responseable = kSTATE.Request;
        // Sends a config read for GT_PARAM with cmd and typ both 0; Responseable is set to Request
        // first so that the reply can be told apart.
        sendUDP(devID, DataStruct.cfg_ID.GT_PARAM, 0, 0);
    }
    public static void GetWifiStatus(int dspID)
    {
        sendUDP(arrDevice[dspID].devIPstring, DataStruct.MsgType.MSG_WIFI_CTRL_REQ, 2);  //get IsConnected SSID & RSSI
        arrDetail[dspID].DSP_Detail_State[8].Request();
    }
    public static void GET_Battery_config(int devID)
    {
        arrDetail[devID].DSP_Detail_State[9].Request();
        sendUDP(devID, DataStruct.cfg_ID.GT_BAT, 0, 0);
    }
    public static void GET_Hardware_Model(int devID)
    { if (arrDetail[devID].HardwareModel == 0) { arrDetail[devID].HardwareModel = 128; }
        arrDetail[devID].DSP_Detail_State[3].Request();
        sendUDP(devID, DataStruct.cfg_ID.GT_GENERAL, 0, 0);
    }
    public static void GET_WIFI_SSID_LIST(int devID)
    {
        arrDetail[devID].Device_Ability.Responseable = kSTATE.Request;
        arrDetail[devID].DSP_Detail_State[10].Request();
        // Marks the device busy with an access-point search before the SSID list is requested.
        arrDevice[devID].Busy = EbusyType.SearchWifiAP;
        sendUDP(devID, DataStruct.cfg_ID.GT_WIFI, 0, 0);
    }
    public static void SET_DSP_MEMORY(int dspID, byte[] data)
    {
        sendUDP(arrDevice[dspID].devIPstring, DataStruct.MsgType.MSG_MEMORY_SET_REQ, data);
    }
    /// <summary>
    /// Marks the scene detail as requested and queues a LoadScene work item; LoadSceneAsync does
    /// the same on the thread pool.
    /// </summary>
    public static void LoadScene(int devID)
    {
        arrDetail[devID].DSP_Detail_State[4].Request();
        DSPtask.SetWork(WorkType.LoadScene, devID);
    }
    public static async Task LoadSceneAsync(int devID)
    {
        await Task.Run(() =>
        {
            arrDetail[devID].DSP_Detail_State[4].Request();
            DSPtask.SetWork(WorkType.LoadScene, devID); 
        });
    }
    
    public static void SavePreset(kStruct.tag_module_header hdr, int presetNum)
    {
        // Builds a parameter set from the header and hands it to the device object, with presetNum
        // as the target preset.
        SendSceneDataCue(arrDevice[hdr.DeviceID].devIPstring,hdr.DeviceID, DSPdata.NewParameterSend(hdr), presetNum);
    }   
    public static void LoadPreset(kStruct.tag_module_header hdr, int presetNum)
    {
        // Stores the preset in the shared preset_num, which every later sendUDP header that uses
        // it will carry. It also saves the current system mute in TMPsysMute before asking for the
        // load.
        preset_num = (byte)presetNum;
        DeviceAr[hdr.DeviceID].TMPsysMute = arrDevice[hdr.DeviceID].DSPstatus.sys_mute;
        sendUDP(arrDevice[hdr.DeviceID].devIPstring, DataStruct.MsgType.MSG_SCENE_LOAD_REQ);
    }   
    public static void LoadPreset(string ip, int presetNum)
    {
                // Puts the preset straight into this one header and leaves the shared preset_num
                // unchanged.
                sendUDP(ip, DataStruct.MsgType.MSG_SCENE_LOAD_REQ,presetNum);
    }   
    public static void ConnectDSP(string dspIP)
    {
        sendUDP(dspIP, DataStruct.MsgType.MSG_PING_REQ);
    }
    public static void ConnectDSP(int devID)
    {
        sendUDP(arrDevice[devID].devIPstring, DataStruct.MsgType.MSG_PING_REQ);
    }
    public static void DisConnectDSP()
    {
        // Sends a line check to the multicast group, so all devices listening on it receive it.
        sendUDP(MultIP, DataStruct.MsgType.MSG_LINECHECK_REQ);
    }

    #region Firmware update
    public static void StartBootMode()
    {
        // Only this overload changes the PC work state; it targets SendFirmwareIP, which
        // InitialFirmware sets.
        kStruct.PCworkState = kStruct.DEV_MODE.BOOT_MODE;
        sendUDP(SendFirmwareIP, DataStruct.MsgType.MSG_DSP_BACK_DOOR);
    }
    public static void StartBootMode(int devID)
    {
        sendUDP(arrDevice[devID].devIPstring, DataStruct.MsgType.MSG_DSP_BACK_DOOR);
    }
    public static void StartBootMode(string IP)
    {
        sendUDP(IP, DataStruct.MsgType.MSG_DSP_BACK_DOOR);
    }
    #endregion

    #region Search Device
    private static System.Timers.Timer tmrSearchDevice;
    private static System.Threading.Timer LoopTimmer;
    /// <summary>
    /// Runs in this order: line check, clear the device list, start the subnet sweep on its own
    /// thread, start the progress timer. Replies then flow in through ReciveUDP while the sweep
    /// continues.
    /// </summary>
    public static void SearchDevice()
    {
        DisConnectDSP();
        ClearDeviceData();
        Thread tIP = new Thread(SearchBoardcastDSP); tIP.Start();
        tmrSearchDevice.Start();
    }
    /// <summary>
    /// Waits UDP_timeout, then sends a search request by unicast to hosts 1–254 of the adapter's
    /// /24, skipping its own address, with 2 ms between sends. The third-octet loop runs once
    /// because loopIPC is 1. TabValue is 100/(1 × 255 + 200) ≈ 0.22, so the 254 sweep tabs fill
    /// about 56% of the bar.
    /// </summary>
    public static void SearchBoardcastDSP()
   {
        Thread.Sleep(UDP_timeout);
        BoardcastSend = false; string tmpString; 
        int loopIPC = 1, loopIPD = 255;
        double num = loopIPC * loopIPD; num += 200; kStruct.ProcBar.TabValue = 100 / ((float)num);
        for (int i = ManageNetwork.CurrentAdapter.IPbyte[2]; i < ManageNetwork.CurrentAdapter.IPbyte[2] + loopIPC; i++)
        {
            for (int Z = 1; Z < loopIPD; Z++)
            {
                if (Z != ManageNetwork.CurrentAdapter.IPbyte[3])
                {
                    tmpString = ManageNetwork.CurrentAdapter.IPbyte[0].ToString() + ".";
                    tmpString += ManageNetwork.CurrentAdapter.IPbyte[1].ToString() + ".";
                    tmpString += i.ToString() + ".";  tmpString += Z.ToString();
                    sendUDP(tmpString, DataStruct.MsgType.MSG_DEV_SEARCH_REQ);
                    kStruct.ProcBar.Detail = "Search DSP IP=" + tmpString;  Thread.Sleep(2);
                }
                kStruct.ProcBar.INCtab();
            }
        }
        BoardcastSend = true;
        CreateDeviceModule = true;
    }
    /// <summary>
    /// Each tick of the search timer adds a tab labelled "Wait For DSP" until the bar reports
    /// finished; the timer is not stopped here.
    /// </summary>
    private static void SearchTimer_Tick(Object? source, ElapsedEventArgs e)
    {
        if (!kStruct.ProcBar.FinishState)
        { kStruct.ProcBar.INCtab(); kStruct.ProcBar.Detail = "Wait For DSP"; }
    }
    public static void SearchDevice(string IP)
    {
        sendUDP(IP, DataStruct.MsgType.MSG_DEV_SEARCH_REQ);
    }
    #endregion

    #region Send UDP
    /// <summary>
    /// For a GroupID above 0, builds a parameter set for each member and sends it to that member's
    /// device, found by MAC. The first member whose MAC is unknown stops the whole loop. GroupID 0
    /// sends only to hdr.DeviceID.
    /// </summary>
    public static void SendSceneDataCue(kStruct.tag_module_header hdr)
    {
        if (hdr.GroupID > 0)
        {
            for (int z = 0; z < ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; z++)
            {
                DataStruct.tag_parameters_send pSend = DSPdata.NewParameterSend(hdr);
                int q = GetIDfromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[z].MACstring);
                if (q < 0) return;
                string ip = arrDevice[q].devIPstring;
                if (q< 255)
                SendSceneDataCue(ip, q, pSend, 0);
            }
            return;
        }
        SendSceneDataCue(arrDevice[hdr.DeviceID].devIPstring, hdr.DeviceID, NewParameterSend(hdr), 0);
    }
    public static void SendSceneDataCue(string ip, int DevID, DataStruct.tag_parameters_send ParamData, int preset_no)
    {

        // Hands the parameters and the preset to the device object; the ip argument is not part of
        // this path.
        DeviceAr[DevID].SendParam(ParamData, preset_no);

    }
    /// <summary>
    /// Stores the transfer in the first free slot, where setting z to the length ends the loop,
    /// then tries to start sending. When the queue is full, the transfer is not stored.
    /// </summary>
    public static void SendFIRcue(string ip, DataStruct.tag_fir firData, int channel)
    {        
        for (int z = 0; z < firIPcue.Length; z++)
        {
            if (firIPcue[z] == null || firIPcue[z] == "") { firIPcue[z] = ip; firDataCue[z] = firData; firChannelCue[z] = channel; z = firIPcue.Length; }
        }
        SendCueFIR();

    }
    /// <summary>
    /// Returns while a transfer is running. Otherwise it sends packet 0 of the lowest-index queued
    /// entry, frees that slot and sets the busy flag; later packets follow acknowledgements through
    /// intRES.
    /// </summary>
    private static void SendCueFIR()
    {
        if (firCueBusy) { return; }//break process if doing

        for (int z = 0; z < firIPcue.Length; z++)
        {
            if (firIPcue[z] != null && firIPcue[z] != "")
            {
                firCueBusy = true;
                sendUDP(firIPcue[z], DataStruct.MsgType.MSG_FIR_DATA_SAVE_RES, firDataCue[z], firChannelCue[z], 0);
                firIPcue[z] = "";
                return;
            }
        }
    }
    /// <summary>
    /// Drops the send during shutdown or when CheckIPsubnet rejects the address. A send exception
    /// is passed to SetNetworkState as false with its message instead of being thrown. The first
    /// len bytes of the serialised struct are sent.
    /// </summary>
    private static void UDPsender(byte[] data, int len, string ip, int port, DataStruct.MsgType typ)
    {
        if (kStruct.ClosedStart) return;
        if (!ManageNetwork.CheckIPsubnet(ip)) return;
        IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(ip), port);
        try
        {
            DSPconn.Send(data, len, remoteEP);
        }
        catch (Exception error)
        {
            ManageNetwork.SetNetworkState(false, error.Message);
        }
    }
    public static void SendMulticastUDP(DataStruct.Msg msg)
    {
        // Length is the 16-byte header plus data_len bytes of payload.
        UDPsender(TConvert.StructToBytes(msg), msg.data_len + 16, MultIP, DSPport, (DataStruct.MsgType)msg.msg_type);
    }
    public static void DirectSendUDP(DataStruct.Msg msg, string ip)
    {
        UDPsender(TConvert.StructToBytes(msg), msg.data_len + 16, ip, DSPport, (DataStruct.MsgType)msg.msg_type);
    }
    public static void DirectSendUDP(DataStruct.Msg_l msg, string ip)
    {
        UDPsender(TConvert.StructToBytes(msg), msg.data_len + 16, ip, DSPport, (DataStruct.MsgType)msg.msg_type);
    }
    /// <summary>
    /// Splits data into MSG_DATA_LEN chunks. For length L, the total is ceil(L / MSG_DATA_LEN) and
    /// the last chunk carries L − (total − 1) × MSG_DATA_LEN bytes; the others are full.
    /// </summary>
    public static void DirectSendUDP(DataStruct.MsgType typ, string ip, byte[] data)
    {
        int tS = data.Length;
        DataStruct.Msg tmp = new DataStruct.Msg(typ, (byte)tS, 1, 0, preset_num);
        tmp.magic = MSG_MAGIG;
        tmp.pkt_total_num = (ushort) (((tS + MSG_DATA_LEN - 1) / MSG_DATA_LEN));
        tmp.msg_type = (byte) typ;
        tmp.preset_no = 0;
        for (byte i = 0; i < tmp.pkt_total_num; i++)
        {
            if (i == (tmp.pkt_total_num - 1)) { tmp.data_len = (ushort)(data.Length - (i * MSG_DATA_LEN)); }
            else { tmp.data_len = MSG_DATA_LEN; }
            tmp.pkt_no = i;
            DataStruct.memcpy(data, MSG_DATA_LEN * i, tmp.data, 0, tmp.data_len);
            sendUDPmsg(tmp, tmp.data_len+16, ip);
        }
    }
    public static void sendUDPmsg(DataStruct.Msg message, int DataSize, string ip)
    {
        UDPsender(TConvert.StructToBytes(message), DataSize, ip, DSPport, (DataStruct.MsgType)message.msg_type);
    }
    /// <summary>
    /// Config reads are skipped during a global or per-device update. The Cfg struct goes into one
    /// Msg payload of TagCFGlen bytes, and the packet count uses the same round-up formula as the
    /// other senders.
    /// </summary>
    public static void sendUDP(int DevID, DataStruct.cfg_ID configID, byte cmd, byte typ)
    {
        if (FirmwareUpdate) { return; }

        if (DeviceAr[DevID].isFirmwareUpdate) { return; }
        

        string ip = arrDevice[DevID].devIPstring;
        DataStruct.Cfg cfgTemp = new DataStruct.Cfg(0);
        cfgTemp.id = configID; cfgTemp.cmd = cmd; cfgTemp.typ = typ;
        byte[] TagData;
        TagData = TConvert.StructToBytes(cfgTemp);
        byte Msg_Total_No = (byte)((kStruct.TagCFGlen + MSG_DATA_LEN - 1) / MSG_DATA_LEN);
        byte Msg_len = (byte)(kStruct.TagCFGlen);
        DataStruct.Msg message = new DataStruct.Msg(DataStruct.MsgType.MSG_CONFIG_GET, Msg_len, Msg_Total_No, 0, preset_num);
        DataStruct.memcpy(TagData, 0, message.data, 0, TagData.Length);
        sendUDPmsg(message, kStruct.TagCFGlen +16, ip);
    }
    public static void sendUDP(int DevID, DataStruct.cfg_ID configID, byte cmd, byte typ, byte[] data)
    {
        if (FirmwareUpdate) { return; }

        if (DeviceAr[DevID].isFirmwareUpdate) { return; }


        string ip = arrDevice[DevID].devIPstring;
        DataStruct.Cfg cfgTemp = new DataStruct.Cfg(0);
        cfgTemp.id = configID; cfgTemp.cmd = cmd;
        byte Sdata = (byte)data.Length;
        // The length is cast to a byte before being clamped, so a 300-byte array counts as 44
        // bytes; a length within Bdata's size is copied in full.
        if (Sdata > cfgTemp.Bdata.Length) { Sdata = (byte)cfgTemp.Bdata.Length; }
        DataStruct.memcpy(data, 0, cfgTemp.Bdata, 0, Sdata);
        byte[] TagData;
        TagData = TConvert.StructToBytes(cfgTemp);
        byte Msg_Total_No = (byte)((kStruct.TagCFGlen + MSG_DATA_LEN - 1) / MSG_DATA_LEN);
        byte Msg_len = (byte)(kStruct.TagCFGlen);
        DataStruct.Msg message = new DataStruct.Msg(DataStruct.MsgType.MSG_CONFIG_SET, Msg_len, Msg_Total_No, 0, preset_num);
        DataStruct.memcpy(TagData, 0, message.data, 0, TagData.Length);
        sendUDPmsg(message, kStruct.TagCFGlen +16, ip);
    }   
    public static void sendUDP(int DevID, DataStruct.cfg_ID configID, byte cmd, byte typ, string st1, string st2)
    {
        if (FirmwareUpdate) { return; }

        if (DeviceAr[DevID].isFirmwareUpdate) { return; }


        string ip = arrDevice[DevID].devIPstring;
        DataStruct.Cfg cfgTemp = new DataStruct.Cfg(0);
        cfgTemp.id = configID; cfgTemp.cmd = cmd;

        // Both strings are brought to 64 characters by trimStringtoChar and copied into str1 and
        // str2 one character at a time.
        char[] ts1 = kStruct.trimStringtoChar(st1, 64);
        char[] ts2 = kStruct.trimStringtoChar(st2, 64);
        for (int n = 0; n < 64; n++) { cfgTemp.str1[n] = ts1[n]; cfgTemp.str2[n] = ts2[n]; }
        byte[] TagData;
        TagData = TConvert.StructToBytes(cfgTemp);
        byte Msg_Total_No = (byte)((kStruct.TagCFGlen + MSG_DATA_LEN - 1) / MSG_DATA_LEN);
        byte Msg_len = (byte)(kStruct.TagCFGlen);
        DataStruct.Msg message = new DataStruct.Msg(DataStruct.MsgType.MSG_CONFIG_SET, Msg_len, Msg_Total_No, 0, preset_num);
        DataStruct.memcpy(TagData, 0, message.data, 0, TagData.Length);
        sendUDPmsg(message, kStruct.TagCFGlen +16, ip);

    }
    /// <summary>
    /// Wraps the processor id, command and values in a Cmd with an empty 15-character name, sent as
    /// MSG_PARAM_CTRL_REQ using the shared preset_num.
    /// </summary>
    public static void sendUDP(string ip, DataStruct.ProcID proc_id, byte cmd, short[] val)
    {
        if (FirmwareUpdate) { return; }

        char[] capName = new char[15]; ;
        DataStruct.Cmd cmdRaw = new DataStruct.Cmd((byte)proc_id, cmd, val, capName);
        byte[] data = new byte[kStruct.TagCMDlen];
        data = TConvert.StructToBytes(cmdRaw);
        byte Msg_Total_No = (byte)((kStruct.TagCMDlen + MSG_DATA_LEN - 1) / MSG_DATA_LEN);
        byte Msg_len = (byte)(kStruct.TagCMDlen);
        DataStruct.Msg message = new DataStruct.Msg(DataStruct.MsgType.MSG_PARAM_CTRL_REQ, Msg_len, Msg_Total_No, 0, preset_num);
        for (int n = 0; n < kStruct.TagCMDlen; n++) { message.data[n] = data[n]; }
        sendUDPmsg(message, kStruct.TagCMDlen+16, ip);
    }
    public static void sendUDP(int DevID, DataStruct.ProcID proc_id, byte cmd, short[] val, char[] charName)
    {
        if (FirmwareUpdate) { return; }


        if (DeviceAr[DevID].isFirmwareUpdate) { return; }

        string ip = arrDevice[DevID].devIPstring;



        DataStruct.Cmd cmdRaw = new DataStruct.Cmd((byte)proc_id, cmd, val, charName);
        byte[] data = new byte[kStruct.TagCMDlen];
        data = TConvert.StructToBytes(cmdRaw);
        byte Msg_Total_No = (byte)((kStruct.TagCMDlen + MSG_DATA_LEN - 1) / MSG_DATA_LEN);
        byte Msg_len = (byte)(kStruct.TagCMDlen);
        DataStruct.Msg message = new DataStruct.Msg(DataStruct.MsgType.MSG_PARAM_CTRL_REQ, Msg_len, Msg_Total_No, 0, preset_num);
        for (int n = 0; n < kStruct.TagCMDlen; n++) { message.data[n] = data[n]; }
        sendUDPmsg(message, kStruct.TagCMDlen+16, ip);

    }   
    /// <summary>
    /// Same Cmd packing with processor id and command 0, but the caller supplies both the message
    /// type and the header preset.
    /// </summary>
    public static void sendUDP(int DevID, DataStruct.MsgType msg_type, short[] val, char[] charName, byte presetNum)
    {
        if (FirmwareUpdate) { return; }


        if (DeviceAr[DevID].isFirmwareUpdate) { return; }

        string ip = arrDevice[DevID].devIPstring;



        DataStruct.Cmd cmdRaw = new DataStruct.Cmd(0, 0, val, charName);
        byte[] data = new byte[kStruct.TagCMDlen];
        data = TConvert.StructToBytes(cmdRaw);
        byte Msg_Total_No = (byte)((kStruct.TagCMDlen + MSG_DATA_LEN - 1) / MSG_DATA_LEN);
        byte Msg_len = (byte)(kStruct.TagCMDlen);
        DataStruct.Msg message = new DataStruct.Msg(msg_type, Msg_len, Msg_Total_No, 0, presetNum);
        for (int n = 0; n < kStruct.TagCMDlen; n++) { message.data[n] = data[n]; }
        sendUDPmsg(message, kStruct.TagCMDlen+16, ip);
    }

    /// <summary>
    /// Unlike the other device-index overloads, this one checks only the global update flag before
    /// sending.
    /// </summary>
    public static void sendUDP(int DevID, DataStruct.MsgType msg_type, short[] val)
    {
        if (FirmwareUpdate) { return; }
        

        string ip = arrDevice[DevID].devIPstring;
        char[] capName = new char[15];
        DataStruct.Cmd cmdRaw = new DataStruct.Cmd(0, 0, val, capName);
        byte[] data = new byte[kStruct.TagCMDlen];
        data = TConvert.StructToBytes(cmdRaw);
        byte Msg_Total_No = (byte)((kStruct.TagCMDlen + MSG_DATA_LEN - 1) / MSG_DATA_LEN);
        byte Msg_len = (byte)(kStruct.TagCMDlen);
        DataStruct.Msg message = new DataStruct.Msg(msg_type, Msg_len, Msg_Total_No, 0, preset_num);
        for (int n = 0; n < kStruct.TagCMDlen; n++) { message.data[n] = data[n]; }
        sendUDPmsg(message, kStruct.TagCMDlen+16, ip);
    }
    /// <summary>
    /// A header-only message addressed by IP; it carries the shared preset_num.
    /// </summary>
    public static void sendUDP(string ip, DataStruct.MsgType msg_type)
    {

        DataStruct.Msg message = new DataStruct.Msg(msg_type, 1, 1, 0, preset_num);
        TConvert.StructToBytes(message);
        DirectSendUDP(message, ip);
    }
    public static void sendUDP(DataStruct.MsgType msg_type)
    {

        DataStruct.Msg message = new DataStruct.Msg(msg_type, 1, 1, 0, preset_num);
        TConvert.StructToBytes(message);
        DirectSendUDP(message, MultIP);
    }
    public static void sendUDP(DataStruct.MsgType msg_type, byte[] mac)
    {
        // Multicast addressed to one device by MAC; nothing is sent unless the MAC has exactly 6
        // bytes.
        if (mac.Length != 6) { return; }
        DataStruct.Msg message = new DataStruct.Msg(msg_type, 0, 1, 0, 0);
        for (int n = 0; n < 6; n++) { message.dsp_MAC[n] = mac[n]; }
        SendMulticastUDP(message);
    }
    /// <summary>
    /// Splits data into packets like the other byte-array senders, but puts ledFP in every packet's
    /// preset_no.
    /// </summary>
    public static void sendUDP(string ip, DataStruct.MsgType msg_type, byte[] data, byte ledFP)
    {
        if (FirmwareUpdate) { return; }

        int tS = data.Length;
        DataStruct.Msg tmpm;
        tmpm = new DataStruct.Msg();
        tmpm.data = new byte[256];
        tmpm.magic = MSG_MAGIG;
        tmpm.pkt_total_num = (ushort)(((tS + MSG_DATA_LEN - 1) / MSG_DATA_LEN));
        tmpm.msg_type = (byte)msg_type;
        tmpm.preset_no = ledFP;
        for (byte i = 0; i < tmpm.pkt_total_num; i++)
        {
            if (i == (tmpm.pkt_total_num - 1)) { tmpm.data_len = (ushort)(tS - (i * MSG_DATA_LEN)); }
            else tmpm.data_len = MSG_DATA_LEN;
            tmpm.pkt_no = i;
            DataStruct.memcpy(data, MSG_DATA_LEN * i, tmpm.data, 0, tmpm.data_len);
            sendUDPmsg(tmpm, tmpm.data_len+16, ip);
        }

    }
    public static void sendUDP(string ip, DataStruct.MsgType msg_type, byte[] data)
    {
        if (FirmwareUpdate) { return; }

        DataStruct.Msg tmpm;
        tmpm = new DataStruct.Msg();
        tmpm.data = new byte[256];
        tmpm.magic = MSG_MAGIG;
        tmpm.pkt_total_num = (ushort)(((data.Length + MSG_DATA_LEN - 1) / MSG_DATA_LEN));
        tmpm.msg_type = (byte)msg_type;
        tmpm.preset_no = preset_num;
        for (byte i = 0; i < tmpm.pkt_total_num; i++)
        {
            if (i == (tmpm.pkt_total_num - 1)) { tmpm.data_len = (ushort)(data.Length - (i * MSG_DATA_LEN)); }
            else tmpm.data_len = MSG_DATA_LEN;
            tmpm.pkt_no = i;
            DataStruct.memcpy(data, MSG_DATA_LEN * i, tmpm.data, 0, tmpm.data_len);
            sendUDPmsg(tmpm, tmpm.data_len+16, ip);
        }
    }
    /// <summary>
    /// Addressed by device index; only that device's update blocks it, not the global
    /// FirmwareUpdate flag.
    /// </summary>
    public static void sendUDP(int DevID, DataStruct.MsgType msg_type, byte[] data)
    {
        if (DeviceAr[DevID].isFirmwareUpdate) { return; }


        DataStruct.Msg tmpm;
        tmpm = new DataStruct.Msg();
        tmpm.data = new byte[256];
        tmpm.magic = MSG_MAGIG;
        tmpm.pkt_total_num = (ushort)(((data.Length + MSG_DATA_LEN - 1) / MSG_DATA_LEN));
        tmpm.msg_type = (byte)msg_type;
        tmpm.preset_no = preset_num;
        for (byte i = 0; i < tmpm.pkt_total_num; i++)
        {
            if (i == (tmpm.pkt_total_num - 1)) { tmpm.data_len = (ushort)(data.Length - (i * MSG_DATA_LEN)); }
            else tmpm.data_len = MSG_DATA_LEN;
            tmpm.pkt_no = i;
            DataStruct.memcpy(data, MSG_DATA_LEN * i, tmpm.data, 0, tmpm.data_len);
            sendUDPmsg(tmpm, tmpm.data_len+16, arrDevice[DevID].devIPstring);
        }
    }
    /// <summary>
    /// Expects a reply type one higher than the request byte, for example n + 1 for request n. For
    /// each packet it clears ReturnMSG, sends, and waits until that reply arrives or LoopCount
    /// advances by DataWaitTime. The next packet follows either way, and the answered wait times
    /// are summed.
    /// </summary>
    public static async Task<Int32> sendUDPwait(int devID, DataStruct.MsgType msg_type, byte[] data, byte preset)
    {
        string ip = arrDevice[devID].devIPstring;
        int WaitCount = 0;
        int DataLength = data.Length;
        DataStruct.Msg tmpm;
        tmpm = new DataStruct.Msg();
        tmpm.data = new byte[256];
        tmpm.magic = MSG_MAGIG;
        tmpm.pkt_total_num = (ushort)(((DataLength + MSG_DATA_LEN - 1) / MSG_DATA_LEN));
        tmpm.msg_type = (byte)msg_type;
        tmpm.preset_no = preset;
        DeviceAr[devID].ReturnMSG_Wait = (DataStruct.MsgType)((byte)msg_type+1);
        for (byte i = 0; i < tmpm.pkt_total_num; i++)
        {
            kStruct.ProcBar.INCtab();
            DeviceAr[devID].ReturnMSG = DataStruct.MsgType.MSG_NON;
            if (i == (tmpm.pkt_total_num - 1)) { tmpm.data_len = (ushort)(DataLength- (i * MSG_DATA_LEN)); }
            else tmpm.data_len = MSG_DATA_LEN;
            tmpm.pkt_no = i;
            DataStruct.memcpy(data, MSG_DATA_LEN * i, tmpm.data, 0, tmpm.data_len);
            sendUDPmsg(tmpm, tmpm.data_len+16, ip);

                int resTime = 0;
                long tmpLoopCount = kStruct.LoopCount;
                while (kStruct.LoopCount - tmpLoopCount < kStruct.DataWaitTime)
                {
                    if (DeviceAr[devID].ReturnMSG == DeviceAr[devID].ReturnMSG_Wait)
                    {
                        DeviceAr[devID].ReturnMSG = DataStruct.MsgType.MSG_NON;
                        resTime = (int)(kStruct.LoopCount - tmpLoopCount);
                        break;
                    }
                    await Task.Delay(1);
                }
            // A packet that timed out adds 0, so the total counts only time spent waiting for
            // answered packets.
            WaitCount+=resTime;
        }

        DeviceAr[devID].ReturnMSG_Wait = DataStruct.MsgType.MSG_NON;
        DeviceAr[devID].ReturnMSG = DataStruct.MsgType.MSG_NON;
        return WaitCount;

    }   
    public static void sendUDP(string ip, DataStruct.MsgType msg_type, int preset)
    {
        if (FirmwareUpdate) { return; }
        // Header-only message with the preset in the header; it sends 17 bytes, the 16-byte header
        // plus one byte.
        sendUDPmsg(new DataStruct.Msg(msg_type, 0, 1, 0, (byte)preset), 1 + 16, ip);
    }
    public static void sendUDP(string ip, DataStruct.MsgType msg_type, byte Wificmd,char[] charName)
    {
        if (FirmwareUpdate) { return; }
        short[] tmpShort = new short[4];
        DataStruct.Cmd cmdRaw = new DataStruct.Cmd(0, Wificmd, tmpShort, charName);
        // The name's characters are cast to bytes as the payload and Wificmd goes into preset_no;
        // the length is cut to a byte.
        int len = charName.Length;
        byte Msg_Total_No = (byte)((len + MSG_DATA_LEN - 1) / MSG_DATA_LEN);
        byte Msg_len = (byte) len;
        DataStruct.Msg message = new DataStruct.Msg(msg_type, Msg_len, Msg_Total_No, 0, Wificmd);
        for (int n = 0; n < len; n++) { message.data[n] = (byte)charName[n]; }
        sendUDPmsg(message, len+16, ip);
    }
    /// <summary>
    /// Serialises the struct and sends it in packets. A broadcast target on iOS is instead sent by
    /// unicast to hosts .1–.253 of the adapter's /24, 5 ms apart. The progress step is 100/(total −
    /// 1): 25 for 5 packets, 0 for a single packet. A stop request is cleared; otherwise the bar
    /// finishes.
    /// </summary>
    public static void sendUDP(string ip, DataStruct.MsgType msgtype, object data, bool ProgressManage)
    {
        if (FirmwareUpdate) { return; }

        byte[] sData = new byte[System.Runtime.InteropServices.Marshal.SizeOf(data)];
        sData = TConvert.StructToBytes(data);
        DataStruct.Msg tmpm;
        tmpm = new DataStruct.Msg();
        tmpm.data = new byte[256];
        tmpm.magic = MSG_MAGIG;
        tmpm.pkt_total_num = (ushort)(((System.Runtime.InteropServices.Marshal.SizeOf(data) + MSG_DATA_LEN - 1) / MSG_DATA_LEN));
        tmpm.msg_type = (byte)msgtype;
        tmpm.preset_no = preset_num;
        double tmpS = tmpm.pkt_total_num - 1; if (tmpS > 0) { tmpS = 100 / ((float)tmpS); }

        if (ip == "255.255.255.255" && kStruct.SWtype == kStruct.SoftwareType.DSMobile_iOS)//iPad/iPhone need multiple 
        {
            string tmpS2;
            for (int s = 1; s < 254; s++)
            {
                tmpS2 = ManageNetwork.CurrentAdapter.IPbyte[0].ToString() + "." + ManageNetwork.CurrentAdapter.IPbyte[1].ToString() + "." + ManageNetwork.CurrentAdapter.IPbyte[2].ToString() + "." + s.ToString();
                for (byte i = 0; i < tmpm.pkt_total_num; i++)
                {
                    if (!kStruct.DeviceManagePSBstop)
                        if (kStruct.ShowPSB) { kStruct.ProcBar.INC(tmpS); }
                    if (i == (tmpm.pkt_total_num - 1))
                    { tmpm.data_len = (ushort)(System.Runtime.InteropServices.Marshal.SizeOf(data) - (i * MSG_DATA_LEN)); }
                    else tmpm.data_len = MSG_DATA_LEN;

                    tmpm.pkt_no = i;
                    DataStruct.memcpy(sData, MSG_DATA_LEN * i, tmpm.data, 0, tmpm.data_len);
                    sendUDPmsg(tmpm, tmpm.data_len+16, tmpS2);
                }
                System.Threading.Thread.Sleep(5);
            }
        }
        else
        {
            for (byte i = 0; i < tmpm.pkt_total_num; i++)
            {
                if (ProgressManage)
                    if (!kStruct.DeviceManagePSBstop)
                        if (kStruct.ShowPSB) { kStruct.ProcBar.INC(tmpS); }
                if (i == (tmpm.pkt_total_num - 1))
                { tmpm.data_len = (ushort)(System.Runtime.InteropServices.Marshal.SizeOf(data) - (i * MSG_DATA_LEN)); }
                else tmpm.data_len = MSG_DATA_LEN;

                tmpm.pkt_no = i;
                DataStruct.memcpy(sData, MSG_DATA_LEN * i, tmpm.data, 0, tmpm.data_len);
                sendUDPmsg(tmpm, tmpm.data_len+16, ip);
            }
        }
        if (ProgressManage)
            if (kStruct.DeviceManagePSBstop) { kStruct.DeviceManagePSBstop = false; return; }
            else kStruct.ProcBar.Finish();

    }
    /// <summary>
    /// Sends only packet pkt_num of the struct; LoopTimmerFunction uses it for FIR packets. During
    /// a backup restore, the step is 100/((total − 1) × 7) and the flag clears after preset 0's
    /// last packet. Otherwise the bar is set outright: with 11 packets, packet 4 sets 40.
    /// </summary>
    private static void sendUDP(string ip, DataStruct.MsgType msgtype, object data, int preset, int pkt_num) 
    {
        if (FirmwareUpdate) { return; }

        int tS = System.Runtime.InteropServices.Marshal.SizeOf(data);
        byte[] sData = new byte[tS];
        sData = TConvert.StructToBytes(data);
        DataStruct.Msg tmpm;
        tmpm = new DataStruct.Msg();

        tmpm.data = new byte[256];
        tmpm.magic = MSG_MAGIG;
        tmpm.pkt_total_num = (ushort)(((tS + MSG_DATA_LEN - 1) / MSG_DATA_LEN));
        tmpm.msg_type = (byte)msgtype;
        tmpm.preset_no = (byte)preset;
        double tmpS;

        if (RestoreBackupData)
        {
            tmpS = tmpm.pkt_total_num- 1; tmpS *= 7; tmpS = 100 / ((float)tmpS);
            if (preset == 0 && pkt_num== (tmpm.pkt_total_num-1)) { RestoreBackupData = false; }
            if (kStruct.ShowPSB) { kStruct.ProcBar.INC(tmpS); }
        }
        else
        {
            tmpS = tmpm.pkt_total_num - 1; tmpS = 100 / ((float)tmpS);
            if (kStruct.ShowPSB) { kStruct.ProcBar.Value = pkt_num * tmpS; }
        }

        if (pkt_num == (tmpm.pkt_total_num - 1))
            tmpm.data_len = (ushort)( System.Runtime.InteropServices.Marshal.SizeOf(data) - (pkt_num * MSG_DATA_LEN) ); else tmpm.data_len = MSG_DATA_LEN;
        
        tmpm.pkt_no = (ushort)pkt_num;
        DataStruct.memcpy(sData, MSG_DATA_LEN * pkt_num, tmpm.data, 0, tmpm.data_len);
        sendUDPmsg(tmpm, tmpm.data_len + 16, ip);
    }   
    /// <summary>
    /// Sends one packet and returns the packet total, so a caller can loop over pkt_num; it returns
    /// 0 without sending while the device is updating.
    /// </summary>
    public static int sendUDPpkt(int DevID, DataStruct.MsgType msgtype, object data, int preset, int pkt_num)
    {
        if (DeviceAr[DevID].isFirmwareUpdate) { return 0; }
        

        string ip = arrDevice[DevID].devIPstring;

        int tS = System.Runtime.InteropServices.Marshal.SizeOf(data);
        byte[] sData = new byte[tS];
        sData = TConvert.StructToBytes(data);
        DataStruct.Msg tmpm;
        tmpm = new DataStruct.Msg();

        tmpm.data = new byte[256];
        tmpm.magic = MSG_MAGIG;
        tmpm.pkt_total_num = (ushort)(((tS + MSG_DATA_LEN - 1) / MSG_DATA_LEN));
        tmpm.msg_type = (byte)msgtype;
        tmpm.preset_no = (byte)preset;
        if (kStruct.ShowPSB) { kStruct.ProcBar.INCtab(); }

        if (pkt_num == (tmpm.pkt_total_num - 1))
            tmpm.data_len = (ushort)(System.Runtime.InteropServices.Marshal.SizeOf(data) - (pkt_num * MSG_DATA_LEN)); else tmpm.data_len = MSG_DATA_LEN;

        tmpm.pkt_no = (ushort)pkt_num;
        DataStruct.memcpy(sData, MSG_DATA_LEN * pkt_num, tmpm.data, 0, tmpm.data_len);
        sendUDPmsg(tmpm, tmpm.data_len+16, ip);

        return tmpm.pkt_total_num;
    }
    #endregion

    /// <summary>
    /// Takes the first Active firCUE entry and copies its Tabs coefficients into a fresh
    /// tmpFIRsend. It sets SendIP and the channel and sends packet 0; later packets follow
    /// acknowledgements. With no active entry, the bar finishes.
    /// </summary>
    public static void StartSendFIR()
    {
        bool fStat = false;

        for (int z = 0; z < 255; z++)
        { if (firCUE[z].Active) { SendCue = z; SendIP = firCUE[z].IPsend; tmpFIRsend = new DataStruct.tag_fir(0); Array.Copy(firCUE[z].firData.fir_coefs, tmpFIRsend.fir_coefs, firCUE[z].Tabs); SendFIRchannel = firCUE[z].modData.chindex; fStat = true; break; } }

        if (fStat)
         sendUDP(SendIP, DataStruct.MsgType.MSG_FIR_DATA_SAVE_RES, tmpFIRsend, SendFIRchannel, 0);
        else
        { kStruct.ProcBar.Finish(); }
    }

    #region Firmware update
    /// <summary>
    /// Accepts two file forms. A file of exactly the tag_Firmware size is converted, parsed and its
    /// image loaded, with target fields set before the model check, so a mismatch still leaves the
    /// image loaded. A larger file carries the tag as a trailer. A file smaller than the tag
    /// returns File_Size_not_match.
    /// </summary>
    public static kSTATE InitialFirmware(byte[] fileData, int dspID)
    {
        int tS = fileData.Length;
        int tSs = System.Runtime.InteropServices.Marshal.SizeOf(typeof(kStruct.tag_Firmware));
        if (tS == tSs)
        {
            byte[] tmpFD = kStruct.enCodeFileByte(fileData);
            kStruct.tag_Firmware tmpF; tmpF = new kStruct.tag_Firmware();
            tmpF = (kStruct.tag_Firmware)TConvert.BytesToStuct(tmpFD, 0, typeof(kStruct.tag_Firmware));
            string tmpV = new string(tmpF.ver);
            tmpF.data = kStruct.enCodeFileByte(tmpF.data); Array.Resize(ref buffFirmware, tmpF.binSize);
            DataStruct.memcpy(tmpF.data, 0, buffFirmware, 0, tmpF.binSize);
            SendFirmwareIP = arrDevice[dspID].devIPstring;
            FirmwareUpdateDEVid = dspID; FirmwareMCUupdateType = arrDevice[dspID].ModelData.MCU_TYPE;
            FirmwareUpdateVersion = kStruct.trimChartoString(tmpV);
            SendPKT = 0; SendFirmwarePKTno = 0;
            if (arrDevice[dspID].ModelData.ID != tmpF.ModelType)
                return kSTATE.Model_not_match;
            return kSTATE.Ready;
        }
        else if (tS > tSs)
        {
            byte[] tmpFD = kStruct.enCodeFileByte(fileData);
            byte[] tmpB = new byte[tSs];
            // The trailer is the last tSs bytes of the converted file. It goes through
            // enCodeFileByte again before it is parsed, and the image slice below is handled the
            // same way.
            Array.Copy(tmpFD, tS - tSs, tmpB, 0, tSs);
            tmpB = kStruct.enCodeFileByte(tmpB);
            kStruct.tag_Firmware tmpF; tmpF = new kStruct.tag_Firmware();
            tmpF = (kStruct.tag_Firmware)TConvert.BytesToStuct(tmpB, 0, typeof(kStruct.tag_Firmware));
            if (arrDevice[dspID].ModelData.ID != tmpF.ModelType)
                return kSTATE.Model_not_match;

            // The model is checked before any state changes. The file must be exactly tag size +
            // binSize + 22 bytes; for example, a 300-byte tag with a 5000-byte image needs 5322.
            // The image is read from offset 22.
            if ((tSs + tmpF.binSize + 22) != tS) return kSTATE.File_Size_not_match;
            byte[] tmpB2 = new byte[tmpF.binSize];
            Array.Copy(tmpFD, 22, tmpB2, 0, tmpF.binSize);
            tmpB2 = kStruct.enCodeFileByte(tmpB2);
            Array.Resize(ref buffFirmware, tmpF.binSize);
            DataStruct.memcpy(tmpB2, 0, buffFirmware, 0, tmpF.binSize);
            string tmpV = new string(tmpF.ver);
            SendFirmwareIP = arrDevice[dspID].devIPstring;
            FirmwareUpdateDEVid = dspID;
            FirmwareMCUupdateType = arrDevice[dspID].ModelData.MCU_TYPE;
            FirmwareUpdateVersion = kStruct.trimChartoString(tmpV);
            SendPKT = 0; SendFirmwarePKTno = 0;
            return kSTATE.Ready;
        }
        return kSTATE.File_Size_not_match;
    }
    /// <summary>
    /// Builds packet pkt_num of the image without sending it, so the receive path can compare a
    /// device echo. Bytes after the end of the image are filled with 255 and data_len is forced to
    /// MSG_DATA_LEN, so every packet is full length.
    /// </summary>
    private static DataStruct.Msg sendFirmware(byte[] buffer, int pkt_num, Boolean Checkpass)
    {
        DataStruct.Msg tmpm;
        tmpm = new DataStruct.Msg();
        tmpm.data = new byte[256];
        tmpm.magic = MSG_MAGIG;
        tmpm.pkt_total_num = (ushort)(((buffer.Length + MSG_DATA_LEN - 1) / MSG_DATA_LEN));
        tmpm.msg_type = (byte)DataStruct.MsgType.MSG_FIRMWARE_UPDATE_RES;
        tmpm.preset_no = 0;
        if (pkt_num == (tmpm.pkt_total_num - 1)) { tmpm.data_len = (ushort)(buffer.Length - (pkt_num * MSG_DATA_LEN)); }
        else tmpm.data_len = MSG_DATA_LEN;
        tmpm.pkt_no = (ushort)pkt_num;
        DataStruct.memcpy(buffer, MSG_DATA_LEN * pkt_num, tmpm.data, 0, tmpm.data_len);
        if (tmpm.data_len < MSG_DATA_LEN)//* ONLY important data in bootloader 
        {
            int tmpL = tmpm.data_len;
            for (int x = 0; x < MSG_DATA_LEN- tmpL; x++) { tmpm.data[x+ tmpL] = (byte) 255; }
        }
        tmpm.data_len = MSG_DATA_LEN;
        return tmpm;
    }
    /// <summary>
    /// Same packet layout as the private overload, sent as MSG_DATA_LEN + 16 bytes to
    /// SendFirmwareIP.
    /// </summary>
    public static void sendFirmware(byte[] buffer, int pkt_num)
    {        
        DataStruct.Msg tmpm;
        tmpm = new DataStruct.Msg();
        tmpm.data = new byte[256];
        tmpm.magic = MSG_MAGIG;
        tmpm.pkt_total_num = (ushort)(((buffer.Length + MSG_DATA_LEN - 1) / MSG_DATA_LEN));
        tmpm.msg_type = (byte)DataStruct.MsgType.MSG_FIRMWARE_UPDATE_RES;
        tmpm.preset_no = 0;

        if (pkt_num == (tmpm.pkt_total_num - 1)) { tmpm.data_len = (ushort)(buffer.Length - (pkt_num * MSG_DATA_LEN)); }
        else tmpm.data_len = MSG_DATA_LEN;
        tmpm.pkt_no = (ushort)pkt_num;
        DataStruct.memcpy(buffer, MSG_DATA_LEN * pkt_num, tmpm.data, 0, tmpm.data_len);
        if (tmpm.data_len < MSG_DATA_LEN)//* ONLY important data in bootloader 
        {
            int tmpL = tmpm.data_len;
            for (int x = 0; x < MSG_DATA_LEN - tmpL; x++) { tmpm.data[x + tmpL] = (byte)255; }
        }
        tmpm.data_len = MSG_DATA_LEN;
        sendUDPmsg(tmpm, MSG_DATA_LEN+16, SendFirmwareIP);
    }
    /// <summary>
    /// Same packet, sent to the given IP, and the built message is returned for comparison.
    /// </summary>
    public static DataStruct.Msg sendFirmware(byte[] buffer, int pkt_num, string IP)
    {
        DataStruct.Msg tmpm;
        tmpm = new DataStruct.Msg();

        tmpm.data = new byte[256];
        tmpm.magic = MSG_MAGIG;
        tmpm.pkt_total_num = (ushort)(((buffer.Length + MSG_DATA_LEN - 1) / MSG_DATA_LEN));
        tmpm.msg_type = (byte)DataStruct.MsgType.MSG_FIRMWARE_UPDATE_RES;
        tmpm.preset_no = 0;

        if (pkt_num == (tmpm.pkt_total_num - 1)) { tmpm.data_len = (ushort)(buffer.Length - (pkt_num * MSG_DATA_LEN)); }
        else tmpm.data_len = MSG_DATA_LEN;
        tmpm.pkt_no = (ushort)pkt_num;
        DataStruct.memcpy(buffer, MSG_DATA_LEN * pkt_num, tmpm.data, 0, tmpm.data_len);
        if (tmpm.data_len < MSG_DATA_LEN)//* ONLY important data in bootloader 
        {
            int tmpL = tmpm.data_len;
            for (int x = 0; x < MSG_DATA_LEN - tmpL; x++) { tmpm.data[x + tmpL] = (byte)255; }
        }
        tmpm.data_len = MSG_DATA_LEN;
        sendUDPmsg(tmpm, MSG_DATA_LEN+16, IP);
        return tmpm;
    }
    ///// Firmware update by .net Socket UDP updater
    public static void UpdateFirmwareOTA()
    {
        // Taken off first, so the handler is added once however many updates run.
        updater.evnStatusData -= OTAresComplete;
        updater.evnStatusData += OTAresComplete;

        // Needs InitialFirmware to have run first. It queues firmware work for the target, sets
        // the global flag that makes most sendUDP overloads return early, and marks the PC as
        // UPDATETING. The upload then runs on a new thread, with the device IP read before that
        // thread starts.
        DSPtask.SetWork(WorkType.Firmware, FirmwareUpdateDEVid);
        FirmwareUpdate = true;
        kStruct.PCworkState = kStruct.DEV_MODE.UPDATETING;
        string devIP = arrDevice[FirmwareUpdateDEVid].devIPstring;
        Thread tIP = new Thread(() =>
        {
            UInt32 retErr = SendUPD(devIP, buffFirmware);
        });
        tIP.Start();
    }
    /// <summary>
    /// Shows the updater's detail text; the value follows the upload (SENDING). SendUPD finishes
    /// the bar when the updater returns.
    /// </summary>
    private static void OTAresComplete(string Detail, byte StatePass, double complete)
    {
        // The detail text is shown for every status, but the bar value moves only while the status
        // is SENDING.
        kStruct.ProcBar.Content = Detail;
        if (StatePass == (byte)updater.Status.SENDING)
        {
            kStruct.ProcBar.Value = complete;
            if (StatePass == (byte)updater.Status.ERROR)
            {
                kStruct.ProcBar.Finish();
            }
        }
    }
    /// <summary>
    /// Blocks until the updater finishes, with port 3232 passed as both port arguments and the
    /// FLASH option. Whatever the result, it then completes the LoadScene work, clears the update
    /// flags, finishes the bar and marks the device CONNECTED. It returns 0 on success and 1 on
    /// failure.
    /// </summary>
    private static byte SendUPD(string ip, byte[] buff)
    {
        updater uDev = new updater();
        Boolean PassOTA = uDev.update(ip, 3232, 3232, "", buff, updater.FLASH_Options.FLASH);

        DSPtask.UDPsuccess(WorkType.LoadScene);
        FirmwareUpdate = false;
        kStruct.PCworkState = kStruct.DEV_MODE.STANDBY;
        kStruct.ProcBar.Finish();
        arrDevice[FirmwareUpdateDEVid].dev_Mode = kStruct.DEV_MODE.CONNECTED;
        if (PassOTA) { return 0; }
        return 1;
    }
    #endregion
}
