/*
 * Holds the program-wide device tables as static state: per-device records, detail records, FIR
 * buffers and the device count. It turns those tables into byte images and back for single-channel
 * presets, whole-device presets and parameter snapshots. Lookup helpers resolve a
 * tag_module_header to a group record when GroupID > 0, or otherwise to a device record indexed by
 * DeviceID, and read model limits such as channel, EQ band, GEQ and FIR counts from it. Writers
 * build a DeviceFileHeader and then append fixed-size struct blocks in a set order. Readers parse
 * that header, walk the same order using the flags and sizes stored in it, and either send each
 * block to the hardware through ManageDSP or store it back into the arrays. InitializeData fills
 * the gain library and limiter model lists, and the MAC and IP searches need arrDevice to hold at
 * least devCount entries.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace SyvoRio.lib
{
    /// <summary>
    /// All members are static, so every caller shares one set of tables. Unqualified names such as
    /// DeviceModelLIB, GainModelLIB, DefaultEQfreq, BatteryMAXvolt, dspTable and MSG_DATA_LEN_M are
    /// not declared in this class and come through the kStruct base.
    /// </summary>
    public class DSPdata : kStruct
    {
        /// <summary>
        /// Header written at the start of every channel file and device file. A struct marshals its
        /// fields in declaration order, so reordering, adding or resizing any field changes the
        /// byte layout that files already written depend on.
        /// </summary>
        private struct DeviceFileHeader
        {
            /// <summary>
            /// Marker field. checkChannelData, CHpresetChannelData and both device readers compare
            /// it with the value the constructor sets. In the device readers a mismatch does not
            /// reject the data; it selects the raw tag_Device path instead.
            /// </summary>
            public short Hint;
            /// <summary>
            /// getChannelData writes CHANNEL_DATA and getDeviceData writes DEVICE_PRESET_DATA.
            /// setDeviceData and setDeviceDataToArray return early for any other type when the
            /// marker matches.
            /// </summary>
            public DataFileType fileType;
            /// <summary>
            /// getChannelData writes 2 and getDeviceData writes 3. The device readers parse the
            /// GEQ, FIR and port blocks only when this is above 1, and the limiter blocks only when
            /// it is above 2, so a version-1 file yields channel data alone.
            /// </summary>
            public byte fileVersion;
            public byte subVersion;
            /// <summary>
            /// Filled from the source model's ID. No reader in this class compares it against the
            /// target device.
            /// </summary>
            public ushort DeviceModelID;
            /// <summary>
            /// Marshalled sizes of the header, tag_dev, tag_new_input and tag_new_output, captured
            /// at write time. The device readers advance their cursor by these stored values rather
            /// than by current struct sizes. A file written with older block sizes is therefore
            /// still walked by its own layout.
            /// </summary>
            public int tagFhdrSize;
            public int tag_devSize;
            public int tag_inputSize;
            public int tag_outputSize;
            /// <summary>
            /// Channel counts. A channel file sets exactly one of them to 1. A device file sets
            /// them to the model's Input_DSP and Output_DSP. The channel readers check inputNUM
            /// first, so a header with both set is treated as an input file.
            /// </summary>
            public byte inputNUM;
            public byte outputNUM;

            /// <summary>
            /// Copied from the model's GEQ counts. Readers only test these for nonzero to decide
            /// whether one tag_geq block per channel follows.
            /// </summary>
            public byte inputGEQ;
            public byte outputGEQ;
            /// <summary>
            /// FIR tap-count code. It is 1 when the model's tap count equals MSG_DATA_LEN_M, 2 when
            /// it equals 1024, and stays 0 for any other count. Readers test only for nonzero
            /// before reading FIR blocks.
            /// </summary>
            public byte inputFIR;
            public byte outputFIR;

            /// <summary>
            /// Port counts, one per port group. The device readers use each one as the number of
            /// tag_port blocks to read for that group, in the order analog in, digital in, analog
            /// out, digital out.
            /// </summary>
            public byte inputPortAnalog;
            public byte inputPortDante;
            public byte outputPortAnalog;
            public byte outputPortDante;

            /// <summary>
            /// Limiter formats, set only for output-side files. Writers append, and readers parse,
            /// one tag_dynamic_exp block per output channel only when the field equals the one
            /// LimiterFormat value compared against throughout this class.
            /// </summary>
            public LimiterFormat RMSlimiter;
            public LimiterFormat Peaklimiter;

            /// <summary>
            /// Zeroed by the constructor. Nothing in this class assigns these fields afterwards.
            /// </summary>
            public byte Insert_Port_Input_PEQ;
            public byte Insert_Port_Output_PEQ;
            public byte Insert_DSP_Input_PEQ;
            public byte Insert_DSP_Output_PEQ;

            /// <summary>
            /// SizeConst fixes the marshalled length of Spare at 446 bytes. The constructor
            /// allocates an array of exactly that length so the instance matches the declared
            /// layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 446)]
            public byte[] Spare;
            /// <summary>
            /// Embedded tag_dev, so tagFhdrSize includes a whole tag_dev. Writers copy the device's
            /// DeviceDetail here for non-group headers. Group headers keep the blank tag_dev(0)
            /// that the constructor creates.
            /// </summary>
            public tag_dev OwnerProperty;
            /// <summary>
            /// The byte argument is never read. Calling this constructor rather than
            /// default(DeviceFileHeader) is what sets the marker, version, block sizes and the
            /// Spare array. Every reader builds one first so that tagFhdrSize is known before it
            /// checks the input length.
            /// </summary>
            public DeviceFileHeader(byte n)
            {
                Hint = 0x4D4D;
                fileType = DataFileType.NON_TYPE;
                fileVersion = 0x01;
                subVersion = 0x00;
                DeviceModelID = 0;

                // Marshal.SizeOf measures the marshalled layout of the type, including Spare and
                // the embedded tag_dev, so this value equals the header's byte length. For
                // example, a reader treats data shorter than this as having no header at all.
                tagFhdrSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(DeviceFileHeader));
                tag_devSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_dev));
                tag_inputSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_new_input));
                tag_outputSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(tag_new_output));
                inputNUM = 0;
                outputNUM = 0;

                inputGEQ = 0;
                outputGEQ = 0;
                inputFIR = 0;
                outputFIR = 0;

                inputPortAnalog = 0;
                inputPortDante = 0;
                outputPortAnalog = 0;
                outputPortDante = 0;


                RMSlimiter = LimiterFormat.NON_LIMIT;
                Peaklimiter = LimiterFormat.NON_LIMIT;

                Insert_Port_Input_PEQ = 0;
                Insert_Port_Output_PEQ = 0;
                Insert_DSP_Input_PEQ = 0;
                Insert_DSP_Output_PEQ = 0;
                OwnerProperty = new tag_dev(0);
                Spare = new byte[446];
            }
        };


        /// <summary>
        /// Raised with the new count whenever devCount is assigned.
        /// </summary>
        public delegate void DSPnum(int dspNUM);
        /// <summary>
        /// A static event, so each subscriber stays referenced until it removes its own handler.
        /// </summary>
        public static event DSPnum evnDSPnumChange;
        public static tag_module_header MainModData = new tag_module_header();
        /// <summary>
        /// Runtime device objects indexed by DeviceID. setDeviceData calls SetWorkSuccess on the
        /// entry after an import.
        /// </summary>
        public static DSPdevice[] DeviceAr = Array.Empty<DSPdevice>();
        public static GroupDevice[] GroupAr = Array.Empty<GroupDevice>();
        /// <summary>
        /// Device records indexed by DeviceID. They hold the model data, channel data, matrix, MAC,
        /// IP and name. The searches below scan only the first devCount entries.
        /// </summary>
        public static tag_Device[] arrDevice = Array.Empty<tag_Device>();
        /// <summary>
        /// Detail records indexed by DeviceID, parallel to arrDevice. They hold GEQ, port, limiter,
        /// battery and channel-name data.
        /// </summary>
        public static tag_Device_Detail[] arrDetail = Array.Empty<tag_Device_Detail>();
        /// <summary>
        /// FIR coefficient buffers indexed by DeviceID, parallel to arrDevice.
        /// </summary>
        public static tag_fir_data[] arrFIRdata = Array.Empty<tag_fir_data>();
        /// <summary>
        /// Starts with 1024 slots. ClearDeviceData replaces it with a zero-length array.
        /// </summary>
        public static int[] arrDeviceArrange = new int[1024];
        public static TaskDSP DSPtask = new TaskDSP();
        /// <summary>
        /// Backing field for devCount. Writes should go through the property so that
        /// evnDSPnumChange fires.
        /// </summary>
        private static int devCountProperty = 0;
        /// <summary>
        /// Copied into digitalFilter by DefaultParam, so changing it affects parameter sets built
        /// afterwards.
        /// </summary>
        public static DataStruct.DigitalFilterCmd DSPfilter = DataStruct.DigitalFilterCmd.SHORT_DELAY_SHARP_ROLL_OFF;

        /// <summary>
        /// Index into a device's PresetName array. NewParameterSend uses it when filling
        /// preset_name for a device header.
        /// </summary>
        public static byte preset_num = 0;
        public static DataStruct.tag_eq tmpEQcopy = new DataStruct.tag_eq();
        public static byte[] tmpEQdata = new byte[1024000];

        /// <summary>
        /// Count of valid entries at the front of arrDevice. It bounds the MAC and IP searches and
        /// ClearOnlineCFG, so it must not exceed arrDevice.Length.
        /// </summary>
        public static int devCount
        {
            get { return (devCountProperty); }
            set
            {
                // The setter raises the event on every assignment, including one that leaves the
                // value unchanged.
                devCountProperty = value;
                evnDSPnumChange?.Invoke(value);
            }
        }

        public static void ClearDeviceData()
        {
            // The count is set before the arrays are replaced. evnDSPnumChange runs synchronously
            // here, so a handler that reads arrDevice during the event still sees the old arrays.
            // arrFIRdata and GroupAr are not reset by this method.
            devCount = 0;
            DeviceAr = Array.Empty<DSPdevice>();
            arrDevice = Array.Empty<tag_Device>();
            arrDetail = Array.Empty<tag_Device_Detail>();
            arrDeviceArrange = new int[0];


            // After the local tables are emptied, Dnet.DAPdeviceClear is called.
            Dnet.DAPdeviceClear();
        }

        public static void InitializeData()
        {
            // Startup progress is reported as Start here and as Finish at the end. A step that
            // throws in between leaves only the Start report.
            ReportCoreProc(kStartupOrder.Initial_DSPdata, ProcessState.Start);
            dBdisplay = TConvert.dbfsConst();

            // Clearing devices fires evnDSPnumChange with 0 during startup, before group data is
            // initialized.
            ClearDeviceData();
            ManageGroup.InitializeGroupData();

            dbIDKEY = rndnumm(256);

            // Table lengths are cached from FFTConstaint, so later code can use the counts without
            // touching the tables.
            FreqTableNum = FFTConstaint.FreqTable.Length;
            EQgainTableNum = FFTConstaint.EqGain.Length;
            QVTableNum = FFTConstaint.QVFactorTable.Length;
            HAgainTableNum = FFTConstaint.haGain.Length;

            // Gain models must exist before GetGainParam is used, and InitializeData is the caller
            // shown that fills them.
            manageGainLib();

            // Seven peak-limiter models are appended. A model's index in the list is its position
            // in this sequence. Nothing in this method clears the list first, so a second
            // InitializeData call appends seven more after these.
            Peak_Model.Add(new Peaklimiter_Model(-30, 24, 0, 202, 5, 1000));
            Peak_Model.Add(new Peaklimiter_Model(-30, 24, 0, 202, 5, 1000));
            Peak_Model.Add(new Peaklimiter_Model(-24, 24, 0, 2, 0, 2));
            Peak_Model.Add(new Peaklimiter_Model(-30, 24, 0, 2000, 5, 8500));
            Peak_Model.Add(new Peaklimiter_Model(-30, 24, 0, 200, 5, 8500));
            Peak_Model.Add(new Peaklimiter_Model(-30, 24, 0, 200, 5, 8500));
            Peak_Model.Add(new Peaklimiter_Model(-30, 24, 0, 200, 5, 8500));

            // Seven RMS-limiter models, appended under the same rules as the peak list above.
            RMS_Model.Add(new RMSlimiter_Model(-30, 24, 1, 500, 5, 23));
            RMS_Model.Add(new RMSlimiter_Model(-30, 24, 1, 500, 5, 23));
            RMS_Model.Add(new RMSlimiter_Model(-24, 24, 0, 2, 0, 2));
            RMS_Model.Add(new RMSlimiter_Model(-24, 24, 0, 2, 0, 2));
            RMS_Model.Add(new RMSlimiter_Model(-24, 24, 0, 2, 0, 2));
            RMS_Model.Add(new RMSlimiter_Model(-24, 24, 0, 2, 0, 2));
            RMS_Model.Add(new RMSlimiter_Model(-24, 24, 0, 2, 0, 2));

            ReportCoreProc(kStartupOrder.Initial_DSPdata, ProcessState.Finish);
        }


        /// <summary>
        /// Resizes the gain library to four entries and overwrites every slot, so any earlier
        /// contents are replaced. Entries 0 and 1 keep the GainStep that tag_Gain_Param(0) gives
        /// them. Entries 2 and 3 set it explicitly. GetGainParam searches these entries by MaxGain
        /// and then by ID.
        /// </summary>
        private static void manageGainLib()
        {
            int index = 4;
            Array.Resize(ref GainModelLIB, index);
            GainModelLIB[0] = new tag_Gain_Param(0);
            GainModelLIB[0].ID = 0;
            GainModelLIB[0].Param_Name = "0db";
            GainModelLIB[0].MinGain = -80;
            GainModelLIB[0].MaxGain = 0;

            GainModelLIB[1] = new tag_Gain_Param(0);
            GainModelLIB[1].ID = 1;
            GainModelLIB[1].Param_Name = "12db";
            GainModelLIB[1].MinGain = -80;
            GainModelLIB[1].MaxGain = 12;

            GainModelLIB[2] = new tag_Gain_Param(0);
            // Entries 2 and 3 use IDs 101 and 102 rather than their array indices. Lookups by ID
            // must go through GetGainParam, not through direct indexing.
            GainModelLIB[2].ID = 101;
            GainModelLIB[2].Param_Name = "Custom1";
            GainModelLIB[2].MinGain = -8;
            GainModelLIB[2].MaxGain = 34;
            GainModelLIB[2].GainStep = 1;


            GainModelLIB[3] = new tag_Gain_Param(0);
            GainModelLIB[3].ID = 102;
            GainModelLIB[3].Param_Name = "Custom2";
            GainModelLIB[3].MinGain = -127;
            GainModelLIB[3].MaxGain = 0;
            GainModelLIB[3].GainStep = 0.5;
        }

        /// <summary>
        /// Resets OnlineConfig on the first devCount device records. The arrays themselves are left
        /// untouched.
        /// </summary>
        public static void ClearOnlineCFG()
        {
            for (int i = 0; i < devCount; i++)
            {
                arrDevice[i].OnlineConfig = 0;
            }
        }

        /// <summary>
        /// Direct index into DeviceModelLIB. modelID must be a valid array index, otherwise an
        /// IndexOutOfRangeException is thrown.
        /// </summary>
        public static Device_Model GETmodelData(int modelID)
        {
            return DeviceModelLIB[modelID];
        }

        /// <summary>
        /// Any GroupID above zero selects the group's model. Zero or a negative value selects the
        /// device at hdr.DeviceID. The group's or device's ModelData.ID is then used as an index
        /// into DeviceModelLIB.
        /// </summary>
        public static Device_Model GETmodelData(tag_module_header hdr)
        {
            if (hdr.GroupID > 0) return (DeviceModelLIB[ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.ID]);
            else return (DeviceModelLIB[arrDevice[hdr.DeviceID].ModelData.ID]);
        }

        /// <summary>
        /// Reads the model ID and sub-model number from the group record or the device record,
        /// using the same GroupID rule as GETmodelData. It then delegates to the linear search
        /// overload.
        /// </summary>
        public static Device_SubModel GETsubModelData(tag_module_header hdr)
        {
            int subM;
            if (hdr.GroupID > 0)
            {
                int modelID = ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.ID;
                subM = ManageGroup.arrGroupDevice[hdr.GroupID].SubModel;
                return GETsubModelData(modelID, subM);
            }
            else
            {
                int modelID = arrDevice[hdr.DeviceID].ModelData.ID;
                subM = arrDevice[hdr.DeviceID].DeviceDetail.SubModel;
                return GETsubModelData(modelID, subM);
            }
        }

        /// <summary>
        /// Returns the first DeviceSubModelLIB entry that matches both the model ID and the
        /// sub-model number. When nothing matches, it returns a fresh Device_SubModel with ID set
        /// to -1, and callers test that ID rather than null.
        /// </summary>
        public static Device_SubModel GETsubModelData(int modelID, int subModel)
        {
            for (int i = 0; i < DeviceSubModelLIB.Length; i++)
            {
                if (DeviceSubModelLIB[i].ModelID == modelID)
                {
                    if (DeviceSubModelLIB[i].SubModelID == subModel) return DeviceSubModelLIB[i];
                }
            }
            Device_SubModel nullSubModel = new Device_SubModel
            {
                ID = -1,
            };
            return nullSubModel;
        }

        /// <summary>
        /// Result codes are carried in ID. ID is -2 when no entry has this MAC, and -1 when the
        /// first entry with this MAC has a different serial. For example, if a stored entry has the
        /// given MAC but another serial, the search stops there and returns ID -1 without checking
        /// later entries. A full match returns the stored entry itself.
        /// </summary>
        public static tag_Device_Online_Config GETonlineConfig(string mac, string sn)
        {
            tag_Device_Online_Config onlineCFG = new tag_Device_Online_Config();
            onlineCFG.ID = -2;

            int k = DeviceOnlineCFG.Length;
            for (int i = 0; i < k; i++)
            {
                if (DeviceOnlineCFG[i].dsp_MAC == mac)
                {
                    if (DeviceOnlineCFG[i].dsp_SN == sn)
                    {
                        onlineCFG = DeviceOnlineCFG[i];
                        return DeviceOnlineCFG[i];
                    }
                    else onlineCFG.ID = -1;
                    break;
                }
            }
            return onlineCFG;
        }

        /// <summary>
        /// Counts parameters from the model's limits. Each input and each output contributes 3,
        /// each output contributes 3 more, and each port adds 1. Each EQ band adds 5 per channel.
        /// Each enabled GEQ or delay adds 1 per channel, and each enabled FIR, peak limiter or RMS
        /// limiter adds 5 per channel. Example: 2 inputs, 4 outputs, 5 input bands, 8 output bands,
        /// 2 analog in, 4 analog out, output GEQ and output FIR gives 6+12+6+50+160+12+4+20 = 270.
        /// </summary>
        public static int GETdeviceParamCount(int modelID)
        {
            int ctr = 0;
            Device_Model targetModel = DeviceModelLIB[modelID];
            int input_DSP = targetModel.Input_DSP;
            int output_DSP = targetModel.Output_DSP;
            int input_EQ = targetModel.Input_EQ;
            int output_EQ = targetModel.Output_EQ;
            ctr += input_DSP * 3;
            ctr += output_DSP * 3;

            ctr += targetModel.input_port_analog;
            ctr += targetModel.input_port_digital;
            ctr += targetModel.output_port_analog;
            ctr += targetModel.output_port_digital;

            ctr += input_EQ * 5 * input_DSP;
            ctr += output_EQ * 5 * output_DSP;
            // Outputs are counted a second time here, so each output channel adds 6 in total
            // before the optional blocks.
            ctr += output_DSP * 3;

            if (targetModel.Input_GEQ > 0)
            {
                ctr += input_DSP;
            }
            if (targetModel.Output_GEQ > 0)
            {
                ctr += output_DSP;
            }

            if (targetModel.Input_Delay > 0)
            {
                ctr += input_DSP;
            }
            if (targetModel.Output_Delay > 0)
            {
                ctr += output_DSP;
            }

            if (targetModel.Input_FIR > 0)
            {
                ctr += input_DSP * 5;
            }
            if (targetModel.Output_FIR > 0)
            {
                ctr += output_DSP * 5;
            }

            if (targetModel.Input_limit_peak > 0)
            {
                ctr += input_DSP * 5;
            }
            if (targetModel.Output_limit_peak > 0)
            {
                ctr += output_DSP * 5;
            }

            if (targetModel.Input_limit_rms > 0)
            {
                ctr += input_DSP * 5;
            }
            if (targetModel.Output_limit_rms > 0)
            {
                ctr += output_DSP * 5;
            }

            return ctr;
        }
        /// <summary>
        /// Linear scan of the first devCount records. It returns the index of the first exact,
        /// case-sensitive MAC match, or -1.
        /// </summary>
        public static int SearchIDFromMAC(string MAC)
        {
            for (int i = 0; i < devCount; i++)
            {
                if (arrDevice[i].devMACstring == MAC) return i;
            }
            return -1;
        }
        /// <summary>
        /// Same scan as SearchIDFromMAC: the first exact MAC match among devCount records, or -1.
        /// </summary>
        public static int GetIDfromMAC(string MAC)
        {
            for (int i = 0; i < devCount; i++)
            {
                if (arrDevice[i].devMACstring == MAC) return i;
            }
            return -1;
        }
        /// <summary>
        /// Returns the index of the first record whose IP string equals IP exactly, or -1 when
        /// there is none in the first devCount entries.
        /// </summary>
        public static int GetIDfromIP(string IP)
        {
            for (int i = 0; i < devCount; i++)
            {
                if (arrDevice[i].devIPstring == IP) return i;
            }
            return -1;
        }

        public static double GetDeviceVersion(int DeviceID)
        {
            // Builds a string from the char array and parses it with double.Parse. Parsing uses
            // the current culture's number format, and non-numeric text throws FormatException.
            return double.Parse(new string(arrDevice[DeviceID].DeviceDetail.ver));
        }
        /// <summary>
        /// When no device has this MAC, the MAC string itself comes back instead of an IP. Callers
        /// cannot tell a miss by null or by an empty string.
        /// </summary>
        public static string SearchIPFromMAC(string MAC)
        {
            for (int i = 0; i < devCount; i++)
            {
                if (arrDevice[i].devMACstring == MAC) return arrDevice[i].devIPstring;
            }
            return MAC;
        }

        /// <summary>
        /// Searches dspTable, not arrDevice, and walks its full length rather than devCount. The
        /// result is true on the first equal MAC.
        /// </summary>
        public static bool CheckDeviceMAC(string devMAC)
        {
            bool ret = false;
            for (int i = 0; i < dspTable.Length; i++)
            {
                if (devMAC == dspTable[i].dsp_MAC)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds a parameter set with fixed sizes of 4 inputs, 4 outputs and 16 matrix bytes,
        /// whatever the model. Only the number of EQ bands filled per channel comes from the model.
        /// Input and output channels start with mute set to 1, and the digital filter comes from
        /// DSPfilter.
        /// </summary>
        public static DataStruct.tag_parameters DefaultParam(int model)
        {
            DataStruct.tag_parameters tagParam = new DataStruct.tag_parameters(0);
            Device_Model modelSelected = new Device_Model();
            // The new Device_Model created just above is replaced at once. model must be a valid
            // DeviceModelLIB index.
            modelSelected = DeviceModelLIB[model];

            tagParam.magic = DataStruct.PARAMETER_MAGIC;

            tagParam.input = new DataStruct.tag_input[4];
            tagParam.sys_mute = kMUTE.UNMUTE;
            for (int i = 0; i < 4; i++)
            {
                tagParam.input[i].mute = 1;
                tagParam.input[i].gain = 0;
                tagParam.input[i].pol = 0;
                tagParam.input[i].input_select = 1;
                // trimStringtoChar turns the label into the char form stored in the name field.
                // The labels run "Input 1" to "Input 4".
                tagParam.input[i].name = trimStringtoChar("Input " + (i + 1).ToString());
            }

            tagParam.in_delay = new DataStruct.tag_delay[4];
            for (int i = 0; i < 4; i++)
            {
                tagParam.in_delay[i].bypass = 0;
                tagParam.in_delay[i].ms = 0;
            }

            tagParam.in_eq = new DataStruct.tag_eq[4];
            for (int i = 0; i < 4; i++)
            {
                tagParam.in_eq[i].bypass = 0;
                // Eight EQ sections are allocated per channel. The loop fills the first Input_EQ
                // of them, each taking its frequency from DefaultEQfreq at the same index, so both
                // must have at least Input_EQ entries.
                tagParam.in_eq[i].eqSection = new DataStruct.tag_eq.eq_attr[8];
                for (int j = 0; j < modelSelected.Input_EQ; j++)
                {
                    tagParam.in_eq[i].eqSection[j].bypass = 0;
                    tagParam.in_eq[i].eqSection[j].freq = (ushort)DefaultEQfreq[j];
                    tagParam.in_eq[i].eqSection[j].gain = 0;
                    tagParam.in_eq[i].eqSection[j].q = 300;
                    tagParam.in_eq[i].eqSection[j].type = 0;
                }
            }

            // The matrix length is fixed at 16 bytes and starts all zero.
            int mtxNUM = 16;
            tagParam.matrix = new byte[mtxNUM];
            for (int i = 0; i < mtxNUM; i++) tagParam.matrix[i] = 0;

            tagParam.outxover = new DataStruct.tag_crossover[4];
            // Every output crossover gets the same high-pass and low-pass values. Only the
            // frequencies differ from the zero defaults.
            for (int i = 0; i < 4; i++)
            {
                tagParam.outxover[i].highpass.bypass = 0;
                tagParam.outxover[i].highpass.type = 0;
                tagParam.outxover[i].highpass.freq = 20;
                tagParam.outxover[i].lowpass.bypass = 0;
                tagParam.outxover[i].lowpass.type = 0;
                tagParam.outxover[i].lowpass.freq = 299;
            }

            tagParam.out_eq = new DataStruct.tag_eq[4];
            for (int i = 0; i < 4; i++)
            {
                tagParam.out_eq[i].bypass = 0;
                tagParam.out_eq[i].eqSection = new DataStruct.tag_eq.eq_attr[8];
                // Output EQ follows the same rule as input EQ: eight sections, of which the first
                // Output_EQ are filled from DefaultEQfreq.
                for (int j = 0; j < modelSelected.Output_EQ; j++)
                {
                    tagParam.out_eq[i].eqSection[j].bypass = 0;
                    tagParam.out_eq[i].eqSection[j].freq = (ushort)DefaultEQfreq[j];
                    tagParam.out_eq[i].eqSection[j].gain = 0;
                    tagParam.out_eq[i].eqSection[j].q = 300;
                    tagParam.out_eq[i].eqSection[j].type = 0;
                }
            }

            tagParam.out_delay = new DataStruct.tag_delay[4];
            for (int i = 0; i < 4; i++)
            {
                tagParam.out_delay[i].bypass = 0;
                tagParam.out_delay[i].ms = 0;
            }

            // RMS and peak limiter channels get identical defaults, with rms_tc 10000 and decay 5,
            // and all other fields at 0.
            tagParam.rms_limit = new DataStruct.tag_dynamic[4];
            for (int i = 0; i < 4; i++)
            {
                tagParam.rms_limit[i].bypass = 0;
                tagParam.rms_limit[i].threshold = 0;
                tagParam.rms_limit[i].rms_tc = 10000;
                tagParam.rms_limit[i].hold = 0;
                tagParam.rms_limit[i].decay = 5;
            }

            tagParam.peak_limit = new DataStruct.tag_dynamic[4];
            for (int i = 0; i < 4; i++)
            {
                tagParam.peak_limit[i].bypass = 0;
                tagParam.peak_limit[i].threshold = 0;
                tagParam.peak_limit[i].rms_tc = 10000;
                tagParam.peak_limit[i].hold = 0;
                tagParam.peak_limit[i].decay = 5;
            }

            // The FIR bypass bytes are allocated but left at 0 for all four channels.
            tagParam.fir_bypass = new byte[4];

            tagParam.output = new DataStruct.tag_output[4];
            for (int i = 0; i < 4; i++)
            {
                tagParam.output[i].gain = 0;
                tagParam.output[i].mute = 1;
                tagParam.output[i].pol = 0;
                tagParam.output[i].name = trimStringtoChar("Output " + (i + 1).ToString());
            }

            tagParam.digitalFilter = (byte)DSPfilter;
            return tagParam;
        }


        //EQ initial
        public static tag_eq DefaultEQ4(byte bypass)
        {
            tag_eq tmpEQ = new tag_eq();
            tmpEQ.bypass = bypass;
            tmpEQ.eqSection = new tag_eq.eq_attr[8];
            for (int i = 0; i < 4; i++)
            {
                tmpEQ.eqSection[i] = new tag_eq.eq_attr();
                tmpEQ.eqSection[i].bypass = bypass;
                tmpEQ.eqSection[i].freq = (ushort)kStruct.DefaultEQfreq4[i];
                tmpEQ.eqSection[i].gain = 0;
                tmpEQ.eqSection[i].q = 3;
                tmpEQ.eqSection[i].type = (byte)DataStruct.eq_type.eq_BAND_PASS_1OCT;
            }

            return tmpEQ;
        }

        /// <summary>
        /// Combines the two status readings as vdc + vac/1000. For example, vdc 48 and vac 250 give
        /// 48.25. The quotient is rounded to float precision before it is added.
        /// </summary>
        public static double GetDstackVoltate(tag_module_header hdr)
        {
            double calVdc = arrDevice[hdr.DeviceID].DSPstatus.vdc;
            double calVac = arrDevice[hdr.DeviceID].DSPstatus.vac;
            return (calVdc + ((float)((double)calVac / 1000)));
        }


        /// <summary>
        /// Battery[0] picks a BatteryMAXvolt entry and Battery[1] multiplies it. An index outside
        /// the table falls back to entry 0. For example, Battery = {9, 4} with a five-entry table
        /// returns BatteryMAXvolt[0] * 4.
        /// </summary>
        public static double GetDstackHighVoltage(SyvoRio.lib.kStruct.tag_module_header hdr)
        {
            int tmpVal = arrDetail[hdr.DeviceID].Battery[0];
            if (tmpVal < 0 || tmpVal >= BatteryMAXvolt.Length) tmpVal = 0;
            return BatteryMAXvolt[tmpVal] * arrDetail[hdr.DeviceID].Battery[1];
        }
        /// <summary>
        /// Same indexing as GetDstackHighVoltage, but reads BatteryMINvolt.
        /// </summary>
        public static double GetDstackLowVoltage(SyvoRio.lib.kStruct.tag_module_header hdr)
        {
            int tmpVal = arrDetail[hdr.DeviceID].Battery[0];
            if (tmpVal < 0 || tmpVal >= BatteryMINvolt.Length) tmpVal = 0;
            return BatteryMINvolt[tmpVal] * arrDetail[hdr.DeviceID].Battery[1];
        }

        /// <summary>
        /// Reads the device record only. A group header still needs a valid DeviceID.
        /// </summary>
        public static string GetDeviceName(SyvoRio.lib.kStruct.tag_module_header hdr)
        {
            return arrDevice[hdr.DeviceID].devName;
        }

        /// <summary>
        /// INPUT reads Input_name, and every other IOside value reads Output_name. chindex must be
        /// within the chosen array.
        /// </summary>
        public static string GetCHName(int DeviceID, int chindex, IOside selIO)
        {
            if (selIO == IOside.INPUT) return arrDetail[DeviceID].Input_name[chindex].Name_String;
            else return arrDetail[DeviceID].Output_name[chindex].Name_String;
        }


        /// <summary>
        /// Looks for a MaxGain match over the whole library first, and only then for an ID match.
        /// After manageGainLib, 12 returns "12db" through MaxGain, 101 returns "Custom1" through
        /// ID, 1 returns "12db" through ID, and 0 returns the entry at index 0. When nothing
        /// matches, the result is a fresh tag_Gain_Param(0), not null.
        /// </summary>
        public static tag_Gain_Param GetGainParam(int gainData)
        {
            tag_Gain_Param gainModel = new tag_Gain_Param(0);

            for (int i = 0; i < GainModelLIB.Length; i++)
            {
                if (gainData == GainModelLIB[i].MaxGain) return GainModelLIB[i];
            }
            for (int i = 0; i < GainModelLIB.Length; i++)
            {
                if (gainData == GainModelLIB[i].ID) return GainModelLIB[i];
            }
            return gainModel;
        }

        /// <summary>
        /// Reads the device record regardless of GroupID.
        /// </summary>
        public static byte GetSubModel(tag_module_header hdr)
        {
            return arrDevice[hdr.DeviceID].DeviceDetail.SubModel;
        }


        /// <summary>
        /// INPUT routes to the input count. Every other IOside value routes to the output count.
        /// </summary>
        public static int GetDevicePort(tag_module_header hdr)
        {
            if (hdr.IOside == IOside.INPUT)
            {
                return GetInputPort(hdr);
            }
            else
            {
                return GetOutputPort(hdr);
            }
        }
        public static int GetInputPort(tag_module_header hdr)
        {
            // Returns the model's Input_DSP from the group record or the device record, using the
            // GroupID rule.
            if (hdr.GroupID > 0) return ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Input_DSP;
            else return arrDevice[hdr.DeviceID].ModelData.Input_DSP;
        }

        /// <summary>
        /// For the DeviceTYPE tested here, the output count comes from DstackOutputPort indexed by
        /// sub-model, and SubModel must be a valid index into it. Every other type uses the model's
        /// Output_DSP.
        /// </summary>
        public static int GetOutputPort(tag_module_header hdr)
        {
            if (hdr.GroupID > 0)
            {
                if (ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.DeviceTYPE == Device_TYPE.BLUE_ART)
                {
                    return DstackOutputPort[ManageGroup.arrGroupDevice[hdr.GroupID].SubModel];
                }
                else return ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Output_DSP;
            }
            else
            {
                if (arrDevice[hdr.DeviceID].ModelData.DeviceTYPE == Device_TYPE.BLUE_ART)
                {
                    return DstackOutputPort[arrDevice[hdr.DeviceID].DeviceDetail.SubModel];
                }
                else return arrDevice[hdr.DeviceID].ModelData.Output_DSP;
            }

        }
        /// <summary>
        /// Input EQ band count for the group or the device, chosen by GroupID.
        /// </summary>
        public static int GetInputEQband(tag_module_header hdr)
        {
            if (hdr.GroupID > 0) return ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Input_EQ;
            else return arrDevice[hdr.DeviceID].ModelData.Input_EQ;
        }
        /// <summary>
        /// Output EQ band count, chosen the same way.
        /// </summary>
        public static int GetOutputEQband(tag_module_header hdr)
        {
            if (hdr.GroupID > 0) return ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Output_EQ;
            else return arrDevice[hdr.DeviceID].ModelData.Output_EQ;
        }

        /// <summary>
        /// EQ_TONE always yields 3, before GroupID is looked at. Otherwise INPUT, OUTPUT, EQHin and
        /// EQH each map to their own band count. Any other side falls back to Output_EQ.
        /// </summary>
        public static int GetEQband(tag_module_header hdr)
        {
            if (hdr.IOside == IOside.EQ_TONE) return 3;
            if (hdr.GroupID > 0)
            {
                if (hdr.IOside == IOside.INPUT) return ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Input_EQ;
                else if (hdr.IOside == IOside.OUTPUT) return ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Output_EQ;
                else if (hdr.IOside == IOside.EQHin) return ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Input_EQH;
                else if (hdr.IOside == IOside.EQH) return ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Output_EQH;
                else return ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Output_EQ;
            }
            else
            {
                if (hdr.IOside == IOside.INPUT) return arrDevice[hdr.DeviceID].ModelData.Input_EQ;
                else if (hdr.IOside == IOside.OUTPUT) return arrDevice[hdr.DeviceID].ModelData.Output_EQ;
                else if (hdr.IOside == IOside.EQHin) return arrDevice[hdr.DeviceID].ModelData.Input_EQH;
                else if (hdr.IOside == IOside.EQH) return arrDevice[hdr.DeviceID].ModelData.Output_EQH;
                else return arrDevice[hdr.DeviceID].ModelData.Output_EQ;
            }
        }
        /// <summary>
        /// INPUT yields Input_GEQ. Every other side yields Output_GEQ.
        /// </summary>
        public static int GetGEQband(tag_module_header hdr)
        {
            if (hdr.GroupID > 0)
            {
                if (hdr.IOside == IOside.INPUT) return ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Input_GEQ;
                else return ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Output_GEQ;
            }
            else
            {
                if (hdr.IOside == IOside.INPUT) return arrDevice[hdr.DeviceID].ModelData.Input_GEQ;
                else return arrDevice[hdr.DeviceID].ModelData.Output_GEQ;
            }
        }

        /// <summary>
        /// A group resolves to the IP of its first member, found through that member's MAC. An
        /// empty group yields "". If the member's MAC is not among the devices, SearchIPFromMAC
        /// hands back the MAC string instead.
        /// </summary>
        public static string GetDeviceIP(tag_module_header hdr)
        {
            if (hdr.GroupID > 0)
            {
                if (ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount > 0)
                {
                    return (SearchIPFromMAC(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[0].MACstring));
                }
                else return "";
            }
            else
            {
                return (arrDevice[hdr.DeviceID].devIPstring);
            }
        }

        /// <summary>
        /// Returns the FIR tap count for the header's side. Any side other than INPUT reads
        /// Output_FIR.
        /// </summary>
        public static int GetFIRtabs(tag_module_header hdr)
        {

            if (hdr.GroupID > 0)
            {
                if (hdr.IOside == IOside.INPUT) return ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Input_FIR;
                else return ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Output_FIR;
            }
            else
            {
                if (hdr.IOside == IOside.INPUT) return arrDevice[hdr.DeviceID].ModelData.Input_FIR;
                else return arrDevice[hdr.DeviceID].ModelData.Output_FIR;
            }
        }

        public static bool SetFIRdata(tag_module_header hdr, float[] firData)
        {
            return true;
        }



        /// <summary>
        /// True only when the model's Matrix byte is exactly 1. Any other value, such as 2, gives
        /// false.
        /// </summary>
        public static bool GetMatrixStatus(tag_module_header hdr)
        {
            byte ret = 0;
            if (hdr.GroupID > 0)
            {
                ret = ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Matrix;
            }
            else ret = arrDevice[hdr.DeviceID].ModelData.Matrix;


            if (ret == 1) return true;
            else return false;
        }

        /// <summary>
        /// Gathers one byte per input for output channel hdr.chindex. For the first DeviceTYPE,
        /// rows are outPort wide: with 4 inputs, 8 outputs and chindex 2 it reads positions 2, 10,
        /// 18 and 26. Other types use rows 4 wide: chindex 1 reads 1, 5, 9 and 13. Matrix bytes
        /// always come from arrDevice, even when GetModelData used a group model.
        /// </summary>
        public static byte[] GetOutputMatrix(tag_module_header hdr)
        {
            Device_Model selModel = GETmodelData(hdr);
            int inPort = selModel.Input_DSP;
            int outPort = selModel.Output_DSP;
            byte[] selectedMatrix = new byte[inPort];
            if (selModel.DeviceTYPE == Device_TYPE.DSPICO_RACK)
            {
                for (int i = 0; i < inPort; i++)
                {
                    int matrixPos = i * outPort + hdr.chindex;
                    selectedMatrix[i] = arrDevice[hdr.DeviceID].Matrix[matrixPos];
                }
            }
            else
            {
                for (int i = 0; i < inPort; i++)
                {
                    selectedMatrix[i] = arrDevice[hdr.DeviceID].Matrix[i * 4 + (hdr.chindex)];
                }
            }

            return selectedMatrix;
        }

        /// <summary>
        /// Reads the Link of channel hdr.chindex from the group record or the device record.
        /// </summary>
        public static int getInputLink(tag_module_header hdr)
        {
            int lnk;
            if (hdr.GroupID > 0)
            {
                lnk = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Link;
            }
            else
            {
                lnk = arrDevice[hdr.DeviceID].InputData[hdr.chindex].Link;
            }
            return lnk;
        }
        /// <summary>
        /// Same as the single-argument overload, but the channel comes from ch instead of
        /// hdr.chindex.
        /// </summary>
        public static int getInputLink(tag_module_header hdr, int ch)
        {
            int lnk;
            if (hdr.GroupID > 0)
            {
                lnk = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[ch].Link;
            }
            else
            {
                lnk = arrDevice[hdr.DeviceID].InputData[ch].Link;
            }
            return lnk;
        }

        /// <summary>
        /// Reads the Link of output channel hdr.chindex from the group record or the device record.
        /// </summary>
        public static int getOutputLink(tag_module_header hdr)
        {
            int lnk;
            if (hdr.GroupID > 0)
            {
                lnk = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Link;
            }
            else
            {
                lnk = arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Link;
            }
            return lnk;
        }

        /// <summary>
        /// Output link for an explicit channel ch.
        /// </summary>
        public static int getOutputLink(tag_module_header hdr, int ch)
        {
            int lnk;
            if (hdr.GroupID > 0)
            {
                lnk = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[ch].Link;
            }
            else
            {
                lnk = arrDevice[hdr.DeviceID].OutputData[ch].Link;
            }
            return lnk;
        }

        /// <summary>
        /// Serialises one channel into a headed file. The layout is the header, the channel's input
        /// or output struct, then an optional GEQ block, an optional FIR block and, for outputs,
        /// optional RMS and peak limiter blocks, in that order. setChannelData and
        /// CHpresetChannelData read the blocks back in the same sequence. An IOside other than
        /// INPUT or OUTPUT yields just the header.
        /// </summary>
        public static byte[] getChannelData(kStruct.tag_module_header hdr)
        {
            byte[] whole = new byte[0];
            byte[] ioData = new byte[0];
            byte[] geqData = new byte[0];
            byte[] firData = new byte[0];

            byte[] limitRMSData = new byte[0];
            byte[] limitPEAKData = new byte[0];

            DeviceFileHeader Fhdr = new DeviceFileHeader(0);
            // Model limits come from arrDevice[hdr.DeviceID] in both branches, so hdr.DeviceID
            // must index arrDevice even when GroupID > 0. Only the channel data switches to the
            // group arrays.
            SyvoRio.lib.kStruct.Device_Model targetModel = arrDevice[hdr.DeviceID].ModelData;
            Fhdr.DeviceModelID = targetModel.ID;
            Fhdr.fileType = DataFileType.CHANNEL_DATA;
            Fhdr.fileVersion = 2;
            // Only device headers embed the device's detail in the header. Group headers keep the
            // blank tag_dev.
            if (hdr.GroupID <= 0)
            {
                Fhdr.OwnerProperty = arrDevice[hdr.DeviceID].DeviceDetail;
            }

            if (hdr.IOside == IOside.INPUT)
            {
                //INPUT
                Fhdr.inputNUM = 1;

                Fhdr.inputGEQ = targetModel.Input_GEQ;



                // The FIR flag records which of the two known tap counts the model has. The
                // coefficient block itself is appended whenever Input_FIR > 0.
                if (targetModel.Input_FIR == MSG_DATA_LEN_M) Fhdr.inputFIR = 1;
                else if (targetModel.Input_FIR == 1024) Fhdr.inputFIR = 2;

                if (hdr.GroupID > 0)
                {
                    ioData = TConvert.StructToBytes((object)ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex]);
                    if (targetModel.Input_GEQ > 0)
                    {
                        geqData = TConvert.StructToBytes((object)ManageGroup.arrGroupDevice[hdr.GroupID].Input_GEQ[hdr.chindex]);
                    }

                    if (targetModel.Input_FIR > 0)
                    {
                        firData = TConvert.StructToBytes((object)ManageGroup.arrFIRgroupData[hdr.GroupID].InputFIRdata[hdr.chindex]);
                    }

                }
                else
                {
                    ioData = TConvert.StructToBytes((object)arrDevice[hdr.DeviceID].InputData[hdr.chindex]);
                    if (targetModel.Input_GEQ > 0)
                    {
                        geqData = TConvert.StructToBytes((object)arrDetail[hdr.DeviceID].Input_GEQ[hdr.chindex]);
                    }

                    if (targetModel.Input_FIR > 0)
                    {
                        firData = TConvert.StructToBytes((object)arrFIRdata[hdr.DeviceID].InputFIRdata[hdr.chindex]);
                    }
                }
            }
            else if (hdr.IOside == IOside.OUTPUT)
            {
                //OUTPUT
                Fhdr.outputNUM = 1;
                Fhdr.outputGEQ = targetModel.Output_GEQ;
                // Output files copy the model's limiter formats into the header. These formats
                // decide whether limiter blocks are gathered now and later parsed.
                Fhdr.RMSlimiter = targetModel.Output_limit_rms;
                Fhdr.Peaklimiter = targetModel.Output_limit_peak;
                if (targetModel.Output_FIR == MSG_DATA_LEN_M) Fhdr.outputFIR = 1;
                else if (targetModel.Output_FIR == 1024) Fhdr.outputFIR = 2;

                if (hdr.GroupID > 0)
                {
                    ioData = TConvert.StructToBytes((object)ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex]);

                    if (targetModel.Output_GEQ > 0)
                    {
                        geqData = TConvert.StructToBytes((object)ManageGroup.arrGroupDevice[hdr.GroupID].Output_GEQ[hdr.chindex]);
                    }
                    if (targetModel.Output_FIR > 0)
                    {
                        firData = TConvert.StructToBytes((object)ManageGroup.arrFIRgroupData[hdr.GroupID].OutputFIRdata[hdr.chindex]);
                    }
                    if (Fhdr.RMSlimiter == LimiterFormat.ADAU1452_LIMIT)
                    {
                        limitRMSData = TConvert.StructToBytes((object)ManageGroup.arrGroupDevice[hdr.GroupID].Output_Dynamic_RMS[hdr.chindex]);
                    }

                    if (Fhdr.Peaklimiter == LimiterFormat.ADAU1452_LIMIT)
                    {
                        limitPEAKData = TConvert.StructToBytes((object)ManageGroup.arrGroupDevice[hdr.GroupID].Output_Dynamic_Peak[hdr.chindex]);
                    }
                }
                else
                {
                    ioData = TConvert.StructToBytes((object)arrDevice[hdr.DeviceID].OutputData[hdr.chindex]);
                    if (targetModel.Output_GEQ > 0)
                    {
                        geqData = TConvert.StructToBytes((object)arrDetail[hdr.DeviceID].Output_GEQ[hdr.chindex]);
                    }

                    if (targetModel.Output_FIR > 0)
                    {
                        firData = TConvert.StructToBytes((object)arrFIRdata[hdr.DeviceID].OutputFIRdata[hdr.chindex]);
                    }

                    if (Fhdr.RMSlimiter == LimiterFormat.ADAU1452_LIMIT)
                    {
                        limitRMSData = TConvert.StructToBytes((object)arrDetail[hdr.DeviceID].Output_Dynamic_RMS[hdr.chindex]);
                    }

                    if (Fhdr.Peaklimiter == LimiterFormat.ADAU1452_LIMIT)
                    {
                        limitPEAKData = TConvert.StructToBytes((object)arrDetail[hdr.DeviceID].Output_Dynamic_Peak[hdr.chindex]);
                    }
                }
            }

            byte[] fineHEADER = TConvert.StructToBytes((object)Fhdr);
            // Absent sections are zero-length arrays, so adding all the lengths sizes the buffer
            // to exactly the sections present.
            whole = new byte[fineHEADER.Length + ioData.Length + geqData.Length + firData.Length + limitRMSData.Length + limitPEAKData.Length];
            // The header is copied by its recorded size, tagFhdrSize. That size is also where the
            // first data block starts.
            int ptr = Fhdr.tagFhdrSize;
            Array.Copy((Array)fineHEADER, 0, (Array)whole, 0, Fhdr.tagFhdrSize);

            Array.Copy((Array)ioData, 0, (Array)whole, ptr, ioData.Length);

            ptr += ioData.Length;
            if (geqData.Length != 0)
            {
                Array.Copy((Array)geqData, 0, (Array)whole, ptr, geqData.Length);
                ptr += geqData.Length;
            }
            if (firData.Length != 0)
            {
                Array.Copy((Array)firData, 0, (Array)whole, ptr, firData.Length);
                ptr += firData.Length;
            }
            // These conditions match the ones used when the limiter blocks were gathered, so the
            // write order matches the order the readers expect.
            if (Fhdr.RMSlimiter == LimiterFormat.ADAU1452_LIMIT)
            {
                Array.Copy((Array)limitRMSData, 0, (Array)whole, ptr, limitRMSData.Length);
                ptr += limitRMSData.Length;
            }
            if (Fhdr.Peaklimiter == LimiterFormat.ADAU1452_LIMIT)
            {
                Array.Copy((Array)limitPEAKData, 0, (Array)whole, ptr, limitPEAKData.Length);
                ptr += limitPEAKData.Length;
            }

            return whole;
        }

        /// <summary>
        /// Applies a channel file to the channel named by hdr. It parses every present block in
        /// file order, then sends FIR, channel parameters, GEQ and limiters to the device through
        /// ManageDSP. A block is applied only if the file's side matches hdr.IOside and the target
        /// model supports it. An output file applied to an INPUT header parses fully, sends nothing
        /// and still returns Success.
        /// </summary>
        public static kSTATE setChannelData(tag_module_header hdr, byte[] data)
        {
            DeviceFileHeader Fhdr = new DeviceFileHeader(0);

            // Data shorter than a header is rejected before any parsing. Block reads further on
            // rely on BytesToStuct and have no extra length checks here.
            if (data.Length < Fhdr.tagFhdrSize) return kSTATE.Fail;

            SyvoRio.lib.kStruct.Device_Model modelSelected = arrDevice[hdr.DeviceID].ModelData;
            tag_new_input tagData_input = new tag_new_input();
            tag_new_output tagData_output = new tag_new_output();
            tag_geq tagData_geq = new tag_geq();
            SyvoRio.lib.kStruct.tag_NEW_fir tagData_fir = new SyvoRio.lib.kStruct.tag_NEW_fir();
            SyvoRio.lib.DataStruct.tag_dynamic_exp tagData_limitRMS = new SyvoRio.lib.DataStruct.tag_dynamic_exp();
            SyvoRio.lib.DataStruct.tag_dynamic_exp tagData_limitPEAK = new SyvoRio.lib.DataStruct.tag_dynamic_exp();

            Fhdr = (DeviceFileHeader)TConvert.BytesToStuct(data, typeof(DeviceFileHeader));
            int fileptr = Fhdr.tagFhdrSize;
            // Two ticks are always counted, one here and one after parsing, plus one more when a
            // side matches. A matched channel advances the bar by 3 and an unmatched one by 2.
            ProcBar.INCtab();

            if (Fhdr.inputNUM > 0)
            {
                tagData_input = (DataStruct.tag_new_input)TConvert.BytesToStuct(data, fileptr, typeof(DataStruct.tag_new_input));
                fileptr += Fhdr.tag_inputSize;
            }
            else if (Fhdr.outputNUM > 0)
            {
                tagData_output = (DataStruct.tag_new_output)TConvert.BytesToStuct(data, fileptr, typeof(DataStruct.tag_new_output));
                // The stored channel ID is replaced with hdr.chindex, so a file saved from one
                // channel lands on the channel being loaded.
                tagData_output.chID = (byte)hdr.chindex;
                fileptr += Fhdr.tag_outputSize;
            }
            // The GEQ, FIR and limiter blocks are stepped over using the current marshalled sizes,
            // not sizes stored in the file. Only the input and output blocks use the stored
            // tag_inputSize and tag_outputSize.
            if (Fhdr.inputGEQ > 0 || Fhdr.outputGEQ > 0)
            {
                tagData_geq = (DataStruct.tag_geq)TConvert.BytesToStuct(data, fileptr, typeof(DataStruct.tag_geq));
                fileptr += System.Runtime.InteropServices.Marshal.SizeOf(typeof(DataStruct.tag_geq));
            }

            //new FIR
            if (Fhdr.inputFIR > 0 || Fhdr.outputFIR > 0)
            {
                tagData_fir = (SyvoRio.lib.kStruct.tag_NEW_fir)TConvert.BytesToStuct(data, fileptr, typeof(SyvoRio.lib.kStruct.tag_NEW_fir));
                fileptr += System.Runtime.InteropServices.Marshal.SizeOf(typeof(SyvoRio.lib.kStruct.tag_NEW_fir));
            }

            if (Fhdr.RMSlimiter == LimiterFormat.ADAU1452_LIMIT)
            {
                tagData_limitRMS = (SyvoRio.lib.DataStruct.tag_dynamic_exp)TConvert.BytesToStuct(data, fileptr, typeof(SyvoRio.lib.DataStruct.tag_dynamic_exp));
                fileptr += System.Runtime.InteropServices.Marshal.SizeOf(typeof(SyvoRio.lib.DataStruct.tag_dynamic_exp));
            }
            if (Fhdr.Peaklimiter == LimiterFormat.ADAU1452_LIMIT)
            {
                tagData_limitPEAK = (SyvoRio.lib.DataStruct.tag_dynamic_exp)TConvert.BytesToStuct(data, fileptr, typeof(SyvoRio.lib.DataStruct.tag_dynamic_exp));
                fileptr += System.Runtime.InteropServices.Marshal.SizeOf(typeof(SyvoRio.lib.DataStruct.tag_dynamic_exp));
            }


            ProcBar.INCtab();
            // FIR is applied only when the file carries FIR, the target model has input FIR and
            // the header is on the input side. The target model's Input_FIR sets how many
            // coefficients are copied from the file block.
            if (Fhdr.inputFIR > 0 && modelSelected.Input_FIR > 0 && hdr.IOside == IOside.INPUT)
            {
                tag_module_header tmpHdr = new tag_module_header(hdr.DeviceID, hdr.chindex, hdr.GroupID, IOside.INPUT);
                DataStruct.tag_fir tmpFIRdata = new DataStruct.tag_fir(0);

                for (int i = 0; i < modelSelected.Input_FIR; i++)
                {
                    tmpFIRdata.fir_coefs[i] = tagData_fir.fir_coefs[i];
                    tmpFIRdata.bypass = (byte)tagData_fir.bypass;
                }

                ManageDSP.TAG_FIR_SEND(tmpHdr, tmpFIRdata, false);
            }
            else if (Fhdr.outputFIR > 0 && modelSelected.Output_FIR > 0 && hdr.IOside == IOside.OUTPUT)
            {
                tag_module_header tmpHdr = new tag_module_header(hdr.DeviceID, hdr.chindex, hdr.GroupID, IOside.OUTPUT);
                DataStruct.tag_fir tmpFIRdata = new DataStruct.tag_fir(0);

                // For outputs, the target model's Output_FIR sets the coefficient count, and the
                // bypass flag is copied once after the loop.
                for (int i = 0; i < modelSelected.Output_FIR; i++)
                {
                    tmpFIRdata.fir_coefs[i] = tagData_fir.fir_coefs[i];
                }
                tmpFIRdata.bypass = (byte)tagData_fir.bypass;

                ManageDSP.TAG_FIR_SEND(tmpHdr, tmpFIRdata, false);
            }

            // Channel parameters go out after FIR. GEQ is sent only if both the file and the
            // target model have GEQ on this side.
            if (Fhdr.inputNUM > 0 && hdr.IOside == IOside.INPUT)
            {
                tag_module_header tmpHdr = new tag_module_header(hdr.DeviceID, hdr.chindex, hdr.GroupID, IOside.INPUT);
                ManageDSP.ImportDeviceInputData(tmpHdr, tagData_input);
                if (Fhdr.inputGEQ > 0 && modelSelected.Input_GEQ > 0)
                {
                    ManageDSP.TAG_GEQ_SEND(tmpHdr, tagData_geq);
                }
                ProcBar.INCtab();
            }
            else if (Fhdr.outputNUM > 0 && hdr.IOside == IOside.OUTPUT)
            {
                tag_module_header tmpHdr = new tag_module_header(hdr.DeviceID, hdr.chindex, hdr.GroupID, IOside.OUTPUT);
                ManageDSP.ImportDeviceOutputData(tmpHdr, tagData_output, false);
                if (Fhdr.outputGEQ > 0 && modelSelected.Output_GEQ > 0)
                {
                    ManageDSP.TAG_GEQ_SEND(tmpHdr, tagData_geq);
                }
                // A limiter block is sent only when the file and the target model both use the
                // tested limiter format. Otherwise the parsed block is dropped.
                if (Fhdr.RMSlimiter == LimiterFormat.ADAU1452_LIMIT && modelSelected.Output_limit_rms == LimiterFormat.ADAU1452_LIMIT)
                {
                    ManageDSP.TAG_DYNAMIC_EXP_SEND(tmpHdr, tagData_limitRMS, LimiterType.RMS);
                }
                if (Fhdr.Peaklimiter == LimiterFormat.ADAU1452_LIMIT && modelSelected.Output_limit_peak == LimiterFormat.ADAU1452_LIMIT)
                {
                    ManageDSP.TAG_DYNAMIC_EXP_SEND(tmpHdr, tagData_limitPEAK, LimiterType.PEAK);
                }
                ProcBar.INCtab();
            }
            return kSTATE.Success;
        }

        /// <summary>
        /// Accepts data that is at least one header long and whose marker matches. fileType,
        /// version and block sizes are not examined here.
        /// </summary>
        public static kSTATE checkChannelData(byte[] data)
        {
            DeviceFileHeader Fhdr = new DeviceFileHeader(0);
            if (data.Length < Fhdr.tagFhdrSize) return kSTATE.Fail;
            Fhdr = (DeviceFileHeader)TConvert.BytesToStuct(data, typeof(DeviceFileHeader));
            if (Fhdr.Hint == 0x4D4D) return kSTATE.Success;
            return kSTATE.Fail;
        }

        /// <summary>
        /// Extracts an output channel's blocks into a speaker preset. Data that is too short or has
        /// the wrong marker returns an untouched preset. For an input file, the input block is
        /// skipped and OutputData keeps its default, while the remaining sections are still read at
        /// the offsets that follow.
        /// </summary>
        public static ManagePreset.tag_Speaker_preset CHpresetChannelData(byte[] data)
        {
            ManagePreset.tag_Speaker_preset tmpData = new ManagePreset.tag_Speaker_preset();
            DeviceFileHeader Fhdr = new DeviceFileHeader(0);
            if (data.Length < Fhdr.tagFhdrSize) return tmpData;
            Fhdr = (DeviceFileHeader)TConvert.BytesToStuct(data, typeof(DeviceFileHeader));
            if (Fhdr.Hint != 0x4D4D) return tmpData;

            int srcAddress = Fhdr.tagFhdrSize;
            // Only the cursor moves past an input block. The input values are not kept in the
            // preset.
            if (Fhdr.inputNUM > 0)
            {
                srcAddress += Fhdr.tag_inputSize;
            }
            else if (Fhdr.outputNUM > 0)
            {
                tmpData.OutputData = (DataStruct.tag_new_output)TConvert.BytesToStuct(data, srcAddress, typeof(DataStruct.tag_new_output));
                srcAddress += Fhdr.tag_outputSize;
            }

            if (Fhdr.inputGEQ > 0 || Fhdr.outputGEQ > 0)
            {
                tmpData.GEQoutpuData = (DataStruct.tag_geq)TConvert.BytesToStuct(data, srcAddress, typeof(DataStruct.tag_geq));
                srcAddress += System.Runtime.InteropServices.Marshal.SizeOf(typeof(DataStruct.tag_geq));
            }
            else
            {
                // Absent sections are replaced with fresh default structs, so every section field
                // of the result is set whichever blocks the file had.
                tmpData.GEQoutpuData = new DataStruct.tag_geq();
            }

            //new FIR
            if (Fhdr.inputFIR > 0 || Fhdr.outputFIR > 0)
            {
                tmpData.FIRoutputData = (SyvoRio.lib.kStruct.tag_NEW_fir)TConvert.BytesToStuct(data, srcAddress, typeof(SyvoRio.lib.kStruct.tag_NEW_fir));
                srcAddress += System.Runtime.InteropServices.Marshal.SizeOf(typeof(SyvoRio.lib.kStruct.tag_NEW_fir));

            }
            else
            {
                tmpData.FIRoutputData = new SyvoRio.lib.kStruct.tag_NEW_fir();
            }
            if (Fhdr.RMSlimiter == LimiterFormat.ADAU1452_LIMIT)
            {
                tmpData.OutputLimitRMS = (SyvoRio.lib.DataStruct.tag_dynamic_exp)TConvert.BytesToStuct(data, srcAddress, typeof(SyvoRio.lib.DataStruct.tag_dynamic_exp));
                srcAddress += System.Runtime.InteropServices.Marshal.SizeOf(typeof(SyvoRio.lib.DataStruct.tag_dynamic_exp));
            }
            else
            {
                tmpData.OutputLimitRMS = new SyvoRio.lib.DataStruct.tag_dynamic_exp();
            }

            if (Fhdr.Peaklimiter == LimiterFormat.ADAU1452_LIMIT)
            {
                tmpData.OutputLimitPEAK = (SyvoRio.lib.DataStruct.tag_dynamic_exp)TConvert.BytesToStuct(data, srcAddress, typeof(SyvoRio.lib.DataStruct.tag_dynamic_exp));
                srcAddress += System.Runtime.InteropServices.Marshal.SizeOf(typeof(SyvoRio.lib.DataStruct.tag_dynamic_exp));
            }
            else
            {
                tmpData.OutputLimitPEAK = new SyvoRio.lib.DataStruct.tag_dynamic_exp();
            }

           
            return tmpData;
        }

        /// <summary>
        /// Serialises a whole device into a version-3 DEVICE_PRESET_DATA file. The layout is the
        /// header, the device detail (empty for groups), all input structs, all output structs,
        /// then input GEQ, output GEQ, input FIR, output FIR, the four port groups and the RMS and
        /// peak limiters, each present only when the model has it. For example, 2 inputs, 4 outputs
        /// and output GEQ give header + detail + 2·input + 4·output + 4·GEQ bytes. The n argument
        /// goes to the header constructor, which does not read it.
        /// </summary>
        public static byte[] getDeviceData(kStruct.tag_module_header hdr, byte n)
        {
            byte[] rawData = new byte[10];
            DeviceFileHeader Fhdr = new DeviceFileHeader(n);
            SyvoRio.lib.kStruct.Device_Model targetModel = new SyvoRio.lib.kStruct.Device_Model();
            // The model comes from the group record when GroupID > 0, but per-channel data below
            // is always read from arrDevice, arrDetail and arrFIRdata at hdr.DeviceID, so that
            // index must be valid in both cases.
            if (hdr.GroupID > 0)
            {
                targetModel = ManageGroup.arrGroupDevice[hdr.GroupID].ModelData;
            }
            else
            {
                targetModel = arrDevice[hdr.DeviceID].ModelData;
                Fhdr.OwnerProperty = arrDevice[hdr.DeviceID].DeviceDetail;
            }
            Fhdr.DeviceModelID = targetModel.ID;
            Fhdr.fileType = DataFileType.DEVICE_PRESET_DATA;
            Fhdr.fileVersion = 3;

            // Channel counts are bytes taken from the model, and they size each per-channel buffer
            // below.
            byte insert_input = targetModel.Input_DSP;
            byte insert_output = targetModel.Output_DSP;
            Fhdr.inputNUM = targetModel.Input_DSP;
            Fhdr.outputNUM = targetModel.Output_DSP;
            Fhdr.inputGEQ = targetModel.Input_GEQ;
            Fhdr.outputGEQ = targetModel.Output_GEQ;
            if (targetModel.Input_FIR == MSG_DATA_LEN_M) Fhdr.inputFIR = 1;
            else if (targetModel.Input_FIR == 1024) Fhdr.inputFIR = 2;

            if (targetModel.Output_FIR == MSG_DATA_LEN_M) Fhdr.outputFIR = 1;
            else if (targetModel.Output_FIR == 1024) Fhdr.outputFIR = 2;

            Fhdr.inputPortAnalog = targetModel.input_port_analog;
            Fhdr.inputPortDante = targetModel.input_port_digital;
            Fhdr.outputPortAnalog = targetModel.output_port_analog;
            Fhdr.outputPortDante = targetModel.output_port_digital;

            Fhdr.RMSlimiter = targetModel.Output_limit_rms;
            Fhdr.Peaklimiter = targetModel.Output_limit_peak;


            int geqSize = Marshal.SizeOf(typeof(DataStruct.tag_geq));
            int firSize = Marshal.SizeOf(typeof(SyvoRio.lib.kStruct.tag_NEW_fir));
            int portSize = Marshal.SizeOf(typeof(DataStruct.tag_port));
            int dynamicSize = Marshal.SizeOf(typeof(SyvoRio.lib.DataStruct.tag_dynamic_exp));
            // Groups contribute no detail block, while the header still records the full
            // tag_devSize.
            byte[] deviceWindow = new byte[0];
            if (hdr.GroupID > 0)
            {
                deviceWindow = new byte[0];
            }
            else
            {
                deviceWindow = TConvert.StructToBytes((object)arrDevice[hdr.DeviceID].DeviceDetail);
            }

            byte[] inputParams = new byte[Fhdr.tag_inputSize * insert_input];
            byte[] outputParams = new byte[Fhdr.tag_outputSize * insert_output];

            byte[] inputGEQparams = new byte[insert_input * geqSize];
            byte[] outputGEQparams = new byte[insert_output * geqSize];
            byte[] inputFIRparams = new byte[insert_input * firSize];
            byte[] outputFIRparams = new byte[insert_output * firSize];
            byte[] inputPortAnaParams = new byte[targetModel.input_port_analog * portSize];
            byte[] inputPortDanParams = new byte[targetModel.input_port_digital * portSize];
            byte[] outputPortAnaParams = new byte[targetModel.output_port_analog * portSize];
            byte[] outputPortDanParams = new byte[targetModel.output_port_digital * portSize];
            byte[] outputDynamicRMS = new byte[insert_output * dynamicSize];
            byte[] outputDynamicPeak = new byte[insert_output * dynamicSize];



            // Each struct is marshalled and copied into its slot at i times the block size, so the
            // blocks sit back to back in channel order.
            for (int i = 0; i < insert_input; i++)
            {
                Array.Copy(TConvert.StructToBytes(arrDevice[hdr.DeviceID].InputData[i]), 0, inputParams, i * Fhdr.tag_inputSize, Fhdr.tag_inputSize);
                if (targetModel.Input_GEQ > 0)
                    Array.Copy(TConvert.StructToBytes(arrDetail[hdr.DeviceID].Input_GEQ[i]), 0, inputGEQparams, i * geqSize, geqSize);
                if (targetModel.Input_FIR > 0)
                    Array.Copy(TConvert.StructToBytes(arrFIRdata[hdr.DeviceID].InputFIRdata[i]), 0, inputFIRparams, i * firSize, firSize);
            }
            for (int i = 0; i < insert_output; i++)
            {
                Array.Copy(TConvert.StructToBytes(arrDevice[hdr.DeviceID].OutputData[i]), 0, outputParams, i * Fhdr.tag_outputSize, Fhdr.tag_outputSize);
                if (targetModel.Output_GEQ > 0)
                    Array.Copy(TConvert.StructToBytes(arrDetail[hdr.DeviceID].Output_GEQ[i]), 0, outputGEQparams, i * geqSize, geqSize);
                if (targetModel.Output_FIR > 0)
                    Array.Copy(TConvert.StructToBytes(arrFIRdata[hdr.DeviceID].OutputFIRdata[i]), 0, outputFIRparams, i * firSize, firSize);

                // The limiter gate uses the header formats, which were copied from the model a few
                // lines earlier, so it agrees with the model tests used when sizing the file.
                if (Fhdr.RMSlimiter == LimiterFormat.ADAU1452_LIMIT)
                {
                    Array.Copy(TConvert.StructToBytes(arrDetail[hdr.DeviceID].Output_Dynamic_RMS[i]), 0, outputDynamicRMS, i * dynamicSize, dynamicSize);
                }
                if (Fhdr.Peaklimiter == LimiterFormat.ADAU1452_LIMIT)
                {
                    Array.Copy(TConvert.StructToBytes(arrDetail[hdr.DeviceID].Output_Dynamic_Peak[i]), 0, outputDynamicPeak, i * dynamicSize, dynamicSize);
                }
            }

            for (int i = 0; i < targetModel.input_port_analog; i++)
            {
                Array.Copy(TConvert.StructToBytes(arrDetail[hdr.DeviceID].PortInputAnalog[i]), 0, inputPortAnaParams, i * portSize, portSize);
            }
            for (int i = 0; i < targetModel.input_port_digital; i++)
            {
                Array.Copy(TConvert.StructToBytes(arrDetail[hdr.DeviceID].PortInputDigital[i]), 0, inputPortDanParams, i * portSize, portSize);
            }
            for (int i = 0; i < targetModel.output_port_analog; i++)
            {
                Array.Copy(TConvert.StructToBytes(arrDetail[hdr.DeviceID].PortOutputAnalog[i]), 0, outputPortAnaParams, i * portSize, portSize);
            }
            for (int i = 0; i < targetModel.output_port_digital; i++)
            {
                Array.Copy(TConvert.StructToBytes(arrDetail[hdr.DeviceID].PortOutputDigital[i]), 0, outputPortDanParams, i * portSize, portSize);
            }



            byte[] fileHeader = TConvert.StructToBytes((object)Fhdr);
            // The total length adds only the optional sections the model enables, using the same
            // conditions as the copy sequence below. Changing a condition in one place but not the
            // other shifts or overruns the buffer.
            int fileLength = fileHeader.Length + deviceWindow.Length + inputParams.Length + outputParams.Length;
            if (targetModel.Input_GEQ > 0) fileLength = fileLength + inputGEQparams.Length;
            if (targetModel.Output_GEQ > 0) fileLength = fileLength + outputGEQparams.Length;
            if (targetModel.Input_FIR > 0) fileLength = fileLength + inputFIRparams.Length;
            if (targetModel.Output_FIR > 0) fileLength = fileLength + outputFIRparams.Length;
            if (targetModel.input_port_analog > 0) fileLength = fileLength + inputPortAnaParams.Length;
            if (targetModel.input_port_digital > 0) fileLength = fileLength + inputPortDanParams.Length;
            if (targetModel.output_port_analog > 0) fileLength = fileLength + outputPortAnaParams.Length;
            if (targetModel.output_port_digital > 0) fileLength = fileLength + outputPortDanParams.Length;
            if (targetModel.Output_limit_rms == LimiterFormat.ADAU1452_LIMIT) fileLength = fileLength + outputDynamicRMS.Length;
            if (targetModel.Output_limit_peak == LimiterFormat.ADAU1452_LIMIT) fileLength = fileLength + outputDynamicPeak.Length;


            rawData = new byte[fileLength];
            int ptr = Fhdr.tagFhdrSize;
            Array.Copy((Array)fileHeader, 0, (Array)rawData, 0, Fhdr.tagFhdrSize);
            // The detail block starts right after the header. For groups it is zero bytes, so the
            // input blocks start at tagFhdrSize.
            Array.Copy((Array)deviceWindow, 0, (Array)rawData, ptr, deviceWindow.Length);
            ptr += deviceWindow.Length;
            Array.Copy((Array)inputParams, 0, (Array)rawData, ptr, inputParams.Length);
            ptr += inputParams.Length;
            Array.Copy((Array)outputParams, 0, (Array)rawData, ptr, outputParams.Length);
            ptr += outputParams.Length;
            if (targetModel.Input_GEQ > 0)
            {
                Array.Copy((Array)inputGEQparams, 0, (Array)rawData, ptr, inputGEQparams.Length);
                ptr += inputGEQparams.Length;
            }
            if (targetModel.Output_GEQ > 0)
            {
                Array.Copy((Array)outputGEQparams, 0, (Array)rawData, ptr, outputGEQparams.Length);
                ptr += outputGEQparams.Length;
            }
            if (targetModel.Input_FIR > 0)
            {
                Array.Copy((Array)inputFIRparams, 0, (Array)rawData, ptr, inputFIRparams.Length);
                ptr += inputFIRparams.Length;
            }
            if (targetModel.Output_FIR > 0)
            {
                Array.Copy((Array)outputFIRparams, 0, (Array)rawData, ptr, outputFIRparams.Length);
                ptr += outputFIRparams.Length;
            }
            if (targetModel.input_port_analog > 0)
            {
                Array.Copy((Array)inputPortAnaParams, 0, (Array)rawData, ptr, inputPortAnaParams.Length);
                ptr += inputPortAnaParams.Length;
            }
            if (targetModel.input_port_digital > 0)
            {
                Array.Copy((Array)inputPortDanParams, 0, (Array)rawData, ptr, inputPortDanParams.Length);
                ptr += inputPortDanParams.Length;
            }
            if (targetModel.output_port_analog > 0)
            {
                Array.Copy((Array)outputPortAnaParams, 0, (Array)rawData, ptr, outputPortAnaParams.Length);
                ptr += outputPortAnaParams.Length;
            }
            if (targetModel.output_port_digital > 0)
            {
                Array.Copy((Array)outputPortDanParams, 0, (Array)rawData, ptr, outputPortDanParams.Length);
                ptr += outputPortDanParams.Length;
            }
            if (targetModel.Output_limit_rms == LimiterFormat.ADAU1452_LIMIT)
            {
                Array.Copy((Array)outputDynamicRMS, 0, (Array)rawData, ptr, outputDynamicRMS.Length);
                ptr += outputDynamicRMS.Length;
            }
            if (targetModel.Output_limit_peak == LimiterFormat.ADAU1452_LIMIT)
            {
                Array.Copy((Array)outputDynamicPeak, 0, (Array)rawData, ptr, outputDynamicPeak.Length);
                ptr += outputDynamicPeak.Length;
            }

            return rawData;
        }


        /// <summary>
        /// Checks that size bytes starting at offset lie inside buf. Comparing size with buf.Length
        /// - offset avoids forming offset + size, which could overflow for large values read from a
        /// file. The offset check runs first so the subtraction cannot go negative. With a 100-byte
        /// buffer, offset 90 and size 10 pass, size 11 fails, and offset 100 with size 0 passes.
        /// </summary>
        private static bool HasBytes(byte[] buf, int offset, int size)
        {
            return offset >= 0 && size >= 0 && offset <= buf.Length && size <= buf.Length - offset;
        }

        /// <summary>
        /// Imports a device preset into the live device. It accepts a headed file or a raw
        /// tag_Device image and parses every block before the first await, so a truncated file
        /// returns Fail without sending anything. It then marks the device busy and sends FIR,
        /// inputs, outputs, GEQ, ports and limiters in that order through the async ManageDSP
        /// calls. Each loop stops at the smaller of the target model's count and the file's count,
        /// and the method finishes by marking the device's work as successful.
        /// </summary>
        public static async Task<kSTATE> setDeviceData(kStruct.tag_module_header hdr, byte[] rawData)
        {
            kSTATE ret = kSTATE.Fail;
            int tgdevSize = Marshal.SizeOf(typeof(kStruct.tag_Device));
            // Every offset below refers to tmpRaw, the decompressed bytes, not to rawData.
            byte[] tmpRaw = TConvert.DataDeCompress(rawData);
            if (rawData.Length < 20) return ret;
            DeviceFileHeader Fhdr = new DeviceFileHeader(0);
            Fhdr = (DeviceFileHeader)TConvert.BytesToStuct(tmpRaw, typeof(DeviceFileHeader));
            byte inputNum = 0;
            byte outputNum = 0;

            DataStruct.tag_geq[] fileInputGEQ = new DataStruct.tag_geq[0];
            DataStruct.tag_geq[] fileOutputGEQ = new DataStruct.tag_geq[0];
            SyvoRio.lib.kStruct.tag_NEW_fir[] fileInputFIR = new SyvoRio.lib.kStruct.tag_NEW_fir[0];
            SyvoRio.lib.kStruct.tag_NEW_fir[] fileOutputFIR = new SyvoRio.lib.kStruct.tag_NEW_fir[0];
            DataStruct.tag_port[] fileInputPortA = new DataStruct.tag_port[0];
            DataStruct.tag_port[] fileInputPortD = new DataStruct.tag_port[0];
            DataStruct.tag_port[] fileOutputPortA = new DataStruct.tag_port[0];
            DataStruct.tag_port[] fileOutputPortD = new DataStruct.tag_port[0];
            SyvoRio.lib.DataStruct.tag_dynamic_exp[] Dynamic_RMS = new SyvoRio.lib.DataStruct.tag_dynamic_exp[0];
            SyvoRio.lib.DataStruct.tag_dynamic_exp[] Dynamic_Peak = new SyvoRio.lib.DataStruct.tag_dynamic_exp[0];

            DataStruct.tag_new_input[] fileInputData;
            DataStruct.tag_new_output[] fileOutputData;

            byte[] tmpRaw2;
            // A matching marker selects the versioned file path. Anything else is treated as a raw
            // tag_Device image, which must match that struct's marshalled size exactly.
            if (Fhdr.Hint == 0x4D4D)
            {
                if (Fhdr.fileType != DataFileType.DEVICE_PRESET_DATA) return ret;

                inputNum = Fhdr.inputNUM;
                outputNum = Fhdr.outputNUM;

                // Each block is bounds-checked with HasBytes before it is copied, so a length
                // field or count in the header cannot push a read past the decompressed data.
                if (!HasBytes(tmpRaw, Fhdr.tagFhdrSize, Fhdr.tag_devSize)) return ret;
                tmpRaw2 = new byte[Fhdr.tag_devSize];
                System.Array.Copy(tmpRaw, Fhdr.tagFhdrSize, tmpRaw2, 0, Fhdr.tag_devSize);
                tag_dev tagData_dev = (tag_dev)TConvert.BytesToStuct(tmpRaw2, typeof(tag_dev));

                fileInputData = new DataStruct.tag_new_input[inputNum];
                fileOutputData = new DataStruct.tag_new_output[outputNum];

                // t is the running cursor. It starts past the header and the detail block and
                // advances by the stored block sizes, so the read order must mirror
                // getDeviceData's write order exactly.
                int t = Fhdr.tagFhdrSize + Fhdr.tag_devSize;
                for (int i = 0; i < inputNum; i++)
                {
                    if (!HasBytes(tmpRaw, t, Fhdr.tag_inputSize)) return ret;
                    tmpRaw2 = new byte[Fhdr.tag_inputSize];
                    System.Array.Copy(tmpRaw, t, tmpRaw2, 0, Fhdr.tag_inputSize);
                    fileInputData[i] = (tag_new_input)TConvert.BytesToStuct(tmpRaw2, typeof(tag_new_input));
                    t += Fhdr.tag_inputSize;
                }
                for (int i = 0; i < outputNum; i++)
                {
                    if (!HasBytes(tmpRaw, t, Fhdr.tag_outputSize)) return ret;
                    tmpRaw2 = new byte[Fhdr.tag_outputSize];
                    System.Array.Copy(tmpRaw, t, tmpRaw2, 0, Fhdr.tag_outputSize);
                    fileOutputData[i] = (tag_new_output)TConvert.BytesToStuct(tmpRaw2, typeof(tag_new_output));
                    t += Fhdr.tag_outputSize;
                }

                // Files of version 1 end after the output blocks. Version 2 adds GEQ, FIR and port
                // blocks, and version 3 adds the limiter blocks, so each gate tracks the version
                // at which its blocks were first written.
                if (Fhdr.fileVersion > 1)
                {
                    if (Fhdr.inputGEQ > 0)
                    {
                        // Input GEQ needs one block per file input channel, sized by the current
                        // marshalled tag_geq rather than by a value stored in the file.
                        fileInputGEQ = new DataStruct.tag_geq[inputNum];
                        int geqSize = Marshal.SizeOf(typeof(DataStruct.tag_geq));
                        for (int i = 0; i < inputNum; i++)
                        {
                            if (!HasBytes(tmpRaw, t, geqSize)) return ret;
                            tmpRaw2 = new byte[geqSize];
                            System.Array.Copy(tmpRaw, t, tmpRaw2, 0, geqSize);
                            fileInputGEQ[i] = (DataStruct.tag_geq)TConvert.BytesToStuct(tmpRaw2, typeof(DataStruct.tag_geq));
                            t += geqSize;
                        }
                    }
                    if (Fhdr.outputGEQ > 0)
                    {
                        fileOutputGEQ = new DataStruct.tag_geq[outputNum];
                        int geqSize = Marshal.SizeOf(typeof(DataStruct.tag_geq));
                        for (int i = 0; i < outputNum; i++)
                        {
                            if (!HasBytes(tmpRaw, t, geqSize)) return ret;
                            tmpRaw2 = new byte[geqSize];
                            System.Array.Copy(tmpRaw, t, tmpRaw2, 0, geqSize);
                            fileOutputGEQ[i] = (DataStruct.tag_geq)TConvert.BytesToStuct(tmpRaw2, typeof(DataStruct.tag_geq));
                            t += geqSize;
                        }
                    }
                    if (Fhdr.inputFIR > 0)
                    {
                        fileInputFIR = new SyvoRio.lib.kStruct.tag_NEW_fir[inputNum];
                        int firSize = Marshal.SizeOf(typeof(SyvoRio.lib.kStruct.tag_NEW_fir));
                        for (int i = 0; i < inputNum; i++)
                        {
                            if (!HasBytes(tmpRaw, t, firSize)) return ret;
                            tmpRaw2 = new byte[firSize];
                            System.Array.Copy(tmpRaw, t, tmpRaw2, 0, firSize);
                            fileInputFIR[i] = (SyvoRio.lib.kStruct.tag_NEW_fir)TConvert.BytesToStuct(tmpRaw2, typeof(SyvoRio.lib.kStruct.tag_NEW_fir));
                            t += firSize;
                        }
                    }
                    if (Fhdr.outputFIR > 0)
                    {
                        fileOutputFIR = new SyvoRio.lib.kStruct.tag_NEW_fir[outputNum];
                        int firSize = Marshal.SizeOf(typeof(SyvoRio.lib.kStruct.tag_NEW_fir));
                        for (int i = 0; i < outputNum; i++)
                        {
                            if (!HasBytes(tmpRaw, t, firSize)) return ret;
                            tmpRaw2 = new byte[firSize];
                            System.Array.Copy(tmpRaw, t, tmpRaw2, 0, firSize);
                            fileOutputFIR[i] = (SyvoRio.lib.kStruct.tag_NEW_fir)TConvert.BytesToStuct(tmpRaw2, typeof(SyvoRio.lib.kStruct.tag_NEW_fir));
                            t += firSize;
                        }
                    }
                    // Port counts come from the header. The number of blocks read equals the
                    // source model's port count, which can differ from the target's.
                    if (Fhdr.inputPortAnalog > 0)
                    {
                        fileInputPortA = new DataStruct.tag_port[Fhdr.inputPortAnalog];
                        int portSize = Marshal.SizeOf(typeof(DataStruct.tag_port));
                        for (int i = 0; i < Fhdr.inputPortAnalog; i++)
                        {
                            if (!HasBytes(tmpRaw, t, portSize)) return ret;
                            tmpRaw2 = new byte[portSize];
                            System.Array.Copy(tmpRaw, t, tmpRaw2, 0, portSize);
                            fileInputPortA[i] = (DataStruct.tag_port)TConvert.BytesToStuct(tmpRaw2, typeof(DataStruct.tag_port));
                            t += portSize;
                        }
                    }
                    if (Fhdr.inputPortDante > 0)
                    {
                        fileInputPortD = new DataStruct.tag_port[Fhdr.inputPortDante];
                        int portSize = Marshal.SizeOf(typeof(DataStruct.tag_port));
                        for (int i = 0; i < Fhdr.inputPortDante; i++)
                        {
                            if (!HasBytes(tmpRaw, t, portSize)) return ret;
                            tmpRaw2 = new byte[portSize];
                            System.Array.Copy(tmpRaw, t, tmpRaw2, 0, portSize);
                            fileInputPortD[i] = (DataStruct.tag_port)TConvert.BytesToStuct(tmpRaw2, typeof(DataStruct.tag_port));
                            t += portSize;
                        }
                    }
                    if (Fhdr.outputPortAnalog > 0)
                    {
                        fileOutputPortA = new DataStruct.tag_port[Fhdr.outputPortAnalog];
                        int portSize = Marshal.SizeOf(typeof(DataStruct.tag_port));
                        for (int i = 0; i < Fhdr.outputPortAnalog; i++)
                        {
                            if (!HasBytes(tmpRaw, t, portSize)) return ret;
                            tmpRaw2 = new byte[portSize];
                            System.Array.Copy(tmpRaw, t, tmpRaw2, 0, portSize);
                            fileOutputPortA[i] = (DataStruct.tag_port)TConvert.BytesToStuct(tmpRaw2, typeof(DataStruct.tag_port));
                            t += portSize;
                        }
                    }
                    if (Fhdr.outputPortDante > 0)
                    {
                        fileOutputPortD = new DataStruct.tag_port[Fhdr.outputPortDante];
                        int portSize = Marshal.SizeOf(typeof(DataStruct.tag_port));
                        for (int i = 0; i < Fhdr.outputPortDante; i++)
                        {
                            if (!HasBytes(tmpRaw, t, portSize)) return ret;
                            tmpRaw2 = new byte[portSize];
                            System.Array.Copy(tmpRaw, t, tmpRaw2, 0, portSize);
                            fileOutputPortD[i] = (DataStruct.tag_port)TConvert.BytesToStuct(tmpRaw2, typeof(DataStruct.tag_port));
                            t += portSize;
                        }
                    }
                    // Limiter blocks, one per output channel, are read only from version-3 files
                    // whose header marks the tested limiter format.
                    if (Fhdr.fileVersion > 2)
                    {
                        if (Fhdr.RMSlimiter == LimiterFormat.ADAU1452_LIMIT)
                        {
                            int dynSize = Marshal.SizeOf(typeof(SyvoRio.lib.DataStruct.tag_dynamic_exp));
                            Dynamic_RMS = new SyvoRio.lib.DataStruct.tag_dynamic_exp[outputNum];
                            for (int i = 0; i < outputNum; i++)
                            {
                                if (!HasBytes(tmpRaw, t, dynSize)) return ret;
                                tmpRaw2 = new byte[dynSize];
                                System.Array.Copy(tmpRaw, t, tmpRaw2, 0, dynSize);
                                Dynamic_RMS[i] = (SyvoRio.lib.DataStruct.tag_dynamic_exp)TConvert.BytesToStuct(tmpRaw2, typeof(SyvoRio.lib.DataStruct.tag_dynamic_exp));
                                t += dynSize;
                            }
                        }
                        if (Fhdr.Peaklimiter == LimiterFormat.ADAU1452_LIMIT)
                        {
                            int dynSize = Marshal.SizeOf(typeof(SyvoRio.lib.DataStruct.tag_dynamic_exp));
                            Dynamic_Peak = new SyvoRio.lib.DataStruct.tag_dynamic_exp[outputNum];
                            for (int i = 0; i < outputNum; i++)
                            {
                                if (!HasBytes(tmpRaw, t, dynSize)) return ret;
                                tmpRaw2 = new byte[dynSize];
                                System.Array.Copy(tmpRaw, t, tmpRaw2, 0, dynSize);
                                Dynamic_Peak[i] = (SyvoRio.lib.DataStruct.tag_dynamic_exp)TConvert.BytesToStuct(tmpRaw2, typeof(SyvoRio.lib.DataStruct.tag_dynamic_exp));
                                t += dynSize;
                            }
                        }
                    }
                }
            }
            else
            {
                // The raw path requires the decompressed data to be exactly one marshalled
                // tag_Device. Any other size returns Fail.
                if (tgdevSize != tmpRaw.Length) return ret;
                tag_Device gotData = new tag_Device();
                gotData = (tag_Device)TConvert.BytesToStuct(tmpRaw, typeof(tag_Device));
                // For the DeviceTYPE tested here, the channel counts come from DstackModel for the
                // stored sub-model. Other types use the stored model's DSP channel counts.
                if (gotData.ModelData.DeviceTYPE == SyvoRio.lib.kStruct.Device_TYPE.BLUE_ART)
                {
                    byte modelNUM = gotData.DeviceDetail.SubModel;
                    SyvoRio.lib.kStruct.DstackModel selectModel = new SyvoRio.lib.kStruct.DstackModel(modelNUM);
                    inputNum = (byte)selectModel.InputPort;
                    outputNum = (byte)selectModel.OutputPort;
                }
                else
                {
                    inputNum = gotData.ModelData.Input_DSP;
                    outputNum = gotData.ModelData.Output_DSP;
                }
                // This check keeps the copy loops below inside the stored InputData and OutputData
                // arrays.
                if (inputNum > gotData.InputData.Length || outputNum > gotData.OutputData.Length) return ret;
                fileInputData = new DataStruct.tag_new_input[inputNum];
                fileOutputData = new DataStruct.tag_new_output[outputNum];

                for (int i = 0; i < inputNum; i++) fileInputData[i] = gotData.InputData[i];
                for (int i = 0; i < outputNum; i++) fileOutputData[i] = gotData.OutputData[i];
            }

            // From here on, limits come from the device being written to, not from the file.
            // Counts read from the file only cap the loops.
            SyvoRio.lib.kStruct.Device_Model targetModel = arrDevice[hdr.DeviceID].ModelData;

            // The device is flagged busy for the whole send sequence. SetWorkSuccess is called
            // only after every send completes.
            arrDevice[hdr.DeviceID].Busy = EbusyType.SceneSave;
            // Devices of this type, other than the ProDevice sub-type, get only input and output
            // channel data. Their port counts come from DstackModel, and FIR, GEQ, port and
            // limiter blocks in the file are ignored.
            if (targetModel.DeviceTYPE == Device_TYPE.BLUE_ART && targetModel.DeviceTYPE_sub != Device_TYPE_sub.ProDevice)
            {
                //Dstack
                byte modelNUM = arrDevice[hdr.DeviceID].DeviceDetail.SubModel;
                DstackModel selectModel = new DstackModel(modelNUM);

                for (int i = 0; i < selectModel.InputPort; i++)
                {
                    if (i >= inputNum) break;
                    await ManageDSP.ImportDeviceInputDataAsync(new tag_module_header(hdr.DeviceID, i, hdr.GroupID, IOside.INPUT), fileInputData[i]);
                }
                for (int i = 0; i < selectModel.OutputPort; i++)
                {
                    if (i >= outputNum) break;
                    await ManageDSP.ImportDeviceOutputDataAsync(new tag_module_header(hdr.DeviceID, i, hdr.GroupID, IOside.OUTPUT), fileOutputData[i]);
                }
            }
            else
            {
                // FIR goes out before channel parameters. The loop stops at the target's Input_DSP
                // or the number of file FIR blocks, whichever is smaller.
                if (targetModel.Input_FIR > 0 && fileInputFIR.Length > 0)
                {
                    for (int i = 0; i < targetModel.Input_DSP; i++)
                    {
                        if (i >= fileInputFIR.Length) break;
                        tag_module_header tmpHdr = new tag_module_header(hdr.DeviceID, i, hdr.GroupID, IOside.INPUT);
                        DataStruct.tag_fir tmpData = new DataStruct.tag_fir(0);

                        // The target's Input_FIR sets how many coefficients are copied from each
                        // file block.
                        for (int j = 0; j < targetModel.Input_FIR; j++)
                        {
                            tmpData.fir_coefs[j] = fileInputFIR[i].fir_coefs[j];
                            tmpData.bypass = (byte)fileInputFIR[i].bypass;
                        }

                        await ManageDSP.TAG_FIR_SEND_Async(tmpHdr, tmpData);
                        ProcBar.INCtab();
                    }
                }
                if (targetModel.Output_FIR > 0 && fileOutputFIR.Length > 0)
                {
                    for (int i = 0; i < targetModel.Output_DSP; i++)
                    {
                        if (i >= fileOutputFIR.Length) break;
                        tag_module_header tmpHdr = new tag_module_header(hdr.DeviceID, i, hdr.GroupID, IOside.OUTPUT);
                        DataStruct.tag_fir tmpData = new DataStruct.tag_fir(0);

                        // Output FIR copies the full length of the tag_fir coefficient buffer, not
                        // Output_FIR values.
                        for (int j = 0; j < tmpData.fir_coefs.Length; j++)
                        {
                            tmpData.fir_coefs[j] = fileOutputFIR[i].fir_coefs[j];
                            tmpData.bypass = (byte)fileOutputFIR[i].bypass;
                        }

                        await ManageDSP.TAG_FIR_SEND_Async(tmpHdr, tmpData);
                        ProcBar.INCtab();
                    }
                }

                // Each channel is awaited before the next one is sent, so the channels reach the
                // device one at a time, in index order, and the progress bar advances once per
                // channel.
                for (int i = 0; i < targetModel.Input_DSP; i++)
                {
                    if (i >= inputNum) break;

                    await ManageDSP.ImportDeviceInputDataAsync(new tag_module_header(hdr.DeviceID, i, hdr.GroupID, IOside.INPUT), fileInputData[i]);
                    ProcBar.INCtab();
                }
                for (int i = 0; i < targetModel.Output_DSP; i++)
                {
                    if (i >= outputNum) break;
                    await ManageDSP.ImportDeviceOutputDataAsync(new tag_module_header(hdr.DeviceID, i, hdr.GroupID, IOside.OUTPUT), fileOutputData[i]);
                    ProcBar.INCtab();
                }
                // GEQ is sent only when the target supports it and the file carried GEQ. A
                // version-1 file leaves fileInputGEQ empty, so this step is skipped.
                if (targetModel.Input_GEQ > 0 && fileInputGEQ.Length > 0)
                {
                    for (int i = 0; i < targetModel.Input_DSP; i++)
                    {
                        if (i >= fileInputGEQ.Length) break;
                        await ManageDSP.TAG_GEQ_SEND_Async(new tag_module_header(hdr.DeviceID, i, hdr.GroupID, IOside.INPUT), fileInputGEQ[i]);
                        ProcBar.INCtab();
                    }
                }
                if (targetModel.Output_GEQ > 0 && fileOutputGEQ.Length > 0)
                {
                    for (int i = 0; i < targetModel.Output_DSP; i++)
                    {
                        if (i >= fileOutputGEQ.Length) break;
                        await ManageDSP.TAG_GEQ_SEND_Async(new tag_module_header(hdr.DeviceID, i, hdr.GroupID, IOside.OUTPUT), fileOutputGEQ[i]);
                        ProcBar.INCtab();
                    }
                }



                // Ports are sent with side codes INPORT, INDANTE, OUTPORT and OUTDANTE. The loop
                // bound is the smaller of the target's port count and the number of file blocks.
                if (targetModel.input_port_analog > 0 && fileInputPortA.Length > 0)
                {
                    for (int i = 0; i < targetModel.input_port_analog; i++)
                    {
                        if (i >= fileInputPortA.Length) break;
                        await ManageDSP.TAG_PORT_SEND_Async(new tag_module_header(hdr.DeviceID, i, hdr.GroupID, IOside.INPORT), fileInputPortA[i]);
                        ProcBar.INCtab();
                    }
                }
                if (targetModel.input_port_digital > 0 && fileInputPortD.Length > 0)
                {
                    for (int i = 0; i < targetModel.input_port_digital; i++)
                    {
                        if (i >= fileInputPortD.Length) break;
                        await ManageDSP.TAG_PORT_SEND_Async(new tag_module_header(hdr.DeviceID, i, hdr.GroupID, IOside.INDANTE), fileInputPortD[i]);
                        ProcBar.INCtab();
                    }
                }
                if (targetModel.output_port_analog > 0 && fileOutputPortA.Length > 0)
                {
                    for (int i = 0; i < targetModel.output_port_analog; i++)
                    {
                        if (i >= fileOutputPortA.Length) break;
                        await ManageDSP.TAG_PORT_SEND_Async(new tag_module_header(hdr.DeviceID, i, hdr.GroupID, IOside.OUTPORT), fileOutputPortA[i]);
                        ProcBar.INCtab();
                    }
                }
                if (targetModel.output_port_digital > 0 && fileOutputPortD.Length > 0)
                {
                    for (int i = 0; i < targetModel.output_port_digital; i++)
                    {
                        if (i >= fileOutputPortD.Length) break;
                        await ManageDSP.TAG_PORT_SEND_Async(new tag_module_header(hdr.DeviceID, i, hdr.GroupID, IOside.OUTDANTE), fileOutputPortD[i]);
                        ProcBar.INCtab();
                    }
                }
                // Limiter blocks are sent only when both the target model and the file use the
                // tested limiter format.
                if (targetModel.Output_limit_rms == LimiterFormat.ADAU1452_LIMIT && Fhdr.RMSlimiter == LimiterFormat.ADAU1452_LIMIT)
                {
                    for (int i = 0; i < targetModel.Output_DSP; i++)
                    {
                        if (i >= Dynamic_RMS.Length) break;
                        await ManageDSP.TAG_DYNAMIC_EXP_SEND_Async(new tag_module_header(hdr.DeviceID, i, hdr.GroupID, IOside.OUTPUT), Dynamic_RMS[i], LimiterType.RMS);
                        ProcBar.INCtab();
                    }
                }
                if (targetModel.Output_limit_peak == LimiterFormat.ADAU1452_LIMIT && Fhdr.Peaklimiter == LimiterFormat.ADAU1452_LIMIT)
                {
                    for (int i = 0; i < targetModel.Output_DSP; i++)
                    {
                        if (i >= Dynamic_Peak.Length) break;
                        await ManageDSP.TAG_DYNAMIC_EXP_SEND_Async(new tag_module_header(hdr.DeviceID, i, hdr.GroupID, IOside.OUTPUT), Dynamic_Peak[i], LimiterType.PEAK);
                        ProcBar.INCtab();
                    }
                }
            }
            // DeviceAr must have an entry at hdr.DeviceID. Fail paths return before the busy flag
            // is set, so they skip this call.
            DeviceAr[hdr.DeviceID].SetWorkSuccess();
            return kSTATE.Success;
        }

        /// <summary>
        /// Parses the same two input forms as setDeviceData, with the same HasBytes checks, but
        /// stores the blocks into arrDevice, arrDetail and arrFIRdata instead of sending them. It
        /// does not set the busy flag or call SetWorkSuccess. Any parse failure returns with the
        /// arrays untouched, because storing begins only after parsing finishes.
        /// </summary>
        public static void setDeviceDataToArray(kStruct.tag_module_header hdr, byte[] rawData)
        {
            int tgdevSize = Marshal.SizeOf(typeof(kStruct.tag_Device));
            byte[] tmpRaw = TConvert.DataDeCompress(rawData);
            if (rawData.Length < 20) return;
            DeviceFileHeader Fhdr = new DeviceFileHeader(0);
            Fhdr = (DeviceFileHeader)TConvert.BytesToStuct(tmpRaw, typeof(DeviceFileHeader));
            byte inputNum = 0;
            byte outputNum = 0;

            DataStruct.tag_geq[] fileInputGEQ = new DataStruct.tag_geq[0];
            DataStruct.tag_geq[] fileOutputGEQ = new DataStruct.tag_geq[0];
            SyvoRio.lib.kStruct.tag_NEW_fir[] fileInputFIR = new SyvoRio.lib.kStruct.tag_NEW_fir[0];
            SyvoRio.lib.kStruct.tag_NEW_fir[] fileOutputFIR = new SyvoRio.lib.kStruct.tag_NEW_fir[0];
            DataStruct.tag_port[] fileInputPortA = new DataStruct.tag_port[0];
            DataStruct.tag_port[] fileInputPortD = new DataStruct.tag_port[0];
            DataStruct.tag_port[] fileOutputPortA = new DataStruct.tag_port[0];
            DataStruct.tag_port[] fileOutputPortD = new DataStruct.tag_port[0];
            SyvoRio.lib.DataStruct.tag_dynamic_exp[] Dynamic_RMS = new SyvoRio.lib.DataStruct.tag_dynamic_exp[0];
            SyvoRio.lib.DataStruct.tag_dynamic_exp[] Dynamic_Peak = new SyvoRio.lib.DataStruct.tag_dynamic_exp[0];




            DataStruct.tag_new_input[] fileInputData;
            DataStruct.tag_new_output[] fileOutputData;

            byte[] tmpRaw2;
            if (Fhdr.Hint == 0x4D4D)
            {
                if (Fhdr.fileType != DataFileType.DEVICE_PRESET_DATA) return;

                inputNum = Fhdr.inputNUM;
                outputNum = Fhdr.outputNUM;

                if (!HasBytes(tmpRaw, Fhdr.tagFhdrSize, Fhdr.tag_devSize)) return;
                tmpRaw2 = new byte[Fhdr.tag_devSize];
                System.Array.Copy(tmpRaw, Fhdr.tagFhdrSize, tmpRaw2, 0, Fhdr.tag_devSize);
                tag_dev tagData_dev = (tag_dev)TConvert.BytesToStuct(tmpRaw2, typeof(tag_dev));
                fileInputData = new DataStruct.tag_new_input[inputNum];
                fileOutputData = new DataStruct.tag_new_output[outputNum];

                // Same cursor rules as setDeviceData: start past the header and the detail block,
                // step by the stored sizes, and read blocks in writer order.
                int t = Fhdr.tagFhdrSize + Fhdr.tag_devSize;
                for (int i = 0; i < inputNum; i++)
                {
                    if (!HasBytes(tmpRaw, t, Fhdr.tag_inputSize)) return;
                    tmpRaw2 = new byte[Fhdr.tag_inputSize];
                    System.Array.Copy(tmpRaw, t, tmpRaw2, 0, Fhdr.tag_inputSize);
                    fileInputData[i] = (tag_new_input)TConvert.BytesToStuct(tmpRaw2, typeof(tag_new_input));
                    t += Fhdr.tag_inputSize;
                }
                for (int i = 0; i < outputNum; i++)
                {
                    if (!HasBytes(tmpRaw, t, Fhdr.tag_outputSize)) return;
                    tmpRaw2 = new byte[Fhdr.tag_outputSize];
                    System.Array.Copy(tmpRaw, t, tmpRaw2, 0, Fhdr.tag_outputSize);
                    fileOutputData[i] = (tag_new_output)TConvert.BytesToStuct(tmpRaw2, typeof(tag_new_output));
                    t += Fhdr.tag_outputSize;
                }

                // The version gates match setDeviceData: GEQ, FIR and ports above version 1, and
                // limiters above version 2.
                if (Fhdr.fileVersion > 1)
                {
                    if (Fhdr.inputGEQ > 0)
                    {
                        fileInputGEQ = new DataStruct.tag_geq[inputNum];
                        int geqSize = Marshal.SizeOf(typeof(DataStruct.tag_geq));
                        for (int i = 0; i < inputNum; i++)
                        {
                            if (!HasBytes(tmpRaw, t, geqSize)) return;
                            tmpRaw2 = new byte[geqSize];
                            System.Array.Copy(tmpRaw, t, tmpRaw2, 0, geqSize);
                            fileInputGEQ[i] = (DataStruct.tag_geq)TConvert.BytesToStuct(tmpRaw2, typeof(DataStruct.tag_geq));
                            t += geqSize;
                        }
                    }
                    if (Fhdr.outputGEQ > 0)
                    {
                        fileOutputGEQ = new DataStruct.tag_geq[outputNum];
                        int geqSize = Marshal.SizeOf(typeof(DataStruct.tag_geq));
                        for (int i = 0; i < outputNum; i++)
                        {
                            if (!HasBytes(tmpRaw, t, geqSize)) return;
                            tmpRaw2 = new byte[geqSize];
                            System.Array.Copy(tmpRaw, t, tmpRaw2, 0, geqSize);
                            fileOutputGEQ[i] = (DataStruct.tag_geq)TConvert.BytesToStuct(tmpRaw2, typeof(DataStruct.tag_geq));
                            t += geqSize;
                        }
                    }
                    if (Fhdr.inputFIR > 0)
                    {

                        fileInputFIR = new SyvoRio.lib.kStruct.tag_NEW_fir[inputNum];
                        int firSize = Marshal.SizeOf(typeof(SyvoRio.lib.kStruct.tag_NEW_fir));
                        for (int i = 0; i < inputNum; i++)
                        {
                            if (!HasBytes(tmpRaw, t, firSize)) return;
                            tmpRaw2 = new byte[firSize];
                            System.Array.Copy(tmpRaw, t, tmpRaw2, 0, firSize);
                            fileInputFIR[i] = (SyvoRio.lib.kStruct.tag_NEW_fir)TConvert.BytesToStuct(tmpRaw2, typeof(SyvoRio.lib.kStruct.tag_NEW_fir));
                            t += firSize;
                        }
                    }
                    if (Fhdr.outputFIR > 0)
                    {

                        fileOutputFIR = new SyvoRio.lib.kStruct.tag_NEW_fir[outputNum];
                        int firSize = Marshal.SizeOf(typeof(SyvoRio.lib.kStruct.tag_NEW_fir));
                        for (int i = 0; i < outputNum; i++)
                        {
                            if (!HasBytes(tmpRaw, t, firSize)) return;
                            tmpRaw2 = new byte[firSize];
                            System.Array.Copy(tmpRaw, t, tmpRaw2, 0, firSize);
                            fileOutputFIR[i] = (SyvoRio.lib.kStruct.tag_NEW_fir)TConvert.BytesToStuct(tmpRaw2, typeof(SyvoRio.lib.kStruct.tag_NEW_fir));
                            t += firSize;
                        }
                    }
                    if (Fhdr.inputPortAnalog > 0)
                    {
                        fileInputPortA = new DataStruct.tag_port[Fhdr.inputPortAnalog];
                        int portSize = Marshal.SizeOf(typeof(DataStruct.tag_port));
                        for (int i = 0; i < Fhdr.inputPortAnalog; i++)
                        {
                            if (!HasBytes(tmpRaw, t, portSize)) return;
                            tmpRaw2 = new byte[portSize];
                            System.Array.Copy(tmpRaw, t, tmpRaw2, 0, portSize);
                            fileInputPortA[i] = (DataStruct.tag_port)TConvert.BytesToStuct(tmpRaw2, typeof(DataStruct.tag_port));
                            t += portSize;
                        }
                    }
                    if (Fhdr.inputPortDante > 0)
                    {
                        fileInputPortD = new DataStruct.tag_port[Fhdr.inputPortDante];
                        int portSize = Marshal.SizeOf(typeof(DataStruct.tag_port));
                        for (int i = 0; i < Fhdr.inputPortDante; i++)
                        {
                            if (!HasBytes(tmpRaw, t, portSize)) return;
                            tmpRaw2 = new byte[portSize];
                            System.Array.Copy(tmpRaw, t, tmpRaw2, 0, portSize);
                            fileInputPortD[i] = (DataStruct.tag_port)TConvert.BytesToStuct(tmpRaw2, typeof(DataStruct.tag_port));
                            t += portSize;
                        }
                    }
                    if (Fhdr.outputPortAnalog > 0)
                    {
                        fileOutputPortA = new DataStruct.tag_port[Fhdr.outputPortAnalog];
                        int portSize = Marshal.SizeOf(typeof(DataStruct.tag_port));
                        for (int i = 0; i < Fhdr.outputPortAnalog; i++)
                        {
                            if (!HasBytes(tmpRaw, t, portSize)) return;
                            tmpRaw2 = new byte[portSize];
                            System.Array.Copy(tmpRaw, t, tmpRaw2, 0, portSize);
                            fileOutputPortA[i] = (DataStruct.tag_port)TConvert.BytesToStuct(tmpRaw2, typeof(DataStruct.tag_port));
                            t += portSize;
                        }
                    }
                    if (Fhdr.outputPortDante > 0)
                    {
                        fileOutputPortD = new DataStruct.tag_port[Fhdr.outputPortDante];
                        int portSize = Marshal.SizeOf(typeof(DataStruct.tag_port));
                        for (int i = 0; i < Fhdr.outputPortDante; i++)
                        {
                            if (!HasBytes(tmpRaw, t, portSize)) return;
                            tmpRaw2 = new byte[portSize];
                            System.Array.Copy(tmpRaw, t, tmpRaw2, 0, portSize);
                            fileOutputPortD[i] = (DataStruct.tag_port)TConvert.BytesToStuct(tmpRaw2, typeof(DataStruct.tag_port));
                            t += portSize;
                        }
                    }
                    if (Fhdr.fileVersion > 2)
                    {
                        if (Fhdr.RMSlimiter == LimiterFormat.ADAU1452_LIMIT)
                        {
                            int dynSize = Marshal.SizeOf(typeof(SyvoRio.lib.DataStruct.tag_dynamic_exp));
                            Dynamic_RMS = new SyvoRio.lib.DataStruct.tag_dynamic_exp[outputNum];
                            for (int i = 0; i < outputNum; i++)
                            {
                                if (!HasBytes(tmpRaw, t, dynSize)) return;
                                tmpRaw2 = new byte[dynSize];
                                System.Array.Copy(tmpRaw, t, tmpRaw2, 0, dynSize);
                                Dynamic_RMS[i] = (SyvoRio.lib.DataStruct.tag_dynamic_exp)TConvert.BytesToStuct(tmpRaw2, typeof(SyvoRio.lib.DataStruct.tag_dynamic_exp));
                                t += dynSize;
                            }
                        }
                        if (Fhdr.Peaklimiter == LimiterFormat.ADAU1452_LIMIT)
                        {
                            int dynSize = Marshal.SizeOf(typeof(SyvoRio.lib.DataStruct.tag_dynamic_exp));
                            Dynamic_Peak = new SyvoRio.lib.DataStruct.tag_dynamic_exp[outputNum];
                            for (int i = 0; i < outputNum; i++)
                            {
                                if (!HasBytes(tmpRaw, t, dynSize)) return;
                                tmpRaw2 = new byte[dynSize];
                                System.Array.Copy(tmpRaw, t, tmpRaw2, 0, dynSize);
                                Dynamic_Peak[i] = (SyvoRio.lib.DataStruct.tag_dynamic_exp)TConvert.BytesToStuct(tmpRaw2, typeof(SyvoRio.lib.DataStruct.tag_dynamic_exp));
                                t += dynSize;
                            }
                        }
                    }
                }
            }

            else
            {
                // The raw image must be exactly one marshalled tag_Device. Here the ProDevice
                // sub-type is also tested before the counts are taken from DstackModel.
                if (tgdevSize != tmpRaw.Length) return;
                tag_Device gotData = new tag_Device();
                gotData = (tag_Device)TConvert.BytesToStuct(tmpRaw, typeof(tag_Device));
                if (gotData.ModelData.DeviceTYPE == SyvoRio.lib.kStruct.Device_TYPE.BLUE_ART && gotData.ModelData.DeviceTYPE_sub != Device_TYPE_sub.ProDevice)
                {
                    byte modelNUM = gotData.DeviceDetail.SubModel;
                    SyvoRio.lib.kStruct.DstackModel selectModel = new SyvoRio.lib.kStruct.DstackModel(modelNUM);
                    inputNum = (byte)selectModel.InputPort;
                    outputNum = (byte)selectModel.OutputPort;
                }
                else
                {
                    inputNum = gotData.ModelData.Input_DSP;
                    outputNum = gotData.ModelData.Output_DSP;
                }
                if (inputNum > gotData.InputData.Length || outputNum > gotData.OutputData.Length) return;
                fileInputData = new DataStruct.tag_new_input[inputNum];
                fileOutputData = new DataStruct.tag_new_output[outputNum];

                for (int i = 0; i < inputNum; i++) fileInputData[i] = gotData.InputData[i];
                for (int i = 0; i < outputNum; i++) fileOutputData[i] = gotData.OutputData[i];
            }

            // Target limits come from the stored record at hdr.DeviceID, so the arrays there must
            // already be sized for that model.
            SyvoRio.lib.kStruct.Device_Model targetModel = arrDevice[hdr.DeviceID].ModelData;

            // For this device type, only input and output channel data are stored, capped by the
            // smaller of the DstackModel port counts and the file counts.
            if (targetModel.DeviceTYPE == Device_TYPE.BLUE_ART && targetModel.DeviceTYPE_sub != Device_TYPE_sub.ProDevice)
            {
                //Dstack
                byte modelNUM = arrDevice[hdr.DeviceID].DeviceDetail.SubModel;
                DstackModel selectModel = new DstackModel(modelNUM);

                for (int i = 0; i < selectModel.InputPort; i++)
                {
                    if (i >= inputNum) break;
                    arrDevice[hdr.DeviceID].InputData[i] = fileInputData[i];
                }
                for (int i = 0; i < selectModel.OutputPort; i++)
                {
                    if (i >= outputNum) break;
                    arrDevice[hdr.DeviceID].OutputData[i] = fileOutputData[i];
                }
            }
            else
            {
                if (targetModel.Input_FIR > 0 && fileInputFIR.Length > 0)
                {
                    for (int i = 0; i < targetModel.Input_DSP; i++)
                    {
                        if (i >= fileInputFIR.Length) break;
                        // Whole FIR structs are stored, so every coefficient the file carried
                        // replaces the stored buffer for that channel.
                        arrFIRdata[hdr.DeviceID].InputFIRdata[i] = fileInputFIR[i];
                        ProcBar.INCtab();
                    }
                }
                if (targetModel.Output_FIR > 0 && fileOutputFIR.Length > 0)
                {
                    for (int i = 0; i < targetModel.Output_DSP; i++)
                    {
                        if (i >= fileOutputFIR.Length) break;
                        arrFIRdata[hdr.DeviceID].OutputFIRdata[i] = fileOutputFIR[i];
                        ProcBar.INCtab();
                    }
                }

                // The progress bar is advanced once per stored item, mirroring the sends in
                // setDeviceData.
                for (int i = 0; i < targetModel.Input_DSP; i++)
                {
                    if (i >= inputNum) break;

                    arrDevice[hdr.DeviceID].InputData[i] = fileInputData[i];
                    ProcBar.INCtab();
                }
                for (int i = 0; i < targetModel.Output_DSP; i++)
                {
                    if (i >= outputNum) break;
                    arrDevice[hdr.DeviceID].OutputData[i] = fileOutputData[i];
                    ProcBar.INCtab();
                }
                if (targetModel.Input_GEQ > 0 && fileInputGEQ.Length > 0)
                {
                    for (int i = 0; i < targetModel.Input_DSP; i++)
                    {
                        if (i >= fileInputGEQ.Length) break;
                        arrDetail[hdr.DeviceID].Input_GEQ[i] = fileInputGEQ[i];
                        ProcBar.INCtab();
                    }
                }
                if (targetModel.Output_GEQ > 0 && fileOutputGEQ.Length > 0)
                {
                    for (int i = 0; i < targetModel.Output_DSP; i++)
                    {
                        if (i >= fileOutputGEQ.Length) break;
                        arrDetail[hdr.DeviceID].Output_GEQ[i] = fileOutputGEQ[i];
                        ProcBar.INCtab();
                    }
                }



                if (targetModel.input_port_analog > 0 && fileInputPortA.Length > 0)
                {
                    for (int i = 0; i < targetModel.input_port_analog; i++)
                    {
                        if (i >= fileInputPortA.Length) break;
                        arrDetail[hdr.DeviceID].PortInputAnalog[i] = fileInputPortA[i];
                        ProcBar.INCtab();
                    }
                }
                if (targetModel.input_port_digital > 0 && fileInputPortD.Length > 0)
                {
                    for (int i = 0; i < targetModel.input_port_digital; i++)
                    {
                        if (i >= fileInputPortD.Length) break;
                        arrDetail[hdr.DeviceID].PortInputDigital[i] = fileInputPortD[i];
                        ProcBar.INCtab();
                    }
                }
                if (targetModel.output_port_analog > 0 && fileOutputPortA.Length > 0)
                {
                    for (int i = 0; i < targetModel.output_port_analog; i++)
                    {
                        if (i >= fileOutputPortA.Length) break;
                        arrDetail[hdr.DeviceID].PortOutputAnalog[i] = fileOutputPortA[i];
                        ProcBar.INCtab();
                    }
                }
                if (targetModel.output_port_digital > 0 && fileOutputPortD.Length > 0)
                {
                    for (int i = 0; i < targetModel.output_port_digital; i++)
                    {
                        if (i >= fileOutputPortD.Length) break;
                        arrDetail[hdr.DeviceID].PortOutputDigital[i] = fileOutputPortD[i];
                        ProcBar.INCtab();
                    }
                }
                // Limiter data is stored only when both the target and the file use the tested
                // limiter format.
                if (targetModel.Output_limit_rms == LimiterFormat.ADAU1452_LIMIT && Fhdr.RMSlimiter == LimiterFormat.ADAU1452_LIMIT)
                {
                    for (int i = 0; i < targetModel.Output_DSP; i++)
                    {
                        if (i >= Dynamic_RMS.Length) break;
                        arrDetail[hdr.DeviceID].Output_Dynamic_RMS[i] = Dynamic_RMS[i];
                        ProcBar.INCtab();
                    }
                }
                if (targetModel.Output_limit_peak == LimiterFormat.ADAU1452_LIMIT && Fhdr.Peaklimiter == LimiterFormat.ADAU1452_LIMIT)
                {
                    for (int i = 0; i < targetModel.Output_DSP; i++)
                    {
                        if (i >= Dynamic_Peak.Length) break;
                        arrDetail[hdr.DeviceID].Output_Dynamic_Peak[i] = Dynamic_Peak[i];
                        ProcBar.INCtab();
                    }
                }
            }
        }


        /// <summary>
        /// Copies a device's Parameter block into the send structure field by field, after
        /// SetSigGen. For one DeviceTYPE, it then overwrites each output's crossover, EQ, delay,
        /// gain and limiters with the live per-output values. The trailing numbers on the lines
        /// below give each array's usual element count.
        /// </summary>
        public static DataStruct.tag_parameters_send ParameterSend(kStruct.tag_Device tag_arrDevice)
        {
            DataStruct.tag_parameters_send rawParam = new DataStruct.tag_parameters_send(1);
            rawParam.SetSigGen();
            rawParam.magic = tag_arrDevice.Parameter.magic;
            rawParam.input = tag_arrDevice.Parameter.input;                  // 4
            rawParam.in_delay = tag_arrDevice.Parameter.in_delay;            // 4
            rawParam.in_eq = tag_arrDevice.Parameter.in_eq;

            rawParam.matrix = tag_arrDevice.Parameter.matrix;                // 16

            rawParam.outxover = tag_arrDevice.Parameter.outxover;            // 4
            rawParam.out_eq = tag_arrDevice.Parameter.out_eq;
            rawParam.out_delay = tag_arrDevice.Parameter.out_delay;          // 4
            rawParam.rms_limit = tag_arrDevice.Parameter.rms_limit;          // 4
            rawParam.peak_limit = tag_arrDevice.Parameter.peak_limit;        // 4

            // Exactly 15 preset-name elements are copied. Array.Copy throws ArgumentException if
            // either array is shorter.
            Array.Copy(tag_arrDevice.Parameter.preset_name, rawParam.preset_name, 15);
            rawParam.output = tag_arrDevice.Parameter.output;                // 4
            rawParam.digitalFilter = tag_arrDevice.Parameter.digitalFilter;
            rawParam.out_eq_pre = tag_arrDevice.Parameter.out_eq_pre;
            rawParam.audio_mode = tag_arrDevice.Parameter.volume_mode;
            rawParam.sys_mute = tag_arrDevice.Parameter.sys_mute;
            rawParam.GroupID = tag_arrDevice.Parameter.GroupID;

            // Only for this DeviceTYPE, the first Output_DSP entries are replaced from OutputData.
            // The rest keep their Parameter values.
            if (tag_arrDevice.ModelData.DeviceTYPE == kStruct.Device_TYPE.DSPICO_AMP)
            {
                int syaPort = tag_arrDevice.ModelData.Output_DSP;
                for (int b = 0; b < syaPort; b++)
                {
                    rawParam.outxover[b] = tag_arrDevice.OutputData[b].XOVER;
                    rawParam.out_eq[b] = tag_arrDevice.OutputData[b].EQ;
                    rawParam.out_delay[b] = tag_arrDevice.OutputData[b].Delay;
                    rawParam.output[b].gain = tag_arrDevice.OutputData[b].Gain;
                    rawParam.rms_limit[b] = tag_arrDevice.OutputData[b].rms_limit;
                    rawParam.peak_limit[b] = tag_arrDevice.OutputData[b].peak_limit;
                }
            }

            return (rawParam);
        }

        /// <summary>
        /// Builds the send structure from the live per-channel records of a group or a device,
        /// chosen by GroupID. The model's Input_DSP and Output_DSP bound the loops, so the send
        /// arrays must hold at least that many channels.
        /// </summary>
        public static DataStruct.tag_parameters_send NewParameterSend(kStruct.tag_module_header hdr)
        {
            DataStruct.tag_parameters_send rawParam = new DataStruct.tag_parameters_send(1);
            int inpNum;
            int outNum;
            if (hdr.GroupID > 0)
            {
                inpNum = ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Input_DSP;
                outNum = ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Output_DSP;
                for (int j = 0; j < inpNum; j++)
                {
                    rawParam.input[j].name = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[j].name;
                    rawParam.input[j].input_select = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[j].input_select;
                    rawParam.input[j].gain = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[j].gain;
                    rawParam.input[j].LinkGroup = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[j].Link;
                    rawParam.input[j].mute = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[j].Mute;
                    rawParam.input[j].pol = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[j].pol;

                    rawParam.in_delay[j] = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[j].Delay;
                    rawParam.in_eq[j] = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[j].EQ;
                }
                for (int k = 0; k < outNum; k++)
                {
                    rawParam.output[k].name = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[k].name;
                    rawParam.output[k].mute = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[k].Mute;
                    rawParam.output[k].pol = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[k].pol;
                    rawParam.output[k].gain = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[k].Gain;
                    rawParam.output[k].LinkGroup = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[k].Link;
                    // The first 16 matrix bytes are copied inside the output loop. Every pass
                    // writes the same values, and a model with no outputs copies none.
                    for (int j = 0; j < 16; j++)
                    {
                        rawParam.matrix[j] = ManageGroup.arrGroupDevice[hdr.GroupID].Matrix[j];
                    }
                    rawParam.outxover[k] = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[k].XOVER;
                    rawParam.out_eq[k] = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[k].EQ;
                    rawParam.out_delay[k] = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[k].Delay;
                    rawParam.rms_limit[k] = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[k].rms_limit;
                    rawParam.peak_limit[k] = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[k].peak_limit;
                    rawParam.out_eq_pre[k] = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[k].EQH;

                    if (ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Output_FIR > 0)
                    {
                        // Exactly Output_FIR coefficients are copied into each output's send
                        // buffer, and the FIR bypass comes from the channel record.
                        System.Array.Copy(ManageGroup.arrFIRgroupData[hdr.GroupID].OutputFIRdata[k].fir_coefs, rawParam.out_fir[k].fir_coefs, ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Output_FIR);
                        rawParam.out_fir[k].bypass = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[k].FirBypass;
                    }
                }
                rawParam.digitalFilter = ManageGroup.arrGroupDevice[hdr.GroupID].Parameter.digitalFilter;
                rawParam.audio_mode = ManageGroup.arrGroupDevice[hdr.GroupID].Parameter.volume_mode;
                rawParam.sys_mute = ManageGroup.arrGroupDevice[hdr.GroupID].Parameter.sys_mute;
                // GroupID is narrowed to a byte. A value above 255 keeps only its low 8 bits.
                rawParam.GroupID = (byte)hdr.GroupID;
            }
            else
            {
                inpNum = arrDevice[hdr.DeviceID].ModelData.Input_DSP;
                outNum = arrDevice[hdr.DeviceID].ModelData.Output_DSP;
                for (int j = 0; j < inpNum; j++)
                {
                    rawParam.input[j].name = arrDevice[hdr.DeviceID].InputData[j].name;
                    rawParam.input[j].input_select = arrDevice[hdr.DeviceID].InputData[j].input_select;
                    rawParam.input[j].gain = arrDevice[hdr.DeviceID].InputData[j].gain;
                    rawParam.input[j].LinkGroup = arrDevice[hdr.DeviceID].InputData[j].Link;
                    rawParam.input[j].mute = arrDevice[hdr.DeviceID].InputData[j].Mute;
                    rawParam.input[j].pol = arrDevice[hdr.DeviceID].InputData[j].pol;

                    rawParam.in_delay[j] = arrDevice[hdr.DeviceID].InputData[j].Delay;
                    rawParam.in_eq[j] = arrDevice[hdr.DeviceID].InputData[j].EQ;
                }
                for (int k = 0; k < outNum; k++)
                {
                    rawParam.output[k].name = arrDevice[hdr.DeviceID].OutputData[k].name;
                    rawParam.output[k].mute = arrDevice[hdr.DeviceID].OutputData[k].Mute;
                    rawParam.output[k].pol = arrDevice[hdr.DeviceID].OutputData[k].pol;
                    rawParam.output[k].gain = arrDevice[hdr.DeviceID].OutputData[k].Gain;
                    rawParam.output[k].LinkGroup = arrDevice[hdr.DeviceID].OutputData[k].Link;
                    for (int j = 0; j < 16; j++)
                    {
                        rawParam.matrix[j] = arrDevice[hdr.DeviceID].Matrix[j];
                    }
                    rawParam.outxover[k] = arrDevice[hdr.DeviceID].OutputData[k].XOVER;
                    rawParam.out_eq[k] = arrDevice[hdr.DeviceID].OutputData[k].EQ;
                    rawParam.out_delay[k] = arrDevice[hdr.DeviceID].OutputData[k].Delay;
                    rawParam.rms_limit[k] = arrDevice[hdr.DeviceID].OutputData[k].rms_limit;
                    rawParam.peak_limit[k] = arrDevice[hdr.DeviceID].OutputData[k].peak_limit;
                    rawParam.out_eq_pre[k] = arrDevice[hdr.DeviceID].OutputData[k].EQH;

                    if (arrDevice[hdr.DeviceID].ModelData.Output_FIR > 0)
                    {
                        System.Array.Copy(arrFIRdata[hdr.DeviceID].OutputFIRdata[k].fir_coefs, rawParam.out_fir[k].fir_coefs, arrDevice[hdr.DeviceID].ModelData.Output_FIR);
                        rawParam.out_fir[k].bypass = arrDevice[hdr.DeviceID].OutputData[k].FirBypass;
                    }
                }
                rawParam.digitalFilter = arrDevice[hdr.DeviceID].Parameter.digitalFilter;
                rawParam.audio_mode = arrDevice[hdr.DeviceID].Parameter.volume_mode;
                rawParam.sys_mute = (kMUTE)arrDevice[hdr.DeviceID].Parameter.sys_mute;
                rawParam.GroupID = (byte)arrDevice[hdr.DeviceID].Parameter.GroupID;
                // The preset name comes from the device's PresetName entry at the shared
                // preset_num. The group branch leaves preset_name as the constructor set it.
                rawParam.preset_name = arrDevice[hdr.DeviceID].PresetName[preset_num].charName;
            }
            return (rawParam);
        }

        /// <summary>
        /// Writes selected fields from imported arrays into the group or device record, then queues
        /// a scene send for hdr. Inputs take Link, gain, Delay, pol and EQ, while names, mute and
        /// input_select stay as they were. Outputs take routing, filtering, gain, polarity,
        /// limiters and FIR bypass, plus the whole FIR struct.
        /// </summary>
        public static void putDatatoArray(tag_module_header hdr, DataStruct.tag_new_input[] inData, DataStruct.tag_new_output[] outData, byte[] Mtx, SyvoRio.lib.kStruct.tag_NEW_fir[] firData)
        {
            // The loop bounds come from GETmodelData(hdr), so inData, outData and firData must
            // have at least that model's channel counts.
            Device_Model myModel = GETmodelData(hdr);

            if (hdr.GroupID > 0)
            {
                for (int i = 0; i < myModel.Input_DSP; i++)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[i].Link = inData[i].Link;
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[i].gain = inData[i].gain;
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[i].Delay = inData[i].Delay;
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[i].pol = inData[i].pol;
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[i].EQ = inData[i].EQ;
                }
                for (int i = 0; i < myModel.Output_DSP; i++)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[i].Link = outData[i].Link;
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[i].XOVER = outData[i].XOVER;
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[i].EQ = outData[i].EQ;
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[i].Delay = outData[i].Delay;
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[i].Gain = outData[i].Gain;
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[i].pol = outData[i].pol;
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[i].peak_limit = outData[i].peak_limit;
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[i].rms_limit = outData[i].rms_limit;
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[i].FirBypass = outData[i].FirBypass;
                    ManageGroup.arrFIRgroupData[hdr.GroupID].OutputFIRdata[i] = firData[i];
                }
                // Exactly 16 matrix bytes are copied. Mtx and the target Matrix must both be at
                // least that long.
                System.Array.Copy(Mtx, ManageGroup.arrGroupDevice[hdr.GroupID].Matrix, 16);
            }
            else
            {
                for (int i = 0; i < myModel.Input_DSP; i++)
                {
                    arrDevice[hdr.DeviceID].InputData[i].Link = inData[i].Link;
                    arrDevice[hdr.DeviceID].InputData[i].gain = inData[i].gain;
                    arrDevice[hdr.DeviceID].InputData[i].Delay = inData[i].Delay;
                    arrDevice[hdr.DeviceID].InputData[i].pol = inData[i].pol;
                    arrDevice[hdr.DeviceID].InputData[i].EQ = inData[i].EQ;
                }
                for (int i = 0; i < myModel.Output_DSP; i++)
                {
                    arrDevice[hdr.DeviceID].OutputData[i].Link = outData[i].Link;
                    arrDevice[hdr.DeviceID].OutputData[i].XOVER = outData[i].XOVER;
                    arrDevice[hdr.DeviceID].OutputData[i].EQ = outData[i].EQ;
                    arrDevice[hdr.DeviceID].OutputData[i].Delay = outData[i].Delay;
                    arrDevice[hdr.DeviceID].OutputData[i].Gain = outData[i].Gain;
                    arrDevice[hdr.DeviceID].OutputData[i].pol = outData[i].pol;
                    arrDevice[hdr.DeviceID].OutputData[i].peak_limit = outData[i].peak_limit;
                    arrDevice[hdr.DeviceID].OutputData[i].rms_limit = outData[i].rms_limit;
                    arrDevice[hdr.DeviceID].OutputData[i].FirBypass = outData[i].FirBypass;
                    arrFIRdata[hdr.DeviceID].OutputFIRdata[i] = firData[i];
                }
                System.Array.Copy(Mtx, arrDevice[hdr.DeviceID].Matrix, 16);
            }
            // The scene send is queued after every array write, so the queued data reflects the
            // full import.
            ConnDSP.SendSceneDataCue(hdr);
        }

        /// <summary>
        /// Reads a snapshot laid out as module header, inputs, outputs, a 16-byte matrix and an
        /// optional FIR block per output. It applies the snapshot only when the current model ID
        /// equals the ID that SaveParamData stored in the header's chindex. For example, a snapshot
        /// saved from model 5 and loaded onto model 7 changes nothing.
        /// </summary>
        public static bool LoadParamData(tag_module_header hdr, byte[] bufData)
        {
            // Block sizes come from kStruct constants here, while SaveParamData uses
            // Marshal.SizeOf. The two must agree, or every offset after the header shifts.
            int hLen = kStruct.TagModuleHeaderLen;
            int iLen = kStruct.TagNewInputLen;
            int oLen = kStruct.TagNewOutputLen;
            int fLen = kStruct.TagNewFIRLen;
            int mtxLen = 16;
            Device_Model tmpData = GETmodelData(hdr);

            // The embedded header is read from offset 0. Only its chindex is used, and it holds
            // the source model's ID rather than a channel.
            tag_module_header tmpHdr = (tag_module_header)TConvert.BytesToStuct(bufData, 0, typeof(tag_module_header));

            int inpNum = tmpData.Input_DSP;
            int outNum = tmpData.Output_DSP;
            int inLen = inpNum * iLen;
            int outLen = outNum * oLen;
            DataStruct.tag_new_input[] inData = new DataStruct.tag_new_input[inpNum];
            DataStruct.tag_new_output[] outData = new DataStruct.tag_new_output[outNum];
            // One FIR slot per output always exists. When the model has no output FIR, the slots
            // stay default and are still written by putDatatoArray.
            SyvoRio.lib.kStruct.tag_NEW_fir[] firData = new SyvoRio.lib.kStruct.tag_NEW_fir[outNum];

            byte[] mtxData = new byte[mtxLen];

            for (int i = 0; i < inpNum; i++)
            {
                inData[i] = (DataStruct.tag_new_input)TConvert.BytesToStuct(bufData, hLen + i * iLen, typeof(DataStruct.tag_new_input));
            }

            for (int i = 0; i < outNum; i++)
            {
                outData[i] = (DataStruct.tag_new_output)TConvert.BytesToStuct(bufData, hLen + inLen + i * oLen, typeof(DataStruct.tag_new_output));
            }

            // The matrix sits directly after the output blocks, at hLen + inLen + outLen.
            System.Array.Copy(bufData, hLen + inLen + outLen, mtxData, 0, mtxLen);

            if (tmpData.Output_FIR > 0)
            {
                for (int i = 0; i < outNum; i++)
                {
                    firData[i] = (SyvoRio.lib.kStruct.tag_NEW_fir)TConvert.BytesToStuct(bufData, hLen + inLen + outLen + mtxLen + i * fLen, typeof(SyvoRio.lib.kStruct.tag_NEW_fir));
                }
            }

            // Device ID check (to prevent recalling data save, recall action as different device )
            if (tmpData.ID == tmpHdr.chindex)
            {
                putDatatoArray(hdr, inData, outData, mtxData, firData);
            }

            return false;
        }

        /// <summary>
        /// Produces the snapshot that LoadParamData reads: a module header whose chindex carries
        /// the model ID, then input structs, output structs, 16 matrix bytes and one FIR struct per
        /// output. For 2 inputs and 4 outputs the length is hLen + 2·iLen + 4·oLen + 16 + 4·fLen.
        /// The FIR block starts at hLen + 2·iLen + 4·oLen + 16.
        /// </summary>
        public static byte[] SaveParamData(tag_module_header hdr)
        {
            byte[] affiliatedRaw = new byte[0];
            int inpNum = GetInputPort(hdr);
            int outNum = GetOutputPort(hdr);
            int hLen = Marshal.SizeOf<tag_module_header>(hdr);
            int iLen = Marshal.SizeOf(typeof(DataStruct.tag_new_input));
            int oLen = Marshal.SizeOf(typeof(DataStruct.tag_new_output));
            int fLen = Marshal.SizeOf(typeof(SyvoRio.lib.kStruct.tag_NEW_fir));
            int inLen = inpNum * iLen;
            int outLen = outNum * oLen;
            int firLen = outNum * fLen;
            int mtxLen = 16;
            int importLen = hLen + inLen + outLen + mtxLen + firLen;

            affiliatedRaw = new byte[importLen];

            tag_module_header hdrMod;
            hdrMod = new tag_module_header();
            hdrMod.DeviceID = hdr.DeviceID;
            hdrMod.GroupID = hdr.GroupID;
            if (hdr.GroupID > 0)
            {
                // chindex is reused to hold the model ID, and the loader compares it with the
                // target's model before applying anything.
                hdrMod.chindex = ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.ID;
            }
            else
            {
                hdrMod.chindex = arrDevice[hdr.DeviceID].ModelData.ID;
            }

            byte[] tmpHdr = TConvert.StructToBytes(hdrMod);
            byte[] inpData = new byte[inLen];
            byte[] outData = new byte[outLen];
            byte[] mtxData = new byte[mtxLen];
            byte[] firData = new byte[firLen];

            for (int i = 0; i < inpNum; i++)
            {
                byte[] inTmp;
                if (hdr.GroupID > 0)
                {
                    inTmp = TConvert.StructToBytes(ManageGroup.arrGroupDevice[hdr.GroupID].InputData[i]);
                }
                else
                {
                    inTmp = TConvert.StructToBytes(arrDevice[hdr.DeviceID].InputData[i]);
                }

                System.Array.Copy(inTmp, 0, inpData, i * iLen, iLen);
            }
            for (int i = 0; i < outNum; i++)
            {
                byte[] outTmp;
                if (hdr.GroupID > 0)
                {
                    outTmp = TConvert.StructToBytes(ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[i]);
                }
                else
                {
                    outTmp = TConvert.StructToBytes(arrDevice[hdr.DeviceID].OutputData[i]);
                }
                System.Array.Copy(outTmp, 0, outData, i * oLen, oLen);
            }
            if (hdr.GroupID > 0)
            {
                System.Array.Copy(ManageGroup.arrGroupDevice[hdr.GroupID].Matrix, mtxData, mtxLen);
            }
            else
            {
                System.Array.Copy(arrDevice[hdr.DeviceID].Matrix, mtxData, mtxLen);
            }

            System.Array.Copy(tmpHdr, 0, affiliatedRaw, 0, hLen);
            System.Array.Copy(inpData, 0, affiliatedRaw, hLen, inLen);
            System.Array.Copy(outData, 0, affiliatedRaw, hLen + inLen, outLen);
            System.Array.Copy(mtxData, 0, affiliatedRaw, hLen + inLen + outLen, mtxLen);

            // The FIR space is always part of the buffer. It is filled only when GetFIRtabs
            // reports taps for hdr's side, and otherwise stays zero bytes.
            if (GetFIRtabs(hdr) > 0)
            {
                for (int i = 0; i < outNum; i++)
                {
                    byte[] firTmp;
                    if (hdr.GroupID > 0)
                    {
                        firTmp = TConvert.StructToBytes(ManageGroup.arrFIRgroupData[hdr.GroupID].OutputFIRdata[i]);
                    }
                    else
                    {
                        firTmp = TConvert.StructToBytes(arrFIRdata[hdr.DeviceID].OutputFIRdata[i]);
                    }
                    System.Array.Copy(firTmp, 0, firData, i * fLen, fLen);
                }
                System.Array.Copy(firData, 0, affiliatedRaw, hLen + inLen + outLen + mtxLen, firLen);
            }

            return affiliatedRaw;
        }

        /// <summary>
        /// Returns the first index whose EqGain entry is at least val, or the last index when none
        /// is. For a table {-12, -6, 0, 6, 12}, val 1 gives 3, val -6 gives 1, and val 20 gives 4.
        /// The search is linear and expects ascending entries to give the nearest step at or above
        /// val.
        /// </summary>
        public static int GetGainIndex(double val)
        {
            int ret = FFTConstaint.EqGain.Length - 1;
            for (int i = 0; i < FFTConstaint.EqGain.Length; i++)
            {
                if (FFTConstaint.EqGain[i] >= val)
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Same search over QVFactorTable: the first entry at or above val, or the last index when
        /// val exceeds every entry.
        /// </summary>
        public static int GetQindex(double val)
        {
            int ret = FFTConstaint.QVFactorTable.Length - 1;
            for (int i = 0; i < FFTConstaint.QVFactorTable.Length; i++)
            {
                if (FFTConstaint.QVFactorTable[i] >= val)
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }
    }
}
