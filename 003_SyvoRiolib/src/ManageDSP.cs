/*
 * Copies one processing block of a channel (EQ, high-pass, low-pass, peak limiter, RMS limiter,
 * graphic EQ or delay) into the shared static buffer tmp_DSP_Param, and later writes that buffer
 * back onto a target channel and onto every channel linked to it. Each method picks its data store
 * from the header's GroupID: a positive value addresses ManageGroup.arrGroupDevice, and anything
 * else addresses the device tables in DSPdata. Graphic EQ and port data live in DSPdata.arrDetail
 * instead of DSPdata.arrDevice. Link lookup returns the indices of the other channels whose Link
 * byte equals the target channel's nonzero Link value. PasteParam writes whatever the buffer holds
 * for the requested block, so the matching CopyParam call has to have filled that field first.
 */
namespace SyvoRio.lib;

using static SyvoRio.lib.DataStruct;
using static SyvoRio.lib.kStruct;

public partial class ManageDSP : ConnDSP
{
    public static tag_eq SysResetEQH;
    /// <summary>
    /// Single process-wide buffer shared by CopyParam and PasteParam. A copy overwrites only the
    /// field and enable flag of the block it handles, so fields for other blocks keep what earlier
    /// copies put there, and no code here ever sets an enable flag back to false.
    /// </summary>
    public static tag_Param_data tmp_DSP_Param;
    public static tag_Param_RES ManageParamRES;

    /// <summary>
    /// Reads the block named by mod from the channel hdr.chindex on side hdr.IOside and stores it
    /// in tmp_DSP_Param, setting that block's enable flag. Combinations the code has no branch for
    /// change nothing: LPF, PEAK_LIMIT and RMS_LIMIT on an input channel, any side other than INPUT
    /// or OUTPUT, and CHANNEL_MODULE.
    /// </summary>
    public static void CopyParam(tag_module_header hdr, MODULE_TYPE mod)
    {
        // EQ exists on both inputs and outputs and goes through copyEQ before it is stored in the
        // buffer.
        if(mod == MODULE_TYPE.EQ)
        {
            // A GroupID of zero or below means the header addresses a single device, looked up by
            // DeviceID, rather than a group.
            if(hdr.GroupID > 0)
            {
                if(hdr.IOside == IOside.INPUT)
                {
                    tag_eq eq = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].EQ;
                    tmp_DSP_Param.EQ = copyEQ(eq);
                    tmp_DSP_Param.EQ_enable = true;
                }
                else if(hdr.IOside == IOside.OUTPUT)
                {
                    tag_eq eq = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].EQ;
                    tmp_DSP_Param.EQ = copyEQ(eq);
                    tmp_DSP_Param.EQ_enable = true;
                }
            }
            else
            {
                if(hdr.IOside == IOside.INPUT)
                {
                    tag_eq eq = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].EQ;
                    tmp_DSP_Param.EQ = copyEQ(eq);
                    tmp_DSP_Param.EQ_enable = true;
                }
                else if(hdr.IOside == IOside.OUTPUT)
                {
                    tag_eq eq = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].EQ;
                    tmp_DSP_Param.EQ = copyEQ(eq);
                    tmp_DSP_Param.EQ_enable = true;
                }
            }
        }
        else if(mod == MODULE_TYPE.HPF)
        {
            if(hdr.GroupID > 0)
            {
                if(hdr.IOside == IOside.INPUT)
                {
                    // Input channels keep their high-pass filter in their own HPF record. A fresh
                    // tag_crossover is built, and only its highpass part is filled from that
                    // record. Its other fields keep whatever new() gives them.
                    tag_crossover Crossover = new();
                    Crossover.highpass = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].HPF.highpass;
                    tmp_DSP_Param.HPF = Crossover;
                    tmp_DSP_Param.HPF_enable = true;
                }
                else if(hdr.IOside == IOside.OUTPUT)
                {
                    tag_crossover Crossover = new();
                    // Output channels keep high-pass and low-pass together in XOVER, so only the
                    // highpass half is taken. Because both sides store the result as
                    // tag_crossover.highpass, a high-pass filter copied from an input can be
                    // pasted onto an output, and the other way round.
                    Crossover.highpass = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].XOVER.highpass;
                    tmp_DSP_Param.HPF = Crossover;
                    tmp_DSP_Param.HPF_enable = true;
                }
            }
            else
            {
                if(hdr.IOside == IOside.INPUT)
                {
                    tag_crossover Crossover = new();
                    Crossover.highpass = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].HPF.highpass;
                    tmp_DSP_Param.HPF = Crossover;
                    tmp_DSP_Param.HPF_enable = true;
                }
                else if(hdr.IOside == IOside.OUTPUT)
                {
                    tag_crossover Crossover = new();
                    Crossover.highpass = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].XOVER.highpass;
                    tmp_DSP_Param.HPF = Crossover;
                    tmp_DSP_Param.HPF_enable = true;
                }
            }
        }
        else if(mod == MODULE_TYPE.LPF)
        {
            // The low-pass filter is read only from output channels, from XOVER.lowpass. A request
            // for an input channel leaves LPF and LPF_enable untouched.
            if(hdr.GroupID > 0)
            {
                if(hdr.IOside == IOside.OUTPUT)
                {
                    tag_crossover Crossover = new();
                    Crossover.lowpass = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].XOVER.lowpass;
                    tmp_DSP_Param.LPF = Crossover;
                    tmp_DSP_Param.LPF_enable = true;
                }
            }
            else
            {
                if(hdr.IOside == IOside.OUTPUT)
                {
                    tag_crossover Crossover = new();
                    Crossover.lowpass = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].XOVER.lowpass;
                    tmp_DSP_Param.LPF = Crossover;
                    tmp_DSP_Param.LPF_enable = true;
                }
            }
        }
        else if(mod == MODULE_TYPE.PEAK_LIMIT)
        {
            if(hdr.GroupID > 0)
            {
                // The peak limiter exists only on outputs. It is assigned straight from the
                // channel record, not passed through a copy helper. PasteParam does use
                // copyDynamic when it writes the value back.
                if(hdr.IOside == IOside.OUTPUT)
                {
                    tag_dynamic Dynamic = new();
                    Dynamic = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit;
                    tmp_DSP_Param.PEAK_limit = Dynamic;
                    tmp_DSP_Param.PEAK_enable = true;
                }
            }
            else
            {
                if(hdr.IOside == IOside.OUTPUT)
                {
                    tag_dynamic Dynamic = new();
                    Dynamic = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit;
                    tmp_DSP_Param.PEAK_limit = Dynamic;
                    tmp_DSP_Param.PEAK_enable = true;
                }
            }
        }
        else if(mod == MODULE_TYPE.RMS_LIMIT)
        {
            if(hdr.GroupID > 0)
            {
                // Same shape as the peak-limiter branch, but it reads rms_limit into RMS_limit and
                // sets RMS_enable.
                if(hdr.IOside == IOside.OUTPUT)
                {
                    tag_dynamic Dynamic = new();
                    Dynamic = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit;
                    tmp_DSP_Param.RMS_limit = Dynamic;
                    tmp_DSP_Param.RMS_enable = true;
                }
            }
            else
            {
                if(hdr.IOside == IOside.OUTPUT)
                {
                    tag_dynamic Dynamic = new();
                    Dynamic = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit;
                    tmp_DSP_Param.RMS_limit = Dynamic;
                    tmp_DSP_Param.RMS_enable = true;
                }
            }
        }
        else if(mod == MODULE_TYPE.GEQ)
        {
            // For groups, the graphic EQ comes from the group's Input_GEQ or Output_GEQ arrays.
            // For devices it comes from DSPdata.arrDetail, not arrDevice, indexed by channel.
            if(hdr.GroupID > 0)
            {
                if(hdr.IOside == IOside.INPUT)
                {
                    tmp_DSP_Param.GEQ = copyGEQ(ManageGroup.arrGroupDevice[hdr.GroupID].Input_GEQ[hdr.chindex]);
                    tmp_DSP_Param.GEQ_enable = true;
                }
                else if(hdr.IOside == IOside.OUTPUT)
                {
                    tmp_DSP_Param.GEQ = copyGEQ(ManageGroup.arrGroupDevice[hdr.GroupID].Output_GEQ[hdr.chindex]);
                    tmp_DSP_Param.GEQ_enable = true;
                }
            }
            else
            {
                if(hdr.IOside == IOside.INPUT)
                {
                    tmp_DSP_Param.GEQ = copyGEQ(DSPdata.arrDetail[hdr.DeviceID].Input_GEQ[hdr.chindex]);
                    tmp_DSP_Param.GEQ_enable = true;
                }
                else if(hdr.IOside == IOside.OUTPUT)
                {
                    tmp_DSP_Param.GEQ = copyGEQ(DSPdata.arrDetail[hdr.DeviceID].Output_GEQ[hdr.chindex]);
                    tmp_DSP_Param.GEQ_enable = true;
                }
            }
        }
        else if(mod == MODULE_TYPE.CHANNEL_MODULE)
        {
        }
        else if(mod == MODULE_TYPE.DELAY)
        {
            // Delay exists on both sides and is passed through copyDelay, like EQ and GEQ.
            if(hdr.GroupID > 0)
            {
                if(hdr.IOside == IOside.INPUT)
                {
                    tmp_DSP_Param.delay = copyDelay(ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Delay);
                    tmp_DSP_Param.Delay_enable = true;
                }
                else if(hdr.IOside == IOside.OUTPUT)
                {
                    tmp_DSP_Param.delay = copyDelay(ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Delay);
                    tmp_DSP_Param.Delay_enable = true;
                }
            }
            else
            {
                if(hdr.IOside == IOside.INPUT)
                {
                    tmp_DSP_Param.delay = copyDelay(DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Delay);
                    tmp_DSP_Param.Delay_enable = true;
                }
                else if(hdr.IOside == IOside.OUTPUT)
                {
                    tmp_DSP_Param.delay = copyDelay(DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Delay);
                    tmp_DSP_Param.Delay_enable = true;
                }
            }
        }
    }

    /// <summary>
    /// Writes the buffered block onto channel hdr.chindex and then onto each channel returned by
    /// GetChannelLink, calling the copy helper again for every write. The _enable flags are not
    /// checked, so an empty buffer field is written as it stands.
    /// </summary>
    public static void PasteParam(tag_module_header hdr, MODULE_TYPE mod)
    {
        // The link list leaves out hdr.chindex itself, so the target is written once before the
        // loop. Example: if output links are [2,2,0,2] and chindex is 0, the list is [1,3].
        // Channels 0, 1 and 3 then receive the block, and channel 2 keeps its own.
        var chanells = GetChannelLink(hdr);
        // The loops index the same InputData or OutputData array with the returned indices. This
        // relies on the link list being computed for the same side and store as the target.
        if(mod == MODULE_TYPE.EQ)
        {
            if(hdr.GroupID > 0)
            {
                if(hdr.IOside == IOside.INPUT)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].EQ = copyEQ(tmp_DSP_Param.EQ);
                    for(int i = 0; i < chanells.Length; i++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[chanells[i]].EQ = copyEQ(tmp_DSP_Param.EQ);
                }
                else if(hdr.IOside == IOside.OUTPUT)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].EQ = copyEQ(tmp_DSP_Param.EQ);
                    for(int i = 0; i < chanells.Length; i++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[chanells[i]].EQ = copyEQ(tmp_DSP_Param.EQ);
                }
            }
            else
            {
                if(hdr.IOside == IOside.INPUT)
                {
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].EQ = copyEQ(tmp_DSP_Param.EQ);
                    for(int i = 0; i < chanells.Length; i++)
                        DSPdata.arrDevice[hdr.DeviceID].InputData[chanells[i]].EQ = copyEQ(tmp_DSP_Param.EQ);
                }
                else if(hdr.IOside == IOside.OUTPUT)
                {
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].EQ = copyEQ(tmp_DSP_Param.EQ);
                    for(int i = 0; i < chanells.Length; i++)
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[chanells[i]].EQ = copyEQ(tmp_DSP_Param.EQ);
                }
            }
        }
        // The HPF branch starts with a plain if rather than else-if, but mod can match only one
        // value, so at most one branch of the chain still runs.
        if(mod == MODULE_TYPE.HPF)
        {
            if(hdr.GroupID > 0)
            {
                if(hdr.IOside == IOside.INPUT)
                {
                    // On inputs the whole HPF record is replaced by the buffered crossover. On
                    // outputs the next branch writes only XOVER.highpass.
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].HPF = copyXover(tmp_DSP_Param.HPF);
                    for(int i = 0; i < chanells.Length; i++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[chanells[i]].HPF = copyXover(tmp_DSP_Param.HPF);
                }
                else if(hdr.IOside == IOside.OUTPUT)
                {
                    // Only the highpass half of XOVER is replaced, so the output's existing
                    // low-pass settings survive the paste.
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].XOVER.highpass = copyXover(tmp_DSP_Param.HPF).highpass;
                    for(int i = 0; i < chanells.Length; i++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[chanells[i]].XOVER.highpass = copyXover(tmp_DSP_Param.HPF).highpass;
                }
            }
            else
            {
                if(hdr.IOside == IOside.INPUT)
                {
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].HPF = copyXover(tmp_DSP_Param.HPF);
                    for(int i = 0; i < chanells.Length; i++)
                        DSPdata.arrDevice[hdr.DeviceID].InputData[chanells[i]].HPF = copyXover(tmp_DSP_Param.HPF);
                }
                else if(hdr.IOside == IOside.OUTPUT)
                {
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].XOVER.highpass = copyXover(tmp_DSP_Param.HPF).highpass;
                    for(int i = 0; i < chanells.Length; i++)
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[chanells[i]].XOVER.highpass = copyXover(tmp_DSP_Param.HPF).highpass;
                }
            }
        }
        else if(mod == MODULE_TYPE.LPF)
        {
            // Low-pass paste targets only outputs and writes XOVER.lowpass, keeping the high-pass
            // half. An input-side paste does nothing.
            if(hdr.GroupID > 0)
            {
                if(hdr.IOside == IOside.OUTPUT)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].XOVER.lowpass = copyXover(tmp_DSP_Param.LPF).lowpass;
                    for(int i = 0; i < chanells.Length; i++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[chanells[i]].XOVER.lowpass = copyXover(tmp_DSP_Param.LPF).lowpass;
                }
            }
            else
            {
                if(hdr.IOside == IOside.OUTPUT)
                {
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].XOVER.lowpass = copyXover(tmp_DSP_Param.LPF).lowpass;
                    for(int i = 0; i < chanells.Length; i++)
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[chanells[i]].XOVER.lowpass = copyXover(tmp_DSP_Param.LPF).lowpass;
                }
            }
        }
        else if(mod == MODULE_TYPE.PEAK_LIMIT)
        {
            // Limiter paste runs only on output channels, matching CopyParam, and each write gets
            // its own copyDynamic result.
            if(hdr.GroupID > 0)
            {
                if(hdr.IOside == IOside.OUTPUT)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].peak_limit = copyDynamic(tmp_DSP_Param.PEAK_limit);
                    for(int i = 0; i < chanells.Length; i++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[chanells[i]].peak_limit = copyDynamic(tmp_DSP_Param.PEAK_limit);
                }
            }
            else
            {
                if(hdr.IOside == IOside.OUTPUT)
                {
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].peak_limit = copyDynamic(tmp_DSP_Param.PEAK_limit);
                    for(int i = 0; i < chanells.Length; i++)
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[chanells[i]].peak_limit = copyDynamic(tmp_DSP_Param.PEAK_limit);
                }
            }
        }
        else if(mod == MODULE_TYPE.RMS_LIMIT)
        {
            // RMS limiter paste mirrors the peak-limiter branch, using rms_limit and RMS_limit.
            if(hdr.GroupID > 0)
            {
                if(hdr.IOside == IOside.OUTPUT)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].rms_limit = copyDynamic(tmp_DSP_Param.RMS_limit);
                    for(int i = 0; i < chanells.Length; i++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[chanells[i]].rms_limit = copyDynamic(tmp_DSP_Param.RMS_limit);
                }
            }
            else
            {
                if(hdr.IOside == IOside.OUTPUT)
                {
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].rms_limit = copyDynamic(tmp_DSP_Param.RMS_limit);
                    for(int i = 0; i < chanells.Length; i++)
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[chanells[i]].rms_limit = copyDynamic(tmp_DSP_Param.RMS_limit);
                }
            }
        }
        else if(mod == MODULE_TYPE.GEQ)
        {
            // Graphic EQ is pasted only for single devices. When GroupID is positive this branch
            // does nothing, even though CopyParam can read a group's GEQ.
            if(hdr.GroupID <= 0)
            {
                if(hdr.IOside == IOside.INPUT)
                {
                    DSPdata.arrDetail[hdr.DeviceID].Input_GEQ[hdr.chindex] = copyGEQ(tmp_DSP_Param.GEQ);
                    for(int i = 0; i < chanells.Length; i++)
                        DSPdata.arrDetail[hdr.DeviceID].Input_GEQ[chanells[i]] = copyGEQ(tmp_DSP_Param.GEQ);
                }
                else if(hdr.IOside == IOside.OUTPUT)
                {
                    DSPdata.arrDetail[hdr.DeviceID].Output_GEQ[hdr.chindex] = copyGEQ(tmp_DSP_Param.GEQ);
                    for(int i = 0; i < chanells.Length; i++)
                        DSPdata.arrDetail[hdr.DeviceID].Output_GEQ[chanells[i]] = copyGEQ(tmp_DSP_Param.GEQ);
                }
            }
        }
        else if(mod == MODULE_TYPE.DELAY)
        {
            // Delay paste covers both sides for groups and devices, through copyDelay.
            if(hdr.GroupID > 0)
            {
                if(hdr.IOside == IOside.INPUT)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Delay = copyDelay(tmp_DSP_Param.delay);
                    for(int i = 0; i < chanells.Length; i++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].InputData[chanells[i]].Delay = copyDelay(tmp_DSP_Param.delay);
                }
                else if(hdr.IOside == IOside.OUTPUT)
                {
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Delay = copyDelay(tmp_DSP_Param.delay);
                    for(int i = 0; i < chanells.Length; i++)
                        ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[chanells[i]].Delay = copyDelay(tmp_DSP_Param.delay);
                }
            }
            else
            {
                if(hdr.IOside == IOside.INPUT)
                {
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Delay = copyDelay(tmp_DSP_Param.delay);
                    for(int i = 0; i < chanells.Length; i++)
                        DSPdata.arrDevice[hdr.DeviceID].InputData[chanells[i]].Delay = copyDelay(tmp_DSP_Param.delay);
                }
                else if(hdr.IOside == IOside.OUTPUT)
                {
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Delay = copyDelay(tmp_DSP_Param.delay);
                    for(int i = 0; i < chanells.Length; i++)
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[chanells[i]].Delay = copyDelay(tmp_DSP_Param.delay);
                }
            }
        }
        else if(mod == MODULE_TYPE.CHANNEL_MODULE)
        {
        }
    }

    /// <summary>
    /// Returns the indices of channels linked to the header's channel, not including that channel.
    /// Groups are resolved here by GetChannelLinkData. Devices are resolved by the GetCHlink method
    /// of the DSPdata.DeviceAr entry, which is a separate table from arrDevice.
    /// </summary>
    public static int[] GetChannelLink(tag_module_header modIND)
    {
        if(modIND.GroupID > 0)
            return GetChannelLinkData(modIND);

        return DSPdata.DeviceAr[modIND.DeviceID].GetCHlink(modIND.IOside, modIND.chindex);
    }
    /// <summary>
    /// Collects every other channel on the same side whose Link value equals the target's,
    /// returning an empty array when the target's Link is 0. It fills a buffer sized to the channel
    /// count and then copies the filled prefix into an exact-length result. Port sides are handled
    /// only for devices and use one index space with analog ports first and digital ports after
    /// them.
    /// </summary>
    public static int[] GetChannelLinkData(tag_module_header modIND)
    {
        // Returned as is on every early exit, so callers always get an array, possibly of length
        // zero, and never null from this method.
        int[] _resultLink = new int[0];
        // Counts matches and doubles as the next free slot in _resultLink. It is a byte, so the
        // count is held in the range 0 to 255.
        byte _linkNum = 0;
        int chNum;
        // Holds the target port's Link value. Only the port branches set and compare it, while the
        // DSP channel branches compare Link fields directly.
        byte linkNum = 0;
        // The target's position in the loop's index space. For a digital port it is shifted past
        // the analog ports below, so the self-skip test compares like with like.
        int _chindex = modIND.chindex;
        Device_Model tmpModel = new();

        // Model data supplies the port counts that the device port branches use to size and split
        // the combined index space.
        if(modIND.GroupID > 0)
            tmpModel = ManageGroup.arrGroupDevice[modIND.GroupID].ModelData;
        else
            tmpModel = DSPdata.arrDevice[modIND.DeviceID].ModelData;
        // Group branch: only INPUT, EQ_TONE and OUTPUT are resolved here. Any other side returns
        // an empty array.
        if(modIND.GroupID > 0)
        {
            if(modIND.IOside == IOside.INPUT || modIND.IOside == IOside.EQ_TONE)
            {
                // Link 0 marks an unlinked channel, so there is nothing to collect.
                if(ManageGroup.arrGroupDevice[modIND.GroupID].InputData[modIND.chindex].Link == 0)
                    return _resultLink;
                chNum = ManageGroup.arrGroupDevice[modIND.GroupID].ModelData.Input_DSP;
            }
            else if(modIND.IOside == IOside.OUTPUT)
            {
                if(ManageGroup.arrGroupDevice[modIND.GroupID].OutputData[modIND.chindex].Link == 0)
                    return _resultLink;
                chNum = ManageGroup.arrGroupDevice[modIND.GroupID].ModelData.Output_DSP;
            }
            else
                return _resultLink;
            // A buffer of chNum entries is always large enough, since at most chNum - 1 other
            // channels can match.
            _resultLink = new int[chNum];
            for(int i = 0; i < chNum; i++)
            {
                // The target itself always matches its own Link value, so it is skipped to keep it
                // out of the result.
                if(i != modIND.chindex)
                {
                    if(modIND.IOside == IOside.INPUT || modIND.IOside == IOside.EQ_TONE)
                    {
                        if(ManageGroup.arrGroupDevice[modIND.GroupID].InputData[modIND.chindex].Link == ManageGroup.arrGroupDevice[modIND.GroupID].InputData[i].Link)
                        {
                            _resultLink[_linkNum] = i;
                            _linkNum++;
                        }
                    }
                    else
                    {
                        if(ManageGroup.arrGroupDevice[modIND.GroupID].OutputData[modIND.chindex].Link == ManageGroup.arrGroupDevice[modIND.GroupID].OutputData[i].Link)
                        {
                            _resultLink[_linkNum] = i;
                            _linkNum++;
                        }
                    }
                }
            }
        }
        else
        {
            // Device branch: DSP channel sides use arrDevice, while port sides use arrDetail and
            // the model's port counts.
            if((modIND.IOside == IOside.INPUT) || (modIND.IOside == IOside.EQ_TONE))
            {
                if(DSPdata.arrDevice[modIND.DeviceID].InputData[modIND.chindex].Link == 0)
                    return _resultLink;
                chNum = DSPdata.arrDevice[modIND.DeviceID].ModelData.Input_DSP;
            }
            else if(modIND.IOside == IOside.OUTPUT)
            {
                if(DSPdata.arrDevice[modIND.DeviceID].OutputData[modIND.chindex].Link == 0)
                    return _resultLink;
                chNum = DSPdata.arrDevice[modIND.DeviceID].ModelData.Output_DSP;
            }
            else if(modIND.IOside == IOside.PORT_ANA_INPUT)
            {
                if(DSPdata.arrDetail[modIND.DeviceID].PortInputAnalog[modIND.chindex].Link == 0)
                    return _resultLink;
                // Analog ports keep their own indices, so _chindex stays equal to chindex.
                linkNum = DSPdata.arrDetail[modIND.DeviceID].PortInputAnalog[modIND.chindex].Link;
                chNum = tmpModel.input_port_analog;
            }
            else if(modIND.IOside == IOside.PORT_DIGITAL_INPUT)
            {
                if(DSPdata.arrDetail[modIND.DeviceID].PortInputDigital[modIND.chindex].Link == 0)
                    return _resultLink;
                linkNum = DSPdata.arrDetail[modIND.DeviceID].PortInputDigital[modIND.chindex].Link;
                // Digital ports follow the analog ports in the combined index. Example: with 4
                // analog inputs, digital input 1 sits at position 5.
                _chindex += tmpModel.input_port_analog;
                chNum = tmpModel.input_port_digital;
            }
            else if(modIND.IOside == IOside.PORT_ANA_OUTPUT)
            {
                if(DSPdata.arrDetail[modIND.DeviceID].PortOutputAnalog[modIND.chindex].Link == 0)
                    return _resultLink;
                linkNum = DSPdata.arrDetail[modIND.DeviceID].PortOutputAnalog[modIND.chindex].Link;
                chNum = tmpModel.output_port_analog;
            }
            else if(modIND.IOside == IOside.PORT_DIGITAL_OUTPUT)
            {
                if(DSPdata.arrDetail[modIND.DeviceID].PortOutputDigital[modIND.chindex].Link == 0)
                    return _resultLink;
                linkNum = DSPdata.arrDetail[modIND.DeviceID].PortOutputDigital[modIND.chindex].Link;
                _chindex += tmpModel.output_port_analog;
                chNum = tmpModel.output_port_digital;
            }
            else
            {
                // Any other side passes only this Link check on OutputData. Because the matching
                // loop below has no branch for such a side, the result then ends up empty.
                if(DSPdata.arrDevice[modIND.DeviceID].OutputData[modIND.chindex].Link == 0)
                    return _resultLink;
                chNum = DSPdata.arrDevice[modIND.DeviceID].ModelData.Output_DSP;
            }
            // For ports the loop runs over analog and digital ports together, replacing the
            // per-type counts set above. Linked ports of either kind are therefore found from
            // either side.
            if(modIND.IOside == IOside.PORT_ANA_INPUT || modIND.IOside == IOside.PORT_DIGITAL_INPUT)
                chNum = tmpModel.input_port_analog + tmpModel.input_port_digital;
            else if(modIND.IOside == IOside.PORT_ANA_OUTPUT || modIND.IOside == IOside.PORT_DIGITAL_OUTPUT)
                chNum = tmpModel.output_port_analog + tmpModel.output_port_digital;

            // The buffer is sized after chNum takes its final value, so it covers the full
            // combined port range.
            _resultLink = new int[chNum];
            for(int i = 0; i < chNum; i++)
            {
                if(i != _chindex)
                {
                    if(modIND.IOside == IOside.INPUT || modIND.IOside == IOside.EQ_TONE)
                    {
                        if(DSPdata.arrDevice[modIND.DeviceID].InputData[modIND.chindex].Link == DSPdata.arrDevice[modIND.DeviceID].InputData[i].Link)
                        {
                            _resultLink[_linkNum] = i;
                            _linkNum++;
                        }
                    }
                    else if(modIND.IOside == IOside.OUTPUT)
                    {
                        if(DSPdata.arrDevice[modIND.DeviceID].OutputData[modIND.chindex].Link == DSPdata.arrDevice[modIND.DeviceID].OutputData[i].Link)
                        {
                            _resultLink[_linkNum] = i;
                            _linkNum++;
                        }
                    }
                    else if(modIND.IOside == IOside.PORT_ANA_INPUT || modIND.IOside == IOside.PORT_DIGITAL_INPUT)
                    {
                        // Example: with 4 analog and 2 digital inputs, i runs 0 to 5. Indices 0 to
                        // 3 read PortInputAnalog[i], and 4 to 5 read PortInputDigital[i - 4].
                        // Returned digital ports keep their combined index, so the result is not a
                        // direct index into PortInputDigital.
                        if(i < (int)tmpModel.input_port_analog)
                        {
                            if(linkNum == DSPdata.arrDetail[modIND.DeviceID].PortInputAnalog[i].Link)
                            {
                                _resultLink[_linkNum] = i;
                                _linkNum++;
                            }
                        }
                        else
                        {
                            if(linkNum == DSPdata.arrDetail[modIND.DeviceID].PortInputDigital[i - (int)tmpModel.input_port_analog].Link)
                            {
                                _resultLink[_linkNum] = i;
                                _linkNum++;
                            }
                        }
                    }
                    else if(modIND.IOside == IOside.PORT_ANA_OUTPUT || modIND.IOside == IOside.PORT_DIGITAL_OUTPUT)
                    {
                        // Output ports use the same combined layout, with output analog ports
                        // first.
                        if(i < (int)tmpModel.output_port_analog)
                        {
                            if(linkNum == DSPdata.arrDetail[modIND.DeviceID].PortOutputAnalog[i].Link)
                            {
                                _resultLink[_linkNum] = i;
                                _linkNum++;
                            }
                        }
                        else
                        {
                            if(linkNum == DSPdata.arrDetail[modIND.DeviceID].PortOutputDigital[i - (int)tmpModel.output_port_analog].Link)
                            {
                                _resultLink[_linkNum] = i;
                                _linkNum++;
                            }
                        }
                    }
                }
            }
        }
        // Trims the buffer to the number of matches, so the array's Length equals the count of
        // linked channels.
        int[] temp = new int[_linkNum];

        for(int i = 0; i < _linkNum; i++)
        {
            temp[i] = _resultLink[i];
        }
        return temp;
    }

    /// <summary>
    /// Overload taking the location as separate arguments. It reads the Link values from OutputData
    /// in every case, whatever IOtype is. IOtype only chooses whether the scan length comes from
    /// Input_DSP or Output_DSP.
    /// </summary>
    public static int[] GetChannelLink(int DeviceID, int GroupID, int chindex, IOside IOtype)
    {
        int[] _resultLink = new int[0];
        int _linkNum = 0;
        int chNum;

        if(GroupID > 0)
        {
            // An unlinked output channel (Link 0) yields an empty array before anything is
            // allocated.
            if(ManageGroup.arrGroupDevice[GroupID].OutputData[chindex].Link == 0)
                return _resultLink;
            if(IOtype == IOside.INPUT)
                chNum = ManageGroup.arrGroupDevice[GroupID].ModelData.Input_DSP;
            else
                chNum = ManageGroup.arrGroupDevice[GroupID].ModelData.Output_DSP;
            // Buffer sized to the scan length, then trimmed below to the number of matches.
            _resultLink = new int[chNum];
            for(int i = 0; i < chNum; i++)
            {
                // Skips the queried channel so that only the other members of its link set are
                // returned.
                if(i != chindex)
                {
                    if(ManageGroup.arrGroupDevice[GroupID].OutputData[chindex].Link == ManageGroup.arrGroupDevice[GroupID].OutputData[i].Link)
                    {
                        _resultLink[_linkNum] = i;
                        _linkNum++;
                    }
                }
            }
        }
        else
        {
            // The device path repeats the group logic against DSPdata.arrDevice, keyed by
            // DeviceID.
            if(DSPdata.arrDevice[DeviceID].OutputData[chindex].Link == 0)
                return _resultLink;
            if(IOtype == IOside.INPUT)
                chNum = DSPdata.arrDevice[DeviceID].ModelData.Input_DSP;
            else
                chNum = DSPdata.arrDevice[DeviceID].ModelData.Output_DSP;
            _resultLink = new int[chNum];
            for(int i = 0; i < chNum; i++)
            {
                if(i != chindex)
                {
                    if(DSPdata.arrDevice[DeviceID].OutputData[chindex].Link == DSPdata.arrDevice[DeviceID].OutputData[i].Link)
                    {
                        _resultLink[_linkNum] = i;
                        _linkNum++;
                    }
                }
            }
        }
        // Copies the filled prefix into an exact-length array, as GetChannelLinkData does.
        int[] tmpLink = new int[_linkNum];
        for(int i = 0; i < _linkNum; i++)
        {
            tmpLink[i] = _resultLink[i];
        }
        return tmpLink;
    }

    /// <summary>
    /// Returns the raw Link byte of one channel or port, where 0 means unlinked. Groups read port
    /// links from the group's own port arrays, while devices read them from DSPdata.arrDetail.
    /// </summary>
    public static byte GetChannelLinkNum(tag_module_header hdr)
    {
        if(hdr.GroupID > 0)
        {
            if(hdr.IOside == IOside.INPUT)
                return ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].Link;
            else if(hdr.IOside == IOside.OUTPUT)
                return ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].Link;
            else if(hdr.IOside == IOside.PORT_ANA_INPUT)
                return ManageGroup.arrGroupDevice[hdr.GroupID].PortInputAnalog[hdr.chindex].Link;
            else if(hdr.IOside == IOside.PORT_DIGITAL_INPUT)
                return ManageGroup.arrGroupDevice[hdr.GroupID].PortInputDigital[hdr.chindex].Link;
            else if(hdr.IOside == IOside.PORT_ANA_OUTPUT)
                return ManageGroup.arrGroupDevice[hdr.GroupID].PortOutputAnalog[hdr.chindex].Link;
            else if(hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
                return ManageGroup.arrGroupDevice[hdr.GroupID].PortOutputDigital[hdr.chindex].Link;
        }
        else
        {
            if(hdr.IOside == IOside.INPUT)
                return DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].Link;
            else if(hdr.IOside == IOside.OUTPUT)
                return DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].Link;
            else if(hdr.IOside == IOside.PORT_ANA_INPUT)
                return DSPdata.arrDetail[hdr.DeviceID].PortInputAnalog[hdr.chindex].Link;
            else if(hdr.IOside == IOside.PORT_DIGITAL_INPUT)
                return DSPdata.arrDetail[hdr.DeviceID].PortInputDigital[hdr.chindex].Link;
            else if(hdr.IOside == IOside.PORT_ANA_OUTPUT)
                return DSPdata.arrDetail[hdr.DeviceID].PortOutputAnalog[hdr.chindex].Link;
            else if(hdr.IOside == IOside.PORT_DIGITAL_OUTPUT)
                return DSPdata.arrDetail[hdr.DeviceID].PortOutputDigital[hdr.chindex].Link;
        }
        // Reached for any side the chains above do not list, such as EQ_TONE, so those sides
        // report 0, the same value as an unlinked channel.
        return 0;
    }
}
