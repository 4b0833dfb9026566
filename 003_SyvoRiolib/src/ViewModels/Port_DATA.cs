/*
 * Presents one port channel of a device (analog or digital, input or output) as gain, mute, phase,
 * link, trim, delay and PEQ insert bypass. These values are read from and written to
 * DSPdata.arrDetail at the header's DeviceID and chindex. Most setters copy the value to every
 * channel in chLink and then call ManageDSP directly, but gain and delay changes are only counted.
 * A Timer paced by ConfigService.FloodTime sends those counted changes on later ticks. The header
 * constructor must run first, because it loads the device model, link set, insert types, limits
 * and link choices that the properties use.
 */
using static SyvoRio.lib.kStruct;
using System;
using System.Collections.ObjectModel;

using System.Threading;

namespace SyvoRio.lib.ViewModels
{
    public class Port_DATA
    {
        /// <summary>
        /// Header naming the device, side and channel; every property branches on its IOside.
        /// </summary>
        private kStruct.tag_module_header modData = new kStruct.tag_module_header(0);
        /// <summary>
        /// Port layout built from the header in the constructor; it supplies the insert types that
        /// InsertBypass checks and the port totals behind ModelChannel.
        /// </summary>
        private kStruct.tag_Device_Port portData = new kStruct.tag_Device_Port(0);
        public int[] chLink;
        /// <summary>
        /// Limits in dB for Gain_db; setting a value outside them clamps it, so -95 becomes -80.
        /// </summary>
        public double MaxGain = 0;
        public double MinGain = -80;
        /// <summary>
        /// Upper limit in Delay_ms units, taken from the submodel by the constructor; only INCdelay
        /// applies it.
        /// </summary>
        public double MaxDelay = 0;

        /// <summary>
        /// Model data whose analog port counts split a linked index into the analog or the digital
        /// array.
        /// </summary>
        private kStruct.Device_Model devModel;
        /// <summary>
        /// Total ports on this channel's side; it decides how many link choices CreateLinkList
        /// offers.
        /// </summary>
        public int ModelChannel;

        /// <summary>
        /// Raw level in hundredths of a dB, the unit Gain_db converts from. The setter writes this
        /// channel and its linked channels, then queues a send instead of sending at once.
        /// </summary>
        public short Gain
        {
            get
            {
                // IOside picks the array, and any side other than the three tested here reads
                // PortOutputDigital.
                if (modData.IOside == IOside.PORT_ANA_INPUT) return DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex].gain;
                else if (modData.IOside == IOside.PORT_ANA_OUTPUT) return DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[modData.chindex].gain;
                else if (modData.IOside == IOside.PORT_DIGITAL_INPUT) return DSPdata.arrDetail[modData.DeviceID].PortInputDigital[modData.chindex].gain;
                else return DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[modData.chindex].gain;
            }
            set
            {
                if (modData.IOside == IOside.PORT_ANA_INPUT) DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex].gain = value;
                else if (modData.IOside == IOside.PORT_ANA_OUTPUT) DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[modData.chindex].gain = value;
                else if (modData.IOside == IOside.PORT_DIGITAL_INPUT) DSPdata.arrDetail[modData.DeviceID].PortInputDigital[modData.chindex].gain = value;
                else DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[modData.chindex].gain = value;

                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        // Linked indices count analog ports first and digital ports after them.
                        // With 8 analog inputs, index 3 is PortInputAnalog[3] and index 10 is
                        // PortInputDigital[2].
                        if (modData.IOside == IOside.PORT_ANA_INPUT || modData.IOside == IOside.PORT_DIGITAL_INPUT)
                        {
                            if (chLink[i] < devModel.input_port_analog) DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[chLink[i]].gain = value;
                            else DSPdata.arrDetail[modData.DeviceID].PortInputDigital[chLink[i] - devModel.input_port_analog].gain = value;
                        }
                        else if (modData.IOside == IOside.PORT_ANA_OUTPUT || modData.IOside == IOside.PORT_DIGITAL_OUTPUT)
                        {
                            if (chLink[i] < devModel.output_port_analog) DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[chLink[i]].gain = value;
                            else DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[chLink[i] - devModel.output_port_analog].gain = value;
                        }
                    }
                }

                // Only counts the change; the timer tick sends the current stored level, so a
                // burst of changes between two ticks costs one send.
                SendGain();
            }
        }
        public kMUTE Mute
        {
            get
            {
                if (modData.IOside == IOside.PORT_ANA_INPUT) return (kMUTE)DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex].mute;
                else if (modData.IOside == IOside.PORT_ANA_OUTPUT) return (kMUTE)DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[modData.chindex].mute;
                else if (modData.IOside == IOside.PORT_DIGITAL_INPUT) return (kMUTE)DSPdata.arrDetail[modData.DeviceID].PortInputDigital[modData.chindex].mute;
                else return (kMUTE)DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[modData.chindex].mute;
            }
            set
            {
                // FLIP is resolved against the current state and is never stored itself; any other
                // value is stored as its byte.
                byte val = (byte)value;
                if (value == kMUTE.FLIP)
                {
                    // Reads through the getter, so this channel's current state decides the
                    // flipped value written to it and to all linked channels.
                    if (Mute == kMUTE.UNMUTE) val = 0x00;
                    else val = 0x01;
                }
                if (modData.IOside == IOside.PORT_ANA_INPUT) DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex].mute = val;
                else if (modData.IOside == IOside.PORT_ANA_OUTPUT) DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[modData.chindex].mute = val;
                else if (modData.IOside == IOside.PORT_DIGITAL_INPUT) DSPdata.arrDetail[modData.DeviceID].PortInputDigital[modData.chindex].mute = val;
                else DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[modData.chindex].mute = val;

                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.IOside == IOside.PORT_ANA_INPUT || modData.IOside == IOside.PORT_DIGITAL_INPUT)
                        {
                            if (chLink[i] < devModel.input_port_analog) DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[chLink[i]].mute = val;
                            else DSPdata.arrDetail[modData.DeviceID].PortInputDigital[chLink[i] - devModel.input_port_analog].mute = val;
                        }
                        else if (modData.IOside == IOside.PORT_ANA_OUTPUT || modData.IOside == IOside.PORT_DIGITAL_OUTPUT)
                        {
                            if (chLink[i] < devModel.output_port_analog) DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[chLink[i]].mute = val;
                            else DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[chLink[i] - devModel.output_port_analog].mute = val;
                        }
                    }
                }

                // A single send, made after this channel and all its linked channels hold the new
                // value.
                ManageDSP.MUTE_SEND(modData);
            }
        }
        public kPHASE Phase
        {
            get
            {
                if (modData.IOside == IOside.PORT_ANA_INPUT) return (kPHASE)DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex].phase;
                else if (modData.IOside == IOside.PORT_ANA_OUTPUT) return (kPHASE)DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[modData.chindex].phase;
                else if (modData.IOside == IOside.PORT_DIGITAL_INPUT) return (kPHASE)DSPdata.arrDetail[modData.DeviceID].PortInputDigital[modData.chindex].phase;
                else return (kPHASE)DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[modData.chindex].phase;
            }
            set
            {
                byte val = (byte)value;
                if (value == kPHASE.FLIP)
                {
                    // Any nonzero stored phase counts as set and flips to 0; only a stored 0 flips
                    // to 1.
                    if ((byte)Phase == 0) val = 0x01;
                    else val = 0x00;
                }

                if (modData.IOside == IOside.PORT_ANA_INPUT) DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex].phase = val;
                else if (modData.IOside == IOside.PORT_ANA_OUTPUT) DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[modData.chindex].phase = val;
                else if (modData.IOside == IOside.PORT_DIGITAL_INPUT) DSPdata.arrDetail[modData.DeviceID].PortInputDigital[modData.chindex].phase = val;
                else DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[modData.chindex].phase = val;

                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.IOside == IOside.PORT_ANA_INPUT || modData.IOside == IOside.PORT_DIGITAL_INPUT)
                        {
                            if (chLink[i] < devModel.input_port_analog) DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[chLink[i]].phase = val;
                            else DSPdata.arrDetail[modData.DeviceID].PortInputDigital[chLink[i] - devModel.input_port_analog].phase = val;
                        }
                        else if (modData.IOside == IOside.PORT_ANA_OUTPUT || modData.IOside == IOside.PORT_DIGITAL_OUTPUT)
                        {
                            if (chLink[i] < devModel.output_port_analog) DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[chLink[i]].phase = val;
                            else DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[chLink[i] - devModel.output_port_analog].phase = val;
                        }
                    }
                }

                ManageDSP.PHASE_SEND(modData);
            }
        }
        public byte Link
        {
            get
            {
                if (modData.IOside == IOside.PORT_ANA_INPUT) return DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex].Link;
                else if (modData.IOside == IOside.PORT_ANA_OUTPUT) return DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[modData.chindex].Link;
                else if (modData.IOside == IOside.PORT_DIGITAL_INPUT) return DSPdata.arrDetail[modData.DeviceID].PortInputDigital[modData.chindex].Link;
                else return DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[modData.chindex].Link;
            }
            // Only this channel's Link is written. After the send, chLink is fetched again so
            // later setters copy values through the link set reported after the change.
            set
            {
                if (modData.IOside == IOside.PORT_ANA_INPUT) DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex].Link = value;
                else if (modData.IOside == IOside.PORT_ANA_OUTPUT) DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[modData.chindex].Link = value;
                else if (modData.IOside == IOside.PORT_DIGITAL_INPUT) DSPdata.arrDetail[modData.DeviceID].PortInputDigital[modData.chindex].Link = value;
                else DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[modData.chindex].Link = value;

                ManageDSP.LINK_SEND(modData);
                chLink = ManageDSP.GetChannelLink(modData);
            }
        }
        /// <summary>
        /// Trim level in the stored raw unit; the setter updates this channel and its linked
        /// channels in the stored data and makes no ManageDSP call.
        /// </summary>
        public short Trim
        {
            get
            {
                if (modData.IOside == IOside.PORT_ANA_INPUT) return DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex].trim_level;
                else if (modData.IOside == IOside.PORT_ANA_OUTPUT) return DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[modData.chindex].trim_level;
                else if (modData.IOside == IOside.PORT_DIGITAL_INPUT) return DSPdata.arrDetail[modData.DeviceID].PortInputDigital[modData.chindex].trim_level;
                else return DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[modData.chindex].trim_level;
            }
            set
            {
                if (modData.IOside == IOside.PORT_ANA_INPUT) DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex].trim_level = value;
                else if (modData.IOside == IOside.PORT_ANA_OUTPUT) DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[modData.chindex].trim_level = value;
                else if (modData.IOside == IOside.PORT_DIGITAL_INPUT) DSPdata.arrDetail[modData.DeviceID].PortInputDigital[modData.chindex].trim_level = value;
                else DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[modData.chindex].trim_level = value;

                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        // As in the other setters, linked indices below the analog count are
                        // analog ports and the rest are digital ports.
                        if (modData.IOside == IOside.PORT_ANA_INPUT || modData.IOside == IOside.PORT_DIGITAL_INPUT)
                        {
                            if (chLink[i] < devModel.input_port_analog) DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[chLink[i]].trim_level = value;
                            else DSPdata.arrDetail[modData.DeviceID].PortInputDigital[chLink[i] - devModel.input_port_analog].trim_level = value;
                        }
                        else if (modData.IOside == IOside.PORT_ANA_OUTPUT || modData.IOside == IOside.PORT_DIGITAL_OUTPUT)
                        {
                            if (chLink[i] < devModel.output_port_analog) DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[chLink[i]].trim_level = value;
                            else DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[chLink[i] - devModel.output_port_analog].trim_level = value;
                        }
                    }
                }
            }
        }

        public kBYPASS Delay_bypass
        {
            get
            {
                if (modData.IOside == IOside.PORT_ANA_INPUT) return (kBYPASS)DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex].delay.bypass;
                else if (modData.IOside == IOside.PORT_ANA_OUTPUT) return (kBYPASS)DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[modData.chindex].delay.bypass;
                else if (modData.IOside == IOside.PORT_DIGITAL_INPUT) return (kBYPASS)DSPdata.arrDetail[modData.DeviceID].PortInputDigital[modData.chindex].delay.bypass;
                else return (kBYPASS)DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[modData.chindex].delay.bypass;
            }
            set
            {
                byte val = (byte)value;
                // FLIP works as it does for Phase: a stored 0 becomes 1 and anything else becomes
                // 0.
                if (value == kBYPASS.FLIP)
                {
                    if ((byte)Delay_bypass == 0) val = 0x01;
                    else val = 0x00;
                }

                if (modData.IOside == IOside.PORT_ANA_INPUT) DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex].delay.bypass = val;
                else if (modData.IOside == IOside.PORT_ANA_OUTPUT) DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[modData.chindex].delay.bypass = val;
                else if (modData.IOside == IOside.PORT_DIGITAL_INPUT) DSPdata.arrDetail[modData.DeviceID].PortInputDigital[modData.chindex].delay.bypass = val;
                else DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[modData.chindex].delay.bypass = val;

                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.IOside == IOside.PORT_ANA_INPUT || modData.IOside == IOside.PORT_DIGITAL_INPUT)
                        {
                            if (chLink[i] < devModel.input_port_analog) DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[chLink[i]].delay.bypass = val;
                            else DSPdata.arrDetail[modData.DeviceID].PortInputDigital[chLink[i] - devModel.input_port_analog].delay.bypass = val;
                        }
                        else if (modData.IOside == IOside.PORT_ANA_OUTPUT || modData.IOside == IOside.PORT_DIGITAL_OUTPUT)
                        {
                            if (chLink[i] < devModel.output_port_analog) DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[chLink[i]].delay.bypass = val;
                            else DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[chLink[i] - devModel.output_port_analog].delay.bypass = val;
                        }
                    }
                }

                ManageDSP.DELAY_BYPASS_SEND(modData);
            }
        }
        /// <summary>
        /// Raw delay in hundredths of a Delay_ms unit, kept in delay.ms. The setter copies it to
        /// linked channels and queues the send the same way Gain does.
        /// </summary>
        public UInt16 Delay
        {
            get
            {
                if (modData.IOside == IOside.PORT_ANA_INPUT) return DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex].delay.ms;
                else if (modData.IOside == IOside.PORT_ANA_OUTPUT) return DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[modData.chindex].delay.ms;
                else if (modData.IOside == IOside.PORT_DIGITAL_INPUT) return DSPdata.arrDetail[modData.DeviceID].PortInputDigital[modData.chindex].delay.ms;
                else return DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[modData.chindex].delay.ms;
            }
            set
            {
                if (modData.IOside == IOside.PORT_ANA_INPUT) DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex].delay.ms = value;
                else if (modData.IOside == IOside.PORT_ANA_OUTPUT) DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[modData.chindex].delay.ms = value;
                else if (modData.IOside == IOside.PORT_DIGITAL_INPUT) DSPdata.arrDetail[modData.DeviceID].PortInputDigital[modData.chindex].delay.ms = value;
                else DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[modData.chindex].delay.ms = value;

                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.IOside == IOside.PORT_ANA_INPUT || modData.IOside == IOside.PORT_DIGITAL_INPUT)
                        {
                            if (chLink[i] < devModel.input_port_analog) DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[chLink[i]].delay.ms = value;
                            else DSPdata.arrDetail[modData.DeviceID].PortInputDigital[chLink[i] - devModel.input_port_analog].delay.ms = value;
                        }
                        else if (modData.IOside == IOside.PORT_ANA_OUTPUT || modData.IOside == IOside.PORT_DIGITAL_OUTPUT)
                        {
                            if (chLink[i] < devModel.output_port_analog) DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[chLink[i]].delay.ms = value;
                            else DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[chLink[i] - devModel.output_port_analog].delay.ms = value;
                        }
                    }
                }

                SendDelay();
            }
        }

        public kBYPASS InsertBypass
        {
            get
            {
                if (modData.IOside == IOside.PORT_ANA_INPUT || modData.IOside == IOside.PORT_DIGITAL_INPUT)
                {
                    // The PEQ bypass is read only when the insert type is PEQ4 or PEQ8; for any
                    // other insert the getter reports BYPASS.
                    if (portData.PortInputInsert == Plugin_Insert_TYPE.PEQ4 || portData.PortInputInsert == Plugin_Insert_TYPE.PEQ8)
                    {
                        return (kBYPASS)DSPdata.arrDetail[modData.DeviceID].PortInputPEQ[modData.chindex].bypass;
                    }
                    else return kBYPASS.BYPASS;
                }
                else if (modData.IOside == IOside.PORT_ANA_OUTPUT || modData.IOside == IOside.PORT_DIGITAL_OUTPUT)
                {
                    if (portData.PortOutputInsert == Plugin_Insert_TYPE.PEQ4 || portData.PortOutputInsert == Plugin_Insert_TYPE.PEQ8)
                    {
                        return (kBYPASS)DSPdata.arrDetail[modData.DeviceID].PortOutputPEQ[modData.chindex].bypass;
                    }
                    else return kBYPASS.BYPASS;
                }
                else return kBYPASS.BYPASS;
            }
            set
            {
                // BYPASS (0) and UNBYPASS (1) are stored as given; FLIP turns a stored 0 into 1 and
                // anything else into 0.
                byte val = (byte)value;
                if (value == kBYPASS.FLIP)
                {
                    if ((byte)InsertBypass == 0) val = 0x01;
                    else val = 0x00;
                }



                // Channels in a group (GroupID above 0) are left unchanged by this setter.
                if (modData.GroupID <= 0)
                {
                    if (modData.IOside == IOside.PORT_ANA_INPUT || modData.IOside == IOside.PORT_DIGITAL_INPUT)
                    {
                        if (portData.PortInputInsert == Plugin_Insert_TYPE.PEQ4 || portData.PortInputInsert == Plugin_Insert_TYPE.PEQ8)
                        {
                            DSPdata.arrDetail[modData.DeviceID].PortInputPEQ[modData.chindex].bypass = val;
                            // One MASTER_BYPASS send carries this channel's header; the linked
                            // channels below change only in the stored data.
                            ManageDSP.SEND_EQ(modData, 0, kStruct.EQ_CMD.MASTER_BYPASS);
                        }
                    }
                    else if (modData.IOside == IOside.PORT_ANA_OUTPUT || modData.IOside == IOside.PORT_DIGITAL_OUTPUT)
                    {
                        if (portData.PortOutputInsert == Plugin_Insert_TYPE.PEQ4 || portData.PortOutputInsert == Plugin_Insert_TYPE.PEQ8)
                        {
                            DSPdata.arrDetail[modData.DeviceID].PortOutputPEQ[modData.chindex].bypass = val;
                            ManageDSP.SEND_EQ(modData, 0, kStruct.EQ_CMD.MASTER_BYPASS);
                        }
                    }

                    if (chLink.Length > 0)
                    {
                        for (int i = 0; i < chLink.Length; i++)
                        {
                            if (modData.IOside == IOside.PORT_ANA_INPUT || modData.IOside == IOside.PORT_DIGITAL_INPUT)
                            {
                                // The insert type comes from this channel's portData, so linked
                                // channels are written only when this channel has a PEQ4 or PEQ8
                                // insert. The linked index addresses the PEQ array directly, with
                                // no analog/digital split as in the other setters.
                                if (portData.PortInputInsert == Plugin_Insert_TYPE.PEQ4 || portData.PortInputInsert == Plugin_Insert_TYPE.PEQ8)
                                {
                                    DSPdata.arrDetail[modData.DeviceID].PortInputPEQ[chLink[i]].bypass = val;
                                }
                            }
                            else if (modData.IOside == IOside.PORT_ANA_OUTPUT || modData.IOside == IOside.PORT_DIGITAL_OUTPUT)
                            {
                                if (portData.PortOutputInsert == Plugin_Insert_TYPE.PEQ4 || portData.PortOutputInsert == Plugin_Insert_TYPE.PEQ8)
                                {
                                    DSPdata.arrDetail[modData.DeviceID].PortOutputPEQ[chLink[i]].bypass = val;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stored delay divided by 100, so a stored 250 reads as 2.5.
        /// </summary>
        public double Delay_ms
        {
            get
            {
                return (double)(Delay / 100.0);
            }
            set
            {
                double delayt = 0.0;

                // Negative input becomes 0. This setter has no upper clamp; INCdelay is where
                // MaxDelay is applied.
                if (value < 0.0) delayt = 0.0;
                else delayt = value;

                // The cast truncates toward zero: 2.567 gives 256.7, which is stored as 256.
                Delay = (UInt16)(delayt * 100);
            }
        }

        public string MuteStyle
        {
            get
            {
                // A stored 0 gives the style key "mute" and any other value gives "un_mute".
                if ((byte)Mute == 0x00) return "mute";
                else return "un_mute";
            }
        }

        public string PhaseStyle
        {
            get
            {
                if ((byte)Phase == 0x00) return "nor";
                else return "inv";
            }
        }


        public string Gain_str
        {
            get
            {
                // Two decimals, so a stored -1250 shows as "-12.50 db".
                return Gain_db.ToString("0.00") + " db";
            }
        }
        public double Gain_db
        {
            get
            {
                return (double)(Gain / 100.0);
            }
            set
            {
                double gaint;
                // Clamps to MinGain..MaxGain before scaling: -12.5 stores -1250, and 3.0 stores 0
                // while MaxGain is 0.
                if (value > MaxGain) gaint = MaxGain;
                else if (value < MinGain) gaint = MinGain;
                else gaint = value;
                // The cast truncates toward zero, which drops any fraction of a hundredth.
                Gain = (Int16)(gaint * 100);
            }
        }

        public void INCgain()
        {
            // The early return stops stepping at the limit. A step that would cross the limit is
            // clamped by the Gain_db setter, so -0.05 steps to 0.
            if (Gain_db >= MaxGain) return;
            Gain_db = Gain_db + 0.1;
        }

        public void DECgain()
        {
            // Mirrors INCgain at MinGain, so -79.95 steps to -80 through the setter's clamp.
            if (Gain_db <= MinGain) return;
            Gain_db = Gain_db - 0.1;
        }

        public void INCdelay()
        {
            // Steps by 0.1 and clamps to MaxDelay. Each step goes through Delay, so it reaches the
            // linked channels and queues a send.
            double delayt = Delay_ms + 0.1;
            if (delayt > MaxDelay) delayt = MaxDelay;

            Delay_ms = delayt;
        }

        public void DECdelay()
        {
            double delayt = Delay_ms - 0.1;
            // A decrement below 0 lands on 0, so 0.05 steps to 0.
            if (delayt < 0.0) delayt = 0.0;

            Delay_ms = delayt;
        }

        /// <summary>
        /// Choices for the link selector, rebuilt by CreateLinkList; IDs start at 0 for NOT LINK.
        /// </summary>
        private ObservableCollection<LinkSel_cls> LinkItem_val = new ObservableCollection<LinkSel_cls>();
        public ObservableCollection<LinkSel_cls> LinkItem
        {
            get { return LinkItem_val; }
        }

        private int LinkNum;
        /// <summary>
        /// Offers one link letter per pair of channels, up to four letters. For example, 2 channels
        /// give NOT LINK and LINK A, 6 give lnum 3 and NOT LINK, A, B, C, and 10 or more stop at
        /// LINK D. Fewer than 2 channels leave the list empty.
        /// </summary>
        private void CreateLinkList()
        {
            LinkItem_val.Clear();
            if (ModelChannel < 2) return;

            LinkItem_val.Add(new LinkSel_cls { LinkID = 0, LinkName = "NOT LINK" });
            if (ModelChannel == 2) LinkItem_val.Add(new LinkSel_cls { LinkID = 1, LinkName = "LINK A" });
            else
            {
                int lnum = ModelChannel / 2;
                // In this branch ModelChannel is at least 3, so LINK A is always added.
                if (ModelChannel > 1) { LinkItem_val.Add(new LinkSel_cls { LinkID = 1, LinkName = "LINK A" }); }
                if (lnum > 1) { LinkItem_val.Add(new LinkSel_cls { LinkID = 2, LinkName = "LINK B" }); }
                if (lnum > 2) { LinkItem_val.Add(new LinkSel_cls { LinkID = 3, LinkName = "LINK C" }); }
                if (lnum > 3) { LinkItem_val.Add(new LinkSel_cls { LinkID = 4, LinkName = "LINK D" }); }
            }

            // Number of entries just built, including NOT LINK.
            LinkNum = LinkItem_val.Count;
        }

        private bool SendingGain = false;
        private bool SendingDelay = false;

        /// <summary>
        /// Changes counted since the last send. A tick that finds a count above 0 sends the current
        /// stored value once, whatever the count is.
        /// </summary>
        private int GainCount = 0;
        private int DelayCount = 0;
        /// <summary>
        /// 0 when SendGain or SendDelay may start a timer; after that it counts ticks that found
        /// nothing to send.
        /// </summary>
        private int tmrCount = 0;
        private Timer? TickTimmer;
        /// <summary>
        /// Counts a delay change and makes sure a tick timer is running; the send itself happens in
        /// tmrTick.
        /// </summary>
        private void SendDelay()
        {
            bool cfgEnable = true;
            DelayCount++;

            // cfgEnable is always true here, so tmrCount alone decides. A new timer fires at once
            // and then every FloodTime.
            if ((tmrCount == 0) & (cfgEnable == true))
            {
                tmrCount++;
                TickTimmer = new Timer(tmrTick, null, 0, (int)ConfigService.FloodTime.TotalMilliseconds);
            }
        }
        private void SendGain()
        {
            bool cfgEnable = true;
            GainCount++;

            if ((tmrCount == 0) & (cfgEnable == true))
            {
                tmrCount++;
                TickTimmer = new Timer(tmrTick, null, 0, (int)ConfigService.FloodTime.TotalMilliseconds);
            }
        }

        /// <summary>
        /// Each tick sends at most one thing, and gain comes before delay. When both are pending,
        /// the delay goes out on the next tick.
        /// </summary>
        private void tmrTick(object? timState)
        {
            if (GainCount>0)
            {
                if (SendingGain == false)
                {
                    {
                        // The flag keeps an overlapping tick from sending the same level twice
                        // while one send is in progress; the count is cleared before the send, so
                        // a change counted during it goes out on a later tick.
                        SendingGain = true;
                        GainCount = 0;
                        ManageDSP.GAIN_SEND(modData);
                        SendingGain = false;
                    }
                }
            }
            else if (DelayCount>0)
            {
                // Delay has its own flag and count, which are cleared the same way as for gain.
                if (SendingDelay == false)
                {
                    {
                        SendingDelay = true;
                        DelayCount = 0;
                        ManageDSP.DELAY_SEND(modData);
                        SendingDelay = false;
                    }
                }
            }
            else
            {
                // Idle ticks accumulate, and sends do not reset the count. Once it passes 50, the
                // timer is disposed and tmrCount returns to 0, so the next SendGain or SendDelay
                // starts a new timer.
                if (tmrCount > 50) {
                    TickTimmer.Dispose();
                    tmrCount = 0;
                }
                else tmrCount++;

            }
        }

        /// <summary>
        /// Same refresh as the constructor makes; the Link setter also does this itself.
        /// </summary>
        public void UpdateLink()
        {
            chLink = ManageDSP.GetChannelLink(modData);
        }

        public Port_DATA() { }
        /// <summary>
        /// Order matters: modData is set first because devModel, chLink and portData are read from
        /// it. portData must exist before ModelChannel is set, and CreateLinkList needs
        /// ModelChannel.
        /// </summary>
        public Port_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            // devModel comes from arrDevice, while the properties read arrDetail; both are indexed
            // by DeviceID.
            devModel = DSPdata.arrDevice[modData.DeviceID].ModelData;
            chLink = ManageDSP.GetChannelLink(modData);
            portData = new kStruct.tag_Device_Port(modData);

            if (modData.IOside == IOside.PORT_ANA_INPUT || modData.IOside == IOside.PORT_DIGITAL_INPUT)
            {
                MaxDelay = DSPdata.DeviceAr[modData.DeviceID].submodel.Port_Input_Delay;
                ModelChannel = portData.TotalInputPort;
            }
            else if (modData.IOside == IOside.PORT_ANA_OUTPUT || modData.IOside == IOside.PORT_DIGITAL_OUTPUT)
            {
                MaxDelay = DSPdata.DeviceAr[modData.DeviceID].submodel.Port_Output_Delay;
                ModelChannel = portData.TotalOutputPort;
            }

            CreateLinkList();

            // This timer starts without raising tmrCount; its idle ticks raise the count until
            // tmrTick disposes it after 50.
            TickTimmer = new Timer(tmrTick, null, 0, (int)ConfigService.FloodTime.TotalMilliseconds);
        }
    }
}
