/*
 * Static helpers that move data between the UI-side types of DataStruct and the device-side types
 * of kStruct, PowerCore and FirmwareManage: enum mappings, struct-to-byte marshalling,
 * little-endian splits, unit and scale math for meters, sliders, delays and batteries, and a
 * radix-2 FFT used to build peaking-EQ FIR coefficients. The stack routines serialize library
 * tables as a tag_stack header followed by fixed-size records. StackData/DeStackData and
 * StackPowerCoreData/DeStackPowerCoreData are paired writer and reader, and each pair must agree
 * on section order. Compression goes through DataCompress, which puts the ASCII bytes "compress"
 * before the gzip output, and DataDeCompress, which only inflates data carrying that prefix.
 * Several methods read or overwrite static arrays on kStruct, PowerCore, DSPdata and ManageGroup
 * directly.
 */
using static SyvoRio.lib.kStruct;
using System;
using System.IO;
using System.IO.Compression;
using System.Numerics;
using System.Runtime.InteropServices;

namespace SyvoRio.lib;

public class TConvert
{
    /// <summary>
    /// Cached type for the stack readers. It is declared before tag_stackSize because static field
    /// initializers run in textual order and the next line reads it.
    /// </summary>
    private static Type typ_tagStack = typeof(tag_stack);
    /// <summary>
    /// Marshalled size of the tag_stack header: four 4-byte fields, 16 bytes with default
    /// sequential layout. The tag_stack constructor, both PowerCore stack routines and
    /// DeStackFirmware step past a header by this amount.
    /// </summary>
    private static int tag_stackSize = Marshal.SizeOf(typ_tagStack);
    /// <summary>
    /// Receives the Device_Model records decoded by DeStackData, which resizes it to the decoded
    /// count; it starts empty.
    /// </summary>
    private static kStruct.Device_Model[] testModel = new kStruct.Device_Model[0];

    //-////////////////////////////////////
    public static DataStruct.PortType PortTypeConverter(DigitalPortType typ)
    {
        // NON_TYPE and any unlisted value both become Other, so Other maps back to NON_TYPE and
        // the round trip holds for every listed member.
        return typ switch
        {
            //디지털 Port Type ->UI용
            DigitalPortType.NON_TYPE => DataStruct.PortType.Other,
            DigitalPortType.AES67 => DataStruct.PortType.AES67,
            DigitalPortType.AES_EBU => DataStruct.PortType.AES_EBU,
            DigitalPortType.DANTE => DataStruct.PortType.DANTE,
            DigitalPortType.Bluetooth => DataStruct.PortType.BLUETOOTH,
            _ => DataStruct.PortType.Other
        };
    }

    public static DigitalPortType PortTypeConverter(DataStruct.PortType typ)
    {
        // Inverse of the mapping above; Other and any unlisted UI value go to NON_TYPE.
        return typ switch
        {
            //디지털 Port Type ->UI용
            DataStruct.PortType.Other => DigitalPortType.NON_TYPE,
            DataStruct.PortType.AES67 => DigitalPortType.AES67,
            DataStruct.PortType.AES_EBU => DigitalPortType.AES_EBU,
            DataStruct.PortType.DANTE => DigitalPortType.DANTE,
            DataStruct.PortType.BLUETOOTH => DigitalPortType.Bluetooth,
            _ => DigitalPortType.NON_TYPE
        };
    }
//---------------------

    /// <summary>
    /// UI취 Command를 EQLIB의 Command로 전환
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    public static kStruct.EQ_CMD EQcmdConvert(DataStruct.PeqCmd source)
    {
        // Each UI command maps to one EQLIB command through this chain of checks; EQ_RESET maps to
        // RESET, and any other value, EQ_NON included, falls through to NON_CMD.
        if (source == DataStruct.PeqCmd.EQ_GAIN)
        {
            return kStruct.EQ_CMD.GAIN;
        }

        if (source == DataStruct.PeqCmd.EQ_FREQ)
        {
            return kStruct.EQ_CMD.FREQ;
        }

        if (source == DataStruct.PeqCmd.EQ_QVALUE)
        {
            return kStruct.EQ_CMD.Q;
        }

        if (source == DataStruct.PeqCmd.EQ_BYPASS)
        {
            return kStruct.EQ_CMD.BAND_BYPASS;
        }

        if (source == DataStruct.PeqCmd.EQ_TYPE)
        {
            return kStruct.EQ_CMD.TYPE;
        }

        if (source == DataStruct.PeqCmd.EQ_BYPASS_ALL)
        {
            return kStruct.EQ_CMD.MASTER_BYPASS;
        }

        return source == DataStruct.PeqCmd.EQ_RESET
            ? kStruct.EQ_CMD.RESET
            : kStruct.EQ_CMD.NON_CMD;
    }

    /// <summary>
    /// EQLIB의 Command를 UI취 Command로 전환
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    public static DataStruct.PeqCmd EQcmdConvert(kStruct.EQ_CMD source)
    {
        // Inverse of the conversion above: every EQ_CMD that the other overload produces maps back
        // to its source, and NON_CMD or any unknown command yields EQ_NON.
        if (source == kStruct.EQ_CMD.GAIN)
        {
            return DataStruct.PeqCmd.EQ_GAIN;
        }

        if (source == kStruct.EQ_CMD.FREQ)
        {
            return DataStruct.PeqCmd.EQ_FREQ;
        }

        if (source == kStruct.EQ_CMD.Q)
        {
            return DataStruct.PeqCmd.EQ_QVALUE;
        }

        if (source == kStruct.EQ_CMD.BAND_BYPASS)
        {
            return DataStruct.PeqCmd.EQ_BYPASS;
        }

        if (source == kStruct.EQ_CMD.TYPE)
        {
            return DataStruct.PeqCmd.EQ_TYPE;
        }

        if (source == kStruct.EQ_CMD.MASTER_BYPASS)
        {
            return DataStruct.PeqCmd.EQ_BYPASS_ALL;
        }

        return source == kStruct.EQ_CMD.RESET
            ? DataStruct.PeqCmd.EQ_RESET
            : DataStruct.PeqCmd.EQ_NON;
    }

    /// <summary>
    /// IP를 String으로 변환
    /// </summary>
    /// <param name="b">IP 주소</param>
    /// <param name="delim">String 구분자</param>
    /// <param name="provider">Conver Parameter를 상징하는 방법의 구현자 개체입니다. 이 매개 변수는 문화에 따른 변환을 위한 것입니다.</param>
    /// <returns></returns>
    public static string IPConvertorToString(byte[] b, string delim, int provider)
    {
        var str = "";

        for (var x = 0; x < b.Length; x++)
        {
            str += Convert.ToString(b[x], provider);

            // The delimiter goes only between elements, so no trailing separator is added.
            if (x != b.Length - 1)
            {
                str += delim;
            }
        }

        return str;
    }

    /// <summary>
    /// 구조체를 Byte배열으로 변환 Convert Structure to Byte[]
    /// </summary>
    /// <param name="structObj">구조체</param>
    /// <returns></returns>
    public static byte[] StructToBytes(object structObj)
    {
        // Marshal.SizeOf on the boxed struct sets the length. The struct is marshalled into
        // unmanaged memory and copied back out, so the bytes follow its marshalled layout rather
        // than its managed one.
        var size = Marshal.SizeOf(structObj);
        var bytes = new byte[size];
        var structPtr = Marshal.AllocHGlobal(size);

        // fDeleteOld is false because the block was just allocated and holds no earlier structure
        // to release.
        Marshal.StructureToPtr(structObj, structPtr, false);
        Marshal.Copy(structPtr, bytes, 0, size);
        Marshal.FreeHGlobal(structPtr);

        return bytes;
    }

    /// <summary>
    /// Byte[]배열을 구조체로 변환
    /// </summary>
    /// <param name="bytes">구조체가 변환된 Byte배열</param>
    /// <param name="type">구조체 Type</param>
    /// <returns></returns>
    public static object BytesToStuct(byte[] bytes, Type type)
    {
        // Returns null when the array is shorter than the struct. Extra trailing bytes are
        // ignored; only the first SizeOf(type) bytes are read.
        var iTypeSize = Marshal.SizeOf(type);
        if (iTypeSize > bytes.Length) return null;

        var structPtr = Marshal.AllocHGlobal(iTypeSize);

        Marshal.Copy(bytes, 0, structPtr, iTypeSize);

        var obj = Marshal.PtrToStructure(structPtr, type);
        Marshal.FreeHGlobal(structPtr);

        return obj;
    }

    public static object BytesToStuct(byte[] bytes, int offset, Type type)
    {
        // Reads the struct starting at offset. Unlike the two-argument overload, there is no
        // length check that returns null. It copies SizeOf(type) bytes, or the whole array length
        // when the array is shorter than the type, and Marshal.Copy throws if offset plus that
        // count passes the end. The stack readers call it with a running offset into one buffer.
        var iTypeSize = Marshal.SizeOf(type);
        var structPtr = Marshal.AllocHGlobal(iTypeSize);

        Marshal.Copy(bytes, offset, structPtr, iTypeSize > bytes.Length ? bytes.Length : iTypeSize);

        var obj = Marshal.PtrToStructure(structPtr, type);
        Marshal.FreeHGlobal(structPtr);

        return obj;
    }

    /// <summary>
    /// Byte[]배열을 구조체로 변환
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="reader"></param>
    /// <returns></returns>
    private static T FromBinaryReader<T>(BinaryReader reader)
    {
        // Reads SizeOf(T) bytes from the reader's current position and pins the array so its
        // address stays fixed during PtrToStructure. The pin is freed afterwards, and the reader
        // is left just past the struct.
        var handle = GCHandle.Alloc(reader.ReadBytes(Marshal.SizeOf(typeof(T))), GCHandleType.Pinned);
        var theStructure = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
        handle.Free();
        return theStructure;
    }

    /// <summary>
    /// 객체에 변수에 Byte배열을 채워줌.struct
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="objType"></param>
    /// <returns></returns>
    public static object GetObjectFromBytes(byte[] buffer, Type objType)
    {
        // Null or empty buffers, and types whose marshalled size is 0, return null without
        // throwing. A buffer shorter than the type throws, and a longer one is read only up to the
        // type's size.
        object returnObj = null;
        if ((buffer != null) && (buffer.Length > 0))
        {
            var ptrObject = IntPtr.Zero;
            try
            {
                var objectSize = Marshal.SizeOf(objType);

                if (objectSize > 0)
                {
                    //buffer which is passed in should always be atleast the size needed to create the data definition
                    if (buffer.Length < objectSize)
                    {
                        throw new Exception(
                            $"Buffer smaller than needed for creation of object of type {objType}");
                    }

                    //allocate necessary size of memory
                    ptrObject = Marshal.AllocHGlobal(objectSize);

                    if (ptrObject != IntPtr.Zero)
                    {
                        //copy the buffer into the allocated memory space
                        Marshal.Copy(buffer, 0, ptrObject, objectSize);

                        //return new object created from the incoming buffer

                        returnObj = Marshal.PtrToStructure(ptrObject, objType);
                    }
                    else
                    {
                        throw new Exception(
                            $"Couldn't allocate memory to create object of type {objType}");
                    }
                }
            }
            finally
            {
                // The finally block frees the unmanaged copy even when PtrToStructure throws. It
                // skips the free when no allocation happened.
                if (ptrObject != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptrObject);
                }
            }
        }

        return returnObj;
    }

    /// <summary>
    /// USB HID 센드 데이터중 Null값 Convert
    /// </summary>
    /// <param name="chr"></param>
    /// <returns></returns>
    public static char[] SafeChar(char[] chr)
    {
        var len = chr.Length;
        var retData = new char[len];
        bool isEnd = false;
        for (var x = 0; x < len; x++)
        {
            if (isEnd)
            {
                retData[x] = (char)0;
            }
            else
            {
                var temp = (byte)chr[x];

                retData[x] = (char)(temp);
                if ((int)(chr[x]) == 0)
                {
                    isEnd = true;
                }
            }
        }

        return retData;
    }

    /// <summary>
    /// Bite형 Data 변환
    /// </summary>
    /// <param name="byte1"></param>
    /// <param name="byte2"></param>
    /// <returns>short</returns>
    public static short ToShort(short byte1, short byte2)
    {
        // byte1 is the low byte and byte2 the high byte, little-endian: (0x34, 0x12) gives 0x1234,
        // which is 4660.
        return (short)((byte2 << 8) + byte1);
    }

    /// <summary>
    /// Bite형 Data 변환
    /// </summary>
    /// <param name="byte1"></param>
    /// <param name="byte2"></param>
    /// <returns>short</returns>
    public static ushort ToUShort(byte byte1, byte byte2)
    {
        // Same little-endian order as ToShort, in unsigned form: (0xFF, 0xFF) gives 65535.
        return (ushort)((byte2 << 8) + byte1);
    }

    /// <summary>
    /// short to Byte Array
    /// </summary>
    /// <param name="number"></param>
    /// <returns></returns>
    public static byte[] FromShort(short number)
    {
        // Returns two bytes, low byte first, so ToShort(retval[0], retval[1]) rebuilds the value.
        // For -2 (0xFFFE), the arithmetic shift gives 0xFF for the high byte and the mask gives
        // 0xFE for the low byte.
        byte[] retval =
        {
            0,
            (byte)(number >> 8)
        };
        retval[0] = (byte)(number & 0xFF);
        return retval;
    }

    /// <summary>
    /// ushort to Byte Array
    /// </summary>
    /// <param name="number"></param>
    /// <returns></returns>
    public static byte[] FromUShort(ushort number)
    {
        // Same low-then-high order as FromShort: 0x1234 becomes {0x34, 0x12}.
        byte[] retval =
        {
            0,
            (byte)(number >> 8)
        };
        retval[0] = (byte)(number & 0xFF);
        return retval;
    }

    public static byte[] FlipArray(byte[] data)
    {
        // Returns a new reversed copy and leaves data untouched: {1, 2, 3} gives {3, 2, 1}, and an
        // empty array gives an empty one.
        int dataLen = data.Length;
        byte[] retData = new byte[dataLen];

        for (int x = 0; x < dataLen; x++)
        {
            retData[x] = data[dataLen - 1 - x];
        }

        return retData;
    }

    public static byte[] FlipArray(byte[] data, int idx, int size)
    {
        // Reverses only the slice of size bytes starting at idx, into a new array of that size.
        // With data {0, 1, 2, 3, 4, 5}, idx 2 and size 3, the result is {4, 3, 2}. idx + size must
        // not exceed data.Length.
        int dataLen = size;
        byte[] retData = new byte[dataLen];

        for (int x = 0; x < dataLen; x++)
        {
            retData[x] = data[idx + size - 1 - x];
        }

        return retData;
    }

    /// <summary>
    /// PowerCore 해상도 Convert
    /// </summary>
    /// <param name="val"></param>
    /// <param name="res"></param>
    /// <returns></returns>
    public static double PCoreResolution(double val, PowerCoreReslution res)
    {
        // Scales a raw reading by the chosen step and rounds to that many decimals: 1234 with
        // RES_0_01 gives 12.34, and with RES_0_1 it gives 123.4. Any other resolution rounds val
        // to a whole number without scaling. Math.Round rounds halves to even by default, so 2.5
        // becomes 2 in that last branch.
        if (res == PowerCoreReslution.RES_0_1)
        {
            return Math.Round((val * 0.1), 1);
        }
        else if (res == PowerCoreReslution.RES_0_01)
        {
            return Math.Round((val * 0.01), 2);
        }
        else if (res == PowerCoreReslution.RES_0_001)
        {
            return Math.Round((val * 0.001), 3);
        }
        else
        {
            return Math.Round(val, 0);
        }
    }

    /// <summary>
    /// 숫자를 엘파벳으로 변환해 줌.ALink가 1로 시작해서 숫자 Convert수정.
    /// </summary>
    /// <param name="linkNum"></param>
    /// <returns></returns>
    public static string LinkChar(byte linkNum)
    {
        // Link numbers start at 1: 1 gives "A" up to 26 giving "Z", and 0 or anything above 26
        // shows "-".
        return linkNum switch
        {
            (0) => "-",
            (1) => "A",
            (2) => "B",
            (3) => "C",
            (4) => "D",
            (5) => "E",
            (6) => "F",
            (7) => "G",
            (8) => "H",
            (9) => "I",
            (10) => "J",
            (11) => "K",
            (12) => "L",
            (13) => "M",
            (14) => "N",
            (15) => "O",
            (16) => "P",
            (17) => "Q",
            (18) => "R",
            (19) => "S",
            (20) => "T",
            (21) => "U",
            (22) => "V",
            (23) => "W",
            (24) => "X",
            (25) => "Y",
            (26) => "Z",
            _ => "-",
        };
    }

    /// <summary>
    /// 메인데이터.지정 채널 채널정보 생성.(20220712)
    /// </summary>
    /// <param name="hdr"></param>
    /// <param name="chindex"></param>
    /// <returns></returns>
    public static kStruct.tag_module_header hdrChannnel(kStruct.tag_module_header hdr, int chindex)
    {
        // Copies only DeviceID, GroupID and IOside from hdr and sets the new channel index. Every
        // other field of the result keeps its default value.
        return new kStruct.tag_module_header()
        {
            DeviceID = hdr.DeviceID,
            GroupID = hdr.GroupID,
            IOside = hdr.IOside,
            chindex = chindex
        };
    }

    /// <summary>
    /// VU meter constant_(DBfs).
    /// </summary>
    /// <returns></returns>
    public static kStruct.VUdata dbfsConst()
    {
        // The arguments place value -96 at position 0 and value 0 at position 96. Through
        // CalcVUdata, SiglogValueMin = sigLog(-96) ≈ -1.987 and SiglogValueMax = 0. That gives a
        // Ratio of about 96 / 1.987 ≈ 48.3 positions per log unit.
        const double VUmaxValue = -96;
        const double VUminValue = 0;
        const int VUmaxPos = 0;
        const int VUminPos = 96;
        return CalcVUdata(VUmaxValue, VUminValue, VUmaxPos, VUminPos);
    }

    /// <summary>
    /// VU meter Constant (DBVU).
    /// </summary>
    /// <returns></returns>
    public static kStruct.VUdata dbVUConst()
    {
        // Spans -76 to +20 over positions 0 to 96. sigLog(-76) ≈ -1.886 and sigLog(20) ≈ 1.322, so
        // ValueWidth ≈ 3.209 and Ratio ≈ 29.9. Value2VU(0, this) then gives about 56.4.
        const double VUminValue = -76.0;
        const double VUmaxValue = 20;
        const int VUminPos = 0;
        const int VUmaxPos = 96;
        return CalcVUdata(VUminValue, VUmaxValue, VUminPos, VUmaxPos);
    }
    public static kStruct.VUdata dbVUConstOLDw()
    {
        // Returns the same constants and result as dbVUConst.
        const double VUminValue = -76.0;
        const double VUmaxValue = 20;
        const int VUminPos = 0;
        const int VUmaxPos = 96;
        return CalcVUdata(VUminValue, VUmaxValue, VUminPos, VUmaxPos);
    }
    /// <summary>
    /// VU meter constant_(DBfs).
    /// </summary>
    /// <returns></returns>
    public static kStruct.VUdata dbfsConst(double valMax, int posMax)
    {
        // Keeps the fixed low end at value -96, position 0, and takes the upper value and position
        // from the caller through CalcGaindata.
        const double VUmaxValue = -96;
        const int VUmaxPos = 0;

        return CalcGaindata(VUmaxValue, valMax, VUmaxPos, posMax);
    }
    /// <summary>
    /// VU meter Constant (DBVU).
    /// </summary>
    /// <returns></returns>
    public static kStruct.VUdata dbGainLog()
    {
        // Spans -80 to +12 over positions 0 to 9200. sigLog(-80) ≈ -1.908 and sigLog(12) ≈ 1.114,
        // so Ratio ≈ 9200 / 3.022 ≈ 3044 positions per log unit.
        const double VUminValue = -80.0;
        const double VUmaxValue = 12;
        const int VUminPos = 0;
        const int VUmaxPos = 9200;
        return CalcVUdata(VUminValue, VUmaxValue, VUminPos, VUmaxPos);
    }

    public static kStruct.VUdata dbSlideLog()
    {
        // Same value range as dbGainLog over positions 0 to 100, giving a Ratio of about 33.1.
        const double VUminValue = -80.0;
        const double VUmaxValue = 12;
        const int VUminPos = 0;
        const int VUmaxPos = 100;
        return CalcSlidedata(VUminValue, VUmaxValue, VUminPos, VUmaxPos);
    }


    /// <summary>
    /// VU meter Data 변환.
    /// </summary>
    /// <param name="valuemin"></param>
    /// <param name="valuemax"></param>
    /// <param name="posmin"></param>
    /// <param name="posmax"></param>
    /// <returns></returns>
    public static kStruct.VUdata CalcSlidedata(double valuemin, double valuemax, int posmin, int posmax)
    {
        // Computes the same fields the same way as CalcVUdata; see that method for how the ratio
        // is used.
        var result = new kStruct.VUdata();

        result.ValueMin = valuemin;
        result.ValueMax = valuemax;
        result.PositionMin = posmin;
        result.PositionMax = posmax;
        result.SiglogValueMin = sigLog(valuemin);
        result.SiglogValueMax = sigLog(valuemax);
        result.ValueWidth = result.SiglogValueMax - result.SiglogValueMin;
        result.PositionWidth = posmax - posmin;
        result.Ratio = (result.PositionWidth / result.ValueWidth);

        return result;
    }
    /// <summary>
    /// VU meter Data 변환.
    /// </summary>
    /// <param name="valuemin"></param>
    /// <param name="valuemax"></param>
    /// <param name="posmin"></param>
    /// <param name="posmax"></param>
    /// <returns></returns>
    public static kStruct.VUdata CalcVUdata(double valuemin, double valuemax, int posmin, int posmax)
    {
        // Stores the ends in sigLog space and the ratio of position span to log span, which
        // Value2VU and VU2Value use as a linear map between the two. Equal value ends give a zero
        // ValueWidth, so Ratio becomes infinite or NaN.
        kStruct.VUdata result = new();

        result.ValueMin = valuemin;
        result.ValueMax = valuemax;
        result.PositionMin = posmin;
        result.PositionMax = posmax;
        result.SiglogValueMin = sigLog(valuemin);
        result.SiglogValueMax = sigLog(valuemax);
        result.ValueWidth = result.SiglogValueMax - result.SiglogValueMin;
        result.PositionWidth = posmax - posmin;
        result.Ratio = (result.PositionWidth / result.ValueWidth);

        return result;
    }
    public static kStruct.VUdata CalcGaindata(double valuemin, double valuemax, int posmin, int posmax)
    {
        // Same computation as CalcVUdata; dbfsConst(double, int) calls it with caller-chosen upper
        // ends.
        var result = new kStruct.VUdata();

        result.ValueMin = valuemin;
        result.ValueMax = valuemax;
        result.PositionMin = posmin;
        result.PositionMax = posmax;
        result.SiglogValueMin = sigLog(valuemin);
        result.SiglogValueMax = sigLog(valuemax);
        result.ValueWidth = result.SiglogValueMax - result.SiglogValueMin;
        result.PositionWidth = posmax - posmin;
        result.Ratio = (result.PositionWidth / result.ValueWidth);

        return result;
    }
    /// <summary>
    /// VU meter 로그값 Convert.
    /// </summary>
    /// <param name="n"></param>
    /// <returns></returns>
    public static double sigLog(double n)
    {
        // Signed log: sign(n) * log10(|n| + 1). The +1 keeps 0 at 0 and the curve continuous
        // through zero, so sigLog(9) = 1 and sigLog(-99) = -2.
        return (Math.Log(Math.Abs(n) + 1) / Math.Log(10) * sig(n));
    }
    /// <summary>
    /// VU meter 로그값 Convert.
    /// </summary>
    /// <param name="n"></param>
    /// <returns></returns>
    public static double sig(double n)
    {
        // Returns -1, 0 or 1 for negative, zero and positive n by dividing |n| by n. Zero is
        // handled separately to avoid 0/0.
        return (n == 0 ? 0 : Math.Abs(n) / n);
    }
    /// <summary>
    /// 로그값 Exp Convert.
    /// </summary>
    /// <param name="n"></param>
    /// <returns></returns>
    public static double sigExp(double n)
    {
        // Inverse of sigLog: sign(n) * (10^|n| - 1). So sigExp(-2) = -99, and sigExp(sigLog(x))
        // returns x up to rounding.
        return ((Math.Pow(10, Math.Abs(n)) - 1) * sig(n));
    }
    /// <summary>
    /// VU meter DB값 Convert VU용.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="vudata"></param>
    /// <returns></returns>
    public static double Value2VU(double value, kStruct.VUdata vudata)
    {
        // Maps a value into position space linearly in sigLog units. With dbVUConst, value -76
        // lands on position 0 and value 20 on position 96. Values outside the range are not
        // clamped.
        return vudata.Ratio * (sigLog(value) - vudata.SiglogValueMin) + vudata.PositionMin;
    }
    /// <summary>
    /// VU meter DB값 Convert VU용.
    /// </summary>
    /// <param name="position"></param>
    /// <param name="vudata"></param>
    /// <returns></returns>
    public static double VU2Value(double position, kStruct.VUdata vudata)
    {
        // Inverse of Value2VU: turns the position back into a sigLog value, and sigExp then undoes
        // the log.
        return sigExp((position - vudata.PositionMin) / vudata.Ratio + vudata.SiglogValueMin);
    }
    /// <summary>
    /// DB값 Convert VU용.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="ValueMin"></param>
    /// <param name="ValueMax"></param>
    /// <param name="dbMin"></param>
    /// <param name="dbMax"></param>
    /// <returns></returns>
    public static double Value2db(double value, double ValueMin, double ValueMax, double dbMin, double dbMax)
    {
        // Log curve of base 6: t = (value - ValueMin) / valueWidth goes through log(1 + 5t) / log
        // 6. ValueMin gives dbMin, ValueMax gives dbMax, and the midpoint gives log 3.5 / log 6 ≈
        // 0.699 of the dB span. The result is rounded to one decimal. A value more than a fifth of
        // the width below ValueMin makes the log argument negative, and the result is NaN.
        double num = 6;
        var valueWidth = ValueMax - ValueMin;
        var dbWidth = dbMax - dbMin;
        return Math.Round((Math.Log(((value - ValueMin) * (num - 1) / valueWidth) + 1) / Math.Log(num) * dbWidth) + dbMin, 1);
    }
    /// <summary>
    /// DB값 Convert VU용.
    /// </summary>
    /// <param name="db"></param>
    /// <param name="ValueMin"></param>
    /// <param name="ValueMax"></param>
    /// <param name="dbMin"></param>
    /// <param name="dbMax"></param>
    /// <returns></returns>
    public static double db2Value(double db, double ValueMin, double ValueMax, double dbMin, double dbMax)
    {
        // Inverse of Value2db without its rounding. e^(t · ln 6) is 6^t, so dbMin gives ValueMin
        // and dbMax gives ValueMax.
        double num = 6;
        var valueWidth = ValueMax - ValueMin;
        var dbWidth = dbMax - dbMin;
        return (Math.Pow(Math.E, ((db - dbMin) / dbWidth) * Math.Log(num)) - 1) * valueWidth / (num - 1) + ValueMin;
    }

    public static double Slide2db(double value, double ValueMin, double ValueMax, double dbMin, double dbMax)
    {
        // Same curve as Value2db with base 24 and no rounding. The slider's middle therefore
        // reaches log 12.5 / log 24 ≈ 0.795 of the dB span.
        double num = 24;
        var valueWidth = ValueMax - ValueMin;
        var dbWidth = dbMax - dbMin;
        return (Math.Log(((value - ValueMin) * (num - 1) / valueWidth) + 1) / Math.Log(num) * dbWidth) + dbMin;
    }

    public static double db2Slide(double db, double ValueMin, double ValueMax, double dbMin, double dbMax)
    {
        // Inverse of Slide2db: the relative dB fraction t becomes 24^t, rescaled back onto
        // ValueMin..ValueMax.
        double num = 24;
        var valueWidth = ValueMax - ValueMin;
        var dbWidth = dbMax - dbMin;

        return (Math.Pow(Math.E, ((db - dbMin) / dbWidth) * Math.Log(num)) - 1) * valueWidth / (num - 1) + ValueMin;
    }
    public static double db2SlideMobile(double db, double ValueMin, double ValueMax, double dbMin, double dbMax)
    {
        // Same formula as db2Slide without adding ValueMin, so it matches db2Slide only when
        // ValueMin is 0. Otherwise the result is relative to ValueMin. With dbMin -80, dbMax 12
        // and a 0..100 range, db 12 gives t = 1, 24^1 - 1 = 23, and 23 × 100 / 23 = 100.
        double num = 24;
        var valueWidth = ValueMax - ValueMin;
        var dbWidth = dbMax - dbMin;

        var relDBpercent = (db - dbMin) / dbWidth;
        var poweresult = Math.Log(num) * relDBpercent;

        return (Math.Pow(Math.E, poweresult) - 1) * valueWidth / (num - 1);
    }


    /// <summary>
    /// 라이브러리Xamarin.Essentials 버젼에 지원안되는 명령들 연산을 위한 멤버.
    /// </summary>
    /// <param name="num"></param>
    /// <param name="pow"></param>
    /// <returns></returns>
    private static double ManualPOW(double num, int pow)
    {
        // Uses repeated multiplication for positive pow and repeated division for negative pow;
        // pow 0 returns 1. ManualPOW(2, 3) = 8 and ManualPOW(2, -3) = 0.125.
        double result = 1;
        if (pow > 0)
        {
            for (int i = 1; i <= pow; i++)
            {
                result *= num;
            }
        }
        else if (pow < 0)
        {
            for (int i = -1; i >= pow; i--)
            {
                result /= num;
            }
        }

        return result;
    }

    /// <summary>
    /// DSP delay데이터 표현 형식 변경 시 변경된 Value를 반환 합니다. (3.1.9.1704)
    /// </summary>
    /// <param name="DelayValue"> 딜레이값 (ms)</param> <param name="dType"> Enum => Milisecond,Meter,Feet 중 택 1</param>
    /// <returns>
    /// 딜레이값에 대한 단위 변환 값. DelayType별 소수점 2의 자리까지 반올림.
    /// </returns>
    public static string DelayConverter(double DelayValue, DelayType dType)
    {
        // Converts milliseconds to the chosen unit using the configured speed of sound in m/s:
        // distance = ms × speed / 1000, and feet multiply by 3.281. With 10 ms and 343 m/s, meters
        // give "3.43" and feet give 11.254, rounded to "11.25". Any DelayType other than
        // Delay_mSec and Delay_Meter takes the feet branch. The format string rounds and groups
        // thousands with the current culture's separators.
        if (dType == DelayType.Delay_mSec)
            return DelayValue.ToString("#,##0.00");
        else if (dType == DelayType.Delay_Meter)
            return Math.Round(((DelayValue * ConfigService.GetDouble(ConfigKey.SoundSpeed) / 1000)), 2).ToString("#,##0.00");
        else //(dType == DelayType.Delay_Feat)
            return Math.Round(((DelayValue * ConfigService.GetDouble(ConfigKey.SoundSpeed) * 3.281) / 1000), 2).ToString("#,##0.00");

    }

    /// <summary>
    /// Userdata의 온도Data가 실제 DSP기준의 온도가 아닐 수 있으므로 DSP로 보낼 때 변환을 해주게 됨
    /// </summary>
    /// <param name="dType"></param>
    /// <param name="TypeValue">사용자가 보기 편한 형태 특정 온도로 설정 되므로 실제 DSP에서 쓰는 ms(DSP 쓰는 기준 20°C {331.3 + 0.6*20} m/s 속도로 기록 되어 있음)로 바꿔 저장되어 있어야 함.</param>
    /// <returns></returns>
    public static float ConverterDelay(DelayType dType, double TypeValue)
    {
        // Inverse of DelayConverter, returning milliseconds as float. Meters are divided by the
        // speed and multiplied by 1000, so 3.43 m at 343 m/s gives 10 ms. Feet are divided by the
        // speed in feet per second, speed × 3.281.
        if (dType == DelayType.Delay_mSec)
            return (Single)TypeValue;
        else if (dType == DelayType.Delay_Meter)
            return (Single)(((TypeValue) / ConfigService.GetDouble(ConfigKey.SoundSpeed)) * 1000);
        else //(dType == DelayType.Delay_Feat)
            return (Single)(((double)(TypeValue) / (ConfigService.GetDouble(ConfigKey.SoundSpeed) * 3.281)) * 1000);
    }
    public static double tempConvert()
    {
        // Inverts speed = 331.3 + 0.6 × T to get the air temperature in °C from the configured
        // speed; 343.3 m/s gives 20.
        return ((ConfigService.GetDouble(ConfigKey.SoundSpeed) - 331.3) / 0.6);
    }

    /// <summary>
    /// delay값 converter
    /// </summary>
    /// <param name="firData">Firdata입력</param>
    /// <param name="SampleRate">Samplerate입력</param>
    /// <returns>실제 ms 값을 리턴한다</returns>
    public static double FirDelayConverter(float[] firData, int SampleRate)
    {
        // A null array gives 0 ms. Only non-zero coefficients are counted, so zero padding adds no
        // delay. Half that count divided by the sample rate gives seconds, and multiplying by 1000
        // gives ms. With 1024 non-zero taps at 48000 Hz: 512 / 48000 × 1000 ≈ 10.67 ms.
        if (firData is null) return 0;
        double tabsize = 0;

        for (int i = 0; i < firData.Length; i++)
        {
            if (firData[i] != 0)
                tabsize++;
        }
        tabsize = (tabsize / 2) / (float)SampleRate;
        tabsize *= 1000;
        return tabsize;
    }

    public static double FirDelayConverter(int Tabs, int SampleRate)
    {
        // Same half-length formula for a known tap count, computed in float and then widened: 960
        // taps at 48000 Hz give 10 ms.
        return (Tabs / 2f / SampleRate) * 1000d;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="value"></param>
    /// <param name="max"></param>
    /// <param name="min"></param>
    /// <returns>0~100(Percentage)</returns>
    public static double percent(double value, double max, double min)
    {
        // Position of value between min and max as a percentage, not clamped: value 5 with min 0
        // and max 10 gives 50, and 15 gives 150. Equal max and min divide by zero.
        return ((value - min) / (max - min) * 100);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="percent">0~100(percent)</param>
    /// <param name="max"></param>
    /// <returns></returns>
    public static double percent(double percent, double max)
    {
        // Inverse of the three-argument form for a range starting at 0: 25 percent of 80 gives 20.
        return (max * percent) / 100;
    }

    /// <summary>
    /// (float)value값을 (float)from1~to1의 값에서 from2~to2의 값으로 Remap
    /// </summary>
    /// <param name="value"></param>
    /// <param name="from1"></param>
    /// <param name="to1"></param>
    /// <param name="from2"></param>
    /// <param name="to2"></param>
    /// <returns></returns>
    public static float Remap(float value, float from1, float to1, float from2, float to2)
    {
        // Linear map, not clamped: 5 in 0..10 mapped onto 100..200 gives 150, and reversed target
        // ends invert the direction. from1 equal to to1 divides by zero.
        return (((value - from1) / (to1 - from1)) * (to2 - from2)) + from2;
    }

    /// <summary>
    /// (Double)value값을 (Double)from1~to1의 값에서 from2~to2의 값으로 Remap
    /// </summary>
    /// <param name="value"></param>
    /// <param name="from1"></param>
    /// <param name="to1"></param>
    /// <param name="from2"></param>
    /// <param name="to2"></param>
    /// <returns></returns>
    public static double Remap(double value, double from1, double to1, double from2, double to2)
    {
        // Double version of the same linear map.
        return (((value - from1) / (to1 - from1)) * (to2 - from2)) + from2;
    }

    /// <summary>
    /// 숫자->문자열 변환  ex)12345 -> 1.3M/ 12345 -> 12.3M
    /// </summary>
    /// <param name="num"></param>
    /// <returns></returns>
    public static string KiloFormat(double num)
    {
        // Tests thresholds from the largest down. 123456789 gives "123M", 12345678 gives "12.3M",
        // 1234567 gives "1,235K", 123456 gives "123K", 12345 gives "12.3K" and 1500 gives "1.5K".
        // Anything below 1000, negatives included, prints unchanged. Separators follow the current
        // culture.
        if (num >= 100000000)
            return (num / 1000000D).ToString("#,0M");

        if (num >= 10000000)
            return (num / 1000000D).ToString("0.#") + "M";

        if (num >= 100000)
            return (num / 1000D).ToString("#,0K");

        if (num >= 10000)
            return (num / 1000D).ToString("0.#") + "K";

        if (num >= 1000)
            return (num / 1000D).ToString() + "K";

        return num.ToString();
    }

    /// <summary>
    /// 해당 비트 확인
    /// </summary>
    /// <param name="b">비트(Int형)</param>
    /// <param name="bitNum"></param>
    /// <returns></returns>
    public static bool GetBit(long b, int bitNum)
    {
        // True when bit bitNum of b is set, with bit 0 the least significant. C# masks a long
        // shift count to its low six bits, so bitNum 64 tests bit 0.
        return (b & (1L << bitNum)) != 0;
    }

    /// <summary>
    /// ulong값중 특정 비트값 확인
    /// GetUBit(1, 0);
    /// 해당bit가 1일경우 true, 0일경우 false를 return
    /// </summary>
    /// <param name="value"></param>
    /// <param name="index"></param>
    /// <returns></returns>
    public static bool GetUBit(ulong value, int index)
    {
        // Unlike GetBit, this rejects indexes outside 0..63. GetUBit(5, 2) is true because 5 is
        // binary 101.
        if (index < 0 || index > 63)
            throw new ArgumentOutOfRangeException(nameof(index));

        ulong mask = 1UL << index;
        return (value & mask) == mask;
    }

    public static ulong SetUBit(ulong value, int index, bool dat)
    {
        // Returns a copy with the bit set or cleared, so the caller must store the result:
        // SetUBit(5, 0, false) gives 4. The index is not range-checked, and a shift count of 64 or
        // more wraps to its low six bits.
        if (dat == true)
            value |= (1UL << index);
        else
            value &= ~(1UL << index);

        return value;
    }

    /// <summary>
    /// 문자열로된 IP주소를 Byte[] Type으로 변환
    /// </summary>
    /// <param name="ipStr"></param>
    /// <returns></returns>
    public static byte[] ConvertIPtoByte(string ipStr)
    {
        byte[] retIP = new byte[4];

        var tmp = ipStr.Split('.');
        for (var x = 0; x < 4; x++)
        {
            retIP[x] = Convert.ToByte(tmp[x]);
        }

        return retIP;
    }

    /// <summary>
    /// Fir 구조체 Convert
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    public static DataStruct.tag_fir FIRconverter(kStruct.tag_NEW_fir source)
    {
        // Copies the bypass flag, cast to byte, and exactly the first 1024 coefficients.
        // Array.Copy throws if either coefficient array is shorter.
        var retVal = new DataStruct.tag_fir(0);

        retVal.bypass = (byte)source.bypass;
        Array.Copy(source.fir_coefs, retVal.fir_coefs, 1024);

        return retVal;
    }

    /// <summary>
    /// Byte단위 cheak sum계산.
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public static int CheckSumCalc(byte[] data)
    {
        // Plain int sum of every byte with no wrap to 8 bits: {0xFF, 0x01} gives 256, and an empty
        // array gives 0.
        int retVal = 0;
        for (var x = 0; x < data.Length; x++)
        {
            retVal += data[x];
        }

        return retVal;
    }

    /// <summary>
    /// 지정된 채널(hdr.chindex)의 InputData,OutputData,firData 정보를 구조체로 만든 후 
    /// </summary>
    /// <param name="hdr"></param>
    /// <returns></returns>
    public static byte[] ConvertCHdataFile(kStruct.tag_module_header hdr)
    {
        // A GroupID above 0 selects the group copy in ManageGroup; otherwise the device copy in
        // DSPdata is indexed by DeviceID. The FIR data comes from the output FIR set at chindex in
        // both branches, whichever side is saved, and the unused side is written as a default
        // struct. The group branch leaves dsp_MAC and devMACstring at their defaults.
        // ConvertFileCHdata reads the resulting bytes back.
        kStruct.tag_ChData_File ChData_File = new();

        ChData_File.modData = hdr;

        if (hdr.GroupID > 0)
        {
            ChData_File.ModelID = ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.ID;
            ChData_File.devName = ManageGroup.arrGroupDevice[hdr.GroupID].Name;
            ChData_File.firData = ManageGroup.arrFIRgroupData[hdr.GroupID].OutputFIRdata[hdr.chindex];

            if (hdr.IOside == IOside.INPUT)
            {
                ChData_File.InputData = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex];
                ChData_File.OutputData = new();
            }
            else
            {
                ChData_File.OutputData = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex];
                ChData_File.InputData = new();
            }
        }
        else
        {
            ChData_File.ModelID = DSPdata.arrDevice[hdr.DeviceID].ModelData.ID;
            ChData_File.dsp_MAC = DSPdata.arrDevice[hdr.DeviceID].dsp_MAC;
            ChData_File.devName = DSPdata.arrDevice[hdr.DeviceID].devName;
            ChData_File.devMACstring = DSPdata.arrDevice[hdr.DeviceID].devMACstring;
            ChData_File.firData = DSPdata.arrFIRdata[hdr.DeviceID].OutputFIRdata[hdr.chindex];
            if (hdr.IOside == IOside.INPUT)
            {
                ChData_File.InputData = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex];
                ChData_File.OutputData = new();
            }
            else
            {
                ChData_File.OutputData = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex];
                ChData_File.InputData = new();
            }
        }

        return StructToBytes(ChData_File);
    }

    /// <summary>
    /// 파일에서 읽은 Data를 DataSheet 에 넣어줌.
    /// </summary>
    /// <param name="hdr">main Data에 올려질 header.</param>
    /// <param name="DataFile">File에서 읽은 구조체 일부</param>
    /// <returns></returns>
    public static byte ConvertFileCHdata(kStruct.tag_module_header hdr, byte[] DataFile)
    {
        // Returns 0 after importing and 1 when the file's ModelID differs from the target's. It
        // returns 2 (group) or 3 (device) when the file was saved from the other IO side. The
        // target is chosen by hdr, not by the header stored in the file, so a channel can be
        // loaded onto another channel of the same model. Only the InputData or OutputData part is
        // passed on to ManageDSP.
        kStruct.tag_ChData_File readData = new();

        readData = (kStruct.tag_ChData_File)BytesToStuct(DataFile, 0, typeof(kStruct.tag_ChData_File));
        //--ModelID 가 다르면 안됨
        if (hdr.GroupID > 0)
        {
            if (ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.ID != readData.ModelID) return 1;
            if (readData.modData.IOside != hdr.IOside) return 2;

        }
        else
        {
            if (DSPdata.arrDevice[hdr.DeviceID].ModelData.ID != readData.ModelID) return 1;
            if (readData.modData.IOside != hdr.IOside) return 3;
        }

        //-IO에 따른 Data 적용
        if (hdr.IOside == IOside.INPUT)
            ManageDSP.ImportDeviceInputData(hdr, readData.InputData);
        else if (hdr.IOside == IOside.OUTPUT)
            ManageDSP.ImportDeviceOutputData(hdr, readData.OutputData);

        return 0x00;
    }

    /// <summary>
    ///웹서버에서 접속 시 데이터하고 패스워드를 기준으로 한 문자열로 변환
    /// </summary>
    /// <param name="data"> 웹서버 데이터 배열</param>
    /// <param name="pwd"> 패스워드</param>
    /// <returns></returns>
    public static string[] ConvertWebData(byte[] data, string pwd)
    {
        // Tries each of the eight tables from kStruct.kkode. The first pwd.Length bytes are turned
        // into characters by their index in the table, and the first table that yields pwd is
        // kept. A byte missing from a table turns into 255, because IndexOf's -1 is cast to byte.
        // Data shorter than pwd, or no matching table, returns an empty array.
        string[] retWebData = new string[0];
        if (data.Length < pwd.Length) return retWebData;
        byte[] kkode = new byte[256];
        bool pwdOK = false;
        short res = 0;
        for (short x = 0; x < 8; x++)
        {
            string temppwd = "";
            kkode = kStruct.kkode(x);

            for (int j = 0; j < pwd.Length; j++)
            {
                res = (byte)Array.IndexOf(kkode, data[j]);
                temppwd += Convert.ToChar(res);
            }

            if (temppwd == pwd)
            {
                pwdOK = true;
                break;
            }
        }

        if (!pwdOK) return retWebData;

        int datalen = data.Length;
        byte[] _kkode = new byte[256];
        // Builds a lookup from byte value to its index in the chosen table, so each data byte
        // below is decoded with one array access instead of a search. The password prefix is
        // decoded along with the rest, so it stays at the start of the first element.
        for (ushort x = 0; x < 256; x++)
        {
            _kkode[x] = (byte)Array.IndexOf(kkode, (byte)x);
        }

        char[] _data = new char[datalen];
        for (int x = 0; x < datalen; x++)
        {
            _data[x] = (char)_kkode[data[x]];
        }
        string tempdata = new string(_data);

        // Splits the decoded text on a fixed three-character separator. StringSplitOptions.None
        // keeps empty entries, so adjacent separators yield empty strings.
        retWebData = tempdata.Split(new string[] { "4#)" }, StringSplitOptions.None);
        return retWebData;
    }

    /// <summary>
    /// 웹서버에서 접속 시 데이터하고 패스워드를 기준으로 한 문자열로 변환
    /// </summary>
    /// <param name="str"> 웹서버 데이터 문자열</param>
    /// <returns></returns>
    public static string[] ConvertWebData(string str)
    {
        string[] retWebData = new string[0];
        // Splits already-decoded text on its own three-character separator, keeping empty entries.
        retWebData = str.Split(new string[] { "((#" }, StringSplitOptions.None);
        return retWebData;
    }


    /// <summary>
    ///웹서버에서 접속 시 데이터하고 패스워드를 기준으로 한 문자열로 변환
    /// </summary>
    /// <param name="data"> 웹서버 데이터 배열</param>
    /// <param name="pwd"> 패스워드</param>
    /// <returns></returns>
    public static string[] ConvertWebByte(byte[] data, string pwd)
    {
        // Same table search and decoding as ConvertWebData(byte[], string); only the split
        // differs.
        string[] retWebData = new string[0];
        if (data.Length < pwd.Length) return retWebData;
        byte[] _kkode = new byte[256];
        bool pwdOK = false;
        short res = 0;
        for (short x = 0; x < 8; x++)
        {
            string temppwd = "";
            _kkode = kStruct.kkode(x);

            for (int j = 0; j < pwd.Length; j++)
            {
                res = (byte)Array.IndexOf(_kkode, data[j]);
                temppwd += Convert.ToChar(res);
            }

            if (temppwd == pwd)
            {
                pwdOK = true;
                break;
            }
        }

        if (!pwdOK) return retWebData;

        int datalen = data.Length;
        byte[] kkode = new byte[256];
        for (ushort x = 0; x < 256; x++)
        {
            kkode[x] = (byte)Array.IndexOf(_kkode, (byte)x);
        }

        char[] _data = new char[datalen];
        for (int x = 0; x < datalen; x++)
        {
            _data[x] = (char)kkode[data[x]];
        }
        string tempdata = new string(_data);

        // Splits on any single '!', '>' or ']', so each of the three characters ends a field, and
        // empty fields remain.
        retWebData = tempdata.Split('!', '>', ']');
        return retWebData;
    }

    /// <summary>
    /// 웹서버에서 접속 시 데이터하고 패스워드를 기준으로 한 문자열로 변환
    /// </summary>
    /// <param name="str"> 웹서버 데이터 문자열</param>
    /// <returns></returns>
    public static string[] ConvertWebByte(string str)
    {
        string[] retWebData = new string[0];
        // Splits on any of '=', '[' or '(' with empty fields kept; no decoding is done.
        retWebData = str.Split('=', '[', '(');
        return retWebData;
    }


    /// <summary>
    /// Battery 잔량(%)을 계산
    /// </summary>
    /// <param name="BattVolt"> Battery 전압 값 정보 </param>
    /// <param name="FullVolt"> Battery 완충 전압 값 정보 </param>
    /// <param name="LowVolt"> Battery 최저 전압 값 정보</param>
    /// <returns></returns>
    public static double BatteryCalc(double BattVolt, double FullVolt, double LowVolt)
    {
        // Linear between LowVolt (0 %) and FullVolt (100 %), computed in float and not clamped.
        // 3.9 V with 4.2 V full and 3.6 V low gives 50, and readings below LowVolt give negative
        // values.
        return (float)((float)(BattVolt - LowVolt) / (float)(FullVolt - LowVolt)) * 100f;
    }

    /// <summary>
    /// 데이터 압축.
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public static byte[] DataCompress(byte[] data)
    {
        // The output is the eight ASCII bytes "compress" followed by the gzip stream;
        // DataDeCompress recognizes compressed data by that prefix.
        byte[] tempData = BinaryCompress(data);
        byte[] Prefix = System.Text.Encoding.ASCII.GetBytes("compress");
        var allcount = tempData.Length;
        var precount = Prefix.Length;
        byte[] retVal = new byte[precount + allcount];

        for (var x = 0; x < precount; x++)
        {
            retVal[x] = Prefix[x];
        }

        for (var x = 0; x < allcount; x++)
        {
            retVal[x + precount] = tempData[x];
        }

        return retVal;
    }

    /// <summary>
    /// 데이터 압축 해제.
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public static byte[] DataDeCompress(byte[] data)
    {
        byte[] Prefix = System.Text.Encoding.ASCII.GetBytes("compress");
        var prelen = Prefix.Length;
        // Data shorter than the prefix, or not starting with it, is returned as the same array
        // without inflating, so callers can pass either form. Anything after the prefix must be a
        // valid gzip stream, or GZipStream throws.
        if (data.Length < prelen) return data;
        for (var x = 0; x < prelen; x++)
        {
            if (data[x] != Prefix[x]) return data;
        }

        var Rdatalen = data.Length - prelen;
        byte[] realData = new byte[Rdatalen];
        for (var x = 0; x < Rdatalen; x++)
        {
            realData[x] = data[prelen + x];
        }

        realData = BinaryDecompress(realData);
        return realData;
    }

    /// <summary>
    /// 압축 Function.
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    private static byte[] BinaryCompress(byte[] data)
    {
        using (var compressedStream = new MemoryStream())
        using (var zipStream = new GZipStream(compressedStream, CompressionMode.Compress))
        {
            zipStream.Write(data, 0, data.Length);
            // Closing the gzip stream writes its final block and trailer before ToArray reads the
            // buffer; without the Close the output would be incomplete. MemoryStream.ToArray still
            // works after the stream is closed.
            zipStream.Close();
            return compressedStream.ToArray();
        }
    }

    /// <summary>
    /// 압축해제 Function
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    private static byte[] BinaryDecompress(byte[] data)
    {
        using (var compressedStream = new MemoryStream(data))
        using (var zipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
        using (var resultStream = new MemoryStream())
        {
            // Inflates the whole stream into a growing MemoryStream, so the output size need not
            // be known in advance.
            zipStream.CopyTo(resultStream);
            return resultStream.ToArray();
        }
    }

    /// <summary>
    /// mainboard에 입력되는 GPU를 string 형으로 convert
    /// </summary>
    /// <param name="data">GPU byte array</param>
    /// <returns>convert sting</returns>
    public static string GetStringFromGPU(byte[] data)
    {
        // Takes the bytes at even indexes 0, 2, ..., 14, so data must have at least 15 bytes, and
        // odd-index bytes are skipped. BitConverter formats them as hyphen-separated upper-case
        // hex pairs.
        byte[] _data = new byte[8];
        for (int i = 0; i < 8; i++)
        {
            _data[i] = data[i * 2];
        }

        return BitConverter.ToString(_data);
    }

    /// <summary>
    /// data 비교
    /// </summary>
    /// <param name="data1">비교 대상 array</param>
    /// <param name="data2">비교 대상 array</param>
    /// <returns></returns>
    public static bool CompareData(byte[] data1, byte[] data2)
    {
        // Arrays of different length are unequal. Otherwise bytes are compared in order, and the
        // first difference returns false. Two empty arrays compare equal.
        int iData1 = data1.Length;
        int iData2 = data2.Length;

        if (iData1 != iData2) return false;

        for (int i = 0; i < iData1; i++)
        {
            if (!data1[i].Equals(data2[i])) return false;
        }

        return true;
    }

    #region STACK 데이터

    /// <summary>
    /// Each value is stored in a tag_stack header as its underlying int, so reordering members
    /// would change which section a stored header names.
    /// </summary>
    private enum stackType { ConfigData, DeviceModel, SubModel, OnlineConfig, FirmwareData, ModbusModel, ModbusRegister, ModbusRegisterDetail }

    /// <summary>
    /// Header written before each stack section. stackSize is the header plus payload bytes,
    /// dataSize is one record's size (or, in StackData's outer headers, the compressed payload
    /// length), and dataNum is the record count. Field order sets the marshalled layout, so it must
    /// match data already written.
    /// </summary>
    private struct tag_stack
    {
        public int stackSize;
        public int dataSize;
        public int dataNum;
        public stackType stackType;

        public tag_stack(stackType typ, int size, int num)
        {
            dataSize = size;
            dataNum = num;
            stackType = typ;
            // stackSize counts the header too: 3 records of 100 bytes give 16 + 300 = 316.
            stackSize = tag_stackSize + (size * num);
        }
    }

    private static bool StackFits(tag_stack stack, int offset, int length)
    {
        // Rejects negative counts, sizes or offsets, offsets past length, and a non-zero count
        // with zero-size records.
        if (stack.dataNum < 0 || stack.dataSize < 0 || offset < 0 || offset > length) return false;
        if (stack.dataNum > 0 && stack.dataSize == 0) return false;
        // Multiplies in long so a large count times size cannot overflow int. With 3 records of
        // 100 bytes at offset 16 in a 300-byte buffer, 300 > 284, so the section is rejected.
        return (long)stack.dataNum * stack.dataSize <= length - offset;
    }

    public static byte[] StackPowerCoreData()
    {
        byte[] retData = new byte[0];
        int idx = 0;

        // Each of the three PowerCore tables becomes a section: a tag_stack header, then dataNum
        // records of the fixed size from PowerCore. Each record is copied from StructToBytes
        // output, truncated to that size.
        int num = PowerCore.ModbusModelLIB.Length;
        tag_stack tagStack1 = new tag_stack(stackType.ModbusModel, PowerCore.tag_ModbusModelLIB_Size, num);
        byte[] ModbusModelBuff = new byte[tagStack1.stackSize];
        Array.Copy(StructToBytes(tagStack1), 0, ModbusModelBuff, 0, tag_stackSize);
        idx += tag_stackSize;
        for (var x = 0; x < tagStack1.dataNum; x++)
        {
            Array.Copy(StructToBytes(PowerCore.ModbusModelLIB[x]), 0, ModbusModelBuff, idx,
                tagStack1.dataSize);
            idx += tagStack1.dataSize;
        }

        // idx restarts at 0 for each new section buffer.
        idx = 0;
        num = PowerCore.ModbusRegisterLIB.Length;
        tag_stack tagStack2 = new tag_stack(stackType.ModbusRegister, PowerCore.tag_ModbusRegisterLIB_Size, num);
        byte[] ModbusRegisterBuff = new byte[tagStack2.stackSize];
        Array.Copy(StructToBytes(tagStack2), 0, ModbusRegisterBuff, 0, tag_stackSize);
        idx += tag_stackSize;
        for (var x = 0; x < tagStack2.dataNum; x++)
        {
            Array.Copy(StructToBytes(PowerCore.ModbusRegisterLIB[x]), 0, ModbusRegisterBuff, idx,
                tagStack2.dataSize);
            idx += tagStack2.dataSize;
        }

        idx = 0;
        num = PowerCore.ModbusRegisterDetailLIB.Length;
        tag_stack tagStack3 = new tag_stack(stackType.ModbusRegisterDetail,
            PowerCore.tag_ModbusRegisterDetailLIB_Size, num);
        byte[] ModbusRegisterDetailBuff = new byte[tagStack3.stackSize];
        Array.Copy(StructToBytes(tagStack3), 0, ModbusRegisterDetailBuff, 0, tag_stackSize);
        idx += tag_stackSize;
        for (var x = 0; x < tagStack3.dataNum; x++)
        {
            Array.Copy(StructToBytes(PowerCore.ModbusRegisterDetailLIB[x]), 0, ModbusRegisterDetailBuff, idx,
                tagStack3.dataSize);
            idx += tagStack3.dataSize;
        }

        idx = 0;
        // Sections are joined in the order ModbusModel, ModbusRegister, ModbusRegisterDetail,
        // which DeStackPowerCoreData reads back in the same order. The whole block is compressed
        // once.
        retData = new byte[ModbusModelBuff.Length + ModbusRegisterBuff.Length + ModbusRegisterDetailBuff.Length];

        Array.Copy(ModbusModelBuff, 0, retData, idx, ModbusModelBuff.Length);
        idx += ModbusModelBuff.Length;

        Array.Copy(ModbusRegisterBuff, 0, retData, idx, ModbusRegisterBuff.Length);
        idx += ModbusRegisterBuff.Length;

        Array.Copy(ModbusRegisterDetailBuff, 0, retData, idx, ModbusRegisterDetailBuff.Length);
        idx += ModbusRegisterDetailBuff.Length;


        return DataCompress(retData);
    }

    public static bool DeStackPowerCoreData(byte[] data)
    {
        // Reads the three sections in the order StackPowerCoreData writes them; stackType fields
        // are not checked, only sizes through StackFits. Each table and its counter are replaced
        // as its section is read. A false return from a later section therefore leaves the earlier
        // tables already overwritten.
        byte[] StackData = DataDeCompress(data);
        int offset = 0;
        int datalength = StackData.Length;

        //TconfigData  3개
        tag_stack tagStack1 = (tag_stack)BytesToStuct(StackData, offset, typ_tagStack);
        // offset moves past the header before StackFits, so the check covers only the records that
        // follow it.
        offset += tag_stackSize;
        if (!StackFits(tagStack1, offset, datalength)) return false;
        PowerCore.ModbusModelnum = 0;
        PowerCore.ModbusModelLIB = new PowerCore.tag_ModbusModelLIB[tagStack1.dataNum];
        for (var x = 0; x < tagStack1.dataNum; x++)
        {
            PowerCore.ModbusModelLIB[x] = (PowerCore.tag_ModbusModelLIB)BytesToStuct(StackData, offset,
                typeof(PowerCore.tag_ModbusModelLIB));
            PowerCore.ModbusModelnum++;
            // Records advance by the header's stored dataSize, not by the C# struct size, so the
            // stored record size governs where each record starts.
            offset += tagStack1.dataSize;
        }

        tag_stack tagStack2 = (tag_stack)BytesToStuct(StackData, offset, typ_tagStack);
        offset += tag_stackSize;
        if (!StackFits(tagStack2, offset, datalength)) return false;

        PowerCore.ModbusRegisternum = 0;
        PowerCore.ModbusRegisterLIB = new PowerCore.tag_ModbusRegisterLIB[tagStack2.dataNum];
        for (var x = 0; x < tagStack2.dataNum; x++)
        {
            PowerCore.ModbusRegisterLIB[x] = (PowerCore.tag_ModbusRegisterLIB)BytesToStuct(StackData, offset,
                typeof(PowerCore.tag_ModbusRegisterLIB));
            PowerCore.ModbusRegisternum++;
            offset += tagStack2.dataSize;
        }

        tag_stack tagStack3 = (tag_stack)BytesToStuct(StackData, offset, typ_tagStack);
        offset += tag_stackSize;
        if (!StackFits(tagStack3, offset, datalength)) return false;

        PowerCore.ModbusRegisterDetailnum = 0;
        PowerCore.ModbusRegisterDetailLIB = new PowerCore.tag_ModbusRegisterDetail[tagStack3.dataNum];
        for (var x = 0; x < tagStack3.dataNum; x++)
        {
            PowerCore.ModbusRegisterDetailLIB[x] = (PowerCore.tag_ModbusRegisterDetail)BytesToStuct(StackData,
                offset, typeof(PowerCore.tag_ModbusRegisterDetail));
            PowerCore.ModbusRegisterDetailnum++;
            offset += tagStack3.dataSize;
        }

        return true;
    }

    /// <summary>
    /// Reads a FirmwareData stack: a tag_stack header, then dataNum tag_Firmware_Store records,
    /// compressed as the other stacks. ModelID -1 keeps every record, any other value that model's.
    /// </summary>
    public static FirmwareManage.tag_Firmware_Store[] DeStackFirmware(byte[] data, int ModelID)
    {
        FirmwareManage.tag_Firmware_Store[] retData = new FirmwareManage.tag_Firmware_Store[0];
        byte[] StackData = DataDeCompress(data);
        // Data shorter than one header after decompression returns an empty array.
        if (StackData.Length < tag_stackSize) return retData;
        tag_stack tagStack = (tag_stack)BytesToStuct(StackData, 0, typ_tagStack);
        // A header naming another section type, or whose records would run past the end, also
        // returns an empty array.
        if (tagStack.stackType != stackType.FirmwareData || !StackFits(tagStack, tag_stackSize, StackData.Length)) return retData;
        int offset = tag_stackSize;
        for (var x = 0; x < tagStack.dataNum; x++)
        {
            FirmwareManage.tag_Firmware_Store fw = (FirmwareManage.tag_Firmware_Store)BytesToStuct(StackData, offset,
                typeof(FirmwareManage.tag_Firmware_Store));
            offset += tagStack.dataSize;
            // The offset moves past each record before the model test, so skipped records keep the
            // walk aligned.
            if (ModelID >= 0 && fw.ModelID != ModelID) continue;
            // The result grows by one element per kept record.
            Array.Resize(ref retData, retData.Length + 1);
            retData[retData.Length - 1] = fw;
        }
        return retData;
    }

    public static byte[] StackData()
    {
        byte[] retData = new byte[0];

        // Builds three sections (SubModel, DeviceModel, OnlineConfig) the same way: an inner
        // tag_stack header plus records, compressed by DataCompress, then wrapped in an outer
        // header. The outer header's dataSize is the compressed length, and its dataNum stays 0.
        // The final layout is the three outer sections, then 32 GPUID bytes, passed through
        // kStruct.advENcodeByte.
        int tagSize = Marshal.SizeOf(typeof(tag_stack));

        tag_stack tagStack1 = new ()
        {
            dataSize = Marshal.SizeOf(typeof(kStruct.Device_SubModel)),
            dataNum = kStruct.DeviceSubModelLIB.Length
        };
        tagStack1.stackSize = tagSize + (tagStack1.dataSize * tagStack1.dataNum);
        tagStack1.stackType = stackType.SubModel;
        byte[] subModBuff = new byte[tagStack1.stackSize];
        Array.Copy(StructToBytes(tagStack1), 0, subModBuff, 0, tagSize);

        for (var x = 0; x < tagStack1.dataNum; x++)
        {
            Array.Copy(StructToBytes(kStruct.DeviceSubModelLIB[x]), 0, subModBuff, tagSize + (x * tagStack1.dataSize),
                tagStack1.dataSize);
        }

        byte[] Submodbuff = DataCompress(subModBuff);
        tag_stack Subtagstack = new tag_stack();
        // stackSize covers the outer header plus the compressed bytes, so DeStackData steps from
        // one outer section to the next by adding it.
        Subtagstack.stackSize = Submodbuff.Length + tagSize;
        Subtagstack.dataSize = Submodbuff.Length;
        Subtagstack.stackType = stackType.SubModel;

        byte[] Submodretbuff = new byte[tagSize + Subtagstack.dataSize];
        Array.Copy(StructToBytes(Subtagstack), 0, Submodretbuff, 0, tagSize);
        Array.Copy(Submodbuff, 0, Submodretbuff, tagSize, Subtagstack.dataSize);

        //-----------DeviceModel
        tag_stack tagStack2 = new();
        tagStack2.dataSize = Marshal.SizeOf(typeof(kStruct.Device_Model));
        tagStack2.dataNum = kStruct.DeviceModelLIB.Length;
        tagStack2.stackSize = tagSize + (tagStack2.dataSize * tagStack2.dataNum);
        tagStack2.stackType = stackType.DeviceModel;


        byte[] DevModBuff = new byte[tagStack2.stackSize];
        Array.Copy(StructToBytes(tagStack2), 0, DevModBuff, 0, tagSize);

        for (var x = 0; x < tagStack2.dataNum; x++)
        {
            Array.Copy(StructToBytes(kStruct.DeviceModelLIB[x]), 0, DevModBuff, tagSize + x * tagStack2.dataSize,
                tagStack2.dataSize);
        }

        byte[] _DevModBuff = DataCompress(DevModBuff);
        tag_stack DevmodTagstack = new tag_stack();
        DevmodTagstack.stackSize = _DevModBuff.Length + tagSize;
        DevmodTagstack.dataSize = _DevModBuff.Length;
        DevmodTagstack.stackType = stackType.DeviceModel;

        byte[] DevModRetbuff = new byte[tagSize + DevmodTagstack.dataSize];
        Array.Copy(StructToBytes(DevmodTagstack), 0, DevModRetbuff, 0, tagSize);
        Array.Copy(_DevModBuff, 0, DevModRetbuff, tagSize, DevmodTagstack.dataSize);

        //-----------OnlineData

        tag_stack tagStack3 = new tag_stack()
        {
            dataSize = Marshal.SizeOf(typeof(kStruct.tag_Device_Online_Config)),
            dataNum = kStruct.DeviceOnlineCFG.Length
        };
        tagStack3.stackSize = tagSize + (tagStack3.dataSize * tagStack3.dataNum);
        tagStack3.stackType = stackType.OnlineConfig;

        byte[] OnlineModBuff = new byte[tagStack3.stackSize];
        Array.Copy(StructToBytes(tagStack3), 0, OnlineModBuff, 0, tagSize);

        for (var x = 0; x < tagStack3.dataNum; x++)
        {
            Array.Copy(StructToBytes(kStruct.DeviceOnlineCFG[x]), 0, OnlineModBuff, tagSize + x * tagStack3.dataSize,
                tagStack3.dataSize);
        }

        byte[] _OnlineModBuff = DataCompress(OnlineModBuff);
        tag_stack OnlineTagstack = new tag_stack();
        OnlineTagstack.stackSize = _OnlineModBuff.Length + tagSize;
        OnlineTagstack.dataSize = _OnlineModBuff.Length;
        OnlineTagstack.stackType = stackType.OnlineConfig;

        byte[] OnlineRetbuff = new byte[tagSize + OnlineTagstack.dataSize];
        Array.Copy(StructToBytes(OnlineTagstack), 0, OnlineRetbuff, 0, tagSize);
        Array.Copy(_OnlineModBuff, 0, OnlineRetbuff, tagSize, OnlineTagstack.dataSize);


        int newDatalen = 0;
        newDatalen += Submodretbuff.Length;
        newDatalen += DevModRetbuff.Length;
        newDatalen += OnlineRetbuff.Length;
        // Reserves 32 trailing bytes for kStruct.GPUID, which DeStackData expects exactly at the
        // end.
        newDatalen += 32;
        retData = new byte[newDatalen];
        newDatalen = 0;
        Array.Copy(Submodretbuff, 0, retData, newDatalen, Submodretbuff.Length);
        newDatalen += Submodretbuff.Length;

        Array.Copy(DevModRetbuff, 0, retData, newDatalen, DevModRetbuff.Length);
        newDatalen += DevModRetbuff.Length;

        Array.Copy(OnlineRetbuff, 0, retData, newDatalen, OnlineRetbuff.Length);
        newDatalen += OnlineRetbuff.Length;

        // kStruct.GPUID must hold at least 32 bytes.
        Array.Copy(kStruct.GPUID, 0, retData, newDatalen, 32);
        newDatalen += 32;

        return kStruct.advENcodeByte(retData);
    }


    public static bool DeStackData(byte[] data)
    {
        int offset = 0;
        int realoffset;

        // Undoes StackData. Each outer header is read at the running offset, and its compressed
        // payload is decompressed and checked with StackFits. The records are then copied into the
        // matching array. A section whose outer stackType does not match is skipped, but offset
        // still advances by its stackSize.
        byte[] StackData = kStruct.advDEcodeByte(data);

        int header = Marshal.SizeOf(typeof(tag_stack));

        tag_stack _substack = (tag_stack)BytesToStuct(StackData, 0, typeof(tag_stack));

        if (_substack.stackType == stackType.SubModel)
        {
            // The compressed length must fit after the first outer header.
            if (_substack.dataSize < 0 || _substack.dataSize > StackData.Length - header) return false;
            byte[] temp = new byte[_substack.dataSize];
            Array.Copy(StackData, header, temp, 0, _substack.dataSize);
            byte[] _submodBuff = DataDeCompress(temp);
            tag_stack tagStack1 = (tag_stack)BytesToStuct(_submodBuff, 0, typeof(tag_stack));
            // The inner header sits at the start of the decompressed buffer, so records begin at
            // offset header.
            if (!StackFits(tagStack1, header, _submodBuff.Length)) return false;
            // The library array is resized before the inner stackType is tested. A mismatched
            // inner type leaves it resized, with its earlier or default entries.
            Array.Resize(ref kStruct.DeviceSubModelLIB, tagStack1.dataNum);
            
            if (tagStack1.stackType == stackType.SubModel)
            {
                realoffset = header;
                for (var x = 0; x < tagStack1.dataNum; x++)
                {
                    kStruct.Device_SubModel tempdev =
                        (kStruct.Device_SubModel)BytesToStuct(_submodBuff, realoffset,
                            typeof(kStruct.Device_SubModel));
                    kStruct.DeviceSubModelLIB[x] = tempdev;
                    realoffset += tagStack1.dataSize;
                }

                // Marks the sub-model table as loaded from PC data after the records are copied.
                kStruct.dspModelSubType = DataSourceType.PC_DATA;
                kStruct.DSPsubModelRDY = true;
            }
        }


        offset += _substack.stackSize;
        tag_stack _devmodTagstack = (tag_stack)BytesToStuct(StackData, offset, typeof(tag_stack));

        if (_devmodTagstack.stackType == stackType.DeviceModel)
        {
            if (offset < 0 || _devmodTagstack.dataSize < 0 ||
                _devmodTagstack.dataSize > (long)StackData.Length - offset - header) return false;
            byte[] temp = new byte[_devmodTagstack.dataSize];
            Array.Copy(StackData, offset + header, temp, 0, _devmodTagstack.dataSize);
            byte[] _devmodBuff = DataDeCompress(temp);
            tag_stack tagStack2 = (tag_stack)BytesToStuct(_devmodBuff, 0, typeof(tag_stack));
            if (!StackFits(tagStack2, header, _devmodBuff.Length)) return false;

            // Decoded device models are stored in testModel.
            Array.Resize(ref testModel, tagStack2.dataNum);

            if (tagStack2.stackType == stackType.DeviceModel)
            {
                realoffset = header;
                for (var x = 0; x < tagStack2.dataNum; x++)
                {
                    kStruct.Device_Model tempdev =
                        (kStruct.Device_Model)BytesToStuct(_devmodBuff, realoffset, typeof(kStruct.Device_Model));
                    testModel[x] = tempdev;
                    realoffset += tagStack2.dataSize;
                }
            }
        }

        offset += _devmodTagstack.stackSize;
        tag_stack _OnlineTagstack = (tag_stack)BytesToStuct(StackData, offset, typeof(tag_stack));

        if (_OnlineTagstack.stackType == stackType.OnlineConfig)
        {
            if (offset < 0 || _OnlineTagstack.dataSize < 0 ||
                _OnlineTagstack.dataSize > (long)StackData.Length - offset - header) return false;
            byte[] temp = new byte[_OnlineTagstack.dataSize];
            Array.Copy(StackData, offset + header, temp, 0, _OnlineTagstack.dataSize);
            byte[] _OnlineModBuff = DataDeCompress(temp);

            tag_stack tagStack3 = (tag_stack)BytesToStuct(_OnlineModBuff, 0, typeof(tag_stack));
            if (!StackFits(tagStack3, header, _OnlineModBuff.Length)) return false;

            Array.Resize(ref kStruct.DeviceOnlineCFG, tagStack3.dataNum);

            if (tagStack3.stackType == stackType.OnlineConfig)
            {
                realoffset = header;
                for (var x = 0; x < tagStack3.dataNum; x++)
                {
                    kStruct.tag_Device_Online_Config tempOnline =
                        (kStruct.tag_Device_Online_Config)BytesToStuct(_OnlineModBuff, realoffset,
                            typeof(kStruct.tag_Device_Online_Config));
                    kStruct.DeviceOnlineCFG[x] = tempOnline;
                    realoffset += tagStack3.dataSize;
                }
            }
        }

        // After the three sections, offset points where StackData appended the 32 GPUID bytes.
        offset += +_OnlineTagstack.stackSize;
        //----GPU data

        try
        {
            // The stored ID is accepted only when it ends the data exactly and more than 16 of its
            // 32 bytes are non-zero. It is copied into kStruct.GPUID, and if its last byte is not
            // 0x27, GPUID is replaced by kStruct.rndnumm(32) with that byte set to 0x27. Only this
            // path returns true.
            if (offset == StackData.Length - 32)
            {
                byte[] checkGPU = new byte[32];
                int nonzero = 0;
                Array.Copy(StackData, offset, checkGPU, 0, 32);

                for (int x = 0; x < 32; x++)
                {
                    if (checkGPU[x] != 0)
                        nonzero++;
                }

                if (nonzero > 16)
                {
                    Array.Copy(checkGPU, kStruct.GPUID, 32);

                    if (kStruct.GPUID[31] != 0x27)
                    {
                        kStruct.GPUID = kStruct.rndnumm(32);
                        kStruct.GPUID[31] = 0x27;
                    }

                    return true;
                }
            }
        }
        catch (Exception)
        {
        }

        // When the check above does not return, including after any exception in it, GPUID gets a
        // new value from kStruct.rndnumm(32) with last byte 0x27. The method then returns false,
        // even when all three sections were loaded.
        kStruct.GPUID = kStruct.rndnumm(32);
        kStruct.GPUID[31] = 0x27;

        return false;
    }

    #endregion


    //------------------////
    public static double FIRdelayCalculator(int SampleRate, int Tabs)
    {
        // Returns seconds from the full tap count, Tabs / SampleRate, without the halving that
        // FirDelayConverter applies: 480 taps at 48000 Hz give 0.01.
        return (double)Tabs / (double)SampleRate;
    }

    public static void FFT(Complex[] data, bool invert)
    {
        // In-place iterative radix-2 FFT; data.Length must be a power of two, which this method
        // does not check. The first loop reorders elements into bit-reversed index order. For n =
        // 8, index 1 swaps with 4 and index 3 with 6, and the i < rev test swaps each pair only
        // once.
        int n = data.Length;
        int rev = 0;

        for (int i = 1; i < n; i++)
        {
            int bit = n >> 1;
            // Adds one to rev in bit-reversed order: it clears set bits from the top down until it
            // finds a clear bit, which the next line sets.
            for (; (rev & bit) != 0; rev ^= bit, bit >>= 1)
            {
            }
            rev ^= bit;

            if (i < rev)
            {
                var temp = data[i];
                data[i] = data[rev];
                data[rev] = temp;
            }
        }

        // Each butterfly pass doubles the block length. The twiddle angle is +2π/len for the
        // forward transform and -2π/len for the inverse, and w steps through the powers of wlen
        // within each block.
        for (int len = 2; len <= n; len <<= 1)
        {
            double ang = 2 * Math.PI / len * (invert ? -1 : 1);
            Complex wlen = new Complex(Math.Cos(ang), Math.Sin(ang));

            for (int i = 0; i < n; i += len)
            {
                Complex w = new Complex(1, 0);

                for (int k = 0; k < len / 2; k++)
                {
                    Complex u = data[i + k];
                    Complex v = data[i + k + len / 2] * w;

                    data[i + k] = u + v;
                    data[i + k + len / 2] = u - v;
                    w *= wlen;
                }
            }
        }

        // The inverse divides by n, so a forward pass followed by an inverse pass returns the
        // input.
        if (invert)
        {
            for (int i = 0; i < n; i++)
            {
                data[i] /= n;
            }
        }
    }

    public static double[] GeneratePeakingEQ(int taps, double sampleRate, double freq, double q, double gainDb)
    {
        // Power-of-two check by clearing the lowest set bit; 0 also passes and produces an empty
        // result.
        if ((taps & (taps - 1)) != 0)
        {
            throw new ArgumentException("Taps must be power of 2");
        }

        // 주파수 응답 생성
        var response = new Complex[taps];
        double gainLinear = Math.Pow(10, gainDb / 20.0);

        for (int i = 0; i < taps; i++)
        {
            // Bins above taps/2 mirror the lower ones. The magnitude spectrum is therefore real
            // and symmetric, and the inverse transform gives a real, even impulse.
            double f = (i <= taps / 2) ? (double)i * sampleRate / taps : (double)(taps - i) * sampleRate / taps;

            double mag = 1.0;
            // Bin 0 stays at magnitude 1, so the DC gain is unchanged.
            if (f > 0)
            {
                double ratio = f / freq;
                double logRatio = 1.0 / q;
                // A Gaussian bump in octaves: log2(f/freq) is divided by a width of 0.5/q octaves.
                // At f = freq the bump is 1, and the magnitude equals the linear gain; for gainDb
                // 6 that is 10^(6/20) ≈ 1.995. With q = 2, one octave away the exponent is
                // -(1/0.25)^2 = -16, leaving the magnitude almost exactly 1.
                double gaussian = Math.Exp(-Math.Pow((Math.Log(ratio) / Math.Log(2)) / (logRatio * 0.5), 2));
                mag = 1.0 + (gainLinear - 1.0) * gaussian;
            }

            response[i] = new Complex(mag, 0);
        }

        // IFFT를 통해 시간 영역으로 변환
        FFT(response, true);

        // 결과 처리
        var coefficients = new double[taps];
        int midpoint = taps / 2;

        for (int i = 0; i < taps; i++)
        {
            // The inverse transform centres the impulse at index 0, so rotating by half the length
            // moves it to the middle. A Hann window, 0 at both ends and near 1 in the middle, then
            // tapers the truncation.
            int idx = (i + midpoint) % taps;
            // Hann 윈도우 적용
            double window = 0.5 * (1 - Math.Cos(2 * Math.PI * i / (taps - 1)));
            coefficients[i] = response[idx].Real * window;
        }

        return coefficients;
    }


    public static double[] GeneratePeakingEQoriginal(int taps, double sampleRate, double freq, double q,
        double gainDb)
    {
        // 주파수 응답의 복소수 표현
        int N = taps;
        // Same spectrum as GeneratePeakingEQ, but inverted by a direct O(N²) sum with no
        // power-of-two requirement. Because the spectrum is real and symmetric, the positive
        // exponent here and the FFT's negative inverse exponent give the same real part.
        var response = new Complex[N];
        double gainLinear = Math.Pow(10, gainDb / 20.0);

        // 주파수 응답 생성
        for (int i = 0; i < N; i++)
        {
            double f = (i <= N / 2) ? i * sampleRate / N : (N - i) * sampleRate / N;

            double mag = 1.0;
            if (f > 0)
            {
                double ratio = f / freq;
                double logRatio = 1.0 / q;
                double gaussian = Math.Exp(-Math.Pow((Math.Log(ratio) / Math.Log(2)) / (logRatio * 0.5), 2));
                mag = 1.0 + (gainLinear - 1.0) * gaussian;
            }

            response[i] = new Complex(mag, 0);
        }

        // IDFT를 수행하여 시간 영역의 필터 계수를 계산
        var modelResponse = new double[N];
        for (int i = 0; i < N; i++)
        {
            Complex sum = new Complex(0, 0);
            for (int j = 0; j < N; j++)
            {
                double angle = 2 * Math.PI * i * j / N;
                Complex exp = new Complex(Math.Cos(angle), Math.Sin(angle));
                sum += response[j] * exp;
            }

            // Dividing by N matches the scaling of FFT with invert true.
            modelResponse[i] = sum.Real / N;
        }

        // 결과 정규화 및 윈도잉
        var coefficients = new double[N];
        int midpoint = N / 2;

        for (int i = 0; i < N; i++)
        {
            int idx = (i + midpoint) % N;
            // Hann 윈도우 적용
            double window = 0.5 * (1 - Math.Cos(2 * Math.PI * i / (N - 1)));
            coefficients[i] = modelResponse[idx] * window;
        }

        return coefficients;
    }
}
