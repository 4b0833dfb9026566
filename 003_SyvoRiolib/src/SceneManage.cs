/*
 * Builds and drives a per-device queue of parameter download requests that pull a scene's settings
 * from a DSP unit. CreateSEQ reads the model and submodel tables in DSPdata to decide which
 * channel groups exist. It returns one LoadSceneSEQ entry per channel per group, all starting in
 * Wait. The caller then calls SendSEQ again and again on that same array: each call sends the
 * request for the first unfinished entry, updates its state in place, and returns Wait until every
 * entry has reached Success. An entry that is visited a second time while still not at Success is
 * given up and recorded as failed data.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace SyvoRio.lib
{
    public class SceneManage:kStruct
    {
        /// <summary>
        /// One queue entry holds the device and channel to ask, the kind of data to request, how
        /// often it has been sent (seqCount), the request progress (SEQstate) and whether its data
        /// arrived (DATAstate). Because it is a struct, changes only stick when made through the
        /// array element, as SendSEQ does with SceneSEQ[i]; a foreach variable or a local copy
        /// would lose them.
        /// </summary>
        public struct LoadSceneSEQ 
        {
            public Int16 DeviceID;
            public string DeviceIP;
            public byte Channel;
            public ParamType LoadType;
            public byte seqCount;
            public kSTATE SEQstate;
            public kSTATE DATAstate;
            public Int16 PresetNo;
            /// <summary>
            /// Index block sent with the DSP input and output download requests: preset, channel, a
            /// zero, then device. CreateSEQ never sets PresetNo, so device 3, channel 2 yields {0,
            /// 2, 0, 3}. A new array is built on every read.
            /// </summary>
            public Int16[] Load_Param_index {
                get {
                    Int16[] val = new Int16[] { PresetNo, (short)Channel, 0, DeviceID };
                    return val;
                }
            }
        }
        /// <summary>
        /// The order of entries built here is the order in which SendSEQ works through them.
        /// DeviceID must index DSPdata.arrDevice. incFIR adds the FIR groups, which are otherwise
        /// left out of the queue.
        /// </summary>
        public static LoadSceneSEQ[] CreateSEQ(int DeviceID, bool incFIR)
        {
            List<LoadSceneSEQ> listSeq = new List<LoadSceneSEQ>();
            Device_Model model = new Device_Model();
            Device_SubModel submodel = new Device_SubModel();
            // Model data is looked up by the device's model ID. Its channel counts and limiter
            // formats decide which groups are queued.
            model = DSPdata.GETmodelData((int)DSPdata.arrDevice[DeviceID].ModelData.ID);

            // The submodel for module header (DeviceID, 0) is used only for the input-insert count
            // below.
            submodel = DSPdata.GETsubModelData(new tag_module_header(DeviceID, 0));
            string devIP = DSPdata.arrDevice[DeviceID].devIPstring;
            // Models with SceneLoadType 0 get a single OriginalStyle entry and none of the
            // per-channel groups. SendSEQ answers that entry with one request to the device IP.
            if (model.SceneLoadType == 0)
            {
                listSeq.Add(new LoadSceneSEQ() { DeviceID = (short)DeviceID, DeviceIP = devIP, Channel = 0, LoadType = ParamType.OriginalStyle, seqCount = 0, SEQstate = kSTATE.Wait, DATAstate = kSTATE.Wait });
                return listSeq.ToArray();
            }
            // Each of these holds the channel count for one optional group. They start at zero,
            // and a group whose count stays zero is not queued at all.
            Byte GEQ_In_port = 0, GEQ_Out_port = 0;
            Byte InAUTOMIX_RMS = 0, InAUTOMIX_PEAK = 0, OutAUTOMIX_RMS = 0, OutAUTOMIX_PEAK = 0;
            Byte FIR_In_port = 0, FIR_Out_port = 0;
            Byte PortInsert = 0;

            // GEQ, limiter and FIR groups reuse the DSP channel count of their side. For example,
            // Input_DSP 4 with a non-zero Input_GEQ queues 4 GEQ input entries, whatever the value
            // of Input_GEQ itself.
            if(model.Input_GEQ > 0)
            {
                GEQ_In_port = model.Input_DSP;
            }
            if (model.Output_GEQ > 0)
            {
                GEQ_Out_port = model.Output_DSP;
            }

            // A limiter group is queued only when its format is ADAU1452_LIMIT. Any other format
            // leaves that count at zero.
            if (model.Output_limit_rms == LimiterFormat.ADAU1452_LIMIT)//output limiter
            {
                OutAUTOMIX_RMS = model.Output_DSP;
            }
            if (model.Output_limit_peak == LimiterFormat.ADAU1452_LIMIT)//output limiter
            {
                OutAUTOMIX_PEAK = model.Output_DSP;
            }
            if (model.Input_limit_rms == LimiterFormat.ADAU1452_LIMIT)//input limiter
            {
                InAUTOMIX_RMS = model.Input_DSP;
            }
            if (model.Input_limit_peak == LimiterFormat.ADAU1452_LIMIT)//input limiter
            {
                InAUTOMIX_PEAK = model.Input_DSP;
            }


            if (model.Input_FIR > 0)
            {
                FIR_In_port = model.Input_DSP;
            }

            if (model.Output_FIR > 0)
            {
                FIR_Out_port = model.Output_DSP;
            }
            // With a PEQ4 input insert, one insert entry is queued per input port, analog plus
            // digital. For example, 8 analog and 4 digital ports give 12 entries.
            if (submodel.Port_Input_Insert == Plugin_Insert_TYPE.PEQ4)
            {
                PortInsert = (byte)(submodel.Port_Input_Analog + submodel.Port_Input_Digital);
            }
            // Input DSP entries come first, so SendSEQ requests them before any other group.
            if (model.Input_DSP > 0)
            {
                for (byte idx = 0; idx < model.Input_DSP; idx++)
                {
                    listSeq.Add(new LoadSceneSEQ() { DeviceID = (short)DeviceID, DeviceIP = devIP, Channel = idx, LoadType = ParamType.DSP_INPUT_DATA, seqCount = 0, SEQstate = kSTATE.Wait, DATAstate = kSTATE.Wait });
                }
            }
            if (model.Output_DSP > 0)
            {
                int out_port= model.Output_DSP;
                // For a BLUE_ART unit of sub-type Device, the output channel count comes from a
                // DstackModel built from the device's SubModel byte instead of the model's
                // Output_DSP.
                if (DSPdata.arrDevice[DeviceID].ModelData.DeviceTYPE == Device_TYPE.BLUE_ART && DSPdata.arrDevice[DeviceID].ModelData.DeviceTYPE_sub == BlueArt_Type.Device)
                {
                    Byte Dstack = DSPdata.arrDevice[DeviceID].DeviceDetail.SubModel;
                    DstackModel DR_MODEL = new DstackModel(Dstack);
                    out_port = DR_MODEL.OutputPort;
                }
                // Only the DSP output group uses out_port. The GEQ, limiter and FIR output groups
                // above took their counts from model.Output_DSP.
                for (byte idx = 0; idx < out_port; idx++)
                {
                    listSeq.Add(new LoadSceneSEQ() { DeviceID = (short)DeviceID, DeviceIP = devIP, Channel = idx, LoadType = ParamType.DSP_OUTPUT_DATA, seqCount = 0, SEQstate = kSTATE.Wait, DATAstate = kSTATE.Wait });
                }

            }
            // GEQ groups follow the DSP groups, input side before output side.
            if(GEQ_In_port>0)
            {
                for(byte ch=0;ch< GEQ_In_port; ch++)
                {
                     listSeq.Add(new LoadSceneSEQ() { DeviceID = (short)DeviceID, DeviceIP = devIP, Channel = ch, LoadType = ParamType.GEQ_INPUT_DATA, seqCount = 0, SEQstate = kSTATE.Wait, DATAstate = kSTATE.Wait });
                }
            }
            if (GEQ_Out_port > 0)
            {
                for (byte ch = 0; ch < GEQ_Out_port; ch++)
                {
                    listSeq.Add(new LoadSceneSEQ() { DeviceID = (short)DeviceID, DeviceIP = devIP, Channel = ch, LoadType = ParamType.GEQ_OUTPUT_DATA, seqCount = 0, SEQstate = kSTATE.Wait, DATAstate = kSTATE.Wait });
                }
            }

            // Limiter groups are queued in this order: output RMS, output peak, input RMS, input
            // peak. SendSEQ maps each one to a GET_DSP_DYNAMIC call with the matching side and
            // data type.
            if (OutAUTOMIX_RMS > 0)//output limiter
            {
                for (byte ch = 0; ch < OutAUTOMIX_RMS; ch++)
                {
                    listSeq.Add(new LoadSceneSEQ() { DeviceID = (short)DeviceID, DeviceIP = devIP, Channel = ch, LoadType = ParamType.OUTPUT_DYNAMIC_RMS, seqCount = 0, SEQstate = kSTATE.Wait, DATAstate = kSTATE.Wait });
                }
            }
            if (OutAUTOMIX_PEAK > 0)//output limiter
            {
                for (byte ch = 0; ch < OutAUTOMIX_PEAK; ch++)
                {
                    listSeq.Add(new LoadSceneSEQ() { DeviceID = (short)DeviceID, DeviceIP = devIP, Channel = ch, LoadType = ParamType.OUTPUT_DYNAMIC_PEAK, seqCount = 0, SEQstate = kSTATE.Wait, DATAstate = kSTATE.Wait });
                }
            }
            if (InAUTOMIX_RMS > 0)//input limiter
            {
                for (byte ch = 0; ch < InAUTOMIX_RMS; ch++)
                {
                    listSeq.Add(new LoadSceneSEQ() { DeviceID = (short)DeviceID, DeviceIP = devIP, Channel = ch, LoadType = ParamType.INPUT_DYNAMIC_RMS, seqCount = 0, SEQstate = kSTATE.Wait, DATAstate = kSTATE.Wait });
                }
            }
            if (InAUTOMIX_PEAK > 0) //input limiter
            {
                for (byte ch = 0; ch < InAUTOMIX_PEAK; ch++)
                {
                    listSeq.Add(new LoadSceneSEQ() { DeviceID = (short)DeviceID, DeviceIP = devIP, Channel = ch, LoadType = ParamType.INPUT_DYNAMIC_PEAK, seqCount = 0, SEQstate = kSTATE.Wait, DATAstate = kSTATE.Wait });
                }
            }

            // Port groups use the model's own port counts rather than the DSP channel count.
            // Analog ports come before digital ones.
            if (model.input_port_analog > 0)
            {
                for (byte idx = 0; idx < model.input_port_analog; idx++)
                {
                    listSeq.Add(new LoadSceneSEQ() { DeviceID = (short)DeviceID, DeviceIP = devIP, Channel = idx, LoadType = ParamType.PORT_ANALOG_INPUT_DATA, seqCount = 0, SEQstate = kSTATE.Wait, DATAstate = kSTATE.Wait });
                }
            }
            if (model.output_port_analog > 0)
            {
                for (byte idx = 0; idx < model.output_port_analog; idx++)
                {
                    listSeq.Add(new LoadSceneSEQ() { DeviceID = (short)DeviceID, DeviceIP = devIP, Channel = idx, LoadType = ParamType.PORT_ANALOG_OUTPUT_DATA, seqCount = 0, SEQstate = kSTATE.Wait, DATAstate = kSTATE.Wait });
                }

            }
            // Digital port entries carry the PORT_DANTE types, which SendSEQ turns into the
            // PORT_DIGITAL sides.
            if (model.input_port_digital > 0)
            {
                for (byte idx = 0; idx < model.input_port_digital; idx++)
                {
                    listSeq.Add(new LoadSceneSEQ() { DeviceID = (short)DeviceID, DeviceIP = devIP, Channel = idx, LoadType = ParamType.PORT_DANTE_INPUT_DATA, seqCount = 0, SEQstate = kSTATE.Wait, DATAstate = kSTATE.Wait });
                }
            }
            if (model.output_port_digital > 0)
            {
                for (byte idx = 0; idx < model.output_port_digital; idx++)
                {
                    listSeq.Add(new LoadSceneSEQ() { DeviceID = (short)DeviceID, DeviceIP = devIP, Channel = idx, LoadType = ParamType.PORT_DANTE_OUTPUT_DATA, seqCount = 0, SEQstate = kSTATE.Wait, DATAstate = kSTATE.Wait });
                }
            }
            // FIR groups are added only when asked for, and they sit just before the insert
            // entries.
            if (incFIR)
            {
                if (FIR_In_port > 0)
                {
                    for (byte ch = 0; ch < FIR_In_port; ch++)
                    {
                        listSeq.Add(new LoadSceneSEQ() { DeviceID = (short)DeviceID, DeviceIP = devIP, Channel = ch, LoadType = ParamType.FIR_INPUT_DATA, seqCount = 0, SEQstate = kSTATE.Wait, DATAstate = kSTATE.Wait });
                    }
                }
                if (FIR_Out_port > 0)
                {
                    for (byte ch = 0; ch < FIR_Out_port; ch++)
                    {
                        listSeq.Add(new LoadSceneSEQ() { DeviceID = (short)DeviceID, DeviceIP = devIP, Channel = ch, LoadType = ParamType.FIR_OUTPUT_DATA, seqCount = 0, SEQstate = kSTATE.Wait, DATAstate = kSTATE.Wait });
                    }
                }
            }
            // Insert entries close the queue, and their Channel runs over all input ports, analog
            // first by count and then digital.
            if(PortInsert>0)
            {
                for (byte PortIdx = 0; PortIdx < PortInsert; PortIdx++)
                {
                    listSeq.Add(new LoadSceneSEQ() { DeviceID = (short)DeviceID, DeviceIP = devIP, Channel = PortIdx, LoadType = ParamType.PORT_INPUT_INSERT, seqCount = 0, SEQstate = kSTATE.Wait, DATAstate = kSTATE.Wait });
                }
            }
            

            // The array can be empty when the model reports no channels in any group. In that case
            // the first SendSEQ call returns Success at once.
            return listSeq.ToArray();

        }
        /// <summary>
        /// Advances the queue by one step. Because of the break below, each call handles only the
        /// first entry whose SEQstate is not Success. It returns Wait while such an entry existed
        /// and Success once every entry is at Success, so callers keep polling until Success. Every
        /// LoadType that CreateSEQ produces has a branch here.
        /// </summary>
        public static kSTATE SendSEQ(LoadSceneSEQ[] SceneSEQ)
        {
            // Stays Success only if the loop finds no pending entry.
            kSTATE runval = kSTATE.Success;
            ParamType failtype = ParamType.NON_TYPE;
            for (int i = 0; i < SceneSEQ.Length; i++)
            {
                if (SceneSEQ[i].SEQstate != kSTATE.Success)
                {
                    // seqCount counts visits. The first visit sends the request. A second visit to
                    // an entry still not at Success sends it again and then gives up on it below.
                    SceneSEQ[i].seqCount++;
                    runval = kSTATE.Wait;
                    if (SceneSEQ[i].LoadType == ParamType.DSP_INPUT_DATA)
                    {
                        // DSP channel groups use a raw UDP download request carrying
                        // Load_Param_index. The other groups go through the dedicated ConnDSP
                        // getters.
                        ConnDSP.sendUDP((int)SceneSEQ[i].DeviceID, DataStruct.MsgType.Header_ctrl_DspParamDownloadReqDspIn1, SceneSEQ[i].Load_Param_index);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.DSP_OUTPUT_DATA)
                    {
                        ConnDSP.sendUDP((int)SceneSEQ[i].DeviceID, DataStruct.MsgType.Header_ctrl_DspParamDownloadReqDspOut1, SceneSEQ[i].Load_Param_index);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    

                    else if (SceneSEQ[i].LoadType == ParamType.PORT_ANALOG_INPUT_DATA)
                    {
                        // Port requests pass the entry's channel together with the port side:
                        // analog input, analog output, digital input or digital output.
                        ConnDSP.GET_PORT_DATA(SceneSEQ[i].DeviceID, IOside.PORT_ANA_INPUT, SceneSEQ[i].Channel);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.PORT_ANALOG_OUTPUT_DATA)
                    {
                        ConnDSP.GET_PORT_DATA(SceneSEQ[i].DeviceID, IOside.PORT_ANA_OUTPUT, SceneSEQ[i].Channel);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.PORT_DANTE_INPUT_DATA)
                    {
                        ConnDSP.GET_PORT_DATA(SceneSEQ[i].DeviceID, IOside.PORT_DIGITAL_INPUT, SceneSEQ[i].Channel);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.PORT_DANTE_OUTPUT_DATA)
                    {
                        ConnDSP.GET_PORT_DATA(SceneSEQ[i].DeviceID, IOside.PORT_DIGITAL_OUTPUT, SceneSEQ[i].Channel);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }

                    else if (SceneSEQ[i].LoadType == ParamType.GEQ_INPUT_DATA)
                    {
                        // GEQ requests pass only side and channel. The side here is plain INPUT or
                        // OUTPUT rather than a port side.
                        ConnDSP.GET_DSP_GEQ(SceneSEQ[i].DeviceID, IOside.INPUT, SceneSEQ[i].Channel);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.GEQ_OUTPUT_DATA)
                    {
                        ConnDSP.GET_DSP_GEQ(SceneSEQ[i].DeviceID, IOside.OUTPUT, SceneSEQ[i].Channel);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }

                    else if (SceneSEQ[i].LoadType == ParamType.FIR_INPUT_DATA)
                    {
                        ConnDSP.GET_FIR_DATA(SceneSEQ[i].DeviceID, IOside.INPUT, SceneSEQ[i].Channel);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.FIR_OUTPUT_DATA)
                    {
                        ConnDSP.GET_FIR_DATA(SceneSEQ[i].DeviceID, IOside.OUTPUT, SceneSEQ[i].Channel);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }

                    else if (SceneSEQ[i].LoadType == ParamType.OUTPUT_DYNAMIC_RMS)
                    {
                        // Dynamics requests name both the side and whether RMS or peak limiter
                        // data is wanted.
                        ConnDSP.GET_DSP_DYNAMIC(SceneSEQ[i].DeviceID, IOside.OUTPUT, SceneSEQ[i].Channel, DataStruct.tag_Channel_Data_type.RMS_DYNAMIC);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.OUTPUT_DYNAMIC_PEAK)
                    {
                        ConnDSP.GET_DSP_DYNAMIC(SceneSEQ[i].DeviceID, IOside.OUTPUT, SceneSEQ[i].Channel, DataStruct.tag_Channel_Data_type.PEAK_DYNAMIC);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.INPUT_DYNAMIC_RMS)
                    {
                        ConnDSP.GET_DSP_DYNAMIC(SceneSEQ[i].DeviceID, IOside.INPUT, SceneSEQ[i].Channel, DataStruct.tag_Channel_Data_type.RMS_DYNAMIC);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.INPUT_DYNAMIC_PEAK)
                    {
                        ConnDSP.GET_DSP_DYNAMIC(SceneSEQ[i].DeviceID, IOside.INPUT, SceneSEQ[i].Channel, DataStruct.tag_Channel_Data_type.PEAK_DYNAMIC);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.PORT_INPUT_INSERT)
                    {
                        // Insert entries ask for PEQ channel data on the INSERT_PORT_INPUT side.
                        ConnDSP.GET_DSP_CHANNEL_DATA(SceneSEQ[i].DeviceID, IOside.INSERT_PORT_INPUT, SceneSEQ[i].Channel, DataStruct.tag_Channel_Data_type.PEQ);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }

                    

                    else if (SceneSEQ[i].LoadType == ParamType.OriginalStyle)
                    {
                        // OriginalStyle sends one request addressed by the IP string, with no
                        // index block.
                        ConnDSP.sendUDP(SceneSEQ[i].DeviceIP, DataStruct.MsgType.Header_ctrl_DspParamDownloadReq);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    
                    // Example: the first call sends entry 0 with seqCount 1 and leaves it at Send.
                    // If entry 0 is still not at Success on the next call, seqCount becomes 2 and
                    // the request goes out again. The entry is then closed as Success with
                    // DATAstate Fail, so the queue can move on.
                    if(SceneSEQ[i].SEQstate == kSTATE.Send && SceneSEQ[i].seqCount >1)
                    {
                        SceneSEQ[i].SEQstate = kSTATE.Success;
                        SceneSEQ[i].DATAstate = kSTATE.Fail;
                        failtype = SceneSEQ[i].LoadType;
                    }
                    // The progress bar advances once per call, including a call that ends in a
                    // give-up.
                    kStruct.ProcBar.INCtab();
                    // Leaving the loop here means each call sends at most one request.
                    break;
                }
            }
            // A give-up fails the whole group. Every entry with the same LoadType, including ones
            // not yet sent, is closed as Success with failed data, so the rest of that group is
            // never requested.
            if (failtype != ParamType.NON_TYPE)
            {
                for (int i = 0; i < SceneSEQ.Length; i++)
                {
                    if (SceneSEQ[i].LoadType == failtype)
                    {
                        SceneSEQ[i].DATAstate = kSTATE.Fail;
                        SceneSEQ[i].SEQstate = kSTATE.Success;
                    }
                }
            }
            // Wait is still returned on the call that closed the last entry. Only the following
            // call returns Success.
            return runval;
        }
        /// <summary>
        /// Steps through the queue the same way as the overload above. Each call handles one
        /// pending entry, a second visit closes that entry and its whole LoadType group as failed,
        /// and the method returns Wait until all entries are at Success.
        /// </summary>
        public static kSTATE SendSEQ(LoadSceneSEQ[] SceneSEQ,int pcID)
        {
            kSTATE runval = kSTATE.Success;
            ParamType failtype = ParamType.NON_TYPE;
            // Entries are scanned from the front, so earlier groups always finish or fail before
            // later ones are sent.
            for (int i = 0; i < SceneSEQ.Length; i++)
            {
                if (SceneSEQ[i].SEQstate != kSTATE.Success)
                {
                    SceneSEQ[i].seqCount++;
                    runval = kSTATE.Wait;
                    if (SceneSEQ[i].LoadType == ParamType.DSP_INPUT_DATA)
                    {
                        ConnDSP.sendUDP((int)SceneSEQ[i].DeviceID, DataStruct.MsgType.Header_ctrl_DspParamDownloadReqDspIn1, SceneSEQ[i].Load_Param_index);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.DSP_OUTPUT_DATA)
                    {
                        ConnDSP.sendUDP((int)SceneSEQ[i].DeviceID, DataStruct.MsgType.Header_ctrl_DspParamDownloadReqDspOut1, SceneSEQ[i].Load_Param_index);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }


                    else if (SceneSEQ[i].LoadType == ParamType.PORT_ANALOG_INPUT_DATA)
                    {
                        ConnDSP.GET_PORT_DATA(SceneSEQ[i].DeviceID, IOside.PORT_ANA_INPUT, SceneSEQ[i].Channel);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.PORT_ANALOG_OUTPUT_DATA)
                    {
                        ConnDSP.GET_PORT_DATA(SceneSEQ[i].DeviceID, IOside.PORT_ANA_OUTPUT, SceneSEQ[i].Channel);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.PORT_DANTE_INPUT_DATA)
                    {
                        ConnDSP.GET_PORT_DATA(SceneSEQ[i].DeviceID, IOside.PORT_DIGITAL_INPUT, SceneSEQ[i].Channel);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.PORT_DANTE_OUTPUT_DATA)
                    {
                        ConnDSP.GET_PORT_DATA(SceneSEQ[i].DeviceID, IOside.PORT_DIGITAL_OUTPUT, SceneSEQ[i].Channel);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }

                    else if (SceneSEQ[i].LoadType == ParamType.GEQ_INPUT_DATA)
                    {
                        ConnDSP.GET_DSP_GEQ(SceneSEQ[i].DeviceID, IOside.INPUT, SceneSEQ[i].Channel);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.GEQ_OUTPUT_DATA)
                    {
                        ConnDSP.GET_DSP_GEQ(SceneSEQ[i].DeviceID, IOside.OUTPUT, SceneSEQ[i].Channel);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }

                    else if (SceneSEQ[i].LoadType == ParamType.FIR_INPUT_DATA)
                    {
                        ConnDSP.GET_FIR_DATA(SceneSEQ[i].DeviceID, IOside.INPUT, SceneSEQ[i].Channel);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.FIR_OUTPUT_DATA)
                    {
                        ConnDSP.GET_FIR_DATA(SceneSEQ[i].DeviceID, IOside.OUTPUT, SceneSEQ[i].Channel);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }

                    else if (SceneSEQ[i].LoadType == ParamType.OUTPUT_DYNAMIC_RMS)
                    {
                        ConnDSP.GET_DSP_DYNAMIC(SceneSEQ[i].DeviceID, IOside.OUTPUT, SceneSEQ[i].Channel, DataStruct.tag_Channel_Data_type.RMS_DYNAMIC);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.OUTPUT_DYNAMIC_PEAK)
                    {
                        ConnDSP.GET_DSP_DYNAMIC(SceneSEQ[i].DeviceID, IOside.OUTPUT, SceneSEQ[i].Channel, DataStruct.tag_Channel_Data_type.PEAK_DYNAMIC);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.INPUT_DYNAMIC_RMS)
                    {
                        ConnDSP.GET_DSP_DYNAMIC(SceneSEQ[i].DeviceID, IOside.INPUT, SceneSEQ[i].Channel, DataStruct.tag_Channel_Data_type.RMS_DYNAMIC);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.INPUT_DYNAMIC_PEAK)
                    {
                        ConnDSP.GET_DSP_DYNAMIC(SceneSEQ[i].DeviceID, IOside.INPUT, SceneSEQ[i].Channel, DataStruct.tag_Channel_Data_type.PEAK_DYNAMIC);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }
                    else if (SceneSEQ[i].LoadType == ParamType.PORT_INPUT_INSERT)
                    {
                        ConnDSP.GET_DSP_CHANNEL_DATA(SceneSEQ[i].DeviceID, IOside.INSERT_PORT_INPUT, SceneSEQ[i].Channel, DataStruct.tag_Channel_Data_type.PEQ);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }



                    else if (SceneSEQ[i].LoadType == ParamType.OriginalStyle)
                    {
                        ConnDSP.sendUDP(SceneSEQ[i].DeviceIP, DataStruct.MsgType.Header_ctrl_DspParamDownloadReq);
                        SceneSEQ[i].SEQstate = kSTATE.Send;
                    }

                    // A seqCount above 1 means this entry was already sent on an earlier call
                    // without reaching Success.
                    if (SceneSEQ[i].SEQstate == kSTATE.Send && SceneSEQ[i].seqCount > 1)
                    {
                        SceneSEQ[i].SEQstate = kSTATE.Success;
                        SceneSEQ[i].DATAstate = kSTATE.Fail;
                        failtype = SceneSEQ[i].LoadType;
                    }
                    kStruct.ProcBar.INCtab();
                    break;
                }
            }
            // The failure is copied to every entry sharing the failed LoadType.
            if (failtype != ParamType.NON_TYPE)
            {
                for (int i = 0; i < SceneSEQ.Length; i++)
                {
                    if (SceneSEQ[i].LoadType == failtype)
                    {
                        SceneSEQ[i].DATAstate = kSTATE.Fail;
                        SceneSEQ[i].SEQstate = kSTATE.Success;
                    }
                }
            }
            // Returns Success only when this call found nothing left to send.
            return runval;
        }
    }
}
