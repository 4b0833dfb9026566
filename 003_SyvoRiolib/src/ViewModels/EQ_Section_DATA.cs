/*
 * Each instance is a bindable view of one equalizer band (Section) on one module, chosen by
 * modData, that reads and writes the band's frequency index, gain, Q, filter type and bypass
 * directly in the shared DSPdata or ManageGroup stores. The raw setters write the addressed
 * channel, repeat the write on each channel index in chLink, and refresh the matching field of the
 * EQbandData snapshot. The index properties (freq_idx, gain_idx, q_idx, type_idx) also reach the
 * device: a type change is sent at once, while frequency, gain and Q changes only raise counters.
 * A System.Threading.Timer drains those counters in tmrTick, one kind of parameter per tick. The
 * header constructor starts that timer and a session; the parameterless one leaves NewSession
 * false, so most getters return fixed defaults.
 */
using static SyvoRio.lib.kStruct;
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Threading;


namespace SyvoRio.lib.ViewModels
{
    public class EQ_Section_DATA : INotifyPropertyChanged
    {
        /// <summary>
        /// When false, gain, q, EQtype, bypass and the index and string getters return fixed
        /// defaults instead of reading the store; in this class only the header constructor sets it
        /// true.
        /// </summary>
        public bool NewSession;
        /// <summary>
        /// Channel indices, on the same side and store, that receive a copy of every write made to
        /// modData.chindex; it must stay non-null because the setters read its Length without a
        /// check.
        /// </summary>
        public int[] chLink;
        /// <summary>
        /// Band count from DSPdata.GetEQband; RESET_EQ uses it to pick defaults, where more than 4
        /// selects the 8-band frequency table and more than 15 selects the raw Q of 431.
        /// </summary>
        public int TotalBand;
        /// <summary>
        /// Zero-based band index into eqSection; for the EQ_TONE side it is shifted by the model's
        /// Input_EQH before the store is touched.
        /// </summary>
        public int Section;
        /// <summary>
        /// Last index computed or set through q_idx; the q_idx setter compares against it to skip
        /// repeated values.
        /// </summary>
        private int q_idx_val;
        /// <summary>
        /// Last index computed or set through gain_idx; the gain_idx setter compares against it to
        /// skip repeated values.
        /// </summary>
        private int gain_idx_val;
        /// <summary>
        /// Cached by the freq getter; the freq setter compares against this value, so it reflects
        /// the store only as of the last read.
        /// </summary>
        private ushort freq_idx_val;
        private int type_idx_val;
        /// <summary>
        /// Calls tmrTick each period; SendData assigns a new timer here when tmrCount is 0, and
        /// tmrTick disposes it after a long idle run.
        /// </summary>
        private Timer TickTimmer;
        /// <summary>
        /// Each Sending flag is true only while tmrTick is inside the send for that parameter, so
        /// an overlapping tick skips that send.
        /// </summary>
        private bool SendingFreq = false;
        private bool SendingGain = false;
        private bool SendingQ = false;
        /// <summary>
        /// Counts frequency changes queued by SendData since the last send; only "greater than
        /// zero" is tested, so ten quick changes lead to one send.
        /// </summary>
        private int FreqCount = 0;
        private int GainCount = 0;
        private int Qcount = 0;
        /// <summary>
        /// Idle-tick counter that doubles as timer state: 0 means SendData must start a timer, and
        /// once it passes 300 the timer is disposed and it resets to 0.
        /// </summary>
        private int tmrCount = 0;
        /// <summary>
        /// Last frequency index actually sent; it starts at 0, so a band whose first queued
        /// frequency is index 0 sends nothing.
        /// </summary>
        private ushort tmpSendFreq;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName would fill in the caller's name, but every call in this class passes a
        /// name explicitly to notify related display properties.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        //----------------------------------------------
        DataStruct.tag_eq eqData
        {
            // Picks the store that holds this band: group data when GroupID > 0 (input or
            // otherwise output), else the device's input EQ, output EQH, input EQH, the tone
            // slice, the insert-port PEQ, or the output EQ for any other IOside.
            get
            {
                if (this.modData.GroupID > 0)
                {
                    // GROUP
                    return (((byte) this.modData.IOside == (byte) IOside.INPUT) ? ManageGroup.arrGroupDevice[this.modData.GroupID].InputData[(int) this.modData.chindex].EQ : ManageGroup.arrGroupDevice[modData.GroupID].OutputData[(int) this.modData.chindex].EQ);
                }
                else if (this.modData.IOside == IOside.INPUT)
                {
                    return DSPdata.arrDevice[this.modData.DeviceID].InputData[this.modData.chindex].EQ;
                }
                else if (this.modData.IOside == IOside.EQH)
                {
                    return DSPdata.arrDevice[this.modData.DeviceID].OutputData[this.modData.chindex].EQH;
                }
                else if (this.modData.IOside == IOside.EQHin)
                {
                    return DSPdata.arrDevice[this.modData.DeviceID].InputData[this.modData.chindex].EQH;
                }
                else if (this.modData.IOside == IOside.EQ_TONE)
                {

                    // For EQ_TONE the band numbers are offset by the model's Input_EQH; with
                    // Input_EQH 5, Sections 0, 1 and 2 read EQH sections 5, 6 and 7.
                    var s = DSPdata.arrDevice[this.modData.DeviceID].ModelData.Input_EQH;

                    DataStruct.tag_eq HD;
                    HD = new DataStruct.tag_eq();
                    // The new array has 8 slots but only slots 0 to 2 are filled, so a Section of
                    // 3 or more reads a default slot.
                    HD.eqSection = new DataStruct.tag_eq.eq_attr[8];
                    for (int n = 0; n < 3; n++)
                    {
                        HD.eqSection[n] = DSPdata.arrDevice[this.modData.DeviceID].InputData[this.modData.chindex].EQH.eqSection[n + s];
                    }

                    return HD;
                }
                else if (this.modData.IOside == IOside.INSERT_PORT_INPUT)
                {
                    // Insert-port bands come from arrDetail, indexed by channel, rather than from
                    // the device's input or output data.
                    return DSPdata.arrDetail[this.modData.DeviceID].PortInputPEQ[this.modData.chindex];
                }
                else
                {
                    return DSPdata.arrDevice[this.modData.DeviceID].OutputData[this.modData.chindex].EQ;
                }
            }
        }
        public ushort freq
        {
            get
            {
                // Reads through eqData on every call and caches the result for the setter's
                // comparison; unlike the other getters it ignores NewSession.
                freq_idx_val = this.eqData.eqSection[this.Section].freq;
                return freq_idx_val;
            }

            set
            {

                // The check is against the cached value, not a fresh read: a value equal to the
                // last one read is dropped, along with its mirroring and EQbandData update.
                if (value != freq_idx_val)
                {
                    // GROUP
                    if (modData.GroupID > 0)
                    {
                        // Group storage only tells input from everything else, while the device
                        // branch below follows the same IOside cases as eqData.
                        if ((byte) modData.IOside == (byte) IOside.INPUT)
                            ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQ.eqSection[Section].freq = value;
                        else

                            ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ.eqSection[Section].freq = value;
                    }
                    else
                    {

                        if ((byte) modData.IOside == (byte) IOside.INPUT)
                            DSPdata.arrDevice[this.modData.DeviceID].InputData[this.modData.chindex].EQ.eqSection[this.Section].freq = value;
                        else if (this.modData.IOside == IOside.EQHin)
                            DSPdata.arrDevice[this.modData.DeviceID].InputData[this.modData.chindex].EQH.eqSection[this.Section].freq = value;
                        else if (this.modData.IOside == IOside.EQH)
                            DSPdata.arrDevice[this.modData.DeviceID].OutputData[this.modData.chindex].EQH.eqSection[this.Section].freq = value;
                        else if (this.modData.IOside == IOside.EQ_TONE)
                        {
                            var s = DSPdata.arrDevice[this.modData.DeviceID].ModelData.Input_EQH;
                            // Writes land at Section + Input_EQH, the same store slot that eqData
                            // copies into position Section.
                            DSPdata.arrDevice[this.modData.DeviceID].InputData[this.modData.chindex].EQH.eqSection[this.Section + s].freq = value;
                        }
                        else if (this.modData.IOside == IOside.INSERT_PORT_INPUT)
                            DSPdata.arrDetail[this.modData.DeviceID].PortInputPEQ[this.modData.chindex].eqSection[this.Section].freq = value;
                        else
                            DSPdata.arrDevice[this.modData.DeviceID].OutputData[this.modData.chindex].EQ.eqSection[this.Section].freq = value;

                    }




                    // Each linked channel gets the same value at the same Section index, on the
                    // same side and in the same store as the primary channel.
                    if (chLink.Length != 0)
                    {
                        for (int i = 0; i < chLink.Length; i++)
                        {
                            if (modData.GroupID > 0)
                            {
                                if ((byte) modData.IOside == (byte) IOside.INPUT)
                                    ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].EQ.eqSection[Section].freq = value;
                                else
                                    ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].EQ.eqSection[Section].freq = value;
                            }
                            else
                            {
                                if ((byte) modData.IOside == (byte) IOside.INPUT)
                                    DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQ.eqSection[Section].freq = value;
                                else if (modData.IOside == IOside.EQHin)
                                    DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH.eqSection[Section].freq = value;
                                else if (modData.IOside == IOside.EQH)
                                    DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQH.eqSection[Section].freq = value;
                                else if (modData.IOside == IOside.EQ_TONE)
                                    DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH.eqSection[Section + DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQH].freq = value;
                                else if (modData.IOside == IOside.INSERT_PORT_INPUT)
                                    DSPdata.arrDetail[modData.DeviceID].PortInputPEQ[chLink[i]].eqSection[Section].freq = value;
                                else
                                    DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQ.eqSection[Section].freq = value;
                            }
                        }
                    }
                    // Only the local EQbandData snapshot is refreshed here; sending to the device
                    // is left to freq_idx and SendData.
                    UpdateEQband(kStruct.EQ_CMD.FREQ);
                }


            }
        }

        public short gain
        {
            get
            {
                // Without a session the gain reads as 0, which gain_db turns into 0 dB.
                if (NewSession)
                    return eqData.eqSection[Section].gain;
                else
                    return 0;
            }

            set
            {

                // Unlike freq, this setter has no change check, so every assignment rewrites the
                // store and all linked channels.
                if (modData.GroupID > 0)
                {
                    // GROUP
                    if ((byte) modData.IOside == (byte) IOside.INPUT)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQ.eqSection[Section].gain = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ.eqSection[Section].gain = value;
                }
                else
                {
                    //MASTER
                    if ((byte) modData.IOside == (byte) IOside.INPUT)
                        DSPdata.arrDevice[this.modData.DeviceID].InputData[this.modData.chindex].EQ.eqSection[this.Section].gain = value;
                    else if (this.modData.IOside == IOside.EQHin)
                        DSPdata.arrDevice[this.modData.DeviceID].InputData[this.modData.chindex].EQH.eqSection[this.Section].gain = value;
                    else if (this.modData.IOside == IOside.EQH)
                        DSPdata.arrDevice[this.modData.DeviceID].OutputData[this.modData.chindex].EQH.eqSection[this.Section].gain = value;
                    else if (this.modData.IOside == IOside.EQ_TONE)
                    {
                        var s = DSPdata.arrDevice[this.modData.DeviceID].ModelData.Input_EQH;
                        DSPdata.arrDevice[this.modData.DeviceID].InputData[this.modData.chindex].EQH.eqSection[this.Section+ s].gain = value;
                    }
                    else if (this.modData.IOside == IOside.INSERT_PORT_INPUT)
                        DSPdata.arrDetail[this.modData.DeviceID].PortInputPEQ[this.modData.chindex].eqSection[this.Section].gain = value;
                    else
                        DSPdata.arrDevice[this.modData.DeviceID].OutputData[this.modData.chindex].EQ.eqSection[this.Section].gain = value;

                }



                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            // GROUP
                            if ((byte) modData.IOside == (byte) IOside.INPUT)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].EQ.eqSection[Section].gain = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].EQ.eqSection[Section].gain = value;
                        }
                        else
                        {
                            if ((byte) modData.IOside == (byte) IOside.INPUT)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQ.eqSection[Section].gain = value;
                            else if (modData.IOside == IOside.EQHin)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH.eqSection[Section].gain = value;
                            else if (modData.IOside == IOside.EQH)
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQH.eqSection[Section].gain = value;
                            else if (modData.IOside == IOside.EQ_TONE)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH.eqSection[Section + DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQH].gain = value;
                            else if (modData.IOside == IOside.INSERT_PORT_INPUT)
                                DSPdata.arrDetail[modData.DeviceID].PortInputPEQ[chLink[i]].eqSection[Section].gain = value;
                            else
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQ.eqSection[Section].gain = value;
                        }
                    }
                }
                // Refreshes Gain_DSP only; no send is queued from the raw setter.
                UpdateEQband(kStruct.EQ_CMD.GAIN);
            }
        }

        public ushort q
        {
            get
            {
                // Raw Q is held in hundredths, so the fallback 300 reads as 3 through q_value,
                // matching q_str's fallback text.
                if (NewSession)
                    return eqData.eqSection[Section].q;
                else
                    return 300;
            }

            set
            {

                // In a group only INPUT and OUTPUT write the primary channel, while the linked
                // loop below treats every non-input side as output.
                if (modData.GroupID > 0)
                {
                    // GROUP
                    if ((byte) modData.IOside == (byte) IOside.INPUT)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQ.eqSection[Section].q = value;
                    else if (modData.IOside == IOside.OUTPUT)
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ.eqSection[Section].q = value;
                }
                else
                {
                    if ((byte) modData.IOside == (byte) IOside.INPUT)
                        DSPdata.arrDevice[this.modData.DeviceID].InputData[this.modData.chindex].EQ.eqSection[this.Section].q = value;
                    else if (this.modData.IOside == IOside.EQHin)
                        DSPdata.arrDevice[this.modData.DeviceID].InputData[this.modData.chindex].EQH.eqSection[this.Section].q = value;
                    else if (this.modData.IOside == IOside.EQH)
                        DSPdata.arrDevice[this.modData.DeviceID].OutputData[this.modData.chindex].EQH.eqSection[this.Section].q = value;
                    else if (this.modData.IOside == IOside.EQ_TONE)
                    {
                        var s = DSPdata.arrDevice[this.modData.DeviceID].ModelData.Input_EQH;
                        DSPdata.arrDevice[this.modData.DeviceID].InputData[this.modData.chindex].EQH.eqSection[this.Section + s].q = value;
                    }
                    else if (this.modData.IOside == IOside.INSERT_PORT_INPUT)
                        DSPdata.arrDetail[this.modData.DeviceID].PortInputPEQ[this.modData.chindex].eqSection[this.Section].q = value;
                    else
                        DSPdata.arrDevice[this.modData.DeviceID].OutputData[this.modData.chindex].EQ.eqSection[this.Section].q = value;

                }

                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            // GROUP
                            if ((byte) modData.IOside == (byte) IOside.INPUT)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].EQ.eqSection[Section].q = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].EQ.eqSection[Section].q = value;
                        }
                        else
                        {
                            if ((byte) modData.IOside == (byte) IOside.INPUT)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQ.eqSection[Section].q = value;
                            else if (modData.IOside == IOside.EQHin)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH.eqSection[Section].q = value;
                            else if (modData.IOside == IOside.EQH)
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQH.eqSection[Section].q = value;
                            else if (modData.IOside == IOside.EQ_TONE)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH.eqSection[Section + DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQH].q = value;
                            else if (modData.IOside == IOside.INSERT_PORT_INPUT)
                                DSPdata.arrDetail[modData.DeviceID].PortInputPEQ[chLink[i]].eqSection[Section].q = value;
                            else
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQ.eqSection[Section].q = value;
                        }
                    }
                }

                kStruct.EQ_CMD tmp;
                tmp = kStruct.EQ_CMD.Q ;
                // Refreshes Q_DSP only; the device send comes from q_idx.
                UpdateEQband(tmp);
            }
        }
        public byte EQtype
        {
            get
            {
                // Type 0 is also the value RESET_EQ restores.
                if (NewSession)

                    return eqData.eqSection[Section].type;
                else
                    return 0;
            }

            set
            {
                // No change check: every assignment rewrites the store and the linked channels.
                if (modData.GroupID > 0)
                {
                    // GROUP
                    if ((byte) modData.IOside == (byte) IOside.INPUT)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQ.eqSection[Section].type = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ.eqSection[Section].type = value;

                }
                else
                {
                    if ((byte) modData.IOside == (byte) IOside.INPUT)
                        DSPdata.arrDevice[this.modData.DeviceID].InputData[this.modData.chindex].EQ.eqSection[this.Section].type = value;
                    else if (this.modData.IOside == IOside.EQHin)
                        DSPdata.arrDevice[this.modData.DeviceID].InputData[this.modData.chindex].EQH.eqSection[this.Section].type = value;
                    else if (this.modData.IOside == IOside.EQH)
                        DSPdata.arrDevice[this.modData.DeviceID].OutputData[this.modData.chindex].EQH.eqSection[this.Section].type = value;
                    else if (this.modData.IOside == IOside.EQ_TONE)
                    {
                        var s = DSPdata.arrDevice[this.modData.DeviceID].ModelData.Input_EQH;
                        DSPdata.arrDevice[this.modData.DeviceID].InputData[this.modData.chindex].EQH.eqSection[this.Section+s].type = value;
                    }
                    else if (this.modData.IOside == IOside.INSERT_PORT_INPUT)
                        DSPdata.arrDetail[this.modData.DeviceID].PortInputPEQ[this.modData.chindex].eqSection[this.Section].type = value;
                    else
                        DSPdata.arrDevice[this.modData.DeviceID].OutputData[this.modData.chindex].EQ.eqSection[this.Section].type = value;

                }

                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            // GROUP
                            if ((byte) modData.IOside == (byte) IOside.INPUT)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].EQ.eqSection[Section].type = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].EQ.eqSection[Section].type = value;
                        }
                        else
                        {
                            if ((byte) modData.IOside == (byte) IOside.INPUT)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQ.eqSection[Section].type = value;
                            else if (modData.IOside == IOside.EQHin)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH.eqSection[Section].type = value;
                            else if (modData.IOside == IOside.EQH)
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQH.eqSection[Section].type = value;
                            else if (modData.IOside == IOside.EQ_TONE)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH.eqSection[Section + DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQH].type = value;
                            else if (modData.IOside == IOside.INSERT_PORT_INPUT)
                                DSPdata.arrDetail[modData.DeviceID].PortInputPEQ[chLink[i]].eqSection[Section].type = value;
                            else
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQ.eqSection[Section].type = value;
                        }
                    }
                }

                // Uses the EQcmdType overload, which refreshes Type_DSP.
                UpdateEQband(EQcmdType.FilterType);
            }
        }
        public byte bypass
        {
            get
            {
                // Without a session bypass reads as 0, which CheckBypass would treat as needing a
                // change.
                if (NewSession)
                    return eqData.eqSection[Section].bypass;
                else
                    return 0;
            }

            set
            {
                // Group storage here also has EQH, EQHin and EQ_TONE cases; the tone case offsets
                // Section by a fixed 3 rather than reading Input_EQH.
                if (modData.GroupID > 0)
                {
                    // GROUP
                    if ((byte) modData.IOside == (byte) IOside.INPUT)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQ.eqSection[Section].bypass = value;
                    else if (modData.IOside == IOside.EQH)
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQH.eqSection[Section].bypass = value;
                    else if (modData.IOside == IOside.EQHin)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH.eqSection[Section].bypass = value;
                    else if (modData.IOside == IOside.EQ_TONE)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH.eqSection[Section + 3].bypass = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ.eqSection[Section].bypass = value;
                }
                else
                {

                    if ((byte) modData.IOside == (byte) IOside.INPUT)
                        DSPdata.arrDevice[this.modData.DeviceID].InputData[this.modData.chindex].EQ.eqSection[this.Section].bypass = value;
                    else if (this.modData.IOside == IOside.EQHin)
                        DSPdata.arrDevice[this.modData.DeviceID].InputData[this.modData.chindex].EQH.eqSection[this.Section].bypass = value;
                    else if (this.modData.IOside == IOside.EQH)
                        DSPdata.arrDevice[this.modData.DeviceID].OutputData[this.modData.chindex].EQH.eqSection[this.Section].bypass = value;
                    else if (this.modData.IOside == IOside.EQ_TONE)
                    {
                        var s = DSPdata.arrDevice[this.modData.DeviceID].ModelData.Input_EQH;
                        DSPdata.arrDevice[this.modData.DeviceID].InputData[this.modData.chindex].EQH.eqSection[this.Section+s].bypass = value;
                    }
                    else if (this.modData.IOside == IOside.INSERT_PORT_INPUT)
                        DSPdata.arrDetail[this.modData.DeviceID].PortInputPEQ[this.modData.chindex].eqSection[this.Section].bypass = value;
                    else
                        DSPdata.arrDevice[this.modData.DeviceID].OutputData[this.modData.chindex].EQ.eqSection[this.Section].bypass = value;

                }

                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            // GROUP
                            if ((byte) modData.IOside == (byte) IOside.INPUT)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].EQ.eqSection[Section].bypass = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].EQ.eqSection[Section].bypass = value;
                        }
                        else
                        {
                            if ((byte) modData.IOside == (byte) IOside.INPUT)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQ.eqSection[Section].bypass = value;
                            else if (modData.IOside == IOside.EQHin)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH.eqSection[Section].bypass = value;
                            else if (modData.IOside == IOside.EQH)
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQH.eqSection[Section].bypass = value;
                            else if (modData.IOside == IOside.EQ_TONE)
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH.eqSection[Section + DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQH].bypass = value;
                            else if (modData.IOside == IOside.INSERT_PORT_INPUT)
                                DSPdata.arrDetail[modData.DeviceID].PortInputPEQ[chLink[i]].eqSection[Section].bypass = value;
                            else
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQ.eqSection[Section].bypass = value;
                        }
                    }
                }

                // Refreshes Bypass_DSP only; nothing is queued for the device.
                UpdateEQband(EQcmdType.Bypass);
            }
        }


        //----------------------------------------------
        public int freqMaxIndex
        {
            // Highest valid index for freq and freq_idx, used by INC and as the clamp in freq_str.
            get { return FFTConstaint.FreqTable.Length - 1; }
        }
        public int qMaxIndex
        {
            get
            {
                // Upper bound used by the q_idx clamp and by INC.
                return FFTConstaint.QVFactorTable.Length - 1;
            }
        }
        public int GainMaxIndex
        {
            get
            {
                // Upper bound used by INC and by the gain_sli mapping.
                return FFTConstaint.EqGain.Length - 1;
            }

        }
        //-----------------------------
        public string SectionName
        {
            // The display name is one-based: Section 0 shows "Band 1".
            get { return "Band " + (Section + 1).ToString(); }
        }
        //-----------------------------


        public string q_str
        {
            get
            {
                // Formats q_value, which is already rounded to two decimals; raw q 214 formats as
                // 2.14.
                if (NewSession)
                    return q_value.ToString();
                else
                    return "3";
            }

        }

        public string freq_str
        {
            get
            {
                // Clamping goes through the freq setter, so reading this string can write the
                // store, the linked channels and EQbandData, even without a session. With a
                // 10-entry table, index 12 becomes 9.
                if (freq > FFTConstaint.FreqTable.Length - 1)
                    freq = (ushort)( FFTConstaint.FreqTable.Length - 1);
                if (NewSession)
                    return TConvert.KiloFormat(FFTConstaint.FreqTable[freq]);
                else
                    return "1k";
            }
        }
        public double freq_double
        {
            get
            {
                // Returns the frequency index itself, not the FreqTable entry.
                return freq;
            }
        }
        /// <summary>
        /// Backing text shared by gain_str and gain_str_db; their setters only replace this text
        /// and never change gain.
        /// </summary>
        private string gain_str_val { get; set; }



        public string gain_str
        {
            get
            {
                if (NewSession)
                {
                    // gain_db divides the raw hundredths by 100, so raw -350 shows as -3.5.
                    gain_str_val = gain_db.ToString();
                    return gain_str_val;
                }
                else return "0.00";
            }

            set
            {
                gain_str_val = value;
            }
        }

        public string gain_str_db
        {
            get
            {
                if (NewSession)
                {
                    // Same text as gain_str with a " db" unit suffix; both overwrite the shared
                    // backing text.
                    gain_str_val = gain_db.ToString() + " db";
                    return gain_str_val;
                }
                else return "0.00";
            }

            set
            {
                gain_str_val = value;
            }
        }

        public float gain_sli
        {
            get
            {
                // Maps gain_idx from the range 0..GainMaxIndex onto 0..100 for a slider position;
                // each read recomputes gain_idx through DSPdata.GetGainIndex.
                if (NewSession)
                    return TConvert.Remap(gain_idx, 0, GainMaxIndex, 0, 100);
                else
                    return 0f;
            }
        }
        public int q_idx
        {
            get
            {
                if (NewSession)
                {
                    // Recomputed from the stored Q on each read by DSPdata.GetQindex and cached
                    // for the setter's comparison.
                    q_idx_val = DSPdata.GetQindex(q_value);
                    return q_idx_val;
                }
                else
                    return 0;
            }

            set
            {
                // Out-of-range values are clamped to 0 or qMaxIndex before the table lookup, and
                // only when they differ from the cached index.
                if (value != q_idx_val)
                {
                    if (value > qMaxIndex)
                        value = qMaxIndex;

                    if (value < 0)
                        value = 0;

                    q_idx_val = value;

                    // q_value's setter scales by 100 and assigns q, which writes the store, the
                    // linked channels and Q_DSP before the send is queued.
                    q_value = FFTConstaint.QVFactorTable[q_idx_val];
                    OnPropertyChanged("q_str");
                    // Queues a Q send; tmrTick later sends whatever Q is current at that tick.
                    SendData(kStruct.EQ_CMD.Q);
                    UpdateEQband(EQcmdType.Q);
                }
            }
        }
        public ushort freq_idx
        {
            get
            {
                if (NewSession)
                {

                    // The index is the raw freq value, with no conversion.
                    return freq;
                }
                else
                {
                    return 0;
                }
            }

            set
            {

                // Compares with a fresh read of freq, which also refreshes the cache that the freq
                // setter checks, so the write goes through.
                if (freq != value)
                {
                    freq = value;
                    EQbandData.Freq_DSP = value;
                    OnPropertyChanged("freq_str");
                    // Counts a frequency change; the actual send happens on a later timer tick.
                    SendData(kStruct.EQ_CMD.FREQ);
                    UpdateEQband(EQcmdType.Freq);

                }
            }
        }
        public int gain_idx
        {
            get
            {
                if (NewSession)
                {
                    // Derived on each read from gain_db by DSPdata.GetGainIndex and cached for the
                    // setter.
                    gain_idx_val = DSPdata.GetGainIndex(gain_db);
                    return gain_idx_val;
                }
                else
                    return 0;
            }

            set
            {
                // There is no range check here, so the index must lie within EqGain; INC and DEC
                // keep it there by testing GainMaxIndex and 0 first.
                if (value != gain_idx_val)
                {
                    gain_idx_val = value;
                    EQbandData.param.Gain = FFTConstaint.EqGain[gain_idx_val];
                    // gain_db scales the table value by 100 into raw gain; a table entry of 2.5
                    // becomes raw 250.
                    gain_db = FFTConstaint.EqGain[gain_idx_val];
                    OnPropertyChanged("gain_str");
                    // Queues a gain send for the timer; the store and links already hold the new
                    // value.
                    SendData(kStruct.EQ_CMD.GAIN);
                    UpdateEQband(EQcmdType.Gain);
                }


            }
        }
        public int type_idx
        {
            get
            {
                // The type index is the raw type byte from the store.
                if (NewSession)
                    return EQtype;
                else
                    return 0;
            }

            set
            {
                // Compares with the stored type, and the cast to byte keeps only the low 8 bits of
                // larger values.
                if (value != EQtype)
                {
                    EQtype = (byte)value;
                    // A TYPE command is sent straight away inside SendData, not through the timer
                    // counters.
                    SendData(kStruct.EQ_CMD.TYPE);
                    UpdateEQband(EQcmdType.FilterType);
                }
            }
        }


        //------------------------------
        public bool StrTOvalue(string raw, kStruct.EQ_CMD cmd)
        {
            // Empty and null text are both rejected; the separate null test is needed because ""
            // == null is false.
            if (raw == "")
                return false;
            if (raw == null)
                return false;
            double fval;
            // This TryParse overload uses the current culture's number format.
            if (!double.TryParse(raw, out fval))
                return false;
            if (cmd == kStruct.EQ_CMD.GAIN)
            {
                // kStruct.GetIndex turns the parsed number into a table index, and the index
                // setter then stores it, mirrors it and queues the send.
                gain_idx = kStruct.GetIndex((double)fval, FFTConstaint.EqGain);
            }

            if (cmd == kStruct.EQ_CMD.FREQ)
            {

                freq_idx = (ushort)kStruct.GetIndex((double)fval, FFTConstaint.FreqTable);
            }

            if (cmd == kStruct.EQ_CMD.Q)
            {
                q_idx = kStruct.GetIndex((double)fval, FFTConstaint.QVFactorTable) ;
            }
            // Returns true for any parsed number, including commands other than GAIN, FREQ and Q,
            // which change nothing.
            return true;


        }
        public void INC(kStruct.EQ_CMD cmd)
        {
            // Each branch checks the table bound before stepping, then raises the index property
            // so bound controls refresh; other commands do nothing.
            if (cmd == kStruct.EQ_CMD.FREQ)
            {
                if (freq_idx < freqMaxIndex)
                {
                    freq_idx =(ushort) (freq_idx + 1);
                    // The freq_idx setter raises only freq_str, so the index notification is
                    // raised here.
                    OnPropertyChanged("freq_idx");
                }
                return;
            }
            if (cmd == kStruct.EQ_CMD.Q)
            {
                if (q_idx < qMaxIndex)
                {
                    // The ushort cast is widened back to int by the q_idx setter.
                    q_idx = (ushort)(q_idx + 1);
                    OnPropertyChanged("q_idx");
                }
                return;
            }
            if (cmd == kStruct.EQ_CMD.GAIN)
            {
                if (this.gain_idx < this.GainMaxIndex)
                {

                    gain_idx = gain_idx + 1;

                    OnPropertyChanged("gain_idx");
                }
                return;
            }
        }
        public void DEC(kStruct.EQ_CMD cmd)
        {
            // At index 0 nothing changes and no send is queued.
            if (cmd == kStruct.EQ_CMD.FREQ)
            {
                if (freq_idx > 0)
                {
                    freq_idx = (ushort)(freq_idx -1);
                    OnPropertyChanged("freq_idx");
                }
                return;
            }

            if (cmd == kStruct.EQ_CMD.Q)
            {
                if (q_idx > 0)
                {
                    q_idx = q_idx - 1;
                    OnPropertyChanged("q_idx");
                }
                return;
            }
            if (cmd == kStruct.EQ_CMD.GAIN)
            {
                if (this.gain_idx > 0)
                {
                    gain_idx = gain_idx - 1;
                    OnPropertyChanged("gain_idx");
                }
                return;
            }
        }

        public void RESET_EQ(kStruct.EQ_CMD cmd, bool SelfSend)
        {
            // Writes go through the raw properties, which update the store, the linked channels
            // and EQbandData but queue no device send unless SelfSend is true.
            if (cmd == kStruct.EQ_CMD.GAIN)
            {
                gain = 0;
            }
            if (cmd == kStruct.EQ_CMD.FREQ)
            {
                // Section indexes the default table directly, so it must be below that table's
                // length.
                if (TotalBand > 4)
                {
                    freq = EQconstaint.DefaultEQfreq8[Section];
                }
                else
                {
                    freq = EQconstaint.DefaultEQfreq4[Section];
                }

            }
            if (cmd == kStruct.EQ_CMD.Q)
            {
                // Raw Q is in hundredths, so 431 reads as 4.31 and 214 as 2.14 through q_value.
                if (TotalBand > 15)
                {
                    q = 431;
                }
                else
                {
                    q = 214;
                }



            }
            if (cmd == kStruct.EQ_CMD.TYPE)
            {
                EQtype = 0;
            }
            //---------- sync to server
            if (SelfSend == true)
                SendData(cmd);
            // For TYPE, and any command other than Q, FREQ and GAIN, this raises all six display
            // notifications.
            UpdateDataChange(cmd);

        }

        // core func
        public double gain_db
        {
            // Raw gain is in hundredths of a dB: raw 250 reads as 2.5.
            get { return gain / 100.0f; }
            // The cast truncates toward zero after scaling, and the assignment runs the gain
            // setter with its mirroring.
            set { gain = (short)(value * 100); }
        }
        public double q_value
        {
            get
            {
                // Rounds to two places: raw q 431 gives 4.31.
                return Math.Round((q / 100.0f), 2);
            }
            // Scaling then casting truncates, so 2.146 stores raw 214.
            set { q = (ushort)(value * 100); }
        }
        public void SetEQdata(ushort DSPq, ushort DSPfreq, short DSPgain, byte DSPtype)
        {
            // All four go through the raw setters, so the linked channels and EQbandData follow,
            // but nothing is sent to the device; freq is skipped if it equals the last value read.
            q = DSPq;
            freq = DSPfreq;
            gain = DSPgain;
            EQtype = DSPtype;
        }

        // SET
        public void FlipBandBypass()
        {
            // Any non-zero bypass value flips to 0, and 0 flips to 1.
            if (bypass == 0)
                bypass = 1;
            else
                bypass = 0;
        }

        /// <summary>
        /// Device or group ID, side and channel index from which every store path is built; the
        /// parameterless constructor keeps this zero header.
        /// </summary>
        private kStruct.tag_module_header modData = new kStruct.tag_module_header((byte)0);
        /// <summary>
        /// Local snapshot of this band's parameters, kept current by the raw setters and the
        /// UpdateEQband overloads.
        /// </summary>
        public EQbandDSP EQbandData = new EQbandDSP();
        public EQ_Section_DATA()
        {
            // Leaves NewSession false and creates no timer, so most getters return their defaults.
            this.Section = 0;
            // Empty rather than null, because the setters read chLink.Length.
            this.chLink = new int[0];
        }
        public EQ_Section_DATA(kStruct.tag_module_header hdr, int section)
        {
            this.modData = hdr;
            // The links are fetched once here; UpdateLINK replaces them later.
            this.chLink = ManageDSP.GetChannelLink(modData);
            this.Section = section;
            TotalBand = DSPdata.GetEQband(hdr);
            // TimeSpan.TotalMilliseconds is the whole duration. A FloodTime of 1.5 s gives a
            // 1500 ms period.
            TickTimmer = new Timer(new TimerCallback(tmrTick), null, 0, (int)ConfigService.FloodTime.TotalMilliseconds);
            // Must be set before CheckBypass; with it false, bypass would read 0 whatever the
            // store holds.
            NewSession = true;
            // Settles bypass to 1 in the store before the first snapshot is taken.
            CheckBypass();
            // Fills EQbandData from the store only after bypass has been settled.
            UpdateEQband();

        }
        void CheckBypass()
        {
            // Sends only when the stored value differs from 1, and sends directly through
            // ManageDSP rather than through the timer.
            if (bypass != 1)
            {
                bypass = 1;
                ManageDSP.SEND_EQ(modData, Section, kStruct.EQ_CMD.BAND_BYPASS);
            }
        }

        public void UpdateEQband()
        {
            // UPDATE CURRENT BAND
            EQbandData.Band = Section;
            // Reads every property again, so the snapshot matches the store at this moment.
            EQbandData.Q_DSP = q;
            EQbandData.Freq_DSP = freq;
            EQbandData.Gain_DSP = gain;
            EQbandData.Type_DSP = EQtype;
            EQbandData.Bypass_DSP = bypass;
        }
        /// <summary>
        /// Each command refreshes only its own field; the lowercase bypass command refreshes all of
        /// them, and any other command does nothing.
        /// </summary>
        public void UpdateEQband(kStruct.EQ_CMD cmd)
        {
            // UPDATE CURRENT BAND
            if (cmd == kStruct.EQ_CMD.Q)
            {
                EQbandData.Q_DSP = q;
                return;
            }
            if (cmd == kStruct.EQ_CMD.FREQ)
            {
                EQbandData.Freq_DSP = freq;
                return;
            }
            if (cmd == kStruct.EQ_CMD.GAIN)
            {
                EQbandData.Gain_DSP = gain;
                return;
            }
            if (cmd == kStruct.EQ_CMD.TYPE)
            {
                EQbandData.Type_DSP = EQtype;
                return;
            }
            if (cmd == kStruct.EQ_CMD.BAND_BYPASS)
            {
                EQbandData.Bypass_DSP = bypass;
                return;
            }
            if (cmd == kStruct.EQ_CMD.bypass)
            {
                UpdateEQband();
                return;
            }

        }
        /// <summary>
        /// The same per-field refresh keyed by EQcmdType; unlike the other overload, an unmatched
        /// value only sets Band.
        /// </summary>
        public void UpdateEQband(EQcmdType cmd)
        {
            // UPDATE CURRENT BAND
            if (cmd == EQcmdType.Freq)
            {
                EQbandData.Freq_DSP = freq;
                return;
            }
            if (cmd == EQcmdType.Gain)
            {
                EQbandData.Gain_DSP = gain;
                return;
            }
            if (cmd == EQcmdType.Q)
            {
                EQbandData.Q_DSP = q;
                return;
            }
            if (cmd == EQcmdType.FilterType)
            {
                EQbandData.Type_DSP = EQtype;
                return;
            }
            if (cmd == EQcmdType.Bypass)
            {
                EQbandData.Bypass_DSP = bypass;
                return;
            }
            EQbandData.Band = Section;


        }
        public void UpdateLINK()
        {
            // Re-reads the linked channels for modData, so later writes are mirrored to the
            // current link set.
            chLink = ManageDSP.GetChannelLink(modData);
        }
        public void UpdateLINK(int[] chl)
        {
            // The given array replaces the links as is, so it must not be null.
            chLink = chl;
        }
        public void UpdateDataChange(kStruct.EQ_CMD cmd)
        {
            // Raises the string and index names together, so text and index bindings stay in step.
            if (cmd == kStruct.EQ_CMD.Q)
            {
                OnPropertyChanged("q_str");
                OnPropertyChanged("q_idx");
                return;
            }
            if (cmd == kStruct.EQ_CMD.FREQ)
            {
                OnPropertyChanged("freq_str");
                OnPropertyChanged("freq_idx");
                return;
            }
            if (cmd == kStruct.EQ_CMD.GAIN)
            {
                OnPropertyChanged("gain_str");
                OnPropertyChanged("gain_idx");
                return;
            }
            // The fallback refreshes all three parameters; EQtype and bypass are not among them.
            OnPropertyChanged("q_str");
            OnPropertyChanged("q_idx");

            OnPropertyChanged("freq_str");
            OnPropertyChanged("freq_idx");

            OnPropertyChanged("gain_str");
            OnPropertyChanged("gain_idx");
        }

        public void SendData(kStruct.EQ_CMD cmd)
        {
            bool tnext = true;
            if (cmd == kStruct.EQ_CMD.FREQ)
            {
                // Only counts the change; tmrTick checks the count for greater than zero and sends
                // the current freq.
                FreqCount++;

            }
            else if (cmd == kStruct.EQ_CMD.GAIN)
            {
                GainCount++;

            }
            else if (cmd == kStruct.EQ_CMD.Q)
            {
                Qcount++;

            }
            else if (cmd == kStruct.EQ_CMD.TYPE)
            {
                // Sent immediately, outside the timer's counting.
                ManageDSP.SEND_EQ(modData, Section, kStruct.EQ_CMD.TYPE);
            }
            // Whenever the idle counter is 0 (at start, or after tmrTick disposed the timer), a
            // new timer is assigned with no delay and a FloodTime period, and the counter moves to
            // 1.
            if ((tmrCount == 0) & tnext)
            {
                tmrCount++;
                TickTimmer = new Timer(new TimerCallback(tmrTick), null, 0, (int)ConfigService.FloodTime.TotalMilliseconds);
            }


        }
        /// <summary>
        /// Runs on a thread-pool thread each period, and at most one kind of parameter is sent per
        /// tick, in the order frequency, gain, Q. If frequency and gain both changed within a
        /// period, frequency goes out on one tick and gain on the next.
        /// </summary>
        private void tmrTick(object timState)
        {
            if (FreqCount > 0)
            {
                if (!SendingFreq)
                {
                    SendingFreq = true;
                    // The counter is cleared before sending, so a change that arrives during the
                    // send is counted for a later tick.
                    FreqCount = 0;
                    // Skips the send when the current freq equals the last one sent, for example
                    // after a step up and back down within one period.
                    if (tmpSendFreq != freq)
                    {
                        tmpSendFreq = freq;
                        ManageDSP.SEND_EQ(modData, Section, kStruct.EQ_CMD.FREQ);

                    }

                    SendingFreq = false;
                    // All queued frequency changes go out as one send of the current value,
                    // because the counter is cleared before the send.
                }

            }
            else if (GainCount > 0)
            {
                if (!SendingGain)
                {
                    SendingGain = true;
                    // Gain is sent without comparing against a last-sent value.
                    GainCount = 0;

                    ManageDSP.SEND_EQ(modData, Section, kStruct.EQ_CMD.GAIN);
                    SendingGain = false;
                }

            }
            else if (Qcount > 0)
            {
                if (!SendingQ)
                {
                    SendingQ = true;
                    Qcount = 0;
                    // Q is likewise sent without comparing against a last-sent value.
                    ManageDSP.SEND_EQ(modData, Section, kStruct.EQ_CMD.Q);
                    SendingQ = false;
                }
            }
            else
            {
                // Idle ticks count up; after about 300 of them (around 450 s at a 1500 ms period)
                // the timer is disposed and tmrCount returns to 0, so the next SendData starts a
                // new one.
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
