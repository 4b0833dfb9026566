/*
 * Per-channel view model exposing mute, phase, GEQ, PEQ and FIR bypass, plus style keys, for one
 * module channel. Each getter reads ManageGroup.arrGroupDevice when the header's GroupID > 0 and
 * the device's DSPdata entry otherwise. It then picks the input or output slot by IOside and
 * chindex. Mute, phase and FIR setters call ManageDSP. The GEQ and PEQ setters write bypass bytes
 * into the same arrays and repeat each write for every channel in chLink. The setters that loop
 * over chLink need the header constructor, because the parameterless one leaves chLink unset.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib.ViewModels
{
    public class Mini_HA_DATA : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Holds the device or group, side and channel index that every property below uses to pick
        /// its array slot.
        /// </summary>
        kStruct.tag_module_header modData = new kStruct.tag_module_header(0);
        /// <summary>
        /// Indexes of channels linked to this one, computed once by the header constructor.
        /// </summary>
        public int[] chLink;
        /// <summary>
        /// AUXin and BTin reuse fields of the input slot: AUXin reads Mute_Group and BTin reads
        /// Phantom. Any side other than INPUT, AUXin or BTin reads the output slot's Mute.
        /// </summary>
        public kMUTE Mute
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                        return (kMUTE)(ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Mute);
                    else if (modData.IOside == IOside.AUXin)
                        return (kMUTE)(ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Mute_Group);
                    else if (modData.IOside == IOside.BTin)
                        return (kMUTE)(ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Phantom);
                    else
                        return (kMUTE)(ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Mute);
                }
                else
                    if (modData.IOside == IOside.INPUT)
                    return (kMUTE)(DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Mute);
                else if (modData.IOside == IOside.AUXin)
                    return (kMUTE)(DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Mute_Group);
                else if (modData.IOside == IOside.BTin)
                    return (kMUTE)(DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Phantom);
                else
                    return (kMUTE)(DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Mute);
            }
            set
            {
                // Nothing is written locally; the value goes to the ManageDSP call for the side,
                // and any other side makes no call. MuteStyle is raised in every case, so the
                // style reflects whatever the arrays hold at that moment.
                if (modData.IOside == IOside.INPUT)
                    ManageDSP.INPUT_MUTE(modData, value);
                else if (modData.IOside == IOside.OUTPUT)
                    ManageDSP.OUTPUT_MUTE(modData, value);
                else if (modData.IOside == IOside.AUXin)
                    ManageDSP.INPUT_AUX_MUTE(modData, value);
                else if (modData.IOside == IOside.BTin)
                    ManageDSP.INPUT_BT_MUTE(modData, value);
                OnPropertyChanged("MuteStyle");
            }
        }
        /// <summary>
        /// As with Mute, AUXin reads the input slot's CUE field and BTin its Group field; sides
        /// other than INPUT, AUXin and BTin read the output pol.
        /// </summary>
        public kPHASE Phase
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                        return (kPHASE)(ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].pol);
                    else if (modData.IOside == IOside.AUXin)
                        return (kPHASE)(ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].CUE);
                    else if (modData.IOside == IOside.BTin)
                        return (kPHASE)(ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Group);
                    else
                        return (kPHASE)(ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].pol);
                }
                else
                    if (modData.IOside == IOside.INPUT)
                    return (kPHASE)(DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].pol);
                else if (modData.IOside == IOside.AUXin)
                    return (kPHASE)(DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].CUE);
                else if (modData.IOside == IOside.BTin)
                    return (kPHASE)(DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Group);
                else
                    return (kPHASE)(DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].pol);
            }
            set
            {
                // Only FLIP sends anything, and the ManageDSP phase calls take no target value;
                // any other value sends nothing, but PhaseStyle is still raised.
                if (modData.IOside == IOside.INPUT)
                {
                    if (value == kPHASE.FLIP)
                        ManageDSP.INPUT_PHASE(modData);
                }
                else if (modData.IOside == IOside.OUTPUT)
                {
                    if (value == kPHASE.FLIP)
                        ManageDSP.OUTPUT_PHASE(modData);
                }
                else if (modData.IOside == IOside.AUXin)
                {
                    if (value == kPHASE.FLIP)
                        ManageDSP.INPUT_AUX_PHASE(modData);
                }
                else if (modData.IOside == IOside.BTin)
                {
                    if (value == kPHASE.FLIP)
                        ManageDSP.INPUT_BT_PHASE(modData);
                }
                OnPropertyChanged("PhaseStyle");
            }
        }
        /// <summary>
        /// Only INPUT is separated; every other side uses Output_GEQ. Outside a group the data
        /// comes from arrDetail, not arrDevice.
        /// </summary>
        public kBYPASS GEQbypass
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                        return (kBYPASS)(ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[modData.chindex].bypass);
                    else
                        return (kBYPASS)(ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[modData.chindex].bypass);
                }
                else
                if (modData.IOside == IOside.INPUT)
                    return (kBYPASS)(DSPdata.arrDetail[modData.DeviceID].Input_GEQ[modData.chindex].bypass);
                else
                    return (kBYPASS)(DSPdata.arrDetail[modData.DeviceID].Output_GEQ[modData.chindex].bypass);
            }
            set
            {
                // Only the cached arrays are updated; this setter makes no ManageDSP call and
                // raises no change, so callers refresh with UpdateStyle.
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                        ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[modData.chindex].bypass = (byte)value;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[modData.chindex].bypass = (byte)value;
                }
                else
                    if (modData.IOside == IOside.INPUT)
                    DSPdata.arrDetail[modData.DeviceID].Input_GEQ[modData.chindex].bypass = (byte)value;
                else
                    DSPdata.arrDetail[modData.DeviceID].Output_GEQ[modData.chindex].bypass = (byte)value;


                // The same value is copied to each linked channel. Example: chindex 0 with chLink
                // {1, 3} leaves slots 0, 1 and 3 all holding the new value.
                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (modData.IOside == IOside.INPUT)
                                ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[chLink[i]].bypass = (byte)value;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[chLink[i]].bypass = (byte)value;
                        }
                        else
                            if (modData.IOside == IOside.INPUT)
                            DSPdata.arrDetail[modData.DeviceID].Input_GEQ[chLink[i]].bypass = (byte)value;
                        else
                            DSPdata.arrDetail[modData.DeviceID].Output_GEQ[chLink[i]].bypass = (byte)value;
                    }
                }
            }
        }

        /// <summary>
        /// Side mapping: INPUT is input EQ, OUTPUT is output EQ, EQHin is input EQH, EQH is output
        /// EQH, and EQ_TONE is input EQH. Any other side falls back to output EQ.
        /// </summary>
        public kBYPASS PEQbypass
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                        return (kBYPASS)(ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQ.bypass);
                    else if (modData.IOside == IOside.OUTPUT)
                        return (kBYPASS)(ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ.bypass);
                    else if (modData.IOside == IOside.EQHin)
                        return (kBYPASS)(ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH.bypass);
                    else if (modData.IOside == IOside.EQH)
                        return (kBYPASS)(ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQH.bypass);
                    else if (modData.IOside == IOside.EQ_TONE)
                        return (kBYPASS)(ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH.bypass);
                    else
                        return (kBYPASS)(ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ.bypass);
                }
                else
                    if (modData.IOside == IOside.INPUT)
                    return (kBYPASS)(DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQ.bypass);
                else if (modData.IOside == IOside.OUTPUT)
                    return (kBYPASS)(DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQ.bypass);
                else if (modData.IOside == IOside.EQHin)
                    return (kBYPASS)(DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH.bypass);
                else if (modData.IOside == IOside.EQH)
                    return (kBYPASS)(DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQH.bypass);
                else if (modData.IOside == IOside.EQ_TONE)
                {
                    byte startpos = DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQH;
                    var temp_HA = new DataStruct.tag_eq
                    {
                        eqSection = new DataStruct.tag_eq.eq_attr[8]
                    };

                    for (int i = 0; i < 3; i++)
                    {
                        temp_HA.eqSection[i] = DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH.eqSection[i + startpos];
                    }
                    return (kBYPASS)(DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH.bypass);
                }
                else
                    return (kBYPASS)(DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQ.bypass);
            }
            set
            {
                // FLIP is resolved from the current getter: EQ_BYPASS becomes EQ_ON, and any other
                // state becomes EQ_BYPASS. Example: EQ_ON flipped gives EQ_BYPASS. Other values
                // are written as their byte.
                byte rst = 0;
                if (value == kBYPASS.FLIP)
                {
                    if (PEQbypass == kBYPASS.EQ_BYPASS)
                        rst = (byte)kBYPASS.EQ_ON;
                    else
                        rst = (byte)kBYPASS.EQ_BYPASS;
                }
                else rst = (byte)value;

                // The write targets match the getter's mapping, with OUTPUT and unlisted sides
                // handled by the final branch on output EQ.
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQ.bypass = rst;
                    else if (modData.IOside == IOside.EQHin)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH.bypass = rst;
                    else if (modData.IOside == IOside.EQH)
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQH.bypass = rst;
                    else if (modData.IOside == IOside.EQ_TONE)
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH.bypass = rst;
                    else
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ.bypass = rst;
                }
                else
                    if (modData.IOside == IOside.INPUT)
                    DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQ.bypass = rst;
                else if (modData.IOside == IOside.EQHin)
                    DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH.bypass = rst;
                else if (modData.IOside == IOside.EQH)
                    DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQH.bypass = rst;
                else if (modData.IOside == IOside.EQ_TONE)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH.bypass = rst;

                    }
                }
                else
                    DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQ.bypass = rst;


                // Linked channels receive the same resolved byte, so a FLIP leaves them all
                // matching this channel rather than each being toggled on its own.
                if (chLink.Length != 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (modData.IOside == IOside.INPUT)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].EQ.bypass = rst;
                            else if (modData.IOside == IOside.EQHin)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].EQH.bypass = rst;
                            else if (modData.IOside == IOside.EQH)
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].EQH.bypass = rst;
                            else if (modData.IOside == IOside.EQ_TONE)
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].EQH.bypass = rst;
                            else
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].EQ.bypass = rst;
                        }
                        else
                            if (modData.IOside == IOside.INPUT)
                            DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQ.bypass = rst;
                        else if (modData.IOside == IOside.EQHin)
                            DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH.bypass = rst;
                        else if (modData.IOside == IOside.EQH)
                            DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQH.bypass = rst;
                        else if (modData.IOside == IOside.EQ_TONE)
                        {
                            for (int j = 0; j < 3; j++)
                            {
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH.bypass = rst;
                            }
                        }
                        else
                            DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQ.bypass = rst;
                    }
                }
                // Issued once, after the local and linked writes, with section 0, MASTER_BYPASS
                // and this channel's header.
                ManageDSP.SEND_EQ(modData, 0, kStruct.EQ_CMD.MASTER_BYPASS);
            }
        }
        public kBYPASS FIRbypass
        {
            get
            {
                // The INPUT branch reads the FIR data arrays, whose bypass is already a kBYPASS;
                // other sides read the output slot's FirBypass byte.
                if (modData.IOside == IOside.INPUT)
                {
                    if (modData.GroupID > 0)
                        return (ManageGroup.arrFIRgroupData[modData.GroupID].InputFIRdata[modData.chindex].bypass);
                    else return DSPdata.arrFIRdata[modData.DeviceID].InputFIRdata[modData.chindex].bypass;
                }
                else
                {
                    if (modData.GroupID > 0)
                        return (kBYPASS)(ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].FirBypass);
                    else return (kBYPASS)(DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].FirBypass);
                }
            }
            set
            {
                // Only FLIP calls FIR_SEND, always with value 2; other values are ignored. No
                // change is raised, so FIRStyle needs UpdateStyle.
                if (value == kBYPASS.FLIP)
                    ManageDSP.FIR_SEND(modData, (kBYPASS)(byte)2);
            }
        }
        /// <summary>
        /// "mute" only for kMUTE.MUTE; every other value maps to "un_mute".
        /// </summary>
        public string MuteStyle
        {
            get
            {
                if (Mute == kMUTE.MUTE)
                    return "mute";
                else
                    return "un_mute";
            }
        }
        public string PhaseStyle
        {
            get
            {
                // "nor" only for NOR; every other value maps to "inv".
                if (Phase == kPHASE.NOR)
                    return "nor";
                else
                    return "inv";
            }
        }
        public string PEQStyle
        {
            get
            {
                // The PEQ and FIR styles show "off" only for EQ_BYPASS, so any other stored value
                // counts as on.
                if (PEQbypass == kBYPASS.EQ_BYPASS)
                    return "eq_off_small";
                else
                    return "eq_on_small";
            }
        }
        public string FIRStyle
        {
            get
            {
                if (FIRbypass == kBYPASS.EQ_BYPASS)
                    return "fir_off";
                else
                    return "fir_on";
            }
        }
        /// <summary>
        /// Raises all four style keys together, for when the arrays change outside the setters that
        /// raise their own style.
        /// </summary>
        public void UpdateStyle()
        {
            OnPropertyChanged("MuteStyle");
            OnPropertyChanged("PhaseStyle");
            OnPropertyChanged("PEQStyle");
            OnPropertyChanged("FIRStyle");
        }
        /// <summary>
        /// Leaves the default header and chLink unset; the GEQ and PEQ setters then fail on
        /// chLink.Length.
        /// </summary>
        public Mini_HA_DATA() { }
        /// <summary>
        /// chLink is taken once from this header; link changes made later are not picked up by this
        /// instance.
        /// </summary>
        public Mini_HA_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            chLink = ManageDSP.GetChannelLink(modData);
        }
    }
}
