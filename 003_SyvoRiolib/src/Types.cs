using System;

namespace SyvoRio.lib
{
    /// <summary>
    /// Common state values. Several names share one value where different callers read the same
    /// field by different names (WifiEnable, OTA_Update, PanelEQenable, Preset_status/Visible).
    /// Disable/Enable are the bytes the device and the server send (0 = off, 1 = on).
    /// </summary>
    public enum kSTATE : byte
    {
        Disable = 0,
        Enable = 1,
        disable = Disable,
        enable = Enable,
        NOT_READY = Disable,
        READY = Enable,
        HIDDEN = Disable,
        VISIBLE = Enable,
        NONE = 2,
        Wait,
        Send,
        Success,
        Fail,
        Standby,
        Ready,
        FINISH,
        Request,
        Response,
        Loading,
        Pending,
        Not_Use,
        Updateing,
        BootMode,
        UNKNOWN,
        UNKNOW,
        ERROR,
        CTrue,
        CFalse,
        Model_not_match,
        File_Size_not_match,
        OLD_FIRMWARE,
        INVAILD_FIRMWARE_MAC,
        // compared with the byte peak_limit.bypass
        bypass_ON = DataStruct.oBYPASS,
        bypass_OFF = DataStruct.oUNBYPASS,
        // the file loads (DSPdata.setChannelData/setDeviceData) answer Success/Fail; their
        // callers read the answer as VAILD_DATA/INVAILD_DATA
        VAILD_DATA = Success,
        INVAILD_DATA = Fail,
    }

    /// <summary>
    /// PC to PC message types. Values above 100 are requests (PCserverSide.PCdataListen),
    /// the others are replies (ConnPC.PCdataReciver). An ACK/RESPONSE name is the reply the
    /// receiving side reads under its RES name.
    /// </summary>
    public enum PCmsgTYPE : byte
    {
        MSG_PC_SEARCH_RES = 1,
        MSG_PC_ALIVE_RES,
        MSG_PC_MASTER_SET,
        MSG_PC_DEVICE_PARAM_CTRL_RES,
        MSG_PC_DEVICE_PARAM_CTRL_REQ,
        MSG_PC_GET_DEVICE_DATA_RES,
        MSG_PC_GET_PARAM_DATA_RES,
        MSG_PC_GET_DEVICE_NAME_RES,
        MSG_PC_MAC_RES,
        MSG_PC_GROUP_REQ,
        MSG_PC_GROUP_RES,
        MSG_PC_GROUP_RDY,
        MSG_PC_DEVICE_RES,
        MSG_PC_DEVICE_RDY,
        MSG_PC_CURRENT_SCENE_REQ,
        MSG_PC_CURRENT_SCENE_RES,
        MSG_PC_CURRENT_SCENE_RDY,
        MSG_PC_FIR_RES,
        MSG_PC_FIR_ARRAY_RES,
        MSG_PC_SEARCH_ACK = MSG_PC_SEARCH_RES,
        MSG_PC_SEARCH_ACK_MASTERSET = MSG_PC_MASTER_SET,
        MSG_PC_MASTER_ACK = MSG_PC_MASTER_SET,
        MSG_PC_ALIVE_ACK = MSG_PC_ALIVE_RES,
        MSG_DSP_IP_SEARCH_RESPONSE = MSG_PC_GET_DEVICE_DATA_RES,
        MSG_PC_DEVICE_USERDATA_RESPONSE = MSG_PC_GET_PARAM_DATA_RES,
        MSG_PC_DEVICE_PRESET_NAME_RESPONSE = MSG_PC_GET_DEVICE_NAME_RES,

        MSG_PC_SEARCH_REQ = 101,
        MSG_PC_ALIVE_REQ,
        MSG_PC_MASTER_REQ,
        MSG_PC_GET_DEVICE_DATA_REQ,
        MSG_PC_GET_PARAM_DATA_REQ,
        MSG_PC_GET_DEVICE_NAME_REQ,
        MSG_PC_RECIVE_DEVICE_MESSAGE_REQ,
        MSG_PC_DEVICE_LEVEL_REQ,
        MSG_PC_DEVICE_REQ = MSG_PC_GET_DEVICE_DATA_REQ,
        MSG_PC_DEVICE_MSG_REQ = MSG_PC_RECIVE_DEVICE_MESSAGE_REQ,
    }

    /// <summary>
    /// Sent as the 4th value of a limiter command; in a dynamics reply val[3] == 0 is the RMS block.
    /// </summary>
    public enum LimiterType : byte
    {
        RMS = 0,
        PEAK = 1,
        amplifier = 2,
        rms = RMS,
        LIM_RMS = RMS,
        LIMIT_RMS = RMS,
        LIMITER_RMS = RMS,
        peak = PEAK,
        Peak = PEAK,
        LIM_PEAK = PEAK,
        LIMIT_PEAK = PEAK,
        LIMITER_PEAK = PEAK,
    }

    public enum Limiter_CMD : byte
    {
        BYPASS,
        THRESHOLD,
        ATTACK,
        HOLD,
        RELEASE,
        KNEE,
        peakThresh,
        ALL,
    }

    /// <summary>
    /// Scene load steps. A receive name has the value of the step that asked for it, so
    /// DSPdevice.ReciveScene finds the step.
    /// </summary>
    public enum ParamType : byte
    {
        NON_TYPE = 0,
        OriginalStyle,
        DSP_INPUT_DATA,
        DSP_OUTPUT_DATA,
        GEQ_INPUT_DATA,
        GEQ_OUTPUT_DATA,
        INPUT_DYNAMIC_RMS,
        OUTPUT_DYNAMIC_RMS,
        INPUT_DYNAMIC_PEAK,
        OUTPUT_DYNAMIC_PEAK,
        PORT_ANALOG_INPUT_DATA,
        PORT_ANALOG_OUTPUT_DATA,
        PORT_DANTE_INPUT_DATA,
        PORT_DANTE_OUTPUT_DATA,
        FIR_INPUT_DATA,
        FIR_OUTPUT_DATA,
        PORT_INPUT_INSERT,
        ALL_CHANNEL_DATA,
        INPUT_NEW = DSP_INPUT_DATA,
        OUTPUT_NEW = DSP_OUTPUT_DATA,
        INPUT_GEQ = GEQ_INPUT_DATA,
        OUTPUT_GEQ = GEQ_OUTPUT_DATA,
        INPUT_LIMITTER_RMS = INPUT_DYNAMIC_RMS,
        OUTPUT_LIMITTER_RMS = OUTPUT_DYNAMIC_RMS,
        INPUT_LIMITTER_PEAK = INPUT_DYNAMIC_PEAK,
        OUTPUT_LIMITTER_PEAK = OUTPUT_DYNAMIC_PEAK,
        INPUT_FIR = FIR_INPUT_DATA,
        OUTPUT_FIR = FIR_OUTPUT_DATA,
        INPUT_PORT_PEQ = PORT_INPUT_INSERT,
    }

    public enum SenderProtocol : byte
    {
        UDP,
        TCP,
    }

    /// <summary>
    /// Unlock code commands and server answers. HARDCODEcheck asks the same as ACTIVATE and
    /// DSEQH_check the same as REVOKE (ActivateUnlockCode sends only these three).
    /// </summary>
    public enum ServResponse : byte
    {
        NON_STATE = 0,
        ACTIVATE,
        CHECKING,
        REVOKE,
        ACTIVE_OK,
        UNLINK,
        DISABLE,
        HARDCODEcheck = ACTIVATE,
        DSEQH_check = REVOKE,
    }

    /// <summary>
    /// Carries kStruct.ledState (0/1); 100 is added when the master PC is locked.
    /// </summary>
    public enum LEDstate : byte
    {
        OFF = 0,
        SlaveState = 0xFF,
    }

    public enum Transfer_TYPE : byte
    {
        OFF = 0,
        GROUP_TO_DEVICE,
        DEVICE_TO_GROUP,
        DEVICE_TO_NOGROUP,
        no = OFF,
        Tag_String_Addr_Input = OFF,
        GroupToDevice = GROUP_TO_DEVICE,
        DATA_TRANFER = GROUP_TO_DEVICE,
        GD2S500 = GROUP_TO_DEVICE,
        DeviceToGroup = DEVICE_TO_GROUP,
        S5002GD = DEVICE_TO_GROUP,
        copyGroup = DEVICE_TO_NOGROUP,
        tag_Move = DEVICE_TO_NOGROUP,
        OnlineToMember = DEVICE_TO_NOGROUP,
        Trans_Remove = DEVICE_TO_NOGROUP,
    }

    public delegate void DeviceCommand(int devID);

    public enum DSPdebug_CMD : byte
    {
    }

    public enum DebugUItype : byte
    {
    }

    public enum ProcessBarType : byte
    {
    }

    /// <summary>
    /// Resolution of a Modbus value: RES_0_1 is one decimal (ONE), RES_0_01 two, RES_0_001 three.
    /// </summary>
    public enum PowerCoreReslution : byte
    {
        RES_1 = 0,
        RES_0_1 = 1,
        RES_0_01 = 2,
        RES_0_001 = 3,
        ONE = RES_0_1,
        TWO = RES_0_01,
        THREE = RES_0_001,
    }

    public enum PowerCoreDataType : byte
    {
        UNKNOWN,
        UNSIGNED,
        SIGNED,
    }

    public enum PowerCoreUnitType : byte
    {
        UNKNOWN,
    }

    public enum PowerCoreMSG : byte
    {
        CMD_MODBUS_REGISTER_SET,
        CMD_MODBUS_REGISTER_CLEAR,
        CMD_MODBUS_RESPONSE_CLEAR,
        MODBUS_DATA_RES,
    }

    public enum ModbusFunctionCode : byte
    {
        ReadHoldingRegisters = 0x03,
    }

    public struct PCoreResponse
    {
        public int DataRegister_res;
    }
}
