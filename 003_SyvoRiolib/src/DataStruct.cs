/*
 * Holds the byte layouts, limits and command numbers used to talk to the DSP devices, plus helpers
 * that pack a command or struct into Msg packets. The nested structs are laid out for Marshal,
 * with ByValArray sizes fixed by the constants at the top, so each struct's byte image depends on
 * those constants and on field order. The sendToDsp overloads marshal a Cmd or any struct with
 * TConvert.StructToBytes, copy the bytes into the 256-byte data field of one or more Msg values
 * stamped with MSG_MAGIG, and marshal each Msg in turn. ProcID, the per-processor *Cmd enums and
 * MsgType supply the byte values that go into Cmd.proc_id, Cmd.cmd and Msg.msg_type. The static
 * parameters field holds one tag_parameters value created when the class is first used.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using static SyvoRio.lib.kStruct;



namespace SyvoRio.lib
{
    public class DataStruct
    {
        /// <summary>
        /// Channel and delay ceilings for the STB range. tag_dev's own comment treats a delay of
        /// 5000 as five seconds, so these delay limits count milliseconds.
        /// </summary>
        public const int MAX_STB_INPUT_NUM = 32;
        public const int MAX_STB_OUTPUT_NUM = 32;
        public const int MAX_STB_INPUT_DELAY = 5000;
        public const int MAX_STB_OUTPUT_DELAY = 5000;


        /// <summary>
        /// The SA_ limits size the large arrays: every meter array in tag_dsp_level has
        /// SA_MAX_INPUT_NUM or SA_MAX_OUTPUT_NUM entries, both 128.
        /// </summary>
        public const int SA_MAX_INPUT_NUM = 128;
        public const int SA_MAX_OUTPUT_NUM = 128;
        public const int SA_MAX_PRESET_NUM = 256;
        /// <summary>
        /// MAX_INPUT_NUM and MAX_OUTPUT_NUM, 4 each, are the SizeConst of the per-channel arrays in
        /// tag_parameters, tag_parameters_send, tag_level and tag_param_name. Changing either one
        /// changes the byte layout the device receives. The 16-byte matrix arrays equal 4 × 4 only
        /// while both stay at 4.
        /// </summary>
        public const int MAX_INPUT_NUM = 4;
        public const int MAX_OUTPUT_NUM = 4;
        /// <summary>
        /// tag_dev reports MAX_OUTPUT_DELAY, 3000, as maxOutdelay. Its maxIndelay is written as the
        /// literal 5000, the same number as MAX_INPUT_DELAY.
        /// </summary>
        public const int MAX_INPUT_DELAY = 5000;
        public const int MAX_OUTPUT_DELAY = 3000;
        public const int MAX_INPUT_SELECT = 12;
        /// <summary>
        /// MAX_EQ_SECTION, 8, is the size the parameter constructors use to allocate every
        /// eqSection array. tag_eq.eqSection has a literal SizeConst of 8, so today each allocated
        /// array fills the declared layout exactly.
        /// </summary>
        public const int MAX_EQ_SECTION = 8;
        /// <summary>
        /// MAX_GEQ_SECTION, 31, is the length of tag_geq.eqSection. tag_geq(byte) also compares its
        /// argument with 31 and with MAX_NAME_CHAR (15) to pick a 31-band or 15-band default.
        /// </summary>
        public const int MAX_GEQ_SECTION = 31;
        public const int MAX_MIXER_OUTPUT = 4;
        public const int MAX_MIXER_INPUT = 4;
        public const int MAX_METER_NUM = 8;
        /// <summary>
        /// FIR_TAPS sets the float count of tag_fir. With four outputs, tag_parameters_send carries
        /// 4 × 1024 × 4 = 16384 bytes of coefficients. That alone spans 64 fragments of
        /// MSG_DATA_LEN when the struct goes through sendToDsp(ip, msgtype, data).
        /// </summary>
        public const int FIR_TAPS = 1024;
        public const int SA_FIR_TAPS = 2048;
        /// <summary>
        /// Every name field is a fixed array of MAX_NAME_CHAR chars, except tag_dev.deviceName,
        /// which uses one more (16). tag_geq(byte) also uses this constant as the number 15.
        /// </summary>
        public const int MAX_NAME_CHAR = 15;
        public const int MAX_PRESET = 7;
        public const int MAX_NEW_PRESET = 256;
        public const int MAX_GPI = 256;
        public const int MAX_GPO = 256;
        public const byte MAX_WIFI_CHAR = 32;
        /// <summary>
        /// Gain bounds in whole units. tag_ceilling_status's comment uses the same -80 for the
        /// volume reported while muted.
        /// </summary>
        public const int MAX_GAIN = 12;
        public const int MIN_GAIN = -80;
        public const int MAX_AUX = 16;
        public const int MAX_MATRIX = 8;
        public const byte EQ_TONE_Band = 3;

        public const int SAreaPort = 8000;
        /// <summary>
        /// Every Msg, Msg_m and Msg_l constructor stores MSG_MAGIG, and tag_parameters and
        /// tag_ceilling_status reuse it. The (short) cast keeps the value unchanged, because 0x5AA5
        /// is 23205, which fits the Int16 magic fields.
        /// </summary>
        public const int MSG_MAGIG = (short)0x5AA5;
        public const int MSG_MAGIC_M = 0x5AA6;
        public const int MSG_MAGIC_L = 0x5AA7;
        /// <summary>
        /// 0xBCBA is 48314, which fits the UInt16 magic of tag_parameters_send but is above Int16's
        /// range. That is why only the UInt16 field takes it.
        /// </summary>
        public const int PARAMETER_MAGIC = 0xBCBA;

        /// <summary>
        /// DEVICE_TAG is the first byte of every tag_dev built by its constructor.
        /// </summary>
        public const int DEVICE_TAG = 0xBE;
        /// <summary>
        /// Payload capacities of Msg, Msg_m and Msg_l. MSG_PACKET_LEN adds the 16-byte header to
        /// the normal payload: magic 2 + dsp_MAC 6 + data_len 2 + pkt_total_num 2 + pkt_no 2 +
        /// msg_type 1 + preset_no 1 = 16, and 16 + 256 = 272.
        /// </summary>
        public const int MSG_DATA_LEN = 256;
        public const int MSG_DATA_LEN_M = 512;
        public const int MSG_DATA_LEN_L = 1024;
        public const int MSG_PACKET_LEN = (16 + MSG_DATA_LEN);
        public const int MSG_HEADER_LEN = (16);
        public const int Msgheader = MSG_HEADER_LEN;
        public const int UNIQUE_ID_SIZE = 16;
        /// <summary>
        /// kON is 0xFF, not 1, while the o- and k-prefixed pairs below use 0 and 1. tag_color uses
        /// kON to set each colour channel and A to 255.
        /// </summary>
        public const byte kOFF = 0;
        public const byte kON = 0xFF;
        public const byte oMUTE = 0;
        public const byte oUNMUTE = 1;
        public const byte kLINK = 1;
        public const byte kUNLINK = 0;
        public const byte kINPHASE = 0;
        public const byte kOUTPHASE = 1;
        /// <summary>
        /// oBYPASS is the value tag_delay(byte) writes into bypass, so a delay built that way
        /// starts at 0 in that byte.
        /// </summary>
        public const byte oBYPASS = 0;
        public const byte oUNBYPASS = 1;
        public const byte kUNROUNTING = 0;
        public const byte kROUNTING = 1;
        public const byte kLOWPASS = 0;
        public const byte kHIGHPASS = 1;
        public const byte kSTATIC = 0;
        public const byte kDHCP = 1;
        /// <summary>
        /// Positions 0 to 4, repeated as the members of the tagCmd enum. kNumVal equals the count
        /// of the four constants before it.
        /// </summary>
        public const byte kWay = 0;
        public const byte kChannel = 1;
        public const byte kData1 = 2;
        public const byte kData2 = 3;
        public const byte kNumVal = 4;
        /// <summary>
        /// Sub-command numbers 0 to 5 for Wi-Fi control. MAX_WIFI_CHAR is declared as a byte,
        /// unlike the other size constants.
        /// </summary>
        public const byte kWIFIoff = 0;
        public const byte kWIFIon = 1;
        public const byte kWIFIgetState = 2;
        public const byte kWIFIsetPass = 3;
        public const byte kWIFIsetAPssid = 4;
        public const byte kWIFIsetAPpass = 5;
        public enum Name_CMD : byte
        {
            READ = 0,
            WRITE = 1,
        }
        public enum DataType : byte
        {
            CH_NAME = 0,
            PRESET_NAME = 1,
        }
        public enum kControl : byte
        {
            /// <summary>
            /// Several on/off pairs share this one byte enum, so names share values. kINPUT, kMUTE,
            /// kINPHASE, kBYPASS, kUNROUNTING, kLOWPASS and kSTATIC are all 0, and their partners
            /// are all 1. A stored value cannot show which pair it came from, and Enum.ToString may
            /// return any alias of that number.
            /// </summary>
            kINPUT = 0,
            kOUTPUT = 1,
            kMUTE = 0,
            kUNMUTE = 1,
            kINPHASE = 0,
            kOUTPHASE = 1,
            kBYPASS = 0,
            kUNBYPASS = 1,
            kUNROUNTING = 0,
            kROUNTING = 1,
            kLOWPASS = 0,
            kHIGHPASS = 1,
            kSTATIC = 0,
            kDHCP = 1,

        }


        public enum kEqType : byte
        {
            /// <summary>
            /// The EQ shapes are numbered 0 to 4. eq_tpye below lists them in this order.
            /// </summary>
            kParametric = 0,
            kLowShelf = 1,
            kHighShelf = 2,
            kLowpass = 3,
            kHighpass = 4,

        }
        public enum PEQ_type : byte
        {
            /// <summary>
            /// PEQ_type and eq_type each define only the value 0, which the trailing comments tie
            /// to kParametric.
            /// </summary>
            PEQ_PEAK = 0, // kEqType.kParametric
        }
        public enum eq_type : byte
        {
            eq_BAND_PASS_1OCT = 0, // kEqType.kParametric
        }
        /// <summary>
        /// All five kEqType members are listed in value order, so eq_tpye[i] == (kEqType)i for i
        /// from 0 to 4. Any index outside that range throws.
        /// </summary>
        public kEqType[] eq_tpye = { kEqType.kParametric, kEqType.kLowShelf, kEqType.kHighShelf, kEqType.kLowpass, kEqType.kHighpass };
        /// <summary>
        /// Has 21 entries. Index 0 holds -1, and indexes 1 to 20 hold each of 0 to 19 exactly once,
        /// the same range of values as kXover. Being an instance field, it is allocated again for
        /// every DataStruct object.
        /// </summary>
        public sbyte[] xover_type = { -1, 8, 0, 9, 1, 16, 10, 2, 11, 3, 17, 12, 4, 13, 5, 18, 14, 6, 15, 7, 19 };

        /// <summary>
        /// Wraps one processor command in a single Msg with an all-zero name. The Cmd is marshaled,
        /// and pkt_total is the ceiling of size / MSG_DATA_LEN; for example, size 30 gives (30 +
        /// 255) / 256 = 1. The bytes are copied to the start of msg.data, and then the Msg is
        /// marshaled. val needs at least four entries, because the Cmd constructor reads val[0] to
        /// val[3].
        /// </summary>
        public static void sendToDsp(string ip, ProcID proc_id, byte cmd, Int16[] val)
        {
            char[] name = new char[MAX_NAME_CHAR];
            Cmd command = new Cmd((byte)proc_id, cmd, val, name);
            // Marshal.SizeOf gives the unmanaged size of the Cmd, which is how many bytes of buf
            // are copied. The loop below indexes msg.data with it, so it relies on that size
            // staying within msg.data's 256 bytes.
            int size = Marshal.SizeOf(command);
            byte[] buf = TConvert.StructToBytes(command);
            byte pkt_total = (byte)((size + MSG_DATA_LEN - 1) / MSG_DATA_LEN);
            // Fragment number and preset number are both 0. The constructor allocates a zeroed
            // dsp_MAC and the 256-byte data array that the loop fills.
            Msg msg = new Msg(MsgType.MSG_PARAM_CTRL_REQ, (byte)size, pkt_total, 0, 0);
            for (int i = 0; i < size; i++)
            {
                msg.data[i] = buf[i];
            }
            TConvert.StructToBytes(msg);
        }

        /// <summary>
        /// Same packing as the overload above, but the caller's name goes into the Cmd. The Cmd
        /// keeps a reference to that array, and the layout reserves MAX_NAME_CHAR chars for it.
        /// </summary>
        public static void sendToDsp(string ip, ProcID proc_id, byte cmd, Int16[] val, char[] name)
        {
            Cmd command = new Cmd((byte)proc_id, cmd, val, name);
            int size = Marshal.SizeOf(command);
            byte[] buf = TConvert.StructToBytes(command);
            byte pkt_total = (byte)((size + MSG_DATA_LEN - 1) / MSG_DATA_LEN);
            Msg msg = new Msg(MsgType.MSG_PARAM_CTRL_REQ, (byte)size, pkt_total, 0, 0);
            for (int i = 0; i < size; i++)
            {
                msg.data[i] = buf[i];
            }
            TConvert.StructToBytes(msg);
        }

        /// <summary>
        /// Builds a header-only Msg of the given type with data_len 0, one fragment, fragment
        /// number 0 and a zeroed 256-byte payload, then marshals it.
        /// </summary>
        public static void sendToDsp(string ip, MsgType msg_type)
        {
            TConvert.StructToBytes(new Msg(msg_type, 0, 1, 0, 0));
        }

        /// <summary>
        /// Copies size bytes from src starting at src_index into dest starting at dest_index, one
        /// byte at a time in increasing order. It checks no bounds of its own. An out-of-range
        /// index raises IndexOutOfRangeException partway through, after the earlier bytes are
        /// already copied. A size of 0 or less copies nothing.
        /// </summary>
        public static void memcpy(byte[] src, int src_index, byte[] dest, int dest_index, int size)
        {
            for (int i = 0; i < size; i++)
            {
                dest[dest_index + i] = src[src_index + i];
            }
        }

        /// <summary>
        /// Splits any marshalable struct into as many Msg fragments as its size needs. For a
        /// 600-byte struct, pkt_total_num = (600 + 255) / 256 = 3. Fragments 0 and 1 carry 256
        /// bytes each, and fragment 2 carries 600 − 2 × 256 = 88. One Msg and one data array serve
        /// every fragment: pkt_no and data_len are updated, the slice starting at i × MSG_DATA_LEN
        /// is copied in, and the Msg is marshaled before the next pass overwrites it.
        /// </summary>
        public static void sendToDsp(string ip, MsgType msgtype, object data)
        {
            int size = Marshal.SizeOf(data);
            byte[] buf = TConvert.StructToBytes(data);
            // Uses the parameterless struct constructor, so dsp_MAC stays null and preset_no stays
            // 0. data and magic are set by hand on the next lines.
            Msg msg = new Msg();
            msg.data = new byte[MSG_DATA_LEN];
            msg.magic = MSG_MAGIG;
            msg.pkt_total_num = (byte)((size + MSG_DATA_LEN - 1) / MSG_DATA_LEN);
            msg.msg_type = (byte)msgtype;
            // The counter is a byte compared with the UInt16 pkt_total_num. Each pass handles the
            // fragment whose number is i.
            for (byte i = 0; i < msg.pkt_total_num; i++)
            {
                // Only the last fragment can be short. A struct whose size is an exact multiple of
                // 256 ends with a full fragment; for example, 512 bytes gives two fragments of
                // 256.
                if (i == msg.pkt_total_num - 1)
                {
                    msg.data_len = (UInt16)(size - i * MSG_DATA_LEN);
                }
                else
                {
                    msg.data_len = MSG_DATA_LEN;
                }
                msg.pkt_no = i;
                // The slice starts at i × 256 in the marshaled buffer and lands at offset 0 of the
                // payload. Bytes past data_len keep whatever the previous fragment left there.
                memcpy(buf, i * MSG_DATA_LEN, msg.data, 0, msg.data_len);
                TConvert.StructToBytes(msg);
            }
        }

        public enum kInputSelect : byte
        {
            /// <summary>
            /// Source numbers start at 1, not 0. MAX_INPUT_SELECT, 12, equals the highest member,
            /// kPLUSE.
            /// </summary>
            kANALOG = 1,
            kDIGITAL1 = 2,
            kDIGITAL2 = 3,
            kDIGITAL3 = 4,
            kDIGITAL4 = 5,
            kDIGITAL5 = 6,
            kDIGITAL6 = 7,
            kDIGITAL7 = 8,
            kDIGITAL8 = 9,
            kSINE = 10,
            kPINK_NOSE = 11,
            kPLUSE = 12,
        }
        /// <summary>
        /// These are static fields, not constants, so any code can reassign them. They hold 1 and
        /// 0.
        /// </summary>
        public static byte kClip = (0x01);
        public static byte kUnClip = (0x00);

        /// <summary>
        /// Created during type initialization by tag_parameters(1). Copying this struct into a
        /// local copies its array references, so element writes through the copy still reach the
        /// shared arrays. Field assignments on the copy do not reach the shared value.
        /// </summary>
        public static tag_parameters parameters = new tag_parameters(1);

        /////////////////////////////////////////////////////////////////
        /// new struct
        /////////////////////////////////////////////////////////////////
        //https://docs.microsoft.com/en-us/dotnet/standard/native-interop/customize-struct-marshaling

        public struct tag_new_input
        {
            /// <summary>
            /// Full state of one input channel in the newer layout. It holds the name and source
            /// MAC, then gain, polarity and phantom settings, then gate, compressor, delay and
            /// high-pass blocks, two eight-section EQs, 16 aux sends, 8 matrix sends and the mix
            /// and grouping fields.
            /// </summary>
            public byte chID;
            public byte preset_no;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_NAME_CHAR)]
            public char[] name;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] InputSourceMAC;



            public byte input_select;
            public Int16 gain;
            public byte Phantom; //0: 48V, 1: 12V
            public byte pol; //0: in phase, 1 out of phase
            public tag_gate Gate;
            public tag_comp Comp;
            public tag_delay Delay;
            public tag_crossover HPF;
            public tag_eq EQ;
            public tag_eq EQH;
            /// <summary>
            /// Each tag_aux marshals as two bytes plus an Int16, 4 bytes. The 16 aux and 8 matrix
            /// sends therefore take 24 × 4 = 96 bytes.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_AUX)]
            public tag_aux[] SendAux; //with herit from tag_aux
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_MATRIX)]
            public tag_aux[] MATRIX; //with herit from tag_aux
            public Int16 PAN;
            public ulong SendTO;
            public byte CUE;
            public Int16 Volume;
            public byte Mute;
            public byte Link;
            public byte Group;
            public Int16 DCA;
            public byte Mute_Group;

            /// <summary>
            /// This constructor is where the arrays get allocated; default(tag_new_input) leaves
            /// name, InputSourceMAC, SendAux, MATRIX and both EQ section arrays null. Every EQ
            /// section starts as a default eq_attr, with bypass, freq, gain, q and type all 0. The
            /// aux and matrix sends start all zero.
            /// </summary>
            public tag_new_input(byte n)
            {
                chID = 0;
                preset_no = 0;
                name = new char[MAX_NAME_CHAR];
                InputSourceMAC = new byte[6];
                // kANALOG is 1. The cast through int still compiles into the byte field because
                // the value is a constant that fits.
                input_select = (int)kInputSelect.kANALOG;
                gain = 0;
                Phantom = 0;
                pol = (int)kControl.kINPHASE;
                Gate = new tag_gate();
                Comp = new tag_comp();
                Delay = new tag_delay();
                HPF = new tag_crossover();
                EQ = new tag_eq();
                // Eight sections match tag_eq's SizeConst of 8. EQ is a field of this struct, so
                // assigning EQ.eqSection changes the stored value, not a copy.
                EQ.eqSection = new tag_eq.eq_attr[8]; //Support with Parametric Main
                for (int i = 0; i < 8; i++)
                {
                    EQ.eqSection[i] = new tag_eq.eq_attr();
                }
                EQH = new tag_eq();
                EQH.eqSection = new tag_eq.eq_attr[8]; //Support with Parametric Tone
                for (int i = 0; i < 8; i++)
                {
                    EQH.eqSection[i] = new tag_eq.eq_attr();
                }
                SendAux = new DataStruct.tag_aux[MAX_AUX];
                MATRIX = new DataStruct.tag_aux[MAX_MATRIX];
                PAN = 0;
                SendTO = 0;
                CUE = 0;
                Volume = 0;
                Mute = 0;
                Link = 0;
                Group = 0;
                DCA = 0;
                Mute_Group = 0;
            }
        };
        public static int SizeMSG_Channel =
            Marshal.SizeOf(typeof(msg_Channel));


        /// <summary>
        /// State of one output channel in the newer layout. It holds main and tone EQs, delay,
        /// crossover, RMS and peak limiters, an FIR bypass byte, then the routing, gain, volume,
        /// mute, polarity, link and group fields.
        /// </summary>
        public struct tag_new_output
        {
            public byte chID;
            public byte preset_no;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_NAME_CHAR)]
            public char[] name;
            public tag_eq EQ;
            public tag_eq EQH;
            public tag_delay Delay;
            public tag_crossover XOVER;
            public tag_dynamic rms_limit;
            public tag_dynamic peak_limit;
            public byte FirBypass;
            public ulong SendTO;
            public byte CUE;
            public Int16 Gain;
            public Int16 Volume;
            public byte Mute;

            public byte pol;
            public byte Link;
            public byte Group;

            /// <summary>
            /// Unlike tag_new_input, this constructor fills in non-zero defaults. Each main EQ
            /// section is bypassed (1), with q 300, type 17 and freq from kStruct.DefaultEQfreq[i].
            /// The tone EQ is bypassed as a whole. Both crossover filters are bypassed with type 3,
            /// the high-pass at 50 and the low-pass at 100. Mute starts at 1.
            /// </summary>
            public tag_new_output(byte n)
            {
                chID = 0;
                preset_no = 0;
                name = new char[MAX_NAME_CHAR];
                EQ = new tag_eq();
                EQ.eqSection = new tag_eq.eq_attr[8]; //Support with Parametric Main
                EQH = new tag_eq();
                EQH.eqSection = new tag_eq.eq_attr[8]; //Support with Parametric Tone
                // Only the tone EQ's block bypass is set. Its eight sections stay as default
                // eq_attr values, all zero.
                EQH.bypass = 1;
                for (int i = 0; i < 8; i++)
                {
                    EQH.eqSection[i] = new tag_eq.eq_attr();
                    EQ.eqSection[i] = new tag_eq.eq_attr();
                    EQ.eqSection[i].bypass = 1;
                    // kStruct.DefaultEQfreq needs at least eight entries, one per section. The
                    // UInt16 cast fits its values into the freq field.
                    EQ.eqSection[i].freq = (UInt16)kStruct.DefaultEQfreq[i];
                    // The trailing comment reads 300 as 3.00, so q in this struct counts
                    // hundredths.
                    EQ.eqSection[i].q = 300;  //3.00
                    EQ.eqSection[i].gain = 0;
                    EQ.eqSection[i].type = 17;
                }
                Delay = new tag_delay();
                XOVER = new tag_crossover();
                // XOVER is a field of this struct, so these nested assignments change the stored
                // highpass and lowpass values directly.
                XOVER.highpass.freq = 50;
                XOVER.highpass.type = 3;
                XOVER.highpass.bypass = 1;

                XOVER.lowpass.freq = 100;
                XOVER.lowpass.type = 3;
                XOVER.lowpass.bypass = 1;

                rms_limit = new tag_dynamic();
                peak_limit = new tag_dynamic();
                FirBypass = 0x00;
                SendTO = 0;
                CUE = 0;
                Gain = 0;
                Volume = 0;
                Mute = 1;
                pol = (int)kControl.kINPHASE;
                Link = 0;
                Group = 0;
            }
        };


        public struct tag_delay
        {
            /// <summary>
            /// bypass followed by ms, which is the order of DelayCmd's DELAY_BYPASS (1) and
            /// DELAY_MSEC (2). tag_delay(byte) writes oBYPASS (0) and 0 ms, the same bytes as
            /// default(tag_delay).
            /// </summary>
            public byte bypass;
            public UInt16 ms;

            public tag_delay(byte n)
            {
                bypass = DataStruct.oBYPASS;
                ms = 0;
            }
        };

        public enum PortType : byte
        {
            /// <summary>
            /// Several names are aliases of the same numbers: Analog and ADC are 0, DANTE_INPUT is
            /// 1, AES_INPUT is 2 and BT_INPUT is 4.
            /// </summary>
            ANALOG = 0,
            DANTE = 1,
            AES_EBU = 2,
            AES67 = 3,
            BLUETOOTH = 4,
            Other = 5,
            DAC_STANDEN = 6,
            Analog = ANALOG,
            ADC = ANALOG,
            AES_INPUT = AES_EBU,
            DANTE_INPUT = DANTE,
            BT_INPUT = BLUETOOTH,
        }

        public struct tag_port
        {
            public byte port_id;    //not using in transmisson
            public byte port_num;
            public PortType port_type; //refer to enum  
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_NAME_CHAR)]
            public char[] name;
            public byte mute;
            public byte phase;
            public Int16 gain;
            public Int16 trim_level;
            public tag_delay delay;
            public byte phantom; //0: 48V, 1: 12V
            public byte Link;
            /// <summary>
            /// Allocates the name array and builds the nested delay with tag_delay(0). All numeric
            /// fields start at 0, and port_type starts as ANALOG.
            /// </summary>
            public tag_port(byte n)
            {
                port_id = 0;
                port_num = 0;
                port_type = PortType.ANALOG;
                name = new char[MAX_NAME_CHAR];
                mute = 0;
                phase = 0;
                gain = 0;
                trim_level = 0;
                delay = new tag_delay(0);
                phantom = 0;
                Link = 0;
            }
        };


        public struct tag_eq
        {

            /// <summary>
            /// One EQ block: an overall bypass byte followed by exactly eight marshaled eq_attr
            /// sections.
            /// </summary>
            public byte bypass;

            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
            public eq_attr[] eqSection;

            /// <summary>
            /// Takes SetEQ's bypass and the very same eqSection array, not a copy, then rewrites
            /// each section's freq with EQconstaint.DefaultEQfreq8. Because the array is shared,
            /// SetEQ's sections receive the default frequencies too. SetEQ.eqSection must be
            /// non-null and hold at least eight entries, or the loop throws.
            /// </summary>
            public tag_eq(tag_eq SetEQ)
            {
                bypass = SetEQ.bypass;
                eqSection = SetEQ.eqSection;
                //Update Freq
                for (int i = 0; i < 8; i++)
                {
                    eqSection[i].freq = EQconstaint.DefaultEQfreq8[i];
                }
            }
            /// <summary>
            /// Default block: the block itself is active (bypass 0), and all eight sections are
            /// bypassed (1) with gain 0, q 3, type 17 and freq from EQconstaint.DefaultEQfreq8[i].
            /// </summary>
            public tag_eq(byte n)
            {
                bypass = 0;
                eqSection = new eq_attr[8];
                for (byte i = 0; i < 8; i++)
                {
                    eqSection[i] = new eq_attr();
                    eqSection[i].bypass = 1;
                    eqSection[i].freq = EQconstaint.DefaultEQfreq8[i];
                    eqSection[i].gain = 0;
                    eqSection[i].q = 3;
                    eqSection[i].type = 17; //default
                }
            }
            public enum Mbp_attr_tag : byte
            {
                /// <summary>
                /// Numbered like oBYPASS and oUNBYPASS, 0 and 1.
                /// </summary>
                BYPASS = 0,
                UNBYPASS = 1,
            }
            /// <summary>
            /// With sequential layout each field is aligned to its own size. The one-byte bypass is
            /// followed by a pad byte, and the struct is padded to an even length. That makes 10
            /// bytes per section, 80 for the eight in tag_eq.
            /// </summary>
            public struct eq_attr
            {
                /// <summary>
                /// Field order matches PeqCmd after EQ_BYPASS_ALL: EQ_BYPASS (2) through EQ_TYPE
                /// (6) address bypass, freq, gain, q and type in that order.
                /// </summary>
                public byte bypass;
                public UInt16 freq;
                public Int16 gain;
                public UInt16 q;
                public byte type;
            }
        };
        public struct tag_geq
        {
            /// <summary>
            /// Graphic EQ block with room for MAX_GEQ_SECTION (31) sections, whatever band count is
            /// in use.
            /// </summary>
            public byte bypass;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_GEQ_SECTION)]
            public eq_attr[] eqSection;


            /// <summary>
            /// Takes SetEQ's bypass and the same section array, not a copy. Unlike tag_eq's copy
            /// constructor, it leaves the frequencies untouched.
            /// </summary>
            public tag_geq(tag_geq SetEQ)
            {
                bypass = SetEQ.bypass;
                eqSection = SetEQ.eqSection;
            }

            /// <summary>
            /// n selects the preset. With 15, sections 0–14 get frequencies from
            /// EQconstaint.DefaultGEQfreq15 and q 214, while sections 15–30 stay default structs
            /// with q 0. With 31, every section gets a frequency from DefaultGEQfreq31 and q 431.
            /// Any other n gives 31 sections from eq_attr(0), with freq 0 and q 300. The numbers
            /// held in the local width_type go into q; the width_type field stays 0.
            /// </summary>
            public tag_geq(byte n)
            {
                bypass = 0;

                eqSection = new eq_attr[MAX_GEQ_SECTION];
                if (n == (byte)DataStruct.MAX_NAME_CHAR)        // 15
                {
                    UInt16 width_type = 214;
                    for (int i = 0; i < n; i++)
                    {
                        eqSection[i] = new eq_attr(0);
                        eqSection[i].freq = EQconstaint.DefaultGEQfreq15[i];
                        eqSection[i].q = width_type;
                    }
                }
                else if (n == (byte)DataStruct.MAX_GEQ_SECTION) //31        
                {
                    UInt16 width_type = 431;
                    for (int i = 0; i < n; i++)
                    {
                        eqSection[i] = new eq_attr(0);
                        eqSection[i].freq = EQconstaint.DefaultGEQfreq31[i];
                        eqSection[i].q = width_type;
                    }
                }
                else
                {
                    for (int i = 0; i < MAX_GEQ_SECTION; i++)
                    {
                        eqSection[i] = new eq_attr(0);
                    }
                }
            }
            public struct eq_attr
            {
                /// <summary>
                /// Adds width_type and transform_type bytes after the fields it shares with
                /// tag_eq.eq_attr, so its marshaled size differs from that one.
                /// </summary>
                public byte bypass;
                public UInt16 freq;
                public Int16 gain;
                public UInt16 q;

                public byte type;
                public byte width_type;
                public byte transform_type;
                /// <summary>
                /// Every field is 0 except q, which gets 300.
                /// </summary>
                public eq_attr(byte n)
                {
                    bypass = 0;
                    freq = 0;
                    gain = 0;
                    q = 300;
                    type = 0;
                    width_type = 0;
                    transform_type = 0;

                }
            }


        };



        public struct tag_dynamic_exp
        {
            /// <summary>
            /// Field order matches DynamicsCMD: command value k addresses the k-th field. For
            /// example, DYNAMICS_KNEE = 7 is knee, the seventh field, and DYNAMICS_MODE = 10 is
            /// mode. The byte constructor writes the same all-zero bytes as
            /// default(tag_dynamic_exp).
            /// </summary>
            public byte bypass;
            public Int16 threshold;
            public UInt16 ratio;
            public UInt16 attack;
            public UInt16 hold;
            public UInt16 release;
            public UInt16 knee;
            public Int16 makeup_gain; //for extendec only

            public byte type;
            public byte mode;

            public tag_dynamic_exp(byte n)
            {
                bypass = 0;
                threshold = 0;
                ratio = 0;
                attack = 0;
                hold = 0;
                release = 0;
                knee = 0;
                makeup_gain = 0; //for extendec only
                type = 0;
                mode = 0;
            }
        }



        public struct tag_fir
        {
            /// <summary>
            /// A one-byte bypass followed by floats, which align to 4. The marshaled size is 1 + 3
            /// padding + 1024 × 4 = 4100 bytes.
            /// </summary>
            public byte bypass;//Biquad Bypass On/off
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = FIR_TAPS)]
            public float[] fir_coefs;

            /// <summary>
            /// Allocates a zeroed coefficient array of exactly FIR_TAPS entries.
            /// </summary>
            public tag_fir(byte n)
            {
                bypass = 0;
                fir_coefs = new float[FIR_TAPS];
            }
        };


        public struct tag_level
        {
            /// <summary>
            /// Meter arrays. The marshaled length is fixed by SizeConst at MAX_INPUT_NUM and
            /// MAX_OUTPUT_NUM, 4, whatever counts are passed to the constructor.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_INPUT_NUM)]
            public sbyte[] input_meter;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_OUTPUT_NUM)]
            public sbyte[] out_meter;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_OUTPUT_NUM)]
            public sbyte[] limit_meter;

            /// <summary>
            /// The arrays take the given counts. limit_meter uses the output count, like out_meter.
            /// </summary>
            public tag_level(int maxInput, int maxOutput)
            {
                input_meter = new sbyte[maxInput];
                out_meter = new sbyte[maxOutput];
                limit_meter = new sbyte[maxOutput];

            }
        }

        /* --- new struct ---*/
        public struct tag_dsp_level
        {
            /// <summary>
            /// Fifteen signed-byte meter arrays of 128 entries each, 15 × 128 = 1920 bytes.
            /// Input-side arrays use SA_MAX_INPUT_NUM and output-side arrays use SA_MAX_OUTPUT_NUM.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = SA_MAX_INPUT_NUM)]
            public sbyte[] HAlevel;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = SA_MAX_INPUT_NUM)]
            public sbyte[] GateLevel;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = SA_MAX_INPUT_NUM)]
            public sbyte[] GateTHlevel;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = SA_MAX_INPUT_NUM)]
            public sbyte[] CompLevel;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = SA_MAX_INPUT_NUM)]
            public sbyte[] CompTHlevel;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = SA_MAX_INPUT_NUM)]
            public sbyte[] INPUT_Limit;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = SA_MAX_INPUT_NUM)]
            public sbyte[] INPUT_PFLlevel;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = SA_MAX_INPUT_NUM)]
            public sbyte[] INPUT_AFLlevel;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = SA_MAX_OUTPUT_NUM)]
            public sbyte[] OutputLimit;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = SA_MAX_OUTPUT_NUM)]
            public sbyte[] OUTPUT_PFLlevel;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = SA_MAX_OUTPUT_NUM)]
            public sbyte[] OUTPUT_AFLlevel;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = SA_MAX_INPUT_NUM)]
            public sbyte[] INPUT_ANALOG_PORT_level;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = SA_MAX_INPUT_NUM)]
            public sbyte[] INPUT_DIGITAL_PORT_level;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = SA_MAX_OUTPUT_NUM)]
            public sbyte[] OUTPUT_ANALOG_PORT_level;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = SA_MAX_OUTPUT_NUM)]
            public sbyte[] OUTPUT_DIGITAL_PORT_level;

            /// <summary>
            /// Allocates each array at exactly its SizeConst length, so the marshaled image is
            /// filled in full.
            /// </summary>
            public tag_dsp_level(byte n)
            {
                HAlevel = new sbyte[SA_MAX_INPUT_NUM];
                GateLevel = new sbyte[SA_MAX_INPUT_NUM];
                GateTHlevel = new sbyte[SA_MAX_INPUT_NUM];
                CompLevel = new sbyte[SA_MAX_INPUT_NUM];
                CompTHlevel = new sbyte[SA_MAX_INPUT_NUM];
                INPUT_Limit = new sbyte[SA_MAX_INPUT_NUM];
                INPUT_PFLlevel = new sbyte[SA_MAX_INPUT_NUM];
                INPUT_AFLlevel = new sbyte[SA_MAX_INPUT_NUM];
                OutputLimit = new sbyte[SA_MAX_OUTPUT_NUM];
                OUTPUT_PFLlevel = new sbyte[SA_MAX_OUTPUT_NUM];
                OUTPUT_AFLlevel = new sbyte[SA_MAX_OUTPUT_NUM];
                INPUT_ANALOG_PORT_level = new sbyte[SA_MAX_INPUT_NUM];
                INPUT_DIGITAL_PORT_level = new sbyte[SA_MAX_INPUT_NUM];
                OUTPUT_ANALOG_PORT_level = new sbyte[SA_MAX_OUTPUT_NUM];
                OUTPUT_DIGITAL_PORT_level = new sbyte[SA_MAX_OUTPUT_NUM];
            }
        }
        ///////////
        public struct tag_status
        {
            /// <summary>
            /// Five eight-byte arrays followed by four single-byte fields. SizeConst is 8 for each
            /// array, while the constructor sizes them from its arguments.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] inMute;     //input mute
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] outMute;    //output mute
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] protec;     //dau output fault status
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] clip;       //dau output clip
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] temp;       //system tempature status
            public byte vdc;            //system whole protect
            public byte vac;            //system power ac on/off status
            public kMUTE sys_mute;      //system mute status
            public byte GroupID;        // Group ID

            /// <summary>
            /// inMute gets the input count, and the other four arrays get the output count.
            /// sys_mute starts as kMUTE.MUTE, and vdc, vac and GroupID start at 0.
            /// </summary>
            public tag_status(int maxInput, int maxOutput)
            {
                inMute = new byte[maxInput];
                outMute = new byte[maxOutput];
                protec = new byte[maxOutput];
                clip = new byte[maxOutput];
                temp = new byte[maxOutput];
                vdc = 0;
                vac = 0;
                sys_mute = kMUTE.MUTE;
                GroupID = 0;
            }
        }

        public struct tag_new_status
        {
            /// <summary>
            /// A single channel's status in one byte per field, selected by chID. The constructor
            /// sets every field to 0.
            /// </summary>
            public byte chID;
            public byte inMute;     //input mute
            public byte outMute;    //output mute
            public byte protec;     //dau output fault status
            public byte clip;       //dau output clip
            public byte temp;       //system tempature status
            public byte vdc;            //system whole protect
            public byte vac;            //system power ac on/off status
            public byte sys_mute;      //system mute status
            public byte GroupID;        // Group ID

            public tag_new_status(int maxInput, int maxOutput)
            {
                chID = 0;
                inMute = 0;
                outMute = 0;
                protec = 0;
                clip = 0;
                temp = 0;
                vdc = 0;
                vac = 0;
                sys_mute = 0;
                GroupID = 0;
            }
        }

        /// <summary>
        /// Eight, the same number as the SizeConst of tag_status's arrays.
        /// </summary>
        public const int MAX_CH = 8;

        public struct tag_ceilling_status
        {
            /// <summary>
            /// Starts with the same magic as Msg. The existing comments give the codes used in mute
            /// and ambient.
            /// </summary>
            public Int16 magic;
            public byte mute; //ceiling system mute //0:unmute, 1:mute, 2:standby, 3:emerygency
            public Int16 volume; // -12 ~ 6, when mute==1, val=-80
            public char temp;
            public byte smoke;
            public byte ambient;//False bit.motion:bit0, rain:bit1,star:bit2,thunder:bit3
            public byte relay; //Read need Only
            public byte smoke_val_ref;//Read need Only

            public tag_ceilling_status(byte n)
            {
                magic = MSG_MAGIG;
                mute = 0; //0:unmute, 1:mute, 2:standby, 3:emerygency
                volume = 0;
                temp = '\0';
                smoke = 0;
                ambient = 0; //motion, rain, start, thunder
                relay = 0; //removeAble(Phy Low 4bit), Fire, IC  
                smoke_val_ref = 0; //Fire Sensor Base Smoke Threshoud
            }
        }


        public struct tag_parameters
        {
            /// <summary>
            /// Whole-preset image with four inputs and four outputs: names, input delay and EQ, a
            /// 16-byte matrix, crossover, output EQ, delay, limiters, FIR bypass bytes and output
            /// settings. tag_parameters_send stores PARAMETER_MAGIC here and full FIR coefficient
            /// blocks in place of fir_bypass.
            /// </summary>
            public UInt16 magic;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_NAME_CHAR)]
            public char[] preset_name;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_INPUT_NUM)]
            public tag_input[] input;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_INPUT_NUM)]
            public tag_delay[] in_delay;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_INPUT_NUM)]
            public tag_eq[] in_eq;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = (16))]
            public byte[] matrix;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_OUTPUT_NUM)]
            public tag_crossover[] outxover;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_OUTPUT_NUM)]
            public tag_eq[] out_eq;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_OUTPUT_NUM)]
            public tag_delay[] out_delay;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_OUTPUT_NUM)]
            public tag_dynamic[] rms_limit;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_OUTPUT_NUM)]
            public tag_dynamic[] peak_limit;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_OUTPUT_NUM)]
            public byte[] fir_bypass;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_OUTPUT_NUM)]
            public tag_output[] output; // add name
            /// <summary>
            /// Private, but Marshal still writes it in its place in the sequence. Outside the
            /// struct, it cannot be read or set directly.
            /// </summary>
            tag_signal_gen signal_gen;
            public byte digitalFilter;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_OUTPUT_NUM)]
            public tag_eq[] out_eq_pre;
            public byte volume_mode;
            public kMUTE sys_mute;
            public byte GroupID;

            /// <summary>
            /// Allocates each array at its SizeConst length. The tag_input and tag_output elements
            /// are default values whose name arrays stay null.
            /// </summary>
            public tag_parameters(byte n)
            {
                magic = MSG_MAGIG;
                preset_name = new char[MAX_NAME_CHAR];
                input = new tag_input[MAX_INPUT_NUM];
                in_delay = new tag_delay[MAX_INPUT_NUM];
                in_eq = new tag_eq[MAX_INPUT_NUM];
                //Support with Parametric Main
                for (int i = 0; i < MAX_INPUT_NUM; i++)
                {
                    // in_eq[i] is an array element, so setting its eqSection field writes into the
                    // array itself. The eight sections inside are default eq_attr values, all
                    // zero.
                    in_eq[i].eqSection = new tag_eq.eq_attr[MAX_EQ_SECTION];
                }
                matrix = new byte[16];
                outxover = new tag_crossover[MAX_OUTPUT_NUM];
                out_eq = new tag_eq[MAX_OUTPUT_NUM];
                //Support with Parametric Main
                for (int i = 0; i < MAX_OUTPUT_NUM; i++)
                {
                    out_eq[i].eqSection = new tag_eq.eq_attr[MAX_EQ_SECTION];
                }
                out_delay = new tag_delay[MAX_OUTPUT_NUM];
                rms_limit = new tag_dynamic[MAX_OUTPUT_NUM];
                peak_limit = new tag_dynamic[MAX_OUTPUT_NUM];
                fir_bypass = new byte[MAX_OUTPUT_NUM];
                output = new tag_output[MAX_OUTPUT_NUM];
                signal_gen = new tag_signal_gen();
                // SHORT_DELAY_SHARP_ROLL_OFF is 18 in DigitalFilterCmd, the third value after 16.
                digitalFilter = (byte)DigitalFilterCmd.SHORT_DELAY_SHARP_ROLL_OFF;
                out_eq_pre = new tag_eq[MAX_OUTPUT_NUM];
                //Support with Parametric Tone
                for (int i = 0; i < MAX_OUTPUT_NUM; i++)
                {
                    out_eq_pre[i].eqSection = new tag_eq.eq_attr[MAX_EQ_SECTION];
                }
                volume_mode = 0;
                sys_mute = kMUTE.MUTE;
                GroupID = 0;
            }
        }
        public struct tag_parameters_send
        {
            /// <summary>
            /// Same field order as tag_parameters up to peak_limit. It then carries four full
            /// tag_fir blocks instead of four bypass bytes, and audio_mode in place of volume_mode.
            /// </summary>
            public UInt16 magic;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_NAME_CHAR)]
            public char[] preset_name;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_INPUT_NUM)]
            public tag_input[] input;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_INPUT_NUM)]
            public tag_delay[] in_delay;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_INPUT_NUM)]
            public tag_eq[] in_eq;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = (16))]
            public byte[] matrix;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_OUTPUT_NUM)]
            public tag_crossover[] outxover;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_OUTPUT_NUM)]
            public tag_eq[] out_eq;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_OUTPUT_NUM)]
            public tag_delay[] out_delay;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_OUTPUT_NUM)]
            public tag_dynamic[] rms_limit;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_OUTPUT_NUM)]
            public tag_dynamic[] peak_limit;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_OUTPUT_NUM)]
            public tag_fir[] out_fir;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_OUTPUT_NUM)]
            public tag_output[] output; // add name
            tag_signal_gen signal_gen;
            public byte digitalFilter;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_OUTPUT_NUM)]
            public tag_eq[] out_eq_pre;
            public byte audio_mode;
            public kMUTE sys_mute;
            public byte GroupID;

            /// <summary>
            /// Replaces the private signal_gen with one whose pulse_freq is 1000 and whose other
            /// fields are 0. Called on a copy of this struct, such as a value returned from a
            /// method, it changes only that copy.
            /// </summary>
            public void SetSigGen()
            {
                signal_gen = new tag_signal_gen();
                signal_gen.pulse_freq = 1000;
            }

            /// <summary>
            /// Differs from tag_parameters(byte) in storing PARAMETER_MAGIC and in allocating a
            /// zeroed FIR_TAPS coefficient array for each output.
            /// </summary>
            public tag_parameters_send(byte n)
            {
                magic = DataStruct.PARAMETER_MAGIC;
                preset_name = new char[DataStruct.MAX_NAME_CHAR];
                input = new tag_input[DataStruct.MAX_INPUT_NUM];
                in_delay = new tag_delay[DataStruct.MAX_INPUT_NUM];
                in_eq = new tag_eq[DataStruct.MAX_INPUT_NUM];
                //Support with Parametric Main
                for (int i = 0; i < DataStruct.MAX_INPUT_NUM; i++)
                {
                    in_eq[i].eqSection = new tag_eq.eq_attr[DataStruct.MAX_EQ_SECTION];
                }
                // 4 × 4 equals the SizeConst of 16 while both channel counts stay at 4.
                matrix = new byte[(4 * 4)];
                outxover = new tag_crossover[DataStruct.MAX_OUTPUT_NUM];
                out_eq = new tag_eq[DataStruct.MAX_OUTPUT_NUM];
                //Support with Parametric Tone
                for (int i = 0; i < DataStruct.MAX_OUTPUT_NUM; i++)
                {
                    out_eq[i].eqSection = new tag_eq.eq_attr[DataStruct.MAX_EQ_SECTION];
                }
                out_delay = new tag_delay[DataStruct.MAX_OUTPUT_NUM];
                rms_limit = new tag_dynamic[DataStruct.MAX_OUTPUT_NUM];
                peak_limit = new tag_dynamic[DataStruct.MAX_OUTPUT_NUM];
                out_fir = new tag_fir[DataStruct.MAX_OUTPUT_NUM];
                for (int i = 0; i < DataStruct.MAX_OUTPUT_NUM; i++)
                {
                    out_fir[i].fir_coefs = new float[DataStruct.FIR_TAPS];
                }
                output = new tag_output[DataStruct.MAX_OUTPUT_NUM];
                signal_gen = new tag_signal_gen();
                digitalFilter = (byte)DigitalFilterCmd.SHORT_DELAY_SHARP_ROLL_OFF;
                out_eq_pre = new tag_eq[DataStruct.MAX_OUTPUT_NUM];
                //Support with Parametric Tone
                for (int i = 0; i < DataStruct.MAX_OUTPUT_NUM; i++)
                {
                    out_eq_pre[i].eqSection = new tag_eq.eq_attr[DataStruct.MAX_EQ_SECTION];
                }
                audio_mode = 0;
                sys_mute = kMUTE.MUTE;
                GroupID = 0;
            }
        }

        public struct tag_dev
        {
            /// <summary>
            /// Device description: model, name, model name and version text, volume type, delay
            /// limits, IP mode, an IPv4 address in four bytes and a six-byte MAC.
            /// </summary>
            public byte tag;
            public byte modelID;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = DataStruct.MAX_NAME_CHAR + 1)]
            public char[] deviceName;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] modelName;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] ver;
            public byte VolumeType;
            public byte outputNumDSPuse;
            public UInt16 maxIndelay;
            public UInt16 maxOutdelay;
            public byte SubModel; //Sub Model Information by DAC
            public byte blank;
            public kIP_STATE iptype;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] ipaddr;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] mac;

            /// <summary>
            /// The argument becomes modelID. deviceName is 16 chars, and modelName and ver are 8
            /// each. iptype starts as STATIC, and the address and MAC bytes start at 0.
            /// </summary>
            public tag_dev(byte n)
            {
                tag = DEVICE_TAG;
                modelID = n;
                deviceName = new char[DataStruct.MAX_NAME_CHAR + 1];
                modelName = new char[8];
                ver = new char[8];
                VolumeType = (byte)VUType.NON_TYPE;
                outputNumDSPuse = 0;
                maxIndelay = 5000; // 5sec
                maxOutdelay = DataStruct.MAX_OUTPUT_DELAY; // 3 sec
                blank = 0;
                SubModel = 0;
                iptype = kIP_STATE.STATIC;
                ipaddr = new byte[4];
                mac = new byte[6];
            }
        }





        public struct tag_system_param
        {
            /// <summary>
            /// Only preset_name is public. The other fields are private, so code outside the struct
            /// cannot set them, yet they still take their places in the marshaled layout.
            /// </summary>
            byte preset_no;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = DataStruct.MAX_NAME_CHAR)]
            public char[] preset_name;
            byte sys_mute; //WHOLE SCENE MUTE-ON ?/OFF?
            byte group; //when sys_mute is ON, mute value is reference
            byte mode; // sendmode for option
            byte master_gain;
            byte future3;
            byte future4;
            byte future5;
            byte future6;
            byte future7;

            public tag_system_param(byte n)
            {

                preset_no = 0;
                preset_name = new char[MAX_NAME_CHAR];
                sys_mute = 0;
                mode = 0;
                group = 0;
                master_gain = 0; //0:fix master--, 1: fix master(-80 gain), 2: fix master(12 gain) 
                future3 = 0;
                future4 = 0;
                future5 = 0;
                future6 = 0;
                future7 = 0;
            }

        }

        public struct tag_color
        {
            /// <summary>
            /// Marshaled in the order R, G, B, enable, A. The byte constructor sets R, G, B and A
            /// to 255 through kON and enable to 0 through kOFF.
            /// </summary>
            public byte R;
            public byte G;
            public byte B;
            public byte enable;
            public byte A;

            public tag_color(byte n)
            {
                R = (int)DataStruct.kON;
                G = (int)DataStruct.kON;
                B = (int)DataStruct.kON;
                enable = (int)DataStruct.kOFF;
                A = (int)DataStruct.kON;
            }

        }



        public struct Cfg
        {
            /// <summary>
            /// Generic configuration packet: id picks the area from cfg_ID, cmd and typ pick the
            /// operation, and the payload is spread over typed arrays of fixed size.
            /// </summary>
            public DataStruct.cfg_ID id;
            public byte cmd;       // how to handle chID datas
            public byte typ;//up to 256 subcmd( read or write) if not necessary, set to zero
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = (16))]
            public byte[] Bdata;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = (4))]
            public int[] Idata;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = (2))]
            public double[] Ddata;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)] //Oversize: 4 -> 16
            public Int16[] val;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 64)]
            public char[] str1;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 64)]
            public char[] str2;

            /// <summary>
            /// Allocates each array at its SizeConst length: 16 bytes, 4 ints, 2 doubles, 16 Int16
            /// values and two 64-char strings. id starts as ID_WIFI.
            /// </summary>
            public Cfg(byte n)
            {
                id = DataStruct.cfg_ID.ID_WIFI;// SA version reference
                cmd = 0;
                typ = 0;
                Bdata = new byte[(16)];
                Idata = new int[(4)];
                Ddata = new double[(2)];
                val = new Int16[16]; //Oversize: 4 -> 16
                str1 = new char[64];
                str2 = new char[64];
            }
        }


        public struct Cmd_PC
        {
            /// <summary>
            /// Like Cmd, but proc_id is typed as ProcID and a kStruct.tag_module_header follows the
            /// name.
            /// </summary>
            public ProcID proc_id;    //PROC ID
            public byte cmd;         //command
            //on Dante, filter eq is separated for send command
            //so using 32 bit data to support
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 4)]
            public Int16[] val;       //parameter
            //for channel name
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_NAME_CHAR)]
            public char[] name; //unsigned char channel name
            public kStruct.tag_module_header hdr;

            /// <summary>
            /// Copies the same four val entries as Cmd and keeps the caller's CharName array. A val
            /// with fewer than four entries throws.
            /// </summary>
            public Cmd_PC(ProcID proc_id, byte cmd, Int16[] val, char[] CharName, kStruct.tag_module_header hdr)
            {
                this.proc_id = proc_id;
                this.cmd = cmd;
                this.val = new Int16[4];
                name = new char[MAX_NAME_CHAR];
                for (int i = 0; i < 4; i++) this.val[i] = val[i];
                name = CharName;
                this.hdr = hdr;
            }

        };

        public struct Cmd
        {
            /// <summary>
            /// The payload that the first two sendToDsp overloads place inside Msg.data: processor
            /// ID, command number, four Int16 values and a fixed-length name.
            /// </summary>
            public byte proc_id;    //PROC ID
            public byte cmd;         //command
            //on Dante, filter eq is separated for send command
            //so using 32 bit data to support
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 4)]
            public Int16[] val;       //parameter
            //for channel name
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_NAME_CHAR)]
            public char[] name; //unsigned char channel name
            /// <summary>
            /// Copies val[0] to val[3] into a fresh four-element array, so a longer val is
            /// truncated and a shorter one throws IndexOutOfRangeException. The name array
            /// allocated first is then replaced by CharName, so the struct holds the caller's array
            /// itself. Later changes to that array show up in the Cmd.
            /// </summary>
            public Cmd(byte proc_id, byte cmd, Int16[] val, char[] CharName)
            {
                this.proc_id = proc_id;
                this.cmd = cmd;
                this.val = new Int16[4];
                name = new char[MAX_NAME_CHAR];
                for (int i = 0; i < 4; i++) this.val[i] = val[i];
                name = CharName;
            }

        };

        public enum ProcID : byte
        {
            /// <summary>
            /// Processor numbers 0 to 22 are consecutive, and ID_PC jumps to 101.
            /// </summary>
            ID_INPUT = 0,
            ID_DELAY = 1,
            ID_EQ = 2,
            ID_MIXER = 3,
            ID_XOVER = 4,
            ID_FIR = 5,
            ID_RMS_LIMIT = 6,
            ID_PEAK_LIMIT = 7,
            ID_OUTPUT = 8,
            ID_SIGNAL_GEN = 9,
            ID_DIGITAL_FILTER = 10,
            ID_EQ_PRE = 11,
            ID_AUDIO_MODE = 12,
            ID_SYS_MUTE = 13,
            ID_GROUP_ID = 14,
            ID_PRESET_Name = 15,
            ID_PARALLEL = 16,
            ID_BRIDGE = 17,
            ID_PITCH_SHIF = 18,
            ID_MASTER_GAIN = 19,
            ID_GEQ = 20,
            ID_DYNAMICS = 21,
            ID_BEQ = 22,
            ID_PC = 101,
            /// <summary>
            /// ID_SYSTEM is 13, PROC_DEIVE is 15, PROC_GROUP is 14, and SYS is 12, the same number
            /// as ID_AUDIO_MODE. A stored 12 is therefore both SYS and ID_AUDIO_MODE.
            /// </summary>
            ID_SYSTEM = ID_SYS_MUTE,
            PROC_DEIVE = ID_PRESET_Name,
            PROC_GROUP = ID_GROUP_ID,
            SYS = ID_SYS_MUTE - 1, // SYS + 1 is the system mute
        }

        /// <summary>
        /// Command byte under ID_INPUT / ID_OUTPUT: the same numbers as InputCmd / OutputCmd.
        /// </summary>
        public enum DSP_HEADER_CMD : byte
        {
            /// <summary>
            /// ID_SYSTEM (1) has the same value as ID_INPUT_CH_VOLUME, because INPUT_GAIN is 1.
            /// ID_OUTPUT_NAME (OUTPUT_NAME, 5) has the same value as ID_CH_LINK (INPUT_LINK, 5). A
            /// switch over this enum cannot list both names of one value.
            /// </summary>
            ID_SYSTEM = 1,
            ID_INPUT_CH_VOLUME = InputCmd.INPUT_GAIN,
            ID_MUTE = InputCmd.INPUT_MUTE,
            ID_INPUT_CH_INVERT = InputCmd.INPUT_AUX_POL,
            ID_ROUTER = InputCmd.INPUT_SELECT,
            ID_CH_LINK = InputCmd.INPUT_LINK,
            ID_INPUT_NAME = InputCmd.INPUT_NAME,
            ID_OUTPUT_NAME = OutputCmd.OUTPUT_NAME,
            /// <summary>
            /// ID_DCA and ID_DCA_ASSIGN take INPUT_BT_GAIN and INPUT_BT_MUTE, 10 and 11.
            /// ID_MUTE_GROUP_ASSIGN takes INPUT_AUX_MUTE, 8.
            /// </summary>
            ID_DCA = InputCmd.INPUT_BT_GAIN,
            ID_DCA_ASSIGN = InputCmd.INPUT_BT_MUTE,
            ID_MUTE_GROUP_ASSIGN = InputCmd.INPUT_AUX_MUTE,
        }

        public enum ParameterID
        {
            /// <summary>
            /// An int-based copy of two ProcID numbers, 1 and 8.
            /// </summary>
            ID_DELAY = ProcID.ID_DELAY,
            ID_OUTPUT = ProcID.ID_OUTPUT,
        }

        /// <summary>
        /// Carried in tag_module_header.GroupID of a PC parameter request.
        /// </summary>
        public enum PacketType : byte
        {
            PK_MODULEALL = 0, // device data, not a group
            /// <summary>
            /// Takes its number from ParamType.ALL_CHANNEL_DATA. As a byte enum, that value has to
            /// fit in 0 to 255 for this line to compile.
            /// </summary>
            PK_GETDATA = ParamType.ALL_CHANNEL_DATA,
        }

        public enum InputCmd : byte {
            /// <summary>
            /// Numbered from 1 upward: GAIN 1, MUTE 2, POL 3, SELECT 4, LINK 5, NAME 6, AUX 7–9, BT
            /// 10–12 and PHANTOM 13. tag_input declares mute before gain, so command numbers do not
            /// follow its field order.
            /// </summary>
            INPUT_GAIN = 1,
            INPUT_MUTE,
            INPUT_POL,
            INPUT_SELECT,
            INPUT_LINK,
            INPUT_NAME,
            INPUT_AUX_GAIN,
            INPUT_AUX_MUTE,
            INPUT_AUX_POL,
            INPUT_BT_GAIN,
            INPUT_BT_MUTE,
            INPUT_BT_POL,
            INPUT_PHANTOM,
        }

        public enum DelayCmd : byte
        {
            DELAY_BYPASS = 1,
            DELAY_MSEC,
        }

        public enum PeqCmd : byte
        {
            /// <summary>
            /// EQ_BYPASS_ALL is 1 and acts on the tag_eq block's own bypass. Numbers 2 to 6 address
            /// the section fields, EQ_RESET is 7 and EQ_NON is 8.
            /// </summary>
            EQ_BYPASS_ALL = 1,
            EQ_BYPASS,
            EQ_FREQ,
            EQ_GAIN,
            EQ_QVALUE,
            EQ_TYPE,
            EQ_RESET,
            EQ_NON,
        }
        public enum MixerCmd : byte
        {
            MIXER_SWITCH = 1,
            SUMOUT_SWITCH,
        }

        public enum XoverCmd : byte
        {
            /// <summary>
            /// Numbers 1 to 6 cover bypass, type and freq of the high-pass and then of the
            /// low-pass, matching tag_crossover's field order with highpass first. NON_CMD and
            /// XOVER_NON are both 7.
            /// </summary>
            XOVER_HIGHPASS_BYPASS = 1,
            XOVER_HIGHPASS_TYPE,
            XOVER_HIGHPASS_FREQ,
            XOVER_LOWPASS_BYPASS,
            XOVER_LOWPASS_TYPE,
            XOVER_LOWPASS_FREQ,
            NON_CMD,
            XOVER_NON = NON_CMD,
        }
        public enum FIR_Cmd : byte
        {
            FIR_BYPASS = 1,
            FIR_COEFFS,

        }
        public enum RMS_LimitCmd : byte
        {
            /// <summary>
            /// Covers bypass, threshold, rms_tc and decay of tag_dynamic. PeakLimitCmd covers
            /// bypass, threshold, hold and decay, so each limiter uses four of that struct's five
            /// fields.
            /// </summary>
            RMS_LIMIT_BYPASS = 1,
            RMS_LIMIT_THERSHOLD,
            RMS_LIMIT_RMS_TC,
            RMS_LIMIT_DECAY,
        }
        public enum PeakLimitCmd : byte
        {
            PEAK_LIMIT_BYPASS = 1,
            PEAK_LIMIT_THERSHOLD,
            PEAK_LIMIT_HOLD,
            PEAK_LIMIT_DECAY
        }
        public enum OutputCmd : byte
        {
            /// <summary>
            /// Explicit values 1 to 6. The first five line up with InputCmd's GAIN, MUTE, POL, LINK
            /// and NAME only by name, since INPUT_LINK is 5 and INPUT_NAME is 6.
            /// </summary>
            OUTPUT_GAIN = 1,
            OUTPUT_MUTE = 2,
            OUTPUT_POL = 3,
            OUTPUT_LINK = 4,
            OUTPUT_NAME = 5,
            OUTPUT_PORT_SELECT = 6,

        }
        public enum SignalGenCmd : byte
        {
            /// <summary>
            /// Values 1 to 3 follow tag_signal_gen's field order: sine_freq, pulse_freq,
            /// pulse_duty.
            /// </summary>
            SINE_FREQ = 1,
            PULSE_FREQ,
            PULSE_DUTY,
        }
        public enum DigitalFilterCmd : byte
        {
            /// <summary>
            /// Numbering starts at 16: SLOW_ROLL_OFF is 17, SHORT_DELAY_SHARP_ROLL_OFF 18,
            /// SHORT_DELAY_SLOW_ROLL_OFF 19 and SUPPER_SLOW_ROLL_OFF 20.
            /// </summary>
            SHARP_ROLL_OFF = 16,
            SLOW_ROLL_OFF,
            SHORT_DELAY_SHARP_ROLL_OFF,
            SHORT_DELAY_SLOW_ROLL_OFF,
            SUPPER_SLOW_ROLL_OFF,
        }

        public enum Pitch_ShiftCmd : byte
        {
            SHIFT_BYPASS = 1,
            SHIFT_LEVEL,
            SHIFT_BYPASS_THRU,
            /// <summary>
            /// SetValue is 2, the same as SHIFT_LEVEL, and BypassUpdate is 1, the same as
            /// SHIFT_BYPASS. SHIFT_BYPASS_THRU alone is 3.
            /// </summary>
            SetValue = SHIFT_LEVEL,
            BypassUpdate = SHIFT_BYPASS
        }

        public enum DynamicsCMD : byte
        {
            DYNAMICS_BYPASS = 1,
            DYNAMICS_THRESHOLD,
            DYNAMICS_RATIO,
            DYNAMICS_ATTACK,
            DYNAMICS_HOLD,
            DYNAMICS_RELEASE,
            DYNAMICS_KNEE,
            DYNAMICS_OUTPUT_GAIN,
            DYNAMICS_TYPE,
            DYNAMICS_MODE,
            /// <summary>
            /// Threshold and thresh are both 2. Each alias equals the DYNAMICS_ member it names.
            /// </summary>
            Threshold = DYNAMICS_THRESHOLD,
            thresh = DYNAMICS_THRESHOLD,
            Ratio = DYNAMICS_RATIO,
            Attack = DYNAMICS_ATTACK,
            Hold = DYNAMICS_HOLD,
            Release = DYNAMICS_RELEASE,
        }

        public struct tag_Debug
        {
            /// <summary>
            /// tag_Debug and tag_DebugByte share one layout. They differ only in cmd being a byte
            /// or a DSPdebug_CMD, and in the 200-element tail being chars or raw bytes.
            /// </summary>
            public byte Header;
            public byte cmd;
            public Int16 data1;
            public int data2;
            public double data3;
            public double data4;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 200)]
            public char[] strData;
        }

        public struct tag_DebugByte
        {
            public byte Header;
            public DSPdebug_CMD cmd;
            public Int16 data1;
            public int data2;
            public double data3;
            public double data4;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 200)]
            public byte[] strData;
        }

        public struct tag_afs
        {
            public byte bypass;     //yes 1, no 0
            public Int16 val;          //if not using leave this with 0
        }

        public struct tag_aux
        {
            /// <summary>
            /// Two one-byte flags and an Int16 level, 4 marshaled bytes per send.
            /// </summary>
            public byte ON;    //config with 0 and 1
            public byte PRE;   //POST 0  PRE 1
            public Int16 SendLevel;
        }

        public struct tag_beq
        {
            /// <summary>
            /// Band settings held as floats, followed by two three-float coefficient arrays.
            /// </summary>
            public byte cal_eq_type;
            public byte bypass;
            public float freq;
            public float gain;
            public float q;
            public byte typ;
            public byte width_type;
            public byte transform_type;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = (3))]
            public float[] coef_a;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = (3))]
            public float[] coef_b;
        };

        public struct tag_comp
        {
            public byte bypass;
            public Int16 threshold;
            public UInt16 ratio;
            public UInt16 attack;
            public UInt16 release;
            public Int16 OutputGain;
            public UInt16 knee;
        };

        public struct tag_crossover
        {
            /// <summary>
            /// Each xover is a bypass byte, a type byte and a UInt16 freq, 4 bytes. Highpass comes
            /// first, which is the order XoverCmd numbers them.
            /// </summary>
            public xover highpass;
            public xover lowpass;

            public struct xover
            {
                public byte bypass;     //yes 1, no 0
                public byte type;
                public UInt16 freq;
            }
        }

        public struct tag_dynamic
        {
            /// <summary>
            /// Shared by the RMS and peak limiters of tag_parameters and tag_new_output, with each
            /// limiter addressing four of these fields through its own command enum.
            /// </summary>
            public byte bypass;//Biquad Bypass On/off
            public Int16 threshold;
            public UInt16 rms_tc;
            public UInt16 hold;
            public UInt16 decay;
        }

        public struct tag_gate
        {
            public byte bypass;
            public Int16 threshold;
            public UInt16 range; // 46-890
            public UInt16 attack;// 2-300
            public Int16 hold;// 0-2000
            public UInt16 decay; //2-1000
        };

        public struct tag_input
        {
            /// <summary>
            /// Same fields as the InputCmd numbers, with mute stored first. The name is
            /// MAX_NAME_CHAR chars.
            /// </summary>
            public byte mute;
            public Int16 gain;      //for update need total gain 
            public byte pol;
            public byte input_select;
            public byte LinkGroup;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_NAME_CHAR)]
            public char[] name;
        };

        public struct tag_name
        {
            /// <summary>
            /// Wraps one fixed name so that arrays of names can be declared as ByValArray of
            /// structs in tag_param_name.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_NAME_CHAR)]
            public char[] name;
        };

        public struct tag_new_param_name
        {
            /// <summary>
            /// One name record, located by the chWay and name_num bytes.
            /// </summary>
            public byte chWay;
            public byte name_num;
            public tag_name data_name;
        }

        public struct tag_output
        {
            public byte mute;
            public Int16 gain;  //for update need total gain 
            public byte pol;
            public byte LinkGroup;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_NAME_CHAR)]
            public char[] name;
        };

        public struct tag_param_name
        {
            /// <summary>
            /// 4 input names, 4 output names and 7 preset names, each MAX_NAME_CHAR chars, 15 names
            /// in all.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_INPUT_NUM)]
            public tag_name[] input_name;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_OUTPUT_NUM)]
            public tag_name[] output_name;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MAX_PRESET)]
            public tag_name[] preset_name;
        }

        public struct tag_signal_gen
        {
            /// <summary>
            /// tag_parameters_send.SetSigGen writes 1000 into pulse_freq. default(tag_signal_gen)
            /// has all three fields at 0.
            /// </summary>
            public UInt16 sine_freq;
            public UInt16 pulse_freq;
            public byte pulse_duty;

        }

        /////////////////////////////////////
        //Ping Pong Protocol Commands
        /////////////////////////////////////
        ///

        public enum SAmsgType : byte
        {
            /// <summary>
            /// Same names as the first MsgType members but numbered separately, so the same name
            /// has different values: MSG_HANDSHAKE_REQ is 3 here and 11 in MsgType, and
            /// MSG_STATUS_SET is 15 here and 27 there.
            /// </summary>
            MSG_PARAM_CTRL_REQ = 1,
            MSG_PARAM_CTRL_RES,
            MSG_HANDSHAKE_REQ,
            MSG_HANDSHAKE_RES,
            MSG_HEARTBEAT_REQ,
            MSG_HEARTBEAT_RES,
            MSG_DEV_SEARCH_REQ,
            MSG_DEV_SEARCH_RES,
            MSG_DEV_CONN_REQ,
            MSG_DEV_CONN_RES,
            MSG_DEV_DISCONN_REQ,
            MSG_DEV_DISCONN_RES,
            MSG_STATUS_REQ,
            MSG_STATUS_RES,
            MSG_STATUS_SET
        }

        public enum SAprocID : byte
        {
            SYS_GAIN = 1,
            SYS_MUTE = 2,
            SYS_RELAY = 3,
        }

        public enum MsgSize : byte
        {
            /// <summary>
            /// Values 0 to 2 in a byte enum.
            /// </summary>
            MSG_NORMAL = 0,
            MSG_MEDIUM = 1,
            MSG_LARGE = 2,
        }

        public enum MsgType : byte
        {
            /// <summary>
            /// Values run on from 1 without gaps, so inserting a member shifts the number of every
            /// member after it. The names after the alias comment reuse earlier numbers; for
            /// example, MSG_PING_REQ equals MSG_DEV_CONN_REQ, which is 19. MSG_NON is 0xFF.
            /// </summary>
            MSG_PARAM_CTRL_REQ = 1,
            MSG_PARAM_CTRL_RES,
            MSG_SCENE_LOAD_REQ,
            MSG_SCENE_LOAD_RES,
            MSG_SCENE_SAVE_REQ,
            MSG_SCENE_SAVE_RES,
            MSG_PRESET_SAVE_REQ,
            MSG_PRESET_SAVE_RES,
            MSG_PRESET_LOAD_REQ,
            MSG_PRESET_LOAD_RES,
            MSG_HANDSHAKE_REQ,
            MSG_HANDSHAKE_RES,
            MSG_HEARTBEAT_REQ,
            MSG_HEARTBEAT_RES,
            MSG_DEV_SEARCH_REQ,
            MSG_DEV_SEARCH_RES,
            MSG_DEV_CONFIG_REQ,
            MSG_DEV_CONFIG_RES,
            MSG_DEV_CONN_REQ,
            MSG_DEV_CONN_RES,
            MSG_DEV_DISCONN_REQ,
            MSG_DEV_DISCONN_RES,
            /// <summary>
            /// The existing 23 agrees with the count: 11 request and response pairs before it take
            /// 1 to 22.
            /// </summary>
            MSG_LEVEL_GET_REQ, //23
            MSG_LEVEL_GET_RES,
            MSG_STATUS_REQ,
            MSG_STATUS_RES,
            MSG_STATUS_SET,
            MSG_GPIO_SET_REQ,
            MSG_GPIO_SET_RES,
            MSG_GPI_GET_REQ,
            MSG_GPI_GET_RES,
            MSG_GPO_GET_REQ,
            MSG_GPO_GET_RES,
            MSG_FIR_REQ,
            MSG_FIR_RES,
            MSG_FIR_DATA_REQ,
            MSG_FIR_DATA_RES,
            MSG_RUN_APP_REQ,
            MSG_RUN_APP_RES,
            MSG_RUN_BOOTMODE_REQ,
            MSG_RUN_BOOTMODE_RES,
            MSG_FIRMWARE_UPDATE_REQ,
            MSG_FIRMWARE_UPDATE_RES,
            MSG_UPDATE_SUCCESS_RES,
            MSG_FACTORY_RESET_REQ,
            MSG_FACTORY_RESET_RES,
            MSG_BACKUP_REQ,
            MSG_BACKUP_RES,
            MSG_NAME_REQ,
            MSG_NAME_RES,
            MSG_DBID_SET,
            MSG_DBID_GET,
            MSG_DBID_RES,
            MSG_COLOR_SET,
            MSG_COLOR_GET,
            MSG_COLOR_RES,
            MSG_DHCP_CHECKING,
            MSG_INPUT_SAVE_REQ,
            MSG_INPUT_SAVE_RES,
            MSG_INPUT_LOAD_REQ,
            MSG_INPUT_LOAD_RES,
            MSG_OUTPUT_SAVE_REQ,
            MSG_OUTPUT_SAVE_RES,
            MSG_OUTPUT_LOAD_REQ,
            MSG_OUTPUT_LOAD_RES,
            MSG_SYSTEM_PARAM_SAVE_REQ,
            MSG_SYSTEM_PARAM_SAVE_RES,
            MSG_SYSTEM_PARAM_LOAD_REQ,
            MSG_SYSTEM_PARAM_LOAD_RES,
            MSG_NEW_STATUS_REQ,
            MSG_NEW_STATUS_RES,
            MSG_NEW_PARAM_NAME_REQ,
            MSG_NEW_PARAM_NAME_RES,
            MSG_CURRENT_PRESET_SAVE_REQ,
            MSG_CURRENT_PRESET_SAVE_RES,
            MSG_DISABLE_VOLUME_REQ,
            MSG_DISABLE_VOLUME_RES,
            MSG_NEW_TYPE_LEVEL_RES,
            MSG_WIFI_CONFIG_REQ,
            MSG_WIFI_CONFIG_RES,
            MSG_BRIGHTNESS_SET_REQ,
            MSG_BRIGHTNESS_SET_RES,
            MSG_CONFIG_GET,
            MSG_CONFIG_SET,
            MSG_CONFIG_RES,
            MSG_CHANNEL_DATA_REQ,
            MSG_CHANNEL_DATA_RES,
            MSG_CHANNEL_DATA_SAVE_REQ,
            MSG_CHANNEL_DATA_SAVE_RES,
            MSG_DEBUG_REQ,
            MSG_DEBUG_RES,
            MSG_MEMORY_SET,
            MSG_MEMORY_GET,
            MSG_MEMORY_RES,
            MSG_POWERCORE_REQ,
            MSG_POWERCORE_RES,
            MSG_PARAM_GET_REQ,
            MSG_IPLIST_SAVE_REQ,
            MSG_COLOR_SETTING_SAVE_REQ,
            MSG_COLOR_SETTING_REQ,
            DISPLAY_CTRL_REQ,
            INFO_IPGROUP_ERROR,
            BelvoRix_SYSTEM_RESET,
            DEV_CMD_IDENTIFY,
            // other names of the messages above
            Header_ctrl_DspParamDownloadReq = MSG_SCENE_LOAD_REQ,
            Header_ctrl_DspParamDownloadReqDspIn1 = MSG_INPUT_LOAD_REQ,
            Header_ctrl_DspParamDownloadReqDspOut1 = MSG_OUTPUT_LOAD_REQ,
            DSP_CTRL_SAVE_REQ = MSG_CURRENT_PRESET_SAVE_REQ,
            MSG_PING_REQ = MSG_DEV_CONN_REQ,
            MSG_POWERCORE_CNCT_REQ = MSG_DEV_CONN_REQ,
            MSG_LINECHECK_REQ = MSG_DEV_DISCONN_REQ,
            MSG_POWERCORE_HANDSHAKE_RESPONSE = MSG_HANDSHAKE_REQ,
            DEVICECONFIG_SET = MSG_DEV_CONFIG_REQ,
            SET_DEVICE_DETAIL = MSG_DEV_CONFIG_REQ,
            BelvoRix_RESP_GPI = MSG_GPIO_SET_REQ,
            MSG_FP_READ = MSG_GPI_GET_REQ,
            MSG_GPIO_READ = MSG_GPO_GET_REQ,
            DSP_FIR_REQ = MSG_FIR_REQ,
            MSG_FIR_DATA_SAVE_RES = MSG_FIR_DATA_REQ,
            MSG_DSP_BACK_DOOR = MSG_RUN_BOOTMODE_REQ,
            BelvoRix_BACKUP_PARAMS = MSG_BACKUP_REQ,
            MSG_SCENE_NAME_REQ = MSG_NAME_REQ,
            MSG_DBID_REQ = MSG_DBID_GET,
            SET_DSP_COLOR = MSG_COLOR_SET,
            GET_DSP_COLOR = MSG_COLOR_GET,
            VOLUME_TYPE = MSG_DISABLE_VOLUME_REQ,
            WIFI_STATUS = MSG_WIFI_CONFIG_REQ,
            MSG_WIFI_CTRL_REQ = MSG_WIFI_CONFIG_REQ,
            PANEL_BRIGHTNESS = MSG_BRIGHTNESS_SET_REQ,
            MSG_CFG_REQ = MSG_CONFIG_SET,
            MSG_MEMORY_SET_REQ = MSG_MEMORY_SET,
            MSG_MEMORY_GET_REQ = MSG_MEMORY_GET,
            MSG_POWERCORE_REQ_EX = MSG_POWERCORE_REQ,
            MSG_NON = 0xFF
        }

        public struct Msg
        {
            //8 byte
            public Int16 magic;
            /// <summary>
            /// A 16-byte header, magic 2 + MAC 6 + four UInt16/byte pairs 8, followed by a 256-byte
            /// payload. With no padding needed, the marshaled size is 272, MSG_PACKET_LEN.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] dsp_MAC;

            //8 byte
            public UInt16 data_len;
            public UInt16 pkt_total_num;
            public UInt16 pkt_no;
            public byte msg_type;
            public byte preset_no;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MSG_DATA_LEN)]
            public byte[] data;


            /// <summary>
            /// Allocates dsp_MAC and data at their SizeConst lengths, zeroed, and stores MSG_MAGIG.
            /// The remaining header fields come from the arguments.
            /// </summary>
            public Msg(DataStruct.MsgType msg_type, UInt16 data_len, UInt16 pkt_total_num, UInt16 pkt_no, byte preset_no)
            {
                //msg header
                magic = DataStruct.MSG_MAGIG;
                dsp_MAC = new byte[6];

                //msg segement header
                this.data_len = data_len;
                this.pkt_total_num = pkt_total_num; //packet() and fragment number
                this.pkt_no = pkt_no;
                this.msg_type = (byte)msg_type; // if proc id=255, all parameter update, msg type: 1 receiver request, 2 transmitter response
                this.preset_no = preset_no;

                //msg data payload
                data = new byte[DataStruct.MSG_DATA_LEN];
            }
        }

        public struct Msg_m
        {
            //8 byte
            public Int16 magic;
            /// <summary>
            /// Same header as Msg with a 512-byte payload, 528 bytes in all. The constructor still
            /// stores MSG_MAGIG.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] dsp_MAC;

            //8 byte
            public UInt16 data_len;
            public UInt16 pkt_total_num;
            public UInt16 pkt_no;
            public byte msg_type;
            public byte preset_no;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MSG_DATA_LEN_M)]
            public byte[] data;


            public Msg_m(DataStruct.MsgType msg_type, UInt16 data_len, UInt16 pkt_total_num, UInt16 pkt_no, byte preset_no)
            {
                //msg header
                magic = DataStruct.MSG_MAGIG;
                dsp_MAC = new byte[6];

                //msg segement header
                this.data_len = data_len;
                this.pkt_total_num = pkt_total_num; //packet() and fragment number
                this.pkt_no = pkt_no;
                this.msg_type = (byte)msg_type; // if proc id=255, all parameter update, msg type: 1 receiver request, 2 transmitter response
                this.preset_no = preset_no;

                //msg data payload
                data = new byte[DataStruct.MSG_DATA_LEN_M];
            }
        }

        public struct Msg_l
        {
            //8 byte
            public Int16 magic;
            /// <summary>
            /// Same header as Msg with a 1024-byte payload, 1040 bytes in all. The constructor
            /// still stores MSG_MAGIG.
            /// </summary>
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] dsp_MAC;

            //8 byte
            public UInt16 data_len;
            public UInt16 pkt_total_num;
            public UInt16 pkt_no;
            public byte msg_type;
            public byte preset_no;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = MSG_DATA_LEN_L)]
            public byte[] data;


            public Msg_l(DataStruct.MsgType msg_type, UInt16 data_len, UInt16 pkt_total_num, UInt16 pkt_no, byte preset_no)
            {
                //msg header
                magic = DataStruct.MSG_MAGIG;
                dsp_MAC = new byte[6];

                //msg segement header
                this.data_len = data_len;
                this.pkt_total_num = pkt_total_num; //packet() and fragment number
                this.pkt_no = pkt_no;
                this.msg_type = (byte)msg_type; // if proc id=255, all parameter update, msg type: 1 receiver request, 2 transmitter response
                this.preset_no = preset_no;

                //msg data payload
                data = new byte[DataStruct.MSG_DATA_LEN_L];
            }
        }
        /////////////////////////////////////
        //New Command
        /////////////////////////////////////

        public enum cfg_ID : byte
        {
            /// <summary>
            /// Six configuration areas, 0 to 5, each with one or two alias names. For example,
            /// GT_BAT and Device_BATTERY_CFG are both ID_BATTERY (1), and GT_WIFI is
            /// ID_WIFI_SSID_LIST (5).
            /// </summary>
            ID_WIFI = 0,
            ID_BATTERY,
            ID_SUB_MODEL, //GUI need to check sub_model to create
            ID_HARDWARE_MODEL,
            ID_ABILITY,
            ID_WIFI_SSID_LIST,
            DEVICE_WIFIMODE = ID_WIFI,
            GT_BAT = ID_BATTERY,
            Device_BATTERY_CFG = ID_BATTERY,
            Device_BatteryATT_CFG = ID_SUB_MODEL,
            GT_GENERAL = ID_HARDWARE_MODEL,
            GT_PARAM = ID_ABILITY,
            GT_WIFI = ID_WIFI_SSID_LIST,
        }

        public enum cfg_WIFI : byte
        {
            SET_Client_AP = 1
        }

        public enum cfg_Battery : byte
        {
            BATT_PROFILE = 0,
        }

        public enum cfg_Sub_model : byte
        {
            SUB_MODEL_PROFILE = 0,
        }

        public enum cfg_Ability : byte
        {
            NON = 0,
            OTA_UPDATE = 1,
            SEND_EQ_TAG = 2,
        }

        public struct msg_Channel
        {
            /// <summary>
            /// Describes a block of channel data: which side, which channel, what kind of data and
            /// how many bytes. SizeMSG_Channel holds its marshaled size, computed once.
            /// </summary>
            public IOside IO_type; //start Adr: 0 = IN, 1 = OUT
            public byte Channel_num; //start Adr: 0
            public tag_Channel_Data_type DataType; //start Adr: 1
            public int DataSize;   //start Adr: 2
        }

        public enum tagCmd : byte
        {
            /// <summary>
            /// The same numbers 0 to 4 as the byte constants kWay to kNumVal, as an enum.
            /// </summary>
            kWay,
            kChannel,
            kData1,
            kData2,
            kNumVal,
        }

        public enum tag_Channel_Data_type : byte
        {
            /// <summary>
            /// Kinds of channel data numbered 0 to 6. GEQ_80BAND is another name for 0, and
            /// CHANNEL_DATA (0xFE) and NON_DATA (0xFF) sit at the top of the byte range.
            /// </summary>
            GEQ = 0,
            FIR = 1,
            PORT_DATA = 2,
            RMS_DYNAMIC = 3,
            PEAK_DYNAMIC = 4,
            PEQ = 5,
            AUX_DATA = 6,
            GEQ_80BAND = GEQ,
            CHANNEL_DATA = 0xFE,
            NON_DATA = 0xFF,

        }

        public enum VUType : byte
        {
            /// <summary>
            /// ModbusDevice has no explicit value, so it takes 5, one after 4. PC_VU_RES is 254.
            /// tag_dev starts VolumeType at NON_TYPE.
            /// </summary>
            NON_TYPE = 0,
            DSPicoRACK =1 ,
            BLUE_ART =2,
            FUSION_SERIES = 3,
            DSPicoRACKM2 = 4,
            ModbusDevice,
            DstackPro = 6,
            PC_VU_RES = (254),

        }

        /////////////////////////////////////////////////////////////////
        /// Enum is Added ' : byte' for Unsign 1 byte
        /// index is fixed by DSPs
        /////////////////////////////////////////////////////////////////
        public enum kXover : byte
        {
            /// <summary>
            /// Three families in blocks: values 0–7, 8–15 and 16–19.
            /// </summary>
            kBessel6 = 0,
            kBessel12 = 1,
            kBessel18 = 2,
            kBessel24 = 3,
            kBessel30 = 4,
            kBessel36 = 5,
            kBessel42 = 6,
            kBessel48 = 7,
            kButterworth6 = 8,
            kButterworth12 = 9,
            kButterworth18 = 10,
            kButterworth24 = 11,
            kButterworth30 = 12,
            kButterworth36 = 13,
            kButterworth42 = 14,
            kButterworth48 = 15,
            kLinkwitzRiley12 = 16,
            kLinkwitzRiley24 = 17,
            kLinkwitzRiley36 = 18,
            kLinkwitzRiley48 = 19,
        }

        public enum TransformType : byte
        {
            /// <summary>
            /// NB_TTYPE, 7, equals the count of the seven members before it.
            /// </summary>
            DI = 0,
            DII = 1,
            TDI = 2,
            TDII = 3,
            LATT = 4,
            SVF = 5,
            ZDF = 6,
            NB_TTYPE = 7,
        }

        public enum WidthType : byte
        {
            /// <summary>
            /// NB_WTYPE, 6, equals the count of the six members before it.
            /// </summary>
            NONE = 0,
            QFACTOR = 1,
            OCTAVE = 2,
            SLOPE = 3,
            HERTZ = 4,
            KHERTZ = 5,
            NB_WTYPE = 6,
        }
    }
};
