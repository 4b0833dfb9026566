/*
 * Moves DSP parameter sets between the per-device cache (DSPdata.arrDevice), the per-group cache
 * (ManageGroup.arrGroupDevice) and the hardware. The three Param* methods copy a tag_parameters
 * block into one of these caches, channel by channel, up to the model's channel counts.
 * SendCurrentDataToDevice then pushes a whole scene to one device, choosing FIR, IO, EQ,
 * crossover, GEQ and limiter senders by device type and scene-load type. When hdr.GroupID is above
 * zero, most senders first copy the group's values into the device cache and then send them. Most
 * single commands are followed by ResWaitLoop or ResWaitLoopAsync, which poll a per-device
 * response flag so that commands go out one at a time.
 */
using System.Threading.Tasks;

namespace SyvoRio.lib
{
    public partial class ManageDSP: ConnDSP
    {
        /// <summary>
        /// Fills the device cache for DeviceID from Param and stores Param.GroupID in the device's
        /// Parameter. Loop bounds come from the device's ModelData, not from Param, so Param's
        /// per-channel arrays must hold at least Input_DSP and Output_DSP entries. For example, a
        /// model with 4 inputs and 8 outputs reads Param.input[0..3] and Param.output[0..7].
        /// </summary>
        public static void ParamToNewStruct(int DeviceID,DataStruct.tag_parameters Param)
        {
            int n;
            int max = DSPdata.arrDevice[DeviceID].ModelData.Input_DSP;
            DSPdata.arrDevice[DeviceID].Parameter.GroupID = Param.GroupID;
            for (n = 0; n < max; n++)
            {
                DSPdata.arrDevice[DeviceID].InputData[n].input_select = Param.input[n].input_select;
                DSPdata.arrDevice[DeviceID].InputData[n].name = Param.input[n].name;
                DSPdata.arrDevice[DeviceID].InputData[n].gain = Param.input[n].gain;
                DSPdata.arrDevice[DeviceID].InputData[n].Mute = Param.input[n].mute;
                DSPdata.arrDevice[DeviceID].InputData[n].pol = Param.input[n].pol;
                DSPdata.arrDevice[DeviceID].InputData[n].EQ = Param.in_eq[n];
                DSPdata.arrDevice[DeviceID].InputData[n].Delay = Param.in_delay[n];
                DSPdata.arrDevice[DeviceID].InputData[n].Link = Param.input[n].LinkGroup;
            }

            max = DSPdata.arrDevice[DeviceID].ModelData.Output_DSP;
            for (n = 0; n < max; n++)
            {
                DSPdata.arrDevice[DeviceID].OutputData[n].name = Param.output[n].name;
                DSPdata.arrDevice[DeviceID].OutputData[n].Mute = Param.output[n].mute;
                DSPdata.arrDevice[DeviceID].OutputData[n].pol = Param.output[n].pol;
                DSPdata.arrDevice[DeviceID].OutputData[n].FirBypass = Param.fir_bypass[n];
                DSPdata.arrDevice[DeviceID].OutputData[n].Gain = Param.output[n].gain;
                DSPdata.arrDevice[DeviceID].OutputData[n].EQ = Param.out_eq[n];
                DSPdata.arrDevice[DeviceID].OutputData[n].EQH = Param.out_eq_pre[n];
                DSPdata.arrDevice[DeviceID].OutputData[n].XOVER = Param.outxover[n];
                DSPdata.arrDevice[DeviceID].OutputData[n].Delay = Param.out_delay[n];
                DSPdata.arrDevice[DeviceID].OutputData[n].peak_limit = Param.peak_limit[n];
                DSPdata.arrDevice[DeviceID].OutputData[n].rms_limit = Param.rms_limit[n];
                DSPdata.arrDevice[DeviceID].OutputData[n].Link = Param.output[n].LinkGroup;
            }
            // The routing matrix is copied as a fixed 16 entries, whatever the model's channel
            // counts.
            for (n = 0; n < 16; n++)
                DSPdata.arrDevice[DeviceID].Matrix[n] = Param.matrix[n];

            // For DSPICO_AMP and SA_MIX models, every input EQ, output EQ and output pre-EQ
            // section in the device's Parameter block has its bypass set to 1. Section counts come
            // from Input_EQ, Output_EQ and Output_EQH.
            if ((DSPdata.arrDevice[DeviceID].ModelData.DeviceTYPE == kStruct.Device_TYPE.DSPICO_AMP) ||
                (DSPdata.arrDevice[DeviceID].ModelData.DeviceTYPE == kStruct.Device_TYPE.SA_MIX))
            {
                for (n = 0; n < DSPdata.arrDevice[DeviceID].ModelData.Input_DSP; n++)
                {
                    for (int m = 0; m < DSPdata.arrDevice[DeviceID].ModelData.Input_EQ; m++)
                        DSPdata.arrDevice[DeviceID].Parameter.in_eq[n].eqSection[m].bypass = 1;

                }
                for (n = 0; n < DSPdata.arrDevice[DeviceID].ModelData.Output_DSP; n++)
                {
                    for (int m = 0; m < DSPdata.arrDevice[DeviceID].ModelData.Output_EQ; m++)
                        DSPdata.arrDevice[DeviceID].Parameter.out_eq[n].eqSection[m].bypass = 1;

                    for (int m = 0; m < DSPdata.arrDevice[DeviceID].ModelData.Output_EQH; m++)
                        DSPdata.arrDevice[DeviceID].Parameter.out_eq_pre[n].eqSection[m].bypass = 1;
                }
            }
        }
        /// <summary>
        /// Group counterpart of ParamToNewStruct. Channel counts come from the group's own
        /// ModelData. Unlike the device version, it does not set GroupID, copy the matrix, copy
        /// out_eq_pre, or force EQ bypass.
        /// </summary>
        public static void ParamToNewGroupStruct(int GroupID, DataStruct.tag_parameters Param)
        {
            int n;
            int max = ManageGroup.arrGroupDevice[GroupID].ModelData.Input_DSP;
            for (n = 0; n < max; n++)
            {
                ManageGroup.arrGroupDevice[GroupID].InputData[n].input_select = Param.input[n].input_select;
                ManageGroup.arrGroupDevice[GroupID].InputData[n].name = Param.input[n].name;
                ManageGroup.arrGroupDevice[GroupID].InputData[n].gain = Param.input[n].gain;
                ManageGroup.arrGroupDevice[GroupID].InputData[n].Mute = Param.input[n].mute;
                ManageGroup.arrGroupDevice[GroupID].InputData[n].pol = Param.input[n].pol;
                ManageGroup.arrGroupDevice[GroupID].InputData[n].EQ = Param.in_eq[n];
                ManageGroup.arrGroupDevice[GroupID].InputData[n].Delay = Param.in_delay[n];
                ManageGroup.arrGroupDevice[GroupID].InputData[n].Link = Param.input[n].LinkGroup;
            }

            max = ManageGroup.arrGroupDevice[GroupID].ModelData.Output_DSP;
            for (n = 0; n < max; n++)
            {
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].Gain = Param.output[n].gain;
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].EQ = Param.out_eq[n];
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].XOVER = Param.outxover[n];
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].Delay = Param.out_delay[n];
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].peak_limit = Param.peak_limit[n];
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].rms_limit = Param.rms_limit[n];
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].Link = Param.output[n].LinkGroup;
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].name = Param.output[n].name;
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].Mute = Param.output[n].mute;
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].pol = Param.output[n].pol;
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].FirBypass = Param.fir_bypass[n];
            }
        }
        /// <summary>
        /// Copies Param into the group cache, taking channel counts from DSPdata.GETmodelData for
        /// the group's model ID. input_select and out_eq_pre are not copied here.
        /// </summary>
        public static void GroupParamToNewStruct(int GroupID, DataStruct.tag_parameters Param)
        {
            int n;
            // struct settings
            kStruct.Device_Model targetModel = DSPdata.GETmodelData((int)ManageGroup.arrGroupDevice[GroupID].ModelData.ID);
            int InputNum = targetModel.Input_DSP;
            int OutputNum = targetModel.Output_DSP;
            int targetPos;
            // Channel indexes above 3 read Param four slots lower, so channel 4 reads Param slot 0
            // and channel 7 reads slot 3. The offset is applied once, so channel 8 would read slot
            // 4.
            for (n = 0; n < InputNum; n++)
            {
                targetPos =n;
                if (targetPos > 3)
                    targetPos -= 4;
                ManageGroup.arrGroupDevice[GroupID].InputData[n].name = Param.input[targetPos].name;
                ManageGroup.arrGroupDevice[GroupID].InputData[n].gain = Param.input[targetPos].gain;
                ManageGroup.arrGroupDevice[GroupID].InputData[n].Mute = Param.input[targetPos].mute;
                ManageGroup.arrGroupDevice[GroupID].InputData[n].pol = Param.input[targetPos].pol;
                ManageGroup.arrGroupDevice[GroupID].InputData[n].EQ = Param.in_eq[targetPos];
                ManageGroup.arrGroupDevice[GroupID].InputData[n].Delay = Param.in_delay[targetPos];
                ManageGroup.arrGroupDevice[GroupID].InputData[n].Link = Param.input[targetPos].LinkGroup;
            }

            for (n = 0; n < OutputNum; n++)
            {
                targetPos = n;
                if (targetPos > 3)
                    targetPos -= 4;
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].name = Param.output[targetPos].name;
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].Mute = Param.output[targetPos].mute;
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].pol = Param.output[targetPos].pol;
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].FirBypass = Param.fir_bypass[targetPos];
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].Gain = Param.output[targetPos].gain;
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].EQ = Param.out_eq[targetPos];
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].XOVER = Param.outxover[targetPos];
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].Delay = Param.out_delay[targetPos];
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].peak_limit = Param.peak_limit[targetPos];
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].rms_limit = Param.rms_limit[targetPos];
                ManageGroup.arrGroupDevice[GroupID].OutputData[n].Link = Param.output[targetPos].LinkGroup;
            }

        }
        // DSP-Res Waits
        public static void ResWaitLoop(kStruct.tag_module_header hdr)
        {
            // The progress bar moves on every call, even when the group check below returns before
            // any wait.
            kStruct.ProcBar.INCtab();
            // In group mode there is no wait. The caller's own hdr decides this, not the
            // per-channel headers that carry GroupID 0.
            if (hdr.GroupID > 0)
                return;
            int n;
            // Polls up to kStruct.DataWaitTime times with about 1 ms of sleep each, blocking the
            // calling thread. On timeout it returns with no signal to the caller.
            for (n = 0; n < kStruct.DataWaitTime; n++)
            {
                if (DSPdata.DeviceAr[hdr.DeviceID].Response.RESwait)
                {
                    // The flag is cleared when seen, so the next wait needs a fresh response
                    // instead of reusing this one.
                    DSPdata.DeviceAr[hdr.DeviceID].Response.RESwait = false;
                    break;
                }
                System.Threading.Thread.Sleep(1);
            }
        }
        /// <summary>
        /// Non-blocking form of ResWaitLoop. It returns 0 in group mode, -1 if DataWaitTime ticks
        /// pass with no response, or else the ticks used.
        /// </summary>
        public static async Task<int> ResWaitLoopAsync(kStruct.tag_module_header hdr)
        {
            kStruct.ProcBar.INCtab();
            if (hdr.GroupID > 0)
                return 0;
            // Elapsed time is measured by the global kStruct.LoopCount counter, not by loop
            // iterations. If LoopCount is 100 at the start and the flag is seen when it reads 103,
            // the method returns 3.
            long tmpLoopCount = kStruct.LoopCount;
            while (kStruct.LoopCount - tmpLoopCount < kStruct.DataWaitTime)
            {
                if (DSPdata.DeviceAr[hdr.DeviceID].Response.RESwait)
                {
                    DSPdata.DeviceAr[hdr.DeviceID].Response.RESwait = false;
                    return (int)(kStruct.LoopCount - tmpLoopCount);
                }
                // Yields for about 1 ms without blocking the thread. The loop ends only through
                // the flag or through LoopCount moving forward.
                await Task.Delay(1);
            }
            return -1;
        }

        // Current Data SEND to Device
        public static void SendCurrentDataToDevice(kStruct.tag_module_header hdr)
        {
            // The device's own model drives every sender below. A group only supplies the values.
            kStruct.Device_Model targetModel = DSPdata.arrDevice[hdr.DeviceID].ModelData;
            if (hdr.GroupID > 0)
            {
                // A group whose model ID differs from the device's model ID sends nothing at all.
                if (targetModel.ID != ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.ID)
                {
                    // device model not equal group model - stop to convasion.
                    return;
                }
            }
            switch (targetModel.DeviceTYPE)
            {
                case kStruct.Device_TYPE.BLUE_ART:
                    SendCurrentBlueArt(hdr, targetModel);
                    break;
                default:
                    // FIR data goes first for all non-BLUE_ART devices, before the scene-type
                    // branch.
                    SendCurrentFIR(hdr, targetModel);
                    // ChannelData models get whole channel records through ImportDeviceInputData
                    // and ImportDeviceOutputData. Other models get separate IO, EQ and crossover
                    // commands.
                    if (targetModel.SceneLoadType == kStruct.SceneLoad_TYPE.ChannelData)
                    {
                        // Channel Data Type
                        SendCurrentIOchannelData(hdr, targetModel);

                    }
                    else
                    { // Data Type
                        // Task.Run with GetAwaiter().GetResult() blocks this method until the
                        // async sender finishes. IO therefore completes before EQ starts, and EQ
                        // before the crossover. Running on the thread pool keeps the inner awaits
                        // from needing the caller's synchronization context.
                        Task.Run(() => SendCurrentIOoriginal(hdr, targetModel)).GetAwaiter().GetResult();
                        Task.Run(() => SendCurrentEQ(hdr, targetModel)).GetAwaiter().GetResult();
                        SendCurrentXover(hdr, targetModel);
                    }
                    // GEQ and limiter data are sent for both scene-load types.
                    SendCurrentGEQ(hdr, targetModel);
                    SendCurrentLimiter(hdr, targetModel);
                    break;
            }
        }
        /// <summary>
        /// Port counts come from a DstackModel built from the device's SubModel, not from
        /// targetModel. Each channel is sent as one import call, followed by one progress-bar step.
        /// </summary>
        private static void SendCurrentBlueArt(kStruct.tag_module_header hdr, kStruct.Device_Model targetModel)
        {
            byte tmpSubtype = DSPdata.arrDevice[hdr.DeviceID].DeviceDetail.SubModel;
            kStruct.DstackModel tmpModel = new kStruct.DstackModel(tmpSubtype);
            for (int n = 0; n < tmpModel.InputPort; n++)
            {
                // The header here keeps hdr.GroupID, while the other senders in this file pass 0
                // in their per-channel headers.
                ImportDeviceInputData(new kStruct.tag_module_header(hdr.DeviceID, n, hdr.GroupID, IOside.Input), DSPdata.arrDevice[hdr.DeviceID].InputData[n]);
                kStruct.ProcBar.INCtab();
            }

            for (int n = 0; n < tmpModel.OutputPort; n++)
            {
                ImportDeviceOutputData(new kStruct.tag_module_header(hdr.DeviceID, n, hdr.GroupID, IOside.Output), DSPdata.arrDevice[hdr.DeviceID].OutputData[n]);
                kStruct.ProcBar.INCtab();
            }
        }
        /// <summary>
        /// Sends each input and output channel as one whole record, with one progress step per
        /// channel and no response wait in this method.
        /// </summary>
        private static void SendCurrentIOchannelData(kStruct.tag_module_header hdr, kStruct.Device_Model targetModel)
        {
            int n;
            if (hdr.GroupID > 0)
            {
                for (n = 0; n < targetModel.Input_DSP; n++)
                {
                    kStruct.tag_module_header tmpHdr = new kStruct.tag_module_header(hdr.DeviceID, n, 0, IOside.Input);
                    // In group mode the group's channel record is first stored in the device
                    // cache, so the cache matches what is sent next.
                    DSPdata.arrDevice[hdr.DeviceID].InputData[n] = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[n];

                    ImportDeviceInputData(tmpHdr, ManageGroup.arrGroupDevice[hdr.GroupID].InputData[n]);
                    kStruct.ProcBar.INCtab();
                }
                for (n = 0; n < targetModel.Output_DSP; n++)
                {
                    kStruct.tag_module_header tmpHdr = new kStruct.tag_module_header(hdr.DeviceID, n, 0, IOside.Output);
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[n] = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[n];
                    ImportDeviceOutputData(tmpHdr, ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[n]);
                    kStruct.ProcBar.INCtab();
                }

            }
            else
            {
                // Device mode sends the cached device records as they stand.
                for (n = 0; n < targetModel.Input_DSP; n++)
                {
                    ImportDeviceInputData(new kStruct.tag_module_header(hdr.DeviceID, n, 0, IOside.Input), DSPdata.arrDevice[hdr.DeviceID].InputData[n]);
                    kStruct.ProcBar.INCtab();
                }
                for (n = 0; n < targetModel.Output_DSP; n++)
                {
                    ImportDeviceOutputData(new kStruct.tag_module_header(hdr.DeviceID, n, 0, IOside.Output), DSPdata.arrDevice[hdr.DeviceID].OutputData[n]);
                    kStruct.ProcBar.INCtab();
                }
            }
        }
        /// <summary>
        /// Sends the EQ for every channel: the master bypass first, then Q, frequency, gain and
        /// type for each band. Input channels loop over the input EQ band count.
        /// </summary>
        private static async Task SendCurrentEQ(kStruct.tag_module_header hdr, kStruct.Device_Model targetModel)
        {
            // Each channel sends one MASTER_BYPASS command plus four commands per band, each
            // followed by a response wait. An output with 5 bands therefore takes 1 + 5 × 4 = 21
            // round trips.
            int n;
            int InputNum = targetModel.Input_DSP;
            int OutputNum = targetModel.Output_DSP;
            int OutputEQband = targetModel.Output_EQ;
            // WaitCount adds up the ResWaitLoopAsync results: ticks used, 0 in group mode, or -1
            // per timeout. Nothing else in this method reads it.
            int WaitCount = 0;


            if (hdr.GroupID > 0)
            {
                for (n = 0; n < InputNum; n++)
                {
                    kStruct.tag_module_header tmpHdr = new kStruct.tag_module_header(hdr.DeviceID, n, 0, IOside.Input);
                    // The group's EQ is stored in the device cache before sending, so the SEND_EQ
                    // calls that follow carry the group values.
                    DSPdata.arrDevice[hdr.DeviceID].InputData[n].EQ = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[n].EQ;

                    // The master bypass is sent with band index 0, ahead of the per-band values.
                    SEND_EQ(tmpHdr, 0, kStruct.EQ_CMD.MASTER_BYPASS);
                    // The wait gets the outer hdr, which has GroupID above zero here, so it only
                    // advances the progress bar and returns 0.
                    WaitCount += await ResWaitLoopAsync(hdr);

                    for (int m = 0; m < targetModel.Input_EQ; m++)
                    {
                        // parameter Q
                        SEND_EQ(tmpHdr, m, kStruct.EQ_CMD.Q);
                        WaitCount += await ResWaitLoopAsync(hdr);

                        // parameter FREQ
                        SEND_EQ(tmpHdr, m, kStruct.EQ_CMD.FREQ);
                        WaitCount += await ResWaitLoopAsync(hdr);

                        // parameter GAIN
                        SEND_EQ(tmpHdr, m, kStruct.EQ_CMD.GAIN);
                        WaitCount += await ResWaitLoopAsync(hdr);

                        // parameter TYPE
                        SEND_EQ(tmpHdr, m, kStruct.EQ_CMD.TYPE);
                        WaitCount += await ResWaitLoopAsync(hdr);

                    }
                }
                for (n = 0; n < OutputNum; n++)
                {
                    kStruct.tag_module_header tmpHdr = new kStruct.tag_module_header(hdr.DeviceID, n, 0, IOside.Output);
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[n].EQ = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[n].EQ;


                    SEND_EQ(tmpHdr, 0, kStruct.EQ_CMD.MASTER_BYPASS);
                    // This output master-bypass step uses the blocking ResWaitLoop, which also
                    // returns at once in group mode.
                    ResWaitLoop(hdr);

                    // Output bands come from targetModel.Output_EQ. The pre-EQ bands (Output_EQH)
                    // are not sent here.
                    for (int m = 0; m < OutputEQband; m++)
                    {
                        // parameter Q
                        SEND_EQ(tmpHdr, m, kStruct.EQ_CMD.Q);
                        WaitCount += await ResWaitLoopAsync(hdr);

                        // parameter FREQ
                        SEND_EQ(tmpHdr, m, kStruct.EQ_CMD.FREQ);
                        WaitCount += await ResWaitLoopAsync(hdr);

                        // parameter GAIN
                        SEND_EQ(tmpHdr, m, kStruct.EQ_CMD.GAIN);
                        WaitCount += await ResWaitLoopAsync(hdr);

                        // parameter TYPE
                        SEND_EQ(tmpHdr, m, kStruct.EQ_CMD.TYPE);
                        WaitCount += await ResWaitLoopAsync(hdr);
                    }
                }

            }
            else
            {
                // Device mode sends the EQ already held in the device cache. The command order is
                // the same as in group mode.
                for (n = 0; n < InputNum; n++)
                {
                    kStruct.tag_module_header tmpHdr = new kStruct.tag_module_header(hdr.DeviceID, n, 0, IOside.Input);

                    // Master bypass parameter
                    SEND_EQ(tmpHdr, 0, kStruct.EQ_CMD.MASTER_BYPASS);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    for (int m = 0; m < targetModel.Input_EQ; m++)
                    {
                        // parameter Q
                        SEND_EQ(tmpHdr, m, kStruct.EQ_CMD.Q);
                        WaitCount += await ResWaitLoopAsync(hdr);

                        // parameter FREQ
                        SEND_EQ(tmpHdr, m, kStruct.EQ_CMD.FREQ);
                        WaitCount += await ResWaitLoopAsync(hdr);

                        // parameter GAIN
                        SEND_EQ(tmpHdr, m, kStruct.EQ_CMD.GAIN);
                        WaitCount += await ResWaitLoopAsync(hdr);

                        // parameter TYPE
                        SEND_EQ(tmpHdr, m, kStruct.EQ_CMD.TYPE);
                        WaitCount += await ResWaitLoopAsync(hdr);

                    }
                }
                for (n = 0; n < OutputNum; n++)
                {
                    kStruct.tag_module_header tmpHdr = new kStruct.tag_module_header(hdr.DeviceID, n, 0, IOside.Output);

                    // Master bypass parameter
                    SEND_EQ(tmpHdr, 0, kStruct.EQ_CMD.MASTER_BYPASS);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    // Per band, the order is Q, frequency, gain, then type, each followed by its
                    // own wait.
                    for (int m = 0; m < OutputEQband; m++)
                    {
                        // parameter Q
                        SEND_EQ(tmpHdr, m, kStruct.EQ_CMD.Q);
                        WaitCount += await ResWaitLoopAsync(hdr);

                        // parameter FREQ
                        SEND_EQ(tmpHdr, m, kStruct.EQ_CMD.FREQ);
                        WaitCount += await ResWaitLoopAsync(hdr);

                        // parameter GAIN
                        SEND_EQ(tmpHdr, m, kStruct.EQ_CMD.GAIN);
                        WaitCount += await ResWaitLoopAsync(hdr);

                        // parameter TYPE
                        SEND_EQ(tmpHdr, m, kStruct.EQ_CMD.TYPE);
                        WaitCount += await ResWaitLoopAsync(hdr);
                    }
                }

            }
        }
        /// <summary>
        /// Sends the crossover for every output with six commands: high-pass bypass, frequency and
        /// type, then the same three for low-pass. Each command is followed by a blocking
        /// ResWaitLoop.
        /// </summary>
        private static void SendCurrentXover(kStruct.tag_module_header hdr, kStruct.Device_Model targetModel)
        {
            int n;
            int OutputNum = targetModel.Output_DSP;

            if (hdr.GroupID > 0)
            {
                for (n = 0; n < OutputNum; n++)
                {
                    kStruct.tag_module_header tmpHdr = new kStruct.tag_module_header(hdr.DeviceID, n, 0, IOside.Output);
                    // The group's crossover is stored in the device cache first, so OUTPUT_XOVER
                    // sends the group values.
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[n].XOVER = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[n].XOVER;

                    OUTPUT_XOVER(tmpHdr, kStruct.EQ_CMD.HP_BYPASS);
                    ResWaitLoop(hdr);
                    OUTPUT_XOVER(tmpHdr, kStruct.EQ_CMD.HP_FREQ);
                    ResWaitLoop(hdr);
                    OUTPUT_XOVER(tmpHdr, kStruct.EQ_CMD.HP_TYPE);
                    ResWaitLoop(hdr);
                    OUTPUT_XOVER(tmpHdr, kStruct.EQ_CMD.LP_BYPASS);
                    ResWaitLoop(hdr);
                    OUTPUT_XOVER(tmpHdr, kStruct.EQ_CMD.LP_FREQ);
                    ResWaitLoop(hdr);
                    OUTPUT_XOVER(tmpHdr, kStruct.EQ_CMD.LP_TYPE);
                    ResWaitLoop(hdr);

                }
            }
            else
            {
                // Device mode sends the cached crossover unchanged, in the same six-step order.
                for (n = 0; n < OutputNum; n++)
                {
                    kStruct.tag_module_header tmpHdr = new kStruct.tag_module_header(hdr.DeviceID, n, 0, IOside.Output);

                    OUTPUT_XOVER(tmpHdr, kStruct.EQ_CMD.HP_BYPASS);
                    ResWaitLoop(hdr);
                    OUTPUT_XOVER(tmpHdr, kStruct.EQ_CMD.HP_FREQ);
                    ResWaitLoop(hdr);
                    OUTPUT_XOVER(tmpHdr, kStruct.EQ_CMD.HP_TYPE);
                    ResWaitLoop(hdr);
                    OUTPUT_XOVER(tmpHdr, kStruct.EQ_CMD.LP_BYPASS);
                    ResWaitLoop(hdr);
                    OUTPUT_XOVER(tmpHdr, kStruct.EQ_CMD.LP_FREQ);
                    ResWaitLoop(hdr);
                    OUTPUT_XOVER(tmpHdr, kStruct.EQ_CMD.LP_TYPE);
                    ResWaitLoop(hdr);
                }
            }
        }
        /// <summary>
        /// Sends the basic channel settings one command at a time. Each input gets link, mute,
        /// polarity, delay bypass and delay time; each output gets the same plus gain. Every
        /// command is followed by an async response wait.
        /// </summary>
        private static async Task SendCurrentIOoriginal(kStruct.tag_module_header hdr, kStruct.Device_Model targetModel)
        {
            int n;
            int InputNum = targetModel.Input_DSP;
            int OutputNum = targetModel.Output_DSP;
            int WaitCount = 0;

            if (hdr.GroupID > 0)
            {
                for (n = 0; n < InputNum; n++)
                {
                    kStruct.tag_module_header tmpHdr = new kStruct.tag_module_header(hdr.DeviceID, n, 0, IOside.Input);
                    // In group mode, each field is written into the device cache from the group
                    // cache just before its command is sent, so a failure partway leaves the cache
                    // updated up to that field.
                    DSPdata.arrDevice[hdr.DeviceID].InputData[n].Link = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[n].Link;
                    INPUT_LINK(tmpHdr, ManageGroup.arrGroupDevice[hdr.GroupID].InputData[n].Link);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    DSPdata.arrDevice[hdr.DeviceID].InputData[n].Mute = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[n].Mute;
                    // Mute is stored as a plain value and cast to kMUTE for the command.
                    INPUT_MUTE(tmpHdr, (kMUTE)ManageGroup.arrGroupDevice[hdr.GroupID].InputData[n].Mute);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    DSPdata.arrDevice[hdr.DeviceID].InputData[n].pol = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[n].pol;
                    INPUT_PHASE(tmpHdr, ManageGroup.arrGroupDevice[hdr.GroupID].InputData[n].pol);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    DSPdata.arrDevice[hdr.DeviceID].InputData[n].Delay.bypass = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[n].Delay.bypass;
                    // Delay bypass is sent before the delay time for each channel.
                    INPUT_DELAY_BYPASS(tmpHdr, ManageGroup.arrGroupDevice[hdr.GroupID].InputData[n].Delay.bypass);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    DSPdata.arrDevice[hdr.DeviceID].InputData[n].Delay.ms = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[n].Delay.ms;
                    INPUT_DELAY(tmpHdr, ManageGroup.arrGroupDevice[hdr.GroupID].InputData[n].Delay.ms);
                    WaitCount += await ResWaitLoopAsync(hdr);

                }
                for (n = 0; n < OutputNum; n++)
                {
                    kStruct.tag_module_header tmpHdr = new kStruct.tag_module_header(hdr.DeviceID, n, 0, IOside.Output);
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[n].Link = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[n].Link;
                    OUTPUT_LINK(tmpHdr, ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[n].Link);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    DSPdata.arrDevice[hdr.DeviceID].OutputData[n].Mute = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[n].Mute;
                    OUTPUT_MUTE(tmpHdr, (kMUTE)ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[n].Mute);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    DSPdata.arrDevice[hdr.DeviceID].OutputData[n].pol = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[n].pol;
                    OUTPUT_PHASE(tmpHdr, ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[n].pol);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    DSPdata.arrDevice[hdr.DeviceID].OutputData[n].Delay.bypass = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[n].Delay.bypass;
                    OUTPUT_DELAY_BYPASS(tmpHdr, ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[n].Delay.bypass);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    DSPdata.arrDevice[hdr.DeviceID].OutputData[n].Delay.ms = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[n].Delay.ms;
                    OUTPUT_DELAY(tmpHdr, ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[n].Delay.ms);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    // Output gain is sent last for each output. Input gain is not sent by this
                    // method.
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[n].Gain = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[n].Gain;
                    GAIN_SEND(tmpHdr, ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[n].Gain);
                    WaitCount += await ResWaitLoopAsync(hdr);
                }

            }
            else
            {
                // Device mode sends the cached device values without changing the cache.
                for (n = 0; n < InputNum; n++)
                {
                    kStruct.tag_module_header tmpHdr = new kStruct.tag_module_header(hdr.DeviceID, n, 0, IOside.Input);

                    INPUT_LINK(tmpHdr, DSPdata.arrDevice[hdr.DeviceID].InputData[n].Link);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    INPUT_MUTE(tmpHdr, (kMUTE)DSPdata.arrDevice[hdr.DeviceID].InputData[n].Mute);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    INPUT_PHASE(tmpHdr, DSPdata.arrDevice[hdr.DeviceID].InputData[n].pol);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    INPUT_DELAY_BYPASS(tmpHdr, DSPdata.arrDevice[hdr.DeviceID].InputData[n].Delay.bypass);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    INPUT_DELAY(tmpHdr, DSPdata.arrDevice[hdr.DeviceID].InputData[n].Delay.ms);
                    WaitCount += await ResWaitLoopAsync(hdr);
                }
                for (n = 0; n < OutputNum; n++)
                {
                    kStruct.tag_module_header tmpHdr = new kStruct.tag_module_header(hdr.DeviceID, n, 0, IOside.Output);

                    OUTPUT_LINK(tmpHdr, DSPdata.arrDevice[hdr.DeviceID].OutputData[n].Link);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    OUTPUT_MUTE(tmpHdr, (kMUTE)DSPdata.arrDevice[hdr.DeviceID].OutputData[n].Mute);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    OUTPUT_PHASE(tmpHdr, DSPdata.arrDevice[hdr.DeviceID].OutputData[n].pol);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    OUTPUT_DELAY_BYPASS(tmpHdr, DSPdata.arrDevice[hdr.DeviceID].OutputData[n].Delay.bypass);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    OUTPUT_DELAY(tmpHdr, DSPdata.arrDevice[hdr.DeviceID].OutputData[n].Delay.ms);
                    WaitCount += await ResWaitLoopAsync(hdr);

                    GAIN_SEND(tmpHdr, DSPdata.arrDevice[hdr.DeviceID].OutputData[n].Gain);
                    WaitCount += await ResWaitLoopAsync(hdr);
                }
            }
        }
        /// <summary>
        /// Sends FIR data for each input when the model reports Input_FIR &gt; 0, and for each
        /// output when Output_FIR &gt; 0. The loops run over the DSP channel counts, not the FIR
        /// counts. No response wait follows a FIR send; the progress bar moves once per channel.
        /// </summary>
        private static void SendCurrentFIR(kStruct.tag_module_header hdr, kStruct.Device_Model targetModel)
        {
            int n;
            int InputNum = targetModel.Input_DSP;
            int OutputNum = targetModel.Output_DSP;

            if (targetModel.Input_FIR > 0)
            {
                if (hdr.GroupID > 0)
                {
                    for (n = 0; n < InputNum; n++)
                    {
                        kStruct.tag_module_header tmpHdr = new kStruct.tag_module_header(hdr.DeviceID, n, 0, IOside.Input);
                        // from memory to DSP
                        DSPdata.arrFIRdata[hdr.DeviceID].InputFIRdata[n] = ManageGroup.arrFIRgroupData[hdr.GroupID].InputFIRdata[n];
                        TAG_FIR_SEND(tmpHdr, ManageGroup.arrFIRgroupData[hdr.GroupID].InputFIRdata[n]);
                        kStruct.ProcBar.INCtab();
                    }
                }
                else
                { // original load callback
                    // Device mode sends the device's cached FIR data as it stands.
                    for (n = 0; n < InputNum; n++)
                    {
                        TAG_FIR_SEND(new kStruct.tag_module_header(hdr.DeviceID, n, 0, IOside.Input), DSPdata.arrFIRdata[hdr.DeviceID].InputFIRdata[n]);
                        kStruct.ProcBar.INCtab();
                    }
                }
            }
            if (targetModel.Output_FIR > 0)
            {
                if (hdr.GroupID > 0)
                {
                    for (n = 0; n < OutputNum; n++)
                    {
                        kStruct.tag_module_header tmpHdr = new kStruct.tag_module_header(hdr.DeviceID, n, 0, IOside.Output);
                        // from memory to DSP
                        DSPdata.arrFIRdata[hdr.DeviceID].OutputFIRdata[n] = ManageGroup.arrFIRgroupData[hdr.GroupID].OutputFIRdata[n];
                        TAG_FIR_SEND(tmpHdr, ManageGroup.arrFIRgroupData[hdr.GroupID].OutputFIRdata[n]);
                        kStruct.ProcBar.INCtab();
                    }
                }
                else
                { // original load callback
                    // Output FIR in device mode reads the device FIR cache, one header per output
                    // channel.
                    for (n = 0; n < OutputNum; n++)
                    {
                        TAG_FIR_SEND(new kStruct.tag_module_header(hdr.DeviceID, n, 0, IOside.Output), DSPdata.arrFIRdata[hdr.DeviceID].OutputFIRdata[n]);
                        kStruct.ProcBar.INCtab();
                    }
                }
            }
        }
    }
}
