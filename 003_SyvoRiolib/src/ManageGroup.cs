/*
 * Keeps the table of device groups and moves group settings between that table, the device records
 * in DSPdata, the connected devices and the other PCs. Three arrays hold each group by the same
 * index: arrGroupDevice for the group record, arrFIRgroupData for its FIR data and DSPdata.GroupAr
 * for its GroupDevice object. Slot 0 is the "NO Group" placeholder, and groupCount is the number
 * of slots in use, so every resize must keep all three arrays in step with it. Membership is
 * tracked by MAC string in each group's member table, which always has 255 entries. Groups are
 * written out and read back in two byte layouts: getGroupData, GroupDataPack and NewTypeGroupData
 * use one header plus one block per feature for each group, while SaveGroupData, LoadGroupData and
 * putGroupDatatoArrayNew store whole group structs followed by per-channel FIR records.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib
{
    /// <summary>
    /// All state here is static and shared with DSPdata, ManageDSP, ConnDSP and ConnPC, so a group
    /// ID is valid everywhere only while it indexes all three arrays.
    /// </summary>
    public class ManageGroup
    {
        /// <summary>
        /// Starts with only slot 0, which InitializeGroupData fills. Group IDs are indexes into
        /// this array, and most loops start at 1 so the placeholder is never packed, saved or
        /// pushed to devices.
        /// </summary>
        public static kStruct.tag_Group[] arrGroupDevice = new kStruct.tag_Group[1];
        /// <summary>
        /// FIR data for each group, at the same index as arrGroupDevice. AddNewGroup,
        /// NewTypeGroupData and putGroupDatatoArrayNew resize it together with the group array.
        /// </summary>
        public static kStruct.tag_fir_data[] arrFIRgroupData = new kStruct.tag_fir_data[1];
        /// <summary>
        /// Counts slot 0 as well, so 1 means no real groups. AddNewGroup hands out the current
        /// value as the new ID and then increments it; for example, with groups 1 and 2 present the
        /// value is 3.
        /// </summary>
        public static int groupCount = 1;
        public static int GroupUpdate = 0;

        /// <summary>
        /// Per-group header written at the front of each record by getGroupData and marshalled back
        /// by NewTypeGroupData. The field order and the MarshalAs sizes fix the byte layout, so any
        /// change to them changes the data format and breaks reading of older buffers.
        /// </summary>
        private struct GroupFileHeader
        {
            public Int16 Hint;
            public kStruct.DataFileType fileType;
            public double fileVersion;
            public Byte subVersion;
            public UInt16 DeviceModelID;
            public int totalSize;
            /// <summary>
            /// Struct sizes as the writer saw them. NewTypeGroupData steps through the record by
            /// these stored sizes and rejects a record whose sizes are smaller than the current
            /// structs.
            /// </summary>
            public int tagFhdrSize;
            public int tag_devSize;
            public int tag_inputSize;
            public int tag_outputSize;
            /// <summary>
            /// Channel counts from the group's model. Each per-channel block in the record is this
            /// count times its struct size.
            /// </summary>
            public Byte inputNUM;
            public Byte outputNUM;
            /// <summary>
            /// Copied from the model's GEQ counts. The reader only tests whether they are non-zero
            /// to decide whether to load a block or skip over it.
            /// </summary>
            public Byte inputGEQ;
            public Byte outputGEQ;
            public LimiterFormat InputDynamic;
            public LimiterFormat RMSlimiter;
            public LimiterFormat Peaklimiter;
            public Byte inputFIR;
            public Byte outputFIR;
            public Byte inputPortAnalog;
            public Byte inputPortDante;
            public Byte outputPortAnalog;
            public Byte outputPortDante;
            /// <summary>
            /// Taken from the group's MemberCount and cast to a byte. The member table in the
            /// record always has 255 entries, whatever this value is.
            /// </summary>
            public Byte MemberCount;
            public Byte p8;
            public Byte p9;
            public Byte p10;
            /// <summary>
            /// Fixed-length padding in the layout. The constructor allocates exactly 446 bytes
            /// because a ByValArray field must match its SizeConst when marshalled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 446)]
            public Byte[] Spare;
            /// <summary>
            /// ByValTStr strings occupy a fixed number of characters in the marshalled bytes, so
            /// longer names and details are cut to fit.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string GroupName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string GroupDetail;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string GroupType;


            /// <summary>
            /// The byte argument is not read. Calling this constructor rather than default fills in
            /// the Spare array, the empty strings and the three size fields that getGroupData
            /// relies on.
            /// </summary>
            public GroupFileHeader(byte n)
            {
                Hint = 0x4D5D;
                fileType = kStruct.DataFileType.NON_TYPE;
                fileVersion = 1.0;
                totalSize = 0;
                subVersion = 0;
                DeviceModelID = 0;
                // This is the marshalled size of this struct itself. It is stored so a reader can
                // step past a header of a different length.
                tagFhdrSize = Marshal.SizeOf(typeof(GroupFileHeader));
                // Device
                tag_devSize = Marshal.SizeOf(typeof(DataStruct.tag_dev));
                tag_inputSize = Marshal.SizeOf(typeof(DataStruct.tag_new_input));
                tag_outputSize = Marshal.SizeOf(typeof(DataStruct.tag_new_output));
                // number of channel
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
                InputDynamic = LimiterFormat.NON_LIMIT;
                RMSlimiter = LimiterFormat.NON_LIMIT;
                Peaklimiter = LimiterFormat.NON_LIMIT;
                MemberCount = 0;
                p8 = 0;
                p9 = 0;
                p10 = 0;
                Spare = new byte[446];
                GroupName = "";
                GroupDetail = "";
                GroupType = "";
            }
        }

        /// <summary>
        /// Must run before anything reads arrGroupDevice[0], because the array starts with a
        /// default struct in that slot. It makes slot 0 an active group with no members and default
        /// parameters.
        /// </summary>
        public static void InitializeGroupData()
        {
            arrGroupDevice[0] = new tag_Group(1);
            arrGroupDevice[0].Parameter = new DataStruct.tag_parameters(0);
            arrGroupDevice[0].ID = 0;
            arrGroupDevice[0].Name = "NO Group";
            arrGroupDevice[0].Status = GROUP_STATUS.ACTIVE;
            arrGroupDevice[0].MemberCount = 0;
        }

        /// <summary>
        /// Starts at 1, so the GroupDevice in slot 0 is not reset. Each entry from index 1 on must
        /// already exist, which AddNewGroup, putGroupDatatoArrayNew and NewTypeGroupData arrange.
        /// </summary>
        public static void GroupMemberReset()
        {
            for (int i = 1; i < DSPdata.GroupAr.Length; i++)
            {
                DSPdata.GroupAr[i].GroupMemberReset();
            }
        }

        /// <summary>
        /// Appends one group at index groupCount. It grows all three arrays by one, fills the
        /// record from the model's data and default parameters, creates and initialises its
        /// GroupDevice, increments the count and then sends the new group to the other PCs. For
        /// example, with groupCount 3 the new group gets ID 3 and the count becomes 4.
        /// </summary>
        public static int AddNewGroup(string GroupName,string GroupDetail, string gType,int ModelID)
        {
            int groupID = groupCount;
            Array.Resize<tag_Group>(ref ManageGroup.arrGroupDevice, ManageGroup.groupCount + 1);
            Array.Resize<tag_fir_data>(ref ManageGroup.arrFIRgroupData, ManageGroup.groupCount + 1);
            // GroupAr is resized here as well, so that DSPdata.GroupAr[groupID] exists before the
            // GroupDevice is assigned to it.
            Array.Resize<SyvoRio.lib.GroupDevice>(ref DSPdata.GroupAr, ManageGroup.groupCount + 1);

            kStruct.Device_Model gModel = DSPdata.GETmodelData(ModelID);
            ManageGroup.arrGroupDevice[groupID] = new tag_Group(1);
            ManageGroup.arrGroupDevice[groupID].Parameter = new DataStruct.tag_parameters(0);
            ManageGroup.arrGroupDevice[groupID].ID = groupID;
            ManageGroup.arrGroupDevice[groupID].Name = GroupName;
            ManageGroup.arrGroupDevice[groupID].Detail = GroupDetail;
            ManageGroup.arrGroupDevice[groupID].gType = gType;
            ManageGroup.arrGroupDevice[groupID].Parameter = DSPdata.DefaultParam(ModelID);
            ManageGroup.arrGroupDevice[groupID].ModelData = gModel;
            DSPdata.GroupAr[groupID] = new GroupDevice(groupID, ModelID);
            DSPdata.GroupAr[groupID].CreateGroup();

            // The count is raised only after the new slot is fully built, so loops bounded by
            // groupCount never meet a half-filled group.
            ManageGroup.groupCount++;

            ConnDSP.CtrRES = kStruct.Ctr_Responce.EditGroup;
            // The loop starts at index 1, so PCdata[0] is not sent the new group.
            for (int i = 1; i < ConnPC.PCCount; i++)
            {
                ConnPC.SendGroupDataToPC(ConnPC.PCdata[i].ipString, groupID);
            }
            return groupID;
        }

        /// <summary>
        /// Fills a group's record with defaults sized by the given model. All 255 member slots get
        /// DefaultMAC, the group is set to active with no members, and each DSP input and output
        /// gets a default channel struct. GEQ and dynamics entries are created only when the model
        /// has them, and a fresh FIR record is built. The record's arrays must already be at least
        /// as long as the model's counts.
        /// </summary>
        private static void CreateGroupData(int GroupID, kStruct.Device_Model gModel)
        {
            // mute value
            for (int n = 0; n < 255; n++)
            {
                // Every slot, not only the used ones, is set to DefaultMAC, so string compares
                // against a real MAC never match an unused entry.
                arrGroupDevice[GroupID].MemberData[n].MACstring = kStruct.DefaultMAC;
            }

            ManageGroup.arrGroupDevice[GroupID].Status = GROUP_STATUS.ACTIVE;
            ManageGroup.arrGroupDevice[GroupID].MemberCount = 0;
            ManageGroup.arrGroupDevice[GroupID].sys_mute = 1;
            ManageGroup.arrGroupDevice[GroupID].Parameter.GroupID = (byte)GroupID;
            // Input default parameter
            for (int n = 0; n < gModel.Input_DSP; n++)
            {
                arrGroupDevice[GroupID].InputData[n] = new DataStruct.tag_new_input(1);
            }

            // Output default parameter
            for (int n = 0; n < gModel.Output_DSP; n++)
            {
                arrGroupDevice[GroupID].OutputData[n] = new DataStruct.tag_new_output(1);
            }

            // Input GEQ
            if (gModel.Input_GEQ > 0)
            {
                // The GEQ struct is created for each DSP input, with the model's band count passed
                // to its constructor.
                for (int n = 0; n < gModel.Input_DSP; n++)
                {
                    arrGroupDevice[GroupID].Input_GEQ[n] = new DataStruct.tag_geq(gModel.Input_GEQ);
                }
            }

            // output GEQ
            if (gModel.Output_GEQ > 0)
            {
                for (int n = 0; n < gModel.Output_DSP; n++)
                {
                    arrGroupDevice[GroupID].Output_GEQ[n] = new DataStruct.tag_geq(gModel.Output_GEQ);
                }
            }

            // rms
            if (gModel.Output_limit_rms > 0)
            {
                // RMS and peak dynamics are created per output when the model's limiter value is
                // non-zero.
                for (int n = 0; n < gModel.Output_DSP; n++)
                {
                    arrGroupDevice[GroupID].Output_Dynamic_RMS[n] = new DataStruct.tag_dynamic_exp(0);
                }
            }

            if (gModel.Output_limit_peak > 0)
            {
                for (int n = 0; n < gModel.Output_DSP; n++)
                {
                    arrGroupDevice[GroupID].Output_Dynamic_Peak[n] = new DataStruct.tag_dynamic_exp(0);
                }
            }

            // output FIR
            arrFIRgroupData[GroupID] = new kStruct.tag_fir_data(gModel.Input_DSP,gModel.Output_DSP);
        }

        /// <summary>
        /// 機器の０〜１台が登録済みのグループに変更がある場合にグループへの追加削除を処理
        /// </summary>
        /// <param name="DeviceMAC"></param>
        /// <param name="groupID"></param>
        /// <param name="TransType"></param>
        public static void editDeviceGroupSelect(string DeviceMAC,int groupID,Transfer_TYPE TransType)
        {
            // Steps run in this order: take the device's MAC out of whatever group holds it, find
            // the device's index, append it to the target group, then move data as TransType asks,
            // and finally store the new group on the device and tell the other PCs. Because
            // removal comes first, choosing the device's current group leaves it listed only once,
            // at the end of the table.
            int DeviceID = 0;
            int CurrentGroup = 0;
            bool found = false;

            // グループメンバーのリセット
            GroupMemberReset();

            // 現在登録されているグループを調べる
            CurrentGroup = SearchGroupFromMAC(DeviceMAC);
            // SearchGroupFromMAC returns 0 both when the MAC is in no group and when it is found
            // in slot 0, so only a real group gets its table rewritten.
            if (CurrentGroup != 0)
            {
                // Compacts the table by copying every entry that differs from DeviceMAC, in order.
                // For example, [A, B, C, ...] with B removed becomes [A, C, ...]. Slots that
                // nothing is copied into stay null.
                string[] target2 = new string[255];
                int n = 0;
                for (int i = 0; i < 255; i++)
                {
                    string devMAC = arrGroupDevice[CurrentGroup].MemberData[i].MACstring;
                    if (DeviceMAC != devMAC)
                    {
                        target2[n] = devMAC;
                        n++;
                    }
                }
                // The last slot is set to an empty string after compaction.
                target2[254] = "";
                for (int i = 0; i < 255; i++)
                {
                    arrGroupDevice[CurrentGroup].MemberData[i].MACstring = target2[i];
                }
                // The count drops by exactly one, however many entries matched.
                arrGroupDevice[CurrentGroup].MemberCount--;

            }

            // Looks up the device's index in DSPdata.arrDevice by MAC. If it is not found the
            // method returns here, after the removal above has already taken effect, so the device
            // ends up in no group.
            for (int n = 0; n < DSPdata.devCount; n++)
            {
                // 機器の検索
                if (DSPdata.arrDevice[n].devMACstring == DeviceMAC)
                {
                    DeviceID = n;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                return;
            }


            // Group 0 means "no group", so nothing is appended. Otherwise the MAC goes into the
            // slot at the current MemberCount, together with the device ID looked up from DSPdata.
            if (groupID != 0)
            {
                int memCount = arrGroupDevice[groupID].MemberCount;
                int id = DSPdata.SearchIDFromMAC(DeviceMAC);
                arrGroupDevice[groupID].MemberData[memCount].MACstring = DeviceMAC;
                arrGroupDevice[groupID].MemberData[memCount].id = id;
                arrGroupDevice[groupID].MemberCount = (ushort)(memCount + 1);
            }

            // OFF changes only the membership tables. The device's stored GroupID, SetDSPgroup and
            // the PC sync below are all skipped.
            if (TransType == Transfer_TYPE.OFF)
            {
                return;
            }

            // GROUP_TO_DEVICE sends the group's current data to this one device, using a header
            // with channel 0 and the target group.
            if (TransType == Transfer_TYPE.GROUP_TO_DEVICE)
            {
                // グループに設定を書込む
                kStruct.tag_module_header hdr = new kStruct.tag_module_header(DeviceID, 0, groupID);
                ManageDSP.SendCurrentDataToDevice(hdr);
            }
            else if (TransType == Transfer_TYPE.DEVICE_TO_GROUP)
            {
                // 追加登録したメンバに同期フラグを送る
                for (int i = 0; i < arrGroupDevice[groupID].MemberCount; i++)
                {
                    // Marks the source device as synced and every other member as not synced.
                    // CheckDSPgroup(bool) later pushes the new group data only to devices whose
                    // GroupDataSync is false.
                    for (int n = 0; n < DSPdata.devCount; n++)
                    {
                        if (arrGroupDevice[groupID].MemberData[i].MACstring == DSPdata.arrDevice[n].devMACstring)
                        {
                            if (n != DeviceID)
                            {
                                DSPdata.arrDevice[n].GroupDataSync = false;
                                continue;
                            }
                            DSPdata.arrDevice[n].GroupDataSync = true;
                        }
                    }
                }

                // 機器の設定をグループにコピー
                ManageGroup.arrGroupDevice[groupID].Parameter = ManageDSP.copyParameter(DSPdata.arrDevice[DeviceID].Parameter);

                // 入力
                for (int n = 0; n < arrGroupDevice[groupID].ModelData.Input_DSP; n++)
                {
                    // Channel data is copied from arrDevice, up to the group model's channel
                    // counts.
                    arrGroupDevice[groupID].InputData[n] = ManageDSP.copyInputChannel(DSPdata.arrDevice[DeviceID].InputData[n]);
                }

                // 出力
                for (int n = 0; n < arrGroupDevice[groupID].ModelData.Output_DSP; n++)
                {
                    arrGroupDevice[groupID].OutputData[n] = ManageDSP.copyOutputChannel(DSPdata.arrDevice[DeviceID].OutputData[n]);
                }

                // 入力GEQ
                if (arrGroupDevice[groupID].ModelData.Input_GEQ > 0)
                {
                    // GEQ and dynamics are taken from DSPdata.arrDetail, not arrDevice. Both
                    // arrays are indexed by the same DeviceID.
                    for (int n = 0; n < arrGroupDevice[groupID].ModelData.Input_DSP; n++)
                    {
                        arrGroupDevice[groupID].Input_GEQ[n] = ManageDSP.copyGEQ(DSPdata.arrDetail[DeviceID].Input_GEQ[n]);
                    }
                }

                // 出力GEQ
                if (arrGroupDevice[groupID].ModelData.Output_GEQ > 0)
                {
                    for (int n = 0; n < arrGroupDevice[groupID].ModelData.Output_DSP; n++)
                    {
                        arrGroupDevice[groupID].Output_GEQ[n] = ManageDSP.copyGEQ(DSPdata.arrDetail[DeviceID].Output_GEQ[n]);
                    }
                }

                // Peak
                if (arrGroupDevice[groupID].ModelData.Output_limit_peak == kStruct.LimiterFormat.ADAU1452_LIMIT)
                {
                    // Dynamics are copied only when the limiter format is exactly ADAU1452_LIMIT,
                    // whereas GEQ needs only a count above zero.
                    for (int n = 0; n < arrGroupDevice[groupID].ModelData.Output_DSP; n++)
                    {
                        arrGroupDevice[groupID].Output_Dynamic_Peak[n] = ManageDSP.copyDynamic(DSPdata.arrDetail[DeviceID].Output_Dynamic_Peak[n]);
                    }
                }

                // RMS
                if (arrGroupDevice[groupID].ModelData.Output_limit_rms == kStruct.LimiterFormat.ADAU1452_LIMIT)
                {
                    for (int n = 0; n < arrGroupDevice[groupID].ModelData.Output_DSP; n++)
                    {
                        arrGroupDevice[groupID].Output_Dynamic_RMS[n] = ManageDSP.copyDynamic(DSPdata.arrDetail[DeviceID].Output_Dynamic_RMS[n]);
                    }
                }

                // Stores the target group on the device's DeviceAr entry before the FIR request
                // and scene load are issued.
                DSPdata.DeviceAr[DeviceID].REQdataTOgroup = groupID;

                // FIR
                kStruct.BusyIP = DSPdata.arrDevice[DeviceID].devIPstring;
                // BusyIP is set to this device's address just before the FIR request, and the
                // scene load follows. Both are issued for this device only.
                ManageDSP.OUTPUT_FIR_REQ(DeviceID);

                ConnDSP.LoadScene(DeviceID);
            }
            else if (TransType == Transfer_TYPE.DEVICE_TO_NOGROUP)
            {
                // DEVICE_TO_NOGROUP copies no data and only sets the form response flag.
                ConnDSP.frmRes = kStruct.Frm_Responce.UPDATE_GRD_GROUP;
            }

            // DSPdataにも反映
            ManageDSP.SetDSPgroup(DeviceID, groupID);
            // The group ID is cast to a byte, so an ID above 255 would be stored modulo 256.
            DSPdata.arrDevice[DeviceID].Parameter.GroupID = (byte)groupID;

            // The same group ID is stored on the device's DeviceAr entry as GroupCheck.
            DSPdata.DeviceAr[DeviceID].GroupCheck = groupID;

            // Sync other PC
            for (int n = 1; n < ConnPC.PCCount; n++)
            {
                // Each other PC, from index 1, gets the device record. It also gets the target
                // group when data went from the group to the device.
                ConnPC.SendDSPdataToPC(ConnPC.PCdata[n].ipString, DeviceID);
                if (TransType == Transfer_TYPE.GROUP_TO_DEVICE)
                {
                    ConnPC.SendGroupDataToPC(ConnPC.PCdata[n].ipString, groupID);
                }
                // The device's previous group is sent in every case, which may be slot 0, so other
                // PCs see it leave that group's table.
                ConnPC.SendGroupDataToPC(ConnPC.PCdata[n].ipString, CurrentGroup);
            }
        }

        // グループへの変更が無い機器の場合
        public static void CheckDSPgroup(int DeviceID)
        {
            // Used for a device whose membership did not change. A result of 0 means the device is
            // in no group, so nothing is sent.
            int intID = SearchGroupFromMAC(DSPdata.arrDevice[DeviceID].devMACstring);
            // DS_SERIES and DSPICO_AMP devices get the group's output settings one command at a
            // time. DSP_XOVER devices get one scene packet carrying the group ID. Other device
            // types get nothing.
            if (intID > 0)
            {
                if (DSPdata.arrDevice[DeviceID].ModelData.DeviceTYPE == Device_TYPE.DS_SERIES ||
                    DSPdata.arrDevice[DeviceID].ModelData.DeviceTYPE == Device_TYPE.DSPICO_AMP)
                {
                    ManageDSP.SetDSPgroup(DeviceID, intID);
                    GroupDataToDevice(DeviceID, intID);
                }
                else if(DSPdata.arrDevice[DeviceID].ModelData.DeviceTYPE == Device_TYPE.DSP_XOVER)
                {
                    // Only DeviceID and GroupID are set on this header before it is passed to
                    // NewParameterSend.
                    tag_module_header hdr = new tag_module_header();
                    hdr.DeviceID = DeviceID;
                    hdr.GroupID = intID;
                    DSPdata.arrDevice[DeviceID].Parameter.GroupID = (byte)intID;
                    ConnDSP.SendSceneDataCue(DSPdata.arrDevice[DeviceID].devIPstring, DeviceID, DSPdata.NewParameterSend(hdr), 0);
                }
            }
        }

        // Pingのあったタイミングでグループ情報が不一致なら送信
        public static void CheckDSPgroup(bool SendGroupdataToDSP)
        {
            // Walks every real group, every member and every device with a matching MAC. For each
            // match it overwrites the stored device data with the group's parameters, channel data
            // and output FIR data, whether or not anything is sent. When SendGroupdataToDSP is
            // true, only devices with GroupDataSync false are sent data and then marked synced.
            // SendCount counts those sends.
            int SendCount = 0;

            for (int i = 1; i < groupCount; i++)
            {
                for (int n = 0; n < arrGroupDevice[i].MemberCount; n++)
                {
                    for (int m = 0; m < DSPdata.devCount; m++)
                    {
                        if (arrGroupDevice[i].MemberData[n].MACstring == DSPdata.arrDevice[m].devMACstring)
                        {
                            kStruct.tag_Device copyDev;
                            // The device is copied first, so fields that the group does not supply
                            // keep the device's own values in the copy sent out.
                            copyDev = ManageDSP.copyDevice(DSPdata.arrDevice[m]);

                            copyDev.Parameter = ManageDSP.copyParameter(ManageGroup.arrGroupDevice[i].Parameter);
                            // Channel counts come from the device's model, not the group's, so the
                            // group arrays must be at least this long.
                            int n_input = DSPdata.arrDevice[m].ModelData.Input_DSP;
                            int n_output = DSPdata.arrDevice[m].ModelData.Output_DSP;

                            for (int n1 = 0; n1 < n_input; n1++)
                            {
                                copyDev.InputData[n1] = ManageDSP.copyInputChannel(ManageGroup.arrGroupDevice[i].InputData[n1]);
                            }
                            for (int n2 = 0; n2 < n_output; n2++)
                            {
                                copyDev.OutputData[n2] = ManageDSP.copyOutputChannel(ManageGroup.arrGroupDevice[i].OutputData[n2]);
                            }
                            copyDev.Parameter.GroupID = (byte)i;

                            // Copies n_output FIR entries from the group into the device's FIR
                            // array.
                            Array.Copy(ManageGroup.arrFIRgroupData[i].OutputFIRdata, DSPdata.arrFIRdata[m].OutputFIRdata, n_output);
                            // 機器側のデータを更新
                            DSPdata.arrDevice[m].Parameter = copyDev.Parameter;
                            DSPdata.arrDevice[m].InputData = copyDev.InputData;
                            DSPdata.arrDevice[m].OutputData = copyDev.OutputData;
                            // GroupID is set again after the Parameter assignment, so the device
                            // always ends up holding this group's index.
                            DSPdata.arrDevice[m].Parameter.GroupID = (byte)i;

                            // 機器へ送信
                            if (SendGroupdataToDSP)
                            {
                                // A device that is already synced is skipped, which keeps repeated
                                // pings from sending the same data again.
                                if (!DSPdata.arrDevice[m].GroupDataSync)
                                {
                                    ManageDSP.SetDSPgroup(m, ManageGroup.arrGroupDevice[i].ID);
                                    // Under the DSPICO software type, each output channel is sent
                                    // through ImportDeviceOutputData with group 0 in its header.
                                    // Any other software type gets one scene packet built from the
                                    // copied device.
                                    if (kStruct.SWtype == kStruct.SoftwareType.DSPICO)
                                    {
                                        for (int o = 0; o < DSPdata.arrDevice[m].ModelData.Output_DSP; o++)
                                        {
                                            kStruct.tag_module_header hdr;
                                            hdr = default;
                                            hdr.DeviceID = m;
                                            hdr.GroupID = 0;
                                            hdr.chindex = o;
                                            hdr.IOside = IOside.OUTPUT;
                                            ManageDSP.ImportDeviceOutputData(hdr, DSPdata.arrDevice[m].OutputData[o]);
                                        }

                                    }
                                    else
                                    {
                                        ConnDSP.SendSceneDataCue(DSPdata.arrDevice[m].devIPstring, m, DSPdata.ParameterSend(copyDev), 0);
                                    }
 
                                    // The device is marked synced as soon as its data is queued,
                                    // without waiting for a reply.
                                    DSPdata.arrDevice[m].GroupDataSync = true;
                                    SendCount++;
                                }
                            }

                        }
                    }
                }
            }
            // The progress bar is finished here only when nothing was sent. When data went out,
            // this method leaves the bar as it is.
            if (SendCount == 0)
            {
                kStruct.ProcBar.Finish();
            }
        }

        // 新規登録されたDSPにはグループデータを送信する
        public static void GroupDataToDevice(int DeviceID, int GroupID)
        {
            // Sends only output channels, each setting as its own command, and calls ResWaitLoop
            // after every send so each command goes out only after the wait for the previous one.
            // Each value is stored in the device record before it is sent. Each channel takes 20
            // commands plus 5 per EQ band. For example, 4 outputs with 8 bands each gives 4 × (20
            // + 40) = 240 sends.
            kStruct.tag_module_header hdr;
            int n_out = DSPdata.arrDevice[DeviceID].ModelData.Output_DSP;
            string ipStr = DSPdata.arrDevice[DeviceID].devIPstring;

            // Input channels, GEQ and FIR are not sent by this method.
            for (int n = 0; n < n_out; n++)
            {
                hdr = new kStruct.tag_module_header(DeviceID, n, GroupID, IOside.OUTPUT);

                // Link
                byte link = arrGroupDevice[GroupID].OutputData[n].Link;
                // Link is sent through OUTPUT_LINK by DeviceID rather than by IP string, unlike
                // mute, phase and delay bypass.
                DSPdata.arrDevice[DeviceID].OutputData[n].Link = link;
                ManageDSP.OUTPUT_LINK(DeviceID, n, 0, link);
                // The same header, carrying the group ID, is used for every wait in this method,
                // including the EQ waits that send with hdr2.
                ManageDSP.ResWaitLoop(hdr);

                // Mute
                byte mute = arrGroupDevice[GroupID].OutputData[n].Mute;
                DSPdata.arrDevice[DeviceID].OutputData[n].Mute = mute;
                ManageDSP.OUTPUT_MUTE(ipStr, n, mute, hdr);
                ManageDSP.ResWaitLoop(hdr);

                // Phase
                byte pol = arrGroupDevice[GroupID].OutputData[n].pol;
                DSPdata.arrDevice[DeviceID].OutputData[n].pol = pol;
                ManageDSP.OUTPUT_PHASE(ipStr, n, pol, hdr);
                ManageDSP.ResWaitLoop(hdr);

                // Normal delay
                byte delayBypass = arrGroupDevice[GroupID].OutputData[n].Delay.bypass;
                DSPdata.arrDevice[DeviceID].OutputData[n].Delay.bypass = delayBypass;
                ManageDSP.OUTPUT_DELAY_BYPASS(ipStr, false, n, delayBypass, hdr);
                ManageDSP.ResWaitLoop(hdr);
                UInt16 ms = arrGroupDevice[GroupID].OutputData[n].Delay.ms;
                DSPdata.arrDevice[DeviceID].OutputData[n].Delay.ms = ms;
                ManageDSP.OUTPUT_DELAY(DeviceID, n, 0, ms);
                ManageDSP.ResWaitLoop(hdr);

                // リミッター情報をコピー
                Int16 rms_bypass = arrGroupDevice[GroupID].OutputData[n].rms_limit.bypass;
                // The unsigned time constant, decay and hold values are cast to Int16 for
                // OUTPUT_LIMIT, so any value above 32767 becomes negative. For example, 40000 is
                // sent as -25536.
                Int16 rms_th = arrGroupDevice[GroupID].OutputData[n].rms_limit.threshold;
                UInt16 rms_tc = arrGroupDevice[GroupID].OutputData[n].rms_limit.rms_tc;
                UInt16 rms_decay = arrGroupDevice[GroupID].OutputData[n].rms_limit.decay;
                Int16 peak_bypass = arrGroupDevice[GroupID].OutputData[n].peak_limit.bypass;
                Int16 peak_th = arrGroupDevice[GroupID].OutputData[n].peak_limit.threshold;
                UInt16 peak_hold = arrGroupDevice[GroupID].OutputData[n].peak_limit.hold;
                UInt16 peak_decay = arrGroupDevice[GroupID].OutputData[n].peak_limit.decay;
                // The whole RMS and peak limiter structs are copied into the device record, not
                // just the eight values sent below.
                DSPdata.arrDevice[DeviceID].OutputData[n].rms_limit = arrGroupDevice[GroupID].OutputData[n].rms_limit;
                DSPdata.arrDevice[DeviceID].OutputData[n].peak_limit = arrGroupDevice[GroupID].OutputData[n].peak_limit;

                ManageDSP.OUTPUT_LIMIT(ipStr, false, n, rms_bypass, Limiter_Param_Type.RMS_Bypass, hdr);
                ManageDSP.ResWaitLoop(hdr);
                ManageDSP.OUTPUT_LIMIT(ipStr, false, n, rms_th, Limiter_Param_Type.RMS_ThreshHold, hdr);
                ManageDSP.ResWaitLoop(hdr);
                ManageDSP.OUTPUT_LIMIT(ipStr, false, n, (Int16)rms_tc, Limiter_Param_Type.RMS_TC, hdr);
                ManageDSP.ResWaitLoop(hdr);
                ManageDSP.OUTPUT_LIMIT(ipStr, false, n, (Int16)rms_decay, Limiter_Param_Type.RMS_Decay, hdr);
                ManageDSP.ResWaitLoop(hdr);
                ManageDSP.OUTPUT_LIMIT(ipStr, false, n, peak_bypass, Limiter_Param_Type.PEAK_Bypass, hdr);
                ManageDSP.ResWaitLoop(hdr);
                ManageDSP.OUTPUT_LIMIT(ipStr, false, n, peak_th, Limiter_Param_Type.PEAK_ThreshHold, hdr);
                ManageDSP.ResWaitLoop(hdr);
                ManageDSP.OUTPUT_LIMIT(ipStr, false, n, (Int16)peak_hold, Limiter_Param_Type.PEAK_Hold, hdr);
                ManageDSP.ResWaitLoop(hdr);
                ManageDSP.OUTPUT_LIMIT(ipStr, false, n, (Int16)peak_decay, Limiter_Param_Type.PEAK_Decay, hdr);
                ManageDSP.ResWaitLoop(hdr);

                // Xover
                DataStruct.tag_crossover buff_xover = arrGroupDevice[GroupID].OutputData[n].XOVER;
                // The crossover struct is stored on the device before the six commands run. Those
                // commands pass only the device, the channel, a zero value and a command code.
                DSPdata.arrDevice[DeviceID].OutputData[n].XOVER = buff_xover;

                ManageDSP.OUTPUT_XOVER(0, DeviceID, IOside.OUTPUT, n,
                                0,kStruct.EQ_CMD.HP_BYPASS);
                ManageDSP.ResWaitLoop(hdr);
                ManageDSP.OUTPUT_XOVER(0, DeviceID, IOside.OUTPUT, n,
                        0,kStruct.EQ_CMD.HP_FREQ);
                ManageDSP.ResWaitLoop(hdr);
                ManageDSP.OUTPUT_XOVER(0, DeviceID, IOside.OUTPUT, n,
                                0,kStruct.EQ_CMD.HP_TYPE);
                ManageDSP.ResWaitLoop(hdr);
                ManageDSP.OUTPUT_XOVER(0, DeviceID, IOside.OUTPUT, n,
                                0,kStruct.EQ_CMD.LP_BYPASS);
                ManageDSP.ResWaitLoop(hdr);
                ManageDSP.OUTPUT_XOVER(0, DeviceID, IOside.OUTPUT, n,
                                0,kStruct.EQ_CMD.LP_FREQ);
                ManageDSP.ResWaitLoop(hdr);
                ManageDSP.OUTPUT_XOVER(0, DeviceID, IOside.OUTPUT, n,
                                0, kStruct.EQ_CMD.LP_TYPE);
                ManageDSP.ResWaitLoop(hdr);

                // EQ
                DataStruct.tag_eq buff_eq = arrGroupDevice[GroupID].OutputData[n].EQ;
                DSPdata.arrDevice[DeviceID].OutputData[n].EQ = buff_eq;
                kStruct.tag_module_header hdr2;
                // hdr2 carries group 0, and it is used only for the EQ sends.
                hdr2 = new kStruct.tag_module_header(DeviceID, n, 0, IOside.OUTPUT);
                ManageDSP.SEND_EQ(hdr2, 0, kStruct.EQ_CMD.MASTER_BYPASS);
                ManageDSP.ResWaitLoop(hdr);
                // The number of EQ bands comes from the device's model. Each band gets five
                // commands: bypass, Q, frequency, gain and type.
                for (int n2 = 0; n2 < DSPdata.arrDevice[DeviceID].ModelData.Output_EQ; n2++)
                {
                    ManageDSP.SEND_EQ(hdr2, n2, kStruct.EQ_CMD.BAND_BYPASS);
                    ManageDSP.ResWaitLoop(hdr);
                    ManageDSP.SEND_EQ(hdr2, n2, kStruct.EQ_CMD.Q);
                    ManageDSP.ResWaitLoop(hdr);
                    ManageDSP.SEND_EQ(hdr2, n2, kStruct.EQ_CMD.FREQ);
                    ManageDSP.ResWaitLoop(hdr);
                    ManageDSP.SEND_EQ(hdr2, n2, kStruct.EQ_CMD.GAIN);
                    ManageDSP.ResWaitLoop(hdr);
                    ManageDSP.SEND_EQ(hdr2, n2, kStruct.EQ_CMD.TYPE);
                    ManageDSP.ResWaitLoop(hdr);
                }
            }
        }
        #region group

        public static string[] GroupMemberIP(int GroupID)
        {
            // The array length equals MemberCount, so an empty group returns an empty array. Each
            // IP is looked up from the member's MAC at call time.
            string[] stArray = new string[arrGroupDevice[GroupID].MemberCount];
            for (int n = 0; n < arrGroupDevice[GroupID].MemberCount; n++)
            {
                stArray[n] = DSPdata.SearchIPFromMAC(arrGroupDevice[GroupID].MemberData[n].MACstring);
            }
            return stArray;
        }

        /// <summary>
        /// 機器が複数台パラメータを受け取る時用
        /// </summary>
        /// <param name="MAC">グループの検索対象MACアドレス</param>
        /// <returns>グループID</returns>
        public static int SearchGroupFromMAC(string MAC)
        {
            // Scans groups from slot 0 upward, checking only the used entries of each member
            // table. The first match wins. As a side effect, the matching entry's stored id is
            // refreshed from DSPdata, so later lookups by member id use the current device index.
            // The result is 0 when nothing matches.
            int val = 0;
            for (int n = 0; n < groupCount; n++)
            {
                for (int n1 = 0; n1 < arrGroupDevice[n].MemberCount; n1++)
                {
                    if (arrGroupDevice[n].MemberData[n1].MACstring == MAC)
                    {
                        val = n;
                        int id = DSPdata.SearchIDFromMAC(MAC);
                        arrGroupDevice[n].MemberData[n1].id = id;
                        return val;
                    }
                }
            }
            return val;
        }

        
        public static void copyDATAtoGROUP(int groupID, kStruct.tag_Device source)
        {

            // Group and members all get the same Parameter value. Each member is reached through
            // its stored id, so those ids must be valid arrDevice indexes, as SearchGroupFromMAC
            // sets them.
            arrGroupDevice[groupID].Parameter = source.Parameter;
            for (int n = 0; n < arrGroupDevice[groupID].MemberCount; n++)
            {
                int id = (int)arrGroupDevice[groupID].MemberData[n].id;
                DSPdata.arrDevice[id].Parameter = source.Parameter;
            }
            // The source carries its own GroupID, so the group's own ID is written back
            // afterwards. The member devices keep whatever GroupID the source held.
            arrGroupDevice[groupID].Parameter.GroupID = (byte)groupID;

        }
        public static void sendGroupDataTOmember(int groupID)
        {
            // Sends what each member's arrDevice entry holds now, not the group record. Group
            // values reach the devices only if they were copied into arrDevice first, for example
            // by copyDATAtoGROUP.
            for (int n = 0; n < arrGroupDevice[groupID].MemberCount; n++)
            {
                int id = (int)arrGroupDevice[groupID].MemberData[n].id;
                ConnDSP.SendSceneDataCue(DSPdata.arrDevice[id].devIPstring, id, DSPdata.ParameterSend(DSPdata.arrDevice[id]), 0);
            }
        }

        


        /// <summary>
        /// save File Reference
        /// </summary>
        /// <param name="hdr"></param>
        /// <returns></returns>
        public static byte[] getGroupData(tag_module_header hdr)
        {
            // Builds one group record in a fixed order: header, 255 members, inputs, outputs,
            // input GEQ, output GEQ, input dynamics, output RMS, output peak, input FIR, output
            // FIR, and then the analog and digital ports for input and output. Only hdr.GroupID is
            // read. Every per-channel block is sized by channel count even when the model lacks
            // that feature, in which case the block stays zero-filled. NewTypeGroupData reads the
            // same order back.
            byte[] retByte = new byte[0];
            GroupFileHeader hdrGRP = new GroupFileHeader(1);
            kStruct.Device_Model devModel = arrGroupDevice[hdr.GroupID].ModelData;

            // The record is tagged as DEVICE_PRESET_DATA.
            hdrGRP.fileType = kStruct.DataFileType.DEVICE_PRESET_DATA;
            hdrGRP.DeviceModelID = (ushort)arrGroupDevice[hdr.GroupID].ModelData.ID;
            hdrGRP.MemberCount = (byte)arrGroupDevice[hdr.GroupID].MemberCount;

            Byte n_input = devModel.Input_DSP;
            Byte n_output = devModel.Output_DSP;

            hdrGRP.inputNUM = devModel.Input_DSP;
            hdrGRP.outputNUM = devModel.Output_DSP;
            hdrGRP.inputGEQ = devModel.Input_GEQ;
            hdrGRP.outputGEQ = devModel.Output_GEQ;
            // InputDynamic takes the model's Input_limit_peak, and the input dynamics block below
            // is filled from Input_Dynamic_Peak.
            hdrGRP.InputDynamic = devModel.Input_limit_peak;
            hdrGRP.RMSlimiter = devModel.Output_limit_rms;
            hdrGRP.Peaklimiter = devModel.Output_limit_peak;
            // FIR length is stored as a code: 512 taps gives 1 and 1024 gives 2. Any other length
            // leaves 0, and NewTypeGroupData then skips that FIR block without importing it.
            if (devModel.Input_FIR == 512)
            {
                hdrGRP.inputFIR = 1;
            }
            else if (devModel.Input_FIR == 1024)
            {
                hdrGRP.inputFIR = 2;
            }
            if (devModel.Output_FIR == 512)
            {
                hdrGRP.outputFIR = 1;
            }
            else if (devModel.Output_FIR == 1024)
            {
                hdrGRP.outputFIR = 2;
            }
            hdrGRP.inputPortAnalog = devModel.input_port_analog;
            hdrGRP.inputPortDante = devModel.input_port_digital;
            hdrGRP.outputPortAnalog = devModel.output_port_analog;
            hdrGRP.outputPortDante = devModel.output_port_digital;
            hdrGRP.GroupName = arrGroupDevice[hdr.GroupID].Name;
            hdrGRP.GroupDetail = arrGroupDevice[hdr.GroupID].Detail;
            hdrGRP.GroupType = arrGroupDevice[hdr.GroupID].gType;


            //  Convert structures to byte arrays.
            int tag_geqSize = Marshal.SizeOf(typeof(DataStruct.tag_geq));
            int tag_fir_ar512Size = Marshal.SizeOf(typeof(tag_NEW_fir));
            int tag_portSize = Marshal.SizeOf(typeof(DataStruct.tag_port));
            int tag_DynamicSize = Marshal.SizeOf(typeof(DataStruct.tag_dynamic_exp));
            int tag_memberSize = Marshal.SizeOf(typeof(kStruct.tag_Member));

            // Each block is its struct size times the channel or port count. For example, 2 inputs
            // give 2 × tag_inputSize bytes in the input block.
            int sz_input = hdrGRP.tag_inputSize * n_input;
            int sz_output = hdrGRP.tag_outputSize * n_output;
            int sz_inputGEQ = tag_geqSize * n_input;
            int sz_outputGEQ = tag_geqSize * n_output;
            int sz_inputDynamic = tag_DynamicSize * n_input;
            int sz_outputDynamic_rms = tag_DynamicSize * n_output;
            int sz_outputDynamic_peak = tag_DynamicSize * n_output;
            int sz_inputFir = tag_fir_ar512Size * n_input;
            int sz_outputFIR = tag_fir_ar512Size * n_output;
            int sz_portInputAnalog = devModel.input_port_analog * tag_portSize;
            int sz_portInputDigital = devModel.input_port_digital * tag_portSize;
            int sz_portOutputAnalog = devModel.output_port_analog * tag_portSize;
            int sz_portOutputDigital = devModel.output_port_digital * tag_portSize;
            // The member block is always 255 entries long, used or not.
            int sz_member = tag_memberSize * 255;

            byte[] DataInput = new byte[sz_input];
            byte[] DataOutput = new byte[sz_output];
            byte[] DataInputGEQ = new byte[sz_inputGEQ];
            byte[] DataOutputGEQ = new byte[sz_outputGEQ];
            byte[] DataInputDynamic = new byte[sz_inputDynamic];
            byte[] DataOutputDynamic_rms = new byte[sz_outputDynamic_rms];
            byte[] DataOutputDynamic_peak = new byte[sz_outputDynamic_peak];
            byte[] DataInputFIR = new byte[sz_inputFir];
            byte[] DataOutputFIR = new byte[sz_outputFIR];
            byte[] DataInputAnalogPort = new byte[sz_portInputAnalog];
            byte[] DataInputDigitalPort = new byte[sz_portInputDigital];
            byte[] DataOutputAnalogPort = new byte[sz_portOutputAnalog];
            byte[] DataOutputDigitalPort = new byte[sz_portOutputDigital];
            byte[] DataMember = new byte[sz_member];

            // File Size
            int fsz = hdrGRP.tagFhdrSize + sz_input + sz_output +
                sz_inputGEQ + sz_outputGEQ + sz_inputDynamic + sz_outputDynamic_rms + sz_outputDynamic_peak
            + sz_inputFir + sz_outputFIR
             + sz_portInputAnalog + sz_portInputDigital
             + sz_portOutputAnalog + sz_portOutputDigital + sz_member;

            // struct each bufffer
            for (int n = 0; n < n_input; n++)
            {
                Array.Copy(TConvert.StructToBytes(arrGroupDevice[hdr.GroupID].InputData[n]), 0, DataInput,
                    n * hdrGRP.tag_inputSize, hdrGRP.tag_inputSize);
                // Input dynamics are written when the model's value is above zero. The output RMS
                // and peak blocks further down are written only for exactly ADAU1452_LIMIT.
                if (arrGroupDevice[hdr.GroupID].ModelData.Input_limit_peak > 0)
                {
                    Array.Copy(TConvert.StructToBytes(arrGroupDevice[hdr.GroupID].Input_Dynamic_Peak[n]), 0, DataInputDynamic,
                        n * tag_DynamicSize, tag_DynamicSize);
                }
                if (arrGroupDevice[hdr.GroupID].ModelData.Input_GEQ > 0)
                {
                    Array.Copy(TConvert.StructToBytes(arrGroupDevice[hdr.GroupID].Input_GEQ[n]), 0, DataInputGEQ,
                        n * tag_geqSize, tag_geqSize);
                }
                if (arrGroupDevice[hdr.GroupID].ModelData.Input_FIR > 0)
                {
                    Array.Copy(TConvert.StructToBytes(ManageGroup.arrFIRgroupData[hdr.GroupID].InputFIRdata[n]), 0, DataInputFIR,
                        n * tag_fir_ar512Size, tag_fir_ar512Size);
                }
            }
            for (int n = 0; n < n_output; n++)
            {
                Array.Copy(TConvert.StructToBytes(arrGroupDevice[hdr.GroupID].OutputData[n]), 0, DataOutput,
                    n * hdrGRP.tag_outputSize, hdrGRP.tag_outputSize);
                if (arrGroupDevice[hdr.GroupID].ModelData.Output_GEQ > 0)
                {
                    Array.Copy(TConvert.StructToBytes(arrGroupDevice[hdr.GroupID].Output_GEQ[n]), 0, DataOutputGEQ,
                        n * tag_geqSize, tag_geqSize);
                }
                if (arrGroupDevice[hdr.GroupID].ModelData.Output_FIR > 0)
                {
                    Array.Copy(TConvert.StructToBytes(ManageGroup.arrFIRgroupData[hdr.GroupID].OutputFIRdata[n]), 0, DataOutputFIR,
                       n * tag_fir_ar512Size, tag_fir_ar512Size);
                }
                if (hdrGRP.RMSlimiter == kStruct.LimiterFormat.ADAU1452_LIMIT)
                {
                    Array.Copy(TConvert.StructToBytes(arrGroupDevice[hdr.GroupID].Output_Dynamic_RMS[n]), 0, DataOutputDynamic_rms,
                        n * tag_DynamicSize, tag_DynamicSize);
                }
                if (hdrGRP.Peaklimiter == kStruct.LimiterFormat.ADAU1452_LIMIT)
                {
                    Array.Copy(TConvert.StructToBytes(arrGroupDevice[hdr.GroupID].Output_Dynamic_Peak[n]), 0, DataOutputDynamic_peak,
                        n * tag_DynamicSize, tag_DynamicSize);
                }
            }
            for (int n = 0; n < devModel.input_port_analog; n++)
            {
                Array.Copy(TConvert.StructToBytes(ManageGroup.arrGroupDevice[hdr.GroupID].PortInputAnalog[n]), 0, DataInputAnalogPort,
                    n * tag_portSize, tag_portSize);
            }
            for (int n = 0; n < devModel.input_port_digital; n++)
            {
                Array.Copy(TConvert.StructToBytes(ManageGroup.arrGroupDevice[hdr.GroupID].PortInputDigital[n]), 0, DataInputDigitalPort,
                    n * tag_portSize, tag_portSize);
            }
            for (int n = 0; n < devModel.output_port_analog; n++)
            {
                Array.Copy(TConvert.StructToBytes(ManageGroup.arrGroupDevice[hdr.GroupID].PortOutputAnalog[n]), 0, DataOutputAnalogPort,
                    n * tag_portSize, tag_portSize);
            }
            for (int n = 0; n < devModel.output_port_digital; n++)
            {
                Array.Copy(TConvert.StructToBytes(ManageGroup.arrGroupDevice[hdr.GroupID].PortOutputDigital[n]), 0, DataOutputDigitalPort,
                    n * tag_portSize, tag_portSize);
            }
            // All 255 member slots are written, including unused ones.
            for (int n = 0; n < 255; n++)
            {
                Array.Copy(TConvert.StructToBytes(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[n]), 0, DataMember,
                    n * tag_memberSize, tag_memberSize);
            }


            // totalSize is set before the header is converted, so the size appears inside the
            // header bytes.
            retByte = new byte[fsz];
            hdrGRP.totalSize = fsz;
            byte[] dataHeader = TConvert.StructToBytes(hdrGRP);

            // start_ptr advances by each block's size in turn. Changing this order without
            // changing NewTypeGroupData's reads would misplace every block after the change.
            int start_ptr = 0;
            // header
            Array.Copy(dataHeader, 0, retByte, start_ptr,
                hdrGRP.tagFhdrSize);
            start_ptr += hdrGRP.tagFhdrSize;

            //member
            Array.Copy(DataMember, 0, retByte, start_ptr,
               sz_member);
            // The member table comes right after the header, ahead of the channel data.
            start_ptr += sz_member;

            // input
            Array.Copy(DataInput, 0, retByte, start_ptr, sz_input);
            start_ptr += sz_input;

            // output
            Array.Copy(DataOutput, 0, retByte, start_ptr, sz_output);
            start_ptr += sz_output;

            // input GEQ
            Array.Copy(DataInputGEQ, 0, retByte, start_ptr, sz_inputGEQ);
            start_ptr += sz_inputGEQ;

            //  output GEQ
            Array.Copy(DataOutputGEQ, 0, retByte, start_ptr, sz_outputGEQ);
            start_ptr += sz_outputGEQ;

            //  input dynamic
            Array.Copy(DataInputDynamic, 0, retByte, start_ptr, sz_inputDynamic);
            start_ptr += sz_inputDynamic;

            //  output dynamic
            Array.Copy(DataOutputDynamic_rms, 0, retByte, start_ptr, sz_outputDynamic_rms);
            start_ptr += sz_outputDynamic_rms;

            //  output dynamic
            Array.Copy(DataOutputDynamic_peak, 0, retByte, start_ptr, sz_outputDynamic_peak);
            start_ptr += sz_outputDynamic_peak;

            //  input fir
            Array.Copy(DataInputFIR, 0, retByte, start_ptr, sz_inputFir);
            start_ptr += sz_inputFir;

            // output FIR
            Array.Copy(DataOutputFIR, 0, retByte, start_ptr, sz_outputFIR);
            start_ptr += sz_outputFIR;

            //  input AnalogPort
            Array.Copy(DataInputAnalogPort, 0, retByte, start_ptr, sz_portInputAnalog);
            start_ptr += sz_portInputAnalog;

            //  input DigitalPort
            Array.Copy(DataInputDigitalPort, 0, retByte, start_ptr, sz_portInputDigital);
            start_ptr += sz_portInputDigital;

            //  output AnalogPort
            Array.Copy(DataOutputAnalogPort, 0, retByte, start_ptr, sz_portOutputAnalog);
            start_ptr += sz_portOutputAnalog;

            //   output DigitalPort
            Array.Copy(DataOutputDigitalPort, 0, retByte, start_ptr, sz_portOutputDigital);
            start_ptr += sz_portOutputDigital;

            return retByte;
        }


        public static byte[] GroupDataPack()
        {
            // Concatenates one module header plus one getGroupData record for each group from 1 to
            // groupCount - 1, growing the buffer for each record. For example, with groupCount 3
            // the result is header, record 1, header, record 2. With no real groups the result is
            // empty.
            byte[] retByte = new byte[0];
            int bufPTR = 0;
            for (int n = 1; n < ManageGroup.groupCount; n++)
            {
                // GroupID holds this record's group index. IOside OUTPUT marks the pack so that
                // LoadGroupData hands it to NewTypeGroupData.
                tag_module_header hdr = new tag_module_header(0, 0, n);
                byte[] tempRet2 = getGroupData(hdr);
                // DeviceID carries the groupCount value and chindex carries this record's byte
                // length. NewTypeGroupData takes its record count as one less than the DeviceID of
                // the first header, since slot 0 is not packed.
                hdr.DeviceID = groupCount;
                hdr.chindex = tempRet2.Length;
                hdr.IOside = IOside.OUTPUT;
                byte[] hdrRet = TConvert.StructToBytes(hdr);

                // hdr copy
                Array.Resize(ref retByte, bufPTR + hdr.chindex + kStruct.TagModuleHeaderLen);
                // Only TagModuleHeaderLen bytes of the converted header are copied, so that
                // constant and the marshalled struct size must agree.
                Array.Copy(hdrRet, 0, retByte, bufPTR, kStruct.TagModuleHeaderLen);
                bufPTR += kStruct.TagModuleHeaderLen;

                Array.Copy(tempRet2, 0, retByte, bufPTR, hdr.chindex);
                bufPTR += hdr.chindex;
            }
            return retByte;
        }

        public static byte[] SaveGroupData()
        {
            // Writes one module header followed by the records of active groups only. The header's
            // GroupID holds the number of active groups, chindex holds their total output channels
            // and IOside is INPUT, which is the branch LoadGroupData reads it with.
            kStruct.tag_module_header tagPack;
            tagPack = default;
            int n_group = 0;

            int n_channel = 0;
            // Inactive groups are left out, so saved groups are numbered compactly from 0. For
            // example, if groups 1 and 3 are active with 4 and 2 outputs, the header holds GroupID
            // 2 and chindex 6.
            for (int n = 1; n < ManageGroup.groupCount; n++)
            {
                if (arrGroupDevice[n].Status == GROUP_STATUS.ACTIVE)
                {
                    n_channel += arrGroupDevice[n].ModelData.Output_DSP;
                    n_group++;

                }
            }


            tagPack.GroupID = n_group;
            tagPack.chindex = n_channel;
            tagPack.IOside = IOside.INPUT;

            int tag_moduleSize = Marshal.SizeOf(typeof(tag_module_header));
            int GrpSize = Marshal.SizeOf(typeof(kStruct.tag_Group));
            int tag_fir_save = Marshal.SizeOf(typeof(kStruct.tag_fir_save));

            int szGroup = GrpSize * n_group;
            // FIR space is reserved for every active output channel, but records are written only
            // for groups whose model has output FIR, so the remaining space stays zero-filled.
            int szFIR = tag_fir_save * n_channel;

            byte[] outBuf = new byte[tag_moduleSize + szGroup + szFIR];

            Byte[] buf_tagPack = TConvert.StructToBytes(tagPack);
            Byte[] buf_Group = new byte[szGroup];
            Byte[] buf_FIR = new byte[szFIR];

            // GroupData
            int n2 = 0;
            // n3 is the slot in the group buffer and n4 the byte offset in the FIR buffer. n2
            // advances with n3 and is the compact group index stored in each FIR record.
            int n3 = 0;
            int n4 = 0;
            for (int n = 1; n < groupCount; n++)
            {
                if (ManageGroup.arrGroupDevice[n].Status == GROUP_STATUS.ACTIVE)
                {
                    Array.Copy(TConvert.StructToBytes( ManageGroup.arrGroupDevice[n]), 0, buf_Group, n3 * GrpSize, GrpSize);

                    // Copy FIR data
                    if (ManageGroup.arrGroupDevice[n].ModelData.Output_FIR > 0)
                    {
                        for (int n5 = 0; n5 < ManageGroup.arrGroupDevice[n].ModelData.Output_DSP; n5++)
                        {
                            kStruct.tag_fir_save firdata;
                            firdata = default;
                            // Each FIR record is tagged with the compact group index and the
                            // channel. In the example above, group 3's channels are saved as group
                            // 1, channels 0 and 1.
                            firdata.modData.GroupID = n2;
                            firdata.modData.chindex = n5;
                            firdata.firData = ManageGroup.arrFIRgroupData[n].OutputFIRdata[n5];
                            Array.Copy(TConvert.StructToBytes(firdata), 0, buf_FIR, n4, tag_fir_save);
                            n4 += tag_fir_save;
                        }
                    }

                    n2++;
                    n3++;
                }
            }

            // Final layout: module header, then szGroup bytes of group structs, then szFIR bytes
            // of FIR records.
            Array.Copy(buf_tagPack, 0, outBuf, 0, tag_moduleSize);
            Array.Copy(buf_Group, 0, outBuf, tag_moduleSize, szGroup);
            Array.Copy(buf_FIR, 0, outBuf, tag_moduleSize + szGroup, szFIR);

            return outBuf;

        }
        // グループの読込み
        public static bool LoadGroupData(byte[] bufData)
        {
            // Dispatches on the IOside of the leading module header. NON_SIDE expects a file
            // header with a version, followed by a group block and a FIR block. OUTPUT is a
            // GroupDataPack buffer, passed whole to NewTypeGroupData. INPUT is the SaveGroupData
            // layout. Every read is preceded by a HasBytes check, and the method returns false on
            // a short buffer, a version mismatch or an unknown side.
            int tag_moduleSize = Marshal.SizeOf(typeof(kStruct.tag_module_header));
            int GrpSize = Marshal.SizeOf(typeof(kStruct.tag_Group));
            int tag_fir_saveSize = Marshal.SizeOf(typeof(kStruct.tag_fir_save));
            int tag_FileSize = Marshal.SizeOf(typeof(kStruct.tag_file_header));
            int tag_BlockSize = Marshal.SizeOf(typeof(kStruct.tag_block_header));

            kStruct.tag_Group[] GroupData;
            kStruct.tag_fir_save[] firData;

            int n = 0;

            if (!HasBytes(bufData, n, tag_moduleSize))
            {
                return false;
            }
            kStruct.tag_module_header tagPacket = (kStruct.tag_module_header)TConvert.BytesToStuct(bufData, n, typeof(kStruct.tag_module_header));
            n += tag_moduleSize;

            // In this branch the file header's version must equal GroupFileVersion before any
            // block is read.
            if (tagPacket.IOside == kStruct.IOside.NON_SIDE)
            {
                if (!HasBytes(bufData, n, tag_FileSize))
                {
                    return false;
                }
                kStruct.tag_file_header TagFileHeader = (kStruct.tag_file_header)TConvert.BytesToStuct(bufData, n, typeof(kStruct.tag_file_header));
                if (kStruct.GroupFileVersion != TagFileHeader.ver)
                {
                    return false;
                }
                n += tag_FileSize;

                // Group
                if (!HasBytes(bufData, n, tag_BlockSize))
                {
                    return false;
                }
                kStruct.tag_block_header tagBlockHeader = (kStruct.tag_block_header)TConvert.BytesToStuct(bufData, n, typeof(kStruct.tag_block_header));
                n += tag_BlockSize;
                // The count is widened to long before it is multiplied, so a large data_size
                // cannot overflow int in the length check.
                if (!HasBytes(bufData, n, (long)tagBlockHeader.data_size * GrpSize))
                {
                    return false;
                }
                GroupData = new kStruct.tag_Group[tagBlockHeader.data_size];
                for (UInt32 n2 = 0; n2 < tagBlockHeader.data_size; n2++)
                {
                    GroupData[n2] = (kStruct.tag_Group)TConvert.BytesToStuct(bufData, n, typeof(tag_Group));
                    n += GrpSize;
                }

                // GroupFIR
                if (!HasBytes(bufData, n, tag_BlockSize))
                {
                    return false;
                }
                tagBlockHeader = (kStruct.tag_block_header)TConvert.BytesToStuct(bufData, n, typeof(kStruct.tag_block_header));
                // The header has not been stepped over yet, so the check starts at n +
                // tag_BlockSize.
                if (!HasBytes(bufData, n + tag_BlockSize, (long)tagBlockHeader.data_size * tag_fir_saveSize))
                {
                    return false;
                }
                firData = new kStruct.tag_fir_save[tagBlockHeader.data_size];
                n += tag_BlockSize;
                for (UInt32 n3 = 0; n3 < tagBlockHeader.data_size; n3++)
                {
                    firData[n3] = (kStruct.tag_fir_save)TConvert.BytesToStuct(bufData, n, typeof(tag_fir_save));
                    n += tag_fir_saveSize;
                }
            }
            else if (tagPacket.IOside == IOside.OUTPUT)
            {
                
                // The whole buffer is passed, because NewTypeGroupData reads the leading module
                // header again at offset 0.
                NewTypeGroupData(bufData);
            }
            else if (tagPacket.IOside == IOside.INPUT)
            {
                // Negative counts from the header are rejected before arrays are allocated with
                // them. The byte total is computed in long to avoid overflow.
                if (tagPacket.GroupID < 0 || tagPacket.chindex < 0 ||
                    !HasBytes(bufData, n, (long)tagPacket.GroupID * GrpSize + (long)tagPacket.chindex * tag_fir_saveSize))
                {
                    return false;
                }
                GroupData = new kStruct.tag_Group[tagPacket.GroupID];
                firData = new kStruct.tag_fir_save[tagPacket.chindex];
                for (int n2 = 0; n2 < tagPacket.GroupID; n2++)
                {
                    GroupData[n2] = (kStruct.tag_Group)TConvert.BytesToStuct(bufData, n, typeof(tag_Group));
                    n += GrpSize;
                }
                for (int n3 = 0; n3 < tagPacket.chindex; n3++)
                {
                    firData[n3] = (kStruct.tag_fir_save)TConvert.BytesToStuct(bufData, n, typeof(tag_fir_save));
                    n += tag_fir_saveSize;
                }
                // The loaded groups replace the current table instead of being merged into it.
                putGroupDatatoArrayNew(tagPacket, GroupData, firData);
            }
            else
            {
                return false;
            }

            return true;
        }
        private static void putGroupDatatoArrayNew(tag_module_header hdr, tag_Group[] GroupData, tag_fir_save[] firData)
        {
            // groupCount becomes the saved count plus slot 0. Resizing to this length drops any
            // groups beyond it.
            groupCount = (int)(hdr.GroupID + 1);
            Array.Resize<tag_Group>(ref ManageGroup.arrGroupDevice, ManageGroup.groupCount);
            Array.Resize<tag_fir_data>(ref ManageGroup.arrFIRgroupData, ManageGroup.groupCount);
            // GroupAr is sized from arrGroupDevice.Length, which was just set to groupCount, so
            // all three arrays end up the same length.
            Array.Resize<GroupDevice>(ref DSPdata.GroupAr, ManageGroup.arrGroupDevice.Length);

            // Slot 0 gets a fresh GroupDevice, while arrGroupDevice[0] keeps its current contents.
            DSPdata.GroupAr[0]= new GroupDevice();
            for (int n = 1; n < ManageGroup.groupCount; n++)
            {
                // Saved group n - 1 goes to slot n, because saved groups are numbered from 0
                // without the placeholder.
                ManageGroup.arrGroupDevice[n] = GroupData[n - 1];
                // Unlike AddNewGroup, CreateGroup is not called on the new GroupDevice.
                DSPdata.GroupAr[n] = new GroupDevice(n, (int)ManageGroup.arrGroupDevice[n].ModelData.ID);
                // Copy GroupFIR data
                if (ManageGroup.arrGroupDevice[n].ModelData.Output_FIR > 0)
                {
                    // A new FIR array is allocated per group. Channels with no matching saved
                    // record keep default structs.
                    ManageGroup.arrFIRgroupData[n].OutputFIRdata = new kStruct.tag_NEW_fir[ManageGroup.arrGroupDevice[n].ModelData.Output_DSP];
                    for (int n5 = 0; n5 < ManageGroup.arrGroupDevice[n].ModelData.Output_DSP; n5++)
                    {
                        for (int n6 = 0; n6 < firData.Length; n6++)
                        {
                            kStruct.tag_fir_save fsave = firData[n6];
                            // Records are matched by compact group index n - 1 and channel. For
                            // example, a record saved with GroupID 1 and channel 2 lands in
                            // arrFIRgroupData[2].OutputFIRdata[2]. The search is linear over all
                            // records for each channel.
                            if (fsave.modData.GroupID == (n - 1) && fsave.modData.chindex == n5)
                            {
                                ManageGroup.arrFIRgroupData[n].OutputFIRdata[n5] = fsave.firData;
                                break;
                            }
                        }
                    }
                }

            }
        }
        // FIR保存ファイルから読込む場合
        public static bool NewTypeGroupData(byte[] bufData)
        {
            // Reads a GroupDataPack buffer and merges it into the current table. Each record goes
            // to an existing group with the same name and model ID, or to a new group appended at
            // the end, and its blocks are handed to that group's GroupDevice Import methods.
            // Groups not in the buffer are left untouched.
            if (bufData.Length < kStruct.TagModuleHeaderLen)
            {
                return false;
            }

            int bufPTR = 0;

            // This first read looks only at the header's DeviceID field. The loop below reads the
            // same header again as hdr2, since bufPTR also starts at 0.
            kStruct.tag_module_header hdr = (kStruct.tag_module_header)TConvert.BytesToStuct(bufData, 0, typeof(kStruct.tag_module_header));
            // The outer module header carries groupCount in DeviceID, as written by
            // GroupDataPack. Slot 0 is not packed, so the record count is one less.
            int recordCount = (int)hdr.DeviceID - 1;
            bool NG = true;
            int tag_geqSize = Marshal.SizeOf(typeof(DataStruct.tag_geq));
            int tag_dynamicSize = Marshal.SizeOf(typeof(DataStruct.tag_dynamic_exp));
            int tag_firSize = Marshal.SizeOf(typeof(kStruct.tag_NEW_fir));
            int tag_PortSize = Marshal.SizeOf(typeof(DataStruct.tag_port));
            int tag_memberSize = Marshal.SizeOf(typeof(kStruct.tag_Member));
            int tag_hdrSize = Marshal.SizeOf(typeof(GroupFileHeader));
            int tag_inputStructSize = Marshal.SizeOf(typeof(DataStruct.tag_new_input));
            int tag_outputStructSize = Marshal.SizeOf(typeof(DataStruct.tag_new_output));


            for (int n = 0; n < recordCount; n++)
            {
                //  input
                DataStruct.tag_new_input[] dataInput = new DataStruct.tag_new_input[0];
                DataStruct.tag_new_output[] dataOutput = new DataStruct.tag_new_output[0];
                DataStruct.tag_geq[] dataInputGEQ = new DataStruct.tag_geq[0];
                DataStruct.tag_geq[] dataOutputGEQ = new DataStruct.tag_geq[0];
                DataStruct.tag_dynamic_exp[] dataInputDynamic = new DataStruct.tag_dynamic_exp[0];
                DataStruct.tag_dynamic_exp[] dataOutputDynamic_rms = new DataStruct.tag_dynamic_exp[0];
                DataStruct.tag_dynamic_exp[] dataOutputDynamic_peak = new DataStruct.tag_dynamic_exp[0];
                kStruct.tag_NEW_fir[] dataInputFir = new kStruct.tag_NEW_fir[0];
                kStruct.tag_NEW_fir[] dataOutputFir = new kStruct.tag_NEW_fir[0];
                DataStruct.tag_port[] inputPortAnalog = new DataStruct.tag_port[0];
                DataStruct.tag_port[] inputPortDigital = new DataStruct.tag_port[0];
                DataStruct.tag_port[] outputPortAnalog = new DataStruct.tag_port[0];
                DataStruct.tag_port[] outputPortDigital = new DataStruct.tag_port[0];
                tag_Member[] GroupMember = new tag_Member[255];

                // Checks room for the module header plus a current-size group header before
                // reading either. bufPTR then advances by sizes computed from the group header,
                // not by hdr2.chindex.
                if (!HasBytes(bufData, bufPTR, (long)kStruct.TagModuleHeaderLen + tag_hdrSize))
                {
                    return false;
                }
                kStruct.tag_module_header hdr2 = (kStruct.tag_module_header)TConvert.BytesToStuct(bufData, bufPTR, typeof(kStruct.tag_module_header));
                bufPTR += kStruct.TagModuleHeaderLen;

                GroupFileHeader hdrGRP = (GroupFileHeader)TConvert.BytesToStuct(bufData, bufPTR, typeof(GroupFileHeader));
                // A stride smaller than the current struct would make each read run into the next
                // item, so such a record is rejected. Larger stored sizes are accepted, and the
                // extra bytes are skipped by advancing with the stored size. For example, if the
                // stored input size is 8 bytes bigger, each read takes the leading bytes and skips
                // those 8.
                if (hdrGRP.tagFhdrSize < tag_hdrSize ||
                    hdrGRP.tag_inputSize < tag_inputStructSize ||
                    hdrGRP.tag_outputSize < tag_outputStructSize)
                {
                    return false;
                }
                // Bytes this record must still hold, counted from the start of its group header.
                // Each GEQ, dynamics and FIR block counts per channel whether or not its flag is
                // set, because getGroupData always writes it. The member table always counts as 255
                // entries. Example: 2 inputs, 4 outputs: header + 255 members + 2 input structs +
                // 4 output structs + 6 GEQ + 10 dynamics + 6 FIR blocks, plus the ports.
                long sectionSize = (long)hdrGRP.tagFhdrSize + (long)tag_memberSize * 255
                    + (long)hdrGRP.inputNUM * hdrGRP.tag_inputSize
                    + (long)hdrGRP.outputNUM * hdrGRP.tag_outputSize
                    + (long)hdrGRP.inputNUM * tag_geqSize
                    + (long)hdrGRP.outputNUM * tag_geqSize
                    + (long)hdrGRP.inputNUM * tag_dynamicSize
                    + (long)hdrGRP.outputNUM * tag_dynamicSize
                    + (long)hdrGRP.outputNUM * tag_dynamicSize
                    + (long)hdrGRP.inputNUM * tag_firSize
                    + (long)hdrGRP.outputNUM * tag_firSize
                    + ((long)hdrGRP.inputPortAnalog + hdrGRP.inputPortDante
                        + hdrGRP.outputPortAnalog + hdrGRP.outputPortDante) * tag_PortSize;
                if (!HasBytes(bufData, bufPTR, sectionSize))
                {
                    return false;
                }
                // Stepping by the stored header size passes over a header longer than this struct.
                bufPTR += hdrGRP.tagFhdrSize;

                // All 255 member entries are read, matching the fixed table that getGroupData
                // writes.
                for (int n2 = 0; n2 < 255; n2++)
                {
                    GroupMember[n2] = (tag_Member)TConvert.BytesToStuct(bufData, bufPTR, typeof(tag_Member));
                    bufPTR += tag_memberSize;
                }




                // A count of 0 gives an empty array, and the matching import below is skipped.
                dataInput = new DataStruct.tag_new_input[hdrGRP.inputNUM];
                for (int ch = 0; ch < hdrGRP.inputNUM; ch++)
                {
                    dataInput[ch] = (DataStruct.tag_new_input)TConvert.BytesToStuct(bufData, bufPTR, typeof(DataStruct.tag_new_input));
                    bufPTR += hdrGRP.tag_inputSize;
                }

                dataOutput = new DataStruct.tag_new_output[hdrGRP.outputNUM];
                for (int ch = 0; ch < hdrGRP.outputNUM; ch++)
                {
                    dataOutput[ch] = (DataStruct.tag_new_output)TConvert.BytesToStuct(bufData, bufPTR, typeof(DataStruct.tag_new_output));
                    bufPTR += hdrGRP.tag_outputSize;
                }

                if (hdrGRP.inputGEQ > 0)
                {
                    dataInputGEQ = new DataStruct.tag_geq[hdrGRP.inputNUM];
                    for (int ch = 0; ch < hdrGRP.inputNUM; ch++)
                    {
                        dataInputGEQ[ch] = (DataStruct.tag_geq)TConvert.BytesToStuct(bufData, bufPTR, typeof(DataStruct.tag_geq));
                        bufPTR += tag_geqSize;
                    }
                }
                else
                {
                    // When the flag is 0 the block is still skipped by channel count, keeping
                    // bufPTR aligned with what getGroupData wrote.
                    bufPTR += hdrGRP.inputNUM * tag_geqSize;
                }

                if (hdrGRP.outputGEQ > 0)
                {
                    dataOutputGEQ = new DataStruct.tag_geq[hdrGRP.outputNUM];
                    for (int ch = 0; ch < hdrGRP.outputNUM; ch++)
                    {
                        dataOutputGEQ[ch] = (DataStruct.tag_geq)TConvert.BytesToStuct(bufData, bufPTR, typeof(DataStruct.tag_geq));
                        bufPTR += tag_geqSize;
                    }
                }
                else
                {
                    bufPTR += hdrGRP.outputNUM * tag_geqSize;
                }

                // Any non-zero format value reads the block. The writer fills output RMS and peak
                // data only for ADAU1452_LIMIT, so other non-zero formats read zero-filled
                // entries.
                if (hdrGRP.InputDynamic > 0)
                {
                    dataInputDynamic = new DataStruct.tag_dynamic_exp[hdrGRP.inputNUM];
                    for (int ch = 0; ch < hdrGRP.inputNUM; ch++)
                    {
                        dataInputDynamic[ch] = (DataStruct.tag_dynamic_exp)TConvert.BytesToStuct(bufData, bufPTR, typeof(DataStruct.tag_dynamic_exp));
                        bufPTR += tag_dynamicSize;
                    }
                }
                else
                {
                    bufPTR += hdrGRP.inputNUM * tag_dynamicSize;
                }

                if (hdrGRP.RMSlimiter > 0)
                {
                    dataOutputDynamic_rms = new DataStruct.tag_dynamic_exp[hdrGRP.outputNUM];
                    for (int ch = 0; ch < hdrGRP.outputNUM; ch++)
                    {
                        dataOutputDynamic_rms[ch] = (DataStruct.tag_dynamic_exp)TConvert.BytesToStuct(bufData, bufPTR, typeof(DataStruct.tag_dynamic_exp));
                        bufPTR += tag_dynamicSize;
                    }
                }
                else
                {
                    bufPTR += hdrGRP.outputNUM * tag_dynamicSize;
                }

                if (hdrGRP.Peaklimiter > 0)
                {
                    dataOutputDynamic_peak = new DataStruct.tag_dynamic_exp[hdrGRP.outputNUM];
                    for (int ch = 0; ch < hdrGRP.outputNUM; ch++)
                    {
                        dataOutputDynamic_peak[ch] = (DataStruct.tag_dynamic_exp)TConvert.BytesToStuct(bufData, bufPTR, typeof(DataStruct.tag_dynamic_exp));
                        bufPTR += tag_dynamicSize;
                    }
                }
                else
                {
                    bufPTR += hdrGRP.outputNUM * tag_dynamicSize;
                }

                if (hdrGRP.inputFIR > 0)
                {
                    dataInputFir = new tag_NEW_fir[hdrGRP.inputNUM];
                    for (int ch = 0; ch < hdrGRP.inputNUM; ch++)
                    {
                        dataInputFir[ch] = (kStruct.tag_NEW_fir)TConvert.BytesToStuct(bufData, bufPTR, typeof(kStruct.tag_NEW_fir));
                        bufPTR += tag_firSize;
                    }
                }
                else
                {
                    bufPTR += hdrGRP.inputNUM * tag_firSize;
                }

                if (hdrGRP.outputFIR > 0)
                {
                    dataOutputFir = new tag_NEW_fir[hdrGRP.outputNUM];
                    for (int ch = 0; ch < hdrGRP.outputNUM; ch++)
                    {
                        dataOutputFir[ch] = (kStruct.tag_NEW_fir)TConvert.BytesToStuct(bufData, bufPTR, typeof(kStruct.tag_NEW_fir));
                        bufPTR += tag_firSize;
                    }
                }
                else
                {
                    bufPTR += hdrGRP.outputNUM * tag_firSize;
                }


                // Port blocks are always present and are read by their counts. A count of 0 gives
                // an empty array.
                inputPortAnalog = new DataStruct.tag_port[hdrGRP.inputPortAnalog];
                for (int ch = 0; ch < hdrGRP.inputPortAnalog; ch++)
                {
                    inputPortAnalog[ch] = (DataStruct.tag_port)TConvert.BytesToStuct(bufData, bufPTR, typeof(DataStruct.tag_port));
                    bufPTR += tag_PortSize;
                }

                inputPortDigital = new DataStruct.tag_port[hdrGRP.inputPortDante];
                for (int ch = 0; ch < hdrGRP.inputPortDante; ch++)
                {
                    inputPortDigital[ch] = (DataStruct.tag_port)TConvert.BytesToStuct(bufData, bufPTR, typeof(DataStruct.tag_port));
                    bufPTR += tag_PortSize;
                }

                outputPortAnalog = new DataStruct.tag_port[hdrGRP.outputPortAnalog];
                for (int ch = 0; ch < hdrGRP.outputPortAnalog; ch++)
                {
                    outputPortAnalog[ch] = (DataStruct.tag_port)TConvert.BytesToStuct(bufData, bufPTR, typeof(DataStruct.tag_port));
                    bufPTR += tag_PortSize;
                }

                outputPortDigital = new DataStruct.tag_port[hdrGRP.outputPortDante];
                for (int ch = 0; ch < hdrGRP.outputPortDante; ch++)
                {
                    outputPortDigital[ch] = (DataStruct.tag_port)TConvert.BytesToStuct(bufData, bufPTR, typeof(DataStruct.tag_port));
                    bufPTR += tag_PortSize;
                }

                int groupID = 0;
                // Matches an existing group by both name and model ID, searching from slot 1, and
                // the first match wins. A name match with a different model creates a separate
                // group.
                for (int n2 = 1; n2 < ManageGroup.groupCount; n2++)
                {
                    if (ManageGroup.arrGroupDevice[n2].Name == hdrGRP.GroupName)
                    {
                        if (ManageGroup.arrGroupDevice[n2].ModelData.ID == hdrGRP.DeviceModelID)
                        {
                            groupID = n2;
                            break;
                        }
                    }
                }
                // With no match, a new group is built the same way AddNewGroup builds one, but
                // without notifying other PCs or setting the control response.
                if (groupID == 0)
                {
                    Array.Resize<tag_Group>(ref ManageGroup.arrGroupDevice, ManageGroup.groupCount + 1);
                    Array.Resize<tag_fir_data>(ref ManageGroup.arrFIRgroupData, ManageGroup.groupCount + 1);
                    Array.Resize<GroupDevice>(ref DSPdata.GroupAr, ManageGroup.groupCount + 1);

                    // The new ID is the old groupCount, taken after the three arrays have been
                    // grown so the slot exists.
                    groupID = ManageGroup.groupCount;
                    ManageGroup.groupCount++;

                    kStruct.Device_Model devData = DSPdata.GETmodelData((int)hdrGRP.DeviceModelID);
                    ManageGroup.arrGroupDevice[groupID] = new tag_Group(1);
                    ManageGroup.arrGroupDevice[groupID].Parameter = new DataStruct.tag_parameters(0);
                    ManageGroup.arrGroupDevice[groupID].ID = groupID;
                    ManageGroup.arrGroupDevice[groupID].Name = hdrGRP.GroupName;
                    ManageGroup.arrGroupDevice[groupID].Detail = hdrGRP.GroupDetail;
                    ManageGroup.arrGroupDevice[groupID].gType = hdrGRP.GroupType;
                    ManageGroup.arrGroupDevice[groupID].Parameter = DSPdata.DefaultParam(hdrGRP.DeviceModelID);
                    ManageGroup.arrGroupDevice[groupID].ModelData = devData;
                    DSPdata.GroupAr[groupID] = new GroupDevice(groupID, hdrGRP.DeviceModelID);
                    DSPdata.GroupAr[groupID].CreateGroup();
                }
                    
                if(NG)
                {
                    // Members are always imported. Each other block is imported only when its
                    // count or flag is non-zero, so a block the file does not carry leaves the
                    // group's current values in place.
                    DSPdata.GroupAr[groupID].ImportMember(GroupMember);

                    if (hdrGRP.inputNUM > 0)
                    {
                        DSPdata.GroupAr[groupID].ImportInputData(dataInput,(int)hdrGRP.inputNUM);
                    }

                    if (hdrGRP.outputNUM > 0)
                    {
                        DSPdata.GroupAr[groupID].ImportOutputData(dataOutput, hdrGRP.outputNUM);
                    }

                    if (hdrGRP.inputGEQ > 0)
                    {
                        DSPdata.GroupAr[groupID].ImportInputGEQData(dataInputGEQ, hdrGRP.inputNUM);
                    }


                    if (hdrGRP.outputGEQ > 0)
                    {
                        DSPdata.GroupAr[groupID].ImportOutputGEQData(dataOutputGEQ, hdrGRP.outputNUM);
                    }

                    if (hdrGRP.InputDynamic > 0)
                    {
                        DSPdata.GroupAr[groupID].ImportInputDynamic(dataInputDynamic, hdrGRP.inputNUM);
                    }

                    if (hdrGRP.RMSlimiter > 0)
                    {
                        DSPdata.GroupAr[groupID].ImportOutputDynamicRMS(dataOutputDynamic_rms, hdrGRP.outputNUM);
                    }

                    if (hdrGRP.Peaklimiter > 0)
                    {
                        DSPdata.GroupAr[groupID].ImportOutputDynamicPEAK(dataOutputDynamic_peak, hdrGRP.outputNUM);
                    }

                    if (hdrGRP.inputFIR > 0)
                    {
                        DSPdata.GroupAr[groupID].ImportInputFIRData(dataInputFir, hdrGRP.inputNUM);
                    }


                    if (hdrGRP.outputFIR > 0)
                    {
                        DSPdata.GroupAr[groupID].ImportOutputFIRData(dataOutputFir, hdrGRP.outputNUM);
                    }


                    if (hdrGRP.inputPortAnalog > 0)
                    {
                        DSPdata.GroupAr[groupID].ImportInputPortAnalog(inputPortAnalog, hdrGRP.inputPortAnalog);
                    }

                    if (hdrGRP.inputPortDante > 0)
                    {
                        DSPdata.GroupAr[groupID].ImportInputPortDigital(inputPortDigital, hdrGRP.inputPortDante);
                    }


                    if (hdrGRP.outputPortAnalog > 0)
                    {
                        DSPdata.GroupAr[groupID].ImportOutputPortAnalog(outputPortAnalog, hdrGRP.outputPortAnalog);
                    }


                    if (hdrGRP.outputPortDante > 0)
                    {
                        DSPdata.GroupAr[groupID].ImportOutputPortDigital(outputPortDigital, hdrGRP.outputPortDante);
                    }
                }

            }
            return true;
        }

        /// <summary>
        /// True only when the range from offset to offset + size lies inside buf. For example, with
        /// a 100-byte buffer and offset 90, size 10 passes and size 11 fails. A negative offset or
        /// size always fails, and the long sum cannot overflow for an int offset.
        /// </summary>
        private static bool HasBytes(byte[] buf, int offset, long size)
        {
            return offset >= 0 && size >= 0 && offset + size <= buf.Length;
        }
        #endregion
    }
}
