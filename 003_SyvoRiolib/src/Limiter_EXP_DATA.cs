/*
 * Holds one output limiter channel's settings as a view over shared stores and pushes changes to
 * the DSP. The parameter properties read and write the record for the header's channel in the
 * group device table when GroupID is above zero, or in the per-device detail table otherwise. Most
 * of them pick the RMS or Peak record by limType, while bypass writes both, and every write is
 * copied to the channels in chLink. Bypass and type changes are sent at once. Threshold, ratio,
 * attack, hold, release and knee changes are only counted by SendData, and a 250 ms timer started
 * by the first change sends one pending parameter per tick until it has idled long enough to stop.
 */
using static SyvoRio.lib.DataStruct;
using System;
using System.Threading;

namespace SyvoRio.lib
{
    /// <summary>
    /// Instances keep no copy of the values: every getter reads the store again. A change made
    /// there by other code shows up on the next read, and two instances with the same header and
    /// limiter kind see the same settings.
    /// </summary>
    public class Limiter_EXP_DATA
    {
        /// <summary>
        /// Identifies what this instance edits: GroupID chooses between the group and device
        /// tables, and chindex selects the channel inside the chosen entry. The same header is
        /// handed to every LIMITER_SEND call and to GetChannelLink.
        /// </summary>
        private kStruct.tag_module_header modData = new kStruct.tag_module_header(0);

        /// <summary>
        /// Chooses the RMS or Peak record for the parameter getters and setters, and is the limiter
        /// kind named in the timer's sends and in the type send. The bypass setter ignores it and
        /// writes and sends both kinds.
        /// </summary>
        private LimiterType limType;

        /// <summary>
        /// ThreshMax through KneeMax are the step limits for INC and DEC only. The property setters
        /// store any value given, so a caller that sets a property directly must keep it in range.
        /// The fields are public and can be changed per instance, and RatioMin and RatioMax are in
        /// ratio's raw units, which UserRatio divides by 100.
        /// </summary>
        public short ThreshMax = 0;

        public short ThreshMin = -90;

        public byte RatioMin = 1;

        public byte RatioMax = 100;

        public short AttackMin = 1;

        public short AttackMax = 10000;

        public short HoldMin = 0;

        public short HoldMax = 2000;

        public short ReleaseMin = 5;

        public short ReleaseMax = 10000;

        public short KneeMin = 0;

        public short KneeMax = 20;

        /// <summary>
        /// Channel indices that mirror this channel: each setter writes the same value into these
        /// entries of the same table. It is filled by the header constructor and by UpdateData, and
        /// the setters read its Length, so it must be assigned before any property is set.
        /// </summary>
        public int[] chLink;

        /// <summary>
        /// Created by SendData when tmrCount is 0 and disposed by tmrTick after a run of idle
        /// ticks; a new timer is made for the next burst of changes.
        /// </summary>
        private System.Threading.Timer TickTimmer;

        /// <summary>
        /// Each Sending flag is true only while its parameter's LIMITER_SEND call runs inside
        /// tmrTick. System.Threading.Timer can start a new callback on another pool thread before
        /// the previous one returns. A tick that finds the flag set skips that parameter and sends
        /// nothing else on that tick.
        /// </summary>
        private bool SendingThresh = false;

        private bool SendingRatio = false;

        private bool SendingAtt = false;

        private bool SendingHold = false;

        private bool SendingRelease = false;

        private bool SendingKnee = false;

        private bool SendingMgain = false;

        /// <summary>
        /// Number of setter calls per parameter since its last send. Only whether a count is above
        /// zero matters, so ten threshold steps between two ticks still produce a single THRESHOLD
        /// send.
        /// </summary>
        int ThreshCount = 0;
        int RatioCount = 0;
        int Attcount = 0;
        int HoldCount = 0;
        int ReleaseCount = 0;
        int KneeCount = 0;
        int MgainCount = 0;
        /// <summary>
        /// Zero means no timer is running. SendData sets it to 1 when it starts the timer, and each
        /// idle tick adds one. Ticks that send do not reset it, so idle ticks are counted over the
        /// whole life of one timer.
        /// </summary>
        int tmrCount = 0;

        /// <summary>
        /// Bypass state of this channel, read from the RMS or Peak record according to limType, but
        /// written to both records.
        /// </summary>
        public kBYPASS bypass
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[modData.chindex].bypass;
                    }
                    else
                    {
                        return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[modData.chindex].bypass;
                    }
                }
                else
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        return (kBYPASS)DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].bypass;
                    }
                    else
                    {
                        return (kBYPASS)DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].bypass;
                    }
                }
            }
            // The requested state is resolved to one byte first, so the primary channel, both
            // records and every linked channel all receive the same value.
            set
            {
                byte val = (byte)value;
                // FLIP toggles against the current state as read through the getter: OFF becomes
                // ON, and any other stored value becomes OFF. Any other request is stored as its
                // byte value unchanged.
                if (value == kBYPASS.FLIP)
                {
                    //flip
                    if (bypass == kBYPASS.OFF)
                    {
                        val = (byte)kBYPASS.ON;
                    }
                    else
                    {
                        val = (byte)kBYPASS.OFF;
                    }
                }

                //api send
                if (modData.GroupID > 0)
                {
                    // Both the Peak and the RMS record are written whatever limType is, so after
                    // this setter runs the two limiter kinds of the channel hold the same bypass
                    // byte.
                    ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[modData.chindex].bypass = val;
                    ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[modData.chindex].bypass = val;
                }
                else
                {
                    DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].bypass = val;
                    DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].bypass = val;
                }

                // Linked channels receive the same byte in both records; with an empty list the
                // loop does not run.
                if (chLink.Length>0)
                {//linked channels
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[chLink[i]].bypass = val;
                            ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[chLink[i]].bypass = val;
                        }
                        else
                        {
                            DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[chLink[i]].bypass = val;
                            DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[chLink[i]].bypass = val;
                        }
                    }
                }

                // Bypass skips the counting timer and is sent at once, once for each limiter kind,
                // on the caller's thread.
                ManageDSP.LIMITER_SEND(modData, kStruct.Limiter_Param_Type.BYPASS, LimiterType.LIMITER_RMS);
                ManageDSP.LIMITER_SEND(modData, kStruct.Limiter_Param_Type.BYPASS, LimiterType.LIMITER_PEAK);
            }
        }

        /// <summary>
        /// Threshold in the stores' raw short units. INC and DEC keep it between ThreshMin (-90)
        /// and ThreshMax (0).
        /// </summary>
        public short Threshold
        {
            get
            {
                // Same table choice as bypass: a GroupID above zero selects the group table, and
                // limType picks the RMS or Peak record of chindex.
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        return ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].threshold;
                    }
                    else
                    {
                        return ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].threshold;
                    }
                }
                else
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].threshold;
                    }
                    else
                    {
                        return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].threshold;
                    }
                }
            }
            // Writes only the limType record of this channel and of each linked channel, then
            // calls SendData, which counts the change instead of sending it. A getter sees the new
            // value at once, but the DSP send happens on a timer tick, right away if this call
            // starts the timer.
            set
            {
                //api send
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].threshold = value;
                    }
                    else
                    {
                        ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].threshold = value;
                    }
                }
                else
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].threshold = value;
                    }
                    else
                    {
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].threshold = value;
                    }
                }

                // Each linked index is used in the same table and record kind as the primary
                // channel.
                if (chLink.Length > 0)
                {//linked channels
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIMITER_RMS)
                            {
                                ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[chLink[i]].threshold = value;
                            }
                            else
                            {
                                ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[chLink[i]].threshold = value;
                            }
                        }
                        else
                        {
                            if (limType == LimiterType.LIMITER_RMS)
                            {
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[chLink[i]].threshold = value;
                            }
                            else
                            {
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[chLink[i]].threshold = value;
                            }
                        }
                    }
                }


                //tcp send
                SendData(kStruct.Limiter_Param_Type.THRESHOLD);
            }
        }

        /// <summary>
        /// Raw ratio, one hundred times the value UserRatio shows. INC and DEC step it by one raw
        /// unit (0.01 in UserRatio terms) between RatioMin and RatioMax.
        /// </summary>
        public ushort ratio
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        return ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].ratio;
                    }
                    else
                    {
                        return ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].ratio;
                    }
                }
                else
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].ratio;
                    }
                    else
                    {
                        return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].ratio;
                    }
                }
            }

            // Same write pattern as Threshold: the limType record of this channel and its links
            // are written, then a RATIO change is counted.
            set
            {
                //api send
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].ratio = value;
                    }
                    else
                    {
                        ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].ratio = value;
                    }
                }
                else
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].ratio = value;
                    }
                    else
                    {
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].ratio = value;
                    }

                }
                if (chLink.Length > 0)
                {//linked channels
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIMITER_RMS)
                            {
                                ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[chLink[i]].ratio = value;
                            }
                            else
                            {
                                ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[chLink[i]].ratio = value;
                            }
                        }
                        else
                        {
                            if (limType == LimiterType.LIMITER_RMS)
                            {
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[chLink[i]].ratio = value;
                            }
                            else
                            {
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[chLink[i]].ratio = value;
                            }
                        }
                    }
                }


                //tcp send
                SendData(kStruct.Limiter_Param_Type.RATIO);
            }
        }

        /// <summary>
        /// Attack in raw units, stepped by INC and DEC between AttackMin (1) and AttackMax (10000).
        /// </summary>
        public ushort attack
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        return ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].attack;
                    }
                    else
                    {
                        return ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].attack;
                    }
                }
                else
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].attack;
                    }
                    else
                    {
                        return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].attack;
                    }
                }
            }
            // Follows the Threshold pattern and counts an ATTACK change for the timer.
            set
            {
                //api send
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].attack = value;
                    }
                    else
                    {
                        ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].attack = value;
                    }
                }
                else
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].attack = value;
                    }
                    else
                    {
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].attack = value;
                    }
                }

                if (chLink.Length > 0)
                {//linked channels
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIMITER_RMS)
                            {
                                ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[chLink[i]].attack = value;
                            }
                            else
                            {
                                ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[chLink[i]].attack = value;
                            }
                        }
                        else
                        {
                            if (limType == LimiterType.LIMITER_RMS)
                            {
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[chLink[i]].attack = value;
                            }
                            else
                            {
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[chLink[i]].attack = value;
                            }
                        }
                    }
                }


                //tcp send
                SendData(kStruct.Limiter_Param_Type.ATTACK);
            }
        }

        /// <summary>
        /// Hold in raw units, stepped by INC and DEC between HoldMin (0) and HoldMax (2000).
        /// </summary>
        public ushort hold
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        return ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].hold;
                    }
                    else
                    {
                        return ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].hold;
                    }
                }
                else
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].hold;
                    }
                    else
                    {
                        return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].hold;
                    }
                }
            }

            // Because the setter only counts, two sets within one tick still lead to a single HOLD
            // send.
            set
            {
                //api send
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].hold = value;
                    }
                    else
                    {
                        ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].hold = value;
                    }
                }
                else
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].hold = value;
                    }
                    else
                    {
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].hold = value;
                    }
                }

                if (chLink.Length > 0)
                {//linked channels
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIMITER_RMS)
                            {
                                ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[chLink[i]].hold = value;
                            }
                            else
                            {
                                ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[chLink[i]].hold = value;
                            }
                        }
                        else
                        {
                            if (limType == LimiterType.LIMITER_RMS)
                            {
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[chLink[i]].hold = value;
                            }
                            else
                            {
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[chLink[i]].hold = value;
                            }
                        }
                    }
                }


                //tcp send
                SendData(kStruct.Limiter_Param_Type.HOLD);
            }
        }

        /// <summary>
        /// Release in raw units, stepped by INC and DEC between ReleaseMin (5) and ReleaseMax
        /// (10000).
        /// </summary>
        public ushort release
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        return ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].release;
                    }
                    else
                    {
                        return ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].release;
                    }
                }
                else
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].release;
                    }
                    else
                    {
                        return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].release;
                    }
                }
            }
            // Follows the Threshold pattern and counts a RELEASE change for the timer.
            set
            {
                //api send
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].release = value;
                    }
                    else
                    {
                        ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].release = value;
                    }
                }
                else
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].release = value;
                    }
                    else
                    {
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].release = value;
                    }
                }

                if (chLink.Length > 0)
                {//linked channels
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIMITER_RMS)
                            {
                                ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[chLink[i]].release = value;
                            }
                            else
                            {
                                ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[chLink[i]].release = value;
                            }
                        }
                        else
                        {
                            if (limType == LimiterType.LIMITER_RMS)
                            {
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[chLink[i]].release = value;
                            }
                            else
                            {
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[chLink[i]].release = value;
                            }
                        }
                    }
                }


                //tcp send
                SendData(kStruct.Limiter_Param_Type.RELEASE);
            }
        }

        /// <summary>
        /// Knee in raw units, stepped by INC and DEC between KneeMin (0) and KneeMax (20).
        /// </summary>
        public ushort knee
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        return ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].knee;
                    }
                    else
                    {
                        return ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].knee;
                    }
                }
                else
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].knee;
                    }
                    else
                    {
                        return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].knee;
                    }
                }
            }
            // Follows the Threshold pattern and counts a KNEE change for the timer.
            set
            {
                //api send
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].knee = value;
                    }
                    else
                    {
                        ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].knee = value;
                    }
                }
                else
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].knee = value;
                    }
                    else
                    {
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].knee = value;
                    }
                }

                if (chLink.Length > 0)
                {//linked channels
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIMITER_RMS)
                            {
                                ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[chLink[i]].knee = value;
                            }
                            else
                            {
                                ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[chLink[i]].knee = value;
                            }
                        }
                        else
                        {
                            if (limType == LimiterType.LIMITER_RMS)
                            {
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[chLink[i]].knee = value;
                            }
                            else
                            {
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[chLink[i]].knee = value;
                            }
                        }
                    }
                }


                //tcp send
                SendData(kStruct.Limiter_Param_Type.KNEE);
            }
        }

        /// <summary>
        /// Raw dynamics type byte of the limType record; dynamicType exposes it as a DynamicsType.
        /// </summary>
        public byte type
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        return ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].type;
                    }
                    else
                    {
                        return ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].type;
                    }
                }
                else
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].type;
                    }
                    else
                    {
                        return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].type;
                    }
                }
            }
            // Stored in the limType record like the other parameters, but then sent at once with
            // limType rather than counted, so it never waits for the timer. INC and DEC have no
            // case for it.
            set
            {
                //api send
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].type = value;
                    }
                    else
                    {
                        ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].type = value;
                    }
                }
                else
                {
                    if (limType == LimiterType.LIMITER_RMS)
                    {
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].type = value;
                    }
                    else
                    {
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].type = value;
                    }
                }

                if (chLink.Length > 0)
                {//linked channels
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIMITER_RMS)
                            {
                                ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_RMS[chLink[i]].type = value;
                            }
                            else
                            {
                                ManageGroup.arrGroupDevice[modData.DeviceID].Output_Dynamic_Peak[chLink[i]].type = value;
                            }
                        }
                        else
                        {
                            if (limType == LimiterType.LIMITER_RMS)
                            {
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[chLink[i]].type = value;
                            }
                            else
                            {
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[chLink[i]].type = value;
                            }
                        }
                    }
                }


                //tcp send
                ManageDSP.LIMITER_SEND(modData, kStruct.Limiter_Param_Type.TYPE, limType);
                
            }
        }

        /// <summary>
        /// Raises one parameter by a single raw unit if it is below its maximum, and leaves a value
        /// already at or above the maximum unchanged. Each step goes through the property, so it
        /// reaches the linked channels and counts a send. Commands with no case here do nothing.
        /// </summary>
        public void INC(DataStruct.DynamicsCMD cmd)
        {
            switch (cmd)
            {
                case DataStruct.DynamicsCMD.DYNAMICS_THRESHOLD:
                    // Example: a Threshold of -1 becomes 0. At 0 the test fails, and nothing is
                    // written or counted.
                    if (Threshold < ThreshMax)
                    {
                        Threshold++;
                    }

                    break;
                case DataStruct.DynamicsCMD.DYNAMICS_RATIO:
                    // With the defaults, a raw ratio of 99 steps to 100 (UserRatio 1.0) and stops
                    // there.
                    if (ratio < RatioMax)
                    {
                        ratio++;
                    }

                    break;
                case DataStruct.DynamicsCMD.DYNAMICS_ATTACK:
                    if (attack < AttackMax)
                    {
                        attack++;
                    }

                    break;
                case DataStruct.DynamicsCMD.DYNAMICS_HOLD:
                    if (hold < HoldMax)
                    {
                        hold++;
                    }

                    break;
                case DataStruct.DynamicsCMD.DYNAMICS_RELEASE:
                    if (release < ReleaseMax)
                    {
                        release++;
                    }

                    break;
                case DataStruct.DynamicsCMD.DYNAMICS_KNEE:
                    if (knee < KneeMax)
                    {
                        knee++;
                    }

                    break;
            }
        }

        /// <summary>
        /// Mirror of INC: lowers a parameter by one raw unit while it is above its minimum. For the
        /// ushort parameters with a minimum of 0, such as hold and knee, the test keeps them from
        /// wrapping below zero.
        /// </summary>
        public void DEC(DataStruct.DynamicsCMD cmd)
        {
            switch (cmd)
            {
                case DataStruct.DynamicsCMD.DYNAMICS_THRESHOLD:
                    // Example: a Threshold of -89 becomes -90. At -90 nothing changes.
                    if (Threshold > ThreshMin)
                    {
                        Threshold--;
                    }

                    break;
                case DataStruct.DynamicsCMD.DYNAMICS_RATIO:
                    if (ratio > RatioMin)
                    {
                        ratio--;
                    }

                    break;
                case DataStruct.DynamicsCMD.DYNAMICS_ATTACK:
                    // With AttackMin at 1, an attack of 2 steps down to 1 and then stays there.
                    if (attack > AttackMin)
                    {
                        attack--;
                    }

                    break;
                case DataStruct.DynamicsCMD.DYNAMICS_HOLD:
                    if (hold > HoldMin)
                    {
                        hold--;
                    }

                    break;
                case DataStruct.DynamicsCMD.DYNAMICS_RELEASE:
                    if (release > ReleaseMin)
                    {
                        release--;
                    }

                    break;
                case DataStruct.DynamicsCMD.DYNAMICS_KNEE:
                    if (knee > KneeMin)
                    {
                        knee--;
                    }

                    break;
            }
        }

        /// <summary>
        /// Ratio in caller units: the raw ratio divided by 100.
        /// </summary>
        public double UserRatio
        {
            get
            {
                // Example: raw 250 reads as 2.5, and raw 1 reads as 0.01.
                return ratio / 100.0;
            }
            set
            {
                // The value is rounded to one decimal before scaling. For example, 2.46 becomes
                // 2.5 and is stored as 250. The scaled value is rounded to the nearest hundredth.
                double num = Math.Round(value, 1);
                // The result is not checked against RatioMin or RatioMax. The assignment goes
                // through ratio's setter, so it also writes the linked channels and counts a RATIO
                // send.
                ratio = (ushort)Math.Round(num * 100.0);
            }
        }

        /// <summary>
        /// Enum view of type. Setting it goes through type's setter and so sends at once. The cast
        /// does not check that the byte names a defined DynamicsType member.
        /// </summary>
        public DynamicsType dynamicType
        {
            get
            {
                return (DynamicsType)type;
            }
            set
            {
                type = (byte)value;
            }
        }

        /// <summary>
        /// Records that a parameter changed and makes sure the timer runs, without sending anything
        /// itself. Kinds with no case, such as TYPE or BYPASS, are not counted, but a call with one
        /// can still start the timer.
        /// </summary>
        public void SendData(kStruct.Limiter_Param_Type typ)
        {
            switch (typ)
            {
                case kStruct.Limiter_Param_Type.THRESHOLD:
                    ThreshCount++;
                    break;
                case kStruct.Limiter_Param_Type.RATIO:
                    RatioCount++;
                    break;
                case kStruct.Limiter_Param_Type.ATTACK:
                    Attcount++;
                    break;
                case kStruct.Limiter_Param_Type.HOLD:
                    HoldCount++;
                    break;
                case kStruct.Limiter_Param_Type.RELEASE:
                    ReleaseCount++;
                    break;
                case kStruct.Limiter_Param_Type.KNEE:
                    KneeCount++;
                    break;
            }

            // tmrCount doubles as the running flag. Only a call that finds it at 0 creates a
            // timer, and later calls while the timer runs only raise counts.
            if (tmrCount == 0)
            {
                tmrCount++;
                // A due time of 0 makes the first tick run at once on a pool thread, then every
                // 250 ms. The field keeps the timer referenced until tmrTick disposes it.
                TickTimmer = new Timer(tmrTick, null, 0, 250);
            }
        }

        /// <summary>
        /// Sends at most one pending parameter per tick, in the fixed order threshold, ratio,
        /// attack, hold, release, knee, and a later parameter waits while an earlier one still has
        /// a count. Example: if threshold and release both changed, the first tick sends THRESHOLD
        /// and the next tick, 250 ms later, sends RELEASE. LIMITER_SEND receives only the header,
        /// the parameter kind and limType, not a value.
        /// </summary>
        private void tmrTick(object timState)
        {
            if (ThreshCount > 0)
            {
                if (!SendingThresh)
                {
                    SendingThresh = true;
                    // The count is cleared before the send. A change counted during the send is
                    // sent again on a later tick.
                    ThreshCount = 0;
                    ManageDSP.LIMITER_SEND(modData, kStruct.Limiter_Param_Type.THRESHOLD, limType);
                    SendingThresh = false;
                }
            }
            else if (RatioCount > 0)
            {
                // The remaining branches follow the threshold pattern: set the flag, clear the
                // count, send, then clear the flag.
                if (!SendingRatio)
                {
                    SendingRatio = true;
                    RatioCount = 0;
                    ManageDSP.LIMITER_SEND(modData, kStruct.Limiter_Param_Type.RATIO, limType);
                    SendingRatio = false;
                }
            }
            else if (Attcount > 0)
            {
                if (!SendingAtt)
                {
                    SendingAtt = true;
                    Attcount = 0;
                    ManageDSP.LIMITER_SEND(modData, kStruct.Limiter_Param_Type.ATTACK, limType);
                    SendingAtt = false;
                }
            }
            else if (HoldCount > 0)
            {
                if (!SendingHold)
                {
                    ushort num = hold;
                    SendingHold = true;
                    HoldCount = 0;
                    ManageDSP.LIMITER_SEND(modData, kStruct.Limiter_Param_Type.HOLD, limType);
                    SendingHold = false;
                }
            }
            else if (ReleaseCount > 0)
            {
                if (!SendingRelease)
                {
                    SendingRelease = true;
                    ReleaseCount = 0;
                    ManageDSP.LIMITER_SEND(modData, kStruct.Limiter_Param_Type.RELEASE, limType);
                    SendingRelease = false;
                }
            }
            else if (KneeCount > 0)
            {
                if (!SendingKnee)
                {
                    SendingKnee = true;
                    KneeCount = 0;
                    ManageDSP.LIMITER_SEND(modData, kStruct.Limiter_Param_Type.KNEE, limType);
                    SendingKnee = false;
                }
            }
            else
            {
                // Reached only when all six counts are zero. tmrCount starts at 1 and only idle
                // ticks raise it, so the tick that finds it above 30 is the 31st idle tick, about
                // 7.75 s of idle time. Resetting it to 0 lets the next SendData start a fresh
                // timer.
                if (tmrCount > 30)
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

        /// <summary>
        /// Reloads the linked channel list for this header, so later setters copy to the current
        /// links. Values already written are not copied again.
        /// </summary>
        public void UpdateData()
        {
            chLink = ManageDSP.GetChannelLink(modData);
        }

        /// <summary>
        /// Stores the header and limiter kind, then loads the links, so the properties can be used
        /// right away.
        /// </summary>
        public Limiter_EXP_DATA(kStruct.tag_module_header hdr, LimiterType typ)
        {
            modData = hdr;
            limType = typ;

            chLink = ManageDSP.GetChannelLink(modData);
        }

        /// <summary>
        /// Keeps the zero header from the field initializer, limType at its default value and
        /// chLink null. UpdateData must run before any setter, because the setters read
        /// chLink.Length.
        /// </summary>
        public Limiter_EXP_DATA()
        {
        }
    }
}
