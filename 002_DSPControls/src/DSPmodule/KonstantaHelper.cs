using SyvoRio.lib;

namespace DSP.Controls.DSPmodule
{
    /// <summary>
    /// The constants FIRmodule casts to the library's enums: the FIR bypass byte, and the module,
    /// command and channel-data type of an FIR upload (MainWindow.CMDtools reads REFRESH_FIR with
    /// FIR_OUT).
    /// </summary>
    public static class KonstantaHelper
    {
        public enum Bypass : byte { enable = (byte)kStruct.kBYPASS.BYPASS }
        public enum ModuleType { FIR = (int)kStruct.MODULE_TYPE.FIR_OUT }
        public enum ToolsCommand : byte { Upload = (byte)kCOMMAND.REFRESH_FIR }
    }

    public static class DeviceContent
    {
        public enum ChannelData_Type : byte { Output_FIR = (byte)DataStruct.tag_Channel_Data_type.FIR }
    }
}
