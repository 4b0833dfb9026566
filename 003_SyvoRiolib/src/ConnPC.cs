/*
 * Exchanges state with other PCs on the local network: discovery, master/slave election, alive
 * checks, device and group data, parameter commands and meter levels. Outgoing messages are
 * serialized structs that the private sendPC wraps in one of three UDP frame types chosen by
 * payload size, or that tcpSend wraps in Msg_PC frames sent over a new TCP connection each time.
 * Incoming UDP datagrams arrive through the BeginReceive chain started by UDPconnect, are
 * reassembled per sender in PCdataBuffer and dispatched by message type; TCP frames arrive on the
 * listener thread started by TCPconnect and are collected in pcBuffer. All state is static and
 * shared: PCdata holds the known PCs with index 0 being this PC, MyPCdata and MasterPCdata mirror
 * entries of it, and flags such as SearchPCfound and RequestGroupData are set by receive handlers
 * and polled by the startup routines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using static SyvoRio.lib.DataStruct;

namespace SyvoRio.lib;
//================================================
public class ConnPC : DSPdata
{
	//************************    Vriable define    *************************

	#region tag

	// Mobile Target (UDP)
	private struct PCmessage
	{
		/// <summary>
		/// Frame marker; the receiver reads it as buffer[0] + (buffer[1] &lt;&lt; 8), and 0x5A5A
		/// marks this frame, the smallest of the three UDP frame types.
		/// </summary>
		public short magic;

		/// <summary>
		/// Sender's MAC; the receiver trims it to a string and uses it as the key for its
		/// reassembly slot, falling back to the IP when it is empty.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
		public byte[]
			PC_MAC;

		/// <summary>
		/// Number of valid bytes in data for this packet; the rest of the fixed array is padding.
		/// </summary>
		public ushort data_len;

		/// <summary>
		/// Packet count of the whole message; sendPC always sets 1 for this frame type.
		/// </summary>
		public ushort pkt_total_num;

		/// <summary>
		/// Zero-based index of this packet; the receiver places its bytes at pkt_no times the
		/// frame's block length.
		/// </summary>
		public ushort pkt_no;

		public PCmsgTYPE
			msg_type;

		public byte preset_no;

		/// <summary>
		/// Per-peer sequence number from PCdataAr[pcID].pkt_unique for sends addressed by index, -1
		/// for sends by IP or multicast, 0 for parameter-control multicasts.
		/// </summary>
		public int pkt_uniq;

		/// <summary>
		/// Sender's GPU identifier, filled from kStruct.GPUID; getPCid matches it against PCdata
		/// before falling back to the IP.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[]
			GPUid;

		/// <summary>
		/// Fixed 256-byte payload; sendPC uses this frame when the message is 256 bytes or less.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public byte[]
			data;

		/// <summary>
		/// Allocates every array at its SizeConst length, since an array shorter than SizeConst
		/// cannot be marshalled into the fixed layout.
		/// </summary>
		public PCmessage(PCmsgTYPE msg_type, ushort data_len, ushort pkt_total_num, ushort pkt_no, byte preset_no)
		{
			magic = 0x5A5A;
			PC_MAC = new byte[6];
			this.data_len = data_len;
			this.pkt_total_num = pkt_total_num;
			this.pkt_no = pkt_no;
			this.msg_type = msg_type;
			this.preset_no = preset_no;
			pkt_uniq = 0;
			GPUid = new byte[32];
			data = new byte[256];
		}
	}

	public bool MobileUSE;

	/// <summary>
	/// Middle-size UDP frame, marker 0x5A6A, with a 512-byte payload; its header fields match
	/// PCmessage so the receiver reads the same fields from either.
	/// </summary>
	private struct PCmessageParam
	{
		public short magic;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
		public byte[]
			PC_MAC;

		public ushort data_len;

		public ushort pkt_total_num;

		public ushort pkt_no;

		public PCmsgTYPE
			msg_type;

		public byte preset_no;

		public int pkt_uniq;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[]
			GPUid;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
		public byte[] data;

		public PCmessageParam(PCmsgTYPE msg_type, ushort data_len, ushort pkt_total_num, ushort pkt_no, byte preset_no)
		{
			magic = 0x5A6A;
			PC_MAC = new byte[6];
			this.data_len = data_len;
			this.pkt_total_num = pkt_total_num;
			this.pkt_no = pkt_no;
			this.msg_type = msg_type;
			this.preset_no = preset_no;
			pkt_uniq = 0;
			GPUid = new byte[32];
			data = new byte[512];
		}
	}

	/// <summary>
	/// Large UDP frame, marker 0x5A8A, carrying up to PC_DATA_LEN (1024) bytes per packet; sendPC
	/// splits long messages into a series of these.
	/// </summary>
	private struct PCmessageDATA
	{
		public short magic;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
		public byte[]
			PC_MAC;

		public ushort data_len;

		public ushort pkt_total_num;

		public ushort pkt_no;

		public PCmsgTYPE
			msg_type;

		public byte preset_no;

		public int pkt_uniq;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[]
			GPUid;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = PC_DATA_LEN)]
		public byte[]
			data;

		public PCmessageDATA(PCmsgTYPE msg_type, ushort data_len, ushort pkt_total_num, ushort pkt_no, byte preset_no)
		{
			magic = 0x5A8A;
			PC_MAC = new byte[6];
			this.data_len = data_len;
			this.pkt_total_num = pkt_total_num;
			this.pkt_no = pkt_no;
			this.msg_type = msg_type;
			this.preset_no = preset_no;
			pkt_uniq = 0;
			GPUid = new byte[32];
			data = new byte[PC_DATA_LEN];
		}
	}

	//----------------  Mobile ----------------
	public struct tag_pcData
	{
		/// <summary>
		/// Position of this entry in PCdata; CheckPCdata rewrites it to the index the entry lands
		/// at, so it is a local index rather than a value shared between PCs.
		/// </summary>
		public byte ID;

		/// <summary>
		/// Name is one of the keys CheckPCdata and CheckMasterPC use to match a PC, alongside the
		/// IP and GPU id.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
		public string Name;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
		public string ipString;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
		public byte[]
			MAC;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
		public string MACstring;

		/// <summary>
		/// Last edit state the PC reported, replaced by alive responses and scene-ready messages.
		/// </summary>
		public tag_CurrentParameter
			CurrentEditData;

		public kStruct.PC_MODE pcMode;

		/// <summary>
		/// Alive ticks since the PC was last heard from; counted up by UpdatePCalive and
		/// PC_ALIVE_REQ_SEND, reset to 0 on contact, and set to 255 once past 5 to mark the PC as
		/// lost.
		/// </summary>
		public byte AliveCount;

		/// <summary>
		/// Also carries kStruct.ledState when a master sends its search request.
		/// </summary>
		public int LagTime;

		public kStruct.SoftwareType
			softwareTYPE;

		/// <summary>
		/// GPU identifier that lets getPCid and CheckPCdata recognise the same PC when its IP
		/// changes.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[]
			GPUID;

		/// <summary>
		/// The argument is unused; the constructor exists so callers get initialised arrays and
		/// strings instead of the nulls that default gives.
		/// </summary>
		public tag_pcData(byte n)
		{
			ID = 0;
			Name = "";
			ipString = "";
			MAC = new byte[6];
			MACstring = "";
			CurrentEditData = new tag_CurrentParameter();
			AliveCount = 0;
			LagTime = 0;
			pcMode = kStruct.PC_MODE.UN_KNOW;
			softwareTYPE = kStruct.SoftwareType.DSPICO;
			GPUID = new byte[32];
		}
	}

	/// <summary>
	/// Indicates the tag pc data old.
	/// </summary>
	public struct tag_pcData_OLD
	{
		/// <summary>
		/// Same layout as tag_pcData without the trailing GPUID array.
		/// </summary>
		public byte ID;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
		public string Name;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
		public string ipString;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
		public byte[]
			MAC;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
		public string MACstring;

		public tag_CurrentParameter
			CurrentEditData;

		public kStruct.PC_MODE pcMode;

		public byte AliveCount;

		public int LagTime;

		public kStruct.SoftwareType
			softwareTYPE;

		public tag_pcData_OLD(byte n)
		{
			ID = 0;
			Name = "";
			ipString = "";
			MAC = new byte[6];
			MACstring = "";
			CurrentEditData = new tag_CurrentParameter();
			AliveCount = 0;
			LagTime = 0;
			pcMode = kStruct.PC_MODE.UN_KNOW;
			softwareTYPE = kStruct.SoftwareType.DSPICO;
		}
	}

	/// <summary>
	/// Structure indicates the device status sent to other PCs.
	/// </summary>
	public struct tag_dev_status_send
	{
		/// <summary>
		/// Per-device status record that a master appends after tag_CurrentParameter in its alive
		/// message; -1 marks an unassigned device.
		/// </summary>
		public int devID;

		public kStruct.DEV_MODE
			dev_Mode;

		public int DevLagAVG;

		public int
			HandShakeLag;

		public tag_status
			stat;

		public tag_dev_status_send()
		{
			devID = -1;
			dev_Mode = kStruct.DEV_MODE.DIS_CONNETC;
			DevLagAVG = 0;
			HandShakeLag = 0;
			stat = new tag_status();
		}
	}

	/// <summary>
	/// Structure indicates the message buffer.
	/// </summary>
	public struct MessageBuffer
	{
		/// <summary>
		/// 4,096,000-byte reassembly area; RecivePCdataUDP clears exactly this many bytes when
		/// packet 0 of a message arrives and drops any packet that would write past it.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096000)]
		public byte[]
			BufferData;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2560)]
		public byte[]
			BufferLevel;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public byte[]
			BufferStatus;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
		public byte[]
			BufferName;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2048)]
		public byte[]
			NEW_BufferName;

		/// <summary>
		/// PCip and PCmac identify the sender owning this slot; getBufferID treats an empty PCip as
		/// a free slot.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
		public string PCip;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
		public string PCmac;

		/// <summary>
		/// Each instance allocates about 4.1 MB of arrays, and getBufferID creates one per new
		/// sender.
		/// </summary>
		public MessageBuffer()
		{
			BufferData = new byte[4096000];
			BufferLevel = new byte[2560];
			BufferStatus = new byte[256];
			BufferName = new byte[512];
			NEW_BufferName = new byte[2048];
			PCip = "";
			PCmac = "";
		}
	}

	//--------------------------------------------
	// Slave Target (TCP)
	public struct Msg_PC
	{
		/// <summary>
		/// TCP frame marker; ReciveTCPdata drops any frame whose marker differs from MSG_MAGIG.
		/// </summary>
		public short magic;

		/// <summary>
		/// The fields before data take 16 bytes (2 + 6 + 2 + 2 + 2 + 1 + 1), which is why TCP send
		/// lengths are data_len + 16.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
		public byte[]
			dsp_MAC;

		public ushort data_len;

		public ushort pkt_total_num;

		public ushort pkt_no;

		/// <summary>
		/// Stored as a byte here, unlike the UDP frames, and cast back to PCmsgTYPE on receipt.
		/// </summary>
		public byte msg_type;

		public byte preset_no;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = PC_DATA_LEN)]
		public byte[]
			data;

		/// <summary>
		/// The count parameters are bytes, so values passed here cannot exceed 255.
		/// </summary>
		public Msg_PC(PCmsgTYPE msg_type, byte data_len, byte pkt_total_num, byte pkt_no, byte preset_no)
		{
			magic = 0x5AA5;
			dsp_MAC = new byte[6];
			this.data_len = data_len;
			this.pkt_total_num = pkt_total_num;
			this.pkt_no = pkt_no;
			this.msg_type = (byte)msg_type;
			this.preset_no = preset_no;
			data = new byte[PC_DATA_LEN];
		}
	}

	//--------------------------------------------
	//-----------    Structure    ----------------
	public struct tag_CurrentParameter
	{
		/// <summary>
		/// ModData identifies the device or group being edited; DeviceCount and GroupCount are also
		/// reused by some responses as payload byte lengths, as PCdataReciver reads them.
		/// </summary>
		public tag_module_header ModData;
		public LEDstate LedState;
		public int DeviceCount;
		public int GroupCount;

		public tag_CurrentParameter(byte n)
		{
			ModData = new tag_module_header();
			LedState = LEDstate.OFF;
			DeviceCount = 0;
			GroupCount = 0;
		}
	}

	//-----------------------------
	/// <summary>
	/// Structure indicates the tag group_send.
	/// </summary>
	public struct tag_group_send
	{
		/// <summary>
		/// Information relating to the send status.
		/// </summary>
		public kStruct.SendPKTstatus
			SendStatus;

		/// <summary>
		/// Information describing the group.
		/// </summary>
		public tag_Group
			GroupData;

		public tag_group_send(byte n)
		{
			SendStatus = new kStruct.SendPKTstatus(0);
			GroupData = new tag_Group();
		}
	}

	/// <summary>
	/// Header placed before device data by the sendPC overload that takes a tag_send_header; the
	/// receiver reads tag_dev at offset SendHeaderLen after it.
	/// </summary>
	public struct tag_send_header
	{
		public int devID;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
		public string devIPstring;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public byte[]
			dsp_IP;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
		public byte[]
			dsp_MAC;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
		public string macString;

		public ushort devNum;

		public ushort totalNum;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
		public byte[]
			spare;

		public tag_send_header()
		{
			devID = -1;
			devIPstring = "";
			dsp_IP = new byte[4];
			dsp_MAC = new byte[6];
			macString = "";
			devNum = 0;
			totalNum = 0;
			spare = new byte[128];
		}

		/// <summary>
		/// Same initialisation as the parameterless constructor; PC_DEVICE_REQ_SEND uses this one.
		/// </summary>
		public tag_send_header(byte n)
		{
			devID = -1;
			devIPstring = "";
			dsp_IP = new byte[4];
			dsp_MAC = new byte[6];
			macString = "";
			devNum = 0;
			totalNum = 0;
			spare = new byte[128];
		}
	}

	/// <summary>
	/// Per-sender TCP reassembly slot used by ReciveTCPdata; packets are written at pkt_no * 1024
	/// into tcp_buff.
	/// </summary>
	private struct DataReciverBuffer
	{
		public byte[] udp_buff, tcp_buff;

		public int udp_len, tcp_len;

		public string ip;

		public DataReciverBuffer(byte n)
		{
			int len = 0x200000; // 2MB
			udp_buff = new byte[len];
			tcp_buff = new byte[len];
			udp_len = len;
			tcp_len = len;
			ip = "";
		}
	}
	#endregion

	/// <summary>
	/// Signature of handlers notified through evnPCResWakeup whenever PCRes is assigned.
	/// </summary>
	public delegate void WakeupResponce();

	//----------------  PC Information  ----------------//
	#region public declarations

	public static event WakeupResponce? evnPCResWakeup = null;

	/// <summary>
	/// Set at the end of the startup routines to signal that discovery and data requests are over,
	/// whether or not any peer answered.
	/// </summary>
	public static bool StartTCPsuccess = false;
	public static bool StartConnPCsuccess = false;

//**************************************************

	public static string boardcastIP = "255.255.255.255";

	/// <summary>
	/// Slot reused by TCPlisten for each accepted connection; outgoing sends create their own
	/// TcpClient instead.
	/// </summary>
	private static TcpClient client = new();
	/// <summary>
	/// The extra 1024 bytes give the search-response path room to zero-pad a short payload before
	/// unmarshalling a tag_pcData.
	/// </summary>
	public static int tag_pcDataSize = Marshal.SizeOf(typeof(tag_pcData)) + 1024;
	public static int PCdataSize = Marshal.SizeOf(typeof(tag_pcData)) + 16;
	/// <summary>
	/// Header length added to data_len for large UDP frames, so only the used part of each
	/// 1024-byte payload is passed to sendUDP.
	/// </summary>
	private const byte PC_MESSAGE_HEADER_LEN = 52;
	/// <summary>
	/// Block size for large UDP frames and TCP frames; a message of len bytes becomes (len + 1023)
	/// / 1024 packets.
	/// </summary>
	const int PC_DATA_LEN = 1024;
	/// <summary>
	/// Marshalled frame sizes computed once; PCMessageDATAlen is also the length incoming datagrams
	/// are padded to before decoding.
	/// </summary>
	private static int PCMessageLen = Marshal.SizeOf(typeof(PCmessage));
	private static int PCMessageParamLen = Marshal.SizeOf(typeof(PCmessageParam));
	private static int PCMessageDATAlen = Marshal.SizeOf(typeof(PCmessageDATA));
	private static int SendHeaderLen = Marshal.SizeOf(typeof(tag_send_header));
	public static int DevStatusSendLen = Marshal.SizeOf(typeof(tag_dev_status_send));
	public static int CurrentParamLen = Marshal.SizeOf(typeof(tag_CurrentParameter));
	private static int ClassicTagLevelLen = Marshal.SizeOf(typeof(tag_level));
	private static byte[] parametersBuff = new byte[Marshal.SizeOf(typeof(tag_parameters)) + 1024];
	/// <summary>
	/// Each accepted TCP connection is read once into this 100 KB buffer.
	/// </summary>
	private static byte[] tcpBuff = new byte[102400];

	/// <summary>
	/// Number of valid entries in PCdata and PCdataAr, including this PC at index 0.
	/// </summary>
	public static int PCCount = 0;

	/// <summary>
	/// Per-PC device state.
	/// </summary>
	public static PCdevice[] PCdataAr = new PCdevice[0];

	/// <summary>
	/// Known PCs; index 0 is this PC and loops over peers start at 1. Only CheckPCdata grows it.
	/// </summary>
	public static tag_pcData[] PCdata = new tag_pcData[0];
	/// <summary>
	/// This PC's own record, sent in search and alive requests; SetPCstate keeps its pcMode in step
	/// with PCdata[0].
	/// </summary>
	public static tag_pcData MyPCdata = default;
	/// <summary>
	/// Copy of the PCdata entry currently chosen as master, with ID set to its index.
	/// </summary>
	public static tag_pcData MasterPCdata = new(0);

	/// <summary>
	/// True only when the stored user data was issued for this machine (ConfigService.ConfigPass)
	/// and the server has unlocked the asset (unlock codes 1, 2, 3 in ConnServer).
	/// </summary>
	public static bool CheckPCconfig(PGMconfigType typ)
	{
		// Without a passing configuration every type is rejected before any flag is read.
		if (!ConfigService.ConfigPass)
			return false;
		if (typ == PGMconfigType.PanelEQ)
			return ConfigService.GetBool(ConfigKey.PanelEQenable);
		else if (typ == PGMconfigType.DstackEQH)
			return ConfigService.GetBool(ConfigKey.EQHUserEnable);
		else if (typ == PGMconfigType.MULTI_PC)
			return ConfigService.GetBool(ConfigKey.MultiPCenable);
		// Types other than the three listed are never enabled.
		return false;
	}
	public static int tmpPCid = 0;
	public static bool tcpDisableNetwork = false;

	static kStruct.PC_Responce
		tmpPCres = kStruct.PC_Responce.NON_RES;

	/// <summary>
	/// Every assignment raises evnPCResWakeup, even when the value is unchanged, so handlers are
	/// woken after each receive event that sets it.
	/// </summary>
	public static kStruct.PC_Responce PCRes
	{
		get => tmpPCres;
		set
		{
			tmpPCres = value;
			evnPCResWakeup?.Invoke();
		}
	}

	static kStruct.PC_Responce
		tmpIntRes = kStruct.PC_Responce.NON_RES;

	/// <summary>
	/// Unlike PCRes, setting intRes raises no event.
	/// </summary>
	public static kStruct.PC_Responce intRes
	{
		get => tmpIntRes;
		set => tmpIntRes = value;
	}

	/// <summary>
	/// Flags written from network callbacks and polled, then cleared, by the startup routines.
	/// </summary>
	public static bool SearchPCfound = false;
	public static bool RequestGroupData = false;
	public static bool RequestDSPdata = false;
	public static int RESClient = 0;

	#endregion

	// UDP setting

	public static PCresponse
		Response = new PCresponse();

	/// <summary>
	/// Single UDP socket shared by all sends and by the receive chain; UDPconnect configures it.
	/// </summary>
	private static UdpClient PCconn = new UdpClient();

	private static int
		PCport = 6008;

	public const int TCPport = 6005; // Remote server TCP read port

	/// <summary>
	/// Created once; TCPconnect starts it, and a Thread can be started only once, so TCPconnect may
	/// run at most once per process.
	/// </summary>
	private static Thread
		ctThread = new Thread(TCPlisten);

// TCP window setting
	private static bool tcpstate, DisableTCP = true;
	/// <summary>
	/// Created by TCPconnect; TCPlisten and TCPdisconnect dereference it without a null check.
	/// </summary>
	private static TcpListener? ServerSocket;

// UDP setting
	private const int UDP_timeout = 1000; // UDP receive data timeout setting (unit: ms)
	private const int UDP_buffer = 1048576; // UDP internal buffer size (unit: byte)

	// Multicast Address
	private const string pcMultIP = "239.1.2.3";

	private static IPAddress
		PCmcastAddress = IPAddress.Parse(pcMultIP);

	/// <summary>
	/// UDP reassembly slots, one per sender; PCdataBufferCount counts used slots and starts at 0
	/// although the array has length 1.
	/// </summary>
	private static MessageBuffer[] PCdataBuffer = new MessageBuffer[1];
	private static int PCdataBufferCount = 0;
	/// <summary>
	/// TCP reassembly slots chosen by BufferManager.
	/// </summary>
	private static DataReciverBuffer[] pcBuffer = new DataReciverBuffer[1];
	private static int pc_len = 0;
	/// <summary>
	/// False while sendPC is sending a non-level message; PC_DEVICE_LEVEL_SEND_ASYNC skips level
	/// sends during that window.
	/// </summary>
	private static bool SendLevelEnable = true;

	//************************    Function define    ************************
	public static void InitialMobileData()
	{
		// found latches any search response seen during the wait, because SearchPCfound is cleared
		// as soon as it is seen.
		bool found = false;
		PC_SEARCH_REQ_SEND();
		// Waits about 1.5 s (50 ticks of 30 ms) for search responses while advancing the progress
		// bar.
		for (int i = 0; i < 50; i++)
		{
			if (SearchPCfound)
			{
				found = true;
				SearchPCfound = false;
			}

			kStruct.ProcBar.INCtab();
			Thread.Sleep(30);
		}

		if (!found)
		{
			// No peer answered, so this PC makes itself master; -1 means this PC in SetPCstate.
			SetPCstate(-1, kStruct.PC_MODE.MASTER);
		}

		// Request Group Data
		if (kStruct.MultiDevice && PCCount > 1)
		{
			kStruct.ProcBar.Detail = "Request Program Data From Network";
			kStruct.ProcBar.INCtab();
			// Group data is requested from PCdata[1], the first peer recorded; the reply arrives
			// as MSG_PC_GROUP_RES over TCP and sets RequestGroupData.
			RequestPCgroup(PCdata[1].ipString);
			for (int i = 0; i < 25; i++)
			{
				if (RequestGroupData)
				{
					RequestGroupData = false;
				}

				Thread.Sleep(20);
			}

			// Request DSP Data
			kStruct.ProcBar.Detail = "Request DSP Data";
			// Waits up to about 0.5 s and stops early once the DSP transfer handler sets
			// RequestDSPdata after the last device packet.
			for (int i = 0; i < 25; i++)
			{
				if (RequestGroupData)
				{
					RequestGroupData = false;
				}

				if (RequestDSPdata)
				{
					break;
				}

				Thread.Sleep(20);
			}
		}

		StartTCPsuccess = true;
	}

	/// <summary>
	/// Startup discovery: multicasts a search, waits for answers, chooses this PC's role, then
	/// pulls group and DSP data from the first peer. Always returns 0.
	/// </summary>
	public static byte InitialPCdata()
	{
		kStruct.ReportCoreProc(kStartupOrder.Initial_PCdata, ProcessState.Start);
		int i = 0;

		kStruct.ProcBar.Detail = "Searching PC ........";
		PC_SEARCH_REQ_SEND();
		// Each response sets x back to the number of responses seen so far, so the wait restarts:
		// a first answer at tick 20 sets x to 1 and the loop runs about 49 more ticks. Every later
		// answer extends the 30 ms polling again.
		for (int x = 0; x < 50; x++)
		{
			if (SearchPCfound)
			{
				i++;
				x = i;
				SearchPCfound = false;
			}

			Thread.Sleep(30);
		}

		// With peers present this PC becomes slave only if some peer reports MASTER; otherwise its
		// mode is left as it was.
		if (PCCount > 1)
		{
			for (int j = 1; j < PCCount; j++)
			{
				if (PCdata[j].pcMode == kStruct.PC_MODE.MASTER)
				{
					SetPCstate(-1, kStruct.PC_MODE.SLAVE);
					break;
				}
			}
		}
		else
		{
			SetPCstate(-1, kStruct.PC_MODE.MASTER);
		}

		// Request Group Data
		i = 0;
		if (kStruct.MultiDevice && PCCount > 1)
		{
			kStruct.ProcBar.Detail = "Request Program Data From Network";
			kStruct.ProcBar.INCtab();
			RequestPCgroup(PCdata[1].ipString);
			// Same restart scheme as the search wait, with i reset to 0 above and counting group
			// packets.
			for (int x = 0; x < 25; x++)
			{
				if (RequestGroupData)
				{
					i++;
					x = i;
					RequestGroupData = false;
				}

				kStruct.ProcBar.INCtab();
				Thread.Sleep(20);
			}

			// Request DSP Data
			kStruct.ProcBar.Detail = "Request DSP Data";
			// i continues from the group wait, so x jumps to the running packet count whenever
			// another group packet arrives.
			for (int x = 0; x < 25; x++)
			{
				if (RequestGroupData)
				{
					i++;
					x = i;
					RequestGroupData = false;
				}

				if (RequestDSPdata)
				{
					break;
				}

				kStruct.ProcBar.INCtab();
				Thread.Sleep(20);
			}
		}

		// Both flags are set however many peers or data packets were received.
		StartTCPsuccess = true;
		StartConnPCsuccess = true;
		kStruct.ReportCoreProc(kStartupOrder.Initial_PCdata, ProcessState.Finish);
		return 0;
	}

	/// <summary>
	/// Ages peers on each call: AliveCount goes 1, 2, ... 5, and the next step to 6 is replaced by
	/// 255. A count of 255 stays until some message resets it to 0.
	/// </summary>
	public static void UpdatePCalive()
	{
		for (int i = 1; i < PCCount; i++)
		{
			if (PCdata[i].AliveCount != 255)
			{
				PCdata[i].AliveCount++;
				
				if (PCdata[i].AliveCount > 5)
				{
					PCdata[i].AliveCount = 255;
				}
			}
		}

		// PC Alive check
		if (MyPCdata.pcMode == kStruct.PC_MODE.MASTER)
		{
			// Only a master sends alive messages; a slave just ages its counters until the master
			// is heard again.
			PC_ALIVE_REQ_SEND();
		}
	}

	/// <summary>
	/// Linear search by IP; returns 10 when no entry matches, and ReciveTCPdata treats 10 as not
	/// found.
	/// </summary>
	public static int GetPCid(string IP)
	{
		int pcid = 10;
		for (int i = 0; i < PCCount; i++)
		{
			if (PCdata[i].ipString == IP)
			{
				pcid = i;
				break;
			}
		}

		return pcid;
	}

	/// <summary>
	/// Returns without action while DisableTCP is set or the network is not ready. Clearing
	/// tcpstate stops TCPlisten from accepting before the listener is stopped.
	/// </summary>
	public static void TCPdisconnect()
	{
		if (DisableTCP)
			return;

		if (!kStruct.NetworkRDY)
			return;
		tcpstate = false;
		client.Dispose();
		client.Close();
		ServerSocket!.Stop();
	}

	/// <summary>
	/// With DisableTCP true, as it is initialised, this returns at once.
	/// </summary>
	public static void TCPconnect()
	{
		if (DisableTCP)
			return;

		// No listener is created while the current adapter reports IPAddress.Any.
		if (ManageNetwork.CurrentAdapter.IP == IPAddress.Any)
			return;
		ServerSocket = new TcpListener(ManageNetwork.CurrentAdapter.IP, TCPport);
		ServerSocket?.Start();
		tcpstate = true;
		client.ReceiveTimeout = 100;
		client.SendTimeout = 100;

		// Runs TCPlisten on ctThread, which cannot be restarted.
		ctThread.Start();
	}

	/// <summary>
	/// Accept loop for the TCP thread: one connection at a time, one Read into tcpBuff, then
	/// ReciveTCPdata with the remote address. It ends on kStruct.ClosedStart or on any exception,
	/// and the finally block stops the listener either way.
	/// </summary>
	public static void TCPlisten()
	{
		try
		{
			while (true)
			{
				if (kStruct.ClosedStart) break;
				if (tcpstate)
				{
					if (kStruct.NetworkRDY)
					{
						client = ServerSocket!.AcceptTcpClient();
						// Only the bytes delivered by this single Read are decoded for the
						// connection.
						client.GetStream().Read(tcpBuff, 0, tcpBuff.Length);
						ReciveTCPdata(tcpBuff, ((IPEndPoint)client.Client.RemoteEndPoint).Address);
					}

				}
			}

		}
		catch (Exception)
		{
		}
		finally
		{
			ServerSocket!.Stop();
		}
	}

	/// <summary>
	/// Binds the shared UDP socket to port 6008 on all interfaces with address reuse, joins the
	/// multicast group on the current adapter and sends multicast from that adapter. Any failure is
	/// swallowed, leaving the receive chain unstarted.
	/// </summary>
	public static void UDPconnect()
	{
		try
		{
			PCconn.ExclusiveAddressUse = false;
			PCconn.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			PCconn.Client.Bind(new IPEndPoint(IPAddress.Any, PCport));
			PCconn.Client.ReceiveTimeout = UDP_timeout;
			PCconn.Client.ReceiveBufferSize = UDP_buffer;
			PCconn.JoinMulticastGroup(PCmcastAddress, ManageNetwork.CurrentAdapter.IP);        // Multicast Address
			PCconn.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, ManageNetwork.CurrentAdapter.IP.GetAddressBytes());
			// With loopback off this PC does not receive its own multicasts; unicast echoes are
			// filtered later by CheckSelfIP.
			PCconn.MulticastLoopback = false;                           // Loopback disable
			// Starts the receive chain; ReciveUDP re-arms it after every datagram.
			PCconn.BeginReceive(ReciveUDP, PCconn);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Completes one receive, hands the datagram on, and posts the next receive even after a
	/// SocketException, so a bad datagram does not stop listening. Once kStruct.ClosedStart is set
	/// the chain ends without re-arming.
	/// </summary>
	private static void ReciveUDP(IAsyncResult Result)
	{
		if (kStruct.ClosedStart)
			return;
		UdpClient client = (UdpClient)Result.AsyncState;
		IPEndPoint ReciveIPpoint = new IPEndPoint(IPAddress.Any, PCport);
		try
		{
			byte[] Resdata = client.EndReceive(Result, ref ReciveIPpoint);

			// RecivePCdataUDP is async void, so it runs synchronously up to its first await and
			// its exceptions are not caught by the handler here.
			RecivePCdataUDP(Resdata, ReciveIPpoint.Address);
		}
		catch (SocketException)
		{
		}
		client.BeginReceive(ReciveUDP, client);
	}

	/// <summary>
	/// Finds the reassembly slot for a sender, keyed by MAC when one was sent and by IP otherwise.
	/// An unknown sender takes the first slot whose PCip is empty, or a slot appended to the array;
	/// either way the slot gets a fresh MessageBuffer.
	/// </summary>
	private static int getBufferID(string pcIP, string pcMAC)
	{
		if (pcMAC != "")
		{
			for (int i = 0; i < PCdataBufferCount; i++)
			{
				if (PCdataBuffer[i].PCmac == pcMAC)
				{
					return i;
				}
			}

		}
		else
		{
			for (int i = 0; i < PCdataBufferCount; i++)
			{
				if (PCdataBuffer[i].PCip == pcIP)
				{
					return i;
				}
			}
		}

		// No data recived , se new buffer
		bool isFull = true;
		int nextBuffer = 0;
		// Example: on the first call PCdataBufferCount is 0, so this loop does not run, isFull
		// stays true, slot 0 of the length-1 array is filled and the count becomes 1.
		for (int i = 0; i < PCdataBufferCount; i++)
		{
			if (PCdataBuffer[i].PCip == null || PCdataBuffer[i].PCip == "")
			{
				isFull = false;
				nextBuffer = i;
				break;
			}
		}

		if (isFull)
		{
			Array.Resize(ref PCdataBuffer, PCdataBufferCount + 1);
			PCdataBuffer[PCdataBufferCount] = new MessageBuffer();
			PCdataBuffer[PCdataBufferCount].PCip = pcIP;
			PCdataBuffer[PCdataBufferCount].PCmac = pcMAC;
			PCdataBufferCount++;
			return PCdataBufferCount - 1;
		}
		else
		{
			PCdataBuffer[nextBuffer] = new MessageBuffer();
			PCdataBuffer[nextBuffer].PCip = pcIP;
			PCdataBuffer[nextBuffer].PCmac = pcMAC;
			return nextBuffer;
		}
	}

	/// <summary>
	/// Maps a sender to a PCdata index by GPU id first and IP second, skipping index 0 (this PC);
	/// -1 means unknown, which PC_ALIVE_RES handles by searching the IP again.
	/// </summary>
	private static int getPCid(byte[] gpuID, string pcIP)
	{
		for (int i = 1; i < PCCount; i++)
		{
			if (PCdata[i].GPUID.SequenceEqual(gpuID))
			{
				return i;
			}
		}

		for (int i = 1; i < PCCount; i++)
		{
			if (PCdata[i].ipString == pcIP)
			{
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Decodes one UDP datagram: picks the frame type from its marker, routes meter levels straight
	/// to the level handler, and for other messages reassembles multi-packet data in the sender's
	/// PCdataBuffer slot before dispatching. Message types above 100 go to
	/// PCserverSide.PCdataListen and the rest to PCdataReciver.
	/// </summary>
	private static async void RecivePCdataUDP(byte[] buffer, IPAddress IPE)
	{
		PCmsgTYPE msg;
		int block_len = 0, data_len = 0, pkt_no = 0, pkt_total_num = 0;
		byte[] data, PC_MAC, GPUid;

		string ReciveIPstring = IPE.ToString();

		// self IP no action
		if (ManageNetwork.CheckSelfIP(ReciveIPstring))
			return;

		// Check is Class or New provtocol
		if (buffer.Length < PCMessageDATAlen) Array.Resize(ref buffer, PCMessageDATAlen);
		// Marker comes from the first two bytes in little-endian order, matching the short magic
		// field at offset 0.
		short tmpHead = (short)(buffer[0] + (buffer[1] << 8));

		if (tmpHead == 0x5A5A)
		{
			// PC message
			PCmessage tmppcMsg = (PCmessage)TConvert.BytesToStuct(buffer, 0, typeof(PCmessage));
			msg = tmppcMsg.msg_type;
			// block_len is the payload size of the frame type, so packet n always starts at n *
			// block_len in the reassembled buffer.
			block_len = 256;
			data_len = tmppcMsg.data_len;
			pkt_no = tmppcMsg.pkt_no;
			pkt_total_num = tmppcMsg.pkt_total_num;
			data = tmppcMsg.data;
			PC_MAC = tmppcMsg.PC_MAC;
			GPUid = tmppcMsg.GPUid;
		}
		else if (tmpHead == 0x5A6A)
		{
			// Param message
			PCmessageParam tmppcMsg = (PCmessageParam)TConvert.BytesToStuct(buffer, 0, typeof(PCmessageParam));
			msg = tmppcMsg.msg_type;
			block_len = MSG_DATA_LEN_M;
			data_len = tmppcMsg.data_len;
			pkt_no = tmppcMsg.pkt_no;
			pkt_total_num = tmppcMsg.pkt_total_num;
			data = tmppcMsg.data;
			PC_MAC = tmppcMsg.PC_MAC;
			GPUid = tmppcMsg.GPUid;
		}
		else if (tmpHead == 0x5A8A)
		{
			// Data message
			PCmessageDATA tmppcMsg = (PCmessageDATA)TConvert.BytesToStuct(buffer, 0, typeof(PCmessageDATA));
			msg = tmppcMsg.msg_type;
			block_len = 1024;
			data_len = tmppcMsg.data_len;
			pkt_no = tmppcMsg.pkt_no;
			pkt_total_num = tmppcMsg.pkt_total_num;
			data = tmppcMsg.data;
			PC_MAC = tmppcMsg.PC_MAC;
			GPUid = tmppcMsg.GPUid;
		}
		else
		{
			return;
		}

		// Level do not response
		if ((byte)msg == (byte)PCmsgTYPE.MSG_PC_DEVICE_LEVEL_REQ)
		{
			// Levels are dropped when metering is off or when this PC is master, since the master
			// is the PC that sends them.
			if (!DSPdata.DSPtask.VUenable)
				return;
			if (MyPCdata.pcMode == kStruct.PC_MODE.MASTER)
				return;
			if (pkt_total_num > 1)
			{
				int lvBuffID = getBufferID(ReciveIPstring, kStruct.trimBytetoString(PC_MAC));
				// Example with 1024-byte blocks: packet 2 of 3 carrying 300 bytes ends at 2 * 1024
				// + 300 = 2348, which is the length of the level data handed on after the last
				// packet.
				int lvEnd = pkt_no * block_len + data_len;
				// Packets that would overrun the frame payload or the 4 MB slot are dropped.
				if (data_len > data.Length || lvEnd > PCdataBuffer[lvBuffID].BufferData.Length) return;
				Array.Copy(data, 0, PCdataBuffer[lvBuffID].BufferData, pkt_no * block_len, data_len);
				// Only the final packet triggers decoding; earlier ones just fill the slot, which
				// this level path does not clear first.
				if (pkt_no != pkt_total_num - 1) return;
				data = PCdataBuffer[lvBuffID].BufferData[..lvEnd];
			}
			else
			{
				// Single-packet levels are trimmed to data_len so the level handler's length
				// checks see only real bytes.
				data = data[..Math.Min(data_len, data.Length)];
			}

			await PC_DEVICE_LEVEL_RECIVE_ASYNC(data);
			return;
		}

		string pcMac = kStruct.trimBytetoString(PC_MAC);

		// Slot and PC index are resolved for every non-level message, so the first message from a
		// new sender allocates a 4 MB slot even when it is a single packet.
		int buffID = getBufferID(ReciveIPstring, pcMac);
		int pcID = getPCid(GPUid, ReciveIPstring);
		if (pkt_total_num == 1)
		{
			// Single-packet messages are dispatched with the whole fixed-size payload array rather
			// than trimmed to data_len.
			if (((byte)msg) > 100)
			{
				PCserverSide.PCdataListen(pcID, ReciveIPstring, msg, data);
			}
			else
			{
				PCdataReciver(pcID, ReciveIPstring, msg, data);
			}

		}
		else
		{
			if (data_len > data.Length || pkt_no * block_len + data_len > PCdataBuffer[buffID].BufferData.Length)
				return;
			// Packet 0 wipes the whole slot so a shorter message is not followed by bytes from an
			// earlier one; this relies on packet 0 arriving first.
			if (pkt_no == 0) Array.Clear(PCdataBuffer[buffID].BufferData, 0, 4096000);
			if (pkt_no == pkt_total_num - 1)
			{
				Array.Copy(data, 0, PCdataBuffer[buffID].BufferData, pkt_no * block_len, data_len);
				if (((byte)msg) > 100)
				{
					// Handlers receive the entire 4,096,000-byte buffer and take their lengths
					// from the headers they decode.
					PCserverSide.PCdataListen(pcID, ReciveIPstring, msg, PCdataBuffer[buffID].BufferData);
				}
				else
				{
					PCdataReciver(pcID, ReciveIPstring, msg, PCdataBuffer[buffID].BufferData);
				}
			}
			else
			{
				Array.Copy(data, 0, PCdataBuffer[buffID].BufferData, pkt_no * block_len, data_len);
				// Intermediate packets are passed with their number and total to the per-packet
				// overload of PCdataReciver.
				PCdataReciver(pcID, ReciveIPstring, msg, pkt_no, pkt_total_num, PCdataBuffer[buffID].BufferData);
			}
		}
	}

	//****************************  TCP  *****************************

	private static int BufferManager(string ip)
	{
		int buffNum = 0;
		for (int i = 1; i < pc_len; i++)
		{
			if (pcBuffer[i].ip == ip)
			{
				return i;
			}
		}

		Array.Resize(ref pcBuffer, pc_len + 1);
		pcBuffer[0] = new DataReciverBuffer(0);
		return buffNum;
	}

	/// <summary>
	/// Dispatches a complete UDP message of type 100 or below to the handler for its type; types
	/// without a branch are ignored. Several branches check lengths carried in tag_CurrentParameter
	/// before copying the payload that follows it.
	/// </summary>
	private static void PCdataReciver(int pcID, string pcIP, PCmsgTYPE typ, byte[] data)
	{
		if (typ == PCmsgTYPE.MSG_PC_ALIVE_RES) {
            // The alive payload starts with the master's tag_CurrentParameter; the per-device
            // status records after it are not read here.
            PC_ALIVE_RES(
				(tag_CurrentParameter)TConvert.BytesToStuct(data, 0, typeof(tag_CurrentParameter)),
				pcIP,
				pcID
				);
			return;
		}
		else if (typ == PCmsgTYPE.MSG_PC_DEVICE_PARAM_CTRL_RES) {
			Cmd_PC tmpResParam = (Cmd_PC)TConvert.BytesToStuct(data, 0, typeof(Cmd_PC));
			// Parameter changes for devices beyond the local device count are ignored.
			if(tmpResParam.hdr.DeviceID< DSPdata.devCount)
			{
				DSPresponse.paramResUpdate(new Cmd((byte)tmpResParam.proc_id, tmpResParam.cmd, tmpResParam.val, tmpResParam.name), tmpResParam.hdr.DeviceID, false);
			}
		}
		else if (typ == PCmsgTYPE.MSG_PC_SEARCH_RES) {
			// Combain Data
			byte[] tmp = new byte[tag_pcDataSize];
			// Copies into a zeroed buffer of tag_pcDataSize bytes so unmarshalling tag_pcData
			// never reads past the end, whatever the payload length.
			if (data.Length < tag_pcDataSize)
			{
				Array.Copy(data, 0, tmp, 0, data.Length);
			}
			else
			{
				Array.Copy(data, 0, tmp, 0, tag_pcDataSize);
			}
			PC_SEARCH_RES((tag_pcData)TConvert.BytesToStuct(tmp, 0, typeof(tag_pcData)));
		}
		else if (typ == PCmsgTYPE.MSG_PC_GET_DEVICE_DATA_RES) {
			// Payload layout is tag_send_header followed by tag_dev at SendHeaderLen, as the
			// header-taking sendPC overload builds it.
			tag_send_header tmp_header = (tag_send_header)TConvert.BytesToStuct(data, 0, typeof(tag_send_header));
			tag_dev devData = (tag_dev)TConvert.BytesToStuct(data, SendHeaderLen, typeof(tag_dev));
			PC_DEVICE_RES(tmp_header, devData);
		}
		else if (typ == PCmsgTYPE.MSG_PC_GET_PARAM_DATA_RES) {
			tag_CurrentParameter curParam = (tag_CurrentParameter)TConvert.BytesToStuct(data, 0, typeof(tag_CurrentParameter));
			if (curParam.ModData.DeviceID >= DSPdata.devCount) return;
			// A negative DeviceCount signals that no scene data follows; the device's scene load
			// state returns to Standby.
			if (curParam.DeviceCount < 0)
			{
				DSPdata.DeviceAr[curParam.ModData.DeviceID].SceneLoadState = kSTATE.Standby;
				return;
			}

			// GroupCount carries the length of the compressed parameter bytes after the header;
			// values outside the received payload are rejected before allocating.
			if (curParam.GroupCount < 0 || curParam.GroupCount > data.Length - CurrentParamLen) return;
			byte[] tmpData = new byte[curParam.GroupCount];
			Array.Copy(data, CurrentParamLen, tmpData, 0, curParam.GroupCount);
			PC_DEVICE_PARAM_RES(curParam, tmpData);
		}
		else if (typ == PCmsgTYPE.MSG_PC_GET_DEVICE_NAME_RES) {
			tag_CurrentParameter curParam = (tag_CurrentParameter)TConvert.BytesToStuct(data, 0, typeof(tag_CurrentParameter));
			// In name responses DeviceCount holds the length of the name block after the header.
			if (curParam.DeviceCount < 0 || curParam.DeviceCount > data.Length - CurrentParamLen) return;
			byte[] tmpData = new byte[curParam.DeviceCount];
			Array.Copy(data, CurrentParamLen, tmpData, 0, curParam.DeviceCount);
			PC_DEVICE_NAME_RES(curParam, tmpData);
		}
		else if (typ == PCmsgTYPE.MSG_PC_MASTER_SET)
		{
			// The master-set payload is a tag_pcData describing the new master.
			PC_MASTER_RES_SET(data);
		}
	}

	private static void PCdataReciver(int pcID, string pcIP, PCmsgTYPE typ, int pktNum, int pktTotal, byte[] data)
	{
	}

	/// <summary>
	/// Handles a TCP message already copied into pcBuffer[buffID].tcp_buff. Group and DSP transfers
	/// are stop-and-wait: the sender sends one item, the receiver answers with an RDY message
	/// echoing the packet status, and the sender replies with the next item.
	/// </summary>
	private static void ReciveTCPdata(int buffID, string ReciveIPstring, PCmsgTYPE typ)
	{
		if (typ == PCmsgTYPE.MSG_PC_DEVICE_PARAM_CTRL_RES)
		{
			Cmd resParam = (Cmd)TConvert.BytesToStuct(pcBuffer[buffID].tcp_buff, 0, typeof(Cmd));
			int pcIndex = GetPCid(ReciveIPstring);
			// GetPCid returns 10 for an IP it does not know.
			if (pcIndex != 10)
			{
				resparamRES(resParam, pcIndex);
			}
		}
		else if (typ == PCmsgTYPE.MSG_PC_SEARCH_RES)
		{
			PC_SEARCH_RES((tag_pcData)TConvert.BytesToStuct(pcBuffer[buffID].tcp_buff, 0, typeof(tag_pcData)));
		}
		else if (typ == PCmsgTYPE.MSG_PC_MAC_RES)
		{
			tag_pcData tmp = (tag_pcData)TConvert.BytesToStuct(pcBuffer[buffID].tcp_buff, 0, typeof(tag_pcData));
			PCRes = kStruct.PC_Responce.PC_GRID_UPDATE_DATA;
		}
		else if (typ == PCmsgTYPE.MSG_PC_GROUP_REQ)
		{
			PCAliveReset(ReciveIPstring);
			SendGroupDataToPC(ReciveIPstring);
		}
		else if (typ == PCmsgTYPE.MSG_PC_GROUP_RES)
		{
			RequestGroupData = true;

			tag_group_send tmpGroup = default;
			tmpGroup = (tag_group_send)TConvert.BytesToStuct(pcBuffer[buffID].tcp_buff, 0, typeof(tag_group_send));

			// Stored at the index carried in the packet status; groupCount is overwritten by every
			// packet.
			ManageGroup.arrGroupDevice[tmpGroup.SendStatus.ID] = tmpGroup.GroupData;

			ManageGroup.groupCount = tmpGroup.SendStatus.Count;

			//Check data all reciver
			if (tmpGroup.SendStatus.PKT_total != tmpGroup.SendStatus.PKT_no)
			{
				kStruct.SendPKTstatus SendStatus = default;
				SendStatus = tmpGroup.SendStatus;
				tcpSend(ReciveIPstring, PCmsgTYPE.MSG_PC_GROUP_RDY, SendStatus);
				PCRes = kStruct.PC_Responce.GROUP_DISPLAY;
				return;
			}

			PCRes = kStruct.PC_Responce.LOAD_GROUP_SUCCESS;
		}

		else if (typ == PCmsgTYPE.MSG_PC_GROUP_RDY)
		{
			kStruct.SendPKTstatus tmpPktStatus = default;
			tmpPktStatus = (kStruct.SendPKTstatus)TConvert.BytesToStuct(pcBuffer[buffID].tcp_buff, 0, typeof(kStruct.SendPKTstatus));
			tag_group_send SendGroupData = default;
			SendGroupData.SendStatus.Count = ManageGroup.groupCount;
			// Answers an RDY by sending the group after the acknowledged one, advancing both ID
			// and PKT_no by one.
			SendGroupData.SendStatus.ID = tmpPktStatus.ID + 1;
			SendGroupData.SendStatus.PKT_total = tmpPktStatus.PKT_total;
			SendGroupData.SendStatus.PKT_no = tmpPktStatus.PKT_no + 1;
			SendGroupData.GroupData = ManageGroup.arrGroupDevice[tmpPktStatus.ID + 1];

			tcpSend(ReciveIPstring, PCmsgTYPE.MSG_PC_GROUP_RES, SendGroupData);
		}

		else if (typ == PCmsgTYPE.MSG_PC_DEVICE_REQ)
		{
			SendDSPdataToPC(ReciveIPstring);
			PCAliveReset(ReciveIPstring);
		}
		else if (typ == PCmsgTYPE.MSG_PC_DEVICE_RES)
		{
			RequestGroupData = true;

			tag_DSP_send tmpDSP = default;
			tmpDSP = (tag_DSP_send)TConvert.BytesToStuct(pcBuffer[buffID].tcp_buff, 0, typeof(tag_DSP_send));
			// Device arrays grow to fit the incoming packet number; devCount then follows the
			// array length.
			if (tmpDSP.SendStatus.PKT_no + 1 > DSPdata.arrDevice.Length)
			{
				Array.Resize(ref DSPdata.arrDevice, tmpDSP.SendStatus.PKT_no + 1);
				Array.Resize(ref DSPdata.arrDetail, tmpDSP.SendStatus.PKT_no + 1);
			}

			DSPdata.arrDevice[tmpDSP.SendStatus.ID] = tmpDSP.DSPdata;
			DSPdata.arrDetail[tmpDSP.SendStatus.ID] = tmpDSP.DSPdetail;
			DSPdata.devCount = DSPdata.arrDevice.Length;

			// DSP packets are numbered from 0, so the last one has PKT_no + 1 equal to PKT_total.
			// Example with 3 devices: packets 0, 1, 2, and the transfer completes at PKT_no 2.
			if (tmpDSP.SendStatus.PKT_total != tmpDSP.SendStatus.PKT_no + 1)
			{
				kStruct.SendPKTstatus sendStatus = default;
				sendStatus = tmpDSP.SendStatus;
				PCRes = kStruct.PC_Responce.DSP_DISPLAY;
				tcpSend(ReciveIPstring, PCmsgTYPE.MSG_PC_DEVICE_RDY, sendStatus);
				return;
			}

			// ArrDeviceByIP runs once after the last device, and RequestDSPdata ends the startup
			// wait in InitialPCdata.
			DSPreciver.ArrDeviceByIP();
			PCRes = kStruct.PC_Responce.DSP_DISPLAY;
			RequestDSPdata = true;
		}
		else if (typ == PCmsgTYPE.MSG_PC_DEVICE_RDY)
		{
			kStruct.SendPKTstatus tmpPktStatus = default;
			tmpPktStatus = (kStruct.SendPKTstatus)TConvert.BytesToStuct(pcBuffer[buffID].tcp_buff, 0, typeof(kStruct.SendPKTstatus));
			tag_DSP_send SendDspData = default;
			SendDspData.SendStatus.Count = DSPdata.devCount;
			SendDspData.SendStatus.ID = tmpPktStatus.ID + 1;
			SendDspData.SendStatus.PKT_total = tmpPktStatus.PKT_total;
			SendDspData.SendStatus.PKT_no = tmpPktStatus.PKT_no + 1;
			SendDspData.DSPdata = DSPdata.arrDevice[tmpPktStatus.ID + 1];
			SendDspData.DSPdetail = DSPdata.arrDetail[tmpPktStatus.ID + 1];

			tcpSend(ReciveIPstring, PCmsgTYPE.MSG_PC_DEVICE_RES, SendDspData);
		}

		else if (typ == PCmsgTYPE.MSG_PC_CURRENT_SCENE_RDY)
		{
			tag_CurrentParameter tmpDSPstatus = (tag_CurrentParameter)TConvert.BytesToStuct(pcBuffer[buffID].tcp_buff, 0, typeof(tag_CurrentParameter));

			// Every peer entry with the sender's IP gets the new edit state.
			for (int i = 1; i < PCCount; i++)
			{
				if (PCdata[i].ipString == ReciveIPstring)
				{
					PCdata[i].CurrentEditData = tmpDSPstatus;
				}
			}

			// The sender's current scene is requested only when it edits the same group as this
			// PC, or, with no group, the same device with IOside SET_ACTIVE.
			if (tmpDSPstatus.ModData.GroupID > 0)
			{
				if (DSPdata.MainModData.GroupID == tmpDSPstatus.ModData.GroupID)
				{
					tcpSend(ReciveIPstring, PCmsgTYPE.MSG_PC_CURRENT_SCENE_REQ);
				}
			}
			else
			{
				if (tmpDSPstatus.ModData.IOside == IOside.SET_ACTIVE)
				{
					if (tmpDSPstatus.ModData.DeviceID == DSPdata.MainModData.DeviceID)
					{
						tcpSend(ReciveIPstring, PCmsgTYPE.MSG_PC_CURRENT_SCENE_REQ);
					}
				}
			}
		}
		else if (typ == PCmsgTYPE.MSG_PC_CURRENT_SCENE_REQ)
		{
			tcpSend(ReciveIPstring, PCmsgTYPE.MSG_PC_CURRENT_SCENE_RES, DSPdata.MainModData);
		}
		else if (typ == PCmsgTYPE.MSG_PC_CURRENT_SCENE_RES)
		{
			int x = Marshal.SizeOf(typeof(tag_parameters));

			// Adopts the peer's module header as this PC's edit target, then finishes the progress
			// bar and tells the control side to refresh.
			DSPdata.MainModData = (tag_module_header)TConvert.BytesToStuct(pcBuffer[buffID].tcp_buff, 0, typeof(tag_module_header));
			kStruct.ProcBar.Finish();
			ConnDSP.CtrRES = kStruct.Ctr_Responce.UPDATE_CTR;
		}
		else if (typ == PCmsgTYPE.MSG_PC_FIR_RES)
		{
			tag_fir curFir = (tag_fir)TConvert.BytesToStuct(pcBuffer[buffID].tcp_buff, 0, typeof(tag_fir));
			// FIR_LOADED is signalled when any peer is editing the same device as this PC; the
			// decoded FIR data is not stored.
			for (int i = 1; i < PCCount; i++)
			{
				if (PCdata[i].CurrentEditData.ModData.DeviceID == DSPdata.MainModData.DeviceID)
				{
					ConnDSP.CtrRES = kStruct.Ctr_Responce.FIR_LOADED;
					break;
				}
			}
		}

		else if (typ == PCmsgTYPE.MSG_PC_FIR_ARRAY_RES)
		{
			tag_FIR_Array tmpArr = (tag_FIR_Array)TConvert.BytesToStuct(pcBuffer[buffID].tcp_buff, 0, typeof(tag_FIR_Array));
		}
	}

	/// <summary>
	/// Decodes one TCP frame: checks the marker, finds the sender's slot, and either dispatches a
	/// single-packet message at once or collects packets at pkt_no * 1024 until the last one
	/// arrives.
	/// </summary>
	private static void ReciveTCPdata(byte[] buffer, IPAddress IPE)
	{
		if (DisableTCP)
			return;

		string ReciveIPstring;

		Msg_PC tmp_msg = (Msg_PC)TConvert.BytesToStuct(buffer, 0, typeof(Msg_PC));
		if (tmp_msg.magic != MSG_MAGIG) return;

		PCmsgTYPE move_type = (PCmsgTYPE)tmp_msg.msg_type;
		ReciveIPstring = IPE.ToString();
		int buffID = BufferManager(ReciveIPstring);

		// One package Data
		if (tmp_msg.pkt_total_num == 1)
		{
			pcBuffer[buffID].tcp_len = tmp_msg.data_len;
			Array.Copy(tmp_msg.data, 0, pcBuffer[buffID].tcp_buff, 0, (int)tmp_msg.data_len);
			ReciveTCPdata(buffID, ReciveIPstring, move_type);
		}
		else
		{
			int buffNo = tmp_msg.pkt_total_num - 1;
			// Only the packet with the highest number triggers dispatch, so earlier packets must
			// arrive before it.
			if (tmp_msg.pkt_no == buffNo)
			{
				pcBuffer[buffID].tcp_len = 16 * buffNo + tmp_msg.data_len;
				Array.Copy(tmp_msg.data, 0, pcBuffer[buffID].tcp_buff, tmp_msg.pkt_no * 1024, (int)tmp_msg.data_len);
				ReciveTCPdata(buffID, ReciveIPstring, move_type);
			}
			else
			{
				Array.Copy(tmp_msg.data, 0, pcBuffer[buffID].tcp_buff, tmp_msg.pkt_no * 1024, (int)tmp_msg.data_len);
			}
		}
	}

	#region processControl

	/// <summary>
	/// Reads val as device, group, mute and preset; only commands whose proc_id equals ProcID.SYS +
	/// 1 are acted on, setting sys_mute of the group at index val[1].
	/// </summary>
	private static void resparamRES(DataStruct.Cmd resParam, int pcIndex)
	{
		short devID = resParam.val[0];
		short groupID = resParam.val[1];
		short mute = resParam.val[2];
		short preset = resParam.val[3];
		if (resParam.proc_id == (byte)(DataStruct.ProcID.SYS + 1))
		{
			ManageGroup.arrGroupDevice[groupID].Parameter.sys_mute = (kMUTE)mute;
			ConnDSP.CtrRES = kStruct.Ctr_Responce.UPDATE_GRD_GROUP;
		}
	}
	#endregion
	//************************  Send Command

	#region PC search

	/// <summary>
	/// Send UDP typeof data request and check other PC software.
	/// </summary>
	private static void PC_SEARCH_REQ_SEND()
	{
		kStruct.DeviceManagePSBstop = true;
		if (MyPCdata.pcMode == kStruct.PC_MODE.MASTER)
		{
			// A master reuses the LagTime field to carry its LED state to the PCs that receive
			// this request.
			MyPCdata.LagTime = kStruct.ledState;
		}

		// Multicast to the PC group with this PC's own record as payload.
		sendPC(PCmsgTYPE.MSG_PC_SEARCH_REQ, MyPCdata);
	}

	/// <summary>
	/// Send UDP search request to the destination IP.
	/// </summary>
	/// <param name="ip">
	/// Destination IP string
	/// </param>
	public static void PC_SEARCH_REQ_SEND(string ip)
	{
		kStruct.DeviceManagePSBstop = true;
		if (MyPCdata.pcMode == kStruct.PC_MODE.MASTER)
		{
			MyPCdata.LagTime = kStruct.ledState;
		}
		sendPC(ip, PCmsgTYPE.MSG_PC_SEARCH_REQ, MyPCdata);
	}

	/// <summary>
	/// Handle UDP typeof search respond data and check PC information.
	/// </summary>
	/// <param name="pcData"> 
	/// pc data is processed.
	/// </param>
	private static void PC_SEARCH_RES(tag_pcData pcData)
	{
		// The flag is polled by the startup routines; CheckPCdata then adds or updates the
		// sender's entry.
		SearchPCfound = true;
		CheckPCdata(pcData);
		// Master roles are recomputed only when the answer came from a PC with a different name.
		if (MyPCdata.Name != pcData.Name)
		{
			CheckMasterPC();
		}

		PCRes = kStruct.PC_Responce.ADD_PC_DATA;
	}

	#endregion

	#region Master response

	/// <summary>
	/// Send by pcID to set device as master.
	/// </summary>
	/// <param name="pcID"> PC id from PC manage page list </param>
	public static void PC_MASETR_SET_SEND(int pcID)
	{
		// Marks the chosen PC as master locally first, so MasterPCdata holds its record when it is
		// multicast.
		SetPCstate(pcID, kStruct.PC_MODE.MASTER);
		sendPC(PCmsgTYPE.MSG_PC_MASTER_SET, MasterPCdata);
	}

	/// <summary>
	/// Request by pcID for settin the destination device as master.
	/// </summary>
	/// <param name="pcID"> PC id from PC manage page list </param>
	public static void PC_MASTER_REQ_SEND(int pcID)
	{
		// Sent as a data-less UDP message to that PC's IP.
		sendPC(pcID, PCmsgTYPE.MSG_PC_MASTER_REQ);
	}

	/// <summary>
	/// Recive the request and set this PC as Master respons.
	/// </summary>
	/// <param name="data"> data form Requester</param>
	public static void PC_MASTER_RES_SET(byte[] data)
	{
		// Registers the announced master in PCdata, records it as MasterPCdata and re-derives
		// every peer's mode by name; ClientModeChange is bumped on every call.
		tag_pcData tmpData = (tag_pcData)TConvert.BytesToStuct(data, 0, typeof(tag_pcData));
		CheckPCdata(tmpData);
		MasterPCdata = tmpData;
		CheckMasterPC();
		Response.ClientModeChange++;
	}

	#endregion

	#region Alive check

	/// <summary>
	/// Send alive check request to Master.
	/// </summary>
	public static void PC_ALIVE_REQ_SEND()
	{
		// Ages peers and detects a lost master: a peer past count 5 that is still marked master
		// makes this PC take over, unless kStruct.MasterPClock is set.
		for (int i = 1; i < PCCount; i++)
		{
			if (PCdata[i].AliveCount > 5)
			{
				if (PCdata[i].pcMode == kStruct.PC_MODE.MASTER)
				{
					if (!kStruct.MasterPClock)
					{
						SetPCstate(0, kStruct.PC_MODE.MASTER);
						DSPdata.DSPtask.EnableVU();
						DSPdata.DSPtask.CheckSearchEnable();
						sendPC(PCmsgTYPE.MSG_PC_ALIVE_REQ, MyPCdata);
						PCRes = kStruct.PC_Responce.PC_GRID_UPDATE_DATA;
						// Returns right after a takeover, so the alive status is not multicast on
						// this call.
						return;
					}
				}
				// Lost peers are pinned at 255 and stop counting.
				PCdata[i].AliveCount = 0xff;
			}
			else
			{
				PCdata[i].AliveCount++;
			}
		}

		// SlaveState is the default LED value; a master overwrites it below.
		tag_CurrentParameter curParam = new tag_CurrentParameter();
		curParam.ModData = DSPdata.MainModData;
		curParam.DeviceCount = DSPdata.devCount;
		curParam.LedState = LEDstate.SlaveState;

		if (MyPCdata.pcMode == kStruct.PC_MODE.MASTER)
		{
			// One status record per device, sent after curParam.
			tag_dev_status_send[] DSPdataSend = new tag_dev_status_send[DSPdata.devCount];
			for (int i = 0; i < DSPdata.devCount; i++)
			{
				DSPdataSend[i].devID = i;
				DSPdataSend[i].dev_Mode = DSPdata.arrDevice[i].dev_Mode;
				DSPdataSend[i].DevLagAVG = DSPdata.DeviceAr[i].DevLagAVG;
				DSPdataSend[i].HandShakeLag = (int)DSPdata.DeviceAr[i].HandShakeLag;
				DSPdataSend[i].stat = DSPdata.arrDevice[i].DSPstatus;
			}

			if (kStruct.MasterPClock)
			{
				// With the master lock the LED value is offset by 100 in byte arithmetic: ledState
				// 3 becomes (byte)102 + 1 = 103.
				curParam.LedState = (LEDstate)(byte)((byte)(kStruct.ledState + 99) + 1);
			}
			else
			{
				curParam.LedState = (LEDstate)kStruct.ledState;
			}

			sendPC(PCmsgTYPE.MSG_PC_ALIVE_RES, curParam, DSPdata.devCount, DSPdataSend);
		}
	}

	/// <summary>
	/// Handle the alive revecived from Master.
	/// </summary>
	/// <param name="CurParam"> Data from master </param>
	/// <param name="ReciveIP"> Reciver ip </param>
	/// <param name="pcID"> From PCid list</param>
	public static void PC_ALIVE_RES(tag_CurrentParameter CurParam, string ReciveIP, int pcID)
	{
		// pcIndex stays 0 unless the sender is the master and reports a different device count.
		int pcIndex = 0;
		bool findID = true;
		// A negative pcID means getPCid did not recognise the sender, so the IP is searched again;
		// if still not found the message is ignored.
		if (pcID < 0)
		{
			//Set alive count as 0
			for (int i = 1; i < PCCount; i++)
			{
				if (PCdata[i].ipString == ReciveIP)
				{
					findID = false;
					PCdata[i].CurrentEditData = CurParam;
					PCdata[i].AliveCount = 0;
					// Any sender other than the recorded master is marked slave.
					if (MasterPCdata.ipString != ReciveIP)
					{
						SetPCstate(i, kStruct.PC_MODE.SLAVE);
					}
					if (PCdata[i].pcMode == kStruct.PC_MODE.MASTER)
					{
						// device not match
						if (CurParam.DeviceCount != DSPdata.devCount)
						{
							pcIndex = i;
						}
					}
					break;
				}
			}

			if (findID) return;
		}
		else
		{
			PCdata[pcID].AliveCount = 0;
			if (MasterPCdata.ipString != ReciveIP)
			{
				SetPCstate(pcID, kStruct.PC_MODE.SLAVE);
			}
		}

		// Nothing further happens unless a device-count mismatch was found; then a pending
		// CreateDeviceModule is cleared.
		if (pcIndex == 0) return;

		if (!ConnDSP.CreateDeviceModule) return;

		ConnDSP.CreateDeviceModule = false;
	}

	#endregion

	#region Device request

	/// <summary>
	/// Send Device requset.
	/// </summary>
	/// <param name="pcID"> PCid </param>
	/// <param name="devID"> DeviceID </param>
	public static void PC_DEVICE_REQ_SEND(int pcID, int devID)
	{
		// The header carries only the device id and is passed as both header and data, so the
		// payload holds two copies of tag_send_header.
		tag_send_header header = new tag_send_header((byte)0);
		header.devID = devID;
		sendPC(pcID, PCmsgTYPE.MSG_PC_DEVICE_REQ, header, header);
	}

	/// <summary>
	/// Handle the device resond.
	/// </summary>
	/// <param name="header"> Header data form </param>
	/// <param name="devData"> Device data </param>
	private static void PC_DEVICE_RES(tag_send_header header, DataStruct.tag_dev devData)
	{
		ConnDSP.CreateDeviceModule = false;
		DSPreciver.DrawDeviceList(devData, header.macString, header.devIPstring, true);
	}

	#endregion

	#region Device parameters request

	/// <summary>
	/// Send Device parameter requset.
	/// </summary>
	/// <param name="hdr"> Header data </param>
	public static void PC_DEVICE_PARAM_REQ_SEND(tag_module_header hdr, ParamType typ)
	{
		// Only ALL_CHANNEL_DATA requests are sent; the type value travels in hdr.GroupID, and the
		// request goes to the master by its PCdata index.
		if (typ == ParamType.ALL_CHANNEL_DATA)
		{
			hdr.GroupID = (byte)typ;
			sendPC(MasterPCdata.ID, PCmsgTYPE.MSG_PC_GET_PARAM_DATA_REQ, hdr);
		}
	}

	/// <summary>
	/// Handle the device param resond.
	/// </summary>
	/// <param name="curParam"> Header data form </param>
	/// <param name="data"> Compressed parameter data </param>
	private static void PC_DEVICE_PARAM_RES(tag_CurrentParameter curParam, byte[] data)
	{
		// The decompressed length must equal DeviceCount; otherwise the response is discarded and
		// the scene is not applied.
		byte[] CompressData = TConvert.DataDeCompress(data);
		if (CompressData.Length != curParam.DeviceCount)
		{
			return;
		}

		// Write Parameter
		DSPdata.setDeviceDataToArray(curParam.ModData, CompressData);

		DSPdata.DeviceAr[curParam.ModData.DeviceID].ReciveScene();
	}

	#endregion

	#region Device names request

	/// <summary>
	/// Send Device name requset.
	/// </summary>
	/// <param name="hdr"> Header data </param>
	public static void PC_DEVICE_NAME_REQ_SEND(tag_module_header hdr)
	{
		// Marks detail slot 2 as loading before the request; the response later calls
		// ReciveAbility(kDetail.NAME).
		DSPdata.arrDetail[hdr.DeviceID].DSP_Detail_State[2].Loading();
		sendPC(MasterPCdata.ID, PCmsgTYPE.MSG_PC_GET_DEVICE_NAME_REQ, hdr);
	}

	/// <summary>
	/// Handle the device name resond.
	/// </summary>
	/// <param name="curParam"> Header data </param>
	/// <param name="data">Name data</param>
	private static void PC_DEVICE_NAME_RES(tag_CurrentParameter curParam, byte[] data)
	{
		// Name block layout: a tag_module_header, then 8 bytes whose entries 1, 2 and 3 give the
		// preset, input and output name counts, then that many tag_kName records of TagKNameLen
		// bytes each, in that order.
		tag_module_header header = (tag_module_header)TConvert.BytesToStuct(data, 0, typeof(tag_module_header));
		byte[] header2 = new byte[8];
		Array.Copy(data, kStruct.TagModuleHeaderLen, header2, 0, 8); // tag_dev
		DSPdata.arrDetail[header.DeviceID].PresetNum = header2[1];

		// Example: with counts 2, 4 and 4 the block holds 10 names and ends at TagModuleHeaderLen
		// + 8 + 10 * TagKNameLen.
		int index = kStruct.TagModuleHeaderLen + 8;
		for (int i = 0; i < (header2[1]); i++)
		{
			DSPdata.arrDetail[header.DeviceID].Preset_name[i] = (tag_kName)TConvert.BytesToStuct(data, index, typeof(tag_kName));
			index += kStruct.TagKNameLen;
		}

		for (int i = 0; i < (header2[2]); i++)
		{
			DSPdata.arrDetail[header.DeviceID].Input_name[i] = (tag_kName)TConvert.BytesToStuct(data, index, typeof(tag_kName));
			index += kStruct.TagKNameLen;
		}

		for (int i = 0; i < (header2[3]); i++)
		{
			DSPdata.arrDetail[header.DeviceID].Output_name[i] = (tag_kName)TConvert.BytesToStuct(data, index, typeof(tag_kName));
			index += kStruct.TagKNameLen;
		}

		DSPdata.DeviceAr[header.DeviceID].ReciveAbility(kDetail.NAME);
	}

	#endregion

	#region Device msg request

	/// <summary>
	/// Send Device msg requset.
	/// </summary>
	/// <param name="devID"> DeviceID </param>
	/// <param name="typ"> Msg type </param>
	public static void PC_DEVICE_MSG_REQ_SEND(int devID, MsgType typ)
	{
		// Nothing is sent when devID equals the master's PCdata index; only MSG_PRESET_LOAD_RES is
		// forwarded.
		if (devID == MasterPCdata.ID) return;

		if (typ == MsgType.MSG_PRESET_LOAD_RES)
		{
			tag_module_header hdr = new tag_module_header(devID, (byte)typ, 0);

			sendPC(MasterPCdata.ID, PCmsgTYPE.MSG_PC_DEVICE_MSG_REQ, hdr);
		}
	}

	#endregion

	//------------------------------
	//------------------------------

	#region Device level responce
	/// <summary>
	/// Send Device level responce.
	/// </summary>
	/// <returns> If ready return true </returns>
	public static async Task<bool> PC_DEVICE_LEVEL_SEND_ASYNC()
	{
		// Levels are sent only with at least one peer and while no other send is in progress.
		if (PCCount < 2) return false;
		if (!SendLevelEnable) return false;
		await Task.Run(() => PC_DEVICE_LEVEL_SEND());
		return true;
	}

	/// <summary>
	/// Recive Device level responce.
	/// </summary>
	/// <param name="data"> Reciver data </param>
	/// <returns> If ready return true </returns>
	public static async Task<bool> PC_DEVICE_LEVEL_RECIVE_ASYNC(byte[] data)
	{
		// Payloads shorter than one module header are rejected before the decode task starts.
		if (data.Length < kStruct.TagModuleHeaderLen) return false;
		await Task.Run(() => PC_DEVICE_LEVEL_RECIVE(data));
		return true;
	}
	#endregion

	/// <summary>
	/// Packs meter data for every connected device into one multicast: per device a
	/// tag_module_header whose chindex is the byte length that follows, then that many bytes of the
	/// device's LevelBuffer.
	/// </summary>
	public static void PC_DEVICE_LEVEL_SEND()
	{
		int sendLen = 0;
		byte[] sendData = new byte[DSPdata.devCount * (256)];
		for (int i = 0; i < DSPdata.devCount; i++)
		{
			if (DSPdata.arrDevice[i].dev_Mode == kStruct.DEV_MODE.CONNECTED)
			{
				tag_module_header hdr = default;
				hdr.DeviceID = i;
				// A negative LevelBufferLength selects the classic fixed-size tag_level layout;
				// otherwise the device's own length is used.
				if (DSPdata.DeviceAr[i].LevelBufferLength < 0)
				{
					hdr.chindex = ClassicTagLevelLen;
					hdr.IOside = IOside.CLASSIC;
				}
				else
				{
					hdr.chindex = DSPdata.DeviceAr[i].LevelBufferLength;
					hdr.IOside = IOside.NEW_STYLE;
				}

				// GroupID carries the total device count, including unconnected devices that are
				// not packed.
				hdr.GroupID = DSPdata.devCount;
				Array.Copy(TConvert.StructToBytes(hdr), 0, sendData, sendLen, kStruct.TagModuleHeaderLen);
				sendLen += kStruct.TagModuleHeaderLen;
				Array.Copy(DSPdata.DeviceAr[i].LevelBuffer, 0, sendData, sendLen, hdr.chindex);
				sendLen += hdr.chindex;
			}
		}

		byte[] tmp = new byte[sendLen];
		Array.Copy(sendData, 0, tmp, 0, sendLen);
		sendPC(PCmsgTYPE.MSG_PC_DEVICE_LEVEL_REQ, sendLen, tmp);
	}

	public static async void PC_DEVICE_LEVEL_RECIVE(byte[] data)
	{
		int sidx = 0;
		// The first header is read only for its entry count in GroupID; the loop reads the same
		// header again at offset 0.
		tag_module_header tmpHeader = (tag_module_header)TConvert.BytesToStuct(data, sidx, typeof(tag_module_header));
		for (int i = 0; i < tmpHeader.GroupID; i++)
		{
			// The sender counts every listed device but packs only the connected ones, so stop
			// where the packed entries end.
			if (data.Length - sidx < kStruct.TagModuleHeaderLen) return;
			tag_module_header tmpHdr = (tag_module_header)TConvert.BytesToStuct(data, sidx, typeof(tag_module_header));
			sidx += kStruct.TagModuleHeaderLen;
			if (tmpHdr.DeviceID >= DSPdata.devCount) return;
			int copyLen = tmpHdr.IOside == IOside.CLASSIC ? ClassicTagLevelLen : tmpHdr.chindex;
			// Each entry is checked against the remaining payload and the local level buffer
			// before copying.
			if (copyLen < 0 || copyLen > data.Length - sidx || copyLen > DSPdata.DeviceAr[tmpHdr.DeviceID].LevelBuffer.Length) return;

			if (tmpHdr.IOside == IOside.CLASSIC)
			{
				Array.Copy(data, sidx, DSPdata.DeviceAr[tmpHdr.DeviceID].LevelBuffer, 0, ClassicTagLevelLen);
				tag_level levelData = (tag_level)TConvert.BytesToStuct(DSPdata.DeviceAr[tmpHdr.DeviceID].LevelBuffer, 0, typeof(tag_level));

				await DSPresponse.LevelResponseClassic(tmpHdr.DeviceID, levelData);
			}
			else
			{
				Array.Copy(data, sidx, DSPdata.DeviceAr[tmpHdr.DeviceID].LevelBuffer, 0, tmpHdr.chindex);
				await DSPresponse.LevelResponse(DSPdata.DeviceAr[tmpHdr.DeviceID].LevelBuffer, tmpHdr.DeviceID);
			}
			// Advances by chindex for both layouts; for classic entries the sender sets chindex to
			// ClassicTagLevelLen.
			sidx += tmpHdr.chindex;
		}
	}



	/// <summary>
	/// Count check sum.
	/// </summary>
	/// <param name="array"> Indicates the countable data array. </param>
	/// <returns> Result from check sun coder. </returns>
	public static byte CheckSum(byte[] array)
	{
		// Example: bytes 200 and 100 give (300 & 0xff) = 44; an empty array gives 0.
		return array.Aggregate((byte)0, (current, b) => (byte)((current + b) & 0xff));
	}

	/// <summary>
	/// Check PC data in PC list.
	/// If not reset date.
	/// </summary>
	/// <param name="data"> The data is updated. </param>
	/// <returns> Result from name check </returns>
	public static bool CheckPCdata(tag_pcData data)
	{
		bool isnew = true;
		bool sameName = false;
		int sameIndex = 0;
		// A matched or added PC counts as just heard from.
		data.AliveCount = 0;
		for (int i = 0; i < PCCount; i++)
		{
			// Name, IP or GPU id each count as a match; without a break the last matching index
			// wins.
			if ((PCdata[i].Name == data.Name) || PCdata[i].ipString == data.ipString || TConvert.CompareData(PCdata[i].GPUID, data.GPUID))
			{
				isnew = false;
				sameIndex = i;
				if (i == 0)
				{
					// A match at index 0 means the data describes this PC, which the return value
					// reports.
					sameName = true;
				}
			}
		}

		if (isnew) //Add PC
		{
			// New entries are appended and PCdataAr grows in step, so both arrays keep the same
			// length.
			PCCount++;
			Array.Resize(ref PCdata, PCCount);
			int AddID = PCCount - 1;
			PCdata[AddID] = data;
			PCdata[AddID].ID = (byte)AddID;
			Array.Resize(ref PCdataAr, PCCount);
			PCdataAr[AddID] = new PCdevice(AddID);
		}
		else //Update PC Data
		{
			PCdata[sameIndex] = data;
			PCdata           [sameIndex]   .ID = (byte)sameIndex;
		}

		return sameName;
	}

	/// <summary>
	/// With no recorded master name this PC becomes master; otherwise each peer's mode is set by
	/// comparing its name with MasterPCdata.Name. Index 0 is not touched here.
	/// </summary>
	private static void CheckMasterPC()
	{
		if (MasterPCdata.Name == "")
		{
			SetPCstate(-1, kStruct.PC_MODE.MASTER);
			return;
		}

		for (int i = 1; i < PCCount; i++)
		{
			if (PCdata[i].Name != MasterPCdata.Name)
			{
				SetPCstate(i, kStruct.PC_MODE.SLAVE);
			}
			else
			{
				SetPCstate(i, kStruct.PC_MODE.MASTER);
			}
		}
	}

	/// <summary>
	/// Makes the first PC with this IP master, including this PC at index 0.
	/// </summary>
	public static void CheckMasterPC(string ip)
	{
		for (int i = 0; i < PCCount; i++)
		{
			if (PCdata[i].ipString == ip)
			{
				SetPCstate(i, kStruct.PC_MODE.MASTER);
				return;
			}
		}
	}

	/// <summary>
	/// pcID -1 and 0 both mean this PC and keep MyPCdata and PCdata[0] in step. Choosing a master
	/// copies its entry into MasterPCdata and demotes every other entry to SLAVE; other modes
	/// change only the one entry. ClientModeChange is incremented only when the targeted entry's
	/// mode changed, not for the demotions.
	/// </summary>
	public static void SetPCstate(int pcID, kStruct.PC_MODE mode)
	{
		// With an empty PCdata there is no entry to update.
		if (PCCount == 0) return;
		bool modeChange = false;
		if (mode == kStruct.PC_MODE.MASTER || mode == kStruct.PC_MODE.SLAVE)
		{
			if (pcID < 0)
			{
				if (MyPCdata.pcMode != mode)
				{
					modeChange = true;
				}
				MyPCdata.pcMode = mode;
				PCdata[0].pcMode = mode;
				if (mode == kStruct.PC_MODE.MASTER)
				{
					MasterPCdata.ID = 0;
				}
				pcID = 0;
			}
			else if (pcID == 0)
			{
				if (MyPCdata.pcMode != mode)
				{
					modeChange = true;
				}
				PCdata[pcID].pcMode = mode;
				MyPCdata.pcMode = mode;
			}
			else if (pcID < PCCount)
			{
				if (PCdata[pcID].pcMode != mode)
				{
					modeChange = true;
				}
				PCdata[pcID].pcMode = mode;
			}


			if (mode == kStruct.PC_MODE.MASTER)
			{
				MasterPCdata = PCdata[pcID];
				MasterPCdata.ID = (byte)pcID;
				for (int i = 0; i < PCCount; i++)
				{
					if (i != pcID)
					{
						PCdata[i].pcMode = kStruct.PC_MODE.SLAVE;
					}
				}
			}
		}
		else
		{
			if (pcID < 0) pcID = 0;
			if (PCdata[pcID].pcMode != mode)
			{
				modeChange = true;
			}
			PCdata[pcID].pcMode = mode;
		}

		if (modeChange)
		{
			Response.ClientModeChange++;
		}
	}

	/// <summary>
	/// Resets the count of the first peer with this IP; index 0 is skipped.
	/// </summary>
	public static void PCAliveReset(string ip)
	{
		for (int i = 1; i < PCCount; i++)
		{
			if (PCdata[i].ipString == ip)
			{
				PCdata[i].AliveCount = 0;
				return;
			}
		}
	}

	/// <summary>
	/// Sends this PC's edit target and LED state over TCP to each peer as SCENE_RDY; a peer editing
	/// the same target answers with SCENE_REQ.
	/// </summary>
	public static void SendCurEdittoPC()
	{
		tag_CurrentParameter CurEdit = new tag_CurrentParameter();

		CurEdit.ModData = DSPdata.MainModData;
		CurEdit.LedState = (LEDstate)kStruct.ledState;
		for (int i = 1; i < PCCount; i++)
		{
			tcpSend(PCdata[i].ipString, PCmsgTYPE.MSG_PC_CURRENT_SCENE_RDY, CurEdit);
		}
	}

	/// <summary>
	/// Starts a full DSP transfer with device 0; further devices follow as the receiver answers
	/// MSG_PC_DEVICE_RDY.
	/// </summary>
	public static void SendDSPdataToPC(string ipString)
	{
		tag_DSP_send tmpMain = new tag_DSP_send();
		tmpMain.SendStatus.Count = DSPdata.devCount;
		tmpMain.SendStatus.ID = 0;
		tmpMain.SendStatus.PKT_total = DSPdata.devCount;
		tmpMain.SendStatus.PKT_no = 0;
		tmpMain.DSPdata = DSPdata.arrDevice[0];
		tmpMain.DSPdetail = DSPdata.arrDetail[0];
		tcpSend(ipString, PCmsgTYPE.MSG_PC_DEVICE_RES, tmpMain);
	}

	/// <summary>
	/// Sends one device's data and details with packet status 1 of 1.
	/// </summary>
	public static void SendDSPdataToPC(string ipString, int DSPid)
	{
		tag_DSP_send tmpMain = new tag_DSP_send();
		tmpMain.SendStatus.Count = DSPdata.devCount;
		tmpMain.SendStatus.ID = DSPid;
		tmpMain.SendStatus.PKT_total = 1;
		tmpMain.SendStatus.PKT_no = 1;
		tmpMain.DSPdata = DSPdata.arrDevice[DSPid];
		tmpMain.DSPdetail = DSPdata.arrDetail[DSPid];
		tcpSend(ipString, PCmsgTYPE.MSG_PC_DEVICE_RES, tmpMain);
	}

	public static void SendDSPdetailToPC(string ipString, int DSPid)
	{
	}

	public static void RequestPCgroup(string ip)
	{
		tcpSend(ip, PCmsgTYPE.MSG_PC_GROUP_REQ);
	}

	public static void SendGroupDataToPC(string PCipString)
	{
		// With one group or fewer nothing is sent; group 0 is never transferred and the chain
		// starts at group 1.
		if (ManageGroup.groupCount <= 1) return;
		tag_group_send Group = default;

		Group.SendStatus.Count = ManageGroup.groupCount;
		Group.SendStatus.ID = 1;
		Group.SendStatus.PKT_total = ManageGroup.groupCount - 1;
		Group.SendStatus.PKT_no = 1;
		Group.GroupData = ManageGroup.arrGroupDevice[1];

		tcpSend(PCipString, PCmsgTYPE.MSG_PC_GROUP_RES, Group);
	}

	/// <summary>
	/// Sends a single group as packet 1 of 1, which the receiver's PKT_total check treats as
	/// complete.
	/// </summary>
	public static void SendGroupDataToPC(string PCipString, int groupID)
	{
		tag_group_send Group = default;

		Group.SendStatus.Count = ManageGroup.groupCount;
		Group.SendStatus.ID = groupID;
		Group.SendStatus.PKT_total = 1;
		Group.SendStatus.PKT_no = 1;
		Group.GroupData = ManageGroup.arrGroupDevice[groupID];

		tcpSend(PCipString, PCmsgTYPE.MSG_PC_GROUP_RES, Group);
	}

	/// <summary>
	/// Pushes the same single-group packet to each peer over TCP.
	/// </summary>
	public static void SendGroupDataTOallPC(int groupID)
	{
		for (int i = 1; i < PCCount; i++)
		{
			tag_group_send Group = default;
			Group.SendStatus.Count = ManageGroup.groupCount;
			Group.SendStatus.ID = groupID;
			Group.SendStatus.PKT_total = 1;
			Group.SendStatus.PKT_no = 1;
			Group.GroupData = ManageGroup.arrGroupDevice[groupID];

			tcpSend(PCdata[i].ipString, PCmsgTYPE.MSG_PC_GROUP_RES, Group);
		}
	}

	public static void SendParamToClient(DataStruct.ProcID proc_id, byte cmd, short[] val, kStruct.tag_module_header hdr)
	{
	}

	/// <summary>
	/// Send a message without data to a mobile / pc client 
	/// </summary>
	/// <param name="pcID"> See PCdata.ID attribute</param>
	/// <param name="msgtype"> The message type. </param>
	private static void sendPC(int pcID, PCmsgTYPE msgtype)
	{
		// Each addressed send advances the peer's pkt_unique, so frames carry a per-peer sequence
		// number.
		PCdataAr[pcID].pkt_unique++;
		sendPC(PCdata[pcID].ipString, SenderProtocol.UDP, msgtype, 0, PCdataAr[pcID].pkt_unique, new byte[0]);
	}

	private static void sendPC(int pcID, PCmsgTYPE msgtype, object data)
	{
		byte[] tmpdata = new byte[Marshal.SizeOf(data)];
		tmpdata = TConvert.StructToBytes(data);
		PCdataAr[pcID].pkt_unique++;
		sendPC(PCdata[pcID].ipString, SenderProtocol.UDP, msgtype, 0, PCdataAr[pcID].pkt_unique, tmpdata);
	}

	public static void sendPC(int pcID, PCmsgTYPE msgtype, tag_send_header header, object data)
	{
		// Payload is the serialized header followed by the serialized data object.
		int len = Marshal.SizeOf(data);
		byte[] tmpData = new byte[len + SendHeaderLen];
		Array.Copy(TConvert.StructToBytes(header), 0, tmpData, 0, SendHeaderLen);
		Array.Copy(TConvert.StructToBytes(data), 0, tmpData, SendHeaderLen, len);
		PCdataAr[pcID].pkt_unique++;
		sendPC(PCdata[pcID].ipString, SenderProtocol.UDP, msgtype, 0, PCdataAr[pcID].pkt_unique, tmpData);
	}

	public static void sendPC(int pcID, PCmsgTYPE msgtype, tag_CurrentParameter curParam, byte[] data)
	{
		int len = data.Length;
		byte[] tmpData = new byte[len + CurrentParamLen];

		Array.Copy(TConvert.StructToBytes(curParam), 0, tmpData, 0, CurrentParamLen);
		Array.Copy(data, 0, tmpData, CurrentParamLen, len);
		PCdataAr[pcID].pkt_unique++;

		sendPC(PCdata[pcID].ipString, SenderProtocol.UDP, msgtype, 0, PCdataAr[pcID].pkt_unique, tmpData);
	}

	public static void sendPC(string pcIP, PCmsgTYPE msgtype, object data)
	{
		byte[] tmpdata = TConvert.StructToBytes(data);

		sendPC(pcIP, SenderProtocol.UDP, msgtype, 0, -1, tmpdata);
	}

	public static void sendPC(string pcIP, PCmsgTYPE msgtype, byte[] buffer)
	{
		sendPC(pcIP, SenderProtocol.UDP, msgtype, 0, -1, buffer);
	}

	/// <summary>
	/// Multicast to every PC in the group with pkt_uniq -1.
	/// </summary>
	public static void sendPC(PCmsgTYPE msgtype, object data)
	{
		byte[] tmpdata = new byte[Marshal.SizeOf(data)];
		tmpdata = TConvert.StructToBytes(data);

		sendPC(pcMultIP, SenderProtocol.UDP, msgtype, 0, -1, tmpdata);
	}

	public static void sendPC(PCmsgTYPE msgtype, int dataLen, byte[] data)
	{
		sendPC(pcMultIP, SenderProtocol.UDP, msgtype, 0, -1, data);
	}

	public static void sendPC(PCmsgTYPE msgtype, tag_CurrentParameter param, int objLen, tag_dev_status_send[] data)
	{
		// Alive payload layout: tag_CurrentParameter, then objLen tag_dev_status_send records of
		// DevStatusSendLen bytes each.
		byte[] tmpdata = new byte[CurrentParamLen + DevStatusSendLen * objLen];
		Array.Copy(TConvert.StructToBytes(param), 0, tmpdata, 0, CurrentParamLen);
		for (int i = 0; i < objLen; i++)
		{
			Array.Copy(TConvert.StructToBytes(data[i]), 0, tmpdata, CurrentParamLen + DevStatusSendLen * i, DevStatusSendLen);
		}

		sendPC(pcMultIP, SenderProtocol.UDP, msgtype, 0, -1, tmpdata);
	}

	public static void sendPC(DataStruct.ProcID proc_id, byte cmd, short[] val, kStruct.tag_module_header hdr)
	{
		// Parameter changes are multicast only when at least one peer is known.
		if (ConnPC.PCCount < 2) return;
		char[] tmp = new char[15];
		Cmd_PC command = new Cmd_PC(proc_id, cmd, val, tmp, hdr);
		byte[] buff = TConvert.StructToBytes(command);
		sendPC(pcMultIP, SenderProtocol.UDP, PCmsgTYPE.MSG_PC_DEVICE_PARAM_CTRL_RES, 0, 0, buff);
	}

	/// <summary>
	/// Pack data into PC messages and send them by the selected protocol.
	/// Data over 512 bytes is split into 1024 byte packets.
	/// </summary>
	/// <param name="pcIP"> Destination IP string </param>
	/// <param name="prot"> Send protocol </param>
	/// <param name="typ"> Message type </param>
	/// <param name="preset_no"> Preset number </param>
	/// <param name="uniq"> Packet unique number </param>
	/// <param name="msgData"> Message data </param>
	private static void sendPC(string pcIP, SenderProtocol prot, PCmsgTYPE typ, byte preset_no, int uniq, byte[] msgData)
	{
		// Nothing is sent once shutdown has started.
		if (kStruct.ClosedStart) return;
		if (typ != PCmsgTYPE.MSG_PC_DEVICE_LEVEL_REQ)
		{
			// Level sends are paused for the duration of any other message and resumed at the end.
			SendLevelEnable = false;
		}

		int len = msgData.Length;
		// Frame choice: up to 256 bytes uses PCmessage, up to MSG_DATA_LEN_M uses PCmessageParam,
		// anything larger goes out as PCmessageDATA packets.
		if (len <= 256)
		{
			PCmessage message = default;
			message.magic = 0x5A5A;
			message.msg_type = typ;
			message.pkt_total_num = 1;
			message.preset_no = preset_no;
			message.pkt_no = 0;
			message.data_len = (ushort)len;
			message.GPUid = kStruct.GPUID;
			message.pkt_uniq = uniq;
			message.data = new byte[256];
			try
			{
				// Copies data_len bytes into the fixed 256-byte payload; a copy failure is
				// swallowed and the frame is still sent.
				memcpy(msgData, 0, message.data, 0, len);
			}
			catch (Exception)
			{
			}

			byte[] pktData = TConvert.StructToBytes(message);
			// Small frames are sent at their full marshalled size, padding included.
			if (prot == SenderProtocol.TCP)
				sendTCP(pcIP, PCMessageLen, pktData);
			else
				sendUDP(pcIP, PCMessageLen, pktData);
		}
		else if (len <= MSG_DATA_LEN_M)
		{
			PCmessageParam message = default;
			message.magic = 0x5A6A;
			message.msg_type = typ;
			message.pkt_total_num = 1;
			message.preset_no = preset_no;
			message.pkt_no = 0;
			message.data_len = (ushort)len;
			message.GPUid = kStruct.GPUID;
			message.pkt_uniq = uniq;
			message.data = new byte[MSG_DATA_LEN_M];
			memcpy(msgData, 0, message.data, 0, len);

			byte[] pktData = TConvert.StructToBytes(message);
			if (prot == SenderProtocol.TCP)
				sendTCP(pcIP, PCMessageParamLen, pktData);
			else
				sendUDP(pcIP, PCMessageParamLen, pktData);
		}
		else
		{
			PCmessageDATA message = default;
			message.magic = 0x5A8A;
			message.msg_type = typ;
			message.preset_no = preset_no;
			// Example: 2500 bytes gives (2500 + 1023) / 1024 = 3 packets carrying 1024, 1024 and
			// 452 bytes.
			message.pkt_total_num = (ushort)((len + PC_DATA_LEN - 1) / PC_DATA_LEN);
			message.GPUid = kStruct.GPUID;
			message.pkt_uniq = uniq;
			message.data = new byte[PC_DATA_LEN];

			// One message struct is reused for every packet; only data_len, pkt_no and the copied
			// payload change.
			for (byte i = 0; i < message.pkt_total_num; i++)
			{
				if (i == message.pkt_total_num - 1)
				{
					message.data_len = (ushort)(len - i * PC_DATA_LEN);
				}
				else
				{
					message.data_len = PC_DATA_LEN;
				}

				message.pkt_no = i;
				// Only the header plus data_len bytes of each packet are passed to the send call.
				memcpy(msgData, PC_DATA_LEN * i, message.data, 0, message.data_len);
				byte[] pktData = TConvert.StructToBytes(message);
				if (prot == SenderProtocol.TCP)
					sendTCP(pcIP, message.data_len + PC_MESSAGE_HEADER_LEN, pktData);
				else
					sendUDP(pcIP, message.data_len + PC_MESSAGE_HEADER_LEN, pktData);
			}
		}

		SendLevelEnable = true;
	}

	/// <summary>
	/// Sends pc.
	/// To TCP
	/// </summary>
	public static void sendPC(string ip, DataStruct.ProcID proc_id, byte cmd, short[] val, char[] charName)
	{
		// Wraps a Cmd in one Msg_PC frame whose data_len is kStruct.TagCMDlen and sends the
		// 16-byte header plus the command over TCP.
		Cmd command = new Cmd((byte)proc_id, cmd, val, charName);
		byte[] buff = new byte[Marshal.SizeOf(command)];
		buff = TConvert.StructToBytes(command);

		// Rounds TagCMDlen up to whole 1024-byte blocks; a command under 1024 bytes gives 1.
		byte len = (byte)((kStruct.TagCMDlen + PC_DATA_LEN - 1) / PC_DATA_LEN);
		byte cmdLen = (byte)kStruct.TagCMDlen;

		Msg_PC message = new Msg_PC(PCmsgTYPE.MSG_PC_DEVICE_PARAM_CTRL_RES, cmdLen, len, 0, DSPdata.preset_num);

		// Copy data
		for (int i = 0; i < Marshal.SizeOf(command); i++)
		{
			message.data[i] = buff[i];
		}

		byte[] pktData = TConvert.StructToBytes(message);
		sendTCP(ip, 16 + kStruct.TagCMDlen, pktData);
	}

	public static void tcpSend(string ip, DataStruct.ProcID proc_id, byte cmd, short[] val)
	{
		// Fifteen zero chars fill the command's name field.
		char[] tmp = new char[15];
		// Any failure while building or sending is swallowed.
		try
		{
			Cmd command = new Cmd((byte)proc_id, cmd, val, tmp);
			int length = Marshal.SizeOf(command);
			byte[] buff = new byte[length];
			buff = TConvert.StructToBytes(command);

			byte len = (byte)((length + PC_DATA_LEN - 1) / PC_DATA_LEN);
			byte cmdLen = (byte)length;

			Msg_PC message = new Msg_PC(PCmsgTYPE.MSG_PC_DEVICE_PARAM_CTRL_RES, cmdLen, len, 0, DSPdata.preset_num);

			// Copy data
			for (int i = 0; i < length; i++)
			{
				message.data[i] = buff[i];
			}

			byte[] pktData = TConvert.StructToBytes(message);
			sendTCP(ip, length + 16, pktData);
		}
		catch
		{
		}
	}

	public static void tcpSend(string ip, DataStruct.ProcID proc_id, byte cmd, short[] val, char[] charName)
	{
		try
		{
			Cmd command = new Cmd((byte)proc_id, cmd, val, charName);
			int length = Marshal.SizeOf(command);
			byte[] buff = new byte[length];
			buff = TConvert.StructToBytes(command);

			byte len = (byte)((length + PC_DATA_LEN - 1) / PC_DATA_LEN);
			byte cmdLen = (byte)length;

			// This overload sends the request variant, while the overload without a name sends the
			// response variant.
			Msg_PC message = new Msg_PC(PCmsgTYPE.MSG_PC_DEVICE_PARAM_CTRL_REQ, cmdLen, len, 0, DSPdata.preset_num);

			// Copy data
			for (int i = 0; i < length; i++)
			{
				message.data[i] = buff[i];
			}

			byte[] pktData = TConvert.StructToBytes(message);
			sendTCP(ip, length + 16, pktData);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Send Big Data over 1024 bytes
	/// </summary>
	/// <param name="ip"> ip string </param>
	/// <param name="msgtype"> message type </param>
	/// <param name="data"> send data </param>
	/// <param name="presetNo"> preset number </param>
	/// <param name="pkt_no"> packet number </param>
	public static void tcpSend(string ip, PCmsgTYPE msgtype, object data, int presetNo, int pkt_no)
	{
		// Each packet goes over its own TCP connection; the receiver reassembles by pkt_no.
		int len = Marshal.SizeOf(data);
		byte[] sendData = new byte[len];
		sendData = TConvert.StructToBytes(data);

		double INCvalue;
		Msg_PC message = new Msg_PC();
		message.data = new byte[1024];
		message.magic = MSG_MAGIG;
		message.pkt_total_num = (ushort)((len + PC_DATA_LEN - 1) / PC_DATA_LEN);
		message.msg_type = (byte)msgtype;
		message.preset_no = (byte)presetNo;
		// The frame's MAC field carries this PC's MAC.
		message.dsp_MAC = MyPCdata.MAC;

		// Progress step per packet: 5 packets give 100 / 4 = 25 each; a single packet leaves the
		// step at 0.
		INCvalue = message.pkt_total_num - 1;
		if (INCvalue > 0) INCvalue = 100.0f / (float)INCvalue;

		for (byte i = 0; i < message.pkt_total_num; i++)
		{
			kStruct.ProcBar.INC(INCvalue);

			if (i == (message.pkt_total_num - 1))
			{
				message.data_len = (ushort)(len - i * PC_DATA_LEN);
			}
			else
			{
				message.data_len = (ushort)PC_DATA_LEN;
			}

			message.pkt_no = i;

			memcpy(sendData, PC_DATA_LEN * i, message.data, 0, message.data_len);
			byte[] pktData = TConvert.StructToBytes(message);
			sendTCP(ip, message.data_len + 16, pktData);
		}

		kStruct.ProcBar.Finish();
	}

	/// <summary>
	/// Send Big Data over 1024 bytes
	/// </summary>
	/// <param name="ip"> ip address.</param>
	/// <param name="msgtype"> typeof send. </param>
	/// <param name="data"> send data. </param>
	public static void tcpSend(string ip, PCmsgTYPE msgtype, object data)
	{
		int len = Marshal.SizeOf(data);
		byte[] sendData = new byte[len];
		sendData = TConvert.StructToBytes(data);

		double INCvalue;
		Msg_PC message = new Msg_PC();
		message.data = new byte[PC_DATA_LEN];
		message.magic = MSG_MAGIG;
		message.dsp_MAC = MyPCdata.MAC;
		message.pkt_total_num = (ushort)((len + PC_DATA_LEN - 1) / PC_DATA_LEN);
		message.msg_type = (byte)msgtype;
		message.preset_no = DSPdata.preset_num;

		INCvalue = message.pkt_total_num - 1;
		if (INCvalue > 0) INCvalue = 100.0f / (float)INCvalue;

		for (byte i = 0; i < message.pkt_total_num; i++)
		{
			kStruct.ProcBar.INC(INCvalue);
			if (i == (message.pkt_total_num - 1))
			{
				message.data_len = (ushort)(len - i * PC_DATA_LEN);
			}
			else
			{
				message.data_len = PC_DATA_LEN;
			}

			message.pkt_no = i;
			memcpy(sendData, PC_DATA_LEN * i, message.data, 0, message.data_len);
			//send pktData
			sendTCP(ip, message);
		}

		kStruct.ProcBar.Finish();
	}

	/// <summary>
	/// Send a message without data.
	/// </summary>
	/// <param name="ip"> ip address. </param>
	/// <param name="msgtype"> typeof send. </param>
	public static void tcpSend(string ip, PCmsgTYPE msgtype)
	{
		// A data-less message still declares one data byte, so the receiver copies a single zero
		// byte.
		Msg_PC message = new Msg_PC(msgtype, 0, 1, 0, DSPdata.preset_num);
		message.data_len = 1;
		sendTCP(ip, message);
	}

	//-------------------------------
	private static async Task sendUDP(string pcIP, int dataLen, byte[] data)
	{
		// Sends are skipped when the network is down or the destination does not convert to four
		// IPv4 bytes.
		if (!kStruct.NetworkRDY) return;
		if (TConvert.ConvertIPtoByte(pcIP).Length != 4) return;
		try
		{
			// Unicast is sent synchronously; multicast uses SendAsync, and since callers do not
			// await this task it may still be in flight when sendPC returns.
			if (pcIP != pcMultIP)
				PCconn.Send(data, dataLen, pcIP, PCport);
			else
				await PCconn.SendAsync(data, dataLen, pcIP, PCport);
		}
		catch (Exception ex)
		{
			// Only unicast failures mark the network as down; every failure is logged.
			if (pcIP != pcMultIP)
				ManageNetwork.SetNetworkState(false, ex.Message);
			kStruct.ErrorLOG("ConnPC", "Send UDP to IP " + pcIP, ex);
		}
	}

	private static void sendTCP(string pcIP, Msg_PC msg)
	{
		// Sends the 16-byte header plus data_len bytes of the frame.
		sendTCP(pcIP, msg.data_len + 16, TConvert.StructToBytes(msg));
	}

	private static void sendTCP(string pcIP, int dataLen, byte[] data)
	{
		if (!kStruct.NetworkRDY) return;
		if (DisableTCP) return;
		try
		{
			// Opens a new connection for each frame, writes the whole serialized array and closes
			// it; any failure marks the network down and is logged.
			TcpClient client = new TcpClient(pcIP, TCPport);
			NetworkStream ns = client.GetStream();

			ns.Write(data);
			ns.Close();
			client.Close();
		}
		catch (Exception ex)
		{
			ManageNetwork.SetNetworkState(false, ex.Message);
			kStruct.ErrorLOG("ConnPC", $"Send TCP to IP {pcIP}", ex);
		}
	}
}
