using System;

namespace SyvoRio.lib
{
    /// <summary>
    /// Where a loaded table came from (dspTableType, dspModelType, dspModelSubType).
    /// TConvert names it bare without the kStruct import, so it stands in the namespace.
    /// </summary>
    public enum DataSourceType : byte
    {
        SERV_DATA,
        PC_DATA,
    }

    /// <summary>
    /// Module named in a debug line; only its name is printed (kStruct.kDebug). 002 names it bare
    /// with only "using SyvoRio.lib;", so it stands in the namespace.
    /// </summary>
    public enum DebugModuleType : byte
    {
        EQ_param,
    }

    public partial class kStruct
    {
        /// <summary>
        /// Reachability as MAUI reports it (MauiOnlineRDY); the numbers follow MAUI's NetworkAccess,
        /// so the unset field (0) does not read as INTERNET.
        /// </summary>
        public enum NetworkAccessType : byte
        {
            UNKNOWN = 0,
            INTERNET = 4,
        }

        /// <summary>
        /// Startup step reported to the progress bar (ReportCoreProc); only its name is shown.
        /// </summary>
        public enum kStartupOrder : byte
        {
            Initial_DSPdata,
            Initial_Network,
            Initial_Data_File,
            Initial_Data_Serv,
            Initial_PCdata,
            Startup_Network,
        }

        /// <summary>
        /// Debug line kinds; only their names are printed (kDebug).
        /// </summary>
        public enum DebugType : byte
        {
            INITIAL,
            POWERCORE_STATE,
        }

        public enum DebugSubType : byte
        {
            INITIAL_NETWORK,
        }

        /// <summary>
        /// Device_Model.DSP_TYPE: a byte column of the server model table ((Device_DSP_TYPE)byte.Parse(b[31])).
        /// </summary>
        public enum Device_DSP_TYPE : byte
        {
        }

        /// <summary>
        /// Device_Model.Power_Manage: a byte column of the server model table ((Power_Manage_TYPE)byte.Parse(b[40]));
        /// 0 means no power management (DSPdevice: Power_Manage == 0).
        /// </summary>
        public enum Power_Manage_TYPE : byte
        {
        }

        /// <summary>
        /// tag_UserData.user_class: a byte from the server login reply ((USER_CLASS)(byte)int.Parse(a[3])).
        /// </summary>
        public enum USER_CLASS : byte
        {
        }

        /// <summary>
        /// Delay and limiter bypass byte as toggled in ManageDSP: 0 off, 1 on (the input side toggles 0 and 1 alike).
        /// </summary>
        public enum ConfigBypass : byte
        {
            OFF = 0,
            ON = 1,
        }

        /// <summary>
        /// Output polarity byte: 0 normal, 1 inverted (the input side toggles pol between 0 and 1).
        /// </summary>
        public enum ConfigPhase : byte
        {
            NORMAL = 0,
            INVERT = 1,
        }

        /// <summary>
        /// Payload slot 0 of the output commands: 1 (the input commands put 0 there).
        /// </summary>
        public enum ConfigSET : byte
        {
            SET = 1,
        }

        /// <summary>
        /// Command byte of ID_DELAY and ID_OUTPUT: delay bypass 1, delay time 2 (DelayCmd);
        /// output gain 1, polarity 3 (OutputCmd).
        /// </summary>
        public enum ConfigStatus : byte
        {
            BYPASS = 1,
            DATA = 2,
            GAIN = 1,
            PHASE = 3,
        }

        /// <summary>
        /// tag_dsp_local_file.Status: a new entry starts at 0 (NONE).
        /// </summary>
        public enum LocalFileSaveStatus : byte
        {
            NONE = 0,
            MARK,
            REMARK,
            SEND_COMPLETE,
        }

        /// <summary>
        /// EQ section bypass written on reset: OFF is 1 (the same reset in 001/002 writes bypass = 1).
        /// </summary>
        public enum kSwitch : byte
        {
            OFF = 1,
        }

        /// <summary>
        /// Special chindex of a PC device message request.
        /// </summary>
        public enum ChannelIDX : byte
        {
            SCENE_RECALL,
        }

        /// <summary>
        /// Compared with a header's IOside (modData.IOside == IO_SIDE.INPUT).
        /// </summary>
        public static class IO_SIDE
        {
            public const IOside INPUT = IOside.INPUT;
        }

        /// <summary>
        /// Compared with a model's DeviceTYPE_sub: a BLUE_ART with no sub-type is the Dstack device
        /// (Device_DATA, DSPdata: sub NONE, not ProDevice).
        /// </summary>
        public static class BlueArt_Type
        {
            public const Device_TYPE_sub Device = Device_TYPE_sub.NONE;
        }
    }
}
