/*
 * Exposes one channel's high-pass and low-pass crossover settings as properties that read and
 * write straight into shared device tables: a group's entry in ManageGroup.arrGroupDevice or a
 * device's entry in DSPdata.arrDevice, chosen by the module header. Each setter also copies its
 * value into every linked channel from chLink and into the HPFband or LPFband view object, which
 * keeps the stored data and the displayed band in step. Non-frequency commands go to the DSP at
 * once through ManageDSP.OUTPUT_XOVER. Frequency steps from INC and DEC are only counted, and a
 * periodic timer later sends them, one filter per tick. The parameterless constructor keeps the
 * header built from (byte)0 and an empty link list.
 */
using System;

using kBYPASS = SyvoRio.lib.kStruct.kBYPASS;
using IOside = SyvoRio.lib.kStruct.IOside;

namespace SyvoRio.lib.ViewModels
{
    public class XOVER_Master_DATA
    {
        /// <summary>
        /// Identifies the channel. GroupID above zero selects the group table indexed by GroupID,
        /// and zero selects the device table indexed by DeviceID. IOside picks input or output
        /// data, and chindex picks the channel row. Every property re-reads these fields on each
        /// access.
        /// </summary>
        kStruct.tag_module_header modData = new kStruct.tag_module_header((byte)0);
        /// <summary>
        /// Channel indexes linked to this one, on the same side of the same group or device; the
        /// setters write the same value to each of them. The list is empty by default, so a setter
        /// touches only chindex until the constructor or UpdateLink fills it.
        /// </summary>
        public int[] chLink = new int[] { };
        /// <summary>
        /// View objects that mirror the stored values; the setters and GetDSPdata push into their
        /// Freq_DSP, Xover_Type_DSP and Bypass_DSP members.
        /// </summary>
        public EQbandDSP HPFband = new EQbandDSP();
        public EQbandDSP LPFband = new EQbandDSP();
        /// <summary>
        /// On the input side the high-pass bypass lives in InputData[...].HPF.highpass, and on the
        /// output side in the crossover's highpass; the getter casts the stored byte to kBYPASS.
        /// </summary>
        public kBYPASS HPFbypass
        {
            get
            {
                return   modData.GroupID > 0 
                       ? modData.IOside == IOside.INPUT ? (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF.highpass.bypass
                                                      : (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.highpass.bypass
                       : modData.IOside == IOside.INPUT ? (kBYPASS)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF.highpass.bypass
                                                      : (kBYPASS)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.highpass.bypass;
            }
            set
            {
                byte data = 0;
                // FLIP toggles relative to the current stored value: 0 becomes 1 and any other
                // value becomes 0, so a stored 1 gives data 0. Other values are written as their
                // own byte.
                if (value == kBYPASS.FLIP)
                {
                    data = HPFbypass == 0 ? (byte)1 : (byte)0;
                }
                else
                {
                    data = (byte)value;
                }
                
                
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF.highpass.bypass = data;
                    }
                    else
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.highpass.bypass = data;
                    }
                }
                else
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF.highpass.bypass = data ;
                    }
                    else
                    {
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.highpass.bypass = data;
                    }
                }
                // Linked channels receive the byte already resolved from FLIP, so they all end up
                // equal to this channel rather than each toggling its own state.
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (modData.IOside == IOside.INPUT)
                            {
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].HPF.highpass.bypass = data;
                            }
                            else
                            {
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].XOVER.highpass.bypass = data;
                            }
                        }
                        else
                        {
                            if (modData.IOside == IOside.INPUT)
                            {
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].HPF.highpass.bypass = data;
                            }
                            else
                            {
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].XOVER.highpass.bypass = data;
                            }
                        }
                    }
                }

                // This setter updates only the view object; it sends nothing to the DSP.
                HPFband.Bypass_DSP = data;
            }
        }
        /// <summary>
        /// The getter always reads OutputData's lowpass, whatever IOside says. The setter writes
        /// the store only when IOside is OUTPUT, but it still updates LPFband on an input header.
        /// </summary>
        public kBYPASS LPFbypass
        {
            get
            {
                return modData.GroupID > 0
                       ? (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.lowpass.bypass
                       : (kBYPASS)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.lowpass.bypass;

            }
            set
            {
                byte data = 0;
                if (value == kBYPASS.FLIP)
                {
                    data = LPFbypass == 0 ? (byte)1 : (byte)0;
                }
                else
                {
                    data = (byte)value;
                }

                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.OUTPUT)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.lowpass.bypass = data;
                    }
                }
                else
                {
                    if (modData.IOside == IOside.OUTPUT)
                    {
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.lowpass.bypass = data;
                    }
                }
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (modData.IOside == IOside.OUTPUT)
                            {
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].XOVER.lowpass.bypass = data;
                            }
                        }
                        else
                        {
                            if (modData.IOside == IOside.OUTPUT)
                            {
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].XOVER.lowpass.bypass = data;
                            }
                        }
                    }
                }
                LPFband.Bypass_DSP = data;
            }
        }


        /// <summary>
        /// The frequency is a ushort step index. INC and DEC keep it between 0 and
        /// kStruct.FreqTableNum - 1, but this setter writes whatever value it is given to the
        /// channel, its links and HPFband.
        /// </summary>
        public ushort HPFfreq
        {
            get
            {
                return modData.GroupID > 0
                       ? modData.IOside == IOside.INPUT ? ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF.highpass.freq
                                                        : ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.highpass.freq
                       : modData.IOside == IOside.INPUT ? DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF.highpass.freq
                                                        : DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.highpass.freq;
            }
            set
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF.highpass.freq = value;
                    }
                    else
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.highpass.freq = value;
                    }
                }
                else
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF.highpass.freq = value;
                    }
                    else
                    {
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.highpass.freq = value;
                    }
                }
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (modData.IOside == IOside.INPUT)
                            {
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].HPF.highpass.freq = value;
                            }
                            else
                            {
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].XOVER.highpass.freq = value;
                            }
                        }
                        else
                        {
                            if (modData.IOside == IOside.INPUT)
                            {
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].HPF.highpass.freq = value;
                            }
                            else
                            {
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].XOVER.highpass.freq = value;
                            }
                        }
                    }
                }

                HPFband.Freq_DSP = value;
            }
        }
        /// <summary>
        /// Unlike the LPFbypass setter, this setter writes OutputData without checking IOside. On
        /// an input header it still changes the output low pass of that channel index and of its
        /// links.
        /// </summary>
        public ushort LPFfreq
        {
            get
            {
                return modData.GroupID > 0
                       ? ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.lowpass.freq
                       : DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.lowpass.freq;
            }
            set
            {
                if (modData.GroupID > 0)
                {
                    ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.lowpass.freq = value;
                }
                else
                {
                    DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.lowpass.freq = value;
                }
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {

                            ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].XOVER.lowpass.freq = value;

                        }
                        else
                        {

                            DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].XOVER.lowpass.freq = value;

                        }
                    }
                }

                LPFband.Freq_DSP = value;
            }
        }

        /// <summary>
        /// The filter type byte is routed to the input HPF or the output crossover high pass in the
        /// same way as HPFfreq, then mirrored to the links and to HPFband.Xover_Type_DSP.
        /// </summary>
        public byte HPFtype
        {
            get
            {
                return modData.GroupID > 0
                       ? modData.IOside == IOside.INPUT ? ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF.highpass.type
                                                        : ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.highpass.type
                       : modData.IOside == IOside.INPUT ? DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF.highpass.type
                                                        : DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.highpass.type;
            }
            set
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].HPF.highpass.type = value;
                    }
                    else
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.highpass.type = value;
                    }
                }
                else
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].HPF.highpass.type = value;
                    }
                    else
                    {
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.highpass.type = value;
                    }
                }
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (modData.IOside == IOside.INPUT)
                            {
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].HPF.highpass.type = value;
                            }
                            else
                            {
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].XOVER.highpass.type = value;
                            }
                        }
                        else
                        {
                            if (modData.IOside == IOside.INPUT)
                            {
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].HPF.highpass.type = value;
                            }
                            else
                            {
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].XOVER.highpass.type = value;
                            }
                        }
                    }
                }
                HPFband.Xover_Type_DSP = value;
            }
        }
        /// <summary>
        /// Like LPFfreq, this reads and writes the output crossover's lowpass regardless of IOside.
        /// </summary>
        public byte LPFtype
        {
            get
            {
                return modData.GroupID > 0
                       ? ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.lowpass.type
                       : DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.lowpass.type;
            }
            set
            {
                if (modData.GroupID > 0)
                {
                    ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].XOVER.lowpass.type = value;
                }
                else
                {
                    DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].XOVER.lowpass.type = value;
                }
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {

                            ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].XOVER.lowpass.type = value;

                        }
                        else
                        {

                            DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].XOVER.lowpass.type = value;

                        }
                    }
                }

                LPFband.Xover_Type_DSP = value;
            }
        }



        /// <summary>
        /// Steps the chosen filter frequency up by one table index and queues a send; at the top
        /// index nothing changes and nothing is sent. For example, with HPFfreq at FreqTableNum -
        /// 2, one call raises it to FreqTableNum - 1 and a second call does nothing. Commands other
        /// than HP_FREQ and LP_FREQ are ignored.
        /// </summary>
        public void INC(kStruct.EQ_CMD cmd)
        {
            if (cmd == kStruct.EQ_CMD.HP_FREQ)
            {
                if (HPFfreq < kStruct.FreqTableNum - 1)
                {
                    // The increment goes through the setter, so the linked channels and HPFband
                    // follow the new index.
                    HPFfreq++;
                    SendDataToDSP(kStruct.EQ_CMD.HP_FREQ);
                }
            }
            else if (cmd == kStruct.EQ_CMD.LP_FREQ)
            {
                if (LPFfreq < kStruct.FreqTableNum - 1)
                {
                    LPFfreq++;
                    SendDataToDSP(kStruct.EQ_CMD.LP_FREQ);
                }
            }
        }
        /// <summary>
        /// Mirrors INC with a floor of index 0. Because the check comes first, the ushort never
        /// wraps below zero.
        /// </summary>
        public void DEC(kStruct.EQ_CMD cmd)
        {
            if (cmd == kStruct.EQ_CMD.HP_FREQ)
            {
                if (HPFfreq > 0)
                {
                    HPFfreq--;
                    SendDataToDSP(kStruct.EQ_CMD.HP_FREQ);
                }
            }
            else if (cmd == kStruct.EQ_CMD.LP_FREQ)
            {
                if (LPFfreq > 0)
                {
                    LPFfreq--;
                    SendDataToDSP(kStruct.EQ_CMD.LP_FREQ);
                }
            }
        }

        /// <summary>
        /// Copies the current stored values into both band view objects. Unlike the setters, it
        /// writes nothing to the store, the links or the DSP.
        /// </summary>
        public void GetDSPdata()
        {
            HPFband.Freq_DSP = HPFfreq;
            HPFband.Xover_Type_DSP = HPFtype;
            HPFband.Bypass_DSP = (byte)HPFbypass;

            LPFband.Freq_DSP = LPFfreq;
            LPFband.Xover_Type_DSP = LPFtype;
            LPFband.Bypass_DSP = (byte)LPFbypass;
        }

        /// <summary>
        /// Re-reads the linked-channel list for the current header. The setters use whatever chLink
        /// held after construction or after the last call here.
        /// </summary>
        public void UpdateLink()
        {
            chLink = ManageDSP.GetChannelLink(modData);
        }

        public XOVER_Master_DATA() { }
        /// <summary>
        /// Stores the header, loads its channel links, and starts the tick timer at once with a
        /// period of ConfigService.FloodTime. tmrCount is left at 0, so SendDataToDSP still starts
        /// its own timer on the first frequency step.
        /// </summary>
        public XOVER_Master_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            chLink = ManageDSP.GetChannelLink(modData);

            //TickTimmer
            TickTimmer = new System.Threading.Timer(new System.Threading.TimerCallback(tmrTick), null, 0, (int)ConfigService.FloodTime.TotalMilliseconds);

        }


        /// <summary>
        /// Holds the most recently created tick timer; tmrTick disposes whatever this field refers
        /// to when it stops.
        /// </summary>
        System.Threading.Timer TickTimmer;

        /// <summary>
        /// Frequency steps waiting to be sent for each filter. Only whether a count is above zero
        /// matters, because a send transmits the current value once however many steps were
        /// counted.
        /// </summary>
        int HPF_Count = 0;
        int LPF_Count = 0;

        bool SendingHPF = false;       //보내는중이면 true;
        bool SendingLPF = false;       //보내는중이면 true;
        /// <summary>
        /// Zero makes SendDataToDSP start a timer. After that, this counts the ticks on which
        /// neither filter had steps pending.
        /// </summary>
        int tmrCount = 0;

        /// <summary>
        /// Frequency commands are only counted here and left for tmrTick to send, so a burst of INC
        /// or DEC calls costs one DSP message per tick rather than one per step. Every other
        /// command is sent at once.
        /// </summary>
        public void SendDataToDSP(kStruct.EQ_CMD cmd)
        {
            
            
            if (cmd == kStruct.EQ_CMD.HP_FREQ || cmd == kStruct.EQ_CMD.LP_FREQ)
            {
                if (cmd == kStruct.EQ_CMD.HP_FREQ)
                {
                    HPF_Count++;
                }
                else
                {
                    LPF_Count++;
                }

                // tmrCount acts as the running flag. It becomes 1 when a timer is created here and
                // returns to 0 only when tmrTick disposes that timer, so later steps reuse the
                // running timer.
                if (tmrCount == 0)
                {
                    tmrCount++;
                    // A due time of 0 makes the first tick fire immediately; after that, ticks
                    // come every FloodTime milliseconds.
                    TickTimmer = new System.Threading.Timer(new System.Threading.TimerCallback(tmrTick), null, 0, (int)ConfigService.FloodTime.TotalMilliseconds);
                }
            }
            else
            {
                ManageDSP.OUTPUT_XOVER(modData, cmd);
            }
        }
        /// <summary>
        /// Sends at most one filter per tick, high pass first; when both filters have pending
        /// steps, the low pass waits for a tick that finds no high-pass steps. For example,
        /// HPF_Count 3 and LPF_Count 2 give an HP_FREQ send on this tick and an LP_FREQ send on the
        /// next, provided no new high-pass steps arrive.
        /// </summary>
        void tmrTick(Object timState)
        {
            if (HPF_Count > 0)
            {
                // Threading timer callbacks can overlap when a send outlasts the period. This flag
                // makes an overlapping tick skip rather than send the same filter again.
                if (SendingHPF == false)
                {
                    SendingHPF = true;
                    // The counter is cleared before the send, so a step counted during the send
                    // goes out on a later tick.
                    HPF_Count = 0;
                   
                    ManageDSP.OUTPUT_XOVER(modData, kStruct.EQ_CMD.HP_FREQ);
                        
                    SendingHPF = false;
                }
            }
            else if (LPF_Count > 0)
            {
                if (SendingLPF == false)
                {
                    SendingLPF = true;
                    LPF_Count = 0;
                    
                    ManageDSP.OUTPUT_XOVER(modData, kStruct.EQ_CMD.LP_FREQ);
                        
                    SendingLPF = false;
                }
            }
            else
            {
                // Idle ticks are counted from 1 and sends never reset them, so the timer is
                // disposed on the idle tick that finds tmrCount at 301, which is after 301 idle
                // ticks over its life. Setting tmrCount back to 0 lets the next frequency step
                // start a new timer.
                if (tmrCount > 300) 
                { 
                    TickTimmer.Dispose();
                    tmrCount = 0;
                }
                else
                {
                    tmrCount++;
                }
            }
        }
    }

}
