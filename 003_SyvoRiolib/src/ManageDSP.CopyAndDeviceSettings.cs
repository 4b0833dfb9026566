/*
 * Pushes a stored output channel into a DSP device or group, copies channel and port settings
 * inside the local device cache, and sends single device settings such as names, presets, group,
 * colour, brightness, battery and wifi through sendUDP. In the import path, the values that the
 * send calls are not handed (limiter, EQ, crossover and group data) are first written into
 * DSPdata.arrDevice or ManageGroup.arrGroupDevice, and every send is followed by ResWaitLoop(hdr).
 * The copy helpers rebuild a struct from a fixed-length byte image through TConvert. A GroupID
 * above zero targets the group cache and its members; zero or less targets one device.
 */
using System;
using static SyvoRio.lib.ConnDSP;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib
{
    public partial class ManageDSP : ConnDSP
    {
        /// <summary>
        /// Дата оруулна 导入数据
        /// </summary>
        public static void ImportDeviceOutputData(tag_module_header hdr, DataStruct.tag_new_output tmpData)
        {
            // headerSave is the header variant with IOside set to OUTPUT; it is used for the
            // whole-channel, gain, phase and EQ sends, while the delay, limiter, crossover and
            // wait calls take hdr or its fields as passed in.
            tag_module_header headerSave = hdr;
            headerSave.IOside = IOside.OUTPUT;
            // The complete channel struct is sent first only when the device model loads scenes as
            // channel data; the per-parameter sends below run either way.
            if (DSPdata.arrDevice[hdr.DeviceID].ModelData.SceneLoadType == kStruct.SceneLoad_TYPE.ChannelData)
            {
                TAG_NEW_OUTPUT_SEND(headerSave, tmpData);
            }
            // Delay is sent only for models reporting Output_Delay above zero; the millisecond
            // value and the bypass flag are separate sends, each followed by a wait.
            if (DSPdata.GETmodelData(hdr).Output_Delay > 0)
            {
                OUTPUT_DELAY(hdr.DeviceID, hdr.chindex, hdr.GroupID, tmpData.Delay.ms);
                ResWaitLoop(hdr);
                OUTPUT_DELAY_BYPASS(hdr.DeviceID, hdr.chindex, hdr.GroupID, tmpData.Delay.bypass);
                ResWaitLoop(hdr);
            }
            // Gain and polarity go straight from tmpData into the call, so they need no cache
            // write beforehand.
            OUTPUT_GAIN(headerSave, tmpData.Gain);
            ResWaitLoop(hdr);
            OUTPUT_PHASE(headerSave, tmpData.pol);
            ResWaitLoop(hdr);
            // OUTPUT_LIMIT below receives only the header and a parameter selector, so the RMS and
            // peak limiter values are stored in the cache first; for a group, the group entry and
            // each member device entry get the same values.
            if (hdr.GroupID > 0)
            {
                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit = tmpData.rms_limit;
                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit = tmpData.peak_limit;
                // MemberCount is read once into loopTo, and each MemberData[i].id is used as an
                // index into DSPdata.arrDevice, so every member id must be a valid device slot;
                // with MemberCount 0 only the group entry is updated.
                for (int i = 0, loopTo = ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i < loopTo; i++)
                {
                var member =
                                ManageGroup
                                    .arrGroupDevice[hdr.GroupID]
                                    .MemberData[i];

                            int deviceId =
                                member.id;
                    DSPdata.arrDevice[deviceId].OutputData[hdr.chindex].rms_limit = tmpData.rms_limit;
                    DSPdata.arrDevice[deviceId].OutputData[hdr.chindex].peak_limit = tmpData.peak_limit;
                }
            }
            else
            {
                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit = tmpData.rms_limit;
                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit = tmpData.peak_limit;
            }
            // Five limiter parameters are sent one at a time in this order, each followed by
            // ResWaitLoop(hdr): RMS bypass, peak bypass, peak threshold, peak hold and peak decay.
            OUTPUT_LIMIT(hdr, Limiter_Param_Type.RMS_Bypass);
            ResWaitLoop(hdr);
            OUTPUT_LIMIT(hdr, Limiter_Param_Type.PEAK_Bypass_Thru);
            ResWaitLoop(hdr);
            OUTPUT_LIMIT(hdr, Limiter_Param_Type.PEAK_ThreshHold);
            ResWaitLoop(hdr);
            OUTPUT_LIMIT(hdr, Limiter_Param_Type.PEAK_Hold);
            ResWaitLoop(hdr);
            OUTPUT_LIMIT(hdr, Limiter_Param_Type.PEAK_Decay);
            ResWaitLoop(hdr);
            // EQCnt comes from the model data of the group or device, the same entry that receives
            // EQ, XOVER and Group from tmpData; the EQ and crossover sends below are given no
            // values, which is why these assignments come before them.
            int EQCnt;
            if (hdr.GroupID > 0)
            {
                EQCnt = ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Output_EQ;
                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].EQ = tmpData.EQ;
                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].XOVER = tmpData.XOVER;
                ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Group = tmpData.Group;
            }
            else
            {
                EQCnt = DSPdata.arrDevice[hdr.DeviceID].ModelData.Output_EQ;
                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].EQ = tmpData.EQ;
                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].XOVER = tmpData.XOVER;
                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Group = tmpData.Group;
            }
            // Each band gets five sends in the order Q, frequency, gain, type and band bypass;
            // with Output_EQ 8 that is 40 sends and 40 waits. EQCnt 0 skips the loop, but the
            // master bypass send still runs.
            for (int i = 0; i < EQCnt; i++)
            {
                SEND_EQ(headerSave, i, EQ_CMD.Q);
                ResWaitLoop(hdr);
                SEND_EQ(headerSave, i, EQ_CMD.FREQ);
                ResWaitLoop(hdr);
                SEND_EQ(headerSave, i, EQ_CMD.GAIN);
                ResWaitLoop(hdr);
                SEND_EQ(headerSave, i, EQ_CMD.TYPE);
                ResWaitLoop(hdr);
                SEND_EQ(headerSave, i, EQ_CMD.BAND_BYPASS);
                ResWaitLoop(hdr);
            }
            // The master bypass is sent once after all bands, with band index 0.
            SEND_EQ(headerSave, 0, EQ_CMD.MASTER_BYPASS);
            ResWaitLoop(hdr);
            // The crossover goes out as six separate parameters: high-pass frequency, type and
            // bypass, then low-pass frequency, type and bypass, each followed by a wait.
            OUTPUT_XOVER(hdr.GroupID, hdr.DeviceID, IOside.INPUT, hdr.chindex, 0, EQ_CMD.HP_FREQ);
            ResWaitLoop(hdr);
            OUTPUT_XOVER(hdr.GroupID, hdr.DeviceID, IOside.INPUT, hdr.chindex, 0, EQ_CMD.HP_TYPE);
            ResWaitLoop(hdr);
            OUTPUT_XOVER(hdr.GroupID, hdr.DeviceID, IOside.INPUT, hdr.chindex, 0, EQ_CMD.HP_BYPASS);
            ResWaitLoop(hdr);
            OUTPUT_XOVER(hdr.GroupID, hdr.DeviceID, IOside.INPUT, hdr.chindex, 0, EQ_CMD.LP_FREQ);
            ResWaitLoop(hdr);
            OUTPUT_XOVER(hdr.GroupID, hdr.DeviceID, IOside.INPUT, hdr.chindex, 0, EQ_CMD.LP_TYPE);
            ResWaitLoop(hdr);
            OUTPUT_XOVER(hdr.GroupID, hdr.DeviceID, IOside.INPUT, hdr.chindex, 0, EQ_CMD.LP_BYPASS);
            ResWaitLoop(hdr);
            // Linking runs last, after all parameters are sent: a group links its own output
            // channel and then the same channel index on each member device; a single device links
            // only itself.
            if (hdr.GroupID > 0)
            {
                LINK_GROUP_OUTPUT(hdr.GroupID, hdr.chindex);
                for (int i = 0, loopTo3 = ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i < loopTo3; i++)
                    LINK_DEVICE_OUTPUT(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].id, hdr.chindex);
            }
            else
            {

                LINK_DEVICE_OUTPUT(hdr.DeviceID, hdr.chindex);
            }
        }

        /// <summary>
        /// With SendAll true the call is the same as the two-argument overload. With false it runs
        /// the same sequence except the whole-channel send, which is skipped whatever the model's
        /// SceneLoadType, so only the per-parameter sends reach the device.
        /// </summary>
        public static void ImportDeviceOutputData(tag_module_header hdr, DataStruct.tag_new_output tmpData, bool SendAll)
        {
            if (SendAll == true)
            {
                ImportDeviceOutputData(hdr, tmpData);
            }
            else
            {
                // As in the two-argument overload, headerSave differs from hdr only in IOside
                // OUTPUT and feeds the gain, phase and EQ sends.
                tag_module_header headerSave = hdr;
                headerSave.IOside = IOside.OUTPUT;
                if (DSPdata.GETmodelData(hdr).Output_Delay > 0)
                {
                    OUTPUT_DELAY(hdr.DeviceID, hdr.chindex, hdr.GroupID, tmpData.Delay.ms);
                    ResWaitLoop(hdr);
                    OUTPUT_DELAY_BYPASS(hdr.DeviceID, hdr.chindex, hdr.GroupID, tmpData.Delay.bypass);
                    ResWaitLoop(hdr);
                }
                OUTPUT_GAIN(headerSave, tmpData.Gain);
                ResWaitLoop(hdr);
                OUTPUT_PHASE(headerSave, tmpData.pol);
                ResWaitLoop(hdr);
                // Limiter values go into the cache before OUTPUT_LIMIT, which takes no values of
                // its own; for a group, the group entry and every member device entry get them.
                if (hdr.GroupID > 0)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit = tmpData.rms_limit;
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit = tmpData.peak_limit;
                    for (int i = 0, loopTo = ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i < loopTo; i++)
                    {

                        int deviceId = ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].id;
                        DSPdata.arrDevice[deviceId].OutputData[hdr.chindex].rms_limit = tmpData.rms_limit;
                        DSPdata.arrDevice[deviceId].OutputData[hdr.chindex].peak_limit = tmpData.peak_limit;
                    }
                }
                else
                {
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit = tmpData.rms_limit;
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit = tmpData.peak_limit;
                }
                OUTPUT_LIMIT(hdr, Limiter_Param_Type.RMS_Bypass);
                ResWaitLoop(hdr);
                OUTPUT_LIMIT(hdr, Limiter_Param_Type.PEAK_Bypass_Thru);
                ResWaitLoop(hdr);
                OUTPUT_LIMIT(hdr, Limiter_Param_Type.PEAK_ThreshHold);
                ResWaitLoop(hdr);
                OUTPUT_LIMIT(hdr, Limiter_Param_Type.PEAK_Hold);
                ResWaitLoop(hdr);
                OUTPUT_LIMIT(hdr, Limiter_Param_Type.PEAK_Decay);
                ResWaitLoop(hdr);
                int EQCnt;
                // EQ, XOVER and Group are stored before the EQ and crossover sends for the same
                // reason; EQCnt comes from the targeted model data, and 0 leaves only the master
                // bypass send.
                if (hdr.GroupID > 0)
                {
                    EQCnt = ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Output_EQ;
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].EQ = tmpData.EQ;
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].XOVER = tmpData.XOVER;
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Group = tmpData.Group;
                }
                else
                {
                    EQCnt = DSPdata.arrDevice[hdr.DeviceID].ModelData.Output_EQ;
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].EQ = tmpData.EQ;
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].XOVER = tmpData.XOVER;
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Group = tmpData.Group;
                }
                for (int i = 0; i < EQCnt; i++)
                {
                    SEND_EQ(headerSave, i, EQ_CMD.Q);
                    ResWaitLoop(hdr);
                    SEND_EQ(headerSave, i, EQ_CMD.FREQ);
                    ResWaitLoop(hdr);
                    SEND_EQ(headerSave, i, EQ_CMD.GAIN);
                    ResWaitLoop(hdr);
                    SEND_EQ(headerSave, i, EQ_CMD.TYPE);
                    ResWaitLoop(hdr);
                    SEND_EQ(headerSave, i, EQ_CMD.BAND_BYPASS);
                    ResWaitLoop(hdr);
                }
                SEND_EQ(headerSave, 0, EQ_CMD.MASTER_BYPASS);
                ResWaitLoop(hdr);
                OUTPUT_XOVER(hdr.GroupID, hdr.DeviceID, IOside.INPUT, hdr.chindex, 0, EQ_CMD.HP_FREQ);
                ResWaitLoop(hdr);
                OUTPUT_XOVER(hdr.GroupID, hdr.DeviceID, IOside.INPUT, hdr.chindex, 0, EQ_CMD.HP_TYPE);
                ResWaitLoop(hdr);
                OUTPUT_XOVER(hdr.GroupID, hdr.DeviceID, IOside.INPUT, hdr.chindex, 0, EQ_CMD.HP_BYPASS);
                ResWaitLoop(hdr);
                OUTPUT_XOVER(hdr.GroupID, hdr.DeviceID, IOside.INPUT, hdr.chindex, 0, EQ_CMD.LP_FREQ);
                ResWaitLoop(hdr);
                OUTPUT_XOVER(hdr.GroupID, hdr.DeviceID, IOside.INPUT, hdr.chindex, 0, EQ_CMD.LP_TYPE);
                ResWaitLoop(hdr);
                OUTPUT_XOVER(hdr.GroupID, hdr.DeviceID, IOside.INPUT, hdr.chindex, 0, EQ_CMD.LP_BYPASS);
                ResWaitLoop(hdr);
                // Group links come before the member device links, matching the two-argument
                // overload.
                if (hdr.GroupID > 0)
                {
                    LINK_GROUP_OUTPUT(hdr.GroupID, hdr.chindex);
                    for (int i = 0, loopTo3 = ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; i < loopTo3; i++)
                        LINK_DEVICE_OUTPUT(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[i].id, hdr.chindex);
                }
                else
                {

                    LINK_DEVICE_OUTPUT(hdr.DeviceID, hdr.chindex);
                }
            }
        }
        public static void ImportGEQdata(tag_module_header hdr, DataStruct.tag_geq tmpData)
        {
        }

        /// <summary>
        /// Turns the device's flat 16-entry matrix into per-input routing bits: entry inch*4+oNo
        /// decides bit oNo of InputData[inch].SendTO for inputs and outputs 0 to 3. Only the value
        /// 1 sets a bit and any other value clears it, so all sixteen bits are rewritten on each
        /// call.
        /// </summary>
        public static void MatrixConverter(int devIndex)
        {
            for (int inch = 0; inch < 4; inch++)
            {
                for (int oNo = 0; oNo < 4; oNo++)
                {
                    // Example: inch 2 and oNo 3 give Mno 11, and if matrix[11] is 1, bit 3 of
                    // input 2's SendTO is set.
                    int Mno = inch * 4 + oNo;
                    if (DSPdata.arrDevice[devIndex].Parameter.matrix[Mno] == 1)
                    {
                        DSPdata.arrDevice[devIndex].InputData[inch].SendTO = TConvert.SetUBit(DSPdata.arrDevice[devIndex].InputData[inch].SendTO, oNo, true);
                    }
                    else
                    {
                        DSPdata.arrDevice[devIndex].InputData[inch].SendTO = TConvert.SetUBit(DSPdata.arrDevice[devIndex].InputData[inch].SendTO, oNo, false);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the device as disconnected and replaces its Level and DSPlevel data with newly
        /// constructed structs; chkAbility in DSPdata.DeviceAr is cleared as well, and nothing is
        /// sent.
        /// </summary>
        public static void SetDSPdisconnect(int dspID)
        {
            DSPdata.arrDevice[dspID].dev_Mode = DEV_MODE.DIS_CONNETC;
            DSPdata.arrDevice[dspID].Level = new DataStruct.tag_level(4, 4);
            DSPdata.arrDevice[dspID].DSPlevel = new DataStruct.tag_dsp_level(1);
            DSPdata.DeviceAr[dspID].chkAbility = false;
        }


        /// <summary>
        /// Each copy helper serialises Source with TConvert.StructToBytes, copies exactly the fixed
        /// length held in its Tag...len field into a new buffer and rebuilds a struct of the
        /// matching typTag... type from it. Each length and type pair must match its struct;
        /// Array.Copy throws ArgumentException when the serialised image is shorter than that
        /// length, and any bytes past it are dropped.
        /// </summary>
        public static DataStruct.tag_eq copyEQ(DataStruct.tag_eq Source)
        {
            byte[] buffstr = new byte[TagEQlen];
            Array.Copy(TConvert.StructToBytes(Source), buffstr, TagEQlen);
            return (DataStruct.tag_eq)TConvert.BytesToStuct(buffstr, typTagEQ);
        }
        public static DataStruct.tag_geq copyGEQ(DataStruct.tag_geq Source)
        {
            byte[] buffstr = new byte[TagGEQlen];
            Array.Copy(TConvert.StructToBytes(Source), buffstr, TagGEQlen);
            return (DataStruct.tag_geq)TConvert.BytesToStuct(buffstr, typTagGEQ);
        }
        public static DataStruct.tag_delay copyDelay(DataStruct.tag_delay Source)
        {
            byte[] buffstr = new byte[TagDelaylen];
            Array.Copy(TConvert.StructToBytes(Source), buffstr, TagDelaylen);
            return (DataStruct.tag_delay)TConvert.BytesToStuct(buffstr, typTagDelay);
        }
        public static DataStruct.tag_crossover copyXover(DataStruct.tag_crossover Source)
        {
            byte[] buffstr = new byte[TagCrossoverlen];
            Array.Copy(TConvert.StructToBytes(Source), buffstr, TagCrossoverlen);
            return (DataStruct.tag_crossover)TConvert.BytesToStuct(buffstr, typTagCrossover);
        }
        public static DataStruct.tag_dynamic copyDynamic(DataStruct.tag_dynamic Source)
        {
            byte[] buffstr = new byte[TagDynamiclen];
            Array.Copy(TConvert.StructToBytes(Source), buffstr, TagDynamiclen);
            return (DataStruct.tag_dynamic)TConvert.BytesToStuct(buffstr, typTagDynamic);
        }
        /// <summary>
        /// This copyDynamic overload is picked by argument type and uses the EXP length and type
        /// pair instead of the plain dynamic one.
        /// </summary>
        public static DataStruct.tag_dynamic_exp copyDynamic(DataStruct.tag_dynamic_exp Source)
        {
            byte[] buffstr = new byte[TagDynamicEXPlen];
            Array.Copy(TConvert.StructToBytes(Source), buffstr, TagDynamicEXPlen);
            return (DataStruct.tag_dynamic_exp)TConvert.BytesToStuct(buffstr, typTagDynamicEXP);
        }
        /// <summary>
        /// copyDevice handles the kStruct device record, sized by TagDevicelen and rebuilt as
        /// typTagDevice.
        /// </summary>
        public static kStruct.tag_Device copyDevice(kStruct.tag_Device Source)
        {
            byte[] buffstr = new byte[TagDevicelen];
            Array.Copy(TConvert.StructToBytes(Source), buffstr, TagDevicelen);
            return (kStruct.tag_Device)TConvert.BytesToStuct(buffstr, typTagDevice);
        }
        public static DataStruct.tag_parameters copyParameter(DataStruct.tag_parameters Source)
        {
            byte[] buffstr = new byte[TagParameterlen];
            Array.Copy(TConvert.StructToBytes(Source), buffstr, TagParameterlen);
            return (DataStruct.tag_parameters)TConvert.BytesToStuct(buffstr, typTagParameter);
        }
        public static DataStruct.tag_new_input copyInputChannel(DataStruct.tag_new_input Source)
        {
            byte[] buffstr = new byte[TagNewInputLen];
            Array.Copy(TConvert.StructToBytes(Source), buffstr, TagNewInputLen);
            return (DataStruct.tag_new_input)TConvert.BytesToStuct(buffstr, typTagNewInput);
        }
        public static kStruct.tag_Device_Detail copyInputDetailChannel(kStruct.tag_Device_Detail Source)
        {
            byte[] buffstr = new byte[TagDeviceDetaillen];
            Array.Copy(TConvert.StructToBytes(Source), buffstr, TagDeviceDetaillen);
            return (kStruct.tag_Device_Detail)TConvert.BytesToStuct(buffstr, typTagDeviceDetail);
        }
        public static DataStruct.tag_port copyPort(DataStruct.tag_port Source)
        {
            byte[] buffstr = new byte[TagPortlen];
            Array.Copy(TConvert.StructToBytes(Source), buffstr, TagPortlen);
            return (DataStruct.tag_port)TConvert.BytesToStuct(buffstr, typTagPort);
        }
        public static DataStruct.tag_new_output copyOutputChannel(DataStruct.tag_new_output Source)
        {
            byte[] buffstr = new byte[TagNewOutputLen];
            Array.Copy(TConvert.StructToBytes(Source), buffstr, TagNewOutputLen);
            return (DataStruct.tag_new_output)TConvert.BytesToStuct(buffstr, typTagNewOutput);
        }
        public static DataStruct.tag_fir copyFIR(DataStruct.tag_fir sFir)
        {
            byte[] buffstr = new byte[TagFIRlen];
            Array.Copy(TConvert.StructToBytes(sFir), buffstr, TagFIRlen);
            return (DataStruct.tag_fir)TConvert.BytesToStuct(buffstr, typTagFIR);
        }
        /// <summary>
        /// This copyFIR overload takes the kStruct FIR layout and uses TagNewFIRLen; the DataStruct
        /// overload above uses TagFIRlen.
        /// </summary>
        public static kStruct.tag_NEW_fir copyFIR(kStruct.tag_NEW_fir sFir)
        {
            byte[] buffstr = new byte[TagNewFIRLen];
            Array.Copy(TConvert.StructToBytes(sFir), buffstr, TagNewFIRLen);
            return (kStruct.tag_NEW_fir)TConvert.BytesToStuct(buffstr, typTagNewFIR);
        }
        /// <summary>
        /// Sets the cached AliveCount back to 1 for the device; nothing is sent.
        /// </summary>
        public static void DSPaliveReset(int dspID)
        {
            DSPdata.arrDevice[dspID].AliveCount = 1;
        }
        /// <summary>
        /// Sends DevConfig to dspIP as one DEVICECONFIG_SET message; the cache is not touched here,
        /// so callers that need DSPdata updated do it themselves.
        /// </summary>
        public static void SaveDeviceConfig(string dspIP, DataStruct.tag_dev DevConfig)
        {
            sendUDP(dspIP, DataStruct.MsgType.DEVICECONFIG_SET, DevConfig, false);
        }
        /// <summary>
        /// Raises kStruct.DeviceManagePSBstop before sending, then sends only the DeviceDetail part
        /// of ReturnData to the IP cached for device id; the cached device entry itself is left as
        /// it was.
        /// </summary>
        public static void editDevice(int id, kStruct.tag_Device ReturnData)
        {
            string dspIP = DSPdata.arrDevice[id].devIPstring;
            kStruct.DeviceManagePSBstop = true;
            SaveDeviceConfig(dspIP, ReturnData.DeviceDetail);
        }
        /// <summary>
        /// The name is stored twice, as a trimmed char array inside DeviceDetail and as the plain
        /// string devName. Then the whole cached DeviceDetail is sent, so any other unsent edits in
        /// that record go to the device along with the name.
        /// </summary>
        public static void SET_DEVICE_NAME(tag_module_header hdr, string sName)
        {
            DSPdata.arrDevice[hdr.DeviceID].DeviceDetail.deviceName = kStruct.trimStringtoChar(sName);
            DSPdata.arrDevice[hdr.DeviceID].devName = sName;
            SaveDeviceConfig(DSPdata.arrDevice[hdr.DeviceID].devIPstring,
                  DSPdata.arrDevice[hdr.DeviceID].DeviceDetail);
        }

        /// <summary>
        /// The trimmed name is written into Parameter.preset_name and PresetName[presetNo], and
        /// DSPdata.preset_num takes the preset index before the PROC_DEIVE send with subcommand 1.
        /// val carries the index in slot 2 and the name travels as sName; CtrRES is set to
        /// PRESET_NAME_RES only after sendUDP returns.
        /// </summary>
        public static void PRESET_NAME(tag_module_header hdr, int presetNo, string name)
        {
            char[] sName = kStruct.trimStringtoChar(name);
            short[] val = [0, 0, 0, 0];
            val[0] = 0;
            val[1] = 0;
            val[2] = (short)presetNo;
            DSPdata.arrDevice[hdr.DeviceID].Parameter.preset_name = sName;
            DSPdata.arrDevice[hdr.DeviceID].PresetName[presetNo].name = name;
            DSPdata.arrDevice[hdr.DeviceID].PresetName[presetNo].charName = kStruct.trimStringtoChar(name);
            // The byte cast keeps only the low eight bits: presetNo 5 stays 5 and 260 becomes 4,
            // while val[2] holds 260 as a short.
            DSPdata.preset_num = (byte)presetNo;
            sendUDP(hdr.DeviceID, DataStruct.ProcID.PROC_DEIVE, (byte)1, val, sName);
            CtrRES = Ctr_Responce.PRESET_NAME_RES;
        }
        /// <summary>
        /// Prefixes the decimal preset number to the name before the text goes through
        /// trimStringtoChar: presetNo 3 and "Live" give "3Live".
        /// </summary>
        public static char[] PRESET_NAME_SEP(string name, int presetNo)
        {
            return kStruct.trimStringtoChar(presetNo.ToString() + name);
        }
        /// <summary>
        /// Sends a PROC_GROUP command with subcommand 14 and the group id in val[2], then stores
        /// the id in the cached Parameter.GroupID. The cache gets the low byte only: groupID 300 is
        /// sent as 300 in the short but cached as 44.
        /// </summary>
        public static void SetDSPgroup(int devID, int groupID)
        {
            short[] val = [1, 0, 0, 0];
            val[0] = 1;
            val[1] = 0;
            val[2] = (short)groupID;
            sendUDP(DSPdata.arrDevice[devID].devIPstring, DataStruct.ProcID.PROC_GROUP, (byte)14, val);
            DSPdata.arrDevice[devID].Parameter.GroupID = (byte)groupID;
        }

        /// <summary>
        /// The sub-model id is passed both as the sendUDP argument after the subcommand and as the
        /// first byte of the four-byte payload; the other three bytes stay 0.
        /// </summary>
        public static void SetSubModel(int dspID, byte SubModelID)
        {
            byte[] val = [0, 0, 0, 0];
            val[0] = SubModelID;
            sendUDP(dspID, DataStruct.cfg_ID.Device_BatteryATT_CFG, (byte)0, SubModelID, val);
        }
        /// <summary>
        /// Only requests the colour; no cached value changes here.
        /// </summary>
        public static void GET_DSP_COLOR(string dspIP)
        {
            sendUDP(dspIP, DataStruct.MsgType.GET_DSP_COLOR);
        }
        /// <summary>
        /// Sends the devColor already held in the cache for dspID, so the caller stores the new
        /// colour there first.
        /// </summary>
        public static void SET_DSP_COLOR(int dspID)
        {
            sendUDP(DSPdata.arrDevice[dspID].devIPstring, DataStruct.MsgType.SET_DSP_COLOR,
                DSPdata.arrDevice[dspID].devColor, false);
        }
        /// <summary>
        /// The payload order is cell type first, then cell count, the reverse of the parameter
        /// order.
        /// </summary>
        public static void SET_Battery_config(int devID, byte CellNum, byte CellType)
        {
            byte[] val = { CellType, CellNum };
            sendUDP(devID, DataStruct.cfg_ID.Device_BATTERY_CFG, (byte)0, 0, val);
        }
        public static void SetVolumeType(int dspID, int val)
        {
            sendUDP(DSPdata.arrDevice[dspID].devIPstring, DataStruct.MsgType.VOLUME_TYPE, val);
        }
        /// <summary>
        /// Reading and writing panel brightness use the same PANEL_BRIGHTNESS message with a
        /// 256-byte buffer. They differ in DSPdata.preset_num, set to 0 here and to 1 in
        /// SET_PANEL_Bright, and in the buffer, which is all zero for the read.
        /// </summary>
        public static void GET_PANEL_Bright(int devID)
        {
            DSPdata.preset_num = 0;
            byte[] Message = new byte[256];
            sendUDP(DSPdata.arrDevice[devID].devIPstring, DataStruct.MsgType.PANEL_BRIGHTNESS, Message);
        }
        /// <summary>
        /// The new level goes into byte 0 of the buffer and into the cached Brightness of DeviceAr
        /// before the send.
        /// </summary>
        public static void SET_PANEL_Bright(int devID, byte val)
        {
            byte[] Message = new byte[256];
            Message[0] = val;
            DSPdata.DeviceAr[devID].Brightness = val;
            DSPdata.preset_num = 1;
            sendUDP(DSPdata.arrDevice[devID].devIPstring, DataStruct.MsgType.PANEL_BRIGHTNESS, Message);
        }
        /// <summary>
        /// The byte state is sent as an int in a WIFI_STATUS message to the device's cached IP.
        /// </summary>
        public static void SetWifiStatus(int dspID, byte WifiState)
        {
            sendUDP(DSPdata.arrDevice[dspID].devIPstring, DataStruct.MsgType.WIFI_STATUS, (int)WifiState);
        }
        /// <summary>
        /// Unlike the other wifi calls, this one goes through the cfg_ID path with the device index
        /// and passes the name and password as strings without trimming.
        /// </summary>
        public static void SetWifiAP(int dspID, string apName, string apPass)
        {
            sendUDP(dspID, DataStruct.cfg_ID.DEVICE_WIFIMODE, (byte)1, 0, apName, apPass);
        }
        /// <summary>
        /// The password and AP password share the WIFI_STATUS message and differ only in the
        /// selector, 3 here and 5 in SetWifiAPpass; both texts pass through trimStringtoChar with
        /// 19.
        /// </summary>
        public static void SetWifiPassword(int dspID, string Passw)
        {
            char[] tmpChar = kStruct.trimStringtoChar(Passw, 19);
            sendUDP(DSPdata.arrDevice[dspID].devIPstring, DataStruct.MsgType.WIFI_STATUS, 3, tmpChar);
        }
        public static void SetWifiAPpass(int dspID, string apPass)
        {
            char[] tmpChar = kStruct.trimStringtoChar(apPass, 19);
            sendUDP(DSPdata.arrDevice[dspID].devIPstring, DataStruct.MsgType.WIFI_STATUS, 5, tmpChar);
        }

        /// <summary>
        /// Copies one port record within a single device's cached detail, and nothing is sent; a
        /// group header (GroupID above zero) does nothing. The source index counts analog ports
        /// first and digital ports after them, while DestinationCH indexes directly into the analog
        /// or digital array chosen by hdr.IOside.
        /// </summary>
        public static void COPY_PORT(tag_module_header hdr, int SourchCH, int DestinationCH)
        {
            DataStruct.tag_port tmpPort = new DataStruct.tag_port();
            int inanacnt = DSPdata.arrDevice[hdr.DeviceID].ModelData.input_port_analog;
            int outanacnt = (DSPdata.arrDevice[hdr.DeviceID].ModelData.output_port_analog);
            if (hdr.GroupID <= 0)
            {
                // Example with 4 analog inputs: SourchCH 2 reads PortInputAnalog[2] and SourchCH 5
                // reads PortInputDigital[1]; with IOside PORT_DIGITAL_INPUT and DestinationCH 0,
                // the copy lands in PortInputDigital[0]. IOside values other than the four port
                // sides leave the cache unchanged.
                if ((hdr.IOside == kStruct.IOside.PORT_ANA_INPUT | hdr.IOside == kStruct.IOside.PORT_DIGITAL_INPUT))
                {
                    if (SourchCH < inanacnt)
                    {
                        tmpPort = copyPort(DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[SourchCH]);
                    }
                    else
                    {
                        tmpPort = copyPort(DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[(SourchCH - inanacnt)]);
                    }
                    if (hdr.IOside == kStruct.IOside.PORT_ANA_INPUT)
                    {
                        DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[DestinationCH] = tmpPort;
                    }
                    else
                    {
                        DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[DestinationCH] = tmpPort;
                    }
                }
                else if ((hdr.IOside == kStruct.IOside.PORT_ANA_OUTPUT | hdr.IOside == kStruct.IOside.PORT_DIGITAL_OUTPUT))
                {
                    // Output ports split the source index the same way, at the model's analog
                    // output count.
                    if (SourchCH < outanacnt)
                    {
                        tmpPort = copyPort(DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[SourchCH]);
                    }
                    else
                    {
                        tmpPort = copyPort(DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[(SourchCH - outanacnt)]);
                    }
                    if (hdr.IOside == kStruct.IOside.PORT_ANA_OUTPUT)
                    {
                        DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[DestinationCH] = tmpPort;
                    }
                    else
                    {
                        DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[DestinationCH] = tmpPort;
                    }
                }
            }
        }
        /// <summary>
        /// Copies the processing settings of one input channel to another in the cache only;
        /// nothing is sent to the device, and copying a channel onto itself returns at once.
        /// </summary>
        public static void COPY_INPUT(tag_module_header hdr, int SourceCH, int DestinationCH)
        {
            if (SourceCH == DestinationCH) return;
            DataStruct.tag_new_input tmpData = new DataStruct.tag_new_input();
            DataStruct.tag_geq tmpGEQ = new DataStruct.tag_geq(0);
            // Only the listed fields are assigned, so any other field of the destination channel
            // keeps its value. For a group, the channel and GEQ come from the group entry; for a
            // device, the channel comes from arrDevice but the GEQ from arrDetail.
            if (hdr.GroupID > 0)
            {
                tmpData = copyInputChannel(ManageGroup.arrGroupDevice[hdr.GroupID].InputData[SourceCH]);
                ManageGroup.arrGroupDevice[hdr.GroupID].InputData[DestinationCH].gain = tmpData.gain;
                ManageGroup.arrGroupDevice[hdr.GroupID].InputData[DestinationCH].pol = tmpData.pol;
                ManageGroup.arrGroupDevice[hdr.GroupID].InputData[DestinationCH].Gate = tmpData.Gate;
                ManageGroup.arrGroupDevice[hdr.GroupID].InputData[DestinationCH].Comp = tmpData.Comp;
                ManageGroup.arrGroupDevice[hdr.GroupID].InputData[DestinationCH].Delay = tmpData.Delay;
                ManageGroup.arrGroupDevice[hdr.GroupID].InputData[DestinationCH].HPF = tmpData.HPF;
                // EQ is passed through copyEQ once more, so the destination gets its own rebuilt
                // EQ record.
                ManageGroup.arrGroupDevice[hdr.GroupID].InputData[DestinationCH].EQ = SyvoRio.lib.ManageDSP.copyEQ(tmpData.EQ);
                ManageGroup.arrGroupDevice[hdr.GroupID].InputData[DestinationCH].SendAux = tmpData.SendAux;
                ManageGroup.arrGroupDevice[hdr.GroupID].InputData[DestinationCH].MATRIX = tmpData.MATRIX;
                ManageGroup.arrGroupDevice[hdr.GroupID].InputData[DestinationCH].Volume = tmpData.Volume;
                ManageGroup.arrGroupDevice[hdr.GroupID].InputData[DestinationCH].Mute = tmpData.Mute;
                ManageGroup.arrGroupDevice[hdr.GroupID].InputData[DestinationCH].DCA = tmpData.DCA;
                // The graphic EQ is held outside InputData, in Input_GEQ, and is copied by index
                // after the channel fields.
                tmpGEQ = ManageDSP.copyGEQ(ManageGroup.arrGroupDevice[hdr.GroupID].Input_GEQ[SourceCH]);
                ManageGroup.arrGroupDevice[hdr.GroupID].Input_GEQ[DestinationCH] = tmpGEQ;
            }
            else
            {
                tmpData = copyInputChannel(DSPdata.arrDevice[hdr.DeviceID].InputData[SourceCH]);
                DSPdata.arrDevice[hdr.DeviceID].InputData[DestinationCH].gain = tmpData.gain;
                DSPdata.arrDevice[hdr.DeviceID].InputData[DestinationCH].pol = tmpData.pol;
                DSPdata.arrDevice[hdr.DeviceID].InputData[DestinationCH].Gate = tmpData.Gate;
                DSPdata.arrDevice[hdr.DeviceID].InputData[DestinationCH].Comp = tmpData.Comp;
                DSPdata.arrDevice[hdr.DeviceID].InputData[DestinationCH].Delay = tmpData.Delay;
                DSPdata.arrDevice[hdr.DeviceID].InputData[DestinationCH].HPF = tmpData.HPF;
                DSPdata.arrDevice[hdr.DeviceID].InputData[DestinationCH].EQ = SyvoRio.lib.ManageDSP.copyEQ(tmpData.EQ);
                DSPdata.arrDevice[hdr.DeviceID].InputData[DestinationCH].SendAux = tmpData.SendAux;
                DSPdata.arrDevice[hdr.DeviceID].InputData[DestinationCH].MATRIX = tmpData.MATRIX;
                DSPdata.arrDevice[hdr.DeviceID].InputData[DestinationCH].Volume = tmpData.Volume;
                DSPdata.arrDevice[hdr.DeviceID].InputData[DestinationCH].Mute = tmpData.Mute;
                DSPdata.arrDevice[hdr.DeviceID].InputData[DestinationCH].DCA = tmpData.DCA;

                // For a single device the graphic EQ is kept in arrDetail, not arrDevice, so
                // source and destination both index DSPdata.arrDetail.
                tmpGEQ = ManageDSP.copyGEQ(DSPdata.arrDetail[hdr.DeviceID].Input_GEQ[SourceCH]);
                DSPdata.arrDetail[hdr.DeviceID].Input_GEQ[DestinationCH] = tmpGEQ;
            }
        }
    }
}
