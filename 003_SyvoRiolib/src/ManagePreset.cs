/*
 * Moves preset data between delimited server payloads, the static arrays in this class, and
 * compressed binary files on disk. Device presets go through DecodeDSPpreset, which fills
 * DevicePreset and then calls SaveDSPpresetFile; LoadDSPpresetFile reads that same layout back.
 * Speaker presets follow a parallel path: DecodeSpeakerData fills SpeakerPreset, and
 * SavePresetFile and LoadPresetFile store it as a tag_DSP_db header followed by fixed-size
 * records. Both paths share SPKmodelVer, which both decoders and LoadPresetFile set.
 * SavePresetFile parses SPKmodelVer as a double, so a decode or load should have stored a numeric
 * string there first.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SyvoRio.lib
{
    public class ManagePreset
    {
        #region Structure
        /// <summary>
        /// On-disk header for one device preset. The string fields marshal as fixed-length buffers
        /// of 30, 50 and 255 characters, so Marshal.SizeOf gives a constant record size that the
        /// file code uses to step through records. DataSize gives how many raw preset bytes follow
        /// the record in the file.
        /// </summary>
        public struct tag_Device_Preset_Data_File
        {
            public Int32 ID;
            public Int32 Manufacturer_id;
            public Int32 user_id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30)]
            public string user_name;
            public Int32 ModelID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public string Preset_name;
            public Int32 Preset_ver;
            public kSTATE Preset_status;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string comment;
            public Int32 DataSize;
            public double Writer_ver;  //writer 성공시 만 기재함.
            /// <summary>
            /// The byte argument only selects this overload and is ignored; every field is zeroed
            /// or emptied, and the status is set to Disable.
            /// </summary>
            public tag_Device_Preset_Data_File(byte n)
            {
                ID = 0;
                Manufacturer_id = 0;
                user_id = 0;
                user_name = "";
                ModelID = 0;
                Preset_name = "";
                Preset_ver = 0;
                Preset_status = kSTATE.Disable;
                comment = "";
                DataSize = 0;
                Writer_ver = 0;
            }
            /// <summary>
            /// DataSize is read from cPreset_data.Length, so impTag must carry a non-null data
            /// array.
            /// </summary>
            public tag_Device_Preset_Data_File(ManagePreset.tag_Device_Preset_Data impTag)
            {
                ID = impTag.ID;
                Manufacturer_id = impTag.Manufacturer_id;
                user_id = impTag.user_id; ;
                user_name = impTag.user_name;
                ModelID = impTag.ModelID;
                Preset_name = impTag.Preset_name;
                Preset_ver = impTag.Preset_ver;
                Preset_status = impTag.Preset_status;
                comment = impTag.comment;
                DataSize = impTag.cPreset_data.Length;
                Writer_ver = impTag.Writer_ver;
            }
        }

        /// <summary>
        /// In-memory form of a device preset, holding the preset bytes in a variable-length array;
        /// for saving, it is split into a tag_Device_Preset_Data_File record plus those raw bytes.
        /// </summary>
        public struct tag_Device_Preset_Data
        {
            public Int32 ID;
            public Int32 Manufacturer_id;
            public Int32 user_id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30)]
            public string user_name;
            public Int32 ModelID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public string Preset_name;
            public Int32 Preset_ver;
            public kSTATE Preset_status;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string comment;
            public double Writer_ver;  //writer 성공시 만 기재함.
            public byte[] cPreset_data;
            public tag_Device_Preset_Data(byte n)
            {
                ID = 0;
                Manufacturer_id = 0;
                user_id = 0;
                user_name = "";
                ModelID = 0;
                Preset_name = "";
                Preset_ver = 0;
                Preset_status = kSTATE.Disable;
                comment = "";
                // Starts with a 1024-byte buffer; DecodeDSPpreset replaces it with the decoded
                // Base64 bytes.
                cPreset_data = new byte[1024];
                Writer_ver = 0;
            }
            public tag_Device_Preset_Data(tag_Device_Preset_Data_File impTag, byte[] PresetData)
            {
                ID = impTag.ID;
                Manufacturer_id = impTag.Manufacturer_id;
                user_id = impTag.user_id; ;
                user_name = impTag.user_name;
                ModelID = impTag.ModelID;
                Preset_name = impTag.Preset_name;
                Preset_ver = impTag.Preset_ver;
                Preset_status = impTag.Preset_status;
                comment = impTag.comment;
                cPreset_data = PresetData;
                Writer_ver = 0;
            }
        }
        /// <summary>
        /// One speaker preset, including its nested channel structs; SavePresetFile and
        /// LoadPresetFile copy the whole struct as a single marshaled block of fixed size.
        /// </summary>
        public struct tag_Speaker_preset
        {
            public Int32 PresetID;
            public Int32 dspID;
            public Int32 SpeakerID;
            public Int32 MenufacturerID;
            public Int32 PresetVer;
            public Byte Status;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public string PresetName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
            public string Comment;
            public DataStruct.tag_new_output OutputData;
            public DataStruct.tag_geq GEQoutpuData;
            public kStruct.tag_NEW_fir FIRoutputData;
            public DataStruct.tag_dynamic_exp OutputLimitRMS;
            public DataStruct.tag_dynamic_exp OutputLimitPEAK;
        }
        #endregion
        #region 변수
        /// <summary>
        /// Replaced as a whole by DecodeDSPpreset, and resized in place by LoadDSPpresetFile.
        /// </summary>
        public static tag_Device_Preset_Data[] DevicePreset = new tag_Device_Preset_Data[0];
        public static tag_Speaker_preset[] SpeakerPreset = new tag_Speaker_preset[0];
        public static string SPKmodelVer = "";
        #endregion
        //Mini + 에서 들어오는 Data를 Decoding하고Preset file로 저장한다.
        public static void DecodeDSPpreset(byte[] data)
        {
            // Payload layout: token 1 is the entry count, token 2 the version, and entries start
            // at token 3.
            string from = "dfawers";
            String[] getData = TConvert.ConvertWebByte(data, from);
            if (getData.Length == 0) return;
            // This parse runs outside the try block, so a bad or missing count token throws to the
            // caller.
            int deviceCount = int.Parse(getData[1]);  //Device에 전체 타입 카운트
            // Clamps the count to the entries present, for example a count of 10 with 8 tokens
            // gives min(10, 5) = 5, and a negative count gives 0.
            deviceCount = Math.Max(0, Math.Min(deviceCount, getData.Length - 3));
            string[] delimiterChar = { "((" };
            Int32 itemCount = 0;
            // Kept so that any parse failure below restores the earlier array and skips saving.
            tag_Device_Preset_Data[] prevPreset = DevicePreset;
            try
            {
                SPKmodelVer = getData[2];         //작성자 가 기록한 버전(기본값)
                DevicePreset = new tag_Device_Preset_Data[deviceCount];
                for (int l1 = 3; l1 < getData.Length && itemCount < DevicePreset.Length; l1++)
                {
                    // A valid entry has at least 11 "((" fields: ID, manufacturer, user id, user
                    // name, model, preset name, version, status code, comment, Base64 data and
                    // writer version. Shorter entries are skipped.
                    String[] getData1 = getData[l1].Split(delimiterChar, StringSplitOptions.None);
                    if (getData1.Length <= 10) continue;
                    DevicePreset[itemCount] = new tag_Device_Preset_Data((byte)0);
                    DevicePreset[itemCount].ID = int.Parse(getData1[0]);
                    DevicePreset[itemCount].Manufacturer_id = int.Parse(getData1[1]);
                    DevicePreset[itemCount].user_id = int.Parse(getData1[2]);
                    DevicePreset[itemCount].user_name = getData1[3];
                    DevicePreset[itemCount].ModelID = int.Parse(getData1[4]);
                    DevicePreset[itemCount].Preset_name = getData1[5];
                    DevicePreset[itemCount].Preset_ver = Int32.Parse(getData1[6]);
                    byte sValue = byte.Parse(getData1[7]);
                    kSTATE getValue = kSTATE.Fail;
                    // Status codes 0, 1 and 2 map to Pending, Enable and Disable; any other byte
                    // value leaves Fail. A value above 255 makes byte.Parse throw, which restores
                    // prevPreset.
                    switch (sValue)
                    {
                        case 0: getValue = kSTATE.Pending; break;
                        case 1: getValue = kSTATE.Enable; break;
                        case 2: getValue = kSTATE.Disable; break;
                    }
                    DevicePreset[itemCount].Preset_status = getValue;
                    DevicePreset[itemCount].comment = getData1[8];
                    DevicePreset[itemCount].cPreset_data = Convert.FromBase64String(getData1[9]);
                    DevicePreset[itemCount].Writer_ver = double.Parse(getData1[10]);
                    // Only advanced after a full parse, so skipped entries leave trailing default
                    // slots, which are trimmed after the loop.
                    itemCount++;
                }
                // For example, a count of 5 with only 3 complete entries leaves an array of length
                // 3.
                Array.Resize(ref DevicePreset, itemCount);
            }
            catch (Exception ex)
            {
                DevicePreset = prevPreset;
                return;
            }
            //Preset 파일로 저장 하기를 시도한다. 
            SaveDSPpresetFile();
        }
        //Module에 Writer하기 위해 DSP Preset을 Preset 파일로 저장한다.
        private static void SaveDSPpresetFile()
        {
            // An empty list returns before writing, so any existing file on disk stays as it was.
            int DeviceCount = DevicePreset.Length;
            if (DeviceCount == 0) return;
            int sPresetdb = Marshal.SizeOf(typeof(tag_Device_Preset_Data_File));
            int sModuleHader = Marshal.SizeOf(typeof(kStruct.tag_module_header));
            // The header's DeviceID field carries the record count, which LoadDSPpresetFile reads
            // back and bounds.
            kStruct.tag_module_header moduleHeader = new kStruct.tag_module_header() { DeviceID = DeviceCount };
            byte[] hData = TConvert.StructToBytes(moduleHeader);
            //총 읽어올 사이즈 계산
            int dataSum = 0;
            for (int n1 = 0; n1 < DeviceCount; n1++) dataSum += DevicePreset[n1].cPreset_data.Length;
            int ReadSum = sPresetdb * DeviceCount;
            //메모리 할당
            byte[] rData = new byte[sModuleHader + ReadSum + dataSum];
            Array.Copy(hData, 0, rData, 0, sModuleHader);
            //카운트 만큼 Structur을 구조체 배열에 넣기
            int posCount = sModuleHader;
            for (int n1 = 0; n1 < DeviceCount; n1++)
            {
                tag_Device_Preset_Data_File tdata = new tag_Device_Preset_Data_File(DevicePreset[n1]);
                Array.Copy(TConvert.StructToBytes(tdata), 0, rData, posCount, sPresetdb);
                posCount += sPresetdb;
                // DataSize equals cPreset_data.Length by construction, so this copies the whole
                // preset.
                Array.Copy(DevicePreset[n1].cPreset_data, 0, rData, posCount, tdata.DataSize);
                posCount += tdata.DataSize;
            }
            //파일로 저장
            File.WriteAllBytes(kStruct.appPath + "/" + kStruct.pgmDevicePresetFile, TConvert.DataCompress(rData));
        }
        //DSP preset파일을 읽어 들인다.
        public static void LoadDSPpresetFile()
        {
            string filePath = kStruct.appPath + "/" + kStruct.pgmDevicePresetFile;
            // A missing file leaves DevicePreset untouched.
            if (!File.Exists(filePath))
                return;
            // Any exception ends the load silently, and entries already assigned are kept.
            try
            {
                int sPresetdb = Marshal.SizeOf(typeof(tag_Device_Preset_Data_File));
                int sModuleHader = Marshal.SizeOf(typeof(kStruct.tag_module_header));
                byte[] fdata = File.ReadAllBytes(filePath);
                fdata = TConvert.DataDeCompress(fdata);
                // If decompression gives null or fewer bytes than a header, the method returns
                // with no change.
                if (fdata == null || fdata.Length < sModuleHader) return;
                //header
                byte[] tHheader = new byte[sModuleHader];
                Array.Copy(fdata, 0, tHheader, 0, sModuleHader);
                kStruct.tag_module_header header = (kStruct.tag_module_header)TConvert.BytesToStuct(tHheader, typeof(kStruct.tag_module_header));
                // The count may not exceed the number of records that fit after the header. For
                // example, 1000 remaining bytes with R = 400 allows at most 2.
                if (header.DeviceID < 0 || header.DeviceID > (fdata.Length - sModuleHader) / sPresetdb) return;
                // Resize keeps existing elements up to the new length. If the loop stops early,
                // the later slots keep their earlier or default values.
                Array.Resize(ref DevicePreset, header.DeviceID);
                // read count
                int posCount = sModuleHader;
                for (int n1 = 0; n1 < header.DeviceID; n1++)
                {
                    byte[] tarry = new byte[sPresetdb];
                    Array.Copy(fdata, posCount, tarry, 0, sPresetdb);
                    posCount += sPresetdb;
                    //실제 데이터를 대입시킨다
                    tag_Device_Preset_Data_File getdata = (tag_Device_Preset_Data_File)TConvert.BytesToStuct(tarry, typeof(tag_Device_Preset_Data_File));
                    // A negative DataSize, or one larger than the bytes left, stops loading, and
                    // the presets read so far are kept.
                    if (getdata.DataSize < 0 || getdata.DataSize > fdata.Length - posCount) return;
                    //Preset data를 읽자
                    byte[] sPresetData = new byte[getdata.DataSize];
                    Array.Copy(fdata, posCount, sPresetData, 0, getdata.DataSize);
                    posCount += getdata.DataSize;
                    //변수에 대입
                    DevicePreset[n1] = new tag_Device_Preset_Data(getdata, sPresetData);
                }
            }
            catch (Exception ex)
            {
            }
        }
        //Server에서 받은 Speaker Preset 정보를 해석한다. 
        public static void DecodeSpeakerData(byte[] data)
        {
            string from = "gdadd";
            String[] getData = TConvert.ConvertWebByte(data, from);
            // This decoder has no try block, so parse errors propagate after SpeakerPreset has
            // already been replaced and partly filled.
            if (getData.Length == 0) return;
            int devicCount = int.Parse(getData[1]);  //Device에 전체 타입 카운트
            // Uses the same clamp as DecodeDSPpreset: a count of 10 with 8 tokens becomes 5.
            devicCount = Math.Max(0, Math.Min(devicCount, getData.Length - 3));
            SPKmodelVer = getData[2];         //작성자 가 기록한 버전(기본값)
            SpeakerPreset = new tag_Speaker_preset[devicCount];
            int l2 = 0;
            for (int l1 = 3; l1 < getData.Length && l2 < SpeakerPreset.Length; l1++)
            {
                // Splits on each of '=', '[' and '(' separately and needs exactly 10 parts. Parts
                // 5 and 6 are not read. An entry that doesn't match is skipped without advancing
                // l2, and unlike DecodeDSPpreset the trailing default slots are not trimmed.
                String[] getData1 = getData[l1].Split(new char[] { '=', '[', '(' });
                if (getData1.Length == 10)
                {
                    SpeakerPreset[l2] = new tag_Speaker_preset();
                    SpeakerPreset[l2].PresetID = Int32.Parse(getData1[0]);
                    SpeakerPreset[l2].MenufacturerID = Int32.Parse(getData1[1]);
                    SpeakerPreset[l2].dspID = Int32.Parse(getData1[2]);
                    SpeakerPreset[l2].PresetVer = Int32.Parse(getData1[3]);
                    SpeakerPreset[l2].PresetName = getData1[4];
                    SpeakerPreset[l2].Status = (byte)Int32.Parse(getData1[7]);
                    SpeakerPreset[l2].Comment = getData1[8];
                    // The last part holds dash-separated hex bytes, for example "0A-FF" becomes
                    // {0x0A, 0xFF}.
                    String[] getData2 = getData1[9].Split('-');
                    int cLen = getData2.Length;
                    byte[] oData = new byte[cLen];
                    for (int l3 = 0; l3 < cLen; l3++)
                        oData[l3] = Convert.ToByte(getData2[l3], 16);
                    // A length equal to TagNewOutputLen is read as a raw tag_new_output, with the
                    // other channel structs left at their defaults. Any other length is treated as
                    // compressed channel data and validated before use.
                    if (cLen == kStruct.TagNewOutputLen)
                    {
                        SpeakerPreset[l2].OutputData = (DataStruct.tag_new_output)TConvert.BytesToStuct(oData, 0, typeof(DataStruct.tag_new_output));
                        SpeakerPreset[l2].GEQoutpuData = new DataStruct.tag_geq();
                        SpeakerPreset[l2].FIRoutputData = new kStruct.tag_NEW_fir();
                        SpeakerPreset[l2].OutputLimitRMS = new DataStruct.tag_dynamic_exp();
                        SpeakerPreset[l2].OutputLimitPEAK = new DataStruct.tag_dynamic_exp();
                    }
                    else
                    {
                        byte[] dData = TConvert.DataDeCompress(oData);
                        if (DSPdata.checkChannelData(dData) == kSTATE.Success)
                        {
                            tag_Speaker_preset tData = DSPdata.CHpresetChannelData(dData);
                            SpeakerPreset[l2].OutputData = tData.OutputData;
                            SpeakerPreset[l2].GEQoutpuData = tData.GEQoutpuData;
                            SpeakerPreset[l2].FIRoutputData = tData.FIRoutputData;
                            SpeakerPreset[l2].OutputLimitRMS = tData.OutputLimitRMS;
                            SpeakerPreset[l2].OutputLimitPEAK = tData.OutputLimitPEAK;
                        }
                        else
                        {
                            // On a failed check, the parsed header fields are kept, the channel
                            // structs stay at their defaults, and Status is overwritten with 3.
                            SpeakerPreset[l2].Status = 3;
                        }
                    }
                    l2++;
                }
            }
        }
        //프리셋 읽기
        public static void LoadPresetFile()
        {
            // The file holds one tag_DSP_db header followed by dsp_count speaker records of pr
            // bytes each, all compressed together.
            int db = Marshal.SizeOf(typeof(kStruct.tag_DSP_db));
            int pr = Marshal.SizeOf(typeof(tag_Speaker_preset));
            string file = kStruct.appPath + "/" + kStruct.pgmSpeakerPresetFile;
            if (File.Exists(file))
            {
                try
                {
                    byte[] data = File.ReadAllBytes(file);
                    data = TConvert.DataDeCompress(data);
                    byte[] dbAry = new byte[db];
                    // Data shorter than the header makes this copy throw, and the catch leaves
                    // SpeakerPreset unchanged.
                    Array.Copy(data, dbAry, db);
                    kStruct.tag_DSP_db dspdb = new kStruct.tag_DSP_db();
                    dspdb = (kStruct.tag_DSP_db)TConvert.BytesToStuct(dbAry, typeof(kStruct.tag_DSP_db));
                    if (dspdb.dsp_count < 0 || dspdb.dsp_count > (data.Length - db) / pr) return;
                    // The length must match exactly. For example, with 3 records the data must be
                    // db + 3 × pr bytes, and extra or missing bytes abort the load.
                    if ((db + (pr * dspdb.dsp_count)) != data.Length) return;
                    // Stored as a double and turned back into text, which SavePresetFile later
                    // parses again.
                    SPKmodelVer = dspdb.ver.ToString();
                    SpeakerPreset = new tag_Speaker_preset[dspdb.dsp_count];
                    for (int l1 = 0; l1 < dspdb.dsp_count; l1++)
                    {
                        byte[] tAry = new byte[pr];
                        Array.Copy(data, db + (l1 * pr), tAry, 0, pr);
                        SpeakerPreset[l1] = new tag_Speaker_preset();
                        SpeakerPreset[l1] = (tag_Speaker_preset)TConvert.BytesToStuct(tAry, typeof(tag_Speaker_preset));
                    }
                    // Set only after every record has loaded.
                    kStruct.SpeakerPresetFile = 1;
                }
                catch (Exception ex)
                {
                }
            }
        }
        //프리셋 저장
        public static void SavePresetFile()
        {
            int db = Marshal.SizeOf(typeof(kStruct.tag_DSP_db));
            int pr = Marshal.SizeOf(typeof(tag_Speaker_preset));
            kStruct.tag_DSP_db dspdb = new kStruct.tag_DSP_db();
            // Throws before anything is written if SPKmodelVer is not a numeric string.
            dspdb.ver = double.Parse(SPKmodelVer);
            dspdb.dsp_count = SpeakerPreset.Length;
            byte[] dbAry = TConvert.StructToBytes(dspdb);
            // Sized exactly as LoadPresetFile expects, db + pr × count, so its exact-length check
            // passes.
            byte[] sData = new byte[db + (pr * dspdb.dsp_count)];
            Array.Copy(dbAry, 0, sData, 0, db);
            for (int l1 = 0; l1 < dspdb.dsp_count; l1++)
            {
                byte[] pAry = TConvert.StructToBytes(SpeakerPreset[l1]);
                Array.Copy(pAry, 0, sData, db + (l1 * pr), pr);
            }
            string file = kStruct.appPath + "/" + kStruct.pgmSpeakerPresetFile;
            sData = TConvert.DataCompress(sData);
            File.WriteAllBytes(file, sData);
        }

    }
}
