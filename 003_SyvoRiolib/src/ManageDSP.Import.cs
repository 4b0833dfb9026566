/*
 * Pushes a device's stored DSP settings to the hardware, one channel and one parameter at a time.
 * Three private helpers resend graphic EQ, output limiter and port settings. When hdr.GroupID is
 * above zero they read the group's table in ManageGroup; otherwise they read the device's own
 * DSPdata tables. Two async importers each take one input or output channel record and write its
 * EQ, limiter, crossover and group values into the group or device store. They then issue each
 * command in a fixed order, waiting on ResWaitLoopAsync(hdr) after every send, and
 * ImportDeviceInputData wraps the input import for synchronous callers.
 */
using System;
using System.Threading.Tasks;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib {
    public partial class ManageDSP : ConnDSP {

        #region LOAD_DATA - 데이터 로드 관련

        /// <summary>
        /// Resends every input and output GEQ channel of the device named by hdr. When the device
        /// is in a group (GroupID &gt; 0), each channel's group GEQ is first copied into
        /// DSPdata.arrDetail, so the device's detail ends up matching what was sent. Without a
        /// group, the detail values are sent as they are. One ProcBar tick is made per channel: a
        /// model with 4 inputs and 4 outputs and both GEQ kinds present gives 8 ticks.
        /// </summary>
        private static void SendCurrentGEQ(kStruct.tag_module_header hdr, kStruct.Device_Model targetModel) {
            int input = targetModel.Input_DSP;
            int output = targetModel.Output_DSP;
            // Input_GEQ only acts as a presence flag here; the loop count comes from Input_DSP,
            // not from this value.
            if (targetModel.Input_GEQ > 0) {
                if (hdr.GroupID>0) {
                    for (int ch = 0; ch < input; ch++) {
                        // A fresh header is built per channel, keeping only the device id from
                        // hdr, with channel index ch and 0 in the last argument; the output loops
                        // below pass IOside.OUTPUT there instead.
                        kStruct.tag_module_header moddev = new kStruct.tag_module_header((ushort)hdr.DeviceID, (ushort)ch, 0, 0);
                        DSPdata.arrDetail[(ushort)hdr.DeviceID].Input_GEQ[ch] = ManageGroup.arrGroupDevice[hdr.GroupID].Input_GEQ[ch];
                        TAG_GEQ_SEND(moddev, ManageGroup.arrGroupDevice[(ushort)hdr.GroupID].Input_GEQ[ch]);
                        kStruct.ProcBar.INCtab();
                    }
                }
                else {
                    for (int ch = 0; ch < input; ch++) {
                        kStruct.tag_module_header moddev = new kStruct.tag_module_header((ushort)hdr.DeviceID, (ushort)ch, 0, 0);
                        TAG_GEQ_SEND(moddev, DSPdata.arrDetail[(ushort)hdr.DeviceID].Input_GEQ[ch]);
                        kStruct.ProcBar.INCtab();
                    } 
                } 
            }

            // The output pass runs independently of the input pass, so a model with only output
            // GEQ skips straight here.
            if (targetModel.Output_GEQ > 0) {
                if (hdr.GroupID > 0) {
                    for (int ch = 0; ch < output; ch++) {
                        kStruct.tag_module_header moddev = new kStruct.tag_module_header((ushort)hdr.DeviceID, (ushort)ch, 0, IOside.OUTPUT);
                        DSPdata.arrDetail[(ushort)hdr.DeviceID].Output_GEQ[ch] = ManageGroup.arrGroupDevice[(ushort)hdr.GroupID].Output_GEQ[ch];
                        TAG_GEQ_SEND(moddev, ManageGroup.arrGroupDevice[(ushort)hdr.GroupID].Output_GEQ[ch]);
                        kStruct.ProcBar.INCtab();
                    }
                }
                else {
                    for (int ch = 0; ch < output; ch++) {
                        kStruct.tag_module_header moddev = new kStruct.tag_module_header((ushort)hdr.DeviceID, (ushort)ch, 0, IOside.OUTPUT);
                        TAG_GEQ_SEND(moddev, DSPdata.arrDetail[(ushort)hdr.DeviceID].Output_GEQ[ch]);
                        kStruct.ProcBar.INCtab();
                    } 
                } 
            }
        }

        /// <summary>
        /// Resends the RMS limiter and then the peak limiter of every output channel, choosing a
        /// path per limiter from the model's LimiterFormat. With ADAU1452_LIMIT, a whole dynamics
        /// block goes out per channel through TAG_DYNAMIC_EXP_SEND, with the group value copied
        /// into arrDetail first and a ProcBar tick per channel. With DSP_LIMIT, four separate
        /// OUTPUT_LIMIT commands go out per channel, each followed by ResWaitLoop(hdr), and no
        /// ticks are made. Any other format sends nothing for that limiter.
        /// </summary>
        private static void SendCurrentLimiter(kStruct.tag_module_header hdr, kStruct.Device_Model targetModel) {
            int OutputNum = targetModel.Output_DSP;
            // RMS and peak use separate format fields, so one limiter can take the ADAU1452 path
            // while the other takes the DSP path.
            if (targetModel.Output_limit_rms == LimiterFormat.ADAU1452_LIMIT) {
                if (hdr.GroupID > 0) {
                    for (int ch = 0; ch < OutputNum; ch++) {
                        kStruct.tag_module_header moddev = new kStruct.tag_module_header((ushort)hdr.DeviceID, (ushort)ch, 0, IOside.OUTPUT);
                        DSPdata.arrDetail[(ushort)hdr.DeviceID].Output_Dynamic_RMS[ch] = ManageGroup.arrGroupDevice[hdr.GroupID].Output_Dynamic_RMS[ch];
                        TAG_DYNAMIC_EXP_SEND(moddev, ManageGroup.arrGroupDevice[hdr.GroupID].Output_Dynamic_RMS[ch], LimiterType.RMS);
                        kStruct.ProcBar.INCtab();
                    }
                }
                else {
                    for (int ch = 0; ch < OutputNum; ch++) {
                        kStruct.tag_module_header moddev = new kStruct.tag_module_header((ushort)hdr.DeviceID, (ushort)ch, 0, IOside.OUTPUT);
                        TAG_DYNAMIC_EXP_SEND(moddev, DSPdata.arrDetail[(ushort)hdr.DeviceID].Output_Dynamic_RMS[ch], LimiterType.RMS);
                        kStruct.ProcBar.INCtab();
                    } 
                }
            }
            else if (targetModel.Output_limit_rms == LimiterFormat.DSP_LIMIT) {
                // In the DSP_LIMIT group path, the values are read from the group's OutputData and
                // are not written back into DSPdata.arrDevice.
                if (hdr.GroupID > 0) {
                    for (int ch = 0; ch < OutputNum; ch++) {
                        short bypass = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[ch].rms_limit.bypass;
                        short thresh = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[ch].rms_limit.threshold;
                        ushort tc = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[ch].rms_limit.rms_tc;
                        ushort decay = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[ch].rms_limit.decay;
                        kStruct.tag_module_header tmpH = new kStruct.tag_module_header((ushort)hdr.DeviceID, (ushort)ch, 0, IOside.OUTPUT);

                        // The order is bypass, threshold, time constant, decay. Each
                        // ResWaitLoop(hdr) call finishes before the next command is built, so only
                        // one parameter is outstanding at a time.
                        OUTPUT_LIMIT(tmpH, kStruct.Limiter_Param_Type.RMS_Bypass, bypass);
                        ResWaitLoop(hdr);

                        OUTPUT_LIMIT(tmpH, kStruct.Limiter_Param_Type.RMS_ThreshHold, thresh);
                        ResWaitLoop(hdr);

                        // The ushort fields are cast to short to fit the OUTPUT_LIMIT signature.
                        // In the default unchecked context, a value above 32767 wraps; for
                        // example, 40000 becomes -25536 with the same 16 bits.
                        OUTPUT_LIMIT(tmpH, kStruct.Limiter_Param_Type.RMS_TC, (short)tc);
                        ResWaitLoop(hdr);

                        OUTPUT_LIMIT(tmpH, kStruct.Limiter_Param_Type.RMS_Decay, (short)decay);
                        ResWaitLoop(hdr);
                    }
                }
                else {
                    // Without a group, the DSP-format limiter reads DSPdata.arrDevice OutputData,
                    // while the ADAU1452 path above reads arrDetail.
                    for (int ch = 0; ch < OutputNum; ch++) {
                        short bypass = DSPdata.arrDevice[hdr.DeviceID].OutputData[ch].rms_limit.bypass;
                        short thresh = DSPdata.arrDevice[hdr.DeviceID].OutputData[ch].rms_limit.threshold;
                        ushort tc = DSPdata.arrDevice[hdr.DeviceID].OutputData[ch].rms_limit.rms_tc;
                        ushort decay = DSPdata.arrDevice[hdr.DeviceID].OutputData[ch].rms_limit.decay;
                        kStruct.tag_module_header tmpH = new kStruct.tag_module_header((ushort)hdr.DeviceID, (ushort)ch, 0, IOside.OUTPUT);

                        OUTPUT_LIMIT(tmpH, kStruct.Limiter_Param_Type.RMS_Bypass, bypass);
                        ResWaitLoop(hdr);

                        OUTPUT_LIMIT(tmpH, kStruct.Limiter_Param_Type.RMS_ThreshHold, thresh);
                        ResWaitLoop(hdr);

                        OUTPUT_LIMIT(tmpH, kStruct.Limiter_Param_Type.RMS_TC, (short)tc);
                        ResWaitLoop(hdr);

                        OUTPUT_LIMIT(tmpH, kStruct.Limiter_Param_Type.RMS_Decay, (short)decay);
                        ResWaitLoop(hdr);
                    }
                }
            }

            // The peak pass repeats the RMS structure with hold in place of the time constant,
            // using LimiterType.PEAK for the block sends.
            if (targetModel.Output_limit_peak == LimiterFormat.ADAU1452_LIMIT) {
                if (hdr.GroupID > 0) {
                    for (int ch = 0; ch < OutputNum; ch++) {
                        kStruct.tag_module_header moddev = new kStruct.tag_module_header((ushort)hdr.DeviceID, (ushort)ch, 0, IOside.OUTPUT);
                        DSPdata.arrDetail[(ushort)hdr.DeviceID].Output_Dynamic_Peak[ch] = ManageGroup.arrGroupDevice[hdr.GroupID].Output_Dynamic_Peak[ch];
                        TAG_DYNAMIC_EXP_SEND(moddev, ManageGroup.arrGroupDevice[hdr.GroupID].Output_Dynamic_Peak[ch], LimiterType.PEAK);
                        kStruct.ProcBar.INCtab();
                    }
                }
                else {
                    for (int ch = 0; ch < OutputNum; ch++) {
                        kStruct.tag_module_header moddev = new kStruct.tag_module_header((ushort)hdr.DeviceID, (ushort)ch, 0, IOside.OUTPUT);
                        TAG_DYNAMIC_EXP_SEND(moddev, DSPdata.arrDetail[(ushort)hdr.DeviceID].Output_Dynamic_Peak[ch], LimiterType.PEAK);
                        kStruct.ProcBar.INCtab();
                    } 
                }
            }
            else if (targetModel.Output_limit_peak == LimiterFormat.DSP_LIMIT) {
                if (hdr.GroupID > 0) {
                    for (int ch = 0; ch < OutputNum; ch++) {
                        short bypass = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[ch].peak_limit.bypass;
                        short thresh = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[ch].peak_limit.threshold;
                        ushort hold = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[ch].peak_limit.hold;
                        ushort decay = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[ch].peak_limit.decay;
                        kStruct.tag_module_header tmpH = new kStruct.tag_module_header((ushort)hdr.DeviceID, (ushort)ch, 0, IOside.OUTPUT);

                        OUTPUT_LIMIT(tmpH, kStruct.Limiter_Param_Type.PEAK_Bypass, bypass);
                        ResWaitLoop(hdr);

                        OUTPUT_LIMIT(tmpH, kStruct.Limiter_Param_Type.PEAK_ThreshHold, thresh);
                        ResWaitLoop(hdr);

                        // hold and decay go through the same ushort-to-short cast as the RMS time
                        // constant and decay.
                        OUTPUT_LIMIT(tmpH, kStruct.Limiter_Param_Type.PEAK_Hold, (short)hold);
                        ResWaitLoop(hdr);

                        OUTPUT_LIMIT(tmpH, kStruct.Limiter_Param_Type.PEAK_Decay, (short)decay);
                        ResWaitLoop(hdr);
                    }
                }
                else {
                    for (int ch = 0; ch < OutputNum; ch++) {
                        short bypass = DSPdata.arrDevice[hdr.DeviceID].OutputData[ch].peak_limit.bypass;
                        short thresh = DSPdata.arrDevice[hdr.DeviceID].OutputData[ch].peak_limit.threshold;
                        ushort hold = DSPdata.arrDevice[hdr.DeviceID].OutputData[ch].peak_limit.hold;
                        ushort decay = DSPdata.arrDevice[hdr.DeviceID].OutputData[ch].peak_limit.decay;
                        kStruct.tag_module_header tmpH = new kStruct.tag_module_header((ushort)hdr.DeviceID, (ushort)ch, 0, IOside.OUTPUT);

                        OUTPUT_LIMIT(tmpH, kStruct.Limiter_Param_Type.PEAK_Bypass, bypass);
                        ResWaitLoop(hdr);

                        OUTPUT_LIMIT(tmpH, kStruct.Limiter_Param_Type.PEAK_ThreshHold, thresh);
                        ResWaitLoop(hdr);

                        OUTPUT_LIMIT(tmpH, kStruct.Limiter_Param_Type.PEAK_Hold, (short)hold);
                        ResWaitLoop(hdr);

                        OUTPUT_LIMIT(tmpH, kStruct.Limiter_Param_Type.PEAK_Decay, (short)decay);
                        ResWaitLoop(hdr);
                    }
                }
            }
        }

        /// <summary>
        /// Resends the analog and digital port settings, for inputs and then outputs, from
        /// DSPdata.arrDetail only. Unlike the GEQ and limiter helpers, it has no group branch and
        /// makes no progress ticks. A port count of zero skips that kind entirely.
        /// </summary>
        private static void SendCurrentPort(kStruct.tag_module_header hdr, kStruct.Device_Model targetModel) {
            if (targetModel.input_port_analog > 0) {
                for (int ch = 0; ch < targetModel.input_port_analog; ch++) {
                    // The fourth argument is a numeric IOside picked per port kind (12, 14, 13, 15
                    // in this method), and hdr.GroupID is carried in the third argument where the
                    // GEQ and limiter headers pass 0.
                    kStruct.tag_module_header tmpHeader = new kStruct.tag_module_header((ushort)hdr.DeviceID, (ushort)ch, (ushort)hdr.GroupID, (IOside)12);
                    TAG_PORT_SEND(tmpHeader, DSPdata.arrDetail[(ushort)hdr.DeviceID].PortInputAnalog[ch]);
                }
            }
            if (targetModel.input_port_digital > 0) {
                for (int ch = 0; ch < targetModel.input_port_digital; ch++) {
                    kStruct.tag_module_header tmpHeader = new kStruct.tag_module_header((ushort)hdr.DeviceID, (ushort)ch, (ushort)hdr.GroupID, (IOside)14);
                    TAG_PORT_SEND(tmpHeader, DSPdata.arrDetail[(ushort)hdr.DeviceID].PortInputDigital[ch]);
                }
            }
            if (targetModel.output_port_analog > 0) {
                for (int ch = 0; ch < targetModel.output_port_analog; ch++) {
                    kStruct.tag_module_header tmpHeader = new kStruct.tag_module_header((ushort)hdr.DeviceID, (ushort)ch, (ushort)hdr.GroupID, (IOside)13);
                    TAG_PORT_SEND(tmpHeader, DSPdata.arrDetail[(ushort)hdr.DeviceID].PortOutputAnalog[ch]);
                }
            }
            if (targetModel.output_port_digital > 0) {
                for (int ch = 0; ch < targetModel.output_port_digital; ch++) {
                    kStruct.tag_module_header tmpHeader = new kStruct.tag_module_header((ushort)hdr.DeviceID, (ushort)ch, (ushort)hdr.GroupID, (IOside)15);
                    TAG_PORT_SEND(tmpHeader, DSPdata.arrDetail[(ushort)hdr.DeviceID].PortOutputDigital[ch]);
                }
            }
        }

        #endregion

        #region Send_Device - 장비 데이터 전송

        /// <summary>
        /// Applies one input channel record to the device or group channel named by hdr. It sends
        /// delay, gain, polarity and every EQ band in a fixed order and awaits
        /// ResWaitLoopAsync(hdr) after each command. Any exception is rethrown to the caller
        /// unchanged.
        /// </summary>
        public static async Task ImportDeviceInputDataAsync(kStruct.tag_module_header hdr, DataStruct.tag_new_input tmpData) {
            try {
                kStruct.Device_Model tmpModel = DSPdata.GETmodelData(hdr);

                // chLink lists the channels linked to hdr.chindex. They receive the same EQ in the
                // store, but the commands below are sent for hdr only.
                int[] chLink = GetChannelLink(hdr);
                int LinkNum = chLink.Length;
                // Sums the values returned by each ResWaitLoopAsync call; the total is only
                // accumulated within this method.
                int delay = 0;
                // Models whose SceneLoadType is ChannelData also get the whole record in one
                // TAG_NEW_INPUT_SEND before the per-parameter commands, counted as one ProcBar
                // tick. Other models rely on the individual commands alone.
                if (DSPdata.arrDevice[hdr.DeviceID].ModelData.SceneLoadType == kStruct.SceneLoad_TYPE.ChannelData) {
                    TAG_NEW_INPUT_SEND(hdr, tmpData);
                    kStruct.ProcBar.INCtab();
                }
                // Delay commands are skipped for models without input delay; the ms value is sent
                // before its bypass.
                if (tmpModel.Input_Delay > 0) {
                    INPUT_DELAY(hdr, tmpData.Delay.ms);
                    delay += await ResWaitLoopAsync(hdr);

                    INPUT_DELAY_BYPASS(hdr, tmpData.Delay.bypass);
                    delay += await ResWaitLoopAsync(hdr);
                }
                GAIN_SEND(hdr, tmpData.gain);
                delay += await ResWaitLoopAsync(hdr);

                INPUT_PHASE(hdr, tmpData.pol);
                delay += await ResWaitLoopAsync(hdr);

                // The band count is asked of DSPdata for this header rather than taken from
                // tmpModel.
                int  EQbandNum = DSPdata.GetInputEQband(hdr);

                // The EQ is stored before the band loop because SEND_EQ is given only the header,
                // band and command, not the values. It is written to the group's table when
                // grouped, otherwise to the device's, for hdr.chindex and every linked channel.
                if (hdr.GroupID > 0) {
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].EQ = tmpData.EQ;
                    if (LinkNum > 0) {
                        for (int i = 0; i < LinkNum; i++) {
                            ManageGroup.arrGroupDevice[hdr.GroupID].InputData[chLink[i]].EQ = tmpData.EQ;
                        }
                    }
                }
                else {
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].EQ = tmpData.EQ;
                    if (LinkNum > 0) {
                        for (int i = 0; i < LinkNum; i++) {
                            DSPdata.arrDevice[hdr.DeviceID].InputData[chLink[i]].EQ = tmpData.EQ;
                        }
                    }
                }

                // Each band gets Q, frequency, gain and type, four waited commands, so 8 bands
                // make 32 sends. Input bands get no BAND_BYPASS command, unlike the output import.
                for (int i = 0; i < EQbandNum; i++) {
                    SEND_EQ(hdr, (ushort)i, kStruct.EQ_CMD.Q);
                    delay += await ResWaitLoopAsync(hdr);

                    SEND_EQ(hdr, (ushort)i, kStruct.EQ_CMD.FREQ);
                    delay += await ResWaitLoopAsync(hdr);

                    SEND_EQ(hdr, (ushort)i, kStruct.EQ_CMD.GAIN);
                    delay += await ResWaitLoopAsync(hdr);

                    SEND_EQ(hdr, (ushort)i, kStruct.EQ_CMD.TYPE);
                    delay += await ResWaitLoopAsync(hdr);
                }
                // The master bypass is sent once after all bands, with band index 0.
                SEND_EQ(hdr, 0, kStruct.EQ_CMD.MASTER_BYPASS);
                delay += await ResWaitLoopAsync(hdr);
            }
            catch (Exception) { throw; }
        }
        /// <summary>
        /// Same sequence as ImportDeviceInputDataAsync, run to its end before this returns, so
        /// the caller's next sends do not interleave with it.
        /// </summary>
        public static void ImportDeviceInputData(kStruct.tag_module_header hdr, DataStruct.tag_new_input tmpData) {
            // Task.Run moves the async work onto the thread pool, so its continuations do not need
            // the calling thread, which is blocked here until the import ends.
            // GetAwaiter().GetResult() rethrows the import's exception itself rather than wrapping
            // it in an AggregateException.
            Task.Run(() => ImportDeviceInputDataAsync(hdr, tmpData)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Applies one output channel record to hdr's channel: delay, gain, polarity, limiter, EQ
        /// bands, crossover, then the link step. Stored values are written into the group or device
        /// tables just before the commands that read them, and every command is awaited through
        /// ResWaitLoopAsync(hdr) before the next one. No progress ticks are made.
        /// </summary>
        public static async Task ImportDeviceOutputDataAsync(kStruct.tag_module_header hdr, DataStruct.tag_new_output tmpData) {
            try {
                // modData carries IOside.OUTPUT and is used for the block, gain, phase and EQ
                // sends. The delay, limiter and crossover calls take hdr or its fields directly.
                kStruct.tag_module_header modData = hdr;
                modData.IOside = IOside.OUTPUT;
                if (DSPdata.arrDevice[hdr.DeviceID].ModelData.SceneLoadType == kStruct.SceneLoad_TYPE.ChannelData) {
                    TAG_NEW_OUTPUT_SEND(modData, tmpData);
                }
                // Delay ms and then its bypass are sent only when the model reports output delay.
                if (DSPdata.GETmodelData(hdr).Output_Delay > 0) {
                    OUTPUT_DELAY(hdr.DeviceID, hdr.chindex, hdr.GroupID, tmpData.Delay.ms);
                   await ResWaitLoopAsync(hdr);

                    OUTPUT_DELAY_BYPASS(hdr.DeviceID, hdr.chindex, hdr.GroupID, tmpData.Delay.bypass);
                   await ResWaitLoopAsync(hdr);
                }
                OUTPUT_GAIN(modData, tmpData.Gain);
               await ResWaitLoopAsync(hdr);

                OUTPUT_PHASE(modData, tmpData.pol);
               await ResWaitLoopAsync(hdr);

                // Limiter settings go into the group's channel and into the same channel of each
                // member device listed in MemberData. Without a group, they go into the device
                // alone.
                if (hdr.GroupID > 0) {
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit = tmpData.rms_limit;
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit = tmpData.peak_limit;
                    for (int m = 0, mems = ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; m < mems; m++) {
                        int memID = ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[m].id;
                        DSPdata.arrDevice[memID].OutputData[hdr.chindex].rms_limit = tmpData.rms_limit;
                        DSPdata.arrDevice[memID].OutputData[hdr.chindex].peak_limit = tmpData.peak_limit;
                    }
                }
                else {
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit = tmpData.rms_limit;
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit = tmpData.peak_limit;
                }
                // OUTPUT_LIMIT receives only the parameter type here, so it relies on the limiter
                // values just stored. The RMS limiter gets only its bypass; the peak limiter gets
                // bypass-through, threshold, hold and decay.
                OUTPUT_LIMIT(hdr, kStruct.Limiter_Param_Type.RMS_Bypass);
               await ResWaitLoopAsync(hdr);

                OUTPUT_LIMIT(hdr, kStruct.Limiter_Param_Type.PEAK_Bypass_Thru);
               await ResWaitLoopAsync(hdr);

                OUTPUT_LIMIT(hdr, kStruct.Limiter_Param_Type.PEAK_ThreshHold);
               await ResWaitLoopAsync(hdr);

                OUTPUT_LIMIT(hdr, kStruct.Limiter_Param_Type.PEAK_Hold);
               await ResWaitLoopAsync(hdr);

                OUTPUT_LIMIT(hdr, kStruct.Limiter_Param_Type.PEAK_Decay);
               await ResWaitLoopAsync(hdr);

                // The band count comes from the group's model when grouped, otherwise from the
                // device's model. EQ, crossover and group assignment are stored for hdr.chindex
                // only; member devices are not updated here.
                ushort groupID = (ushort)hdr.GroupID;
                int eqBandNum;
                if (hdr.GroupID > 0) {
                    eqBandNum = ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Output_EQ;
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].EQ = tmpData.EQ;
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].XOVER = tmpData.XOVER;
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Group = tmpData.Group;
                }
                else {
                    eqBandNum = DSPdata.arrDevice[hdr.DeviceID].ModelData.Output_EQ;
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].EQ = tmpData.EQ;
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].XOVER = tmpData.XOVER;
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Group = tmpData.Group;
                }
                // Each output band gets five waited commands (Q, frequency, gain, type, band
                // bypass), so 10 bands make 50 sends before the master bypass.
                for (int i = 0; i < eqBandNum; i++) {
                    SEND_EQ(modData, (ushort)i, kStruct.EQ_CMD.Q);
                   await ResWaitLoopAsync(hdr);

                    SEND_EQ(modData, (ushort)i, kStruct.EQ_CMD.FREQ);
                   await ResWaitLoopAsync(hdr);

                    SEND_EQ(modData, (ushort)i, kStruct.EQ_CMD.GAIN);
                   await ResWaitLoopAsync(hdr);

                    SEND_EQ(modData, (ushort)i, kStruct.EQ_CMD.TYPE);
                   await ResWaitLoopAsync(hdr);

                    SEND_EQ(modData, (ushort)i, kStruct.EQ_CMD.BAND_BYPASS);
                   await ResWaitLoopAsync(hdr);
                }
                SEND_EQ(modData, 0, kStruct.EQ_CMD.MASTER_BYPASS);
               await ResWaitLoopAsync(hdr);

                // The crossover is sent as high-pass frequency, type and bypass, then the same
                // three for low-pass. groupID is passed first and hdr's device and channel fill
                // the other id arguments.
                OUTPUT_XOVER((int)groupID, hdr.DeviceID, 0, hdr.chindex, 0, kStruct.EQ_CMD.HP_FREQ);
               await ResWaitLoopAsync(hdr);

                OUTPUT_XOVER((int)groupID, hdr.DeviceID, 0, hdr.chindex, 0, kStruct.EQ_CMD.HP_TYPE);
               await ResWaitLoopAsync(hdr);

                OUTPUT_XOVER((int)groupID, hdr.DeviceID, 0, hdr.chindex, 0, kStruct.EQ_CMD.HP_BYPASS);
               await ResWaitLoopAsync(hdr);

                OUTPUT_XOVER((int)groupID, hdr.DeviceID, 0, hdr.chindex, 0, kStruct.EQ_CMD.LP_FREQ);
               await ResWaitLoopAsync(hdr);

                OUTPUT_XOVER((int)groupID, hdr.DeviceID, 0, hdr.chindex, 0, kStruct.EQ_CMD.LP_TYPE);
               await ResWaitLoopAsync(hdr);

                OUTPUT_XOVER((int)groupID, hdr.DeviceID, 0, hdr.chindex, 0, kStruct.EQ_CMD.LP_BYPASS);
               await ResWaitLoopAsync(hdr);

                // The link step runs last, after all parameters are sent. A group links its own
                // output channel and then each member device's channel; a lone device links only
                // itself.
                if (hdr.GroupID > 0) {
                    LINK_GROUP_OUTPUT((ushort)hdr.GroupID, hdr.chindex);
                    for (int m = 0, mems = ManageGroup.arrGroupDevice[hdr.GroupID].MemberCount; m < mems; m++) {
                        LINK_DEVICE_OUTPUT(ManageGroup.arrGroupDevice[hdr.GroupID].MemberData[m].id, hdr.chindex);
                    }
                }
                else {
                    LINK_DEVICE_OUTPUT(hdr.DeviceID, hdr.chindex);
                }
            }
            catch (Exception) { throw; }
        }

        #endregion
    }
}
