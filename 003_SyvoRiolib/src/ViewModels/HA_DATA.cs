/*
 * Exposes one channel strip of a DSP device, or of a device group, to a data-bound UI. The channel
 * is identified by the module header modData (GroupID, DeviceID, IOside, chindex). Getters read
 * live state from shared static tables: ManageGroup.arrGroupDevice when GroupID is above zero,
 * otherwise DSPdata.arrDevice or DSPdata.arrDetail, with IOside choosing the input, output or port
 * record. Setters either pass the change to a ManageDSP command or write the bypass byte straight
 * into those tables, copy it to each linked channel in chLink, and then raise PropertyChanged for
 * the matching style string. A header constructor or SetHAdata must run CreateHAdata first,
 * because it builds chLink, Gain, Ability and the link list before setting NewSession. UpdateData
 * re-raises notifications so bindings re-read the tables, and evnDataChange passes Gain and link
 * changes on.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static SyvoRio.lib.kStruct;


namespace SyvoRio.lib.ViewModels
{
    
    /// <summary>
    /// Apart from Gain and Ability, the class keeps no copy of channel parameters. Every state
    /// property reads the shared tables on each get, so a bound view is only as current as the last
    /// PropertyChanged raised for that name.
    /// </summary>
    public class HA_DATA : INotifyPropertyChanged
    {
        /// <summary>
        /// Channel indexes linked to this one, as returned by ManageDSP.GetChannelLink. The EQ and
        /// FIR bypass setters write the same byte to each entry, and UpdateLINK refreshes the array
        /// and hands it to Gain. It stays null after the parameterless constructor until SetHAdata
        /// runs.
        /// </summary>
        public int[] chLink;
        /// <summary>
        /// Model id from DSPdata.GETmodelData for this header; it is passed on to the Gain_DATA
        /// constructor.
        /// </summary>
        public int ModelID;
        /// <summary>
        /// Set to true only as the last step of CreateHAdata. While it is false, CHname returns the
        /// placeholder "Channel Name" and GainSliderValue returns 0.0.
        /// </summary>
        public bool NewSession=false;
        /// <summary>
        /// Port count of the device, taken from DSPdata.GetDevicePort in CreateHAdata.
        /// </summary>
        public int TotalChannel;
		/// <summary>
		/// DSP channel count for this side, set by CreateLinkList: Input_DSP on the INPUT side,
		/// Output_DSP otherwise. It decides how many link entries the combo offers.
		/// </summary>
		public int ModelChannel;
        /// <summary>
        /// Locates the channel. Every getter and setter indexes the tables with its GroupID or
        /// DeviceID and chindex, and it is the argument of every ManageDSP call. The constructors
        /// and SetHAdata replace it.
        /// </summary>
        kStruct.tag_module_header modData = new kStruct.tag_module_header(0x00);

        /// <summary>
        /// Chosen in CreateHAdata from the device model, and read only by SourceLabel_str.
        /// </summary>
        private HAType HAchannelType;
        /// <summary>
        /// Slider range that GainSliderValue maps the gain in dB onto; the default is 0 to 100.
        /// </summary>
        public double SliderMin { get; set; } = 0.0;
        public double SliderMax { get; set; } = 100.0;

        /// <summary>
        /// Last link byte seen by the LinkToggle getter or recorded by LinkToggleChange.
        /// LinkToggleChange compares against it so it sends nothing when the state has not changed.
        /// </summary>
        private byte LinkToggle_val;
        /// <summary>
        /// Number of entries CreateLinkList put in LinkItem, which UpdateData uses to bound
        /// LinkSelectX. When the model has fewer than two DSP channels, CreateLinkList returns
        /// before setting it, so it keeps its earlier value (0 at first).
        /// </summary>
        private int LinkNum = 0;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Most callers pass the name explicitly, because they notify a different property from the
        /// member that is running, for example the Mute setter raising MuteStyle.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Taken from whichever model DeviceModel resolves.
        /// </summary>
        public kStruct.Device_TYPE DeviceTYPE
        {
            get
            {
                return DeviceModel.DeviceTYPE;
            }
        }

        /// <summary>
        /// The result depends only on GroupID: the group entry's ModelData when GroupID is above
        /// zero, otherwise the device entry picked by DeviceID. Both IOside branches return the
        /// same entry.
        /// </summary>
        public kStruct.Device_Model DeviceModel
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    //모듈 IO_SIDE 확인 
                    if (modData.IOside == IOside.INPUT || modData.IOside == IOside.AUXin || modData.IOside == IOside.BTin || modData.IOside == IOside.SELECT)
                    {
                        return ManageGroup.arrGroupDevice[modData.GroupID].ModelData;
                    }
                    else
                    {
                        return ManageGroup.arrGroupDevice[modData.GroupID].ModelData;
                    }
                }
                //모듈 IO_SIDE 확인 
                if (modData.IOside == IOside.INPUT || modData.IOside == IOside.AUXin || modData.IOside == IOside.BTin || modData.IOside == IOside.SELECT)
                {
                    return DSPdata.arrDevice[modData.DeviceID].ModelData;
                }
                else
                {
                    return DSPdata.arrDevice[modData.DeviceID].ModelData;    
                }
                
            }
        }

        /// <summary>
        /// Built in CreateHAdata from the header, chLink, ModelID and IOside. Its evnGainChange is
        /// forwarded through HAmoduleChange to evnDataChange.
        /// </summary>
        public Gain_DATA Gain { get; set; }

        /// <summary>
        /// Rebuilt from the header in each CreateHAdata; UpdateData raises "Ability" so bindings
        /// pick up the new instance.
        /// </summary>
        public Ability_DATA Ability { get; set; }

        /// <summary>
        /// Only the INPUT side has phantom power. Other sides report OFF_PHANTOM and ignore writes.
        /// </summary>
        public kStruct.kPHANTOM Phantom
        {
            get
            {
                if (modData.IOside != IOside.INPUT)
                    return kStruct.kPHANTOM.OFF_PHANTOM;
                if (modData.GroupID > 0)
                {
                    return (kStruct.kPHANTOM)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Phantom;
                }
                return (kStruct.kPHANTOM)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Phantom;
            }
            set
            {
                if (modData.IOside != IOside.INPUT) return;
                // The setter leaves the tables alone. It hands the value to
                // ManageDSP.INPUT_PHANTOM and raises PhantomStyle so the button re-reads the
                // getter.
                ManageDSP.INPUT_PHANTOM(modData, value);
                OnPropertyChanged("PhantomStyle");
            }
        }

        /// <summary>
        /// Each side maps to a different stored byte: INPUT reads Mute, AUXin reads the input
        /// record's Mute_Group, BTin reads the input record's Phantom byte, and the remaining sides
        /// read the output record. The four port sides read arrDetail's port arrays only for a
        /// standalone device; under a group they fall through to the output record.
        /// </summary>
        public kStruct.kMUTE Mute
        {
            get
            {

                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        return (kStruct.kMUTE)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Mute;
                    }
                    else if (modData.IOside == IOside.AUXin)
                    {
                        return (kStruct.kMUTE)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Mute_Group;
                    }
                    else if (modData.IOside == IOside.BTin)
                    {
                        return (kStruct.kMUTE)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Phantom;

                    }
                    else
                    {
                        return (kStruct.kMUTE)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Mute;

                    }
                }
                if (modData.IOside == IOside.INPUT)
                {
                    return (kStruct.kMUTE)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Mute;
                }
                else if (modData.IOside == IOside.AUXin)
                {
                    return (kStruct.kMUTE)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Mute_Group;
                }
                else if (modData.IOside == IOside.BTin)
                {
                    return (kStruct.kMUTE)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Phantom;

                }
                else if (modData.IOside == IOside.PORT_ANA_INPUT)
                {
                    return (kStruct.kMUTE)DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex].mute;
                }
                else if (modData.IOside == IOside.PORT_ANA_OUTPUT)
                {
                    return (kStruct.kMUTE)DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[modData.chindex].mute;
                }
                else if (modData.IOside == IOside.PORT_DIGITAL_INPUT)
                {
                    return (kStruct.kMUTE)DSPdata.arrDetail[modData.DeviceID].PortInputDigital[modData.chindex].mute;
                }
                else if (modData.IOside == IOside.PORT_DIGITAL_OUTPUT)
                {
                    return (kStruct.kMUTE)DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[modData.chindex].mute;
                }
                else
                {
                    return (kStruct.kMUTE)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Mute;
                }
            }
            // INPUT, OUTPUT, AUXin and BTin each have their own ManageDSP command, and any other
            // side, including the port sides, goes through MUTE_SEND. Every path raises MuteStyle
            // exactly once; the Mute property itself is not notified.
            set
            {
                if (modData.IOside == IOside.INPUT)
                {
                    ManageDSP.INPUT_MUTE(modData, value);
                    OnPropertyChanged("MuteStyle");
                    return;
                }
                if (modData.IOside == IOside.OUTPUT)
                {
                    ManageDSP.OUTPUT_MUTE(modData, value);
                    OnPropertyChanged("MuteStyle");
                    return;
                }
                else if (modData.IOside == IOside.AUXin)
                {
                    ManageDSP.INPUT_AUX_MUTE(modData, value);
                    OnPropertyChanged("MuteStyle");
                    return;
                }
                else if (modData.IOside == IOside.BTin)
                {
                    ManageDSP.INPUT_BT_MUTE(modData, value);
                    OnPropertyChanged("MuteStyle");
                    return;
                }
                else
                {
                    ManageDSP.MUTE_SEND(modData, value);
                }
                OnPropertyChanged("MuteStyle");
            }
        }

        /// <summary>
        /// The mapping follows the same pattern as Mute: INPUT and the output records use pol,
        /// AUXin reads the input record's CUE byte, BTin reads the input record's Group byte, and
        /// port sides read arrDetail's phase field when the channel is not in a group.
        /// </summary>
        public kStruct.kPHASE Phase
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        return (kStruct.kPHASE)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].pol;
                    }
                    else if (modData.IOside == IOside.AUXin)
                    {
                        return (kStruct.kPHASE)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].CUE;
                    }
                    else if (modData.IOside == IOside.BTin)
                    {
                        return (kStruct.kPHASE)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Group;
                    }
                    else
                    {
                        return (kStruct.kPHASE)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].pol;

                    }
                }
                if (modData.IOside == IOside.INPUT)
                {
                    return (kStruct.kPHASE)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].pol;
                }
                else if (modData.IOside == IOside.AUXin)
                {
                    return (kStruct.kPHASE)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].CUE;
                }
                else if (modData.IOside == IOside.BTin)
                {
                    return (kStruct.kPHASE)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Group;
                }
                else if (modData.IOside == IOside.PORT_ANA_INPUT)
                {
                    return (kStruct.kPHASE)DSPdata.arrDetail[modData.DeviceID].PortInputAnalog[modData.chindex].phase;
                }
                else if (modData.IOside == IOside.PORT_ANA_OUTPUT)
                {
                    return (kStruct.kPHASE)DSPdata.arrDetail[modData.DeviceID].PortOutputAnalog[modData.chindex].phase;
                }
                else if (modData.IOside == IOside.PORT_DIGITAL_INPUT)
                {
                    return (kStruct.kPHASE)DSPdata.arrDetail[modData.DeviceID].PortInputDigital[modData.chindex].phase;
                }
                else if (modData.IOside == IOside.PORT_DIGITAL_OUTPUT)
                {
                    return (kStruct.kPHASE)DSPdata.arrDetail[modData.DeviceID].PortOutputDigital[modData.chindex].phase;
                }
                else
                {
                    return (kStruct.kPHASE)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].pol;
                }
            }
            // For INPUT, OUTPUT, AUXin and BTin a command is sent only when the value is FLIP, and
            // those commands take no value, so NORMAL only raises PhaseStyle. Other sides pass the
            // value itself to PHASE_SEND.
            set
            {
                if (modData.IOside == IOside.INPUT)
                {
                    if (value == kStruct.kPHASE.FLIP) ManageDSP.INPUT_PHASE(modData);
                    OnPropertyChanged("PhaseStyle");
                    return;
                }
                if (modData.IOside == IOside.OUTPUT)
                {
                    if (value == kStruct.kPHASE.FLIP) ManageDSP.OUTPUT_PHASE(modData);
                    OnPropertyChanged("PhaseStyle");
                    return;
                }
                else if (modData.IOside == IOside.AUXin)
                {
                    if (value == kStruct.kPHASE.FLIP) ManageDSP.INPUT_AUX_PHASE(modData);
                    OnPropertyChanged("PhaseStyle");
                    return;
                }
                else if (modData.IOside == IOside.BTin)
                {
                    if (value == kStruct.kPHASE.FLIP) ManageDSP.INPUT_BT_PHASE(modData);
                    OnPropertyChanged("PhaseStyle");
                    return;
                }
                else
                {
                    ManageDSP.PHASE_SEND(modData, value);
                }
                OnPropertyChanged("PhaseStyle");
            }
        }

        /// <summary>
        /// Side mapping: INPUT gives input EQ, OUTPUT gives output EQ, EQHin gives input EQH, EQH
        /// gives output EQH, EQ_TONE gives input EQH, and any other side gives output EQ.
        /// </summary>
        public kStruct.kBYPASS EQ_MasterBypass
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        return (kStruct.kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQ.bypass;
                    }
                    else if (modData.IOside == IOside.OUTPUT)
                    {
                        return (kStruct.kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ.bypass;
                    }
                    else if (modData.IOside == IOside.EQHin)
                    {
                        return (kStruct.kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH.bypass;
                    }
                    else if (modData.IOside == IOside.EQH)
                    {
                        return (kStruct.kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQH.bypass;
                    }
                    else if (modData.IOside == IOside.EQ_TONE)
                    {
                        return (kStruct.kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH.bypass;
                    }
                    else
                    {
                        return (kStruct.kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ.bypass;
                    }
                }
                if (modData.IOside == IOside.INPUT)
                {
                    return (kStruct.kBYPASS)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQ.bypass;
                }
                else if (modData.IOside == IOside.OUTPUT)
                {
                    return (kStruct.kBYPASS)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQ.bypass;
                }
                else if (modData.IOside == IOside.EQHin)
                {
                    return (kStruct.kBYPASS)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH.bypass;
                }
                else if (modData.IOside == IOside.EQH)
                {
                    return (kStruct.kBYPASS)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQH.bypass;
                }
                else if (modData.IOside == IOside.EQ_TONE)
                {
                    // The value returned here is the input record's EQH bypass byte, the same byte
                    // the EQ_TONE branch of the setter writes.
                    var device = DSPdata.arrDevice[modData.DeviceID];
                    var model = device.ModelData;
                    byte tone_start_sect = model.Input_EQH;
                    var tone_eq = new DataStruct.tag_eq();
                    tone_eq.eqSection = new DataStruct.tag_eq.eq_attr[8];
                    for (int i = 0; i < 3; i++)
                    {
                        tone_eq.eqSection[i] = device.InputData[modData.chindex].EQH.eqSection[i + tone_start_sect];
                    }
                    return (kStruct.kBYPASS)device.InputData[modData.chindex].EQH.bypass;
                }
                else
                {
                    return (kStruct.kBYPASS)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQ.bypass;
                }
            }
            // Writes the byte straight into the group or device table without sending a command;
            // EQmasterBypassFlip calls SEND_EQ after this. There is no separate OUTPUT branch, so
            // OUTPUT and every side not listed land on the output EQ record, matching the getter.
            set
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQ.bypass = (byte)value;
                    }
                    else if (modData.IOside == IOside.EQHin)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH.bypass = (byte)value;
                    }
                    else if (modData.IOside == IOside.EQH)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQH.bypass = (byte)value;
                    }
                    else if (modData.IOside == IOside.EQ_TONE)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH.bypass = (byte)value;
                    }

                    else
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ.bypass = (byte)value;
                    }
                }
                else
                {
                    //UI에서 변경시 즉시 CMD 전송을 방지 
                    if (modData.IOside == IOside.INPUT)
                    {
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQ.bypass = (byte)value;
                    }
                    else if (modData.IOside == IOside.EQHin)
                    {
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH.bypass = (byte)value;
                    }
                    else if (modData.IOside == IOside.EQH)
                    {
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQH.bypass = (byte)value;
                    }
                    else if (modData.IOside == IOside.EQ_TONE)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH.bypass = (byte)value;
                        }
                        
                    }
                    else
                    {
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQ.bypass = (byte)value;
                    }
                }

                // Repeats the write for every linked index with the same side-to-record mapping,
                // so linked channels share one bypass byte. Example: on INPUT channel 0 with
                // chLink holding {1}, both InputData[0] and InputData[1] get the byte. chLink must
                // be non-null here; an empty array skips the loop.
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (modData.IOside == IOside.INPUT)
                            {
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].EQ.bypass = (byte)value;
                            }
                            else if (modData.IOside == IOside.EQHin)
                            {
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].EQH.bypass = (byte)value;
                            }
                            else if (modData.IOside == IOside.EQH)
                            {
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].EQH.bypass = (byte)value;
                            }
                            else if (modData.IOside == IOside.EQ_TONE)
                            {
                                ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].EQH.bypass = (byte)value;
                            }
                            
                            else
                            {
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].EQ.bypass = (byte)value;
                            }
                        }
                        else
                        {
                            //UI에서 변경시 즉시 CMD 전송을 방지 
                            if (modData.IOside == IOside.INPUT)
                            {
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQ.bypass = (byte)value;
                            }
                            else if (modData.IOside == IOside.EQHin)
                            {
                                DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH.bypass = (byte)value;
                            }
                            else if (modData.IOside == IOside.EQH)
                            {
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQH.bypass = (byte)value;
                            }
                            else if (modData.IOside == IOside.EQ_TONE)
                            {
                                for (int k = 0; k < 3; k++)
                                {
                                    DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH.bypass = (byte)value;
                                }
                            }
                            else
                            {
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQ.bypass = (byte)value;
                            }
                        }
                    }

                }
                // Only the style string is notified here; PEQenable is refreshed by UpdateEnable.
                OnPropertyChanged("EQbypassStyle");
            }
        }

        /// <summary>
        /// Read-only. If the model reports no GEQ on this side (Input_GEQ or Output_GEQ is 0), the
        /// result is BYPASS without touching the tables. A group reads its own Input_GEQ/Output_GEQ
        /// arrays, a device reads arrDetail, and sides other than INPUT and OUTPUT always give
        /// BYPASS.
        /// </summary>
        public kStruct.kBYPASS GEQ_MasterBypass
        {
            get
            {
                if (modData.IOside == IOside.INPUT)
                {
                    if (DeviceModel.Input_GEQ == 0) return kStruct.kBYPASS.BYPASS;
                    if (modData.GroupID > 0)
                    {
                        return (kStruct.kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[modData.chindex].bypass;
                    }
                    else
                    {
                        return (kStruct.kBYPASS)DSPdata.arrDetail[modData.DeviceID].Input_GEQ[modData.chindex].bypass;
                    }
                }
                else if (modData.IOside == IOside.OUTPUT)
                {
                    if (DeviceModel.Output_GEQ == 0) return kStruct.kBYPASS.BYPASS;
                    if (modData.GroupID > 0)
                    {
                        return (kStruct.kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[modData.chindex].bypass;
                    }
                    else
                    {
                        return (kStruct.kBYPASS)DSPdata.arrDetail[modData.DeviceID].Output_GEQ[modData.chindex].bypass;
                    }
                }
                return kStruct.kBYPASS.BYPASS;
            }
        }

        /// <summary>
        /// Only OUTPUT channels have an FIR stage; every other side reads as BYPASS.
        /// </summary>
        public kStruct.kBYPASS FIR_Bypass
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.OUTPUT)
                    {
                        return (kStruct.kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].FirBypass;
                    }
                    return kStruct.kBYPASS.BYPASS;
                }
                
                if (modData.IOside == IOside.OUTPUT)
                {
                    
                    return (kStruct.kBYPASS)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].FirBypass;
                }
                return kStruct.kBYPASS.BYPASS;
            }
            // FLIP is resolved against the current getter: if it reads BYPASS the stored byte
            // becomes 1, otherwise 0, so repeated flips alternate between 1 and 0. Any other value
            // is cast straight to its byte.
            set
            {
                byte bypass_val;
                if (value == kStruct.kBYPASS.FLIP)
                {
                    //reverse FirBypass 
                    bypass_val = (FIR_Bypass == kStruct.kBYPASS.BYPASS) ? (byte)1 : (byte)0;
                }
                else { 
                    bypass_val = (byte)value; 
                }

                // Only OUTPUT sides are written, for this channel and for its links. Other sides
                // change nothing but still raise FIRbypassStyle.
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.OUTPUT)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].FirBypass = bypass_val;
                    }
                    
                }
                else
                {
                    //UI에서 변경시 즉시 CMD 전송을 방지 
                    
                    if (modData.IOside == IOside.OUTPUT)
                    {
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].FirBypass = bypass_val;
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
                                ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].FirBypass = bypass_val;
                            }
                            
                        }
                        else
                        {
                            //UI에서 변경시 즉시 CMD 전송을 방지 
                            if (modData.IOside == IOside.OUTPUT)
                            {
                                DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].FirBypass = bypass_val;
                            }
                        }
                    }

                }
                OnPropertyChanged("FIRbypassStyle");
            }
        }

        /// <summary>
        /// For a group, and for device formats other than ADAU1452_LIMIT, a 1 in either the RMS or
        /// the peak limiter block means the limiter is active.
        /// </summary>
        public kStruct.kBYPASS LimiterBypass
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.OUTPUT)
                    {
                        if ((ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.bypass == 1) || (ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.bypass == 1))
                            return kStruct.kBYPASS.UNBYPASS;
                        else
                            return kStruct.kBYPASS.BYPASS;
                    }
                    return kStruct.kBYPASS.BYPASS;
                }

                if (modData.IOside == IOside.OUTPUT)
                {
                    // ADAU1452_LIMIT models keep limiter state in arrDetail's dynamics arrays, and
                    // a 0 in either the peak or the RMS entry reports BYPASS, so both must be
                    // nonzero to read as active. Example: peak 1 and RMS 0 reads BYPASS here, but
                    // UNBYPASS under the other layout below.
                    if ((DSPdata.arrDevice[modData.DeviceID].ModelData.Output_limit_peak == kStruct.LimiterFormat.ADAU1452_LIMIT) ||
                        (DSPdata.arrDevice[modData.DeviceID].ModelData.Output_limit_rms == kStruct.LimiterFormat.ADAU1452_LIMIT))
                    {
                        if ((DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_Peak[modData.chindex].bypass == 0)
                        || (DSPdata.arrDetail[modData.DeviceID].Output_Dynamic_RMS[modData.chindex].bypass == 0))
                            return kStruct.kBYPASS.BYPASS;
                        else
                            return kStruct.kBYPASS.UNBYPASS;
                    }
                    else
                    {
                        if ((DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.bypass == 1) ||
                            (DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.bypass == 1))
                            return kStruct.kBYPASS.UNBYPASS;
                        else
                            return kStruct.kBYPASS.BYPASS;
                    }
                }
                
                return kStruct.kBYPASS.BYPASS;
            }
            // Only FLIP does anything: it asks ManageDSP.OUTPUT_LIMIT to toggle the bypass, with
            // LIMITER_Bypass as the parameter type. BYPASS or UNBYPASS only raise LimitStyle.
            set
            {
                if (value == kStruct.kBYPASS.FLIP)
                {
                    //LimiterBypass는 UI에서 변수별로 Bypass 버튼으로 flip 시키면 ADAU1775, ADAU1452, BlueArt 3가지의 형식이 다 다름으로 
                    //GUI별로 Limit Bypass 기능을 각각 지정 
                    ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.LIMITER_Bypass);
                }
                OnPropertyChanged("LimitStyle");
            }
        }

        /// <summary>
        /// INPUT reads the input record's delay block; every other side reads the output record.
        /// </summary>
        public kStruct.kBYPASS Delay_Bypass
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        return (kStruct.kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Delay.bypass;
                    }
                    return (kStruct.kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Delay.bypass;
                }
                if (modData.IOside == IOside.INPUT)
                {
                    return (kStruct.kBYPASS)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Delay.bypass;
                }
                return (kStruct.kBYPASS)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Delay.bypass;
            }
            // Only INPUT and OUTPUT sides are written. There is no ManageDSP command, no copy to
            // linked channels and no notification; DelayEnable is refreshed by UpdateEnable.
            set
            {
                if (modData.GroupID > 0)
                {

                    if (modData.IOside == IOside.INPUT)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Delay.bypass = (byte)value;
                    }
                    else if (modData.IOside == IOside.OUTPUT)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Delay.bypass = (byte)value;
                    }
                }
                else
                {
                    //UI에서 변경시 즉시 CMD 전송을 방지 
                    if (modData.IOside == IOside.INPUT)
                    {
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Delay.bypass = (byte)value;
                    }
                    else if (modData.IOside == IOside.OUTPUT)
                    {
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Delay.bypass = (byte)value;
                    }
                }
            }
        }


        /// <summary>
        /// The stored name is a char array, which is turned into a string and passed through
        /// kStruct.trimChartoString. INPUT reads the input record and every other side the output
        /// record. Renaming goes through SetChannelName.
        /// </summary>
        public string CHname
        {
            get
            {
                if (!NewSession) return "Channel Name";
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        return kStruct.trimChartoString(new string(ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].name));
                    }
                    return kStruct.trimChartoString(new string(ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].name));
                }
                else
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        return kStruct.trimChartoString(new string(DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].name));
                    }
                    return kStruct.trimChartoString(new string(DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].name));    
                }
                
            }
        }

        /// <summary>
        /// The style properties map a state getter onto one of two keys bound by the view; the
        /// state setters and UpdateStyle raise their notifications.
        /// </summary>
        public string LimitStyle
        {
            get
            {
                if (LimiterBypass == kStruct.kBYPASS.BYPASS)
                {
                    return "limiter_off";
                }
                else
                {
                    return "limiter_on";
                }
            }
        }

        public string MuteStyle
        {
            get
            {
                if (Mute == kStruct.kMUTE.MUTE)
                {
                    return "mute";
                }
                else
                {
                    return "un_mute";
                }
            }
        }

        /// <summary>
        /// Reuses the mute/un_mute keys: phantom on shows as "mute".
        /// </summary>
        public string PhantomStyle
        {
            get
            {
                if(Phantom == kStruct.kPHANTOM.ON_PHANTOM)
                {
                    return "mute";
                }
                else
                {
                    return "un_mute";
                }
            }
        }

        /// <summary>
        /// Only NORMAL gives "nor"; FLIP or any other phase value gives "inv".
        /// </summary>
        public string PhaseStyle
        {
            get
            {
                if (Phase == kStruct.kPHASE.NORMAL)
                {
                    return "nor";
                }
                else
                {
                    return "inv";
                }
            }
        }


        /// <summary>
        /// A nonzero Link gives "delay_on"; unlinked reuses "un_mute".
        /// </summary>
        public string LinkStyle
        {
            get
            {
                if (LinkToggle)
                {
                    return "delay_on";
                }
                else
                {
                    return "un_mute";
                }
            }
        }

        public string EQbypassStyle
        {
            get
            {
                if (EQ_MasterBypass == kStruct.kBYPASS.BYPASS)
                {
                    return "eq_off";
                }
                else
                {
                    return "eq_on";
                }
            }
        }

        public string GEQbypassStyle
        {
            get
            {
                if (GEQ_MasterBypass == kStruct.kBYPASS.BYPASS)
                {
                    return "eq_off";
                }
                else
                {
                    return "eq_on";
                }
            }
        }

        public string FIRbypassStyle
        {
            get
            {
                if (FIR_Bypass == kStruct.kBYPASS.BYPASS)
                {
                    return "fir_off";
                }
                else
                {
                    return "fir_on";
                }
            }
        }

        /// <summary>
        /// SOURCE_SELECT gives "SOURCE"; AMP_MODE, NON_TYPE and STEREO_LINK all give "MODE".
        /// </summary>
        public string SourceLabel_str
        {
            get
            {
                if (HAchannelType == HAType.SOURCE_SELECT)
                    return "SOURCE";
                else
                    return "MODE";
            }
        }


        /// <summary>
        /// The enable flags are true whenever the matching bypass getter is not BYPASS;
        /// UpdateEnable raises them together.
        /// </summary>
        public bool LimitEnable
        {
            get
            {
                if (LimiterBypass == kStruct.kBYPASS.BYPASS)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public bool DelayEnable
        {
            get
            {
                if (Delay_Bypass == kStruct.kBYPASS.BYPASS)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public bool PEQenable
        {
            get
            {
                if (EQ_MasterBypass == kStruct.kBYPASS.BYPASS)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public bool GEQenable
        {
            get
            {
                if (GEQ_MasterBypass == kStruct.kBYPASS.BYPASS)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public bool FIRenable
        {
            get
            {
                if (FIR_Bypass == kStruct.kBYPASS.BYPASS)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        #region 채널의 Link는 stereo는 True/False만 지원 2way 3way의 Delay_time이 Link되는 경우 ComboBox사용 
        /// <summary>
        /// LinkToggle discards assigned values, so the stored Link is changed only through
        /// LinkToggleChange. This method's notification makes LinkStyle re-read that stored value.
        /// </summary>
        public void LinkStereoFlip()
        {
            if (Link == 0)
            {
                LinkToggle = true;
            }
            else
            {
                LinkToggle = false;
            }
            OnPropertyChanged("LinkStyle");
        }

        /// <summary>
        /// The setter writes the new byte into the tables and linked channels, and only then is
        /// SEND_EQ called with section 0 and MASTER_BYPASS.
        /// </summary>
        public void EQmasterBypassFlip()
        {
            if (EQ_MasterBypass == kStruct.kBYPASS.BYPASS)
            {
                EQ_MasterBypass = kStruct.kBYPASS.UNBYPASS;
            }
            else
            {
                EQ_MasterBypass = kStruct.kBYPASS.BYPASS;
            }

            OnPropertyChanged("EQbypassStyle");
            ManageDSP.SEND_EQ(modData, 0, kStruct.EQ_CMD.MASTER_BYPASS);
        }

        /// <summary>
        /// Passes FLIP so the setter works out the new byte from the current state and copies it to
        /// the linked outputs. OUTPUT_FIR_BYPASS is called only after the tables hold the new byte.
        /// </summary>
        public void FIRbypassFlip()
        {
            FIR_Bypass = kStruct.kBYPASS.FLIP;
            OnPropertyChanged("FIRbypassStyle");
            ManageDSP.OUTPUT_FIR_BYPASS(modData);
        }



        /// <summary>
        /// Link byte of this channel: 0 means not linked, and any other value is a link id. The
        /// stereo toggle stores chindex+1, while the combo stores the chosen LinkID. For a group,
        /// any side other than INPUT uses the output record.
        /// </summary>
        public byte Link
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Link;
                    }
                    else return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Link;
                }

                if (modData.IOside == IOside.INPUT)
                {
                    return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Link;
                }
                else return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Link;
            }
            // Writes only this channel's byte, with no command and no notification; the ManageDSP
            // link calls are what the UI paths use.
            set
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Link = value;
                    }
                    else
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Link = value;
                    }
                    return;
                }

                if (modData.IOside == IOside.INPUT)
                {
                    DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Link = value;
                }
                else
                {
                    DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Link = value;
                }
            }
        }

        /// <summary>
        /// Reading the getter also copies Link into LinkToggle_val, which LinkToggleChange compares
        /// against. The setter keeps nothing.
        /// </summary>
        public bool LinkToggle
        {
            get
            {
                LinkToggle_val = Link;
                if (Link == 0) return false;
                return true;
            }
            set { }
        }

        public bool isLInkToggle { get; set; }

        public void LinkToggleChange(bool value)
        {
            //Group 출력 Output 채널은 무조건 Stereo Link 이기 때문에 Stereo Link가 아닌 장비나 조건은 동작하면 안됨 
            if (modData.IOside == IOside.OUTPUT)
            {
                // Stereo toggling applies only when this side's model has exactly two DSP
                // channels. Sides other than INPUT and OUTPUT are not gated.
                if (DeviceModel.Output_DSP != 2) return;
            }
            else if (modData.IOside == IOside.INPUT)
            {
                if (DeviceModel.Input_DSP != 2) return;
            }
            // Example: chindex 0 switching on gives num 1, and switching off gives 0.
            byte num = value ? (byte)(modData.chindex + 1) : (byte)0; //value 값이 Ch Select 번호 

            // When the request matches the last known link byte, nothing is sent. Otherwise the
            // byte is recorded first, so a repeated call with the same state is dropped.
            if (LinkToggle_val != num)
            {
                LinkToggle_val = num;
                if (modData.IOside == IOside.INPUT)
                {
                    // The link id sent is chindex+1 (or 0 to unlink) with the last argument true;
                    // LinkSelectChange passes false for the combo path.
                    if (value)
                        ManageDSP.INPUT_LINK_PARAM(modData, modData.chindex + 1, true);
                    else
                        ManageDSP.INPUT_LINK_PARAM(modData, 0, true);
                }
                else
                {
                    if (value)
                        ManageDSP.OUTPUT_LINK_PARAM(modData, modData.chindex + 1, true);
                    else
                        ManageDSP.OUTPUT_LINK_PARAM(modData, 0, true);
                }

                // Re-reads the link list afterwards, so Gain and the bypass setters follow the new
                // pairing, and tells evnDataChange listeners.
                UpdateLINK();
            }


        }
        #endregion

        /// <summary>
        /// Entries built by CreateLinkList. The backing collection is cleared and refilled rather
        /// than replaced, so a bound combo stays attached to the same instance.
        /// </summary>
        public ObservableCollection<LinkSel_cls> LinkItem { get { return LinkItem_val; } }

        private ObservableCollection<LinkSel_cls> LinkItem_val = new ObservableCollection<LinkSel_cls>();

        /// <summary>
        /// Mirrors Link. The setter discards values; a choice from the combo goes through
        /// LinkSelectChange.
        /// </summary>
        public byte LinkSelect
        {
            get
            {
                return Link;
            }
            set { }
        }

        /// <summary>
        /// Combo index shown by LinkSelectX, where -1 means no selection. It is reset in
        /// CreateHAdata and recomputed in UpdateData.
        /// </summary>
        private int _linkX = -1;

        public int LinkSelectX
        {
            get
            {
                return _linkX;
            }
            set { }
        }

        /// <summary>
        /// Sends the chosen link id as given, without checking it, with the last argument false.
        /// Then UpdateLINK refreshes chLink and notifies listeners.
        /// </summary>
        public void LinkSelectChange(byte value)
        {
            if (modData.IOside == IOside.INPUT)
            {
                ManageDSP.INPUT_LINK_PARAM(modData, value, false);
            }
            else
            {
                ManageDSP.OUTPUT_LINK_PARAM(modData, value, false);
            }
            UpdateLINK();
        }

        /// <summary>
        /// Builds the strip label from the 1-based channel number and the model's stereo-link
        /// settings.
        /// </summary>
        public string ChannelLabel_str
        {
            get
            {
                if (modData.IOside == IOside.INPUT)
                {
                    if (DeviceModel.StereoLinkInput > 0)
                    {
                        string chkLab = "";
                        if (DeviceModel.StereoLinkInput > 1)
                        {
                            // An even 1-based number gives L and an odd one R: chindex 0 is "INPUT
                            // R" and chindex 1 is "INPUT L". When StereoLinkInput is exactly 1 the
                            // suffix stays empty, giving "INPUT ".
                            if (((modData.chindex + 1) % 2) == 0)
                            {
                                chkLab = "L";
                            }
                            else
                                chkLab = "R";
                        }
                        return "INPUT " + chkLab;

                    }
                    return "IN " + ((modData.chindex + 1)).ToString();

                }
                else
                {
                    if (DeviceModel.StereoLinkOutput > 0)
                    {
                        string chkLab = "";
                        // The pair number is (chindex+2)/2 in integer math. Example: chindex 2
                        // gives 4/2 = 2 and chindex 3 gives 5/2 = 2, so both show as pair 2; with
                        // StereoLinkOutput other than 1 they read "OUT 2R" and "OUT 2L".
                        int grp_ch_temp = modData.chindex + 1;
                        grp_ch_temp++;
                        grp_ch_temp /= 2;
                        if (DeviceModel.StereoLinkOutput != 1)
                        {
                            if (((modData.chindex + 1) % 2) == 0)
                            {
                                chkLab = "L";
                            }
                            else
                                chkLab = "R";
                        }
                        return "OUT " + grp_ch_temp.ToString() + chkLab;
                    }
                    // Without stereo linking the label is just the 1-based index, e.g. chindex 4
                    // gives "OUT 5".
                    return "OUT " + ((modData.chindex + 1)).ToString();
                }
            }

        }

        /// <summary>
        /// Converts Gain.Gain_db into the SliderMin–SliderMax range with TConvert.db2Value, using
        /// the Gain object's MinGain and MaxGain as the dB limits. Before NewSession it returns
        /// 0.0, and the setter discards values.
        /// </summary>
        public double GainSliderValue
        {
            get
            {
                if (NewSession)
                {
                    return TConvert.db2Value(Gain.Gain_db, SliderMin, SliderMax, Gain.MinGain, Gain.MaxGain);
                }
                return 0.0;
            }
            set { }
        }

        /// <summary>
        /// Stores the raw slider position in Gain.Gain_sli and notifies "Gain"; GainSliderValue
        /// itself is not raised here.
        /// </summary>
        public void SetGainSliderValue(double value)
        {
            Gain.Gain_sli = value;
            OnPropertyChanged("Gain");
        }

        /// <summary>
        /// The name goes to ManageDSP.CHANNEL_STRIP, and CHname is notified so the label re-reads
        /// the stored name.
        /// </summary>
        public void SetChannelName(string chName)
        {
            ManageDSP.CHANNEL_STRIP(modData, chName);
            OnPropertyChanged("CHname");
        }

        /// <summary>
        /// Rebuilds the link combo entries for this side's DSP channel count. The count is always
        /// taken from DSPdata.arrDevice by DeviceID, even for a group.
        /// </summary>
        private void CreateLinkList()
        {
            LinkItem_val.Clear();

            ModelChannel = DSPdata.arrDevice[modData.DeviceID].ModelData.Output_DSP;
            if (modData.IOside == IOside.INPUT)
            {
                ModelChannel = DSPdata.arrDevice[modData.DeviceID].ModelData.Input_DSP;
            }
            // With fewer than two channels there is nothing to link; the list stays empty and
            // LinkNum is left unchanged.
            if (ModelChannel < 2) return;

            LinkItem_val.Add(new LinkSel_cls() { LinkID = 0x00, LinkName = "NOT LINK" });
            // A two-channel side offers only NOT LINK and LINK A, so LinkNum becomes 2.
            if (ModelChannel == 2)
            {
                LinkItem_val.Add(new LinkSel_cls() { LinkID = 0x01, LinkName = "LINK A" });
                LinkNum = LinkItem_val.Count;
                return;
            }
            else
            {
                // Example: 8 channels gives odd = 4, so after NOT LINK and LINK A the loop runs i
                // = 2 to 5 and adds LINK B, C, D and E, which makes LinkNum 6.
                int odd = ModelChannel / 2;
                if (ModelChannel > 1)
                    LinkItem_val.Add(new LinkSel_cls() { LinkID = 0x01, LinkName = "LINK A" });
                for (byte i = 0x02; i <= odd + 1; i++)
                {
                    // The break caps names at LINK Z (i = 26) and also stops the byte counter
                    // before it could wrap.
                    if (i > 26) { break; }
                    char chkname = (char)(65 + (i - 1));
                    LinkItem_val.Add(new LinkSel_cls() { LinkID = i, LinkName = $"LINK {chkname}" });
                }

            }
            LinkNum = LinkItem_val.Count;
        }

        /// <summary>
        /// The order matters: chLink must exist before Gain_DATA is built with it, and NewSession
        /// is set last so the placeholder getters stay in use until every part is ready.
        /// </summary>
        private void CreateHAdata()
        {
            chLink = ManageDSP.GetChannelLink(modData);
            ModelID = DSPdata.GETmodelData(modData).ID;
            TotalChannel = DSPdata.GetDevicePort(modData);
            Ability = new Ability_DATA(modData);
            //Link(HA_DATA.LinkSelect) Bypass Flip하면 INIT True=> stereo기능+ Combo true기능 두기능이 모두  visibilty 동작이 되어 
            //Combo Color에서 True 시키지 않을 경우 초기화 시킴, 채널당 한번 Initialize 시킴
            _linkX = -1;
            OnPropertyChanged("LinkSelectX");
            CreateLinkList();


            // The Gain object is created fresh on each call, and its change event is forwarded to
            // evnDataChange through HAmoduleChange.
            Gain = new Gain_DATA(modData, chLink, ModelID, modData.IOside);
            Gain.evnGainChange += HAmoduleChange;
            // Precedence: a selectable input source wins, then the DSPICO_AMP and DS_SERIES amp
            // types, then BLUE_ART, then stereo-linked outputs. Anything else falls back to
            // SOURCE_SELECT.
            if (DeviceModel.SelInputSource > 0)
            {
                //START/MEMORY/SLOT 
                HAchannelType = HAType.SOURCE_SELECT;
            }
            else if ((DeviceModel.DeviceTYPE == kStruct.Device_TYPE.DSPICO_AMP) || (DeviceModel.DeviceTYPE == kStruct.Device_TYPE.DS_SERIES))
            {
                HAchannelType = HAType.AMP_MODE;
            }
            else if ((DeviceModel.DeviceTYPE == kStruct.Device_TYPE.BLUE_ART))
            {
                HAchannelType = HAType.NON_TYPE;
            }
            else if (DeviceModel.StereoLinkOutput > 0)
            {
                HAchannelType = HAType.STEREO_LINK;
            }
            else
            {
                HAchannelType = HAType.SOURCE_SELECT;
            }
            NewSession = true;
        }

        /// <summary>
        /// Points the instance at another channel and rebuilds its data. Only LinkSelectX is
        /// notified here, so bound views show the new channel after UpdateData.
        /// </summary>
        public void SetHAdata(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            CreateHAdata();
        }


        /// <summary>
        /// Leaves modData as built from 0x00, with chLink and Gain unset, so SetHAdata is needed
        /// before most members work.
        /// </summary>
        public HA_DATA()
        {

        }

        public HA_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            CreateHAdata();
        }

        /// <summary>
        /// The side is overridden before CreateHAdata, so chLink, Gain, the link list and every
        /// getter use the custom side.
        /// </summary>
        public HA_DATA(kStruct.tag_module_header hdr, IOside IOcustom)
        {
            modData = hdr;
            modData.IOside = IOcustom;
            CreateHAdata();
        }


        /// <summary>
        /// Refreshes chLink from ManageDSP and hands the same array to Gain, then raises
        /// evnDataChange with MODULE_TYPE.LINK.
        /// </summary>
        public void UpdateLINK()
        {
            chLink = ManageDSP.GetChannelLink(modData);
            Gain.chLink = chLink;

            if (evnDataChange != null)
            {
                evnDataChange(modData, kStruct.MODULE_TYPE.LINK);
            }
        }


        /// <summary>
        /// Raises each enable flag so controls re-evaluate whether their module is active.
        /// </summary>
        public void UpdateEnable()
        {
            OnPropertyChanged("LimitEnable");   //Limiter
            OnPropertyChanged("FIRenable");     //FIR
            OnPropertyChanged("DelayEnable");   //Delay
            OnPropertyChanged("PEQenable");     //PEQ
            OnPropertyChanged("GEQenable");     //GEQ
        }

        /// <summary>
        /// Raises each style key so button looks re-read the current table state.
        /// </summary>
        public void UpdateStyle()
        {
            OnPropertyChanged("MuteStyle");          //Mute
            OnPropertyChanged("PhaseStyle");        //Phase
            OnPropertyChanged("LimitStyle");     //Limiter
            OnPropertyChanged("EQbypassStyle");     //PEQ bypass
            OnPropertyChanged("GEQbypassStyle");     //GEQ bypass
            OnPropertyChanged("FIRbypassStyle");   //FIR
        }

        /// <summary>
        /// Full refresh after the tables change elsewhere. Gain.UpdateData runs last, after this
        /// object's notifications.
        /// </summary>
        public void UpdateData()
        {
            OnPropertyChanged("Ability");         //Group Ability 
            OnPropertyChanged("LinkSelect");        //Link Index
            OnPropertyChanged("LinkStyle");         //Link 
            OnPropertyChanged("GainSliderValue");    //Channel Gain Slider
            OnPropertyChanged("CHname");            //Channel name
            OnPropertyChanged("Gain");          //Gain
            //UI를 Enable/Disable 용 
            UpdateEnable();       //HAin, HAout
            UpdateStyle();      //MUTE. Phase, Limit(Bypass), PEQbypass, GEQbypass, FIRbypass
            
			// Example: with LinkNum 6, a Link of 3 selects index 3 and a Link of 7 gives -1. With
			// LinkNum 0 every Link gives -1.
			if (LinkSelect > (LinkNum - 1))
                _linkX = -1;
            else
                _linkX = LinkSelect;
			// Exceptions thrown by handlers of this notification are caught and dropped, so the
			// LinkToggle and Gain refreshes below still run.
			try
			{
                OnPropertyChanged("LinkSelectX");
			}
			catch (Exception)
			{

			}
			
            // LinkToggle is notified only where LinkToggleChange would act, that is where this
            // side has exactly two DSP channels.
            if (modData.IOside == IOside.INPUT) 
            {
                if (DeviceModel.Input_DSP == 2) OnPropertyChanged("LinkToggle");
            }
            else if (modData.IOside == IOside.OUTPUT)
            {
                if (DeviceModel.Output_DSP == 2) OnPropertyChanged("LinkToggle");
            }

            Gain.UpdateData();
        }

        /// <summary>
        /// Only MODULE_TYPE.GAIN is handled; any other module type raises nothing.
        /// </summary>
        public void UpdateData(kStruct.MODULE_TYPE mod)
        {
            if (mod == kStruct.MODULE_TYPE.GAIN)
            {
                OnPropertyChanged("Gain");           //Module GAIN
                OnPropertyChanged("GainSliderValue");    //Channel Gain Slider
            }

        }

        /// <summary>
        /// Signature used to report which module of which channel changed; evnDataChange carries
        /// both link updates and forwarded gain changes.
        /// </summary>
        public delegate void ModuleDataChange(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE modType);
        public event ModuleDataChange evnDataChange;
        /// <summary>
        /// Forwards the Gain object's header and module type unchanged, doing nothing when no
        /// listener is attached.
        /// </summary>
        private void HAmoduleChange(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE modType)
        {
            if (evnDataChange != null)
            {
                evnDataChange(hdr, modType);
            }
        }
    }
}
