/*
 * Builds and sends equalizer, graphic-EQ, crossover and FIR-bypass settings for DSP devices and
 * device groups. Reset methods write default band values into stored EQ or GEQ data. The
 * SEND_..._ALL methods then walk every band and issue one command per parameter through SEND_EQ or
 * SEND_GEQ, which pick the stored data for the header's group or device, side and channel and pass
 * it to EQ_SEND or GEQ_SEND for each target. Those two pack a four-slot Int16 parameter array,
 * send it by UDP to the device IP and mirror it to connected clients through ConnPC. In the send
 * paths a GroupID above zero selects group storage in ManageGroup and repeats each send for every
 * member IP; otherwise DSPdata for the single device is used.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SyvoRio.lib;

/// <summary>
/// DSP과 통신하는 프로그램
/// </summary>
public partial class ManageDSP : ConnDSP
{
    #region [Function - EQ]          
    /// <summary>
    /// 서버에서 hdr의 EQ를 초기화 시킨다.
    /// </summary>
    /// <param name="hdr"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    public static int ResetEQ(kStruct.tag_module_header hdr, int progress)
    {
        // Writes default values into hdr's PEQ through the EQ_Master_DATA view and returns a step
        // count for a loading dialog; no command is sent to the device from this overload.
        ViewModels.EQ_Master_DATA Master = new ViewModels.EQ_Master_DATA(hdr);
        // eqData is read once, edited band by band in the loop and assigned back to Master.eqData
        // after the loop ends.
        DataStruct.tag_eq EQdata = Master.eqData;

        // The total matches the step count SEND_EQ_ALL gives the progress bar, bands × 5 + 1: five
        // per-band commands plus one master bypass. For example 2 bands give 2 × 5 + 1 = 11, 4
        // bands give 21 and 8 bands give 41; a band count other than 2, 4, 7 or 8 keeps 100.
        int total = 100;

        //! 로딩 dialog에 추후 진행사항을 쏴주는 값임
        if (Master.eqBandNum == 2)
        {
            total = 11;
        }
        if (Master.eqBandNum == 4)
        {
            total = 21;
        }
        if (Master.eqBandNum == 7)
        {
            total = 36;
        }
        if (Master.eqBandNum == 8)
        {
            total = 41;
        }

        // Every band gets the same Q, zero gain, peak type and bypass off; only the frequency
        // differs, read by band index from a default table.
        for (int i = 0; i < Master.eqBandNum; i++)
        {
            EQdata.eqSection[i].q = (ushort)300;
            //! optidrive에서 2EQ로 사용하는 디바이스 들에서 일어나는 현상으로 이렇게 처리해 넣은 로직임.
            if (Master.eqBandNum > 4)
            {
                // Layouts with more than four bands (such as 7 or 8) read DefaultEQfreq, while 2-
                // and 4-band layouts read DefaultEQfreq4; the chosen table must hold at least
                // eqBandNum entries.
                EQdata.eqSection[i].freq = (ushort)kStruct.DefaultEQfreq[i];
            }
            else
            {
                EQdata.eqSection[i].freq = (ushort)kStruct.DefaultEQfreq4[i];
            }
            EQdata.eqSection[i].gain = 0;
            EQdata.eqSection[i].type = (byte)DataStruct.PEQ_type.PEQ_PEAK;
            EQdata.eqSection[i].bypass = (byte)kSwitch.OFF; //! off
        }
        Master.eqData = EQdata;

        return total;
    }

    /// <summary>
    /// 서버에서 hdr에 GEQ Reset
    /// </summary>
    /// <param name="hdr"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    public static int ResetGEQ(kStruct.tag_module_header hdr, int progress)
    {
        // Sets default frequency, Q, zero gain and peak type on each GEQ band of hdr through a
        // GEQ_Section_DATA made for that band index, then returns a progress total; nothing is
        // sent to the device here.
        ViewModels.GEQ_Master_DATA Master = new ViewModels.GEQ_Master_DATA(hdr);

        // One section view per band; the array itself is not kept after the method returns.
        ViewModels.GEQ_Section_DATA[] SECtion = new ViewModels.GEQ_Section_DATA[Master.GEQbandNum];

        // The GEQ send issues four commands per band (Q, frequency, gain, type), so 31 bands give
        // 31 × 4 = 124; any other band count returns 79.
        int total = 79;

        //! 로딩 dialog에 추후 진행사항을 쏴주는 값임
        if (Master.GEQbandNum == 31)
        {
            total = 124;
        }

        // One fixed Q for layouts with more than 15 bands (Q31) and one for up to 15 bands (Q15);
        // the raw value is written unchanged into each section.
        ushort Q31 = 431;
        ushort Q15 = 214;

        for (int i = 0; i < Master.GEQbandNum; i++)
        {
            SECtion[i] = new ViewModels.GEQ_Section_DATA(hdr, i);
            // More than 15 bands selects the 31-entry default frequency table, otherwise the
            // 15-entry one, so GEQbandNum must not exceed the length of the table it selects.
            if (Master.GEQbandNum > 15)
            {
                SECtion[i].freq = EQconstaint.DefaultGEQfreq31[i];
                SECtion[i].q = Q31;
            }
            else
            {
                SECtion[i].freq = EQconstaint.DefaultGEQfreq15[i];
                SECtion[i].q = Q15;
            }
            SECtion[i].gain = 0;
            SECtion[i].EQtype = (byte)DataStruct.PEQ_type.PEQ_PEAK;
        }
        return total;
    }
    /// <summary>
    /// PC Only, Web EQ Reset
    /// </summary>
    /// <param name="hdr"></param>
    public static void ResetEQ(kStruct.tag_module_header hdr)
    {
        // Applies the same defaults as the overload that returns a progress total, but after
        // writing them back it starts SEND_EQ_ALL so the device receives every band.
        ViewModels.EQ_Master_DATA Master = new ViewModels.EQ_Master_DATA(hdr);
        DataStruct.tag_eq EQdata = Master.eqData;

        for (int i = 0; i < Master.eqBandNum; i++)
        {
            EQdata.eqSection[i].q = 300;
            //! optidrive에서 2EQ로 사용하는 디바이스 들에서 일어나는 현상으로 이렇게 처리해 넣은 로직임.
            if (Master.eqBandNum > 4)
            {
                EQdata.eqSection[i].freq = (ushort)kStruct.DefaultEQfreq[i];
            }
            else
            {
                EQdata.eqSection[i].freq = (ushort)kStruct.DefaultEQfreq4[i];
            }
            EQdata.eqSection[i].gain = 0;
            EQdata.eqSection[i].type = (byte)DataStruct.PEQ_type.PEQ_PEAK;
            EQdata.eqSection[i].bypass = (byte)kSwitch.OFF; //! off
        }

        Master.eqData = EQdata;
        // The Task from SEND_EQ_ALL is not awaited, so this method returns while the band commands
        // are still going out one at a time.
        SEND_EQ_ALL(hdr);
    }

    /// <summary>
    /// Output XOVER 에 대하여 HP, LP에 대한 각각의 값을 device에 전송한다.
    /// </summary>
    /// <param name="hdr"></param>
    public static void OUTPUT_XOVER_ALL(kStruct.tag_module_header hdr)
    {
        // Sends the six crossover fields as one command each: high-pass frequency, type and
        // bypass, then the same three for low-pass; each call rereads the stored crossover data.
        OUTPUT_XOVER(hdr, kStruct.EQ_CMD.HP_FREQ);
        OUTPUT_XOVER(hdr, kStruct.EQ_CMD.HP_TYPE);
        OUTPUT_XOVER(hdr, kStruct.EQ_CMD.HP_BYPASS);
        OUTPUT_XOVER(hdr, kStruct.EQ_CMD.LP_FREQ);
        OUTPUT_XOVER(hdr, kStruct.EQ_CMD.LP_TYPE);
        OUTPUT_XOVER(hdr, kStruct.EQ_CMD.LP_BYPASS);
    }

    /// <summary>
    /// Output XOVER에 대하여 어느 하나의 값을 전송한다.
    /// </summary>
    /// <param name="hdr"></param>
    /// <param name="cmd"></param>
    public static void OUTPUT_XOVER(kStruct.tag_module_header hdr, kStruct.EQ_CMD cmd)
    {
        // Band is passed as 0; the six-argument overload does not read it, since crossover
        // commands carry no band index.
        OUTPUT_XOVER(hdr.GroupID, hdr.DeviceID, hdr.IOside, hdr.chindex, 0, cmd);
    }
    /// <summary>
    /// Output XOVER 값을 Device로 전송한다.
    /// </summary>
    /// <param name="GroupID"></param>
    /// <param name="DeviceID"></param>
    /// <param name="IO"></param>
    /// <param name="chIndex"></param>
    /// <param name="Band"></param>
    /// <param name="cmd"></param>
    public static void OUTPUT_XOVER(int GroupID, int DeviceID, IOside IO, int chIndex, int Band, kStruct.EQ_CMD cmd)
    {
        // A header is rebuilt from the separate IDs so the client mirror in the sender receives
        // the same group, device, channel and side.
        kStruct.tag_module_header hdr = new kStruct.tag_module_header(DeviceID, chIndex, GroupID, IO);
        DataStruct.tag_crossover XOVER = new DataStruct.tag_crossover();
        // GroupID above zero reads the crossover from the group's stored output channel and sends
        // it to each of the first MemberCount member IPs in turn; otherwise the single device's
        // stored crossover goes to that device's own IP.
        if (GroupID > 0)
        {   //!그룹 값 전송 경우
            XOVER = ManageGroup.arrGroupDevice[GroupID].OutputData[chIndex].XOVER;
            for (int i = 0; i < DSPdata.GroupAr[GroupID].MemberCount; i++)
            {
                OUTPUT_XOVER(DSPdata.GroupAr[GroupID].MemberIP[i], chIndex, cmd, XOVER, hdr);
            }
        }
        else
        {   //! 1대1
            XOVER = DSPdata.arrDevice[DeviceID].OutputData[chIndex].XOVER;
            OUTPUT_XOVER(DSPdata.arrDevice[DeviceID].devIPstring, chIndex, cmd, XOVER, hdr);
        }
    }

    /// <summary>
    /// Output Xover 전송 실행부
    /// </summary>
    /// <param name="dspIP"></param>
    /// <param name="chindex"></param>
    /// <param name="ParaChange"></param>
    /// <param name="XoverData"></param>
    /// <param name="hdr"></param>
    private static void OUTPUT_XOVER(string dspIP, int chindex, kStruct.EQ_CMD ParaChange, DataStruct.tag_crossover XoverData, kStruct.tag_module_header hdr)
    {
        // CMD stays XOVER_NON if ParaChange matches none of the six cases, and Parameter[2] then
        // stays 0; that is what gets sent.
        var CMD = DataStruct.XoverCmd.XOVER_NON;
        // Slot 0 holds the side, slot 1 the channel, slot 2 the value; slot 3 is left at 0.
        Int16[] Parameter = new Int16[4];
        // The side is fixed to OUTPUT whatever hdr.IOside holds.
        Parameter[0] = (int)kStruct.IOside.OUTPUT;
        Parameter[1] = (Int16)chindex;

        switch (ParaChange)
        {
            case kStruct.EQ_CMD.HP_BYPASS:
                Parameter[2] = (Int16)XoverData.highpass.bypass;
                CMD = DataStruct.XoverCmd.XOVER_HIGHPASS_BYPASS;
                break;
            case kStruct.EQ_CMD.HP_FREQ:
                Parameter[2] = (Int16)XoverData.highpass.freq;
                CMD = DataStruct.XoverCmd.XOVER_HIGHPASS_FREQ;
                break;
            case kStruct.EQ_CMD.HP_TYPE:
                Parameter[2] = (Int16)XoverData.highpass.type;
                CMD = DataStruct.XoverCmd.XOVER_HIGHPASS_TYPE;
                break;
            case kStruct.EQ_CMD.LP_BYPASS:
                Parameter[2] = (Int16)XoverData.lowpass.bypass;
                CMD = DataStruct.XoverCmd.XOVER_LOWPASS_BYPASS;
                break;
            case kStruct.EQ_CMD.LP_FREQ:
                Parameter[2] = (Int16)XoverData.lowpass.freq;
                CMD = DataStruct.XoverCmd.XOVER_LOWPASS_FREQ;
                break;
            case kStruct.EQ_CMD.LP_TYPE:
                Parameter[2] = (Int16)XoverData.lowpass.type;
                CMD = DataStruct.XoverCmd.XOVER_LOWPASS_TYPE;
                break;
        }
        // The same command and parameters go both to the DSP over UDP and, through ConnPC, to
        // connected clients with hdr identifying the module.
        sendUDP(dspIP, DataStruct.ProcID.ID_XOVER, (byte)CMD, Parameter);
        ConnPC.SendParamToClient(DataStruct.ProcID.ID_XOVER, (byte)CMD, Parameter, hdr);
    }

    /// <summary>
    /// 변경된 hdr의 PEQ 전체를 device에 전송한다.
    /// </summary>
    /// <param name="hdr"></param>
    public static void SEND_EQ_ALL(kStruct.tag_module_header hdr, DataStruct.tag_eq EQdata)
    {
        // Stores a copy of EQdata in the slot chosen by group or device and by side, then sends
        // the whole EQ from storage. Groups have only the side 0 (input) and OUTPUT slots; a
        // single device also has EQHin and EQH on its input and output channels. A side with no
        // matching case stores nothing but still sends.
        if (hdr.GroupID > 0)
        {
            switch (hdr.IOside)
            {
                case 0:
                    ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].EQ = copyEQ(EQdata);
                    break;
                case kStruct.IOside.OUTPUT:
                    ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].EQ = copyEQ(EQdata);
                    break;
            }
        }
        else
        {
            switch (hdr.IOside)
            {
                case 0:
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].EQ = copyEQ(EQdata);

                    break;
                case kStruct.IOside.OUTPUT:
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].EQ = copyEQ(EQdata);
                    break;
                case kStruct.IOside.EQHin:
                    DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].EQH = copyEQ(EQdata);
                    break;
                case kStruct.IOside.EQH:
                    DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].EQH = copyEQ(EQdata);
                    break;
            }
        }
        // The returned Task is not awaited, so the caller gets control back before the band
        // commands finish.
        ManageDSP.SEND_EQ_ALL(hdr);
    }
    /// <summary>
    /// 변경된 hdr의 PEQ 전체를 device에 전송한다.
    /// </summary>
    /// <param name="hdr"></param>
    public static async Task SEND_EQ_ALL(kStruct.tag_module_header hdr)
    {
        // Band count for hdr's EQ; the loop below sends five commands per band.
        var eqBand = DSPdata.GetEQband(hdr);
        var respond_cnt = 0;

        // Marks the device as working for the whole send and as finished at the end; a group
        // header still uses the DeviceID it carries.
        DSPdata.DeviceAr[hdr.DeviceID].SetProcess(ProcessState.Working);
        //! 진행창을 위한것임
        kStruct.ProcBar.SetTabNumber(eqBand * 5 + 1);
        // Within a band the order is Q, frequency, gain, type, then band bypass, and each send
        // waits in ResWaitLoopAsync before the next, so commands reach the device one at a time.
        for (int i = 0; i < eqBand; i++)
        {
            ManageDSP.SEND_EQ(hdr, i, kStruct.EQ_CMD.Q);
            respond_cnt += await ResWaitLoopAsync(hdr);
            ManageDSP.SEND_EQ(hdr, i, kStruct.EQ_CMD.FREQ);
            respond_cnt += await ResWaitLoopAsync(hdr);
            ManageDSP.SEND_EQ(hdr, i, kStruct.EQ_CMD.GAIN);
            respond_cnt += await ResWaitLoopAsync(hdr);
            ManageDSP.SEND_EQ(hdr, i, kStruct.EQ_CMD.TYPE);
            respond_cnt += await ResWaitLoopAsync(hdr);
            ManageDSP.SEND_EQ(hdr, i, kStruct.EQ_CMD.BAND_BYPASS);
            respond_cnt += await ResWaitLoopAsync(hdr);
        }
        // The master bypass is sent once after all bands, with band 0 as its index, and no
        // response wait follows it.
        kStruct.ProcBar.INCtab();
        ManageDSP.SEND_EQ(hdr, 0, kStruct.EQ_CMD.MASTER_BYPASS);
        kStruct.ProcBar.Finish(); //! 진행창 완료,, 사라짐

        DSPdata.DeviceAr[hdr.DeviceID].SetProcess(ProcessState.Finish);
    }

    /// <summary>
    /// 변경된 hdr의 PEQ를 device에 전송한다.
    /// </summary>
    /// <param name="hdr"></param>
    public static void SEND_EQ(kStruct.tag_module_header hdr, int Band, kStruct.EQ_CMD cmd)
    {
        // Picks the stored EQ for hdr's group or device, side and channel and hands it to EQ_SEND
        // once per target IP and, for EQH-type sides, once per DSP channel.
        DataStruct.tag_eq eqdata = new DataStruct.tag_eq();

        string[] MemberIP = new string[0];
        int GroupCount = 0;
        // A group with MemberCount of zero returns before anything is sent; otherwise MemberIP
        // supplies the targets, read up to MemberCount.
        if (hdr.GroupID > 0)
        {
            GroupCount = DSPdata.GroupAr[hdr.GroupID].MemberCount;
            if (GroupCount > 0)
            {
                MemberIP = DSPdata.GroupAr[hdr.GroupID].MemberIP;
            }
            else
            {
                return;
            }
        }
        switch (hdr.IOside)
        {
            case 0:
                if (hdr.GroupID > 0)
                {
                    eqdata = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].EQ;
                    for (int i = 0; i < GroupCount; i++)
                    {
                        EQ_SEND(MemberIP[i], hdr.IOside, hdr.chindex, Band, cmd, eqdata, hdr);
                    }
                }
                else
                {
                    eqdata = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].EQ;
                    EQ_SEND(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.IOside, hdr.chindex, Band, cmd, eqdata, hdr);
                    // Only single-device master bypass commands on the side 0 and OUTPUT paths
                    // raise the PEQBypass response counter; group sends leave it unchanged.
                    if (cmd == kStruct.EQ_CMD.MASTER_BYPASS || cmd == kStruct.EQ_CMD.MASTER_BYPASS_FLIP)
                    {
                        DSPdata.DeviceAr[hdr.DeviceID].Response.PEQBypass++;
                    }
                }
                break;
            case kStruct.IOside.OUTPUT:
                if (hdr.GroupID > 0)
                {
                    eqdata = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].EQ;
                    for (int i = 0; i < GroupCount; i++)
                    {
                        EQ_SEND(MemberIP[i], hdr.IOside, hdr.chindex, Band, cmd, eqdata, hdr);
                    }
                }
                else
                {
                    eqdata = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].EQ;
                    EQ_SEND(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.IOside, hdr.chindex, Band, cmd, eqdata, hdr);
                    if (cmd == kStruct.EQ_CMD.MASTER_BYPASS || cmd == kStruct.EQ_CMD.MASTER_BYPASS_FLIP)
                    {
                        DSPdata.DeviceAr[hdr.DeviceID].Response.PEQBypass++;
                    }
                }
                break;
            case kStruct.IOside.EQHin:
                if (hdr.GroupID > 0)
                {   //! 그룹
                    eqdata = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].EQH;
                    // The EQH stored on hdr.chindex is sent as channel k for every input DSP
                    // channel on every member, so one curve covers all inputs.
                    int j = ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Input_DSP;
                    for (int i = 0; i < GroupCount; i++)
                    {
                        for (int k = 0; k < j; k++)
                        {
                            EQ_SEND(MemberIP[i], hdr.IOside, k, Band, cmd, eqdata, hdr);
                        }
                    }

                }
                else
                {   //! 1대1
                    eqdata = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].EQH;
                    int z = DSPdata.arrDevice[hdr.DeviceID].ModelData.Input_DSP;
                    for (int i = 0; i < z; i++)
                    {
                        EQ_SEND(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.IOside, i, Band, cmd, eqdata, hdr);
                    }
                }
                break;
            case kStruct.IOside.EQH:
                if (hdr.GroupID > 0)
                {   //! 그룹
                    eqdata = ManageGroup.arrGroupDevice[hdr.GroupID].OutputData[hdr.chindex].EQH;
                    // Output EQH follows the same pattern, looping over Output_DSP channels.
                    int j = ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Output_DSP;
                    for (int i = 0; i < GroupCount; i++)
                    {
                        for (int k = 0; k < j; k++)
                        {
                            EQ_SEND(MemberIP[i], hdr.IOside, k, Band, cmd, eqdata, hdr);
                        }
                    }


                }
                else
                {   //! 1대1
                    int z = DSPdata.arrDevice[hdr.DeviceID].ModelData.Output_DSP;
                    eqdata = DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].EQH;
                    for (int i = 0; i < z; i++)
                    {
                        EQ_SEND(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.IOside, i, Band, cmd, eqdata, hdr);
                    }
                }
                break;
            case kStruct.IOside.EQ_TONE:
                // a is the first EQH section used for the tone controls; it is only set on the
                // single-device path.
                byte a = 0;
                if (hdr.GroupID > 0)
                {
                    // The group path sends the group's input EQH as stored, without remapping
                    // sections, and pauses FloodTime after each send.
                    eqdata = ManageGroup.arrGroupDevice[hdr.GroupID].InputData[hdr.chindex].EQH;
                    int j = ManageGroup.arrGroupDevice[hdr.GroupID].ModelData.Input_DSP;
                    for (int i = 0; i < GroupCount; i++)
                    {
                        for (int k = 0; k < j; k++)
                        {
                            EQ_SEND(MemberIP[i], hdr.IOside, k, Band, cmd, eqdata, hdr);
                            Thread.Sleep(ConfigService.FloodTime);
                        }
                    }
                }
                else
                {   //! 1대1
                    // For example, Input_EQH = 5 takes EQH sections 5, 6 and 7 and sends them as
                    // bands 0, 1 and 2; a + 2 must stay inside the stored section array.
                    a = DSPdata.arrDevice[hdr.DeviceID].ModelData.Input_EQH;
                    eqdata = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].EQH;
                    // Tone EQ is always sent with master bypass off, and its three sections are
                    // taken from EQH sections a, a + 1 and a + 2 and placed into slots 0 to 2 of
                    // a band array of its own, so the stored EQH keeps its bands.
                    eqdata.eqSection = new DataStruct.tag_eq.eq_attr[8];
                    eqdata.bypass = (int)kSwitch.OFF;
                    eqdata.eqSection[0] = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].EQH.eqSection[a];
                    eqdata.eqSection[1] = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].EQH.eqSection[a + 1];
                    eqdata.eqSection[2] = DSPdata.arrDevice[hdr.DeviceID].InputData[hdr.chindex].EQH.eqSection[a + 2];

                    int z = DSPdata.arrDevice[hdr.DeviceID].ModelData.Input_DSP;
                    for (int i = 0; i < z; i++)
                    {
                        EQ_SEND(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.IOside, i, Band, cmd, eqdata, hdr);
                        Thread.Sleep(ConfigService.FloodTime);
                    }
                }
                break;
            // Analog and digital input ports are sent under INSERT_PORT_INPUT, so all three sides
            // use one port PEQ per channel; single-device data comes from arrDetail rather than
            // arrDevice.
            case kStruct.IOside.INSERT_PORT_INPUT:
            case kStruct.IOside.PORT_ANA_INPUT:
            case kStruct.IOside.PORT_DIGITAL_INPUT:
                if (hdr.GroupID > 0)
                {
                    eqdata = ManageGroup.arrGroupDevice[hdr.GroupID].PortInputPEQ[hdr.chindex];
                    for (int i = 0; i < GroupCount; i++)
                    {
                        EQ_SEND(MemberIP[i], kStruct.IOside.INSERT_PORT_INPUT, hdr.chindex, Band, cmd, eqdata, hdr);
                    }
                }
                else
                {
                    eqdata = DSPdata.arrDetail[hdr.DeviceID].PortInputPEQ[hdr.chindex];
                    EQ_SEND(DSPdata.arrDevice[hdr.DeviceID].devIPstring, kStruct.IOside.INSERT_PORT_INPUT, hdr.chindex, Band, cmd, eqdata, hdr);
                }
                break;
            // Output ports mirror the input ports: all three sides go out as INSERT_PORT_OUTPUT
            // with PortOutputPEQ.
            case kStruct.IOside.INSERT_PORT_OUTPUT:
            case kStruct.IOside.PORT_ANA_OUTPUT:
            case kStruct.IOside.PORT_DIGITAL_OUTPUT:
                if (hdr.GroupID > 0)
                {
                    eqdata = ManageGroup.arrGroupDevice[hdr.GroupID].PortOutputPEQ[hdr.chindex];
                    for (int i = 0; i < GroupCount; i++)
                    {
                        EQ_SEND(MemberIP[i], kStruct.IOside.INSERT_PORT_OUTPUT, hdr.chindex, Band, cmd, eqdata, hdr);
                    }
                }
                else
                {
                    eqdata = DSPdata.arrDetail[hdr.DeviceID].PortOutputPEQ[hdr.chindex];
                    EQ_SEND(DSPdata.arrDevice[hdr.DeviceID].devIPstring, kStruct.IOside.INSERT_PORT_OUTPUT, hdr.chindex, Band, cmd, eqdata, hdr);
                }
                break;
        }
    }

    /// <summary>
    /// EQ_SEND function
    /// </summary>
    /// <param name="DeviceIP"></param>
    /// <param name="IO"></param>
    /// <param name="chIndex"></param>
    /// <param name="Band"></param>
    /// <param name="eqCMD"></param>
    /// <param name="SendData"></param>
    /// <param name="hdr"></param>
    private static void EQ_SEND(string DeviceIP, IOside IO, int chIndex, int Band, kStruct.EQ_CMD eqCMD, DataStruct.tag_eq SendData, kStruct.tag_module_header hdr)
    {
        // Sides other than EQH and EQHin use ID_EQ and are first registered through REQsend; EQH
        // and EQHin use ID_EQ_PRE and skip that registration.
        var ProcID = DataStruct.ProcID.ID_EQ;

        if (IO == kStruct.IOside.EQH || IO == kStruct.IOside.EQHin)
        {
            ProcID = DataStruct.ProcID.ID_EQ_PRE;
        }
        else
        {
            // REQsend is made on hdr.DeviceID, so in a group send it runs once per member call on
            // the header's device.
            DSPdata.DeviceAr[hdr.DeviceID].REQsend(eqCMD, IO, chIndex, Band);
        }

        // Parameter layout: slot 0 side, slot 1 channel, slot 2 band, slot 3 the value chosen by
        // eqCMD.
        Int16[] Parameter = new Int16[4];

        Parameter[0] = (byte)IO;
        Parameter[1] = (Int16)chIndex;
        Parameter[2] = (Int16)Band;

        // Each band branch reads section Band, so Band must be inside eqSection; MASTER_BYPASS
        // reads the EQ-wide bypass instead, RESET leaves slot 3 at 0, and a command not listed
        // sends nothing.
        if (eqCMD == kStruct.EQ_CMD.FREQ)
        {
            Parameter[3] = (Int16)SendData.eqSection[Band].freq;
            // The unsigned freq goes into a signed slot through an unchecked cast, which keeps its
            // 16-bit pattern.
            sendUDP(DeviceIP, ProcID, (Int32)DataStruct.PeqCmd.EQ_FREQ, Parameter);
            ConnPC.SendParamToClient(ProcID, (Int32)DataStruct.PeqCmd.EQ_FREQ, Parameter, hdr);
        }
        else if (eqCMD == kStruct.EQ_CMD.GAIN)
        {
            Parameter[3] = SendData.eqSection[Band].gain;
            sendUDP(DeviceIP, ProcID, (Int32)DataStruct.PeqCmd.EQ_GAIN, Parameter);
            ConnPC.SendParamToClient(ProcID, (Int32)DataStruct.PeqCmd.EQ_GAIN, Parameter, hdr);
        }
        else if (eqCMD == kStruct.EQ_CMD.Q)
        {
            Parameter[3] = (Int16)SendData.eqSection[Band].q;
            sendUDP(DeviceIP, ProcID, (Int32)DataStruct.PeqCmd.EQ_QVALUE, Parameter);
            ConnPC.SendParamToClient(ProcID, (Int32)DataStruct.PeqCmd.EQ_QVALUE, Parameter, hdr);
        }
        else if (eqCMD == kStruct.EQ_CMD.MASTER_BYPASS)
        {
            Parameter[3] = SendData.bypass;
            sendUDP(DeviceIP, ProcID, (Int32)DataStruct.PeqCmd.EQ_BYPASS_ALL, Parameter);
            ConnPC.SendParamToClient(ProcID, (Int32)DataStruct.PeqCmd.EQ_BYPASS_ALL, Parameter, hdr);
        }
        else if (eqCMD == kStruct.EQ_CMD.TYPE)
        {
            Parameter[3] = SendData.eqSection[Band].type;
            sendUDP(DeviceIP, ProcID, (Int32)DataStruct.PeqCmd.EQ_TYPE, Parameter);
            ConnPC.SendParamToClient(ProcID, (Int32)DataStruct.PeqCmd.EQ_TYPE, Parameter, hdr);
        }
        else if (eqCMD == kStruct.EQ_CMD.BAND_BYPASS)
        {
            Parameter[3] = SendData.eqSection[Band].bypass;
            sendUDP(DeviceIP, ProcID, (Int32)DataStruct.PeqCmd.EQ_BYPASS, Parameter);
            ConnPC.SendParamToClient(ProcID, (Int32)DataStruct.PeqCmd.EQ_BYPASS, Parameter, hdr);
        }
        else if (eqCMD == kStruct.EQ_CMD.RESET)
        {
            sendUDP(DeviceIP, ProcID, (Int32)DataStruct.PeqCmd.EQ_RESET, Parameter);
            ConnPC.SendParamToClient(ProcID, (Int32)DataStruct.PeqCmd.EQ_RESET, Parameter, hdr);
        }
    }
    #endregion

    #region Function - GEQ
    public static void ResetGEQ(kStruct.tag_module_header hdr)
    {
        // Same GEQ defaults as the overload that returns a progress total, followed by sending
        // every band through SEND_GEQ_ALL.
        ViewModels.GEQ_Master_DATA Master = new ViewModels.GEQ_Master_DATA(hdr);
        ViewModels.GEQ_Section_DATA[] SECtion = new ViewModels.GEQ_Section_DATA[Master.GEQbandNum];
        ushort Q31 = 431;
        ushort Q15 = 214;

        for (int i = 0; i < Master.GEQbandNum; i++)
        {
            SECtion[i] = new ViewModels.GEQ_Section_DATA(hdr, i);
            if (Master.GEQbandNum > 15)
            {
                SECtion[i].freq = EQconstaint.DefaultGEQfreq31[i];
                SECtion[i].q = Q31;
            }
            else
            {
                SECtion[i].freq = EQconstaint.DefaultGEQfreq15[i];
                SECtion[i].q = Q15;
            }
            SECtion[i].gain = 0;
            SECtion[i].EQtype = (byte)DataStruct.PEQ_type.PEQ_PEAK;
        }

        // SEND_GEQ_ALL is async void, so this call returns once that method reaches its first
        // await or has started its thread.
        ManageDSP.SEND_GEQ_ALL(hdr);
    }
    /// <param name="hdr"></param>
    public static async void SEND_GEQ_ALL(kStruct.tag_module_header hdr)
    {
        // Group headers hand the whole send to a new thread running SEND_GEQ_ALL_GROUP, which
        // paces commands by fixed sleeps; a single device is sent band by band here, waiting for a
        // response after each command.
        var geqBand = DSPdata.GetGEQband(hdr);
        var resCnt = 0;
        if (hdr.GroupID > 0)
        {
            Thread trigger = new(() => SEND_GEQ_ALL_GROUP(hdr, geqBand));
            trigger.Start();
        }
        else
        {
            // Four commands per band: Q, frequency, gain and type; no master bypass is sent from
            // this path.
            DSPdata.DeviceAr[hdr.DeviceID].SetProcess(ProcessState.Working);
            for (int i = 0; i < geqBand; i++)
            {
                SEND_GEQ(hdr, i, kStruct.EQ_CMD.Q);
                resCnt += await ResWaitLoopAsync(hdr);
                SEND_GEQ(hdr, i, kStruct.EQ_CMD.FREQ);
                resCnt += await ResWaitLoopAsync(hdr);
                SEND_GEQ(hdr, i, kStruct.EQ_CMD.GAIN);
                resCnt += await ResWaitLoopAsync(hdr);
                SEND_GEQ(hdr, i, kStruct.EQ_CMD.TYPE);
                resCnt += await ResWaitLoopAsync(hdr);
            }
            // This path sets no progress tab count of its own; it only closes the progress bar
            // when all bands are out.
            kStruct.ProcBar.Finish(); //! 진행창완료 사라짐

            DSPdata.DeviceAr[hdr.DeviceID].SetProcess(ProcessState.Finish);
        }
    }

    /// <param name="hdr"></param>
    private static void SEND_GEQ_ALL_GROUP(kStruct.tag_module_header hdr, int Band)
    {
        // 그룹일때는 기록 패킷을 지원안하기 때문에 메인레벨용에 타이머가 존재하니, 그림자에 슬립타임을 붙여야한다.
        for (int i = 0; i < Band; i++)
        {
            // Each command advances the progress bar one tab and sleeps 5 ms before the next, so a
            // 31-band GEQ takes 124 steps and at least 31 × 4 × 5 = 620 ms of sleep.
            ManageDSP.SEND_GEQ(hdr, i, kStruct.EQ_CMD.Q);
            kStruct.ProcBar.INCtab();
            Thread.Sleep(5);
            ManageDSP.SEND_GEQ(hdr, i, kStruct.EQ_CMD.FREQ);
            kStruct.ProcBar.INCtab();
            Thread.Sleep(5);
            ManageDSP.SEND_GEQ(hdr, i, kStruct.EQ_CMD.GAIN);
            kStruct.ProcBar.INCtab();
            Thread.Sleep(5);
            ManageDSP.SEND_GEQ(hdr, i, kStruct.EQ_CMD.TYPE);
            kStruct.ProcBar.INCtab();
            Thread.Sleep(5);
        }
        kStruct.ProcBar.Finish();
    }
    /// <param name="hdr"></param>
    public static void SEND_GEQ(kStruct.tag_module_header hdr, int Band, kStruct.EQ_CMD cmd)
    {
        // Works like SEND_EQ but has only the side 0 and OUTPUT paths; any other side sends
        // nothing. A single device's GEQ is read from arrDetail, a group's from its Input_GEQ or
        // Output_GEQ.
        DataStruct.tag_geq geqdata = new DataStruct.tag_geq();

        string[] MemberIP = new string[0];
        int GroupCount = 0;
        if (hdr.GroupID > 0)
        {
            GroupCount = DSPdata.GroupAr[hdr.GroupID].MemberCount;
            // A group with no members returns before sending.
            if (GroupCount < 1)
            {
                return;
            }
            MemberIP = DSPdata.GroupAr[hdr.GroupID].MemberIP;
        }
        switch (hdr.IOside)
        {
            case 0:
                if (hdr.GroupID > 0)
                {
                    geqdata = ManageGroup.arrGroupDevice[hdr.GroupID].Input_GEQ[hdr.chindex];
                    for (int i = 0; i < GroupCount; i++)
                    {
                        GEQ_SEND(MemberIP[i], hdr.IOside, hdr.chindex, Band, cmd, geqdata, hdr);
                    }
                }
                else
                {
                    geqdata = DSPdata.arrDetail[hdr.DeviceID].Input_GEQ[hdr.chindex];
                    GEQ_SEND(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.IOside, hdr.chindex, Band, cmd, geqdata, hdr);
                    // As in SEND_EQ, only single-device master bypass commands raise a response
                    // counter, here GEQBypass.
                    if (cmd == kStruct.EQ_CMD.MASTER_BYPASS || cmd == kStruct.EQ_CMD.MASTER_BYPASS_FLIP)
                    {
                        DSPdata.DeviceAr[hdr.DeviceID].Response.GEQBypass++;
                    }
                }
                break;
            case kStruct.IOside.OUTPUT:
                if (hdr.GroupID > 0)
                {
                    geqdata = ManageGroup.arrGroupDevice[hdr.GroupID].Output_GEQ[hdr.chindex];
                    for (int i = 0; i < GroupCount; i++)
                    {
                        GEQ_SEND(MemberIP[i], hdr.IOside, hdr.chindex, Band, cmd, geqdata, hdr);
                    }
                }
                else
                {
                    geqdata = DSPdata.arrDetail[hdr.DeviceID].Output_GEQ[hdr.chindex];
                    GEQ_SEND(DSPdata.arrDevice[hdr.DeviceID].devIPstring, hdr.IOside, hdr.chindex, Band, cmd, geqdata, hdr);
                    if (cmd == kStruct.EQ_CMD.MASTER_BYPASS || cmd == kStruct.EQ_CMD.MASTER_BYPASS_FLIP)
                    {
                        DSPdata.DeviceAr[hdr.DeviceID].Response.GEQBypass++;
                    }
                }
                break;
        }
    }

    /// <param name="DeviceIP"></param>
    /// <param name="IO"></param>
    /// <param name="chIndex"></param>
    /// <param name="Band"></param>
    /// <param name="eqCMD"></param>
    /// <param name="SendData"></param>
    /// <param name="hdr"></param>
    private static void GEQ_SEND(string DeviceIP, IOside IO, int chIndex, int Band, kStruct.EQ_CMD eqCMD, DataStruct.tag_geq SendData, kStruct.tag_module_header hdr)
    {
        // Command and slot 3 value are chosen first and a packet goes out only when a known
        // command matched, so commands such as BAND_BYPASS send nothing; unlike EQ_SEND no REQsend
        // call is made.
        var ProcID = DataStruct.ProcID.ID_GEQ;
        var IO_Cmd = DataStruct.PeqCmd.EQ_NON;

        Int16[] Parameter = new Int16[4];

        Parameter[0] = (byte)IO;
        Parameter[1] = (Int16)chIndex;
        Parameter[2] = (Int16)Band;

        if (eqCMD == kStruct.EQ_CMD.FREQ)
        {
            Parameter[3] = (Int16)SendData.eqSection[Band].freq;
            IO_Cmd = DataStruct.PeqCmd.EQ_FREQ;
        }
        else if (eqCMD == kStruct.EQ_CMD.GAIN)
        {
            Parameter[3] = SendData.eqSection[Band].gain;
            IO_Cmd = DataStruct.PeqCmd.EQ_GAIN;
        }
        else if (eqCMD == kStruct.EQ_CMD.Q)
        {
            Parameter[3] = (Int16)SendData.eqSection[Band].q;
            IO_Cmd = DataStruct.PeqCmd.EQ_QVALUE;
        }
        else if (eqCMD == kStruct.EQ_CMD.TYPE)
        {
            Parameter[3] = SendData.eqSection[Band].type;
            IO_Cmd = DataStruct.PeqCmd.EQ_TYPE;
        }
        else if (eqCMD == kStruct.EQ_CMD.MASTER_BYPASS)
        {
            Parameter[3] = SendData.bypass;
            IO_Cmd = DataStruct.PeqCmd.EQ_BYPASS_ALL;
        }

        // EQ_NON here means no branch above matched.
        if (IO_Cmd != DataStruct.PeqCmd.EQ_NON)
        {
            sendUDP(DeviceIP, ProcID, (byte)IO_Cmd, Parameter);
            ConnPC.SendParamToClient(ProcID, (byte)IO_Cmd, Parameter, hdr);
        }
    }
    #endregion

    #region EQH, FIR ALL SEND
    /// <summary>
    /// DSP에 EQH에 해당하는 Output대상을 전송한다.
    /// </summary>
    /// <param name="DeviceID"></param>
    /// <param name="EQHdata"></param>
    /// <param name="ChangeBypass"></param>
    public static async void SEND_EQH(int DeviceID, DataStruct.tag_eq EQHdata, bool ChangeBypass)
    {
        // flag records whether this call muted the device, so only a mute it applied itself is
        // lifted at the end.
        bool flag = false;
        //! 기능이 바뀔 때 Unmute 상태이면 잠시 Mute 한다.
        if (DSPdata.arrDevice[DeviceID].DSPstatus.sys_mute == kMUTE.UNMUTE)
        {
            flag = true;
            ManageDSP.SYS_MUTE(DeviceID, kMUTE.MUTE);
        }
        //!전체 프리에 값을 넣는다.
        for (int i = 0; i < DSPdata.arrDevice[DeviceID].ModelData.Output_DSP; i++)
        {
            _ = new kStruct.tag_module_header(DeviceID, i, 0, kStruct.IOside.EQH);
            // Every output DSP channel receives the same EQH data.
            DSPdata.arrDevice[DeviceID].OutputData[i].EQH = EQHdata;
        }
        // Channel 0 in the header is enough because the EQH send loops over all output channels
        // itself. The send is awaited, so the device stays muted until every band is out.
        await ManageDSP.SEND_EQ_ALL(new kStruct.tag_module_header(DeviceID, 0, 0, kStruct.IOside.EQH));
        // SEND_EQ_ALL already ends with a master bypass; ChangeBypass sends one more from the same
        // stored data.
        if (ChangeBypass)
        {
            ManageDSP.SEND_EQ(new kStruct.tag_module_header(DeviceID, 0, 0, kStruct.IOside.EQH), 0, kStruct.EQ_CMD.MASTER_BYPASS);
        }
        //! 기능 바뀐 후에 Mute 해 준것은 다시 Unmute
        if (flag)
        {
            ManageDSP.SYS_MUTE(DeviceID, kMUTE.UNMUTE);
        }
    }
    /// <summary>
    /// DSP에 EQHin에 해당하는 Input대상을 전송한다.
    /// </summary>
    /// <param name="DeviceID"></param>
    /// <param name="EQHdata"></param>
    /// <param name="ChangeBypass"></param>
    public static async void SEND_EQHin(int DeviceID, DataStruct.tag_eq EQHdata, bool ChangeBypass)
    {
        // Input-side counterpart of SEND_EQH with the same mute handling, storing EQHdata on every
        // input DSP channel and sending with the EQHin side; being async void, callers cannot wait
        // for the unmute.
        bool flag = false;
        //! 기능이 바뀔 때 Unmute 상태이면 잠시 Mute 한다.
        if (DSPdata.arrDevice[DeviceID].DSPstatus.sys_mute == kMUTE.UNMUTE)
        {
            flag = true;
            ManageDSP.SYS_MUTE(DeviceID, kMUTE.MUTE);
        }
        //!전체 프리에 값을 넣는다.
        for (int i = 0; i < DSPdata.arrDevice[DeviceID].ModelData.Input_DSP; i++)
        {
            _ = new kStruct.tag_module_header(DeviceID, i, 0, kStruct.IOside.EQHin);
            DSPdata.arrDevice[DeviceID].InputData[i].EQH = EQHdata;
        }
        // Channel 0 in the header is enough because the EQHin send loops over all input channels
        // itself. The send is awaited, so the device stays muted until every band is out.
        await ManageDSP.SEND_EQ_ALL(new kStruct.tag_module_header(DeviceID, 0, 0, kStruct.IOside.EQHin));
        if (ChangeBypass)
        {
            ManageDSP.SEND_EQ(new kStruct.tag_module_header(DeviceID, 0, 0, kStruct.IOside.EQHin), 0, kStruct.EQ_CMD.MASTER_BYPASS);
        }
        //! 기능 바뀐 후에 Mute 해 준것은 다시 Unmute
        if (flag)
        {
            ManageDSP.SYS_MUTE(DeviceID, kMUTE.UNMUTE);
        }
    }

    /// <param name="hdr"></param>
    /// <param name="bypass"></param>
    public static void FIR_SEND(kStruct.tag_module_header hdr, kBYPASS bypass)
    {
        // Channels linked to hdr's channel; when the state is flipped they receive the same bypass
        // value.
        int[] LinkCH = GetChannelLink(hdr);
        if (hdr.GroupID > 0)
        {
            // For a group the state comes from the group FIR store; only FLIP changes it, and any
            // other argument resends the stored state as it is.
            var byPASS = ManageGroup.arrFIRgroupData[hdr.GroupID].OutputFIRdata[hdr.chindex].bypass;
            if (bypass == kBYPASS.FLIP)
            {
                // FLIP turns BYPASS into UNBYPASS and any other stored value into BYPASS.
                if (byPASS == kBYPASS.BYPASS)
                {
                    byPASS = kBYPASS.UNBYPASS;
                }
                else
                {
                    byPASS = kBYPASS.BYPASS;
                }
                ManageGroup.arrFIRgroupData[hdr.GroupID].OutputFIRdata[hdr.chindex].bypass = byPASS;
                // 링크를 거는게 됬을 때
                if (LinkCH.Length != 0)
                {
                    for (int j = 0; j < LinkCH.Length; j++)
                    {
                        ManageGroup.arrFIRgroupData[hdr.GroupID].OutputFIRdata[LinkCH[j]].bypass = byPASS;
                    }
                }
            }
            // Each member gets its own header with its member ID and the same channel, group and
            // side, and the state goes out through the three-argument FIR_SEND.
            for (int i = 0; i < DSPdata.GroupAr[hdr.GroupID].MemberCount; i++)
            {
                var subHdr = new kStruct.tag_module_header(DSPdata.GroupAr[hdr.GroupID].MemberID[i], hdr.chindex, hdr.GroupID, hdr.IOside);
                ManageDSP.FIR_SEND(subHdr, byPASS, "");
            }
        }
        else
        {
            var byPASS = DSPdata.arrFIRdata[hdr.DeviceID].OutputFIRdata[hdr.chindex].bypass;

            // The single-device state is taken from the output channel's FirBypass byte; a flip is
            // written to both that byte and arrFIRdata, on linked channels too, so the two stores
            // hold the same value.
            byPASS = (kBYPASS)DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].FirBypass;
            if (bypass == kBYPASS.FLIP)
            {
                if (byPASS == kBYPASS.BYPASS)
                {
                    byPASS = kBYPASS.UNBYPASS;
                }
                else
                {
                    byPASS = kBYPASS.BYPASS;
                }
                DSPdata.arrFIRdata[hdr.DeviceID].OutputFIRdata[hdr.chindex].bypass = byPASS;
                DSPdata.arrDevice[hdr.DeviceID].OutputData[hdr.chindex].FirBypass = ((byte)byPASS);
                // 링크를 거는게 됬을 때
                if (LinkCH.Length != 0)
                {
                    for (int i = 0; i < LinkCH.Length; i++)
                    {
                        DSPdata.arrFIRdata[hdr.DeviceID].OutputFIRdata[LinkCH[i]].bypass = byPASS;
                        DSPdata.arrDevice[hdr.DeviceID].OutputData[LinkCH[i]].FirBypass = ((byte)byPASS);

                    }
                }
            }
            ManageDSP.FIR_SEND(hdr, byPASS, "");
        }
    }

    #endregion
}
