using System;

namespace SyvoRio.lib
{
    public partial class kStruct
    {
        /// <summary>
        /// Side of a module header. The value rides in packets as a byte (type_data[0] = (byte)hdr.IOside).
        /// INPUT is 0 (values[(int)IOside.INPUT] = (short)IOside.INPUT, then values[1]), the port sides are
        /// 12..15 (SendCurrentPort builds them as (IOside)12..15), SET_ACTIVE is 128 (a PC edit marker).
        /// </summary>
        public enum IOside : byte
        {
            INPUT = 0,
            OUTPUT = 1,
            EQH,
            EQHin,
            EQ_TONE,
            AUXin,
            BTin,
            INSERT_PORT_INPUT,
            INSERT_PORT_OUTPUT,
            dspPORT_OUTPUT,
            CLASSIC,
            NEW_STYLE,
            PORT_ANA_INPUT = 12,
            PORT_ANA_OUTPUT = 13,
            PORT_DIGITAL_INPUT = 14,
            PORT_DIGITAL_OUTPUT = 15,
            NON_SIDE,
            SELECT,
            SET_ACTIVE = 128,

            // same sides under other names
            DSP_INPUT = INPUT,
            INPORT = PORT_ANA_INPUT,
            OUTPORT = PORT_ANA_OUTPUT,
            INDANTE = PORT_DIGITAL_INPUT,
            OUTDANTE = PORT_DIGITAL_OUTPUT,
            DANTEinput = PORT_DIGITAL_INPUT,
            DANTEoutput = PORT_DIGITAL_OUTPUT,
            Input = INPUT,
            input = INPUT,
            kInput = INPUT,
            MicSide = INPUT,
            Output = OUTPUT,
            output = OUTPUT,
            SpeakerSide = OUTPUT,
            out_iotype = OUTPUT,
            INPUTEQH = EQHin,
            OUTPUTEQH = EQH,
            H3 = AUXin,
            H5 = BTin,

            BLOCK = 18,
            PANELEQ,
            PanelEQ = PANELEQ,
            CHANNEL,
            DSP,
            GAIN,
            InputGain,
            OutputGain,
            PhantomPower,
            PINPUT,
            POUTPUT,
            PRESET,
            FromLeft,
            FromRight,
            LEFT,
            RIGHT,
            LINEOUT,
            MASTER,
            NONE,
        }

        /// <summary>
        /// Compared with a header's IOside (modData.IOside == kStruct.IO_Edge.EDGE_INPUT).
        /// </summary>
        public static class IO_Edge
        {
            public const IOside EDGE_INPUT = IOside.INPUT;
        }

        /// <summary>
        /// Stored as a byte: 0 BYPASS, 1 UNBYPASS; FLIP (2) asks for a toggle (FIR_SEND(modData, (kBYPASS)(byte)2)).
        /// </summary>
        public enum kBYPASS : byte
        {
            BYPASS = 0,
            UNBYPASS = 1,
            FLIP = 2,

            MULT = UNBYPASS,
            EQ_BYPASS = BYPASS,
            EQ_ON = UNBYPASS,
            OFF = BYPASS,
            ON = UNBYPASS,
            Bypass = BYPASS,
            bypass = BYPASS,
            on = BYPASS,
            play = UNBYPASS,
            TOGGLE = FLIP,
            TOGLE = FLIP,
            REVERSE = FLIP,
            FlipOnly = FLIP,
            SeriesStart = FLIP,
        }

        /// <summary>
        /// Stored as a byte: 0 MUTE, 1 UNMUTE (a stored Mute of 0 reads as MUTE); FLIP (2) asks for a toggle.
        /// </summary>
        public enum kMUTE : byte
        {
            MUTE = 0,
            UNMUTE = 1,
            FLIP = 2,

            ON_MUTE = MUTE,
            MUTE_ON = MUTE,
            enable = MUTE,
            MUTE_OFF = UNMUTE,
            OFF = UNMUTE,
            _Off = UNMUTE,
            Unmute = UNMUTE,
            FALSE = UNMUTE,
            INVERT = FLIP,
            CHANGE = FLIP,
            Change = FLIP,
            TOGGLE = FLIP,
            Toggle = FLIP,
        }

        /// <summary>
        /// Stored as a byte: 0 NORMAL (DataStruct.kINPHASE); FLIP (2) asks for a toggle.
        /// </summary>
        public enum kPHASE : byte
        {
            NORMAL = 0,
            FLIP = 2,

            NOR = NORMAL,
            Normal = NORMAL,
            CHANGE = FLIP,
            Change = FLIP,
            Toggle = FLIP,
        }

        /// <summary>
        /// Stored as a byte: 0 off, 1 on; FLIP (2) asks for a toggle (FLIP turns 1 into 0, else into 1).
        /// </summary>
        public enum kPHANTOM : byte
        {
            OFF_PHANTOM = 0,
            ON_PHANTOM = 1,
            FLIP = 2,

            OFF = OFF_PHANTOM,
            ON = ON_PHANTOM,
            CHANGE = FLIP,
        }

        /// <summary>
        /// Device (and PC work) state, compared as a byte: 0 is unknown (PowerCore: &gt; UN_KNOW);
        /// a connect reply connects DIS_CONNETC or 0, and the alive tick pings modes up to BOOT_MODE
        /// and handshakes those above, so DIS_CONNETC is 1 and BOOT_MODE 2 (handshake reply:
        /// dev_Mode &gt; 1 checks the serial, else the device is searched again).
        /// </summary>
        public enum DEV_MODE : byte
        {
            UN_KNOW = 0,
            DIS_CONNETC = 1,
            BOOT_MODE = 2,
            CONNECTED,
            LOCKED,
            NOT_REGIST,
            REBOOT,
            UPDATETING,
            STANDBY,

            BOOT = BOOT_MODE,
            DEV_MODE_BOOTLOADER = BOOT_MODE,
            ONLINE = CONNECTED,
            DEV_MODE_ONLINE = CONNECTED,
            NORMAL = CONNECTED,
            Run = CONNECTED,
            ENABLE = CONNECTED,
            LOCK = LOCKED,
            DEV_LOCK = LOCKED,
            NOT_REGIS = NOT_REGIST,
            DEV_MODE_REBOOT = REBOOT,
            IN_UPDATE = UPDATETING,
            DEV_MODE_UPDATE = UPDATETING,
            PGMUpdateOTA = UPDATETING,
            OFFLINE = DIS_CONNETC,
            DEV_MODE_OFFLINE = DIS_CONNETC,
        }

        public enum PC_MODE
        {
            UN_KNOW = 0,
            MASTER,
            SLAVE,

            off = UN_KNOW,
            ADMIN = MASTER,
        }

        /// <summary>
        /// EQ and crossover parameter selector. HPF_ON .. LPF_FREQ must stay one unbroken run
        /// (ChannelGEQ: cmd &gt;= HPF_ON &amp;&amp; cmd &lt;= LPF_FREQ).
        /// </summary>
        public enum EQ_CMD
        {
            NON_CMD = 0,
            FREQ,
            GAIN,
            Q,
            TYPE,
            BAND_BYPASS,
            MASTER_BYPASS,
            MASTER_BYPASS_FLIP,
            RESET,
            bypass,
            HP_BYPASS,
            HP_TYPE,
            HPF_SLOPE,
            HP_FREQ,
            LP_BYPASS,
            LP_TYPE,
            LPF_SLOPE,
            LP_FREQ,

            // same commands under other names
            EQ_FREQ = FREQ,
            EQ_CMD_FREQ = FREQ,
            EQ_B_FREQ = FREQ,
            Freq = FREQ,
            param_f = FREQ,
            EQ_GAIN = GAIN,
            EQ_CMD_GAIN = GAIN,
            EQ_B_GAIN = GAIN,
            Gain = GAIN,
            param_g = GAIN,
            EQ_Q = Q,
            EQ_CMD_Q = Q,
            EQ_B_Q = Q,
            param_q = Q,
            EQ_TYPE = TYPE,
            EQ_CMD_TYPE = TYPE,
            BYPASS = BAND_BYPASS,
            EQ_CMD_BYPASS = BAND_BYPASS,
            EQ_CMD_MASTER = MASTER_BYPASS,
            EQ_B_CLEAR_DATA = RESET,
            HPF_ON = HP_BYPASS,
            HPF_BYPASS = HP_BYPASS,
            HPFbypass = HP_BYPASS,
            XOVER_HPF_BYPASS = HP_BYPASS,
            EQ_XOVER_HPF_BYPASS = HP_BYPASS,
            XOVERHP_ON_OFF = HP_BYPASS,
            HPF_TYPE = HP_TYPE,
            XOVER_HPF_TYPE = HP_TYPE,
            EQ_XOVER_HPF_TYPE = HP_TYPE,
            HPFslop = HPF_SLOPE,
            XOVER_HPF_SLOPE = HPF_SLOPE,
            HPF_FREQ = HP_FREQ,
            HPFfreq = HP_FREQ,
            XOVER_HPF_FREQ = HP_FREQ,
            EQ_XOVER_HPF = HP_FREQ,
            LPF_BYPASS = LP_BYPASS,
            LPFbypass = LP_BYPASS,
            XOVER_LPF_BYPASS = LP_BYPASS,
            EQ_XOVER_LPF_BYPASS = LP_BYPASS,
            XOVERLP_ON_OFF = LP_BYPASS,
            LPF_TYPE = LP_TYPE,
            XOVER_LPF_TYPE = LP_TYPE,
            EQ_XOVER_LPF_TYPE = LP_TYPE,
            LPFslop = LPF_SLOPE,
            XOVER_LPF_SLOPE = LPF_SLOPE,
            LPF_FREQ = LP_FREQ,
            LPFfreq = LP_FREQ,
            XOVER_LPF_FREQ = LP_FREQ,
            EQ_XOVER_LPF = LP_FREQ,

            ALL = 18,
            EQ_ALL = ALL,
            eqall = ALL,
            All_FREQ,
            UPDATEpara,
            EQ_CMD_UPDATE = UPDATEpara,
            EQ_CMD_PARAMETRIC,
            EQ_CMD_HPF,
            EQ_CMD_LPF,
            HPF,
            LPF,
            Q_INDEX,
            FFTUpdate,
            Load,
            Save,
            DEALLOCATE,
            Undef,
            LINK_CH,
            XOVER_EDIT,
            XOVER_HIGH,
            XOVER_LOW,
            XOVER_HP_EDIT,
            XOVER_HP_HIGH,
            XOVER_HP_LOW,
            OP_LSEnableL,
            // HightPassFilter's names for the high-pass frequency and bypass commands.
            OP_HighPassL = HP_FREQ,
            OP_LSBPassL = HP_BYPASS,
        }

        /// <summary>
        /// Limiter parameter selector. The older RMS_/PEAK_/LIMITER_ parameters sit below BYPASS
        /// (LIMITER_SEND: param &lt; BYPASS); BYPASS and up go out as ID_DYNAMICS.
        /// </summary>
        public enum Limiter_Param_Type
        {
            RMS_Bypass = 0,
            RMS_Bypass_Thru,
            RMS_ThreshHold,
            RMS_TC,
            RMS_Decay,
            PEAK_Bypass,
            PEAK_Bypass_Thru,
            PEAK_ThreshHold,
            PEAK_Hold,
            PEAK_Decay,
            LIMITER_Bypass,
            LIMITER_Bypass_Thru,
            BYPASS,
            THRESHOLD,
            RATIO,
            ATTACK,
            HOLD,
            RELEASE,
            KNEE,
            TYPE,

            // same parameters under other names
            RMS_BYPASS = RMS_Bypass,
            RMS_TH = RMS_ThreshHold,
            RMS_DC = RMS_Decay,
            PEAK_BYPASS = PEAK_Bypass,
            PEAK_TH = PEAK_ThreshHold,
            PEAK_THRESH = PEAK_ThreshHold,
            peak_thresh = PEAK_ThreshHold,
            PEAK_HOLD = PEAK_Hold,
            peak_hold = PEAK_Hold,
            PEAK_DECAY = PEAK_Decay,
            peak_decay = PEAK_Decay,
            ByPass = BYPASS,
            bypass = BYPASS,
            Threshold = THRESHOLD,
            threshold = THRESHOLD,
            Ratio = RATIO,
            Attack = ATTACK,
            Hold = HOLD,
            Release = RELEASE,
            Knee = KNEE,
            Mode = TYPE,

            RMS_RC = 20,
            Decay,
            TC,
            PEAK,
            PEAK_ONOFF,
            peak_toggle,
            OnOff,
            switchs,
            chlimit_info,
            ALL,
            AllPara,
        }

        public enum MODULE_TYPE
        {
            NONE = 0,
            CHANNEL_MODULE,
            GAIN,
            DELAY,
            EQ,
            GEQ,
            HPF,
            LPF,
            LINK,
            PEAK_LIMIT,
            RMS_LIMIT,

            MUTE,
            PHASE,
            MATRIX,
            INPUT,
            OUTPUT,
            LIMITER,
            LIMITER_ONOFF,
            ACTIVATE,
            ALL,
            ATTNAPAN,
            BATTERY,
            BLOCKview,
            BYPASS_EQ,
            CHMixSEL,
            CH_NAME,
            CLOSE,
            CrossOver,
            DELAY_BLOCK,
            DELAY_BT_CTRL,
            DEVICE,
            DEVICE_HD,
            DEVICE_SETTING,
            DEV_RES,
            DLYBACK,
            DNET,
            EQ3_MULTIL,
            EQ_2_MUTIPLY_BYPASS,
            EQ_LINK,
            EQ_MASTER_BYPASS,
            EQ_Master,
            EQaudio,
            FILTER,
            FIRMWAREpgmUPDATE,
            FIR_2_MUTIPLY_BYPASS,
            FIR_OUT,
            FIRfilter,
            FIXED_ON,
            GATEcomp,
            GROUPgPORT,
            H3,
            H3PHASE,
            H5,
            H5PHASE,
            HEADAMP_GAIN,
            HEADAMP_MUTE,
            HEADAMP_NAME,
            HEADAMP_PHASE,
            HEADER,
            INPUT_GAIN,
            INPUT_NODE,
            INPUT_PORT,
            INPUT_ROW,
            IR,
            LIRMIT,
            MADI,
            MIX,
            MODULE_CLOSE_WINDOW,
            MODULE_EDIDT_WINDOW,
            MODULE_NULL,
            MONO,
            NewSceneUpdateMatrix,
            OUTPUT_GAIN,
            OUTPUT_NODE,
            OUTPUT_PORT,
            OUTPUT_ROW,
            PORT,
            PORTLINE,
            PRESET,
            PresetOutline,
            RESET_ALL,
            RESTART,
            ROUTE,
            SOFT_LINK_RX,
            SPstudio,
            SYSTEM,
            StereoLink,
            TABS_NAV,
            THEME,
            THEME_CHANGE,
            Trim,
            UPDATE_ALL,
            ViewPUTSHOW,
            XOVER,
            XOVER_HP,
            XO_TYPE,
            XVR_FREQ,
            __TYPE_DISPATCH_OFF_LINE,
            kGain,
            preset,
            presetfile,

            // The names MainWindow.CMDtools switches on, for the modules the panels raise.
            EQ_PARA = EQ,
            EQ_Band = EQ,
            GEQ_PARA = GEQ,
            DeviceSelect = HEADER,
            DeviceTYPE = DEVICE_SETTING,
            DeviceBundle = PRESET,

            // The names the editors wait for, for the modules kStruct.ModuleTypeConverter returns.
            ALLDATA = ALL,
            ALL_DATA = ALL,
            __NONE = ALL,
            __PRESET = PresetOutline,
            __TYPE_EQ = EQ,
            GAIN_L = GAIN,
            MUTE_L = MUTE,
            PHASE_L = PHASE,
            LINK_CH = LINK,
            RELINK = LINK,
            DLYDATA = DELAY,
            GRAPHIC_EQ_DATA = GEQ,
            OUTPUT_XHP = HPF,
            OUTPUT_XLP = LPF,
            PEAK_LIMITER = PEAK_LIMIT,
            BYPASS_FIR = FIRfilter,
            FIR_MASTER_BYPASS = FIRfilter,
            NAMEDATA = CH_NAME,
        }

        /// <summary>
        /// Control reply to show. NON_RES (0) and NONE mean nothing is pending.
        /// </summary>
        public enum Ctr_Responce
        {
            NON_RES = 0,
            NONE = NON_RES,
            UPDATE_CTR,
            UPDATE_GRD_DEVICE_DATA,
            UPDATE_GRD_GROUP,
            UPDATE_REGISTER_TABLE,
            EditGroup,
            METER_STATUS,
            PANEL_BRIGHT,
            PRESET_NAME_RES,
            GET_DEV_1_REQ,
            GET_DEV_2_REQ,
            INPUT_CHANNEL_NAME,
            INPUT_SOURCE,
            INPUT_MUTE,
            INPUT_PHASE,
            INPUT_LINK,
            INPUT_DELAY,
            INPUT_DELAY_BYPASS,
            INPUT_EQ,
            INPUT_EQ_BYPASS,
            INPUT_EQ_TONE,
            INPUT_GEQ,
            INPUT_GEQ_BYPASS,
            INPUT_AUX_GAIN,
            INPUT_AUX_MUTE,
            INPUT_AUX_POL,
            INPUT_BT_GAIN,
            INPUT_BT_MUTE,
            INPUT_BT_POL,
            OUTPUT_CHANNEL_NAME,
            OUTPUT_GAIN,
            OUTPUT_MUTE,
            OUTPUT_PHASE,
            OUTPUT_LINK,
            OUTPUT_DELAY,
            OUTPUT_DELAY_BYPASS,
            OUTPUT_EQ,
            OUTPUT_EQ_BYPASS,
            OUTPUT_GEQ,
            XOVER_HPF,
            XOVER_LPF,
            LIMITER_PEAK,
            LIMITER_RMS,
            LIMITER_BYPASS,
            FIR_BYPASS,
            FIR_LOADED,
            MATRIX,
            PORT_ANALOG_INPUT,
            PORT_ANALOG_OUTPUT,
            PORT_DANTE_INPUT,
            PORT_DANTE_OUTPUT,

            BACKUP_FOR_RESTORE,
            CH_NAME,
            CH_NAME_OUT,
            DEVICE_CREATED,
            DEVICE_NAME,
            DEVICE_NAME_OUT,
            DEVICE_STATUS,
            DEVICE_STATUS_CONTENT,
            DSP_DATA_SUCCESS,
            DSP_PGMupdateFail,
            DSP_UPDATE_INPUT_ROW,
            DSP_UPDATE_MODEL_ID_SUCCESS,
            DSP_UPDATE_OUTPUT_ROW,
            DeviceFound_Searchip,
            GROUP_DEVICE_ENABLE,
            NewDevice,
            REFRESH_NEW_DEVICE,
            RESPONCE_PANELEQ,
            UPDATE_PANELEQ,
            UPDATE_Success,
        }

        /// <summary>
        /// Device-level reply to show. NONres (0) and NONE mean nothing is pending.
        /// </summary>
        public enum DSP_Responce
        {
            NONres = 0,
            NONE = NONres,
            SCENE_RELOAD,
            SCENE_SAVE_SUCCESS,
            BACKUP_SUCCESS,
            FACTORY_RESET_RES,
            FIRMWARE_SEND_PKT,
            FIRMWARE_UPDATE_SUCCESS,
            FIRMWARE_UPDATE_FALSE,
            FIR_SEND_PKT,
            WIFI_LIST_RES,
            WIFI_LIST_SUCCESS,

            BootModeFail,
            BootModeOK,
            INVAILD_Firmware,
            LOAD_SCENE_FILE,
            PasswordOK,
            REStore_BACKUP,
            SCENE_Load,
            UPDATE,
        }

        /// <summary>
        /// Reply from another PC. NON_RES (0) and NONE mean nothing is pending.
        /// </summary>
        public enum PC_Responce
        {
            NON_RES = 0,
            NONE = NON_RES,
            ADD_PC_DATA,
            DSP_DISPLAY,
            GROUP_DISPLAY,
            LOAD_GROUP_SUCCESS,
            PC_GRID_UPDATE_DATA,

            DEVICEcount,
            GROUP_DELETED,
            GROUP_LINK_DSP,
            RECIVE_SCENE_COMPLETE,
            SEND_GROUP_DATA,
            UPDATE_DEVICE_STATUS,
            UPDATE_GROUP,
            UPDATE_PC_DATA,
        }

        /// <summary>
        /// Form-level reply to show. NON_RES (0) and NONE mean nothing is pending.
        /// </summary>
        public enum Frm_Responce
        {
            NON_RES = 0,
            NONE = NON_RES,
            UPDATE_FRM_METER,
            UPDATE_GRD_GROUP,
            UPDATE_USER_DATA,

            CURRENT_DATA,
            U_DEVICE,
            U_device_all,
            User_Login,
            User_Logout,
            U_GROUP = UPDATE_GRD_GROUP,
        }

        /// <summary>
        /// Device family; read as a byte from the model table (DeviceTYPE = (Device_TYPE)byte.Parse(b[32])).
        /// </summary>
        public enum Device_TYPE : byte
        {
            NONE = 0,
            DSP_XOVER,
            DS_SERIES,
            DSPICO_RACK,
            DSPICO_AMP,
            BLUE_ART,
            SA_MIX,
            POWER_CORE,

            PICORACK_AMPRACK,
            PICORACK_AudioIF,
            PICORACK_BLUEART = BLUE_ART,
            PICORACK_CAP = 11,
            PICORACK_DANTE,
            PICORACK_HDMI,
            PICORACK_MIC,
            PICORACK_NOIT,
            DP242,
            DP302,
            DP482,
            HBE,
            IP300,
            MCA,
            PROCESSING_UNIT,
            SFOD,
            TRP,
            VBRICK4MD = BLUE_ART,
            ireless_system = 26,
            rN650A_REF,
            transducer,
        }

        /// <summary>
        /// Device sub-family; read as a byte from the model table (b[72]).
        /// </summary>
        public enum Device_TYPE_sub : byte
        {
            NONE = 0,
            ProDevice,
            Dprocessor,

            BlueArtPRO = ProDevice,
        }

        /// <summary>
        /// MCU of a model; read as a byte from the model table (b[33]). No caller names a value.
        /// </summary>
        public enum Device_MCU_TYPE : byte
        {
        }

        /// <summary>
        /// Read as a byte from the model table (b[70]).
        /// </summary>
        public enum SceneLoad_TYPE : byte
        {
            ChannelData,
        }

        /// <summary>
        /// Insert slot of a sub-model port; read as a byte from the sub-model table (b[22]..b[25]).
        /// </summary>
        public enum Plugin_Insert_TYPE : byte
        {
            PEQ4,
            PEQ8,
            GEQ15,
            GEQ31,
        }

        /// <summary>
        /// Limiter format of a model side; read as a byte from the model table (b[16]..b[19]).
        /// </summary>
        public enum LimiterFormat : byte
        {
            NON_LIMIT = 0,
            ADAU1452_LIMIT,
            AMP_LIMIT,
            DSP_LIMIT,

            NOLIM = NON_LIMIT,
            NEW_FORMAT,
            Exp,
            Old,
            Programable,
            Type1,
            Type3,
        }

        /// <summary>
        /// Software flavour; its name (ToString) is posted to the server.
        /// </summary>
        public enum SoftwareType
        {
            DSP,
            DSPICO,
            DigitDspX,
            Factory,
            DSMobile_Androaid,
            DSMobile_iOS,
            OEM,
        }

        public enum Language
        {
            eng,
            ch,
            Thai = ch,
        }

        public enum Interface_Type
        {
            NonType = 0,
            LAN,
            Wlan,
            GbLAN,
            Loopback,
            Tunnel,

            Wireless = Wlan,
            GbpsLAN = GbLAN,
            Gbps_LAN = GbLAN,
        }

        public enum InputMode
        {
            Stereo,
            Parallel,
            Bridge,
        }

        public enum GROUP_STATUS
        {
            DELETED = 0,
            ACTIVE,
            GROUP_PAIR,

            READY = ACTIVE,
            enable = ACTIVE,
            GP_USED = ACTIVE,
        }

        public enum DataFileType
        {
            NON_TYPE = 0,
            CHANNEL_DATA,
            DEVICE_PRESET_DATA,
        }

        public enum ProcessState
        {
            Idle = 0,
            Start,
            Working,
            Waiting,
            Finish,
            Error,

            Completed = Finish,
        }

        /// <summary>
        /// Address mode of a device: 0 static, 1 DHCP (frmDeviceManage: STATIC_IP //0, DHCP_IP //1).
        /// </summary>
        public enum kIP_STATE : byte
        {
            STATIC = 0,
            STATIC_IP = STATIC,
            IP_STATIC = STATIC,
            DHCP_IP = 1,
            IP_DHCP = DHCP_IP,
        }

        /// <summary>
        /// Account kind; read from the server reply as a byte (user_type = (USER_TYPE)(byte)int.Parse(a[4])).
        /// </summary>
        public enum USER_TYPE : byte
        {
            NON_AUTH = 0,
            BASIC,
            BASIC_LOGIN,
            DEALER,
            MANUFACTURER,
            FULLACTIVATE,
            PanelEQASSETS,
        }

        public enum TableType
        {
            Device,
            Group,
            PC,
            Header,
            Control,
            SettingHeader,
            SettingTable,

            DeviceTable = Device,
            GroupTable = Group,
        }

        public enum RECIVE_DATA
        {
            PARAM_NAME,
            PARAM_NAME_NEW,
            M1,
        }
    }
}
