/*
 * Presents one peak or RMS limiter of one input or output channel as editable properties. Every
 * value is stored in the shared in-memory tables, and changes reach the DSP through ManageDSP.
 * Each getter picks its table from the module header and the limiter type: input or output side,
 * group (GroupID above zero) or single device, and RMS or peak. Each setter writes that slot and
 * repeats the write for every channel index in chLink. Bypass and type are sent at once, while
 * threshold, ratio, attack, hold, release and knee only bump a counter in SendData, and a 250 ms
 * timer drains those counters one parameter per tick. The header, limiter type and link list must
 * be loaded through the two-argument constructor or InitialData before any setter runs.
 */
using System;
using System.Threading;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib.ViewModels;

/// <summary>
/// One instance serves a single limiter slot, and its header fixes which table entry every property
/// touches. Two instances built with the same header read and write the same data, but each keeps
/// its own counters and timer.
/// </summary>
public class Limiter_EXP_DATA
{
    /// <summary>
    /// Supplies the side, group, device and channel index for every table lookup. It is replaced as
    /// a whole by InitialData or the two-argument constructor and is passed unchanged to every
    /// ManageDSP call.
    /// </summary>
    private tag_module_header modData = new tag_module_header(0);
    /// <summary>
    /// Chooses the RMS or peak entries in every getter and in the single-kind setters. The bypass
    /// setter ignores it on write because it updates both kinds.
    /// </summary>
    private LimiterType limType;
    /// <summary>
    /// Lists the extra channel indices that receive the same value as chindex on every set; it is
    /// filled from ManageDSP.GetChannelLink. It is null after the parameterless constructor, and
    /// every setter reads its Length, so a setter called before InitialData throws.
    /// </summary>
    public int[] chLink;
    /// <summary>
    /// Created by SendData with a 250 ms period and disposed by tmrTick after enough idle ticks. A
    /// new one is created only while tmrCount is zero.
    /// </summary>
    private Timer TickTimmer;
    /// <summary>
    /// Busy flags, one per queued parameter, set around each send in tmrTick. A tick that starts
    /// while an earlier callback is still sending the same parameter skips it, and that parameter's
    /// count stays for a later tick.
    /// </summary>
    private bool SendingThresh;
    private bool SendingRatio;
    private bool SendingAtt;
    private bool SendingHold;
    private bool SendingRelease;
    private bool SendingKnee;
    private bool SendingMgain;
    /// <summary>
    /// Pending-change counters, one per queued parameter. SendData adds one per set and tmrTick
    /// swaps the value to zero, so any number of sets between two ticks collapse into a single
    /// send; only being above zero matters, not the size.
    /// </summary>
    private int ThreshCount;
    private int RatioCount;
    private int Attcount;
    private int HoldCount;
    private int ReleaseCount;
    private int KneeCount;
    private int MgainCount;
    /// <summary>
    /// Zero means no timer is running. SendData sets it to 1 when it starts the timer, and tmrTick
    /// adds one for each tick that finds nothing to send. Sends do not reset it, so idle ticks add
    /// up over the timer's whole life rather than counting only consecutive ones.
    /// </summary>
    private int tmrCount;

    /// <summary>
    /// Reading returns the slot for limType. Writing always stores into both the RMS and the peak
    /// slots of this channel and of every linked channel, then sends both, so the two limiter kinds
    /// on a channel end up sharing one bypass state when set through here.
    /// </summary>
    public kBYPASS bypass
    {
        get
        {
            // Input side: with GroupID above zero it reads the group's Input_Dynamic_RMS or
            // Input_Dynamic_Peak. On a single device it reads Input_Dynamic_2 for RMS and
            // Input_Dynamic_1 otherwise. Every other getter and single-kind setter in this class
            // uses the same mapping.
            if (modData.IOside == IO_SIDE.INPUT)
                if (modData.GroupID > 0)
                    if (limType == LimiterType.LIM_RMS)
                        return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID]
                            .Input_Dynamic_RMS[modData.chindex].bypass;
                    else
                        return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID]
                            .Input_Dynamic_Peak[modData.chindex].bypass;
                else if (limType == LimiterType.LIM_RMS)
                    return (kBYPASS)DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[modData.chindex].bypass;
                else
                    return (kBYPASS)DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[modData.chindex].bypass;
            // Any side other than INPUT falls through to the output tables, where a group entry
            // again takes priority over the device entry.
            if (modData.GroupID > 0)
                if (limType == LimiterType.LIM_RMS)
                    return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID]
                        .Output_Dynamic_RMS[modData.chindex].bypass;
                else
                    return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID]
                        .Output_Dynamic_Peak[modData.chindex].bypass;
            // Single-device output, where the device tables use the RMS and Peak names directly.
            // For example, GroupID 0, DeviceID 3 and chindex 5 on the RMS limiter read
            // DSPdata.arrDetail[3].Output_Dynamic_RMS[5].
            if (limType == LimiterType.LIM_RMS)
                return (kBYPASS)DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].bypass;
            return (kBYPASS)DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].bypass;
        }
        set
        {
            // bp is the single byte written to every slot below; for FLIP it is replaced by the
            // toggled state before any write happens.
            var bp = (byte)value;
            // Toggle: a current BYPASS becomes MULT, and any other current state becomes BYPASS.
            // The current state comes from the getter, so the limType slot decides, even though
            // both slots are then overwritten.
            if (value == kBYPASS.FLIP)
                if (bypass == kBYPASS.BYPASS)
                    bp = (byte)kBYPASS.MULT;
                else
                    bp = (byte)kBYPASS.BYPASS;
            // Both the peak and RMS slots get bp. With GroupID above zero they are written in the
            // group table; otherwise they are the device's Input_Dynamic_1 and Input_Dynamic_2.
            if (modData.IOside == IO_SIDE.INPUT)
            {
                if (modData.GroupID > 0)
                {
                    ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[modData.chindex].bypass = bp;
                    ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[modData.chindex].bypass = bp;
                }
                else
                {
                    DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[modData.chindex].bypass = bp;
                    DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[modData.chindex].bypass = bp;
                }

                // Each linked channel gets the same bp in both slots. Every chLink entry indexes
                // the same group or device table as chindex, so it must be in range there; an
                // empty array runs no iterations.
                if (chLink.Length != 0)
                    for (var x = 0; x < chLink.Length; x++)
                        if (modData.GroupID > 0)
                        {
                            ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[chLink[x]].bypass = bp;
                            ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[chLink[x]].bypass = bp;
                        }
                        else
                        {
                            DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[chLink[x]].bypass = bp;
                            DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[chLink[x]].bypass = bp;
                        }
            }
            else
            {
                // Output side: the same double write, using the Peak and RMS output tables for
                // both group and device.
                if (modData.GroupID > 0)
                {
                    ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[modData.chindex].bypass = bp;
                    ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[modData.chindex].bypass = bp;
                }
                else
                {
                    DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].bypass = bp;
                    DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].bypass = bp;
                }

                // Output counterpart of the link loop: every linked channel gets bp in both its
                // peak and RMS output slots.
                if (chLink.Length != 0)
                    for (var x = 0; x < chLink.Length; x++)
                        if (modData.GroupID > 0)
                        {
                            ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[chLink[x]].bypass = bp;
                            ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[chLink[x]].bypass = bp;
                        }
                        else
                        {
                            DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[chLink[x]].bypass = bp;
                            DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[chLink[x]].bypass = bp;
                        }
            }

            // Bypass is sent straight away for both limiter kinds, without SendData's counters or
            // timer. So every bypass change, including a FLIP, produces two sends with the same
            // header even when only one kind is on screen.
            ManageDSP.LIMITER_SEND(modData, Limiter_Param_Type.BYPASS, LimiterType.LIM_RMS);
            ManageDSP.LIMITER_SEND(modData, Limiter_Param_Type.BYPASS, LimiterType.LIM_PEAK);
        }
    }

    /// <summary>
    /// Threshold is the only signed parameter here (short). It is stored per limiter kind, so
    /// unlike bypass a set touches only the limType slot of this channel and its links.
    /// </summary>
    public short Threshold
    {
        get
        {
            if (modData.IOside == IO_SIDE.INPUT)
                if (modData.GroupID > 0)
                    if (limType == LimiterType.LIM_RMS)
                        return ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[modData.chindex].threshold;
                    else
                        return ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[modData.chindex]
                            .threshold;
                else if (limType == LimiterType.LIM_RMS)
                    return DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[modData.chindex].threshold;
                else
                    return DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[modData.chindex].threshold;
            if (modData.GroupID > 0)
                if (limType == LimiterType.LIM_RMS)
                    return ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[modData.chindex].threshold;
                else
                    return ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[modData.chindex].threshold;
            if (limType == LimiterType.LIM_RMS)
                return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].threshold;
            return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].threshold;
        }
        // Writes the slot chosen by the getter's mapping, repeats the write for each linked
        // channel, and only then queues a single THRESHOLD send for the whole group of channels.
        set
        {
            if (modData.IOside == IO_SIDE.INPUT)
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIM_RMS)
                        ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[modData.chindex].threshold =
                            value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[modData.chindex].threshold =
                            value;
                }
                else
                {
                    if (limType == LimiterType.LIM_RMS)
                        DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[modData.chindex].threshold = value;
                    else
                        DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[modData.chindex].threshold = value;
                }

                // Linked channels get the same threshold on the same limiter kind; the other kind
                // on those channels keeps its own value.
                if (chLink.Length != 0)
                    for (var x = 0; x < chLink.Length; x++)
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIM_RMS)
                                ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[chLink[x]].threshold =
                                    value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[chLink[x]].threshold =
                                    value;
                        }
                        else
                        {
                            if (limType == LimiterType.LIM_RMS)
                                DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[chLink[x]].threshold = value;
                            else
                                DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[chLink[x]].threshold = value;
                        }
            }
            else
            {
                // Output side follows the same pattern, choosing Output_Dynamic_RMS or
                // Output_Dynamic_Peak in the group or device table.
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIM_RMS)
                        ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[modData.chindex].threshold =
                            value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[modData.chindex].threshold =
                            value;
                }
                else
                {
                    if (limType == LimiterType.LIM_RMS)
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].threshold = value;
                    else
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].threshold = value;
                }

                if (chLink.Length != 0)
                    for (var x = 0; x < chLink.Length; x++)
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIM_RMS)
                                ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[chLink[x]].threshold =
                                    value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[chLink[x]].threshold =
                                    value;
                        }
                        else
                        {
                            if (limType == LimiterType.LIM_RMS)
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[chLink[x]].threshold = value;
                            else
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[chLink[x]].threshold = value;
                        }
            }

            // Queues rather than sends. Several sets within one timer period, such as repeated INC
            // calls, lead to one LIMITER_SEND for THRESHOLD on the next tick that reaches it.
            SendData(Limiter_Param_Type.THRESHOLD);
        }
    }

    /// <summary>
    /// Raw ratio as stored in the tables, scaled by 100 relative to UserRatio: 250 means 2.5. This
    /// setter writes the raw value unchanged, with no range check.
    /// </summary>
    public ushort ratio
    {
        get
        {
            if (modData.IOside == IO_SIDE.INPUT)
                if (modData.GroupID > 0)
                    if (limType == LimiterType.LIM_RMS)
                        return ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[modData.chindex].ratio;
                    else
                        return ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[modData.chindex].ratio;
                else if (limType == LimiterType.LIM_RMS)
                    return DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[modData.chindex].ratio;
                else
                    return DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[modData.chindex].ratio;
            if (modData.GroupID > 0)
                if (limType == LimiterType.LIM_RMS)
                    return ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[modData.chindex].ratio;
                else
                    return ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[modData.chindex].ratio;
            if (limType == LimiterType.LIM_RMS)
                return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].ratio;
            return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].ratio;
        }
        set
        {
            // Same side, group and kind mapping as threshold; only the limType slot is written, on
            // this channel and on each linked one.
            if (modData.IOside == IO_SIDE.INPUT)
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIM_RMS)
                        ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[modData.chindex].ratio = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[modData.chindex].ratio = value;
                }
                else
                {
                    if (limType == LimiterType.LIM_RMS)
                        DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[modData.chindex].ratio = value;
                    else
                        DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[modData.chindex].ratio = value;
                }

                if (chLink.Length != 0)
                    for (var x = 0; x < chLink.Length; x++)
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIM_RMS)
                                ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[chLink[x]].ratio = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[chLink[x]].ratio = value;
                        }
                        else
                        {
                            if (limType == LimiterType.LIM_RMS)
                                DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[chLink[x]].ratio = value;
                            else
                                DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[chLink[x]].ratio = value;
                        }
            }
            else
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIM_RMS)
                        ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[modData.chindex].ratio = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[modData.chindex].ratio = value;
                }
                else
                {
                    if (limType == LimiterType.LIM_RMS)
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].ratio = value;
                    else
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].ratio = value;
                }

                if (chLink.Length != 0)
                    for (var x = 0; x < chLink.Length; x++)
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIM_RMS)
                                ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[chLink[x]].ratio = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[chLink[x]].ratio = value;
                        }
                        else
                        {
                            if (limType == LimiterType.LIM_RMS)
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[chLink[x]].ratio = value;
                            else
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[chLink[x]].ratio = value;
                        }
            }

            // Queued like threshold. UserRatio and the ratio steps in INC and DEC all reach the
            // DSP through this call.
            SendData(Limiter_Param_Type.RATIO);
        }
    }


    /// <summary>
    /// Attack, hold, release and knee follow the threshold pattern with ushort values: limType slot
    /// only, copied to linked channels, then queued through SendData.
    /// </summary>
    public ushort attack
    {
        get
        {
            if (modData.IOside == IO_SIDE.INPUT)
                if (modData.GroupID > 0)
                    if (limType == LimiterType.LIM_RMS)
                        return ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[modData.chindex].attack;
                    else
                        return ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[modData.chindex].attack;
                else if (limType == LimiterType.LIM_RMS)
                    return DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[modData.chindex].attack;
                else
                    return DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[modData.chindex].attack;
            if (modData.GroupID > 0)
                if (limType == LimiterType.LIM_RMS)
                    return ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[modData.chindex].attack;
                else
                    return ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[modData.chindex].attack;
            if (limType == LimiterType.LIM_RMS)
                return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].attack;
            return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].attack;
        }
        set
        {
            if (modData.IOside == IO_SIDE.INPUT)
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIM_RMS)
                        ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[modData.chindex].attack = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[modData.chindex].attack = value;
                }
                else
                {
                    if (limType == LimiterType.LIM_RMS)
                        DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[modData.chindex].attack = value;
                    else
                        DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[modData.chindex].attack = value;
                }

                if (chLink.Length != 0)
                    for (var x = 0; x < chLink.Length; x++)
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIM_RMS)
                                ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[chLink[x]].attack = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[chLink[x]].attack = value;
                        }
                        else
                        {
                            if (limType == LimiterType.LIM_RMS)
                                DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[chLink[x]].attack = value;
                            else
                                DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[chLink[x]].attack = value;
                        }
            }
            else
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIM_RMS)
                        ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[modData.chindex].attack = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[modData.chindex].attack = value;
                }
                else
                {
                    if (limType == LimiterType.LIM_RMS)
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].attack = value;
                    else
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].attack = value;
                }

                if (chLink.Length != 0)
                    for (var x = 0; x < chLink.Length; x++)
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIM_RMS)
                                ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[chLink[x]].attack = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[chLink[x]].attack =
                                    value;
                        }
                        else
                        {
                            if (limType == LimiterType.LIM_RMS)
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[chLink[x]].attack = value;
                            else
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[chLink[x]].attack = value;
                        }
            }

            // Queued under ATTACK; tmrTick serves it only on a tick where no threshold or ratio
            // change is pending.
            SendData(Limiter_Param_Type.ATTACK);
        }
    }


    /// <summary>
    /// Hold value for the limType slot; its setter mirrors attack and queues HOLD.
    /// </summary>
    public ushort hold
    {
        get
        {
            if (modData.IOside == IO_SIDE.INPUT)
                if (modData.GroupID > 0)
                    if (limType == LimiterType.LIM_RMS)
                        return ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[modData.chindex].hold;
                    else
                        return ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[modData.chindex].hold;
                else if (limType == LimiterType.LIM_RMS)
                    return DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[modData.chindex].hold;
                else
                    return DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[modData.chindex].hold;
            if (modData.GroupID > 0)
                if (limType == LimiterType.LIM_RMS)
                    return ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[modData.chindex].hold;
                else
                    return ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[modData.chindex].hold;
            if (limType == LimiterType.LIM_RMS)
                return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].hold;
            return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].hold;
        }
        set
        {
            if (modData.IOside == IO_SIDE.INPUT)
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIM_RMS)
                        ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[modData.chindex].hold = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[modData.chindex].hold = value;
                }
                else
                {
                    if (limType == LimiterType.LIM_RMS)
                        DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[modData.chindex].hold = value;
                    else
                        DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[modData.chindex].hold = value;
                }

                if (chLink.Length != 0)
                    for (var x = 0; x < chLink.Length; x++)
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIM_RMS)
                                ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[chLink[x]].hold = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[chLink[x]].hold = value;
                        }
                        else
                        {
                            if (limType == LimiterType.LIM_RMS)
                                DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[chLink[x]].hold = value;
                            else
                                DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[chLink[x]].hold = value;
                        }
            }
            else
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIM_RMS)
                        ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[modData.chindex].hold = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[modData.chindex].hold = value;
                }
                else
                {
                    if (limType == LimiterType.LIM_RMS)
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].hold = value;
                    else
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].hold = value;
                }

                if (chLink.Length != 0)
                    for (var x = 0; x < chLink.Length; x++)
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIM_RMS)
                                ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[chLink[x]].hold = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[chLink[x]].hold = value;
                        }
                        else
                        {
                            if (limType == LimiterType.LIM_RMS)
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[chLink[x]].hold = value;
                            else
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[chLink[x]].hold = value;
                        }
            }

            // HOLD is fourth in tmrTick's order, after threshold, ratio and attack.
            SendData(Limiter_Param_Type.HOLD);
        }
    }


    /// <summary>
    /// Release value for the limType slot; a set goes to this channel and its links and queues
    /// RELEASE.
    /// </summary>
    public ushort release
    {
        get
        {
            if (modData.IOside == IO_SIDE.INPUT)
                if (modData.GroupID > 0)
                    if (limType == LimiterType.LIM_RMS)
                        return ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[modData.chindex].release;
                    else
                        return ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[modData.chindex].release;
                else if (limType == LimiterType.LIM_RMS)
                    return DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[modData.chindex].release;
                else
                    return DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[modData.chindex].release;
            if (modData.GroupID > 0)
                if (limType == LimiterType.LIM_RMS)
                    return ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[modData.chindex].release;
                else
                    return ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[modData.chindex].release;
            if (limType == LimiterType.LIM_RMS)
                return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].release;
            return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].release;
        }
        set
        {
            if (modData.IOside == IO_SIDE.INPUT)
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIM_RMS)
                        ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[modData.chindex].release = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[modData.chindex].release =
                            value;
                }
                else
                {
                    if (limType == LimiterType.LIM_RMS)
                        DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[modData.chindex].release = value;
                    else
                        DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[modData.chindex].release = value;
                }

                if (chLink.Length != 0)
                    for (var x = 0; x < chLink.Length; x++)
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIM_RMS)
                                ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[chLink[x]].release =
                                    value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[chLink[x]].release =
                                    value;
                        }
                        else
                        {
                            if (limType == LimiterType.LIM_RMS)
                                DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[chLink[x]].release = value;
                            else
                                DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[chLink[x]].release = value;
                        }
            }
            else
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIM_RMS)
                        ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[modData.chindex].release = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[modData.chindex].release = value;
                }
                else
                {
                    if (limType == LimiterType.LIM_RMS)
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].release = value;
                    else
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].release = value;
                }

                if (chLink.Length != 0)
                    for (var x = 0; x < chLink.Length; x++)
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIM_RMS)
                                ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[chLink[x]].release =
                                    value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[chLink[x]].release =
                                    value;
                        }
                        else
                        {
                            if (limType == LimiterType.LIM_RMS)
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[chLink[x]].release = value;
                            else
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[chLink[x]].release = value;
                        }
            }

            // RELEASE is served only after the four earlier kinds have no pending count.
            SendData(Limiter_Param_Type.RELEASE);
        }
    }

    /// <summary>
    /// Knee value for the limType slot; a set mirrors the others and queues KNEE, the last kind
    /// tmrTick checks.
    /// </summary>
    public ushort knee
    {
        get
        {
            if (modData.IOside == IO_SIDE.INPUT)
                if (modData.GroupID > 0)
                    if (limType == LimiterType.LIM_RMS)
                        return ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[modData.chindex].knee;
                    else
                        return ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[modData.chindex].knee;
                else if (limType == LimiterType.LIM_RMS)
                    return DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[modData.chindex].knee;
                else
                    return DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[modData.chindex].knee;
            if (modData.GroupID > 0)
                if (limType == LimiterType.LIM_RMS)
                    return ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[modData.chindex].knee;
                else
                    return ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[modData.chindex].knee;
            if (limType == LimiterType.LIM_RMS)
                return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].knee;
            return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].knee;
        }
        set
        {
            if (modData.IOside == IO_SIDE.INPUT)
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIM_RMS)
                        ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[modData.chindex].knee = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[modData.chindex].knee = value;
                }
                else
                {
                    if (limType == LimiterType.LIM_RMS)
                        DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[modData.chindex].knee = value;
                    else
                        DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[modData.chindex].knee = value;
                }

                if (chLink.Length != 0)
                    for (var x = 0; x < chLink.Length; x++)
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIM_RMS)
                                ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[chLink[x]].knee = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[chLink[x]].knee = value;
                        }
                        else
                        {
                            if (limType == LimiterType.LIM_RMS)
                                DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[chLink[x]].knee = value;
                            else
                                DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[chLink[x]].knee = value;
                        }
            }
            else
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIM_RMS)
                        ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[modData.chindex].knee = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[modData.chindex].knee = value;
                }
                else
                {
                    if (limType == LimiterType.LIM_RMS)
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].knee = value;
                    else
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].knee = value;
                }

                if (chLink.Length != 0)
                    for (var x = 0; x < chLink.Length; x++)
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIM_RMS)
                                ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[chLink[x]].knee = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[chLink[x]].knee = value;
                        }
                        else
                        {
                            if (limType == LimiterType.LIM_RMS)
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[chLink[x]].knee = value;
                            else
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[chLink[x]].knee = value;
                        }
            }

            SendData(Limiter_Param_Type.KNEE);
        }
    }

    /// <summary>
    /// Raw type byte of the limiter slot, also exposed as an enum through dynamicType. Like
    /// threshold it is kept per limiter kind, but a change is sent at once instead of being queued.
    /// </summary>
    public byte type
    {
        get
        {
            if (modData.IOside == IO_SIDE.INPUT)
                if (modData.GroupID > 0)
                    if (limType == LimiterType.LIM_RMS)
                        return ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[modData.chindex].type;
                    else
                        return ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[modData.chindex].type;
                else if (limType == LimiterType.LIM_RMS)
                    return DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[modData.chindex].type;
                else
                    return DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[modData.chindex].type;
            if (modData.GroupID > 0)
                if (limType == LimiterType.LIM_RMS)
                    return ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[modData.chindex].type;
                else
                    return ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[modData.chindex].type;
            if (limType == LimiterType.LIM_RMS)
                return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].type;
            return DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].type;
        }
        set
        {
            if (modData.IOside == IO_SIDE.INPUT)
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIM_RMS)
                        ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[modData.chindex].type = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[modData.chindex].type = value;
                }
                else
                {
                    if (limType == LimiterType.LIM_RMS)
                        DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[modData.chindex].type = value;
                    else
                        DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[modData.chindex].type = value;
                }

                if (chLink.Length != 0)
                    for (var x = 0; x < chLink.Length; x++)
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIM_RMS)
                                ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_RMS[chLink[x]].type = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].Input_Dynamic_Peak[chLink[x]].type = value;
                        }
                        else
                        {
                            if (limType == LimiterType.LIM_RMS)
                                DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_2[chLink[x]].type = value;
                            else
                                DSPdata.arrDetail[modData.DeviceID].Input_Dynamic_1[chLink[x]].type = value;
                        }
            }
            else
            {
                if (modData.GroupID > 0)
                {
                    if (limType == LimiterType.LIM_RMS)
                        ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[modData.chindex].type = value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[modData.chindex].type = value;
                }
                else
                {
                    if (limType == LimiterType.LIM_RMS)
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].type = value;
                    else
                        DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].type = value;
                }

                if (chLink.Length != 0)
                    for (var x = 0; x < chLink.Length; x++)
                        if (modData.GroupID > 0)
                        {
                            if (limType == LimiterType.LIM_RMS)
                                ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_RMS[chLink[x]].type = value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].Output_Dynamic_Peak[chLink[x]].type = value;
                        }
                        else
                        {
                            if (limType == LimiterType.LIM_RMS)
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[chLink[x]].type = value;
                            else
                                DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[chLink[x]].type = value;
                        }
            }

            // Immediate send with limType. SendData is not called, so no counter changes and the
            // timer is not started by a type change.
            ManageDSP.LIMITER_SEND(modData, Limiter_Param_Type.TYPE, limType);
        }
    }

    /// <summary>
    /// Raises one parameter by a single step if it is still below its upper bound. Each step goes
    /// through the property setter, so linked channels follow and a send is queued. Commands other
    /// than the six handled here do nothing.
    /// </summary>
    public void INC(DataStruct.DynamicsCMD cmd)
    {
        if (cmd == DataStruct.DynamicsCMD.DYNAMICS_THRESHOLD)
        {
            // The bound is checked on the value before the step. For example, a threshold of -10
            // becomes -9 as long as ThreshMax is above -10.
            if (Threshold < DynamicConstaint.ThreshMax) Threshold += 1;
        }
        else if (cmd == DataStruct.DynamicsCMD.DYNAMICS_RATIO)
        {
            // Ratio steps in user units. A raw 250 reads as 2.5, becomes 3.5 and is stored as 350,
            // so one INC moves the raw ratio by 100.
            if (UserRatio < DynamicConstaint.RatioMax) UserRatio += 1;
        }
        else if (cmd == DataStruct.DynamicsCMD.DYNAMICS_ATTACK)
        {
            if (attack < DynamicConstaint.AttackMax) attack += 1;
        }
        else if (cmd == DataStruct.DynamicsCMD.DYNAMICS_HOLD)
        {
            // Attack, hold, release and knee step by one raw unit each, with no scaling like
            // ratio's.
            if (hold < DynamicConstaint.HoldMax) hold += 1;
        }
        else if (cmd == DataStruct.DynamicsCMD.DYNAMICS_RELEASE)
        {
            if (release < DynamicConstaint.ReleaseMax) release += 1;
        }
        else if (cmd == DataStruct.DynamicsCMD.DYNAMICS_KNEE)
        {
            if (knee < DynamicConstaint.KneeMax) knee += 1;
        }
    }

    /// <summary>
    /// Mirror of INC: lowers one parameter by one step only while it is above its lower bound, with
    /// the same setter side effects, linked-channel copy and queued send.
    /// </summary>
    public void DEC(DataStruct.DynamicsCMD cmd)
    {
        if (cmd == DataStruct.DynamicsCMD.DYNAMICS_THRESHOLD)
        {
            if (Threshold > DynamicConstaint.ThreshMin) Threshold -= 1;
        }
        else if (cmd == DataStruct.DynamicsCMD.DYNAMICS_RATIO)
        {
            // Lowers ratio by 1.0 in user units, which is 100 raw: a raw 350 reads as 3.5, becomes
            // 2.5 and is stored as 250.
            if (UserRatio > DynamicConstaint.RatioMin) UserRatio -= 1;
        }
        else if (cmd == DataStruct.DynamicsCMD.DYNAMICS_ATTACK)
        {
            if (attack > DynamicConstaint.AttackMin) attack -= 1;
        }
        else if (cmd == DataStruct.DynamicsCMD.DYNAMICS_HOLD)
        {
            if (hold > DynamicConstaint.HoldMin) hold -= 1;
        }
        else if (cmd == DataStruct.DynamicsCMD.DYNAMICS_RELEASE)
        {
            if (release > DynamicConstaint.ReleaseMin) release -= 1;
        }
        else if (cmd == DataStruct.DynamicsCMD.DYNAMICS_KNEE)
        {
            if (knee > DynamicConstaint.KneeMin) knee -= 1;
        }
    }

    /// <summary>
    /// User view of ratio: raw 250 reads as 2.5. Setting rounds to one decimal first, so 2.46
    /// becomes 2.5 and stores 250; the scaled value is rounded before the cast to ushort. There is
    /// no range check, so negative or very large inputs must be kept out by callers.
    /// </summary>
    public double UserRatio
    {
        get => ratio / 100.0;
        set
        {
            var setValue = Math.Round(value, 1);
            ratio = (ushort)Math.Round(setValue * 100.0);
        }
    }

    /// <summary>
    /// Enum view of type. Setting it goes through type's setter and so triggers the immediate TYPE
    /// send and the linked-channel copy.
    /// </summary>
    public DynamicsType dynamicType
    {
        get => (DynamicsType)type;
        set => type = (byte)value;
    }

    /// <summary>
    /// Marks a parameter as changed and makes sure the drain timer is running; it never talks to
    /// the DSP itself. Kinds outside the six cases, such as BYPASS or TYPE, change no counter but
    /// still start the timer if it is idle.
    /// </summary>
    public void SendData(Limiter_Param_Type typ)
    {
        switch (typ)
        {
            case Limiter_Param_Type.THRESHOLD:
                ThreshCount++;
                break;
            case Limiter_Param_Type.RATIO:
                RatioCount++;
                break;
            case Limiter_Param_Type.ATTACK:
                Attcount++;
                break;
            case Limiter_Param_Type.HOLD:
                HoldCount++;
                break;
            case Limiter_Param_Type.RELEASE:
                ReleaseCount++;
                break;
            case Limiter_Param_Type.KNEE:
                KneeCount++;
                break;
        }

        // A tmrCount of zero is the only sign that no timer exists. Setting it to 1 before
        // creating the timer keeps the next call from starting another one.
        if (tmrCount == 0)
        {
            tmrCount++;
            // A due time of 0 runs the first tick immediately, then every 250 ms on a thread-pool
            // thread, so tmrTick can run at the same time as the setters that bump the counters.
            TickTimmer = new Timer(tmrTick, null, 0, 250);
        }
    }

    /// <summary>
    /// Sends at most one parameter kind per tick, in a fixed order: threshold, ratio, attack, hold,
    /// release, knee. For example, with threshold and knee both pending, the first tick sends
    /// threshold and the next sends knee. A tick with nothing pending counts toward shutting the
    /// timer down.
    /// </summary>
    private void tmrTick(object timState)
    {
        // A pending threshold uses up the whole tick, even when its send is skipped because an
        // earlier callback is still sending it, so later kinds wait for the next tick.
        if (ThreshCount > 0)
        {
            if (!SendingThresh)
            {
                SendingThresh = true;
                // The count is cleared before the send, so a change that arrives while the send is
                // running stays queued for the next tick.
                if (Interlocked.Exchange(ref ThreshCount, 0) > 0)
                    ManageDSP.LIMITER_SEND(modData, Limiter_Param_Type.THRESHOLD, limType);
                // The flag is cleared as soon as the send returns, so a following tick can send
                // threshold again if more sets arrived in the meantime.
                SendingThresh = false;
            }
        }
        else if (RatioCount > 0)
        {
            // Ratio uses the same busy flag and counter swap as threshold. The swap's result is
            // checked again in case another tick has already taken the count.
            if (!SendingRatio)
            {
                SendingRatio = true;
                if (Interlocked.Exchange(ref RatioCount, 0) > 0)
                    ManageDSP.LIMITER_SEND(modData, Limiter_Param_Type.RATIO, limType);
                SendingRatio = false;
            }
        }
        else if (Attcount > 0)
        {
            if (!SendingAtt)
            {
                SendingAtt = true;
                // Attack, hold, release and knee below repeat this flag-and-swap step with their
                // own fields and parameter kind.
                if (Interlocked.Exchange(ref Attcount, 0) > 0)
                    ManageDSP.LIMITER_SEND(modData, Limiter_Param_Type.ATTACK, limType);
                SendingAtt = false;
            }
        }
        else if (HoldCount > 0)
        {
            if (!SendingHold)
            {
                SendingHold = true;
                if (Interlocked.Exchange(ref HoldCount, 0) > 0)
                    ManageDSP.LIMITER_SEND(modData, Limiter_Param_Type.HOLD, limType);
                SendingHold = false;
            }
        }
        else if (ReleaseCount > 0)
        {
            if (!SendingRelease)
            {
                SendingRelease = true;
                if (Interlocked.Exchange(ref ReleaseCount, 0) > 0)
                    ManageDSP.LIMITER_SEND(modData, Limiter_Param_Type.RELEASE, limType);
                SendingRelease = false;
            }
        }
        else if (KneeCount > 0)
        {
            // Knee is reached only on a tick where all five earlier counters are zero.
            if (!SendingKnee)
            {
                SendingKnee = true;
                if (Interlocked.Exchange(ref KneeCount, 0) > 0)
                    ManageDSP.LIMITER_SEND(modData, Limiter_Param_Type.KNEE, limType);
                SendingKnee = false;
            }
        }
        else if (tmrCount > 30)
        {
            // Runs once the idle count passes 30. The timer starts with tmrCount 1, so 30 idle
            // ticks bring it to 31 and the next idle tick disposes it, about 31 × 250 ms ≈ 7.75 s
            // of idle time in total. Resetting tmrCount to 0 lets the next SendData create a fresh
            // timer.
            TickTimmer.Dispose();
            tmrCount = 0;
        }
        else
        {
            // Idle tick: no counter is pending, so this only moves the timer one step closer to
            // disposal.
            tmrCount++;
        }
    }

    /// <summary>
    /// Re-reads the link list for the current header. Call it after channel links change, because
    /// setters use chLink as it was last fetched.
    /// </summary>
    public void UpdateData()
    {
        chLink = ManageDSP.GetChannelLink(modData);
    }

    /// <summary>
    /// Binds the instance to a new header and limiter kind and fetches its links. Counters, busy
    /// flags and any running timer are left as they are.
    /// </summary>
    public void InitialData(tag_module_header hdr, LimiterType typ)
    {
        modData = hdr;
        limType = typ;
        chLink = ManageDSP.GetChannelLink(modData);
    }

    /// <summary>
    /// Leaves modData at tag_module_header(0), limType at its default and chLink null, so
    /// InitialData must run before any setter is used.
    /// </summary>
    public Limiter_EXP_DATA()
    {
    }

    /// <summary>
    /// Does the same setup as InitialData at construction, so the instance is ready for reads and
    /// writes once GetChannelLink returns.
    /// </summary>
    public Limiter_EXP_DATA(tag_module_header hdr, LimiterType typ)
    {
        modData = hdr;
        limType = typ;
        chLink = ManageDSP.GetChannelLink(modData);
    }
}
