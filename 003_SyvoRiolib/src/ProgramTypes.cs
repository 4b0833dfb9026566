using System;

namespace SyvoRio.lib
{
    /// <summary>
    /// Commands raised through the ToolsCommand event (header tools, preset, file and EQ menus).
    /// They stay inside the PC program; no value is sent to a device.
    /// </summary>
    public enum kCOMMAND : byte
    {
        NONE = 0,
        RESTART,
        CONFIG,
        DBGET,
        EQ_INIT,
        SAVE_PRESET_FILE,
        LOAD_PRESET_FILE,
        FIR_TEST,
        REFRESH_FIR,
        BATCH_CONTROL,
        SELECT_SCENE,
        SEND_GROUP_DATA,
        SET_DISPTCH_DATA,
        __GET_SYSTEM_STATE,
        CONTROL_VU_Enabled,
        CONTROL_VU_Disabled,
        SOLO_Enabled,
        SOLO_Disabled,
        MODBUSxCHLINK,
        MADI_MASTER,
        TOOL_COPY,
        TOOL_PASTE,
        TOOL_SAVE,
        TOOL_LOAD,
        TOOL_RESET,
        TOOL_PLAY,
        TOOL_REQuest,
        TOOL_LOAD_DEVICE,
        TOOL_CLOSE,

        // The names the panels raise, for the commands MainWindow.CMDtools switches on.
        READ = TOOL_REQuest,
        COPY = TOOL_COPY,
        copyEQ = TOOL_COPY,
        PASTE = TOOL_PASTE,
        PAST = TOOL_PASTE,
        SAVE = TOOL_SAVE,
        SAVE_SINGLE_FILE = TOOL_SAVE,
        DIALOG_SAVE = TOOL_SAVE,
        LOAD = TOOL_LOAD,
        LOAD_SINGLE_FILE = TOOL_LOAD,
        DIALOG_LOAD = TOOL_LOAD,
        RESET = TOOL_RESET,
        resetEQ = TOOL_RESET,
    }

    /// <summary>
    /// Licensed program assets, numbered like the unlock codes ActivateUnlockCode sends.
    /// </summary>
    public enum PGMconfigType : byte
    {
        PanelEQ = 1,
        DstackEQH = 2,
        MULTI_PC = 3,
    }

    /// <summary>
    /// Language of the controls. Numbered like kStruct.Language (eng, ch = Thai) so one casts to the
    /// other. The other names are the spellings the controls use for the same two languages.
    /// </summary>
    public enum LangType : byte
    {
        English = 0,
        Chinese = 1,
        Thai = Chinese,
        Eng = English,
        ENG = English,
        EN_lang = English,
        TH = Thai,
        THAI = Thai,
        TH_lang = Thai,
        kThai = Thai,
        SW = Thai,
    }

    /// <summary>
    /// OEM build of the program (kStruct.OEMid). DEFAULT is 0; an OEM build above 0 lists only its
    /// own model ID (frmGroupManage).
    /// </summary>
    public enum OEMname : ushort
    {
        DEFAULT = 0,
        Assassin,
        SOLLAZA,
        MIROVIA,
        NORRERA,
        PHANTOM,
        Phantom = PHANTOM,
        phantom2device,
        VA,
        LANREVO,
        VELNORIA,
        VELVELIN,
        MXP,
        RALRAREX,
        BrareRen,
    }

    /// <summary>
    /// Account level compared with the user_type of the logged-in user. PROGRAMER is level 4,
    /// the level that also opens the preset manager.
    /// </summary>
    public enum kClient : byte
    {
        PROGRAMER = 4,
    }

    /// <summary>
    /// Band index of a channel's EQ as XoverFilter.xOverType holds it: 8 the high-pass, 9 the
    /// low-pass (frmXover passes 8 and 9 with the crossover commands; XoverView's xovType).
    /// </summary>
    public enum EQ_Index : byte
    {
        HPF = 8,
        LPF = 9,
    }

    /// <summary>
    /// Details asked from a device after the handshake. The value is the index into
    /// DSP_Detail_State (connDSP and DSPreciver use the same numbers), and the number of names is
    /// the length of that scan, so no name may be added without a slot.
    /// </summary>
    public enum kDetail : byte
    {
        NON_DETAIL = 0,
        PORT_ID = 1,
        NAME = 2,
        PanelEQ = 3,
        SCENE = 4,
        GPI = 5,
        GPO = 6,
        OFF_TIMER = 7,
        BLE = 8,
        POWER = 9,
        WIFI_LIST = 10,
        MEMORY = 11,
        WIFI_CONFIG = 12,
        PRESET = 13,
        CONTROLLIST = 14,
    }

    /// <summary>
    /// Work set on TaskDSP; NON_TYPE means no work.
    /// </summary>
    public enum WorkType : byte
    {
        NON_TYPE = 0,
        SearchDevice,
        NETWORK,
        LoadScene,
        SceneLoad = LoadScene,
        RecivePKT,
        StartBootMODE,
        Firmware,
        FirmwareRES,
        FirmwareComplete,
        UpdateFirmware,
    }

    /// <summary>
    /// Section types of the HPF/LPF drawing (EQfftCalculate.PeakShlv). The numbers are the PeakShlv
    /// cases: 0x01 peak, 0x04 second-order lowpass with Q 0.707, 0x0A unity section, 0x0B/0x0E
    /// first-order low/high pass with a coefficient, 0x0C/0x0F second-order low/high pass with one
    /// coefficient, 0x0D/0x10 the same with two coefficients (Bessel rows).
    /// </summary>
    public enum HLPassType : int
    {
        FILT_PEAK = 0x01,
        FILT_CRITICAL_LOWPASS = 0x04,
        FILT_LOWPASS = 0x0A,
        FILT_LOWSHELF = 0x0B,
        FILT_BANDPASS = 0x0C,
        FILT_BANDPASS_POLY = 0x0D,
        FILT_HIGHSHELF = 0x0E,
        FILT_NOTCH = 0x0F,
        FILT_NOTCH_POLY = 0x10,
    }

    public enum BlinkState : byte
    {
        None = 0,
        High,
        Low,
    }

    /// <summary>
    /// Dynamics type byte of a limiter block (Limiter_EXP_DATA.type).
    /// </summary>
    public enum DynamicsType : byte
    {
        Limiter = 0,
        Limter = Limiter,
        LimiterA,
        Sectom,
        NoiseGate0dB,
    }

    public enum HAType : byte
    {
        NON_TYPE = 0,
        SOURCE_SELECT,
        AMP_MODE,
        STEREO_LINK,
    }

    /// <summary>
    /// EQ parameter to step or update. Q is 0: EQbandDSP.INC/DEC take case 0 as the Q step.
    /// </summary>
    public enum EQcmdType : byte
    {
        Q = 0,
        Freq,
        Gain,
        FilterType,
        Bypass,
        // XoverFilter steps its frequency by hand (arrow keys, wheel) under this name.
        MANUAL = Freq,
    }

    /// <summary>
    /// Busy state of a device (tag_Device.Busy); 0 is not busy.
    /// </summary>
    public enum EbusyType : byte
    {
        NON_BUSY = 0,
        TaskDetail,
        SceneLoad,
        SceneSave,
        SearchWifiAP,
        FirmwareUpdate,
    }

    /// <summary>
    /// Window applied to the FIR taps (FirFilterEngine).
    /// </summary>
    public enum WindowType : byte
    {
        Rectangular = 0,
        Hamming,
        Hann,
        Blackman,
        Nuttall,
        Kaiser,
    }

    /// <summary>
    /// HPF/LPF family of the FIR designer. The first three follow the combo order in frmfir
    /// (Butterworth, Linkwitz-Riley, Bessel).
    /// </summary>
    public enum FilterType : byte
    {
        Butterworth = 0,
        LinkwitzRiley,
        Bessel,
        NoFilter,
    }

    /// <summary>
    /// HPF and LPF of the FIR designer. A frequency without a value, or NoFilter, leaves that filter
    /// out. Slope is in dB per octave (6 per order).
    /// </summary>
    public class FilterSettings
    {
        public int? HpfFreq { get; set; }
        public int HpfSlope { get; set; }
        public FilterType HpfType { get; set; }
        public int? LpfFreq { get; set; }
        public int LpfSlope { get; set; }
        public FilterType LpfType { get; set; }
    }

    public enum NameType : byte
    {
        INPUT_NAME = 0,
        OUTPUT_NAME,
        PRESET_NAME,
    }

    /// <summary>
    /// Digital port of a model. Numbered like DataStruct.PortType, with NON_TYPE in the place of
    /// ANALOG (no digital port).
    /// </summary>
    public enum DigitalPortType : byte
    {
        NON_TYPE = 0,
        DANTE = 1,
        Dante = DANTE,
        AES_EBU = 2,
        AES67 = 3,
        Bluetooth = 4,
    }

    /// <summary>
    /// Unit a delay is shown in (TConvert.DelayConverter).
    /// </summary>
    public enum DelayType : byte
    {
        Delay_mSec = 0,
        Delay_Meter,
        Delay_Feat,
        // the same three units under the names the 002 delay controls use
        Time = Delay_mSec, Meters = Delay_Meter, Feet = Delay_Feat,
        ms = Delay_mSec, m = Delay_Meter, f = Delay_Feat,
        MS = Delay_mSec, M = Delay_Meter, FE = Delay_Feat,
    }

    /// <summary>
    /// Opened with using static by the EQ band knob; it has no members of its own.
    /// </summary>
    public static class GeneralFunc
    {
    }

    /// <summary>
    /// Opened with using static by the high-pass control; it has no members of its own.
    /// </summary>
    public static class ManageStackData
    {
    }

    /// <summary>
    /// Opened with using static by the SAM device editor; it has no members of its own.
    /// </summary>
    public static class ManageFile
    {
    }

    public partial class kStruct
    {
        /// <summary>
        /// Gain models; DSPdata.manageGainLib fills it and GetGainParam searches it.
        /// </summary>
        public static tag_Gain_Param[] GainModelLIB = new tag_Gain_Param[0];
    }
}

namespace SyvoRio.lib.Helpers
{
    /// <summary>
    /// Opened with using static by frmEQ; it has no members of its own.
    /// </summary>
    public static class EuMath
    {
    }
}

namespace SyvoRio.lib.smaart
{
    /// <summary>
    /// Data context of frmSmaartConnect; the window binds nothing to it.
    /// </summary>
    public class SmaartViewModel
    {
    }
}

namespace SyvoRio.lib.ComDevice
{
    /// <summary>
    /// Gives the namespace that subFrmEQ imports a type, so the import resolves from the assembly.
    /// </summary>
    internal static class ComDeviceSpace
    {
    }
}

namespace SyvoRio.lib.ViewModels
{
    /// <summary>
    /// Routing state, numbered like DataStruct.kUNROUNTING / kROUNTING.
    /// </summary>
    public enum kROUNTING : byte
    {
        UNROUNTING = 0,
        ROUNTING = 1,
    }
}
