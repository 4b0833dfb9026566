/*
 * Applies parameter responses and level-meter packets for one device to the static device state
 * inherited from DSPdata. paramResUpdate first checks that the channel, band or matrix index in a
 * DataStruct.Cmd fits the target arrays and returns quietly if not. It then fills the shared
 * ConnDSP.DSP_Param_RES record, asks ManageDSP for the linked channels, writes the new value to
 * the addressed channel and its links, and finally bumps counters and response codes in
 * DSPdata.DeviceAr for other code to read. LevelResponseClassic and LevelResponse copy meter
 * readings into DSPlevel arrays on a thread-pool task, and LevelResponse also keeps a raw copy of
 * the packet in LevelBuffer when it fits.
 */
using System;
using System.Threading.Tasks;

namespace SyvoRio.lib {
    /// <summary>
    /// The event and every method here are static, so all calls read and write the same
    /// DSPdata.arrDevice, arrDetail, arrFIRdata and DeviceAr tables, indexed by the device index
    /// passed in.
    /// </summary>
    public class DSPresponse : DSPdata {
        /// <summary>
        /// Raised only from the EQ_TONE branch of paramResUpdate, through CreateRESeq, after a tone
        /// section on an input actually changed.
        /// </summary>
        public static event DeviceRESeq evnDeviceEQresponse;
        /// <summary>
        /// For EQ_TONE responses the band argument is the EQH section index (Input_EQH plus the
        /// received band), not the raw band number from the packet.
        /// </summary>
        public delegate void DeviceRESeq(int devID, IOside side, DataStruct.PeqCmd eqCMD, byte band);

        /// <summary>
        /// Invokes evnDeviceEQresponse on a thread-pool task. Because the method is async void,
        /// paramResUpdate does not wait for it: control returns at the first await and the handlers
        /// run while the rest of the update continues.
        /// </summary>
        private static async void CreateRESeq(int devID, IOside side, DataStruct.PeqCmd eqCMD, byte band) {
            // With no subscriber attached, no task is queued at all.
            if (evnDeviceEQresponse != null)
                await Task.Run(() => {
                    evnDeviceEQresponse(devID, side, eqCMD, band);
                });
        }

        /// <summary>
        /// Bounds test used by every validation branch in paramResUpdate; a null array counts as
        /// out of range. For an array of length 4, index 3 gives true while 4 and -1 give false.
        /// </summary>
        private static bool IsIndex(Array arr, int index) {
            return arr != null && index >= 0 && index < arr.Length;
        }

        /// <summary>
        /// Handles one parameter response: validates indices, records the response in
        /// ConnDSP.DSP_Param_RES, applies the value to the primary channel and its linked channels,
        /// relays it to other PCs when IsDeviceRes is true, and flags DeviceAr so the change is
        /// picked up. A response that fails validation changes nothing at all.
        /// </summary>
        public static void paramResUpdate(DataStruct.Cmd resParam, int devIndex, bool IsDeviceRes) {
            // Starts as NON_RES and is set only by branches that recognise the command, mostly
            // only when the stored value actually changed; the final update block depends on it.
            kStruct.Ctr_Responce response_cmd = kStruct.Ctr_Responce.NON_RES;
            // Set by the input gain, output gain and EQ_TONE branches so the final update block
            // runs for them.
            bool CreateEQRes = false;
            // The four val slots are read as side, channel, band and value. Many non-EQ commands
            // (gain, mute, delay, crossover, limiter, dynamics) take their new value from the band
            // slot val[2], while EQ and GEQ commands use band as the section index and val[3] as
            // the value.
            short side = resParam.val[0];
            short ch = resParam.val[1];
            short band = resParam.val[2];
            // Besides carrying EQ values, val also chooses between the RMS and Peak dynamics
            // tables in both the check below and the update further down.
            short val = resParam.val[3];
            // Empty until GetChannelLink fills it, so every link loop below runs zero times for
            // mixer responses or channels with no links.
            int[] sendCH = new int[0];
            var tmp_side = (IOside)resParam.val[0];
            var tmp_proc_id = (DataStruct.ProcID)resParam.proc_id;

            // Stays true for proc IDs with no check below (for example ID_SYS_MUTE, ID_GROUP_ID,
            // ID_BEQ) and for sides that no branch of a checked proc ID matches, so those
            // responses go straight on.
            bool indexInRange = true;
            // Input responses: port sides are checked against the analog or digital port arrays in
            // arrDetail; any other side is checked against InputData, and an INPUT_NAME response
            // must also fit Input_name because both are written.
            if (tmp_proc_id == DataStruct.ProcID.ID_INPUT) {
                if (tmp_side == IOside.PORT_ANA_INPUT)
                    indexInRange = IsIndex(DSPdata.arrDetail[devIndex].PortInputAnalog, ch);
                else if (tmp_side == IOside.PORT_DIGITAL_INPUT)
                    indexInRange = IsIndex(DSPdata.arrDetail[devIndex].PortInputDigital, ch);
                else
                    indexInRange = IsIndex(DSPdata.arrDevice[devIndex].InputData, ch)
                        && ((DataStruct.InputCmd)resParam.cmd != DataStruct.InputCmd.INPUT_NAME || IsIndex(DSPdata.arrDetail[devIndex].Input_name, ch));
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_OUTPUT) {
                // Mirrors the input check for outputs, using the output port arrays, OutputData
                // and, for OUTPUT_NAME, Output_name.
                if (tmp_side == IOside.PORT_ANA_OUTPUT)
                    indexInRange = IsIndex(DSPdata.arrDetail[devIndex].PortOutputAnalog, ch);
                else if (tmp_side == IOside.PORT_DIGITAL_OUTPUT)
                    indexInRange = IsIndex(DSPdata.arrDetail[devIndex].PortOutputDigital, ch);
                else
                    indexInRange = IsIndex(DSPdata.arrDevice[devIndex].OutputData, ch)
                        && ((DataStruct.OutputCmd)resParam.cmd != DataStruct.OutputCmd.OUTPUT_NAME || IsIndex(DSPdata.arrDetail[devIndex].Output_name, ch));
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_EQ) {
                // EQ_BYPASS_ALL acts on the whole EQ block and never indexes eqSection, so its
                // band is not checked; every other EQ command must have band inside eqSection.
                bool usesBand = (DataStruct.PeqCmd)resParam.cmd != DataStruct.PeqCmd.EQ_BYPASS_ALL;
                // Side picks the table: INPUT uses InputData EQ, OUTPUT uses OutputData EQ, EQHin
                // uses InputData EQH, EQH uses OutputData EQH, and EQ_TONE uses InputData EQH at
                // section Input_EQH plus band, the same offset the update branch uses.
                if (tmp_side == IOside.INPUT)
                    indexInRange = IsIndex(DSPdata.arrDevice[devIndex].InputData, ch)
                        && (!usesBand || IsIndex(DSPdata.arrDevice[devIndex].InputData[ch].EQ.eqSection, band));
                else if (tmp_side == IOside.OUTPUT)
                    indexInRange = IsIndex(DSPdata.arrDevice[devIndex].OutputData, ch)
                        && (!usesBand || IsIndex(DSPdata.arrDevice[devIndex].OutputData[ch].EQ.eqSection, band));
                else if (tmp_side == IOside.EQHin)
                    indexInRange = IsIndex(DSPdata.arrDevice[devIndex].InputData, ch)
                        && (!usesBand || IsIndex(DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection, band));
                else if (tmp_side == IOside.EQH)
                    indexInRange = IsIndex(DSPdata.arrDevice[devIndex].OutputData, ch)
                        && (!usesBand || IsIndex(DSPdata.arrDevice[devIndex].OutputData[ch].EQH.eqSection, band));
                else if (tmp_side == IOside.EQ_TONE)
                    indexInRange = IsIndex(DSPdata.arrDevice[devIndex].InputData, ch)
                        && (!usesBand || IsIndex(DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection, (byte)(DSPdata.arrDevice[devIndex].ModelData.Input_EQH + band)));
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_GEQ) {
                // GEQ data lives in arrDetail rather than arrDevice; the band rule is the same as
                // for EQ.
                bool usesBand = (DataStruct.PeqCmd)resParam.cmd != DataStruct.PeqCmd.EQ_BYPASS_ALL;
                if (tmp_side == IOside.INPUT)
                    indexInRange = IsIndex(DSPdata.arrDetail[devIndex].Input_GEQ, ch)
                        && (!usesBand || IsIndex(DSPdata.arrDetail[devIndex].Input_GEQ[ch].eqSection, band));
                else if (tmp_side == IOside.OUTPUT)
                    indexInRange = IsIndex(DSPdata.arrDetail[devIndex].Output_GEQ, ch)
                        && (!usesBand || IsIndex(DSPdata.arrDetail[devIndex].Output_GEQ[ch].eqSection, band));
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_DELAY) {
                // Delay responses only need a valid channel; the value goes into the channel's
                // Delay record.
                if (tmp_side == IOside.INPUT)
                    indexInRange = IsIndex(DSPdata.arrDevice[devIndex].InputData, ch);
                else if (tmp_side == IOside.OUTPUT)
                    indexInRange = IsIndex(DSPdata.arrDevice[devIndex].OutputData, ch);
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_MIXER) {
                // Only MIXER_SWITCH is checked, since SUMOUT_SWITCH stores nothing below.
                if ((DataStruct.MixerCmd)resParam.cmd == DataStruct.MixerCmd.MIXER_SWITCH) {
                    // On DSPICO_RACK devices side indexes InputData (its SendTO mask is written),
                    // while other devices address the flat Matrix at side * 4 + ch, the same
                    // formula used when writing.
                    if (DSPdata.arrDevice[devIndex].ModelData.DeviceTYPE == kStruct.Device_TYPE.DSPICO_RACK)
                        indexInRange = IsIndex(DSPdata.arrDevice[devIndex].InputData, side);
                    else
                        indexInRange = IsIndex(DSPdata.arrDevice[devIndex].Matrix, side * 4 + ch);
                }
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_XOVER
                || tmp_proc_id == DataStruct.ProcID.ID_PEAK_LIMIT
                || tmp_proc_id == DataStruct.ProcID.ID_RMS_LIMIT) {
                // Crossover and both limiter responses write only OutputData, so ch must fit that
                // array.
                indexInRange = IsIndex(DSPdata.arrDevice[devIndex].OutputData, ch);
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_FIR) {
                // FIR_BYPASS writes both OutputFIRdata and OutputData, so both must hold ch;
                // FIR_COEFFS uses no index and passes unchecked.
                if ((DataStruct.FIR_Cmd)resParam.cmd == DataStruct.FIR_Cmd.FIR_BYPASS)
                    indexInRange = IsIndex(DSPdata.arrFIRdata[devIndex].OutputFIRdata, ch)
                        && IsIndex(DSPdata.arrDevice[devIndex].OutputData, ch);
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_DYNAMICS) {
                // Same val test as the update branch, so the table checked is the table written: 0
                // selects the RMS table, anything else the Peak table.
                if (val == 0)
                    indexInRange = IsIndex(DSPdata.arrDetail[devIndex].Output_Dynamic_RMS, ch);
                else
                    indexInRange = IsIndex(DSPdata.arrDetail[devIndex].Output_Dynamic_Peak, ch);
            }

            // Leaving here skips all bookkeeping, so an out-of-range response does not set
            // RESwait, call RESprocID or touch ConnDSP.
            if (!indexInRange) {
                return;
            }
         
            // The shared static response record is overwritten on every call; its modData must be
            // complete before GetChannelLink below, which reads it.
            ConnDSP.DSP_Param_RES.RES = true;
            ConnDSP.DSP_Param_RES.DSP_CMD = resParam;
            ConnDSP.DSP_Param_RES.modData.DeviceID = devIndex;
            // The channel stored here is the same val[1] used as ch throughout, and it is what
            // later reaches DeviceAr as RESch.
            ConnDSP.DSP_Param_RES.modData.chindex = resParam.val[1];
            ConnDSP.DSP_Param_RES.modData.GroupID = 0;

            // Port sides are kept as received so link lookups and the final RESside stay on the
            // port. Other sides are normalised for input and output responses, so a channel-level
            // input response is always recorded as IOside.INPUT whatever val[0] held.
            switch (tmp_side) {
                case IOside.PORT_ANA_INPUT:
                case IOside.PORT_DIGITAL_INPUT:
                case IOside.PORT_ANA_OUTPUT:
                case IOside.PORT_DIGITAL_OUTPUT:
                    ConnDSP.DSP_Param_RES.modData.IOside = tmp_side;
                    break;

                default:
                    if (tmp_proc_id == DataStruct.ProcID.ID_INPUT)
                        ConnDSP.DSP_Param_RES.modData.IOside = IOside.INPUT;
                    else if (tmp_proc_id == DataStruct.ProcID.ID_OUTPUT) {
                        ConnDSP.DSP_Param_RES.modData.IOside = IOside.OUTPUT;
                    } else {
                        // For EQ, delay, mixer and other processing blocks the side is taken as
                        // received, since values such as EQHin, EQH and EQ_TONE must survive.
                        ConnDSP.DSP_Param_RES.modData.IOside = (IOside)resParam.val[0];
                    }
                    break;
            }

            // Counts responses that arrive while CtrRES is positive.
            if (ConnDSP.CtrRES > 0) {
                ConnDSP.FeedBackLAG++;
            }

            // Mixer responses skip the link lookup, so a matrix switch is applied only at the
            // addressed point.
            if (tmp_proc_id != DataStruct.ProcID.ID_MIXER) {
                sendCH = ManageDSP.GetChannelLink(ConnDSP.DSP_Param_RES.modData);
            }

            // The link list is stored before any branch runs; the LINK branches replace it after
            // changing the link setting.
            ConnDSP.DSP_Param_RES.CHlink = sendCH;
            ManageDSP.ManageParamRES = ConnDSP.DSP_Param_RES;

            // Input responses split three ways by side: analog port, digital port, or processing
            // channel. Each setter writes the primary channel, then the same value to every linked
            // channel in sendCH.
            if (tmp_proc_id == DataStruct.ProcID.ID_INPUT) // == DataStruct::ID_INPUT
            {
                var tmp_Cmd = (DataStruct.InputCmd)resParam.cmd;

                if (tmp_side == IOside.PORT_ANA_INPUT) {
                    // The analog port count splits linked indices between the two port arrays,
                    // because sendCH numbers analog ports first and digital ports after them.
                    int analog_chs = DSPdata.arrDevice[devIndex].ModelData.input_port_analog;

                    if (tmp_Cmd == DataStruct.InputCmd.INPUT_GAIN) {
                        // The change test guards the whole block, so a repeated value neither
                        // rewrites the linked ports nor sets a response code.
                        if (DSPdata.arrDetail[devIndex].PortInputAnalog[ch].gain != band) {
                            DSPdata.arrDetail[devIndex].PortInputAnalog[ch].gain = band;

                            // Linked indices below analog_chs are analog ports; the rest are
                            // shifted into the digital array. With 8 analog ports, sendCH {3, 10}
                            // updates PortInputAnalog[3] and PortInputDigital[2].
                            for (int i = 0; i < sendCH.Length; i++) {
                                if (sendCH[i] < analog_chs) {
                                    DSPdata.arrDetail[devIndex].PortInputAnalog[sendCH[i]].gain = band;
                                }
                                else {
                                    DSPdata.arrDetail[devIndex].PortInputDigital[(int)sendCH[i] - (int)analog_chs].gain = band;
                                }
                            }
                            response_cmd = kStruct.Ctr_Responce.PORT_ANALOG_INPUT;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.InputCmd.INPUT_MUTE) {
                        // Mute and phase values are cast to byte, so only the low 8 bits of the
                        // received short are kept; 257 would be stored as 1.
                        if (DSPdata.arrDetail[devIndex].PortInputAnalog[ch].mute != band) {
                            DSPdata.arrDetail[devIndex].PortInputAnalog[ch].mute = (byte)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                if (sendCH[i] < analog_chs) {
                                    DSPdata.arrDetail[devIndex].PortInputAnalog[sendCH[i]].mute = (byte)band;
                                }
                                else {
                                    DSPdata.arrDetail[devIndex].PortInputDigital[(int)sendCH[i] - (int)analog_chs].mute = (byte)band;
                                }
                            }
                            response_cmd = kStruct.Ctr_Responce.PORT_ANALOG_INPUT;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.InputCmd.INPUT_POL) {
                        if (DSPdata.arrDetail[devIndex].PortInputAnalog[ch].phase != band) {
                            DSPdata.arrDetail[devIndex].PortInputAnalog[ch].phase = (byte)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                if (sendCH[i] < analog_chs) {
                                    DSPdata.arrDetail[devIndex].PortInputAnalog[sendCH[i]].phase = (byte)band;
                                }
                                else {
                                    DSPdata.arrDetail[devIndex].PortInputDigital[(int)sendCH[i] - (int)analog_chs].phase = (byte)band;
                                }
                            }
                            response_cmd = kStruct.Ctr_Responce.PORT_ANALOG_INPUT;
                        }
                    }
                }
                else if (tmp_side == IOside.PORT_DIGITAL_INPUT) {
                    // Same flow as the analog port branch, with the digital port as primary and
                    // PORT_DANTE_INPUT as the response code; linked indices are still split by the
                    // analog port count.
                    int analog_chs = DSPdata.arrDevice[devIndex].ModelData.input_port_analog;

                    if (tmp_Cmd == DataStruct.InputCmd.INPUT_GAIN) {
                        if (DSPdata.arrDetail[devIndex].PortInputDigital[ch].gain != band) {
                            DSPdata.arrDetail[devIndex].PortInputDigital[ch].gain = band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                if (sendCH[i] < analog_chs) {
                                    DSPdata.arrDetail[devIndex].PortInputAnalog[sendCH[i]].gain = band;
                                }
                                else {
                                    DSPdata.arrDetail[devIndex].PortInputDigital[(int)sendCH[i] - (int)analog_chs].gain = band;
                                }
                            }
                            response_cmd = kStruct.Ctr_Responce.PORT_DANTE_INPUT;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.InputCmd.INPUT_MUTE) {
                        if (DSPdata.arrDetail[devIndex].PortInputDigital[ch].mute != band) {
                            DSPdata.arrDetail[devIndex].PortInputDigital[ch].mute = (byte)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                if (sendCH[i] < analog_chs) {
                                    DSPdata.arrDetail[devIndex].PortInputAnalog[sendCH[i]].mute = (byte)band;
                                }
                                else {
                                    DSPdata.arrDetail[devIndex].PortInputDigital[(int)sendCH[i] - (int)analog_chs].mute = (byte)band;
                                }
                            }
                            response_cmd = kStruct.Ctr_Responce.PORT_DANTE_INPUT;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.InputCmd.INPUT_POL) {
                        if (DSPdata.arrDetail[devIndex].PortInputDigital[ch].phase != band) {
                            DSPdata.arrDetail[devIndex].PortInputDigital[ch].phase = (byte)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                if (sendCH[i] < analog_chs) {
                                    DSPdata.arrDetail[devIndex].PortInputAnalog[sendCH[i]].phase = (byte)band;
                                }
                                else {
                                    DSPdata.arrDetail[devIndex].PortInputDigital[(int)sendCH[i] - (int)analog_chs].phase = (byte)band;
                                }
                            }
                            response_cmd = kStruct.Ctr_Responce.PORT_DANTE_INPUT;
                        }
                    }
                }
                else {
                    // Processing-channel settings live in arrDevice InputData rather than the port
                    // tables in arrDetail.
                    if (tmp_Cmd == DataStruct.InputCmd.INPUT_GAIN) {
                        if (DSPdata.arrDevice[devIndex].InputData[ch].gain != band) {
                            DSPdata.arrDevice[devIndex].InputData[ch].gain = band;
                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDevice[devIndex].InputData[sendCH[i]].gain = band;
                            }

                            // Input gain sets no response code; it bumps the InputGain counter and
                            // sets CreateEQRes, which alone lets the final update block run.
                            DSPdata.DeviceAr[devIndex].Response.InputGain++;
                            CreateEQRes = true;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.InputCmd.INPUT_MUTE) {
                        // Unlike most setters here, INPUT_MUTE sets its response code after the
                        // change test, so a repeated mute still flags an update.
                        if (DSPdata.arrDevice[devIndex].InputData[ch].Mute != band) {
                            DSPdata.arrDevice[devIndex].InputData[ch].Mute = (byte)band;
                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDevice[devIndex].InputData[sendCH[i]].Mute = (byte)band;
                            }
                        }

                        response_cmd = kStruct.Ctr_Responce.INPUT_MUTE;
                    }
                    else if (tmp_Cmd == DataStruct.InputCmd.INPUT_POL) {
                        if (DSPdata.arrDevice[devIndex].InputData[ch].pol != band) {
                            DSPdata.arrDevice[devIndex].InputData[ch].pol = (byte)band;
                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDevice[devIndex].InputData[sendCH[i]].pol = (byte)band;
                            }

                            response_cmd = kStruct.Ctr_Responce.INPUT_PHASE;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.InputCmd.INPUT_SELECT) {
                        // Source selection writes only the primary channel; linked channels are
                        // left as they are.
                        if (DSPdata.arrDevice[devIndex].InputData[ch].input_select != band) {
                            DSPdata.arrDevice[devIndex].InputData[ch].input_select = (byte)band;
                            response_cmd = kStruct.Ctr_Responce.INPUT_SOURCE;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.InputCmd.INPUT_LINK) {
                        // After a link change the set of linked channels may differ, so the list
                        // is rebuilt from the same modData rather than reusing the one taken
                        // earlier.
                        if (DSPdata.arrDevice[devIndex].InputData[ch].Link != (byte)band) {
                            DSPdata.arrDevice[devIndex].InputData[ch].Link = (byte)band;

                            // CHlink is refreshed too, so the shared record and the final RESchl
                            // carry the new link list.
                            sendCH = ManageDSP.GetChannelLink(ConnDSP.DSP_Param_RES.modData);
                            ConnDSP.DSP_Param_RES.CHlink = sendCH;

                            if (sendCH.Length != 0) {
                                // Only runs when at least one linked channel exists, passing the
                                // first linked channel and the responding channel index to
                                // ManageDSP.COPY_INPUT.
                                ManageDSP.COPY_INPUT(ConnDSP.DSP_Param_RES.modData, sendCH[0], ConnDSP.DSP_Param_RES.modData.chindex);
                            }
                            response_cmd = kStruct.Ctr_Responce.INPUT_LINK;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.InputCmd.INPUT_NAME) {
                        // The name is kept in two places: the raw characters in InputData and
                        // Input_name, and a trimmed string in Input_name for display.
                        if (DSPdata.arrDevice[devIndex].InputData[ch].name != resParam.name) {
                            DSPdata.arrDevice[devIndex].InputData[ch].name = resParam.name;
                            // A string is built from the received characters so trimChartoString
                            // gets a string; the output branch passes the array directly instead.
                            string name_buff = new string(resParam.name);
                            DSPdata.arrDetail[devIndex].Input_name[ch].Name_String = (kStruct.trimChartoString(name_buff));
                            DSPdata.arrDetail[devIndex].Input_name[ch].Name_Char = resParam.name;
                            response_cmd = kStruct.Ctr_Responce.INPUT_CHANNEL_NAME;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.InputCmd.INPUT_AUX_GAIN) {
                        // The AUX and BT commands below act only on BLUE_ART devices; on any other
                        // type they change nothing and set no response code, though the shared
                        // bookkeeping after the branches still runs.
                        if (DSPdata.arrDevice[devIndex].ModelData.DeviceTYPE == kStruct.Device_TYPE.BLUE_ART) {
                            // AUX gain is stored in InputData.Volume and copied to linked channels
                            // like other channel settings.
                            if (DSPdata.arrDevice[devIndex].InputData[ch].Volume != band) {
                                DSPdata.arrDevice[devIndex].InputData[ch].Volume = band;
                                for (int i = 0; i < sendCH.Length; i++) {
                                    DSPdata.arrDevice[devIndex].InputData[sendCH[i]].Volume = band;
                                }

                                response_cmd = kStruct.Ctr_Responce.INPUT_AUX_GAIN;
                            }
                        }
                    }
                    else if (tmp_Cmd == DataStruct.InputCmd.INPUT_AUX_POL) {
                        if (DSPdata.arrDevice[devIndex].ModelData.DeviceTYPE == kStruct.Device_TYPE.BLUE_ART) {
                            // AUX polarity is stored in the CUE field as a byte.
                            if (DSPdata.arrDevice[devIndex].InputData[ch].CUE != band) {
                                DSPdata.arrDevice[devIndex].InputData[ch].CUE = (byte)band;
                                for (int i = 0; i < sendCH.Length; i++) {
                                    DSPdata.arrDevice[devIndex].InputData[sendCH[i]].CUE = (byte)band;
                                }

                                response_cmd = kStruct.Ctr_Responce.INPUT_AUX_POL;
                            }
                        }
                    }
                    else if (tmp_Cmd == DataStruct.InputCmd.INPUT_AUX_MUTE) {
                        if (DSPdata.arrDevice[devIndex].ModelData.DeviceTYPE == kStruct.Device_TYPE.BLUE_ART) {
                            // AUX mute is stored in the Mute_Group field.
                            if (DSPdata.arrDevice[devIndex].InputData[ch].Mute_Group != band) {
                                DSPdata.arrDevice[devIndex].InputData[ch].Mute_Group = (byte)band;
                                for (int i = 0; i < sendCH.Length; i++) {
                                    DSPdata.arrDevice[devIndex].InputData[sendCH[i]].Mute_Group = (byte)band;
                                }

                                response_cmd = kStruct.Ctr_Responce.INPUT_AUX_MUTE;
                            }
                        }
                    }
                    else if (tmp_Cmd == DataStruct.InputCmd.INPUT_BT_GAIN) {
                        if (DSPdata.arrDevice[devIndex].ModelData.DeviceTYPE == kStruct.Device_TYPE.BLUE_ART) {
                            // BT gain is stored in the DCA field as the full short value.
                            if (DSPdata.arrDevice[devIndex].InputData[ch].DCA != band) {
                                DSPdata.arrDevice[devIndex].InputData[ch].DCA = band;
                                for (int i = 0; i < sendCH.Length; i++) {
                                    DSPdata.arrDevice[devIndex].InputData[sendCH[i]].DCA = band;
                                }

                                response_cmd = kStruct.Ctr_Responce.INPUT_BT_GAIN;
                            }
                        }
                    }
                    else if (tmp_Cmd == DataStruct.InputCmd.INPUT_BT_POL) {
                        if (DSPdata.arrDevice[devIndex].ModelData.DeviceTYPE == kStruct.Device_TYPE.BLUE_ART) {
                            // BT polarity is stored in the Group field.
                            if (DSPdata.arrDevice[devIndex].InputData[ch].Group != band) {
                                DSPdata.arrDevice[devIndex].InputData[ch].Group = (byte)band;
                                for (int i = 0; i < sendCH.Length; i++) {
                                    DSPdata.arrDevice[devIndex].InputData[sendCH[i]].Group = (byte)band;
                                }

                                response_cmd = kStruct.Ctr_Responce.INPUT_BT_POL;
                            }
                        }
                    }
                    else if (tmp_Cmd == DataStruct.InputCmd.INPUT_BT_MUTE) {
                        if (DSPdata.arrDevice[devIndex].ModelData.DeviceTYPE == kStruct.Device_TYPE.BLUE_ART) {
                            // BT mute is stored in the Phantom field.
                            if (DSPdata.arrDevice[devIndex].InputData[ch].Phantom != band) {
                                DSPdata.arrDevice[devIndex].InputData[ch].Phantom = (byte)band;
                                for (int i = 0; i < sendCH.Length; i++) {
                                    DSPdata.arrDevice[devIndex].InputData[sendCH[i]].Phantom = (byte)band;
                                }

                                response_cmd = kStruct.Ctr_Responce.INPUT_BT_MUTE;
                            }
                        }
                    }
                }
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_OUTPUT) {
                // Output responses mirror the input ones: analog port, digital port, or processing
                // channel, with the output port analog count splitting linked port indices.
                DataStruct.OutputCmd tmp_Cmd = (DataStruct.OutputCmd)resParam.cmd;

                if (tmp_side == IOside.PORT_ANA_OUTPUT) {
                    // With 4 analog output ports, a linked index 5 lands on PortOutputDigital[1].
                    int analog_chs = DSPdata.arrDevice[devIndex].ModelData.output_port_analog;

                    if (tmp_Cmd == DataStruct.OutputCmd.OUTPUT_GAIN) {
                        if (DSPdata.arrDetail[devIndex].PortOutputAnalog[ch].gain != band) {
                            DSPdata.arrDetail[devIndex].PortOutputAnalog[ch].gain = band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                if (sendCH[i] < analog_chs) {
                                    DSPdata.arrDetail[devIndex].PortOutputAnalog[sendCH[i]].gain = band;
                                }
                                else {
                                    DSPdata.arrDetail[devIndex].PortOutputDigital[(int)sendCH[i] - (int)analog_chs].gain = band;
                                }
                            }

                            response_cmd = kStruct.Ctr_Responce.PORT_ANALOG_OUTPUT;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.OutputCmd.OUTPUT_MUTE) {
                        if (DSPdata.arrDetail[devIndex].PortOutputAnalog[ch].mute != band) {
                            DSPdata.arrDetail[devIndex].PortOutputAnalog[ch].mute = (byte)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                if (sendCH[i] < analog_chs) {
                                    DSPdata.arrDetail[devIndex].PortOutputAnalog[sendCH[i]].mute = (byte)band;
                                }
                                else {
                                    DSPdata.arrDetail[devIndex].PortOutputDigital[(int)sendCH[i] - (int)analog_chs].mute = (byte)band;
                                }
                            }

                            response_cmd = kStruct.Ctr_Responce.PORT_ANALOG_OUTPUT;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.OutputCmd.OUTPUT_POL) {
                        if (DSPdata.arrDetail[devIndex].PortOutputAnalog[ch].phase != band) {
                            DSPdata.arrDetail[devIndex].PortOutputAnalog[ch].phase = (byte)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                if (sendCH[i] < analog_chs) {
                                    DSPdata.arrDetail[devIndex].PortOutputAnalog[sendCH[i]].phase = (byte)band;
                                }
                                else {
                                    DSPdata.arrDetail[devIndex].PortOutputDigital[(int)sendCH[i] - (int)analog_chs].phase = (byte)band;
                                }
                            }

                            response_cmd = kStruct.Ctr_Responce.PORT_ANALOG_OUTPUT;
                        }
                    }
                }
                else if (tmp_side == IOside.PORT_DIGITAL_OUTPUT) {
                    // Digital output ports report PORT_DANTE_OUTPUT; linked indices are still
                    // split against the analog output count.
                    int analog_chs = DSPdata.arrDevice[devIndex].ModelData.output_port_analog;

                    if (tmp_Cmd == DataStruct.OutputCmd.OUTPUT_GAIN) {
                        if (DSPdata.arrDetail[devIndex].PortOutputDigital[ch].gain != band) {
                            DSPdata.arrDetail[devIndex].PortOutputDigital[ch].gain = band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                if (sendCH[i] < analog_chs) {
                                    DSPdata.arrDetail[devIndex].PortOutputAnalog[sendCH[i]].gain = band;
                                }
                                else {
                                    DSPdata.arrDetail[devIndex].PortOutputDigital[(int)sendCH[i] - (int)analog_chs].gain = band;
                                }
                            }

                            response_cmd = kStruct.Ctr_Responce.PORT_DANTE_OUTPUT;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.OutputCmd.OUTPUT_MUTE) {
                        if (DSPdata.arrDetail[devIndex].PortOutputDigital[ch].mute != band) {
                            DSPdata.arrDetail[devIndex].PortOutputDigital[ch].mute = (byte)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                if (sendCH[i] < analog_chs) {
                                    DSPdata.arrDetail[devIndex].PortOutputAnalog[sendCH[i]].mute = (byte)band;
                                }
                                else {
                                    DSPdata.arrDetail[devIndex].PortOutputDigital[(int)sendCH[i] - (int)analog_chs].mute = (byte)band;
                                }
                            }
                            response_cmd = kStruct.Ctr_Responce.PORT_DANTE_OUTPUT;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.OutputCmd.OUTPUT_POL) {
                        if (DSPdata.arrDetail[devIndex].PortOutputDigital[ch].phase != band) {
                            DSPdata.arrDetail[devIndex].PortOutputDigital[ch].phase = (byte)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                if (sendCH[i] < analog_chs) {
                                    DSPdata.arrDetail[devIndex].PortOutputAnalog[sendCH[i]].phase = (byte)band;
                                }
                                else {
                                    DSPdata.arrDetail[devIndex].PortOutputDigital[(int)sendCH[i] - (int)analog_chs].phase = (byte)band;
                                }
                            }
                            response_cmd = kStruct.Ctr_Responce.PORT_DANTE_OUTPUT;
                        }
                    }
                }
                else {
                    // Processing-channel output settings live in arrDevice OutputData.
                    if (tmp_Cmd == DataStruct.OutputCmd.OUTPUT_GAIN) {
                        if (DSPdata.arrDevice[devIndex].OutputData[ch].Gain != band) {
                            DSPdata.arrDevice[devIndex].OutputData[ch].Gain = band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].Gain = band;
                            }
                            response_cmd = kStruct.Ctr_Responce.OUTPUT_GAIN;

                            // Output gain sets both a response code and CreateEQRes, unlike input
                            // gain, which sets only the flag.
                            CreateEQRes = true;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.OutputCmd.OUTPUT_MUTE) {
                        if (DSPdata.arrDevice[devIndex].OutputData[ch].Mute != band) {
                            DSPdata.arrDevice[devIndex].OutputData[ch].Mute = (byte)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].Mute = (byte)band;
                            }
                        }

                        // As on the input side, OUTPUT_MUTE flags a response even when the value
                        // was already stored.
                        response_cmd = kStruct.Ctr_Responce.OUTPUT_MUTE;
                    }
                    else if (tmp_Cmd == DataStruct.OutputCmd.OUTPUT_POL) {
                        // Output polarity writes only the primary channel; linked channels keep
                        // their own polarity.
                        if (DSPdata.arrDevice[devIndex].OutputData[ch].pol != band) {
                            DSPdata.arrDevice[devIndex].OutputData[ch].pol = (byte)band;
                            response_cmd = kStruct.Ctr_Responce.OUTPUT_PHASE;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.OutputCmd.OUTPUT_LINK) {
                        // Same order as INPUT_LINK: store the link byte, rebuild sendCH and
                        // CHlink, then copy settings when a linked channel exists.
                        if (DSPdata.arrDevice[devIndex].OutputData[ch].Link != band) {
                            DSPdata.arrDevice[devIndex].OutputData[ch].Link = (byte)band;

                            sendCH = ManageDSP.GetChannelLink(ConnDSP.DSP_Param_RES.modData);
                            ConnDSP.DSP_Param_RES.CHlink = sendCH;

                            if (sendCH.Length != 0) {
                                // ManageDSP.COPY_OUTPUT takes only modData and the first linked
                                // channel, without the separate channel index COPY_INPUT receives.
                                ManageDSP.COPY_OUTPUT(ConnDSP.DSP_Param_RES.modData, sendCH[0]);
                            }
                            response_cmd = kStruct.Ctr_Responce.OUTPUT_LINK;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.OutputCmd.OUTPUT_NAME) {
                        // Output names go straight from the received array into trimChartoString
                        // and into both name stores.
                        if (DSPdata.arrDevice[devIndex].OutputData[ch].name != resParam.name) {
                            DSPdata.arrDevice[devIndex].OutputData[ch].name = resParam.name;
                            DSPdata.arrDetail[devIndex].Output_name[ch].Name_String = (kStruct.trimChartoString(resParam.name));
                            DSPdata.arrDetail[devIndex].Output_name[ch].Name_Char = resParam.name;
                            response_cmd = kStruct.Ctr_Responce.OUTPUT_CHANNEL_NAME;
                        }
                    }
                }
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_EQ) {
                // For EQ commands band indexes the section and val carries the value; the casts
                // below decide how that short is stored.
                DataStruct.PeqCmd tmp_Cmd = (DataStruct.PeqCmd)resParam.cmd;


                if (tmp_side == IOside.INPUT) {
                    if (tmp_Cmd == DataStruct.PeqCmd.EQ_FREQ) {
                        // Frequency and Q are stored as ushort, so a negative short wraps: val
                        // -200 becomes 65336. Type and bypass keep the low byte, and gain keeps
                        // the short unchanged.
                        if (DSPdata.arrDevice[devIndex].InputData[ch].EQ.eqSection[band].freq != (ushort)val) {
                            DSPdata.arrDevice[devIndex].InputData[ch].EQ.eqSection[band].freq = (ushort)val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDevice[devIndex].InputData[sendCH[i]].EQ.eqSection[band].freq = (ushort)val;
                            }
                            response_cmd = kStruct.Ctr_Responce.INPUT_EQ;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_GAIN) {
                        if (DSPdata.arrDevice[devIndex].InputData[ch].EQ.eqSection[band].gain != val) {
                            DSPdata.arrDevice[devIndex].InputData[ch].EQ.eqSection[band].gain = val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDevice[devIndex].InputData[sendCH[i]].EQ.eqSection[band].gain = val;
                            }
                            response_cmd = kStruct.Ctr_Responce.INPUT_EQ;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_QVALUE) {
                        if (DSPdata.arrDevice[devIndex].InputData[ch].EQ.eqSection[band].q != (ushort)val) {
                            DSPdata.arrDevice[devIndex].InputData[ch].EQ.eqSection[band].q = (ushort)val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDevice[devIndex].InputData[sendCH[i]].EQ.eqSection[band].q = (ushort)val;
                            }
                            response_cmd = kStruct.Ctr_Responce.INPUT_EQ;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_TYPE) {
                        if (DSPdata.arrDevice[devIndex].InputData[ch].EQ.eqSection[band].type != (byte)val) {
                            DSPdata.arrDevice[devIndex].InputData[ch].EQ.eqSection[band].type = (byte)val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDevice[devIndex].InputData[sendCH[i]].EQ.eqSection[band].type = (byte)val;
                            }
                            response_cmd = kStruct.Ctr_Responce.INPUT_EQ;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_BYPASS) {
                        if (DSPdata.arrDevice[devIndex].InputData[ch].EQ.eqSection[band].bypass != val) {
                            DSPdata.arrDevice[devIndex].InputData[ch].EQ.eqSection[band].bypass = (byte)val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDevice[devIndex].InputData[sendCH[i]].EQ.eqSection[band].bypass = (byte)val;
                            }
                            response_cmd = kStruct.Ctr_Responce.INPUT_EQ;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_BYPASS_ALL) {
                        // BYPASS_ALL writes the EQ block's own bypass rather than a section, and
                        // reports INPUT_EQ_BYPASS instead of INPUT_EQ.
                        if (DSPdata.arrDevice[devIndex].InputData[ch].EQ.bypass != (byte)val) {
                            DSPdata.arrDevice[devIndex].InputData[ch].EQ.bypass = (byte)val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDevice[devIndex].InputData[sendCH[i]].EQ.bypass = (byte)val;
                            }
                            response_cmd = kStruct.Ctr_Responce.INPUT_EQ_BYPASS;
                        }
                    }
                }
                else if (tmp_side == IOside.OUTPUT) {
                    // Output EQ follows the input pattern, with OUTPUT_EQ and OUTPUT_EQ_BYPASS as
                    // the response codes.
                    if (tmp_Cmd == DataStruct.PeqCmd.EQ_FREQ) {
                        if (DSPdata.arrDevice[devIndex].OutputData[ch].EQ.eqSection[band].freq != (ushort)val) {
                            DSPdata.arrDevice[devIndex].OutputData[ch].EQ.eqSection[band].freq = (ushort)val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].EQ.eqSection[band].freq = (ushort)val;
                            }
                            response_cmd = kStruct.Ctr_Responce.OUTPUT_EQ;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_GAIN) {
                        if (DSPdata.arrDevice[devIndex].OutputData[ch].EQ.eqSection[band].gain != val) {
                            DSPdata.arrDevice[devIndex].OutputData[ch].EQ.eqSection[band].gain = val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].EQ.eqSection[band].gain = val;
                            }
                            response_cmd = kStruct.Ctr_Responce.OUTPUT_EQ;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_QVALUE) {
                        if (DSPdata.arrDevice[devIndex].OutputData[ch].EQ.eqSection[band].q != (ushort)val) {
                            DSPdata.arrDevice[devIndex].OutputData[ch].EQ.eqSection[band].q = (ushort)val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].EQ.eqSection[band].q = (ushort)val;
                            }
                            response_cmd = kStruct.Ctr_Responce.OUTPUT_EQ;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_TYPE) {
                        if (DSPdata.arrDevice[devIndex].OutputData[ch].EQ.eqSection[band].type != (byte)val) {
                            DSPdata.arrDevice[devIndex].OutputData[ch].EQ.eqSection[band].type = (byte)val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].EQ.eqSection[band].type = (byte)val;
                            }
                            response_cmd = kStruct.Ctr_Responce.OUTPUT_EQ;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_BYPASS) {
                        if (DSPdata.arrDevice[devIndex].OutputData[ch].EQ.eqSection[band].bypass != (byte)val) {
                            DSPdata.arrDevice[devIndex].OutputData[ch].EQ.eqSection[band].bypass = (byte)val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].EQ.eqSection[band].bypass = (byte)val;
                            }
                            response_cmd = kStruct.Ctr_Responce.OUTPUT_EQ;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_BYPASS_ALL) {
                        if (DSPdata.arrDevice[devIndex].OutputData[ch].EQ.bypass != (byte)val) {
                            DSPdata.arrDevice[devIndex].OutputData[ch].EQ.bypass = (byte)val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].EQ.bypass = (byte)val;
                            }
                            response_cmd = kStruct.Ctr_Responce.OUTPUT_EQ_BYPASS;
                        }
                    }
                }
                else if (tmp_side == IOside.EQHin) {
                    // EQHin changes are not limited to ch and its links: each write loops over
                    // channels 0 to Input_DSP - 1, so every input receives the same EQH section
                    // value. None of these branches sets response_cmd or CreateEQRes.
                    if (tmp_Cmd == DataStruct.PeqCmd.EQ_FREQ) {
                        if (DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection[band].freq != (ushort)val) {
                            // The loop length comes from the model's Input_DSP count, not from
                            // sendCH; with Input_DSP 4, channels 0 to 3 are written.
                            int dspNum = DSPdata.arrDevice[devIndex].ModelData.Input_DSP;
                            for (int i = 0; i < dspNum; i++) {
                                DSPdata.arrDevice[devIndex].InputData[i].EQH.eqSection[band].freq = (ushort)val;
                            }
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_GAIN) {
                        if (DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection[band].gain != val) {
                            DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection[band].gain = val;

                            int dspNum = DSPdata.arrDevice[devIndex].ModelData.Input_DSP;
                            for (int i = 0; i < dspNum; i++) {
                                DSPdata.arrDevice[devIndex].InputData[i].EQH.eqSection[band].gain = val;
                            }
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_QVALUE) {
                        if (DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection[band].q != (ushort)val) {
                            DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection[band].q = (ushort)val;
                            int dspNum = DSPdata.arrDevice[devIndex].ModelData.Input_DSP;
                            for (int i = 0; i < dspNum; i++) {
                                DSPdata.arrDevice[devIndex].InputData[i].EQH.eqSection[band].q = (ushort)val;
                            }
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_TYPE) {
                        if (DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection[band].type != (byte)val) {
                            DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection[band].type = (byte)val;
                            int dspNum = DSPdata.arrDevice[devIndex].ModelData.Input_DSP;
                            for (int i = 0; i < dspNum; i++) {
                                DSPdata.arrDevice[devIndex].InputData[i].EQH.eqSection[band].type = (byte)val;
                            }
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_BYPASS) {
                        if (DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection[band].bypass != (byte)val) {
                            DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection[band].bypass = (byte)val;

                            int dspNum = DSPdata.arrDevice[devIndex].ModelData.Input_DSP;
                            for (int i = 0; i < dspNum; i++) {
                                DSPdata.arrDevice[devIndex].InputData[i].EQH.eqSection[band].bypass = (byte)val;
                            }
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_BYPASS_ALL) {
                        if (DSPdata.arrDevice[devIndex].InputData[ch].EQH.bypass != (byte)val) {
                            DSPdata.arrDevice[devIndex].InputData[ch].EQH.bypass = (byte)val;

                            int dspNum = DSPdata.arrDevice[devIndex].ModelData.Input_DSP;
                            for (int i = 0; i < dspNum; i++) {
                                DSPdata.arrDevice[devIndex].InputData[i].EQH.bypass = (byte)val;
                            }
                        }
                    }
                }
                else if (tmp_side == IOside.EQH) {
                    // EQH applies the same all-channel write to outputs, looping over Output_DSP
                    // channels; here the primary channel is written only through the loop, and no
                    // response code is set.
                    if (tmp_Cmd == DataStruct.PeqCmd.EQ_FREQ) {
                        if (DSPdata.arrDevice[devIndex].OutputData[ch].EQH.eqSection[band].freq != (ushort)val) {
                            int dspNum = DSPdata.arrDevice[devIndex].ModelData.Output_DSP;
                            for (int i = 0; i < dspNum; i++) {
                                DSPdata.arrDevice[devIndex].OutputData[i].EQH.eqSection[band].freq = (ushort)val;
                            }
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_GAIN) {
                        if (DSPdata.arrDevice[devIndex].OutputData[ch].EQH.eqSection[band].gain != val) {
                            int dspNum = DSPdata.arrDevice[devIndex].ModelData.Output_DSP;
                            for (int i = 0; i < dspNum; i++) {
                                DSPdata.arrDevice[devIndex].OutputData[i].EQH.eqSection[band].gain = val;
                            }
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_QVALUE) {
                        if (DSPdata.arrDevice[devIndex].OutputData[ch].EQH.eqSection[band].q != (ushort)val) {
                            int dspNum = DSPdata.arrDevice[devIndex].ModelData.Output_DSP;
                            for (int i = 0; i < dspNum; i++) {
                                DSPdata.arrDevice[devIndex].OutputData[i].EQH.eqSection[band].q = (ushort)val;
                            }
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_TYPE) {
                        if (DSPdata.arrDevice[devIndex].OutputData[ch].EQH.eqSection[band].type != (byte)val) {
                            int dspNum = DSPdata.arrDevice[devIndex].ModelData.Output_DSP;
                            for (int i = 0; i < dspNum; i++) {
                                DSPdata.arrDevice[devIndex].OutputData[i].EQH.eqSection[band].type = (byte)val;
                            }
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_BYPASS) {
                        if (DSPdata.arrDevice[devIndex].OutputData[ch].EQH.eqSection[band].bypass != (byte)val) {
                            int dspNum = DSPdata.arrDevice[devIndex].ModelData.Output_DSP;
                            for (int i = 0; i < dspNum; i++) {
                                DSPdata.arrDevice[devIndex].OutputData[i].EQH.eqSection[band].bypass = (byte)val;
                            }
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_BYPASS_ALL) {
                        if (DSPdata.arrDevice[devIndex].OutputData[ch].EQH.bypass != (byte)val) {
                            int dspNum = DSPdata.arrDevice[devIndex].ModelData.Output_DSP;
                            for (int i = 0; i < dspNum; i++) {
                                DSPdata.arrDevice[devIndex].OutputData[i].EQH.bypass = (byte)val;
                            }
                        }
                    }
                }
                else if (tmp_side == IOside.EQ_TONE) {
                    // Tone sections sit after the regular EQH sections of the input, at Input_EQH
                    // plus band. With Input_EQH 10 and band 1 the section is 11; the byte cast
                    // wraps sums above 255.
                    byte tonebyte = (byte)(DSPdata.arrDevice[devIndex].ModelData.Input_EQH + band);
                    if (tmp_Cmd == DataStruct.PeqCmd.EQ_FREQ) {
                        // Tone settings write only the addressed input channel, with no link
                        // propagation, and each change sets INPUT_EQ_TONE, bumps PanelEQ and
                        // raises the EQ event.
                        if (DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection[tonebyte].freq != (ushort)val) {
                            DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection[tonebyte].freq = (ushort)val;

                            response_cmd = kStruct.Ctr_Responce.INPUT_EQ_TONE;
                            // PanelEQ counts tone changes so readers can spot a new one without
                            // comparing values.
                            DSPdata.DeviceAr[devIndex].Response.PanelEQ++;

                            // Fire-and-forget: subscribers get the section index and may run after
                            // paramResUpdate has returned.
                            CreateRESeq(devIndex, tmp_side, tmp_Cmd, tonebyte);
                            CreateEQRes = true;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_GAIN) {
                        if (DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection[tonebyte].gain != val) {
                            DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection[tonebyte].gain = val;

                            response_cmd = kStruct.Ctr_Responce.INPUT_EQ_TONE;
                            DSPdata.DeviceAr[devIndex].Response.PanelEQ++;

                            CreateRESeq(devIndex, tmp_side, tmp_Cmd, tonebyte);
                            CreateEQRes = true;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_QVALUE) {
                        if (DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection[tonebyte].q != (ushort)val) {
                            DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection[tonebyte].q = (ushort)val;

                            response_cmd = kStruct.Ctr_Responce.INPUT_EQ_TONE;
                            DSPdata.DeviceAr[devIndex].Response.PanelEQ++;

                            CreateRESeq(devIndex, tmp_side, tmp_Cmd, tonebyte);
                            CreateEQRes = true;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_TYPE) {
                        if (DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection[tonebyte].type != (byte)val) {
                            DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection[tonebyte].type = (byte)val;

                            response_cmd = kStruct.Ctr_Responce.INPUT_EQ_TONE;
                            DSPdata.DeviceAr[devIndex].Response.PanelEQ++;

                            CreateRESeq(devIndex, tmp_side, tmp_Cmd, tonebyte);
                            CreateEQRes = true;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_BYPASS) {
                        if (DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection[tonebyte].bypass != (byte)val) {
                            DSPdata.arrDevice[devIndex].InputData[ch].EQH.eqSection[tonebyte].bypass = (byte)val;

                            response_cmd = kStruct.Ctr_Responce.INPUT_EQ_TONE;
                            DSPdata.DeviceAr[devIndex].Response.PanelEQ++;

                            CreateRESeq(devIndex, tmp_side, tmp_Cmd, tonebyte);
                            CreateEQRes = true;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_BYPASS_ALL) {

                    }
                }
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_GEQ) {
                // GEQ responses go to the arrDetail GEQ tables; EQ_BYPASS changes nothing here,
                // and only BYPASS_ALL touches the block bypass.
                DataStruct.PeqCmd tmp_Cmd = (DataStruct.PeqCmd)resParam.cmd;

                if (tmp_side == IOside.INPUT) {
                    if (tmp_Cmd == DataStruct.PeqCmd.EQ_FREQ) {
                        if (DSPdata.arrDetail[devIndex].Input_GEQ[ch].eqSection[band].freq != (ushort)val) {
                            DSPdata.arrDetail[devIndex].Input_GEQ[ch].eqSection[band].freq = (ushort)val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Input_GEQ[sendCH[i]].eqSection[band].freq = (ushort)val;
                            }
                        }
                        // For input GEQ frequency the response code is set after the change test,
                        // so it is flagged even when the value was already stored.
                        response_cmd = kStruct.Ctr_Responce.INPUT_GEQ;
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_GAIN) {
                        if (DSPdata.arrDetail[devIndex].Input_GEQ[ch].eqSection[band].gain != val) {
                            DSPdata.arrDetail[devIndex].Input_GEQ[ch].eqSection[band].gain = val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Input_GEQ[sendCH[i]].eqSection[band].gain = val;
                            }
                            response_cmd = kStruct.Ctr_Responce.INPUT_GEQ;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_QVALUE) {
                        if (DSPdata.arrDetail[devIndex].Input_GEQ[ch].eqSection[band].q != (ushort)val) {
                            DSPdata.arrDetail[devIndex].Input_GEQ[ch].eqSection[band].q = (ushort)val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Input_GEQ[sendCH[i]].eqSection[band].q = (ushort)val;
                            }
                            response_cmd = kStruct.Ctr_Responce.INPUT_GEQ;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_TYPE) {
                        if (DSPdata.arrDetail[devIndex].Input_GEQ[ch].eqSection[band].type != (byte)val) {
                            DSPdata.arrDetail[devIndex].Input_GEQ[ch].eqSection[band].type = (byte)val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Input_GEQ[sendCH[i]].eqSection[band].type = (byte)val;
                            }
                            response_cmd = kStruct.Ctr_Responce.INPUT_GEQ;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_BYPASS) {
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_BYPASS_ALL) {
                        // The block-level bypass of the input GEQ is copied to linked channels and
                        // reported as INPUT_GEQ_BYPASS.
                        if (DSPdata.arrDetail[devIndex].Input_GEQ[ch].bypass != (byte)val) {
                            DSPdata.arrDetail[devIndex].Input_GEQ[ch].bypass = (byte)val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Input_GEQ[sendCH[i]].bypass = (byte)val;
                            }
                            response_cmd = kStruct.Ctr_Responce.INPUT_GEQ_BYPASS;
                        }
                    }
                }
                else if (tmp_side == IOside.OUTPUT) {
                    if (tmp_Cmd == DataStruct.PeqCmd.EQ_FREQ) {
                        if (DSPdata.arrDetail[devIndex].Output_GEQ[ch].eqSection[band].freq != (ushort)val) {
                            DSPdata.arrDetail[devIndex].Output_GEQ[ch].eqSection[band].freq = (ushort)val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_GEQ[sendCH[i]].eqSection[band].freq = (ushort)val;
                            }

                            response_cmd = kStruct.Ctr_Responce.OUTPUT_GEQ;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_GAIN) {
                        if (DSPdata.arrDetail[devIndex].Output_GEQ[ch].eqSection[band].gain != val) {
                            DSPdata.arrDetail[devIndex].Output_GEQ[ch].eqSection[band].gain = val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_GEQ[sendCH[i]].eqSection[band].gain = val;
                            }

                            response_cmd = kStruct.Ctr_Responce.OUTPUT_GEQ;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_QVALUE) {
                        if (DSPdata.arrDetail[devIndex].Output_GEQ[ch].eqSection[band].q != (ushort)val) {
                            DSPdata.arrDetail[devIndex].Output_GEQ[ch].eqSection[band].q = (ushort)val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_GEQ[sendCH[i]].eqSection[band].q = (ushort)val;
                            }

                            response_cmd = kStruct.Ctr_Responce.OUTPUT_GEQ;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_TYPE) {
                        if (DSPdata.arrDetail[devIndex].Output_GEQ[ch].eqSection[band].type != (byte)val) {
                            DSPdata.arrDetail[devIndex].Output_GEQ[ch].eqSection[band].type = (byte)val;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_GEQ[sendCH[i]].eqSection[band].type = (byte)val;
                            }

                            response_cmd = kStruct.Ctr_Responce.OUTPUT_GEQ;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_BYPASS) {
                    }
                    else if (tmp_Cmd == DataStruct.PeqCmd.EQ_BYPASS_ALL) {
                        // Output GEQ block bypass is reported with the same OUTPUT_GEQ code as its
                        // section changes.
                        if (DSPdata.arrDetail[devIndex].Output_GEQ[ch].bypass != (byte)val) {
                            DSPdata.arrDetail[devIndex].Output_GEQ[ch].bypass = (byte)val;
                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_GEQ[sendCH[i]].bypass = (byte)val;
                            }
                            response_cmd = kStruct.Ctr_Responce.OUTPUT_GEQ;
                        }
                    }
                }
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_BEQ) {
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_DELAY) {
                // Delay values come from the band slot; DELAY_MSEC fills Delay.ms and DELAY_BYPASS
                // fills Delay.bypass for the chosen side.
                DataStruct.DelayCmd tmp_Cmd = (DataStruct.DelayCmd)resParam.cmd;

                if (tmp_Cmd == DataStruct.DelayCmd.DELAY_MSEC) {
                    if (tmp_side == IOside.INPUT) {
                        // The ushort cast keeps non-negative values as they are (500 stays 500)
                        // and wraps negatives, so -1 becomes 65535.
                        if (DSPdata.arrDevice[devIndex].InputData[ch].Delay.ms != (ushort)band) {
                            DSPdata.arrDevice[devIndex].InputData[ch].Delay.ms = (ushort)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDevice[devIndex].InputData[sendCH[i]].Delay.ms = (ushort)band;
                            }
                            response_cmd = kStruct.Ctr_Responce.INPUT_DELAY;
                        }
                    }
                    else if (tmp_side == IOside.OUTPUT) {
                        if (DSPdata.arrDevice[devIndex].OutputData[ch].Delay.ms != (ushort)band) {
                            DSPdata.arrDevice[devIndex].OutputData[ch].Delay.ms = (ushort)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].Delay.ms = (ushort)band;
                            }
                            response_cmd = kStruct.Ctr_Responce.OUTPUT_DELAY;
                        }
                    }
                } else if(tmp_Cmd == DataStruct.DelayCmd.DELAY_BYPASS) {
                    if(tmp_side == IOside.INPUT) {
                        // The bypass compare uses the full short, while the store keeps only its
                        // low byte.
                        if(DSPdata.arrDevice[devIndex].InputData[ch].Delay.bypass != band) {
                            DSPdata.arrDevice[devIndex].InputData[ch].Delay.bypass = (byte)band;

                            for (int i = 0;i < sendCH.Length;i++) {
                                DSPdata.arrDevice[devIndex].InputData[sendCH[i]].Delay.bypass = (byte)band;
                            }
                            response_cmd = kStruct.Ctr_Responce.INPUT_DELAY_BYPASS;
                        }
                    } else if(tmp_side == IOside.OUTPUT) {
                        if(DSPdata.arrDevice[devIndex].OutputData[ch].Delay.bypass != band) {
                            DSPdata.arrDevice[devIndex].OutputData[ch].Delay.bypass = (byte)band;

                            for(int i = 0;i < sendCH.Length;i++) {
                                DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].Delay.bypass = (byte)band;
                            }
                            response_cmd = kStruct.Ctr_Responce.OUTPUT_DELAY_BYPASS;
                        }
                    }
                }
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_MIXER) {
                // Mixer responses have no link list; side and ch address the crosspoint and band
                // carries the switch state.
                var tmp_Cmd = (DataStruct.MixerCmd)resParam.cmd;

                if (tmp_Cmd == DataStruct.MixerCmd.MIXER_SWITCH) {
                    if (DSPdata.arrDevice[devIndex].ModelData.DeviceTYPE == kStruct.Device_TYPE.DSPICO_RACK) {
                        // On DSPICO_RACK, each input's SendTO is a ulong mask and ch selects the
                        // entry read by TConvert.GetUBit and written by TConvert.SetUBit.
                        ulong tmpSenToInput = DSPdata.arrDevice[devIndex].InputData[side].SendTO;
                        bool sw = TConvert.GetUBit(tmpSenToInput, ch);

                        // band 0 clears an entry that is on and band 1 sets one that is off; any
                        // other band, or a band matching the current state, leaves SendTO and
                        // response_cmd alone.
                        if (sw == true && band == 0) {
                            DSPdata.arrDevice[devIndex].InputData[side].SendTO = TConvert.SetUBit(tmpSenToInput, ch, false);
                            response_cmd = kStruct.Ctr_Responce.MATRIX;
                        }
                        else if (sw == false && band == 1) {
                            DSPdata.arrDevice[devIndex].InputData[side].SendTO = TConvert.SetUBit(tmpSenToInput, ch, true);
                            response_cmd = kStruct.Ctr_Responce.MATRIX;
                        }
                    }
                    else {
                        // Other devices keep a flat Matrix with 4 entries per side, so side 2 and
                        // ch 3 address Matrix[11]; the validation step used the same index.
                        if (DSPdata.arrDevice[devIndex].Matrix[side * 4 + ch] != (byte)band) {
                            DSPdata.arrDevice[devIndex].Matrix[side * 4 + ch] = (byte)band;
                            response_cmd = kStruct.Ctr_Responce.MATRIX;
                        }
                    }
                }
                else if (tmp_Cmd == DataStruct.MixerCmd.SUMOUT_SWITCH) {
                }
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_XOVER) {
                // Crossover values come from the band slot and apply to output channels and their
                // links.
                var tmp_Cmd = (DataStruct.XoverCmd)resParam.cmd;

                if (tmp_Cmd == DataStruct.XoverCmd.XOVER_HIGHPASS_FREQ) {
                    if (DSPdata.arrDevice[devIndex].OutputData[ch].XOVER.highpass.freq != (ushort)band) {
                        DSPdata.arrDevice[devIndex].OutputData[ch].XOVER.highpass.freq = (ushort)band;

                        for (int i = 0; i < sendCH.Length; i++) {
                            DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].XOVER.highpass.freq = (ushort)band;
                        }
                        response_cmd = kStruct.Ctr_Responce.XOVER_HPF;
                    }

                    // XoverRes is bumped for every handled crossover command, even when the value
                    // was unchanged and no response code was set.
                    DSPdata.DeviceAr[devIndex].Response.XoverRes++;
                }
                else if (tmp_Cmd == DataStruct.XoverCmd.XOVER_LOWPASS_FREQ) {
                    if (DSPdata.arrDevice[devIndex].OutputData[ch].XOVER.lowpass.freq != (ushort)band) {
                        DSPdata.arrDevice[devIndex].OutputData[ch].XOVER.lowpass.freq = (ushort)band;

                        for (int i = 0; i < sendCH.Length; i++) {
                            DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].XOVER.lowpass.freq = (ushort)band;
                        }
                        response_cmd = kStruct.Ctr_Responce.XOVER_LPF;
                    }

                    DSPdata.DeviceAr[devIndex].Response.XoverRes++;
                }
                else if (tmp_Cmd == DataStruct.XoverCmd.XOVER_HIGHPASS_TYPE) {
                    if (DSPdata.arrDevice[devIndex].OutputData[ch].XOVER.highpass.type != (byte)band) {
                        DSPdata.arrDevice[devIndex].OutputData[ch].XOVER.highpass.type = (byte)band;

                        for (int i = 0; i < sendCH.Length; i++) {
                            DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].XOVER.highpass.type = (byte)band;
                        }
                        response_cmd = kStruct.Ctr_Responce.XOVER_HPF;
                    }
                    DSPdata.DeviceAr[devIndex].Response.XoverRes++;
                }
                else if (tmp_Cmd == DataStruct.XoverCmd.XOVER_LOWPASS_TYPE) {
                    if (DSPdata.arrDevice[devIndex].OutputData[ch].XOVER.lowpass.type != (byte)band) {
                        DSPdata.arrDevice[devIndex].OutputData[ch].XOVER.lowpass.type = (byte)band;

                        for (int i = 0; i < sendCH.Length; i++) {
                            DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].XOVER.lowpass.type = (byte)band;
                        }
                        response_cmd = kStruct.Ctr_Responce.XOVER_LPF;
                    }

                    DSPdata.DeviceAr[devIndex].Response.XoverRes++;
                }
                else if (tmp_Cmd == DataStruct.XoverCmd.XOVER_HIGHPASS_BYPASS) {
                    if (DSPdata.arrDevice[devIndex].OutputData[ch].XOVER.highpass.bypass != (byte)band) {
                        DSPdata.arrDevice[devIndex].OutputData[ch].XOVER.highpass.bypass = (byte)band;

                        for (int i = 0; i < sendCH.Length; i++) {
                            DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].XOVER.highpass.bypass = (byte)band;
                        }
                        response_cmd = kStruct.Ctr_Responce.XOVER_HPF;
                    }
                    DSPdata.DeviceAr[devIndex].Response.XoverRes++;
                }
                else if (tmp_Cmd == DataStruct.XoverCmd.XOVER_LOWPASS_BYPASS) {
                    if (DSPdata.arrDevice[devIndex].OutputData[ch].XOVER.lowpass.bypass != (byte)band) {
                        DSPdata.arrDevice[devIndex].OutputData[ch].XOVER.lowpass.bypass = (byte)band;

                        for (int i = 0; i < sendCH.Length; i++) {
                            DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].XOVER.lowpass.bypass = (byte)band;
                        }
                        response_cmd = kStruct.Ctr_Responce.XOVER_LPF;
                    }
                    DSPdata.DeviceAr[devIndex].Response.XoverRes++;
                }
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_FIR) {
                var tmp_Cmd = (DataStruct.FIR_Cmd)resParam.cmd;

                // Coefficient responses change no stored values; they only set ConnDSP.CoeffsSend.
                if (tmp_Cmd == DataStruct.FIR_Cmd.FIR_COEFFS) {
                    ConnDSP.CoeffsSend = true;
                }
                else if (tmp_Cmd == DataStruct.FIR_Cmd.FIR_BYPASS) {
                    // FIR bypass is kept in two places, arrFIRdata as kBYPASS and
                    // OutputData.FirBypass as a byte, and each is compared and updated on its own.
                    if ((byte)DSPdata.arrFIRdata[devIndex].OutputFIRdata[ch].bypass != (byte)band) {
                        DSPdata.arrFIRdata[devIndex].OutputFIRdata[ch].bypass = (kBYPASS)(byte)band;

                        for (int i = 0; i < sendCH.Length; i++) {
                            DSPdata.arrFIRdata[devIndex].OutputFIRdata[sendCH[i]].bypass = (kBYPASS)(byte)band;
                        }
                    }

                    // Only a change in OutputData.FirBypass bumps the FIRdata counter and sets
                    // FIR_BYPASS, even if the arrFIRdata copy changed above.
                    if (DSPdata.arrDevice[devIndex].OutputData[ch].FirBypass != (byte)band) {
                        DSPdata.arrDevice[devIndex].OutputData[ch].FirBypass = (byte)band;

                        for (int i = 0; i < sendCH.Length; i++) {
                            DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].FirBypass = (byte)band;
                        }
                        DSPdata.DeviceAr[devIndex].Response.FIRdata++;
                        response_cmd = kStruct.Ctr_Responce.FIR_BYPASS;
                    }
                }
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_PEAK_LIMIT) {
                var tmp_Cmd = (DataStruct.PeakLimitCmd)resParam.cmd;

                // Threshold keeps the full short value, while decay and hold are cast to ushort
                // and bypass to byte.
                if (tmp_Cmd == DataStruct.PeakLimitCmd.PEAK_LIMIT_THERSHOLD) {
                    if (DSPdata.arrDevice[devIndex].OutputData[ch].peak_limit.threshold != band) {
                        DSPdata.arrDevice[devIndex].OutputData[ch].peak_limit.threshold = band;

                        for (int i = 0; i < sendCH.Length; i++) {
                            DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].peak_limit.threshold = band;
                        }
                        response_cmd = kStruct.Ctr_Responce.LIMITER_PEAK;
                        // Limiter value changes bump Dynamic, while bypass changes bump
                        // DynamicBypass, so readers can tell the two kinds apart.
                        DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                    }
                }
                else if (tmp_Cmd == DataStruct.PeakLimitCmd.PEAK_LIMIT_DECAY) {
                    if (DSPdata.arrDevice[devIndex].OutputData[ch].peak_limit.decay != (ushort)band) {
                        DSPdata.arrDevice[devIndex].OutputData[ch].peak_limit.decay = (ushort)band;

                        for (int i = 0; i < sendCH.Length; i++) {
                            DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].peak_limit.decay = (ushort)band;
                        }
                        response_cmd = kStruct.Ctr_Responce.LIMITER_PEAK;
                        DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                    }
                }
                else if (tmp_Cmd == DataStruct.PeakLimitCmd.PEAK_LIMIT_HOLD) {
                    if (DSPdata.arrDevice[devIndex].OutputData[ch].peak_limit.hold != (ushort)band) {
                        DSPdata.arrDevice[devIndex].OutputData[ch].peak_limit.hold = (ushort)band;

                        for (int i = 0; i < sendCH.Length; i++) {
                            DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].peak_limit.hold = (ushort)band;
                        }
                        response_cmd = kStruct.Ctr_Responce.LIMITER_PEAK;
                        DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                    }
                }
                else if (tmp_Cmd == DataStruct.PeakLimitCmd.PEAK_LIMIT_BYPASS) {
                    if (DSPdata.arrDevice[devIndex].OutputData[ch].peak_limit.bypass != (byte)band) {
                        DSPdata.arrDevice[devIndex].OutputData[ch].peak_limit.bypass = (byte)band;

                        for (int i = 0; i < sendCH.Length; i++) {
                            DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].peak_limit.bypass = (byte)band;
                        }
                        response_cmd = kStruct.Ctr_Responce.LIMITER_BYPASS;
                        DSPdata.DeviceAr[devIndex].Response.DynamicBypass++;
                    }
                }
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_RMS_LIMIT) {
                var tmp_Cmd = (DataStruct.RMS_LimitCmd)resParam.cmd;

                // RMS limiter fields follow the peak limiter pattern; rms_tc is stored as ushort
                // like decay.
                if (tmp_Cmd == DataStruct.RMS_LimitCmd.RMS_LIMIT_THERSHOLD) {
                    if (DSPdata.arrDevice[devIndex].OutputData[ch].rms_limit.threshold != band) {
                        DSPdata.arrDevice[devIndex].OutputData[ch].rms_limit.threshold = band;

                        for (int i = 0; i < sendCH.Length; i++) {
                            DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].rms_limit.threshold = band;
                        }
                        response_cmd = kStruct.Ctr_Responce.LIMITER_RMS;
                        DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                    }
                } else if (tmp_Cmd == DataStruct.RMS_LimitCmd.RMS_LIMIT_DECAY) {
                    if (DSPdata.arrDevice[devIndex].OutputData[ch].rms_limit.decay != (ushort)band) {
                        DSPdata.arrDevice[devIndex].OutputData[ch].rms_limit.decay = (ushort)band;

                        for (int i = 0; i < sendCH.Length; i++) {
                            DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].rms_limit.decay = (ushort)band;
                        }
                        response_cmd = kStruct.Ctr_Responce.LIMITER_RMS;
                        DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                    }
                }
                else if (tmp_Cmd == DataStruct.RMS_LimitCmd.RMS_LIMIT_RMS_TC) {
                    if (DSPdata.arrDevice[devIndex].OutputData[ch].rms_limit.rms_tc != (ushort)band) {
                        DSPdata.arrDevice[devIndex].OutputData[ch].rms_limit.rms_tc = (ushort)band;

                        for (int i = 0; i < sendCH.Length; i++) {
                            DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].rms_limit.rms_tc = (ushort)band;
                        }
                        response_cmd = kStruct.Ctr_Responce.LIMITER_RMS;
                        DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                    }
                }
                else if (tmp_Cmd == DataStruct.RMS_LimitCmd.RMS_LIMIT_BYPASS) {
                    if (DSPdata.arrDevice[devIndex].OutputData[ch].rms_limit.bypass != (byte)band) {
                        DSPdata.arrDevice[devIndex].OutputData[ch].rms_limit.bypass = (byte)band;

                        for (int i = 0; i < sendCH.Length; i++) {
                            DSPdata.arrDevice[devIndex].OutputData[sendCH[i]].rms_limit.bypass = (byte)band;
                        }
                        response_cmd = kStruct.Ctr_Responce.LIMITER_BYPASS;
                        DSPdata.DeviceAr[devIndex].Response.DynamicBypass++;
                    }
                }
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_SYS_MUTE) {
                // System mute is stored as kMUTE through its byte value and compared the same way,
                // so only the low byte of band matters.
                if ((byte)DSPdata.arrDevice[devIndex].DSPstatus.sys_mute != (byte)band) {
                    DSPdata.arrDevice[devIndex].DSPstatus.sys_mute = (kMUTE)(byte)band;

                    // Reported through StatusRes and METER_STATUS rather than a channel response
                    // code.
                    DSPdata.DeviceAr[devIndex].Response.StatusRes++;
                    response_cmd = kStruct.Ctr_Responce.METER_STATUS;
                }
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_GROUP_ID) {
                // A group response updates no stored parameter; it only sets ConnDSP.frmRes to
                // UPDATE_GRD_GROUP.
                ConnDSP.frmRes = kStruct.Frm_Responce.UPDATE_GRD_GROUP;
            }
            else if (tmp_proc_id == DataStruct.ProcID.ID_DYNAMICS) {
                var tmp_Cmd = (DataStruct.DynamicsCMD)resParam.cmd;

                // val 0 selects the RMS dynamics table and any other value the Peak table, so a
                // response with val 2 updates Output_Dynamic_Peak.
                if (val == 0) {
                    if (tmp_Cmd == DataStruct.DynamicsCMD.DYNAMICS_THRESHOLD) {
                        if (DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[ch].threshold != band) {
                            DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[ch].threshold = band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[sendCH[i]].threshold = band;
                            }
                            response_cmd = kStruct.Ctr_Responce.LIMITER_RMS;
                            DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.DynamicsCMD.DYNAMICS_RATIO) {
                        // The RMS ratio is stored as ushort, while the Peak ratio below is cast to
                        // byte.
                        if (DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[ch].ratio != (ushort)band) {
                            DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[ch].ratio = (ushort)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[sendCH[i]].ratio = (ushort)band;
                            }
                            response_cmd = kStruct.Ctr_Responce.LIMITER_RMS;
                            DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.DynamicsCMD.DYNAMICS_ATTACK) {
                        if (DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[ch].attack != (ushort)band) {
                            DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[ch].attack = (ushort)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[sendCH[i]].attack = (ushort)band;
                            }
                            response_cmd = kStruct.Ctr_Responce.LIMITER_RMS;
                            DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.DynamicsCMD.DYNAMICS_RELEASE) {
                        if (DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[ch].release != (ushort)band) {
                            DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[ch].release = (ushort)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[sendCH[i]].release = (ushort)band;
                            }
                            response_cmd = kStruct.Ctr_Responce.LIMITER_RMS;
                            DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.DynamicsCMD.DYNAMICS_HOLD) {
                        if (DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[ch].hold != (ushort)band) {
                            DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[ch].hold = (ushort)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[sendCH[i]].hold = (ushort)band;
                            }
                            response_cmd = kStruct.Ctr_Responce.LIMITER_RMS;
                            DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.DynamicsCMD.DYNAMICS_KNEE) {
                        if (DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[ch].knee != (ushort)band) {
                            DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[ch].knee = (ushort)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[sendCH[i]].knee = (ushort)band;
                            }
                            response_cmd = kStruct.Ctr_Responce.LIMITER_RMS;
                            DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.DynamicsCMD.DYNAMICS_BYPASS) {
                        if (DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[ch].bypass != (byte)band) {
                            DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[ch].bypass = (byte)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[sendCH[i]].bypass = (byte)band;
                            }
                            response_cmd = kStruct.Ctr_Responce.LIMITER_RMS;
                            DSPdata.DeviceAr[devIndex].Response.DynamicBypass++;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.DynamicsCMD.DYNAMICS_TYPE) {
                        if (DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[ch].type != (byte)band) {
                            DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[ch].type = (byte)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_Dynamic_RMS[sendCH[i]].type = (byte)band;
                            }
                            response_cmd = kStruct.Ctr_Responce.LIMITER_RMS;
                            DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                        }
                    }
                }
                else {
                    if (tmp_Cmd == DataStruct.DynamicsCMD.DYNAMICS_THRESHOLD) {
                        if (DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[ch].threshold != band) {
                            DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[ch].threshold = band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[sendCH[i]].threshold = band;
                            }
                            response_cmd = kStruct.Ctr_Responce.LIMITER_PEAK;
                            DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.DynamicsCMD.DYNAMICS_RATIO) {
                        // Peak ratio keeps only the low byte of band, so 300 would be stored as
                        // 44.
                        if (DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[ch].ratio != band) {
                            DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[ch].ratio = (byte)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[sendCH[i]].ratio = (byte)band;
                            }
                            response_cmd = kStruct.Ctr_Responce.LIMITER_PEAK;
                            DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.DynamicsCMD.DYNAMICS_ATTACK) {
                        if (DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[ch].attack != (ushort)band) {
                            DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[ch].attack = (ushort)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[sendCH[i]].attack = (ushort)band;
                            }
                            response_cmd = kStruct.Ctr_Responce.LIMITER_PEAK;
                            DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.DynamicsCMD.DYNAMICS_RELEASE) {
                        if (DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[ch].release != (ushort)band) {
                            DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[ch].release = (ushort)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[sendCH[i]].release = (ushort)band;
                            }
                            response_cmd = kStruct.Ctr_Responce.LIMITER_PEAK;
                            DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.DynamicsCMD.DYNAMICS_HOLD) {
                        if (DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[ch].hold != (ushort)band) {
                            DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[ch].hold = (ushort)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[sendCH[i]].hold = (ushort)band;
                            }
                            response_cmd = kStruct.Ctr_Responce.LIMITER_PEAK;
                            DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.DynamicsCMD.DYNAMICS_KNEE) {
                        if (DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[ch].knee != (ushort)band) {
                            DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[ch].knee = (ushort)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[sendCH[i]].knee = (ushort)band;
                            }
                            response_cmd = kStruct.Ctr_Responce.LIMITER_PEAK;
                            DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.DynamicsCMD.DYNAMICS_BYPASS) {
                        if (DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[ch].bypass != (byte)band) {
                            DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[ch].bypass = (byte)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[sendCH[i]].bypass = (byte)band;
                            }
                            response_cmd = kStruct.Ctr_Responce.LIMITER_PEAK;
                            DSPdata.DeviceAr[devIndex].Response.DynamicBypass++;
                        }
                    }
                    else if (tmp_Cmd == DataStruct.DynamicsCMD.DYNAMICS_TYPE) {
                        if (DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[ch].type != (byte)band) {
                            DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[ch].type = (byte)band;

                            for (int i = 0; i < sendCH.Length; i++) {
                                DSPdata.arrDetail[devIndex].Output_Dynamic_Peak[sendCH[i]].type = (byte)band;
                            }
                            response_cmd = kStruct.Ctr_Responce.LIMITER_PEAK;
                            DSPdata.DeviceAr[devIndex].Response.Dynamic++;
                        }
                    }
                }
            }

            // Only responses that came from the device are relayed to other PCs, and only when
            // more than one PC is connected.
            if (IsDeviceRes) {
                if (ConnPC.PCCount > 1) {
                    // The relay header carries the device index, channel and side as received, and
                    // the original val array is passed on unchanged.
                    ConnPC.sendPC(tmp_proc_id, resParam.cmd, resParam.val, new kStruct.tag_module_header(devIndex, (int)ch, 0, tmp_side));
                }
            }

            // Set for every response that passed validation, whether or not a value changed.
            DSPdata.DeviceAr[devIndex].Response.RESwait = true;
            
            // The non-short-circuit | evaluates both tests; either a response code other than 0 or
            // CreateEQRes makes the response visible to readers of DeviceAr.
            if ((response_cmd != 0) | (CreateEQRes == true)) {
                DSPdata.DeviceAr[devIndex].Response.RESupdate++;
                // RESside is the normalised side from modData, so channel-level input and output
                // responses appear as INPUT or OUTPUT.
                DSPdata.DeviceAr[devIndex].Response.RESside = ConnDSP.DSP_Param_RES.modData.IOside;
                DSPdata.DeviceAr[devIndex].Response.RESch = resParam.val[1];
                // RESchl gets the final link list, which the LINK branches may have rebuilt.
                DSPdata.DeviceAr[devIndex].Response.RESchl = sendCH;
                DSPdata.DeviceAr[devIndex].REScmd = response_cmd;
                ConnDSP.paramRES = response_cmd;
            }

            // Reports the proc ID for every validated response, including those that changed
            // nothing.
            DSPdata.DeviceAr[devIndex].RESprocID(tmp_proc_id);
        }

        /// <summary>
        /// Stores a whole tag_level reading and spreads its meter arrays into DSPlevel on a
        /// thread-pool task; the returned task completes with true once the copy is done.
        /// </summary>
        public static async Task<bool> LevelResponseClassic(int devIndex, DataStruct.tag_level tmpLevel) {
            await Task.Run(() => {
                DSPdata.arrDevice[devIndex].Level = tmpLevel;
                // Set to -1 here, while LevelResponse stores the packet length in the same field.
                DSPdata.DeviceAr[devIndex].LevelBufferLength = -1;

                int inputChs = DSPdata.arrDevice[devIndex].ModelData.Input_DSP;
                int outputChs = DSPdata.arrDevice[devIndex].ModelData.Output_DSP;

                // At most four channels are copied each way; with Input_DSP 8 only inputs 0 to 3
                // are filled.
                if (inputChs > 4) inputChs = 4;
                if (outputChs > 4) outputChs = 4;

                // Each input meter value goes to both the PFL and HA level arrays.
                for(int i = 0;i < inputChs;i++) {
                    DSPdata.arrDevice[devIndex].DSPlevel.INPUT_PFLlevel[i] = DSPdata.arrDevice[devIndex].Level.input_meter[i];
                    DSPdata.arrDevice[devIndex].DSPlevel.HAlevel[i] = DSPdata.arrDevice[devIndex].Level.input_meter[i];
                }

                // Each output meter value goes to both the AFL and PFL arrays, and the limit meter
                // to OutputLimit.
                for(int i=0;i<outputChs;i++) {
                    DSPdata.arrDevice[devIndex].DSPlevel.OUTPUT_AFLlevel[i] = DSPdata.arrDevice[devIndex].Level.out_meter[i];
                    DSPdata.arrDevice[devIndex].DSPlevel.OUTPUT_PFLlevel[i] = DSPdata.arrDevice[devIndex].Level.out_meter[i];
                    DSPdata.arrDevice[devIndex].DSPlevel.OutputLimit[i] = DSPdata.arrDevice[devIndex].Level.limit_meter[i];
                }
            });

            // There is no false result; failures inside the task surface as exceptions from the
            // awaited task.
            return true;
        }

        /// <summary>
        /// Parses a VU packet whose byte 0 names the layout, followed by per-section channel counts
        /// and then one signed level byte per channel, in header order. Any length or capacity
        /// failure drops the packet without writing levels.
        /// </summary>
        public static async Task<bool> LevelResponse(byte[] VUdata, int devID) {
            await Task.Run(() => {
                // Stays 0 for an unrecognised layout byte, which makes the buffer copy at the end
                // copy nothing.
                int length = 0;
                // Returning here leaves only the lambda; the method still completes with true.
                if (VUdata.Length == 0) return;
                DataStruct.VUType device_type = (DataStruct.VUType)VUdata[0];

                if (device_type == DataStruct.VUType.DSPicoRACK) {
                    // Five header bytes: the type, then counts for HA, input, output and limit
                    // sections.
                    int headerLength = 5;
                    if (VUdata.Length < headerLength) return;
                    byte lenHA = VUdata[1];
                    byte lenIn = VUdata[2];
                    byte lenOut = VUdata[3];
                    byte lenLimit = VUdata[4];

                    // The counts are summed as ints, so they cannot overflow. With counts 2, 4, 4,
                    // 2 the packet needs 17 bytes: HA at 5–6, input at 7–10, output at 11–14,
                    // limit at 15–16.
                    length = headerLength + lenHA + lenIn + lenOut + lenLimit;

                    if (VUdata.Length < length) return;
                    // Any count larger than its target array rejects the whole packet, so no
                    // section is half written.
                    if (lenHA > DSPdata.arrDevice[devID].DSPlevel.HAlevel.Length
                        || lenIn > DSPdata.arrDevice[devID].DSPlevel.INPUT_AFLlevel.Length
                        || lenOut > DSPdata.arrDevice[devID].DSPlevel.OUTPUT_AFLlevel.Length
                        || lenLimit > DSPdata.arrDevice[devID].DSPlevel.OutputLimit.Length) return;

                    // A single running index walks the sections in header order, so each section
                    // starts where the previous one ended.
                    int index = headerLength;
                    for (int ch = 0; ch < lenHA; ch++) {
                        // The sbyte cast reinterprets the byte, so 0xF6 (246) becomes -10 while
                        // 0x7F stays 127.
                        DSPdata.arrDevice[devID].DSPlevel.HAlevel[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                    for (int ch = 0; ch < lenIn; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.INPUT_AFLlevel[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                    for (int ch = 0; ch < lenOut; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.OUTPUT_AFLlevel[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                    for (int ch = 0; ch < lenLimit; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.OutputLimit[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                }
                else if (device_type == DataStruct.VUType.BLUE_ART) {
                    // This layout has no input section: four header bytes with HA, output and
                    // limit counts. Counts 4, 2, 2 need 4 + 8 = 12 bytes.
                    int headerLength = 4;
                    if (VUdata.Length < headerLength) return;
                    byte lenHA = VUdata[1];
                    byte lenOut = VUdata[2];
                    byte lenLimit = VUdata[3];

                    length = headerLength + lenHA + lenOut + lenLimit;

                    if (VUdata.Length < length) return;
                    if (lenHA > DSPdata.arrDevice[devID].DSPlevel.HAlevel.Length
                        || lenOut > DSPdata.arrDevice[devID].DSPlevel.OUTPUT_AFLlevel.Length
                        || lenLimit > DSPdata.arrDevice[devID].DSPlevel.OutputLimit.Length) return;

                    int index = headerLength;
                    for (int ch = 0; ch < lenHA; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.HAlevel[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                    for (int ch = 0; ch < lenOut; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.OUTPUT_AFLlevel[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                    for (int ch = 0; ch < lenLimit; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.OutputLimit[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                }
                else if (device_type == DataStruct.VUType.FUSION_SERIES) {
                    // Same header and section order as the BLUE_ART layout.
                    int headerLength = 4;
                    if (VUdata.Length < headerLength) return;
                    byte lenHA = VUdata[1];
                    byte lenOut = VUdata[2];
                    byte lenLimit = VUdata[3];

                    length = headerLength + lenHA + lenOut + lenLimit;

                    if (VUdata.Length < length) return;
                    if (lenHA > DSPdata.arrDevice[devID].DSPlevel.HAlevel.Length
                        || lenOut > DSPdata.arrDevice[devID].DSPlevel.OUTPUT_AFLlevel.Length
                        || lenLimit > DSPdata.arrDevice[devID].DSPlevel.OutputLimit.Length) return;

                    int index = headerLength;
                    for (int ch = 0; ch < lenHA; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.HAlevel[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                    for (int ch = 0; ch < lenOut; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.OUTPUT_AFLlevel[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                    for (int ch = 0; ch < lenLimit; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.OutputLimit[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                }
                else if ((DataStruct.VUType)VUdata[0] == DataStruct.VUType.DSPicoRACKM2) {
                    // Nine header bytes: the type, then eight counts for input analog ports, input
                    // digital ports, HA, input, output, limit, output analog ports and output
                    // digital ports.
                    if (VUdata.Length < 9) return;
                    byte lenInPortAna = VUdata[1];
                    byte lenInPortDigital = VUdata[2];
                    byte lenHA = VUdata[3];
                    byte lenInput = VUdata[4];
                    byte lenOut = VUdata[5];
                    byte lenLimit = VUdata[6];
                    byte lenOutPortAna = VUdata[7];
                    byte lenOutPortDigital = VUdata[8];
                    // With every count at 2 the packet must hold 9 + 16 = 25 bytes.
                    length = 9 + lenInPortAna + lenInPortDigital + lenHA + lenInput + lenOut + lenLimit + lenOutPortAna + lenOutPortDigital;

                    if (VUdata.Length < length) return;
                    // Each of the eight counts is checked against its own DSPlevel array before
                    // anything is written.
                    if (lenInPortAna > DSPdata.arrDevice[devID].DSPlevel.INPUT_ANALOG_PORT_level.Length
                        || lenInPortDigital > DSPdata.arrDevice[devID].DSPlevel.INPUT_DIGITAL_PORT_level.Length
                        || lenHA > DSPdata.arrDevice[devID].DSPlevel.HAlevel.Length
                        || lenInput > DSPdata.arrDevice[devID].DSPlevel.INPUT_AFLlevel.Length
                        || lenOut > DSPdata.arrDevice[devID].DSPlevel.OUTPUT_AFLlevel.Length
                        || lenLimit > DSPdata.arrDevice[devID].DSPlevel.OutputLimit.Length
                        || lenOutPortAna > DSPdata.arrDevice[devID].DSPlevel.OUTPUT_ANALOG_PORT_level.Length
                        || lenOutPortDigital > DSPdata.arrDevice[devID].DSPlevel.OUTPUT_DIGITAL_PORT_level.Length) return;

                    int index = 9;
                    for (int ch = 0; ch < lenInPortAna; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.INPUT_ANALOG_PORT_level[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                    for (int ch = 0; ch < lenInPortDigital; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.INPUT_DIGITAL_PORT_level[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                    for (int ch = 0; ch < lenHA; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.HAlevel[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                    for (int ch = 0; ch < lenInput; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.INPUT_AFLlevel[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                    for (int ch = 0; ch < lenOut; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.OUTPUT_AFLlevel[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                    for (int ch = 0; ch < lenLimit; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.OutputLimit[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                    for (int ch = 0; ch < lenOutPortAna; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.OUTPUT_ANALOG_PORT_level[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                    for (int ch = 0; ch < lenOutPortDigital; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.OUTPUT_DIGITAL_PORT_level[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                }
                else if ((DataStruct.VUType)VUdata[0] == DataStruct.VUType.DstackPro) {
                    // Six header bytes: the type, then counts for input analog ports, input, input
                    // limit, output and output limit.
                    if (VUdata.Length < 6) return;
                    byte lenInPortAna = VUdata[1];
                    byte lenInput = VUdata[2];
                    byte lenLimit = VUdata[3];
                    byte lenOut = VUdata[4];
                    byte lenOutLimit = VUdata[5];
                    // With every count at 4 the packet must hold 6 + 20 = 26 bytes.
                    length = 6 + lenInPortAna + lenInput + lenLimit + lenOut + lenOutLimit;

                    if (VUdata.Length < length) return;
                    if (lenInPortAna > DSPdata.arrDevice[devID].DSPlevel.INPUT_ANALOG_PORT_level.Length
                        || lenInput > DSPdata.arrDevice[devID].DSPlevel.INPUT_AFLlevel.Length
                        || lenLimit > DSPdata.arrDevice[devID].DSPlevel.INPUT_Limit.Length
                        || lenOut > DSPdata.arrDevice[devID].DSPlevel.OUTPUT_AFLlevel.Length
                        || lenOutLimit > DSPdata.arrDevice[devID].DSPlevel.OutputLimit.Length) return;

                    int index = 6;
                    for (int ch = 0; ch < lenInPortAna; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.INPUT_ANALOG_PORT_level[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                    for (int ch = 0; ch < lenInput; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.INPUT_AFLlevel[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                    // INPUT_Limit is filled only by this layout; the others have no input limit
                    // section.
                    for (int ch = 0; ch < lenLimit; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.INPUT_Limit[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                    for (int ch = 0; ch < lenOut; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.OUTPUT_AFLlevel[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                    for (int ch = 0; ch < lenOutLimit; ch++) {
                        DSPdata.arrDevice[devID].DSPlevel.OutputLimit[ch] = (sbyte)VUdata[index];
                        index++;
                    }
                }

                // A packet longer than LevelBuffer keeps its parsed levels but leaves the previous
                // buffer contents and length in place.
                if (length > DSPdata.DeviceAr[devID].LevelBuffer.Length) return;
                // The raw bytes are copied, header included, from offset 0.
                Array.Copy(VUdata, 0, DSPdata.DeviceAr[devID].LevelBuffer, 0, length);
                // Records how many bytes of LevelBuffer are valid; for an unrecognised layout this
                // becomes 0.
                DSPdata.DeviceAr[devID].LevelBufferLength = length;
            });
            // True is returned even when the lambda left early or stored nothing.
            return true;
        }
    }
}
