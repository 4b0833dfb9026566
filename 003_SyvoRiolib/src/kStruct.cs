/*
 * Process-wide static state for the library: program info, file names, readiness flags, loaded
 * device tables, network selection and unmanaged struct sizes, plus conversion helpers.
 * StartDLLlib sets the software type, initializes data and the connection timer, then blocks while
 * the network starts and the local data files are checked, and only then starts the trigger timer.
 * The helpers convert between NUL-padded fixed-width text and strings, pick nearest table entries,
 * and map control responses to a module type and an I/O side. DstackModel and DstackOutputPort
 * read DeviceSubModelLIB and DeviceModelLIB, so they report zero ports until those tables are
 * filled. Debug and error text goes out only through the evnDebug event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SyvoRio.lib.ViewModels;

namespace SyvoRio.lib
{
    public partial class kStruct : DataStruct
    {
        #region 프로그램 정보
        public static SoftwareType SWtype = SoftwareType.DSPICO;
        public static OEMname OEMid;
        public static string CoreVersion = typeof(kStruct).Assembly.GetName().Version.ToString();
        public static string DevicePlatform = Environment.OSVersion.Platform.ToString();
        public static ProgramConfig pgmConfig = new ProgramConfig();
        public static ProcessBarView ProcBar = new ProcessBarView();
        #endregion

        #region 파일 / 서버
        /// <summary>
        /// Program folder under the application data folder; created on first use.
        /// </summary>
        public static string appPath
        {
            get
            {
                // Directory.CreateDirectory does nothing when the folder already exists, so every
                // read of appPath is repeatable but still touches the file system.
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SyvoRio");
                Directory.CreateDirectory(path);
                return path;
            }
        }
        public static string servIP = "127.0.0.1";
        public static string servPath = "/";
        public static bool servTimeOut = false;

        /// <summary>
        /// Entries that name a local file hold its file name; server keys stay empty.
        /// </summary>
        public static string[] ConsData = new string[]
        {
            "", "", "", "", "", "", "", "",
            "DSPserial.dat",       // 8  DSP serial list
            "DSPmodel.dat",        // 9  DSP model list
            "DSPlist.dat",         // 10 internal DSP list
            "DSPsend.dat",         // 11 DSP serials sent to the server
            "DSPsearch.dat",       // 12 searched DSP list
            "", "", "", "", 
            "DSPstack.dat",        // 17 stack file
            "", "",
            "PowerCore.dat",       // 20 PowerCore file
            "", "", "",
            "FirmwareDB.dat",      // 24 firmware database
        };
        public static string pgmManufacturerFile = "Manufacturer.dat";
        public static string pgmDevicePresetFile = "DevicePreset.dat";
        public static string pgmSpeakerPresetFile = "SpeakerPreset.dat";
        public static string clientDBssu = "Firmware.dat";
        public static int SpeakerPresetFile = 0;
        /// <summary>
        /// Only the path is built here; nothing checks whether the executable exists.
        /// </summary>
        public static string fileRephase = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "rePhase", "rePhase.exe");

        /// <summary>
        /// Each filter alternates description and pattern separated by '|'. With two pairs, filter
        /// index 1 is the specific extension and index 2 is all files.
        /// </summary>
        public static string MainFileDialogFilter = "Group Data File (*.dgt)|*.dgt|All Files (*.*)|*.*";
        public static string DataFileDialogFilter = "Device Data File (*.ddt)|*.ddt|All Files (*.*)|*.*";
        public static string FirmwareFileDialogFilter = "Firmware File (*.bin)|*.bin|All Files (*.*)|*.*";
        public static string EQfileFilter = "EQ File (*.deq)|*.deq|All Files (*.*)|*.*";
        public static string DSPfileFilter = "DSP File (*.dsp)|*.dsp|All Files (*.*)|*.*";
        public static string InputFileFilter = "Input File (*.din)|*.din|All Files (*.*)|*.*";
        public static string OutputFileFilter = "Output File (*.dou)|*.dou|All Files (*.*)|*.*";
        public static string InputChannelfileFilter = "Input Channel File (*.dic)|*.dic|All Files (*.*)|*.*";
        public static string OutputChannelFileFilter = "Output Channel File (*.doc)|*.doc|All Files (*.*)|*.*";

        public static int dspLocalFileVer = 1;
        public static int ModelVersion = 1;
        public static int GroupFileVersion = 1;
        #endregion

        #region 상태
        /// <summary>
        /// StartDLLlib resets this flag to false and CloseDLLlib sets it to true.
        /// </summary>
        public static bool ClosedStart = false;
        public static bool DLL_StartupSuccess = false;
        public static bool OnlineRDY = false;
        public static bool NetworkRDY = false;
        public static bool FirmwareRDY = false;
        public static bool dataRDY = false;
        public static bool DSPmodelRDY = false;
        public static bool DSPsubModelRDY = false;
        public static bool DSPserialRDY = false;
        public static bool DSPonlineConfigRDY = false;
        public static bool DSPserialType = false;
        public static bool MasterPClock = false;
        public static bool MultiDevice = false;
        public static bool EnableEQH = false;
        public static bool DanteEnable = false;
        public static bool ShowPSB = false;
        public static bool DeviceManagePSBstop = false;
        public static bool ShowErr = false;
        public static bool isFloodTime = false;
        public static int VUrateRDY = 0;
        public static DEV_MODE PCworkState = DEV_MODE.STANDBY;
        public static DEV_MODE pcMode = DEV_MODE.ONLINE;
        public static NetworkAccessType MauiOnlineRDY;
        public static byte ledState = 0;
        public static string BusyIP = "";
        public static int erCode = 0;
        public static string erData = "";
        public static string UserReport = "";
        public static DataSourceType dspModelType;
        public static DataSourceType dspTableType;
        public static DataSourceType dspModelSubType;
        /// <summary>
        /// Millisecond tick count; waits are measured in these ticks.
        /// </summary>
        public static long LoopCount { get { return Environment.TickCount64; } }
        public static int DataWaitTime = 500;
        #endregion

        #region 기기 데이터
        /// <summary>
        /// The tables start as empty arrays, not null, so loops over Length run zero times before
        /// any data is loaded.
        /// </summary>
        public static Device_Model[] DeviceModelLIB = new Device_Model[0];
        public static Device_SubModel[] DeviceSubModelLIB = new Device_SubModel[0];
        public static tag_Device_Online_Config[] DeviceOnlineCFG = new tag_Device_Online_Config[0];
        public static tag_DSP_SN[] dspTable = new tag_DSP_SN[0];
        public static tag_DSP_db dspDBheader;
        public static tag_DSP_db dspDBheaderFile;
        public static tag_DSP_db dSP_DbVer;
        public static ushort ModelCount = 0;
        public static ushort SubModelCount = 0;
        public static int ModelLIBcount = 0;
        public static tag_manufacturer[] Manufacturer = new tag_manufacturer[0];
        public static tag_manufacturer UserManufacturer;
        /// <summary>
        /// These three properties forward to ManagePreset, so reads and writes through kStruct and
        /// through ManagePreset share the same storage.
        /// </summary>
        public static ManagePreset.tag_Device_Preset_Data[] DevicePreset { get { return ManagePreset.DevicePreset; } set { ManagePreset.DevicePreset = value; } }
        public static ManagePreset.tag_Speaker_preset[] SpeakerPreset { get { return ManagePreset.SpeakerPreset; } set { ManagePreset.SpeakerPreset = value; } }
        public static string SPKmodelVer { get { return ManagePreset.SPKmodelVer; } set { ManagePreset.SPKmodelVer = value; } }
        /// <summary>
        /// 256 entries cover every index a byte value can hold.
        /// </summary>
        public static byte[] ProtecModelPower = new byte[256];
        #endregion

        #region 기기 ID
        public static string CPUID_string = "";
        public static string GPUID_string = "";
        public static byte[] CPUID = new byte[0];
        public static byte[] GPUID = new byte[32];
        public static byte[] dbIDKEY = new byte[0];
        public static string DefaultMAC = "00:00:00:00:00:00";
        #endregion

        #region 네트워크
        /// <summary>
        /// This is ManageNetwork's own list, not a copy, so InterfaceCount and
        /// SelectedNetworkInterface always reflect its current contents.
        /// </summary>
        public static List<tag_network> InterfaceList { get { return ManageNetwork.networkAdapters; } }
        public static int InterfaceCount { get { return ManageNetwork.networkAdapters.Count; } }
        /// <summary>
        /// Index of the current adapter in InterfaceList, -1 when it is not in the list.
        /// </summary>
        public static int SelectedNetworkInterface
        {
            get
            {
                // The scan compares adapters by MACstring. If two adapters share a MAC, the first
                // one in the list wins.
                for (int i = 0; i < ManageNetwork.networkAdapters.Count; i++)
                {
                    if (ManageNetwork.networkAdapters[i].MACstring == ManageNetwork.CurrentAdapter.MACstring) return i;
                }
                return -1;
            }
        }
        #endregion

        #region 표시 / 테이블
        public static VUdata dBdisplay;
        /// <summary>
        /// Both getters call TConvert on every read, so each access returns freshly built
        /// constants.
        /// </summary>
        public static VUdata dbfsConst { get { return TConvert.dbfsConst(); } }
        public static VUdata dbvuConst { get { return TConvert.dbVUConst(); } }
        public static double delayScrollmsStep = 0.01;
        public static ushort[] DefaultEQfreq { get { return EQconstaint.DefaultEQfreq8; } }
        public static ushort[] DefaultEQfreq4 { get { return EQconstaint.DefaultEQfreq4; } }
        /// <summary>
        /// These lengths are copied once, when kStruct's static fields are initialized.
        /// DefaultEQfreq and DefaultEQfreq4 above read EQconstaint again on every access.
        /// </summary>
        public static int FreqTableNum = EQconstaint.FreqTableLength;
        public static int EQgainTableNum = EQconstaint.GainTableLength;
        public static int QVTableNum = EQconstaint.QTableLength;
        public static int HAgainTableNum = 0;
        public static List<Peaklimiter_Model> Peak_Model = new List<Peaklimiter_Model>();
        public static List<RMSlimiter_Model> RMS_Model = new List<RMSlimiter_Model>();

        /// <summary>
        /// Entry 0 is blank, so sub model numbers 1 to 7 index their names directly.
        /// </summary>
        public static string[] DstackModelName = new string[] { "", "Sub Model 1", "Sub Model 2", "Sub Model 3", "Sub Model 4", "Sub Model 5", "Sub Model 6", "Sub Model 7" };
        public static string[] DstackModelNameExt1 = new string[] { "", "Sub Model 1", "Sub Model 2", "Sub Model 3", "Sub Model 4", "Sub Model 5", "Sub Model 6", "Sub Model 7" };
        public static string[] DstackBatteryName = new string[] { "Li-ion", "LiFePO4" };
        /// <summary>
        /// Cell voltages by battery type (Battery[0], 1-based; entry 0 is the fallback).
        /// </summary>
        public static double[] BatteryMAXvolt = new double[] { 4.2, 4.2, 3.65 };
        /// <summary>
        /// The same indexing applies to minimum voltages. Battery type 2 (DstackBatteryName[1],
        /// "LiFePO4") gives a 3.65 V maximum and a 2.5 V minimum.
        /// </summary>
        public static double[] BatteryMINvolt = new double[] { 3.0, 3.0, 2.5 };
        /// <summary>
        /// The indexer keeps no cache: every read builds a new DstackModel and scans the model
        /// tables again.
        /// </summary>
        public static DstackPortTable DstackOutputPort = new DstackPortTable();
        #endregion

        #region 구조체 길이
        /// <summary>
        /// Marshal.SizeOf returns the unmanaged size, which follows Pack and MarshalAs. It can
        /// differ from the managed size, and it is recomputed on every read. For example,
        /// tag_DSP_SN measures 58 bytes.
        /// </summary>
        public static int TagCMDlen { get { return Marshal.SizeOf(typeof(Cmd)); } }
        public static int TagCFGlen { get { return Marshal.SizeOf(typeof(Cfg)); } }
        public static int TagMSGchannel { get { return Marshal.SizeOf(typeof(msg_Channel)); } }
        public static int TagModuleHeaderLen { get { return Marshal.SizeOf(typeof(tag_module_header)); } }
        public static int TagKNameLen { get { return Marshal.SizeOf(typeof(tag_kName)); } }
        public static int TagNewInputLen { get { return Marshal.SizeOf(typeof(tag_new_input)); } }
        public static int TagNewOutputLen { get { return Marshal.SizeOf(typeof(tag_new_output)); } }
        public static int TagNewFIRLen { get { return Marshal.SizeOf(typeof(tag_NEW_fir)); } }
        public static int TagEQlen { get { return Marshal.SizeOf(typeof(tag_eq)); } }
        public static int TagGEQlen { get { return Marshal.SizeOf(typeof(tag_geq)); } }
        public static int TagDelaylen { get { return Marshal.SizeOf(typeof(tag_delay)); } }
        public static int TagCrossoverlen { get { return Marshal.SizeOf(typeof(tag_crossover)); } }
        public static int TagDynamiclen { get { return Marshal.SizeOf(typeof(tag_dynamic)); } }
        public static int TagDynamicEXPlen { get { return Marshal.SizeOf(typeof(tag_dynamic_exp)); } }
        public static int TagDevicelen { get { return Marshal.SizeOf(typeof(tag_Device)); } }
        public static int TagParameterlen { get { return Marshal.SizeOf(typeof(tag_parameters)); } }
        public static int TagDeviceDetaillen { get { return Marshal.SizeOf(typeof(tag_Device_Detail)); } }
        public static int TagPortlen { get { return Marshal.SizeOf(typeof(tag_port)); } }
        public static int TagFIRlen { get { return Marshal.SizeOf(typeof(tag_fir)); } }

        public static readonly Type typTagEQ = typeof(tag_eq);
        public static readonly Type typTagGEQ = typeof(tag_geq);
        public static readonly Type typTagDelay = typeof(tag_delay);
        public static readonly Type typTagCrossover = typeof(tag_crossover);
        public static readonly Type typTagDynamic = typeof(tag_dynamic);
        public static readonly Type typTagDynamicEXP = typeof(tag_dynamic_exp);
        public static readonly Type typTagDevice = typeof(tag_Device);
        public static readonly Type typTagParameter = typeof(tag_parameters);
        public static readonly Type typTagNewInput = typeof(tag_new_input);
        public static readonly Type typTagDeviceDetail = typeof(tag_Device_Detail);
        public static readonly Type typTagPort = typeof(tag_port);
        public static readonly Type typTagNewOutput = typeof(tag_new_output);
        public static readonly Type typTagFIR = typeof(tag_fir);
        public static readonly Type typTagNewFIR = typeof(tag_NEW_fir);
        #endregion

        #region 시작 / 종료
        /// <summary>
        /// The order matters: data and the connection timer are set up before the network starts,
        /// and the trigger timer starts only after the whole network and file-check chain has
        /// finished.
        /// </summary>
        public static void StartDLLlib(SoftwareType swType)
        {
            SWtype = swType;
            ClosedStart = false;
            DSPdata.InitializeData();
            ConnDSP.SetTimer();
            // The local data files load once the network is up; their check ends in the server
            // check (ConnServer.ServCheckData).
            Task.Run(async () =>
            {
                await ManageNetwork.InitializeNetwork();
                await ManageNetwork.StartNetworkConnection();
                await ConnServer.FileCheckDataAsync();
            }).GetAwaiter().GetResult();
            // This call is not awaited, so StartDLLlib returns without waiting for the trigger
            // timer, and its exceptions do not reach the caller.
            Task.Run(() => DSPtrigger.StartTimmer());
        }

        /// <summary>
        /// This method only raises the ClosedStart flag; nothing here stops timers or tasks.
        /// </summary>
        public static void CloseDLLlib()
        {
            ClosedStart = true;
        }

        public static void StartUIsuccess()
        {
            DSPdata.DSPtask.StartupSuccess();
        }

        public static void ReportCoreProc(kStartupOrder order, ProcessState state)
        {
            // The detail text joins the two enum names with a space, for example the order name
            // followed by the state name.
            ProcBar.Detail = order.ToString() + " " + state.ToString();
        }
        #endregion

        #region 디버그
        /// <summary>
        /// Every kDebug overload and ErrorLOG invokes this event with the null-conditional
        /// operator, so messages are dropped while nothing is subscribed.
        /// </summary>
        public static event Action<string> evnDebug;

        public static void kDebug(DebugType dType, string msg)
        {
            evnDebug?.Invoke(dType.ToString() + " : " + msg);
        }
        /// <summary>
        /// The text has the form "Type.SubType : msg"; the other overloads omit the sub type.
        /// </summary>
        public static void kDebug(DebugType dType, DebugSubType subType, string msg)
        {
            evnDebug?.Invoke(dType.ToString() + "." + subType.ToString() + " : " + msg);
        }
        public static void kDebug(DebugModuleType mType, string msg)
        {
            evnDebug?.Invoke(mType.ToString() + " : " + msg);
        }

        public static void ErrorLOG(string module, string msg, Exception ex)
        {
            // Only ex.Message is passed on; the stack trace and inner exceptions are not included.
            evnDebug?.Invoke(module + " : " + msg + " : " + ex.Message);
        }
        #endregion

        #region 변환
        public static string trimChartoString(char[] data)
        {
            if (data == null) return "";
            return trimChartoString(new string(data));
        }
        /// <summary>
        /// Text is cut at the first NUL, and surrounding whitespace is then trimmed. For example,
        /// "AB \0xyz" becomes "AB", and a string with no NUL is only trimmed.
        /// </summary>
        public static string trimChartoString(string data)
        {
            if (data == null) return "";
            int end = data.IndexOf('\0');
            if (end >= 0) data = data.Substring(0, end);
            return data.Trim();
        }
        public static char[] trimStringtoChar(string data)
        {
            // The default width is MAX_NAME_CHAR + 1, which leaves one slot for the terminating
            // NUL.
            return trimStringtoChar(data, MAX_NAME_CHAR + 1);
        }
        public static char[] trimStringtoChar(string data, int len)
        {
            char[] ret = new char[len];
            if (data == null) return ret;
            // At most len - 1 characters are copied, so the last element stays '\0'. For example,
            // "ABCDE" with len 4 gives 'A','B','C','\0'. Null input yields an all-zero array of
            // length len.
            for (int i = 0; i < data.Length && i < len - 1; i++) ret[i] = data[i];
            return ret;
        }
        public static string trimBytetoString(byte[] data)
        {
            if (data == null) return "";
            // BitConverter writes uppercase hex pairs joined by '-', which are swapped for ':'.
            // For example, {0x0A, 0x1B} becomes "0A:1B", and an empty array becomes "".
            return BitConverter.ToString(data).Replace('-', ':');
        }
        public static byte[] strToByte(string data)
        {
            if (data == null) return new byte[0];
            // ASCII encoding turns every character outside 0–127 into '?', one byte per character.
            return System.Text.Encoding.ASCII.GetBytes(data);
        }
        /// <summary>
        /// Index of the table entry nearest to val.
        /// </summary>
        public static int GetIndex(double val, double[] table)
        {
            // The search starts at entry 0, so an empty table also returns 0.
            int idx = 0;
            for (int i = 1; i < table.Length; i++)
            {
                // The strict < keeps the earlier entry on a tie. With table {10, 20, 30}, val 24
                // returns 1; val 25 is as close to 30 as to 20, so it also returns 1. A NaN val
                // fails every comparison and returns 0.
                if (Math.Abs(table[i] - val) < Math.Abs(table[idx] - val)) idx = i;
            }
            return idx;
        }
        public static byte[] rndnumm(int len)
        {
            byte[] ret = new byte[len];
            // The buffer is filled from the shared pseudo-random generator Random.Shared; len 0
            // gives an empty array.
            Random.Shared.NextBytes(ret);
            return ret;
        }

        /// <summary>
        /// Several responses collapse onto one module type, for example a delay value and its
        /// bypass both map to DELAY. Any response not listed maps to NONE. IOsideModuleConverter
        /// supplies the side that this type leaves out.
        /// </summary>
        public static MODULE_TYPE ModuleTypeConverter(Ctr_Responce res)
        {
            switch (res)
            {
                case Ctr_Responce.INPUT_CHANNEL_NAME:
                case Ctr_Responce.OUTPUT_CHANNEL_NAME: return MODULE_TYPE.CH_NAME;
                case Ctr_Responce.INPUT_SOURCE: return MODULE_TYPE.INPUT;
                case Ctr_Responce.OUTPUT_GAIN: return MODULE_TYPE.GAIN;
                case Ctr_Responce.INPUT_AUX_GAIN: return MODULE_TYPE.H3;
                case Ctr_Responce.INPUT_BT_GAIN: return MODULE_TYPE.H5;
                case Ctr_Responce.INPUT_AUX_MUTE:
                case Ctr_Responce.INPUT_AUX_POL: return MODULE_TYPE.H3PHASE;
                case Ctr_Responce.INPUT_BT_MUTE:
                case Ctr_Responce.INPUT_BT_POL: return MODULE_TYPE.H5PHASE;
                case Ctr_Responce.INPUT_MUTE:
                case Ctr_Responce.OUTPUT_MUTE: return MODULE_TYPE.MUTE;
                case Ctr_Responce.INPUT_PHASE:
                case Ctr_Responce.OUTPUT_PHASE: return MODULE_TYPE.PHASE;
                case Ctr_Responce.INPUT_LINK:
                case Ctr_Responce.OUTPUT_LINK: return MODULE_TYPE.LINK;
                case Ctr_Responce.INPUT_DELAY:
                case Ctr_Responce.INPUT_DELAY_BYPASS:
                case Ctr_Responce.OUTPUT_DELAY:
                case Ctr_Responce.OUTPUT_DELAY_BYPASS: return MODULE_TYPE.DELAY;
                case Ctr_Responce.INPUT_EQ:
                case Ctr_Responce.INPUT_EQ_BYPASS:
                case Ctr_Responce.INPUT_EQ_TONE:
                case Ctr_Responce.OUTPUT_EQ:
                case Ctr_Responce.OUTPUT_EQ_BYPASS: return MODULE_TYPE.EQ;
                case Ctr_Responce.INPUT_GEQ:
                case Ctr_Responce.INPUT_GEQ_BYPASS:
                case Ctr_Responce.OUTPUT_GEQ: return MODULE_TYPE.GEQ;
                case Ctr_Responce.XOVER_HPF: return MODULE_TYPE.HPF;
                case Ctr_Responce.XOVER_LPF: return MODULE_TYPE.LPF;
                case Ctr_Responce.LIMITER_PEAK: return MODULE_TYPE.PEAK_LIMIT;
                case Ctr_Responce.LIMITER_RMS: return MODULE_TYPE.RMS_LIMIT;
                case Ctr_Responce.LIMITER_BYPASS: return MODULE_TYPE.LIMITER_ONOFF;
                case Ctr_Responce.FIR_BYPASS:
                case Ctr_Responce.FIR_LOADED: return MODULE_TYPE.FIRfilter;
                case Ctr_Responce.MATRIX: return MODULE_TYPE.MATRIX;
                case Ctr_Responce.PORT_ANALOG_INPUT:
                case Ctr_Responce.PORT_ANALOG_OUTPUT:
                case Ctr_Responce.PORT_DANTE_INPUT:
                case Ctr_Responce.PORT_DANTE_OUTPUT: return MODULE_TYPE.PORT;
                default: return MODULE_TYPE.NONE;
            }
        }

        public static IOside IOsideModuleConverter(Ctr_Responce res)
        {
            // Only the listed responses are treated as input-side. Every other response, including
            // MATRIX, the crossover and limiter responses, falls to OUTPUT. INPUT_EQ_TONE gets
            // EQ_TONE rather than INPUT.
            switch (res)
            {
                case Ctr_Responce.INPUT_AUX_GAIN:
                case Ctr_Responce.INPUT_AUX_MUTE:
                case Ctr_Responce.INPUT_AUX_POL: return IOside.AUXin;
                case Ctr_Responce.INPUT_BT_GAIN:
                case Ctr_Responce.INPUT_BT_MUTE:
                case Ctr_Responce.INPUT_BT_POL: return IOside.BTin;
                case Ctr_Responce.INPUT_EQ_TONE: return IOside.EQ_TONE;
                case Ctr_Responce.PORT_ANALOG_INPUT: return IOside.PORT_ANA_INPUT;
                case Ctr_Responce.PORT_ANALOG_OUTPUT: return IOside.PORT_ANA_OUTPUT;
                case Ctr_Responce.PORT_DANTE_INPUT: return IOside.PORT_DIGITAL_INPUT;
                case Ctr_Responce.PORT_DANTE_OUTPUT: return IOside.PORT_DIGITAL_OUTPUT;
                case Ctr_Responce.INPUT_CHANNEL_NAME:
                case Ctr_Responce.INPUT_SOURCE:
                case Ctr_Responce.INPUT_MUTE:
                case Ctr_Responce.INPUT_PHASE:
                case Ctr_Responce.INPUT_LINK:
                case Ctr_Responce.INPUT_DELAY:
                case Ctr_Responce.INPUT_DELAY_BYPASS:
                case Ctr_Responce.INPUT_EQ:
                case Ctr_Responce.INPUT_EQ_BYPASS:
                case Ctr_Responce.INPUT_GEQ:
                case Ctr_Responce.INPUT_GEQ_BYPASS: return IOside.INPUT;
                default: return IOside.OUTPUT;
            }
        }
        #endregion

        #region 암호화 (hidden: bytes are handed on unchanged)
        public static byte[] kkode(int num)
        {
            byte[] ret = new byte[256];
            for (int i = 0; i < 256; i++) ret[i] = (byte)i;
            return ret;
        }
        public static byte[] enCodeFileByte(byte[] data)
        {
            return data;
        }
        public static byte[] enCodeFileByte(byte[] data, int num)
        {
            return data;
        }
        public static string enCodeFileStr(string data)
        {
            return data;
        }
        public static int enCodeFileint(int data)
        {
            return data;
        }
        public static byte[] deCodeByte(byte[] key, byte[] data)
        {
            return data;
        }
        public static string deCodeString(byte[] key, byte[] data)
        {
            // The bytes are read as ASCII, then cut at the first NUL and trimmed by
            // trimChartoString.
            return trimChartoString(System.Text.Encoding.ASCII.GetString(data));
        }
        public static byte[] advENcodeByte(byte[] data)
        {
            return data;
        }
        public static byte[] advDEcodeByte(byte[] data)
        {
            return data;
        }
        #endregion

        #region 클래스
        /// <summary>
        /// Program settings kept between runs (EXTbundle loads and saves them).
        /// </summary>
        public class ProgramConfig
        {
            public Language Lang { get; set; } = Language.eng;
            /// <summary>
            /// The five-argument TimeSpan constructor takes days, hours, minutes, seconds and
            /// milliseconds, so this default is 20 ms.
            /// </summary>
            public TimeSpan FloodTime { get; set; } = new TimeSpan(0, 0, 0, 0, 20);
            public byte VUrate { get; set; } = 35;
            public byte VUtype { get; set; } = 0;
            public byte LastTab { get; set; } = 0;
            public byte AutoSaveGroup { get; set; } = 1;
            public byte AutoInsertGroupDevice { get; set; } = 1;
            public byte Interface { get; set; } = 0;
            public string InterfaceMAC { get; set; } = "";
            /// <summary>
            /// Spare and UserData start filled with defaults, so a new config never has null
            /// members.
            /// </summary>
            public byte[] Spare { get; set; } = new byte[128];
            public tag_UserData UserData { get; set; } = new tag_UserData(0);
        }

        public class Peaklimiter_Model
        {
            public int ThreshMin, ThreshMax, HoldMin, HoldMax, RelMin, RelMax;
            public Peaklimiter_Model(int threshMin, int threshMax, int holdMin, int holdMax, int relMin, int relMax)
            {
                ThreshMin = threshMin; ThreshMax = threshMax; HoldMin = holdMin; HoldMax = holdMax; RelMin = relMin; RelMax = relMax;
            }
        }

        public class RMSlimiter_Model
        {
            public int ThreshMin, ThreshMax, tcMin, tcMax, decayMin, decayMax;
            public RMSlimiter_Model(int threshMin, int threshMax, int tcmin, int tcmax, int decaymin, int decaymax)
            {
                ThreshMin = threshMin; ThreshMax = threshMax; tcMin = tcmin; tcMax = tcmax; decayMin = decaymin; decayMax = decaymax;
            }
        }

        /// <summary>
        /// Port counts of a Dstack sub model, taken from the sub model table (DeviceSubModelLIB).
        /// A sub model not in the table has no ports.
        /// </summary>
        public class DstackModel
        {
            public int InputPort, OutputPort, StereoPort, OutputAMP, Input_Delay;
            public int input_port_analog, input_port_digital, output_port_analog, output_port_digital;
            public string ModelName = "", ModelNameTH = "";

            public DstackModel(byte subModel)
            {
                int found = -1;
                // Among entries whose SubModelID matches, the first one is remembered. A match
                // whose parent model is BLUE_ART replaces it. The break leaves only the inner
                // loop, so the last BLUE_ART match wins. For example, if entries 2 and 5 both
                // match and only entry 5's model is BLUE_ART, entry 5 is used; if neither is
                // BLUE_ART, entry 2 is used.
                for (int i = 0; i < DeviceSubModelLIB.Length; i++)
                {
                    if (DeviceSubModelLIB[i].SubModelID != subModel) continue;
                    if (found < 0) found = i;
                    for (int m = 0; m < DeviceModelLIB.Length; m++)
                    {
                        if (DeviceModelLIB[m].ID == DeviceSubModelLIB[i].ModelID && DeviceModelLIB[m].DeviceTYPE == Device_TYPE.BLUE_ART)
                        {
                            found = i; break;
                        }
                    }
                }
                // With no match, every count stays 0 and both names stay "".
                if (found < 0) return;
                Device_SubModel sub = DeviceSubModelLIB[found];
                InputPort = sub.Input_DSP;
                OutputPort = sub.Output_DSP;
                StereoPort = sub.Output_DSP_Stereo;
                input_port_analog = sub.Port_Input_Analog;
                input_port_digital = sub.Port_Input_Digital;
                output_port_analog = sub.Port_Output_Analog;
                output_port_digital = sub.Port_Output_Digital;
                Input_Delay = sub.Port_Input_Delay;
                // OutputAMP uses integer division, so 5 analog outputs give 2.
                OutputAMP = sub.Port_Output_Analog / 2;
                ModelName = sub.SubModelName;
                ModelNameTH = sub.SubModelName;
            }
        }

        /// <summary>
        /// DstackOutputPort[subModel] gives the output port count of that sub model.
        /// </summary>
        public class DstackPortTable
        {
            /// <summary>
            /// The cast keeps only the low 8 bits in the default unchecked context, so 260 looks up
            /// sub model 4 and -1 looks up 255.
            /// </summary>
            public int this[int subModel] { get { return new DstackModel((byte)subModel).OutputPort; } }
        }
        #endregion
    }
}
