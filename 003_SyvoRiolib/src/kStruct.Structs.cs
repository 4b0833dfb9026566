/*
 * Declares the records this library turns into fixed binary layouts, plus plain in-memory records
 * for device tracking, command responses and network adapters. Types marked Sequential with Pack =
 * 1 lay their fields out in declaration order with no padding, so field order, field types and
 * every SizeConst together form a byte format, and changing any of them changes what is read or
 * written. Several types have a constructor taking a byte argument that allocates every array at
 * its declared length and sets starting values, whereas default(T) or a parameterless new leaves
 * those arrays null. tag_Device_Port derives port counts from model and submodel lookups keyed by
 * a module header, and tag_detail_table tracks request and response counts for each kDetail entry
 * of a tag_Device_Detail.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace SyvoRio.lib
{
    /// <summary>
    /// Handler type that receives a module header, its module type and a command together.
    /// </summary>
    public delegate void ToolsCommand(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE mtype, kCOMMAND cmd);

    public partial class kStruct
    {
        /// <summary>
        /// Handler type that receives a single kSTATE result.
        /// </summary>
        public delegate void TrigEVN(kSTATE res);

        /// <summary>
        /// Version written into the tag_DSP_db header of the manufacturer file.
        /// </summary>
        public const int tag_manufacturer_ver = 1;

        /////////////////////////////////////////////////////////////////
        /// module header
        /////////////////////////////////////////////////////////////////
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_module_header
        {
            /// <summary>
            /// Packed header that module-level records such as tag_fir_save and tag_ChData_File
            /// carry, and that tag_Device_Port and ToolsCommand take as input. The three ints
            /// occupy 12 bytes with no padding ahead of IOside, whose width follows the underlying
            /// type of its enum.
            /// </summary>
            public int DeviceID;
            public int GroupID;
            public int chindex;
            public IOside IOside;

            /// <summary>
            /// Fields that are not passed are set to zero, and IOside is set to the zero value of
            /// its enum.
            /// </summary>
            public tag_module_header(int DeviceID)
            {
                this.DeviceID = DeviceID;
                GroupID = 0;
                chindex = 0;
                IOside = default;
            }

            public tag_module_header(int DeviceID, int chindex)
            {
                this.DeviceID = DeviceID;
                GroupID = 0;
                this.chindex = chindex;
                IOside = default;
            }

            /// <summary>
            /// The arguments come in the order DeviceID, chindex, GroupID, which differs from the
            /// field order DeviceID, GroupID, chindex. Swapping the two ints at a call site still
            /// compiles but addresses a different module.
            /// </summary>
            public tag_module_header(int DeviceID, int chindex, int GroupID)
            {
                this.DeviceID = DeviceID;
                this.GroupID = GroupID;
                this.chindex = chindex;
                IOside = default;
            }

            public tag_module_header(int DeviceID, int chindex, int GroupID, IOside side)
            {
                this.DeviceID = DeviceID;
                this.GroupID = GroupID;
                this.chindex = chindex;
                IOside = side;
            }
        }

        /////////////////////////////////////////////////////////////////
        /// model library
        /////////////////////////////////////////////////////////////////
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Device_Model
        {
            /// <summary>
            /// Capability record for one device model, laid out packed. With the default ANSI
            /// character set each ByValTStr string takes SizeConst bytes inline and is
            /// null-terminated within them. ModelName therefore keeps at most 31 characters,
            /// ProductName 63 and current_version 15.
            /// </summary>
            public ushort ID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string ModelName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string ProductName;
            public byte Input_DSP;
            public byte Output_DSP;
            public short Input_gain_type;
            public short Output_gain_type;
            public byte Input_EQ;
            public byte Output_EQ;
            public byte Input_EQH;
            public byte Output_EQH;
            public ushort Input_Delay;
            public ushort Output_Delay;
            public ushort Input_FIR;
            public ushort Output_FIR;
            public LimiterFormat Input_limit_peak;
            public LimiterFormat Output_limit_peak;
            public LimiterFormat Input_limit_rms;
            public LimiterFormat Output_limit_rms;
            public byte WIFI_Enable;
            public byte Web_UI;
            public byte Panel_volume;
            public byte Matrix;
            public byte Input_VU;
            public byte Input_VU_afl;
            public byte Output_VU;
            public byte Output_VU_afl;
            public byte GPI;
            public byte GPO;
            public byte PresetNum;
            /// <summary>
            /// Enum fields take the width of their underlying types, so changing an enum's
            /// underlying type shifts the offset of every field after it.
            /// </summary>
            public Device_DSP_TYPE DSP_TYPE;
            public Device_TYPE DeviceTYPE;
            public Device_MCU_TYPE MCU_TYPE;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string current_version;
            public byte ModelStatus;
            public byte StereoLinkInput;
            public byte StereoLinkOutput;
            public byte WIFI_Client;
            public Power_Manage_TYPE Power_Manage;
            public byte Panel_Display;
            public byte Ethernet;
            public ushort manu_id;
            public byte SelInputSource;
            public byte Panel_LED;
            public byte group_device;
            public byte tab_status_count;
            public byte PhantomEnable;
            public byte Input_GEQ;
            public byte Output_GEQ;
            public byte output_port_analog;
            public byte output_port_vu;
            public byte output_port_phantom;
            /// <summary>
            /// These two-byte fields sit among single bytes. Pack = 1 adds no alignment padding, so
            /// they start at whatever byte offset the preceding fields end on.
            /// </summary>
            public ushort output_port_delay;
            public short output_port_trim;
            public byte SampleRate;
            public byte BitDepth;
            public byte input_port_analog;
            public byte input_port_vu;
            public byte input_port_phantom;
            public ushort input_port_delay;
            public short input_port_trim;
            public byte input_port_digital;
            public byte output_port_digital;
            public byte SubModelEnable;
            public byte Show_Submodel;
            public byte input_port_digital_type;
            public byte output_port_digital_type;
            public byte Panel_EQ;
            public SceneLoad_TYPE SceneLoadType;
            public Device_TYPE_sub DeviceTYPE_sub;

            /// <summary>
            /// These alias properties return Input_DSP and Output_DSP. Properties are not part of
            /// the marshaled layout, so they add no bytes.
            /// </summary>
            public byte Input_port => Input_DSP;
            public byte Output_port => Output_DSP;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Device_SubModel
        {
            /// <summary>
            /// Per-submodel port layout. tag_Device_Port reads its port counts and digital types in
            /// place of the model's when Device_Model.SubModelEnable is nonzero, and reads its
            /// insert types in either case.
            /// </summary>
            public int ID;
            public ushort ModelID;
            public byte SubModelID;
            public byte SubModelStatus;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string SubModelName;
            public ushort SubModelNameCode;
            public ushort Port_Input_Analog;
            public ushort Port_Input_Digital;
            public byte Port_Input_Digital_Type;
            public ushort Port_Input_Digital_EXT;
            public byte Port_Input_Digital_EXT_Type;
            public ushort Input_DSP;
            public ushort Input_DSP_Stereo;
            public ushort Output_DSP;
            public ushort Output_DSP_Stereo;
            public ushort Port_Output_Analog;
            public ushort Port_Output_Digital;
            public byte Port_Output_Digital_Type;
            public ushort Port_Output_Digital_EXT;
            public byte Port_Output_Digital_EXT_Type;
            public ushort Port_Input_Delay;
            public ushort Port_Output_Delay;
            public Plugin_Insert_TYPE Port_Input_Insert;
            public Plugin_Insert_TYPE Port_Output_Insert;
            public Plugin_Insert_TYPE DSP_Input_Insert;
            public Plugin_Insert_TYPE DSP_Output_Insert;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_Device_Online_Config
        {
            /// <summary>
            /// Packed size is 4 + 18 + 32 + 2 + 1 + 1 + 2 = 60 bytes, with one byte per ANSI
            /// character. The 18-byte dsp_MAC buffer fits six two-digit hex pairs with five
            /// separators, which is 17 characters, plus the terminator.
            /// </summary>
            public int ID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
            public string dsp_MAC;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dsp_SN;
            public ushort DeviceModel;
            public byte Sub_Model;
            public byte LED_Color;
            public ushort OwnerID;
        }

        public struct tag_Gain_Param
        {
            public int ID;
            public string Param_Name;
            public int MinGain;
            public int MaxGain;
            public double GainStep;

            /// <summary>
            /// Any value of n gives the same defaults: a gain range from DataStruct.MIN_GAIN up to
            /// 0 in steps of 0.5, ID 0 and an empty name.
            /// </summary>
            public tag_Gain_Param(byte n)
            {
                ID = 0;
                Param_Name = "";
                MinGain = DataStruct.MIN_GAIN;
                MaxGain = 0;
                GainStep = 0.5;
            }
        }

        /////////////////////////////////////////////////////////////////
        /// file headers
        /////////////////////////////////////////////////////////////////
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_DSP_db
        {
            /// <summary>
            /// Packed 12-byte header made of an 8-byte double and a 4-byte int. The integer
            /// constant tag_manufacturer_ver converts implicitly when stored in ver, so version 1
            /// is kept as 1.0.
            /// </summary>
            public double ver;
            public int dsp_count;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_dsp_local_file
        {
            /// <summary>
            /// Packed size is 18 + 32 + 4 + 1 + 1 + 4 = 60 bytes, with one byte per ANSI character
            /// in the two strings.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
            public string dsp_MAC;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dsp_SN;
            public int ModelID;
            /// <summary>
            /// U1 marshals this bool as a single byte rather than the four-byte Win32 BOOL that a
            /// bool field gets by default. The byte count above depends on this.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public bool ModelState;
            public byte Status;
            public int connectCount;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_file_header
        {
            /// <summary>
            /// Two unsigned 32-bit fields, 8 bytes packed.
            /// </summary>
            public UInt32 ver;
            public UInt32 block_count;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_block_header
        {
            /// <summary>
            /// Same 8-byte packed shape as tag_file_header; only the field names differ.
            /// </summary>
            public UInt32 data_type;
            public UInt32 data_size;
        }

        /// <summary>
        /// Firmware file: model, version, image size and the image itself.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_Firmware
        {
            /// <summary>
            /// With one byte per ANSI char, the packed record is 2 + 8 + 4 + FirmwareDataSize =
            /// 1,048,590 bytes. data is always marshaled as the full inline buffer, and binSize is
            /// a separate count stored beside it.
            /// </summary>
            public ushort ModelType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] ver;
            public int binSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = FirmwareDataSize)]
            public byte[] data;
        }
        /// <summary>
        /// 0x100000 is 1,048,576 bytes. SizeConst in the attribute above must be a compile-time
        /// constant, so it refers to this const.
        /// </summary>
        public const int FirmwareDataSize = 0x100000;

        /////////////////////////////////////////////////////////////////
        /// FIR
        /////////////////////////////////////////////////////////////////
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_NEW_fir
        {
            /// <summary>
            /// Packed as the bypass field followed by DataStruct.FIR_TAPS floats inline, four bytes
            /// each. default(tag_NEW_fir) and new tag_NEW_fir() leave fir_coefs null, so
            /// tag_fir_data and tag_FIR_CUE allocate it themselves.
            /// </summary>
            public kBYPASS bypass;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.FIR_TAPS)]
            public float[] fir_coefs;
        }

        public struct tag_fir_data
        {
            public tag_NEW_fir[] InputFIRdata;
            public tag_NEW_fir[] OutputFIRdata;

            /// <summary>
            /// Sizes each side by the given channel counts and gives every element its own FIR_TAPS
            /// coefficient array, while bypass stays at its enum's zero value. The loops assign
            /// through the array element itself, which works because an element of a struct array
            /// is a variable; copying an element to a local first would leave the array entry with
            /// a null fir_coefs. Zero counts give empty arrays, and a negative count throws
            /// OverflowException at allocation.
            /// </summary>
            public tag_fir_data(int inputNum, int outputNum)
            {
                InputFIRdata = new tag_NEW_fir[inputNum];
                OutputFIRdata = new tag_NEW_fir[outputNum];
                for (int i = 0; i < inputNum; i++) InputFIRdata[i].fir_coefs = new float[DataStruct.FIR_TAPS];
                for (int i = 0; i < outputNum; i++) OutputFIRdata[i].fir_coefs = new float[DataStruct.FIR_TAPS];
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_fir_save
        {
            /// <summary>
            /// Packed pairing of a module header and one FIR set, header first. fir_coefs is
            /// expected to hold exactly FIR_TAPS floats to match the inline array.
            /// </summary>
            public tag_module_header modData;
            public tag_NEW_fir firData;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_FIR_Array
        {
            /// <summary>
            /// Holds one DataStruct.tag_fir per output, DataStruct.MAX_OUTPUT_NUM of them inline in
            /// the packed layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.MAX_OUTPUT_NUM)]
            public DataStruct.tag_fir[] out_fir;
        }

        public struct tag_FIR_CUE
        {
            public bool Active;
            public tag_module_header modData;
            public string IPsend;
            public int Tabs;
            public tag_NEW_fir firData;

            /// <summary>
            /// Any value of n gives the same result. The entry starts inactive, addressed to device
            /// 0, with an empty IPsend and zero Tabs, and it allocates the coefficient array that
            /// new tag_NEW_fir() leaves null.
            /// </summary>
            public tag_FIR_CUE(byte n)
            {
                Active = false;
                modData = new tag_module_header(0);
                IPsend = "";
                Tabs = 0;
                firData = new tag_NEW_fir();
                firData.fir_coefs = new float[DataStruct.FIR_TAPS];
            }
        }

        /////////////////////////////////////////////////////////////////
        /// device / group
        /////////////////////////////////////////////////////////////////
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_PresetName
        {
            /// <summary>
            /// Holds a preset name twice: as a 32-byte inline string and as MAX_NAME_CHAR inline
            /// chars. These are separate fields, so setting one does not change the other.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.MAX_NAME_CHAR)]
            public char[] charName;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EXTmodel
        {
            /// <summary>
            /// Two bytes packed, with no padding.
            /// </summary>
            public byte protecModule;
            public byte protecChannel;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_Device
        {
            /// <summary>
            /// Full packed state of one device: identity strings, the raw MAC, counters, a nested
            /// model record, parameters, status, levels and per-channel arrays. Its marshaled size
            /// is the sum of all nested packed sizes, so a change in any nested DataStruct type or
            /// size constant changes this record's layout too. The 16 bytes of devIPstring fit a
            /// dotted IPv4 address of up to 15 characters plus its terminator.
            /// </summary>
            public int devID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string devName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string devIPstring;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
            public string devMACstring;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string devGroupName;
            /// <summary>
            /// The MAC as six raw bytes, held apart from the text form in devMACstring; neither
            /// field is derived from the other here.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] dsp_MAC;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DSPsn;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] checksum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.UNIQUE_ID_SIZE)]
            public byte[] dsp_unique;
            public DEV_MODE dev_Mode;
            public EbusyType Busy;
            public int AliveCount;
            public int DBidCount;
            public int DBidFalseCount;
            public int OnlineConfig;
            [MarshalAs(UnmanagedType.U1)]
            public bool GroupDataSync;
            public DataStruct.tag_dev DeviceDetail;
            public Device_Model ModelData;
            public DataStruct.tag_parameters Parameter;
            public DataStruct.tag_status DSPstatus;
            public DataStruct.tag_level Level;
            public DataStruct.tag_dsp_level DSPlevel;
            public DataStruct.tag_color devColor;
            public EXTmodel EXTmodule;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] Matrix;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.MAX_GPI)]
            public byte[] GPI;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.MAX_GPO)]
            public byte[] GPO;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.MAX_NEW_PRESET)]
            public tag_PresetName[] PresetName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.SA_MAX_INPUT_NUM)]
            public DataStruct.tag_new_input[] InputData;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.SA_MAX_OUTPUT_NUM)]
            public DataStruct.tag_new_output[] OutputData;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.SA_MAX_OUTPUT_NUM)]
            public DataStruct.tag_afs[] AFS;

            /// <summary>
            /// modelID is passed to DeviceDetail and, widened to ushort, stored in ModelData.ID.
            /// The rest of ModelData stays zeroed.
            /// </summary>
            public tag_Device(byte modelID)
            {
                devID = 0;
                devName = "";
                devIPstring = "";
                devMACstring = "";
                devGroupName = "";
                dsp_MAC = new byte[6];
                DSPsn = "";
                checksum = new byte[256];
                dsp_unique = new byte[DataStruct.UNIQUE_ID_SIZE];
                dev_Mode = default;
                Busy = default;
                AliveCount = 0;
                DBidCount = 0;
                DBidFalseCount = 0;
                OnlineConfig = 0;
                GroupDataSync = false;
                DeviceDetail = new DataStruct.tag_dev(modelID);
                ModelData = new Device_Model();
                ModelData.ID = modelID;
                Parameter = new DataStruct.tag_parameters(1);
                DSPstatus = new DataStruct.tag_status(DataStruct.MAX_CH, DataStruct.MAX_CH);
                // Level is sized with MAX_INPUT_NUM and MAX_OUTPUT_NUM, while InputData,
                // OutputData and AFS below use the SA_MAX_ constants, so the two sets of bounds
                // vary independently.
                Level = new DataStruct.tag_level(DataStruct.MAX_INPUT_NUM, DataStruct.MAX_OUTPUT_NUM);
                DSPlevel = new DataStruct.tag_dsp_level(1);
                devColor = new DataStruct.tag_color(1);
                EXTmodule = new EXTmodel();
                Matrix = new byte[256];
                GPI = new byte[DataStruct.MAX_GPI];
                GPO = new byte[DataStruct.MAX_GPO];
                PresetName = new tag_PresetName[DataStruct.MAX_NEW_PRESET];
                // Each preset slot gets an empty name and a MAX_NAME_CHAR char buffer, so the
                // nested inline array matches its declared size when marshaled.
                for (int i = 0; i < PresetName.Length; i++)
                {
                    PresetName[i].name = "";
                    PresetName[i].charName = new char[DataStruct.MAX_NAME_CHAR];
                }
                // Elements of InputData, OutputData and AFS are left as default struct values
                // rather than built by their own constructors, unlike the per-channel arrays in
                // tag_Device_Detail.
                InputData = new DataStruct.tag_new_input[DataStruct.SA_MAX_INPUT_NUM];
                OutputData = new DataStruct.tag_new_output[DataStruct.SA_MAX_OUTPUT_NUM];
                AFS = new DataStruct.tag_afs[DataStruct.SA_MAX_OUTPUT_NUM];
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_Member
        {
            /// <summary>
            /// Packed size is 4 + 18 + 4 = 26 bytes, with one byte per ANSI character.
            /// </summary>
            public int id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
            public string MACstring;
            public int MemberCount;

            /// <summary>
            /// Any value of n gives the same result: id -1, the text held in kStruct.DefaultMAC,
            /// and a MemberCount of 0.
            /// </summary>
            public tag_Member(byte n)
            {
                id = -1;
                MACstring = kStruct.DefaultMAC;
                MemberCount = 0;
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_Group
        {
            /// <summary>
            /// Packed state of a device group: naming, status, member slots, a model record,
            /// parameters and per-channel processing arrays, many of them shaped like those in
            /// tag_Device. MemberCount is a separate field, and the constructor always allocates
            /// all 255 MemberData slots whatever the count.
            /// </summary>
            public int ID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string Name;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string Detail;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string gType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string GroupColorName;
            public GROUP_STATUS Status;
            public int MemberCount;
            public byte sys_mute;
            public int SubModel;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public tag_Member[] MemberData;
            public Device_Model ModelData;
            public DataStruct.tag_parameters Parameter;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] Matrix;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.SA_MAX_INPUT_NUM)]
            public DataStruct.tag_new_input[] InputData;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.SA_MAX_OUTPUT_NUM)]
            public DataStruct.tag_new_output[] OutputData;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.SA_MAX_INPUT_NUM)]
            public DataStruct.tag_geq[] Input_GEQ;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.SA_MAX_OUTPUT_NUM)]
            public DataStruct.tag_geq[] Output_GEQ;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.SA_MAX_INPUT_NUM)]
            public DataStruct.tag_dynamic_exp[] Input_Dynamic_RMS;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.SA_MAX_INPUT_NUM)]
            public DataStruct.tag_dynamic_exp[] Input_Dynamic_Peak;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.SA_MAX_OUTPUT_NUM)]
            public DataStruct.tag_dynamic_exp[] Output_Dynamic_RMS;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.SA_MAX_OUTPUT_NUM)]
            public DataStruct.tag_dynamic_exp[] Output_Dynamic_Peak;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.SA_MAX_OUTPUT_NUM)]
            public DataStruct.tag_afs[] AFS;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.SA_MAX_INPUT_NUM)]
            public DataStruct.tag_port[] PortInputAnalog;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.SA_MAX_OUTPUT_NUM)]
            public DataStruct.tag_port[] PortOutputAnalog;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.SA_MAX_INPUT_NUM)]
            public DataStruct.tag_port[] PortInputDigital;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.SA_MAX_OUTPUT_NUM)]
            public DataStruct.tag_port[] PortOutputDigital;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.SA_MAX_INPUT_NUM)]
            public DataStruct.tag_eq[] PortInputPEQ;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.SA_MAX_OUTPUT_NUM)]
            public DataStruct.tag_eq[] PortOutputPEQ;

            /// <summary>
            /// Any value of n gives the same result. Every member slot is built with tag_Member(1),
            /// so each starts with id -1. Parameter is built with argument 0 where tag_Device uses
            /// 1, and the per-channel arrays hold default struct values.
            /// </summary>
            public tag_Group(byte n)
            {
                ID = 0;
                Name = "";
                Detail = "";
                gType = "";
                GroupColorName = "";
                Status = default;
                MemberCount = 0;
                sys_mute = 0;
                SubModel = 0;
                MemberData = new tag_Member[255];
                for (int i = 0; i < MemberData.Length; i++) MemberData[i] = new tag_Member(1);
                ModelData = new Device_Model();
                Parameter = new DataStruct.tag_parameters(0);
                Matrix = new byte[256];
                InputData = new DataStruct.tag_new_input[DataStruct.SA_MAX_INPUT_NUM];
                OutputData = new DataStruct.tag_new_output[DataStruct.SA_MAX_OUTPUT_NUM];
                Input_GEQ = new DataStruct.tag_geq[DataStruct.SA_MAX_INPUT_NUM];
                Output_GEQ = new DataStruct.tag_geq[DataStruct.SA_MAX_OUTPUT_NUM];
                Input_Dynamic_RMS = new DataStruct.tag_dynamic_exp[DataStruct.SA_MAX_INPUT_NUM];
                Input_Dynamic_Peak = new DataStruct.tag_dynamic_exp[DataStruct.SA_MAX_INPUT_NUM];
                Output_Dynamic_RMS = new DataStruct.tag_dynamic_exp[DataStruct.SA_MAX_OUTPUT_NUM];
                Output_Dynamic_Peak = new DataStruct.tag_dynamic_exp[DataStruct.SA_MAX_OUTPUT_NUM];
                AFS = new DataStruct.tag_afs[DataStruct.SA_MAX_OUTPUT_NUM];
                PortInputAnalog = new DataStruct.tag_port[DataStruct.SA_MAX_INPUT_NUM];
                PortOutputAnalog = new DataStruct.tag_port[DataStruct.SA_MAX_OUTPUT_NUM];
                PortInputDigital = new DataStruct.tag_port[DataStruct.SA_MAX_INPUT_NUM];
                PortOutputDigital = new DataStruct.tag_port[DataStruct.SA_MAX_OUTPUT_NUM];
                PortInputPEQ = new DataStruct.tag_eq[DataStruct.SA_MAX_INPUT_NUM];
                PortOutputPEQ = new DataStruct.tag_eq[DataStruct.SA_MAX_OUTPUT_NUM];
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_ChData_File
        {
            /// <summary>
            /// Packed single-channel record: the module header, the device's model and identity,
            /// and that channel's input, output and FIR settings. dsp_MAC is expected to hold 6
            /// bytes and firData.fir_coefs FIR_TAPS floats to fit the inline arrays.
            /// </summary>
            public tag_module_header modData;
            public int ModelID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string devName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
            public string devMACstring;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] dsp_MAC;
            public DataStruct.tag_new_input InputData;
            public DataStruct.tag_new_output OutputData;
            public tag_NEW_fir firData;
        }

        /////////////////////////////////////////////////////////////////
        /// device detail
        /////////////////////////////////////////////////////////////////
        public struct tag_detail_table
        {
            /// <summary>
            /// Tracks one kDetail entry: state holds the last step taken, REQ_count counts requests
            /// and RES_count counts successes. This is a struct with mutating methods. Calling them
            /// on an array element such as DSP_Detail_State[i] changes the entry in place, but
            /// calling them on a copy held in a local or returned by a property changes only the
            /// copy.
            /// </summary>
            public kSTATE state;
            public short RES_count;
            public int REQ_count;

            /// <summary>
            /// Sets the state and counts a request. For example, two Request calls followed by one
            /// Success leave REQ_count at 2 and RES_count at 1.
            /// </summary>
            public void Request()
            {
                state = kSTATE.Request;
                REQ_count++;
            }

            public void Loading()
            {
                state = kSTATE.Loading;
            }

            public void Wait()
            {
                state = kSTATE.Wait;
            }

            /// <summary>
            /// RES_count is a short, so in an unchecked context it wraps from 32767 to -32768, long
            /// before the int REQ_count does.
            /// </summary>
            public void Success()
            {
                state = kSTATE.Success;
                RES_count++;
            }

            /// <summary>
            /// Counts a request like Request does, but leaves state as it is.
            /// </summary>
            public void INCcount()
            {
                REQ_count++;
            }
        }

        public struct tag_Device_Ability
        {
            /// <summary>
            /// All three start at kSTATE's zero value unless they are assigned.
            /// </summary>
            public kSTATE Responseable;
            public kSTATE OTA_Update;
            public kSTATE tag_EQ_Transfer;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tag_kName
        {
            /// <summary>
            /// Packed name entry holding a MAX_NAME_CHAR char buffer and a 32-byte string as
            /// independent fields.
            /// </summary>
            public byte ID;
            public NameType Name_Type;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DataStruct.MAX_NAME_CHAR)]
            public char[] Name_Char;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string Name_String;
        }

        public struct tag_wifiName
        {
            public byte ID;
            public byte status;
            public int strength;
            public string Name_String;
            public string Encryp_String;

            /// <summary>
            /// Entries built here get status 1. Slots of tag_Device_Detail.Wifi_List that were
            /// never assigned keep status 0 and null strings, so status separates filled slots from
            /// empty ones. Both char arrays pass through kStruct.trimChartoString.
            /// </summary>
            public tag_wifiName(byte ID, int strength, char[] Name, char[] Encryp)
            {
                this.ID = ID;
                status = 1;
                this.strength = strength;
                Name_String = kStruct.trimChartoString(Name);
                Encryp_String = kStruct.trimChartoString(Encryp);
            }
        }

        public struct tag_Device_Detail
        {
            /// <summary>
            /// Collects one device's detail state, name tables, wifi list and per-channel dynamics,
            /// GEQ, port and PEQ settings. DSP_Detail_State holds one tag_detail_table per kDetail
            /// entry.
            /// </summary>
            public byte DevieID;
            public kSTATE MACpass;
            public kSTATE SNpass;
            public kSTATE Detail_State;
            public byte HardwareModel;
            public byte InputNum;
            public byte OutputNum;
            public byte PresetNum;
            public RECIVE_DATA ReciveData;
            public tag_Device_Ability Device_Ability;
            public byte[] Battery;
            public tag_detail_table[] DSP_Detail_State;
            public tag_wifiName[] Wifi_List;
            public tag_kName[] Preset_name;
            public tag_kName[] Input_name;
            public tag_kName[] Output_name;
            public DataStruct.tag_dynamic_exp[] Input_Dynamic_1;
            public DataStruct.tag_dynamic_exp[] Input_Dynamic_2;
            public DataStruct.tag_dynamic_exp[] Output_Dynamic_RMS;
            public DataStruct.tag_dynamic_exp[] Output_Dynamic_Peak;
            public DataStruct.tag_geq[] Input_GEQ;
            public DataStruct.tag_geq[] Output_GEQ;
            public DataStruct.tag_port[] PortInputAnalog;
            public DataStruct.tag_port[] PortInputDigital;
            public DataStruct.tag_port[] PortOutputAnalog;
            public DataStruct.tag_port[] PortOutputDigital;
            public DataStruct.tag_eq[] PortInputPEQ;
            public DataStruct.tag_eq[] PortOutputPEQ;

            /// <summary>
            /// Any value of n gives the same result. Unlike in tag_Device and tag_Group, every
            /// per-channel element here is built with its own constructor, each with argument 1
            /// except the GEQ entries, which take MAX_GEQ_SECTION.
            /// </summary>
            public tag_Device_Detail(byte n)
            {
                DevieID = 0;
                MACpass = default;
                SNpass = default;
                Detail_State = default;
                HardwareModel = 0;
                InputNum = 0;
                OutputNum = 0;
                PresetNum = 0;
                ReciveData = default;
                Device_Ability = new tag_Device_Ability();
                Battery = new byte[4];
                // Sized by the number of entries Enum.GetValues returns for kDetail, so adding a
                // member to kDetail grows the table. Indexing with a kDetail value cast to int
                // stays in range only while the enum's values run from zero without gaps.
                DSP_Detail_State = new tag_detail_table[Enum.GetValues(typeof(kDetail)).Length];
                // A new device's details all wait to be asked for (DSPdevice.GetAbility).
                for (int i = 0; i < DSP_Detail_State.Length; i++) DSP_Detail_State[i].Wait();
                // Room for 128 networks; each slot holds a default tag_wifiName until it is
                // assigned.
                Wifi_List = new tag_wifiName[128];
                // The preset and channel name tables hold default tag_kName entries whose
                // Name_Char arrays are null.
                Preset_name = new tag_kName[DataStruct.MAX_NEW_PRESET];
                Input_name = new tag_kName[DataStruct.SA_MAX_INPUT_NUM];
                Output_name = new tag_kName[DataStruct.SA_MAX_OUTPUT_NUM];
                Input_Dynamic_1 = new DataStruct.tag_dynamic_exp[DataStruct.SA_MAX_INPUT_NUM];
                Input_Dynamic_2 = new DataStruct.tag_dynamic_exp[DataStruct.SA_MAX_INPUT_NUM];
                Output_Dynamic_RMS = new DataStruct.tag_dynamic_exp[DataStruct.SA_MAX_OUTPUT_NUM];
                Output_Dynamic_Peak = new DataStruct.tag_dynamic_exp[DataStruct.SA_MAX_OUTPUT_NUM];
                Input_GEQ = new DataStruct.tag_geq[DataStruct.SA_MAX_INPUT_NUM];
                Output_GEQ = new DataStruct.tag_geq[DataStruct.SA_MAX_OUTPUT_NUM];
                PortInputAnalog = new DataStruct.tag_port[DataStruct.SA_MAX_INPUT_NUM];
                PortInputDigital = new DataStruct.tag_port[DataStruct.SA_MAX_INPUT_NUM];
                PortOutputAnalog = new DataStruct.tag_port[DataStruct.SA_MAX_OUTPUT_NUM];
                PortOutputDigital = new DataStruct.tag_port[DataStruct.SA_MAX_OUTPUT_NUM];
                PortInputPEQ = new DataStruct.tag_eq[DataStruct.SA_MAX_INPUT_NUM];
                PortOutputPEQ = new DataStruct.tag_eq[DataStruct.SA_MAX_OUTPUT_NUM];
                // All input arrays share the SA_MAX_INPUT_NUM bound, so one loop builds them
                // together; the output loop below does the same with SA_MAX_OUTPUT_NUM.
                for (int i = 0; i < DataStruct.SA_MAX_INPUT_NUM; i++)
                {
                    Input_Dynamic_1[i] = new DataStruct.tag_dynamic_exp(1);
                    Input_Dynamic_2[i] = new DataStruct.tag_dynamic_exp(1);
                    Input_GEQ[i] = new DataStruct.tag_geq(DataStruct.MAX_GEQ_SECTION);
                    PortInputAnalog[i] = new DataStruct.tag_port(1);
                    PortInputDigital[i] = new DataStruct.tag_port(1);
                    PortInputPEQ[i] = new DataStruct.tag_eq(1);
                }
                for (int i = 0; i < DataStruct.SA_MAX_OUTPUT_NUM; i++)
                {
                    Output_Dynamic_RMS[i] = new DataStruct.tag_dynamic_exp(1);
                    Output_Dynamic_Peak[i] = new DataStruct.tag_dynamic_exp(1);
                    Output_GEQ[i] = new DataStruct.tag_geq(DataStruct.MAX_GEQ_SECTION);
                    PortOutputAnalog[i] = new DataStruct.tag_port(1);
                    PortOutputDigital[i] = new DataStruct.tag_port(1);
                    PortOutputPEQ[i] = new DataStruct.tag_eq(1);
                }
            }
        }

        public struct tag_Device_Port
        {
            public int DSPinputNum;
            public int DSPoutputNum;
            public int PortInputAnalogNum;
            public int PortInputDigitalNum;
            public int PortOutputAnalogNum;
            public int PortOutputDigitalNum;
            public int TotalInputPort;
            public int TotalOutputPort;
            public DigitalPortType PortInputDigitalType;
            public DigitalPortType PortOutputDigitalType;
            public Plugin_Insert_TYPE PortInputInsert;
            public Plugin_Insert_TYPE PortOutputInsert;

            /// <summary>
            /// Any value of n gives the same result: every count is zero and every enum field is at
            /// its zero value.
            /// </summary>
            public tag_Device_Port(byte n)
            {
                DSPinputNum = 0;
                DSPoutputNum = 0;
                PortInputAnalogNum = 0;
                PortInputDigitalNum = 0;
                PortOutputAnalogNum = 0;
                PortOutputDigitalNum = 0;
                TotalInputPort = 0;
                TotalOutputPort = 0;
                PortInputDigitalType = default;
                PortOutputDigitalType = default;
                PortInputInsert = default;
                PortOutputInsert = default;
            }

            /// <summary>
            /// Looks up the model and submodel for hdr through DSPdata; both are fetched before any
            /// branch. The DSP channel counts always come from the model. Port counts and digital
            /// types come from the model when SubModelEnable is 0 and from the submodel otherwise.
            /// </summary>
            public tag_Device_Port(tag_module_header hdr)
            {
                Device_Model model = DSPdata.GETmodelData(hdr);
                Device_SubModel submodel = DSPdata.GETsubModelData(hdr);
                DSPinputNum = model.Input_DSP;
                DSPoutputNum = model.Output_DSP;
                if (model.SubModelEnable == 0)
                {
                    PortInputAnalogNum = model.input_port_analog;
                    PortInputDigitalNum = model.input_port_digital;
                    PortOutputAnalogNum = model.output_port_analog;
                    PortOutputDigitalNum = model.output_port_digital;
                    // The raw bytes are cast to DigitalPortType without a range check, so a value
                    // with no named member is kept as it is.
                    PortInputDigitalType = (DigitalPortType)model.input_port_digital_type;
                    PortOutputDigitalType = (DigitalPortType)model.output_port_digital_type;
                }
                else
                {
                    PortInputAnalogNum = submodel.Port_Input_Analog;
                    PortInputDigitalNum = submodel.Port_Input_Digital;
                    PortOutputAnalogNum = submodel.Port_Output_Analog;
                    PortOutputDigitalNum = submodel.Port_Output_Digital;
                    PortInputDigitalType = (DigitalPortType)submodel.Port_Input_Digital_Type;
                    PortOutputDigitalType = (DigitalPortType)submodel.Port_Output_Digital_Type;
                }
                // Each total adds the analog and digital counts. For example, a model with
                // submodels off, input_port_analog 4 and input_port_digital 2 gives TotalInputPort
                // 6.
                TotalInputPort = PortInputAnalogNum + PortInputDigitalNum;
                TotalOutputPort = PortOutputAnalogNum + PortOutputDigitalNum;
                // The insert types always come from the submodel, even when SubModelEnable is 0
                // and the port counts came from the model.
                PortInputInsert = submodel.Port_Input_Insert;
                PortOutputInsert = submodel.Port_Output_Insert;
            }
        }

        /////////////////////////////////////////////////////////////////
        /// receive / response records
        /////////////////////////////////////////////////////////////////
        public struct tag_dev_buff
        {
            public string devIP;
            public string dsp_MAC;
            public uint BufferDataSize;
            public byte[] BufferData;
            public byte[] BufferLevel;

            /// <summary>
            /// Any value of n gives the same result. BufferData holds MSG_DATA_LEN_L * 256 bytes
            /// and BufferLevel holds MSG_DATA_LEN_L * 16. BufferDataSize starts at 0 and is kept
            /// apart from BufferData.Length.
            /// </summary>
            public tag_dev_buff(byte n)
            {
                devIP = "";
                dsp_MAC = "";
                BufferDataSize = 0;
                BufferData = new byte[DataStruct.MSG_DATA_LEN_L * 256];
                BufferLevel = new byte[DataStruct.MSG_DATA_LEN_L * 16];
            }
        }

        public struct tag_Param_RES
        {
            /// <summary>
            /// CHlink has no initializer anywhere here, so it is null until something assigns it.
            /// </summary>
            public bool RES;
            public Ctr_Responce cmdRes;
            public DataStruct.Cmd DSP_CMD;
            public tag_module_header modData;
            public int[] CHlink;
        }

        public struct tag_RES_xover
        {
            public bool RES;
            public tag_module_header modData;
            public DataStruct.tag_crossover xover;
        }

        public struct tag_Param_data
        {
            /// <summary>
            /// Seven enable flags followed by seven settings fields, listed in the same order.
            /// </summary>
            public bool EQ_enable;
            public bool GEQ_enable;
            public bool HPF_enable;
            public bool LPF_enable;
            public bool PEAK_enable;
            public bool RMS_enable;
            public bool Delay_enable;
            public DataStruct.tag_eq EQ;
            public DataStruct.tag_geq GEQ;
            public DataStruct.tag_crossover HPF;
            public DataStruct.tag_crossover LPF;
            public DataStruct.tag_dynamic PEAK_limit;
            public DataStruct.tag_dynamic RMS_limit;
            public DataStruct.tag_delay delay;
        }

        public struct tag_EQ_cmd
        {
            public int DeviceID;
            public IOside side;
            public EQ_CMD cmd;
            public byte band;

            /// <summary>
            /// Any value of n gives the same result: DeviceID -1, band 0, and side and cmd at their
            /// enums' zero values.
            /// </summary>
            public tag_EQ_cmd(byte n)
            {
                DeviceID = -1;
                side = default;
                cmd = default;
                band = 0;
            }
        }

        public struct tag_UserData
        {
            public int ID;
            public string user_name;
            public USER_TYPE user_type;
            public USER_CLASS user_class;
            public string client_id;
            public int ManufacturerID;

            /// <summary>
            /// Any value of n gives the same result: zero ids, empty strings and zero enum values.
            /// </summary>
            public tag_UserData(byte n)
            {
                ID = 0;
                user_name = "";
                user_type = default;
                user_class = default;
                client_id = "";
                ManufacturerID = 0;
            }
        }

        /////////////////////////////////////////////////////////////////
        /// network adapter
        /////////////////////////////////////////////////////////////////
        public struct tag_network
        {
            public string AdapterName;
            public string AdapterDescription;
            public Interface_Type iType;
            public OperationalStatus OperationalStatus;
            public long Speed;
            public IPAddress IP;
            public byte[] IPbyte;
            public string ipString;
            public string subNetString;
            public byte[] MAC;
            public string MACstring;

            /// <summary>
            /// IPAddress.Parse runs before the chained constructor. It throws FormatException for
            /// text that is not an address and ArgumentNullException for null.
            /// </summary>
            public tag_network(string ip) : this(IPAddress.Parse(ip))
            {
            }

            /// <summary>
            /// A null address throws NullReferenceException at GetAddressBytes. IPbyte holds 4
            /// bytes for an IPv4 address and 16 for IPv6. subNetString is set to a fixed 24-bit
            /// mask string whatever the address, and MAC is set to six zero bytes with empty text.
            /// </summary>
            public tag_network(IPAddress address)
            {
                AdapterName = "";
                AdapterDescription = "";
                iType = default;
                OperationalStatus = OperationalStatus.Unknown;
                Speed = 0;
                IP = address;
                IPbyte = address.GetAddressBytes();
                ipString = address.ToString();
                subNetString = "255.255.255.0";
                MAC = new byte[6];
                MACstring = "";
            }

            /// <summary>
            /// Copies field by field, with the same result as assigning source directly. IPbyte,
            /// MAC and IP are reference types, so the copy shares them with source, and changing a
            /// byte of MAC in one is seen in the other.
            /// </summary>
            public tag_network(tag_network source)
            {
                AdapterName = source.AdapterName;
                AdapterDescription = source.AdapterDescription;
                iType = source.iType;
                OperationalStatus = source.OperationalStatus;
                Speed = source.Speed;
                IP = source.IP;
                IPbyte = source.IPbyte;
                ipString = source.ipString;
                subNetString = source.subNetString;
                MAC = source.MAC;
                MACstring = source.MACstring;
            }
        }

        /////////////////////////////////////////////////////////////////
        /// VU scale
        /////////////////////////////////////////////////////////////////
        public struct VUdata
        {
            public double ValueMin;
            public double ValueMax;
            public double PositionMin;
            public double PositionMax;
            public double SiglogValueMin;
            public double SiglogValueMax;
            public double ValueWidth;
            public double PositionWidth;
            public double Ratio;
        }

        /////////////////////////////////////////////////////////////////
        /// FFT / signal
        /////////////////////////////////////////////////////////////////
        public struct tag_FFTBand
        {
        }

        public struct tag_FFTCurve
        {
        }

        public struct tag_signal_parameter
        {
        }
    }
}
