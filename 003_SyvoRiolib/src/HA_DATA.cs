/*
 * Presents one DSP channel, identified by a module header, as a bindable object for a user
 * interface. Each getter reads live state from shared static stores. When GroupID > 0 it reads
 * ManageGroup.arrGroupDevice; otherwise it reads DSPdata.arrDevice (or DSPdata.arrDetail for GEQ)
 * at DeviceID, picking the input or output record by IOside and chindex. Setters either write
 * straight into those stores and repeat the write on every channel in chLink, or hand the change
 * to ManageDSP. Style string properties derive from that state and are re-read when
 * PropertyChanged names them. CreateHAdata must run, through a header constructor or SetHAdata,
 * before link or gain members are used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyvoRio.lib;

public class HA_DATA : INotifyPropertyChanged
{
	/// <summary>
	/// Indexes of the channels linked to this one, taken from ManageDSP.GetChannelLink. The bypass
	/// setters copy their value to each of them. It stays null until CreateHAdata runs, and
	/// UpdateLINK refreshes it and shares it with Gain.
	/// </summary>
	public int[] chLink;

	/// <summary>
	/// Model identifier from DSPdata.GETmodelData, passed on to the Gain_DATA constructor.
	/// </summary>
	public int ModelID = 0;

	/// <summary>
	/// Set true as the last step of CreateHAdata. While it is false, CHname returns "000" and
	/// GainSliderValue returns 0.0 instead of reading the stores.
	/// </summary>
	public bool NewSession = false;

	public int TotalChannel;

	/// <summary>
	/// Output port count of the device entry at DeviceID, read from DSPdata.arrDevice even for
	/// group headers. CreateLinkList uses it to size the link list.
	/// </summary>
	public int ModelChannel;

	/// <summary>
	/// Chosen in CreateHAdata from the device model; SourceLabel_str reads it.
	/// </summary>
	private HAType HAchannelType;

	/// <summary>
	/// Cached copy of Link, refreshed each time the LinkToggle getter runs. LinkToggleChange
	/// compares against it to skip a request that would not change anything.
	/// </summary>
	private byte LinkToggle_val;

	/// <summary>
	/// Number of entries in the link list, used by UpdateData to decide whether Link maps to a list
	/// position. CreateLinkList only sets it when ModelChannel &gt;= 3.
	/// </summary>
	private int LinkNum;

	public event PropertyChangedEventHandler? PropertyChanged;

	/// <summary>
	/// Lower and upper bounds of the slider scale that GainSliderValue maps gain in dB onto.
	/// </summary>
	public double SliderMin { get; set; } = 0D;

	public double SliderMax { get; set; } = 100.0D;

	public kStruct.Device_TYPE DeviceTYPE
	{
		get
		{
			return DeviceModel.DeviceTYPE;
		}
	}

	/// <summary>
	/// Header that selects the channel: GroupID, DeviceID, IOside and chindex. Every getter and
	/// setter indexes the shared stores with it.
	/// </summary>
	private kStruct.tag_module_header modData = new(0);

	/// <summary>
	/// Returns the model descriptor from the group entry when GroupID &gt; 0, otherwise from the
	/// device entry at DeviceID.
	/// </summary>
	public kStruct.Device_Model DeviceModel
	{
		get
		{
			if (modData.GroupID > 0)
			{
				if (modData.IOside < IOside.OUTPUT)
				{
					return ManageGroup.arrGroupDevice[modData.GroupID].ModelData;
				}
				return ManageGroup.arrGroupDevice[modData.GroupID].ModelData;
			}
			if (modData.IOside < IOside.OUTPUT)
			{
				return DSPdata.arrDevice[modData.DeviceID].ModelData;
			}
			return DSPdata.arrDevice[modData.DeviceID].ModelData;
		}
	}

	public Gain_DATA Gain { get; set; }

	public Ability_DATA Ability { get; set; }

	/// <summary>
	/// Only the INPUT side has phantom power; every other side reports OFF_PHANTOM. The setter
	/// sends the change through ManageDSP and raises PhantomStyle, not Phantom.
	/// </summary>
	public kPHANTOM Phantom
	{
		get
		{
			if (modData.IOside != IOside.INPUT)
			{
				return kPHANTOM.OFF_PHANTOM;
			}
			if (modData.GroupID > 0)
			{
				return (kPHANTOM)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Phantom;
			}
			return (kPHANTOM)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Phantom;
		}
		set
		{
			if (modData.IOside == IOside.INPUT)
			{
				ManageDSP.INPUT_PHANTOM(modData, value);
				OnPropertyChanged("PhantomStyle");
			}
		}
	}

	/// <summary>
	/// CallerMemberName supplies the caller's name, but most calls here pass the name of a derived
	/// style property explicitly.
	/// </summary>
	protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	/// <summary>
	/// Reads a different field depending on the side. INPUT uses the input Mute field, AUXin uses
	/// Mute_Group and BTin uses Phantom, both on the input record. Every other side uses the output
	/// record's Mute.
	/// </summary>
	public kMUTE Mute
	{
		get
		{
			if (modData.GroupID > 0)
			{
				if (modData.IOside == IOside.INPUT)
				{
					return (kMUTE)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Mute;
				}
				if (modData.IOside == IOside.AUXin)
				{
					return (kMUTE)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Mute_Group;
				}
				if (modData.IOside == IOside.BTin)
				{
					return (kMUTE)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Phantom;
				}
				return (kMUTE)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Mute;
			}
			if (modData.IOside == IOside.INPUT)
			{
				return (kMUTE)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Mute;
			}
			if (modData.IOside == IOside.AUXin)
			{
				return (kMUTE)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Mute_Group;
			}
			if (modData.IOside == IOside.BTin)
			{
				return (kMUTE)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Phantom;
			}
			return (kMUTE)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Mute;
		}
		// FLIP uses the one-argument ManageDSP overloads; an explicit state is only honoured for
		// INPUT and OUTPUT. AUXin and BTin act only on FLIP. MuteStyle is raised whether or not a
		// call was made.
		set
		{
			if (modData.IOside == IOside.INPUT)
			{
				if (value == kMUTE.FLIP)
				{
					ManageDSP.INPUT_MUTE(modData);
				}
				else
				{
					ManageDSP.INPUT_MUTE(modData, value);
				}
			}
			else if (modData.IOside == IOside.OUTPUT)
			{
				if (value == kMUTE.FLIP)
				{
					ManageDSP.OUTPUT_MUTE(modData);
				}
				else
				{
					ManageDSP.OUTPUT_MUTE(modData, value);
				}
			}
			else if (modData.IOside == IOside.AUXin)
			{
				if (value == kMUTE.FLIP)
				{
					ManageDSP.INPUT_AUX_MUTE(modData);
				}
			}
			else if (modData.IOside == IOside.BTin && value == kMUTE.FLIP)
			{
				ManageDSP.INPUT_BT_MUTE(modData);
			}
			OnPropertyChanged("MuteStyle");
		}
	}

	/// <summary>
	/// The phase state comes from pol for INPUT, from CUE for AUXin and from Group for BTin, all on
	/// the input record. Every other side uses the output record's pol.
	/// </summary>
	public kPHASE Phase
	{
		get
		{
			if (modData.GroupID > 0)
			{
				if (modData.IOside == IOside.INPUT)
				{
					return (kPHASE)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].pol;
				}
				if (modData.IOside == IOside.AUXin)
				{
					return (kPHASE)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].CUE;
				}
				if (modData.IOside == IOside.BTin)
				{
					return (kPHASE)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Group;
				}
				return (kPHASE)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].pol;
			}
			if (modData.IOside == IOside.INPUT)
			{
				return (kPHASE)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].pol;
			}
			if (modData.IOside == IOside.AUXin)
			{
				return (kPHASE)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].CUE;
			}
			if (modData.IOside == IOside.BTin)
			{
				return (kPHASE)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Group;
			}
			return (kPHASE)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].pol;
		}
		// Only FLIP causes a call, on each side; any other value just re-raises PhaseStyle.
		set
		{
			if (modData.IOside == IOside.INPUT)
			{
				if (value == kPHASE.FLIP)
				{
					ManageDSP.INPUT_PHASE(modData);
				}
			}
			else if (modData.IOside == IOside.OUTPUT)
			{
				if (value == kPHASE.FLIP)
				{
					ManageDSP.OUTPUT_PHASE(modData);
				}
			}
			else if (modData.IOside == IOside.AUXin)
			{
				if (value == kPHASE.FLIP)
				{
					ManageDSP.INPUT_AUX_PHASE(modData);
				}
			}
			else if (modData.IOside == IOside.BTin && value == kPHASE.FLIP)
			{
				ManageDSP.INPUT_BT_PHASE(modData);
			}
			OnPropertyChanged("PhaseStyle");
		}
	}

	/// <summary>
	/// EQ bypass mapping: INPUT reads the input EQ; OUTPUT reads the output EQ; EQHin and EQ_TONE
	/// read the input EQH; EQH reads the output EQH; any other side falls back to the output EQ.
	/// </summary>
	public kBYPASS EQ_MasterBypass
	{
		get
		{
			if (modData.GroupID > 0)
			{
				if (modData.IOside == IOside.INPUT)
				{
					return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQ.bypass;
				}
				if (modData.IOside == IOside.OUTPUT)
				{
					return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ.bypass;
				}
				if (modData.IOside == IOside.EQHin)
				{
					return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH.bypass;
				}
				if (modData.IOside == IOside.EQH)
				{
					return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQH.bypass;
				}
				if (modData.IOside == IOside.EQ_TONE)
				{
					return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH.bypass;
				}
				return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ.bypass;
			}
			if (modData.IOside == IOside.INPUT)
			{
				return (kBYPASS)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQ.bypass;
			}
			if (modData.IOside == IOside.OUTPUT)
			{
				return (kBYPASS)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQ.bypass;
			}
			if (modData.IOside == IOside.EQHin)
			{
				return (kBYPASS)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH.bypass;
			}
			if (modData.IOside == IOside.EQH)
			{
				return (kBYPASS)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQH.bypass;
			}
			if (modData.IOside == IOside.EQ_TONE)
			{
				byte num = DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQH;
				DataStruct.tag_eq result = default(DataStruct.tag_eq);
				result.eqSection = new DataStruct.tag_eq.eq_attr[8];
				for (int j = 0; j < 3; j++)
				{
					result.eqSection[j] = DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH.eqSection[j + num];
				}
				// EQ_TONE reports the same input EQH bypass field that EQHin reads.
				return (kBYPASS)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH.bypass;
			}
			return (kBYPASS)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQ.bypass;
		}
		// Writes directly into the store using the same side mapping as the getter, sends no
		// device command, and then repeats the write on each channel in chLink. EQmasterBypassFlip
		// sends the command after this setter has run.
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
			else if (modData.IOside == IOside.INPUT)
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
				_ = DSPdata.arrDevice[modData.DeviceID];
				for (int j = 0; j < 3; j++)
				{
					DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH.bypass = (byte)value;
				}
			}
			else
			{
				DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQ.bypass = (byte)value;
			}
			// chLink must already be set by CreateHAdata; an empty array skips the mirroring.
			if (chLink.Length != 0)
			{
				for (int j = 0; j < chLink.Length; j++)
				{
					if (modData.GroupID > 0)
					{
						if (modData.IOside == IOside.INPUT)
						{
							ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[j]].EQ.bypass = (byte)value;
						}
						else if (modData.IOside == IOside.EQHin)
						{
							ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[j]].EQH.bypass = (byte)value;
						}
						else if (modData.IOside == IOside.EQH)
						{
							ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[j]].EQH.bypass = (byte)value;
						}
						else if (modData.IOside == IOside.EQ_TONE)
						{
							ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[j]].EQH.bypass = (byte)value;
						}
						else
						{
							ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[j]].EQ.bypass = (byte)value;
						}
					}
					else if (modData.IOside == IOside.INPUT)
					{
						DSPdata.arrDevice[modData.DeviceID].InputData[chLink[j]].EQ.bypass = (byte)value;
					}
					else if (modData.IOside == IOside.EQHin)
					{
						DSPdata.arrDevice[modData.DeviceID].InputData[chLink[j]].EQH.bypass = (byte)value;
					}
					else if (modData.IOside == IOside.EQH)
					{
						DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[j]].EQH.bypass = (byte)value;
					}
					else if (modData.IOside == IOside.EQ_TONE)
					{
						_ = DSPdata.arrDevice[modData.DeviceID];
						for (int k = 0; k < 3; k++)
						{
							DSPdata.arrDevice[modData.DeviceID].InputData[chLink[j]].EQH.bypass = (byte)value;
						}
					}
					else
					{
						DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[j]].EQ.bypass = (byte)value;
					}
				}
			}
			OnPropertyChanged("EQbypassStyle");
		}
	}

	/// <summary>
	/// Only INPUT and OUTPUT have a GEQ. A model whose GEQ count for that side is 0 reports BYPASS
	/// without touching the store. Device channels read DSPdata.arrDetail rather than arrDevice.
	/// </summary>
	public kBYPASS GEQ_MasterBypass
	{
		get
		{
			if (modData.IOside == IOside.INPUT)
			{
				if (DeviceModel.Input_GEQ == 0)
				{
					return kBYPASS.BYPASS;
				}
				if (modData.GroupID > 0)
				{
					return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].Input_GEQ[modData.chindex].bypass;
				}
				return (kBYPASS)DSPdata.arrDetail[modData.DeviceID].Input_GEQ[modData.chindex].bypass;
			}
			if (modData.IOside == IOside.OUTPUT)
			{
				if (DeviceModel.Output_GEQ == 0)
				{
					return kBYPASS.BYPASS;
				}
				if (modData.GroupID > 0)
				{
					return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].Output_GEQ[modData.chindex].bypass;
				}
				return (kBYPASS)DSPdata.arrDetail[modData.DeviceID].Output_GEQ[modData.chindex].bypass;
			}
			return kBYPASS.BYPASS;
		}
	}

	/// <summary>
	/// FIR exists only on outputs; every other side reports BYPASS.
	/// </summary>
	public kBYPASS FIR_Bypass
	{
		get
		{
			if (modData.GroupID > 0)
			{
				if (modData.IOside == IOside.OUTPUT)
				{
					return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].FirBypass;
				}
				return kBYPASS.BYPASS;
			}
			if (modData.IOside == IOside.OUTPUT)
			{
				return (kBYPASS)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].FirBypass;
			}
			return kBYPASS.BYPASS;
		}
		// FLIP is resolved by reading the current state before anything is written, because the
		// getter reads the same field. If the getter reports BYPASS, b becomes 1, otherwise 0; any
		// other value is cast to byte unchanged. That same b is then written to each linked
		// output.
		set
		{
			byte b;
			if (value == kBYPASS.FLIP)
			{
				if (FIR_Bypass == kBYPASS.BYPASS)
				{
					b = 1;
				}
				else
				{
					b = 0;
				}
			}
			else
			{
				b = (byte)value;
			}
			if (modData.GroupID > 0)
			{
				if (modData.IOside == IOside.OUTPUT)
				{
					ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].FirBypass = b;
				}
			}
			else if (modData.IOside == IOside.OUTPUT)
			{
				DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].FirBypass = b;
			}
			if (chLink.Length != 0)
			{
				for (int i = 0; i < chLink.Length; i++)
				{
					if (modData.GroupID > 0)
					{
						if (modData.IOside == IOside.OUTPUT)
						{
							ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].FirBypass = b;
						}
					}
					else if (modData.IOside == IOside.OUTPUT)
					{
						DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].FirBypass = b;
					}
				}
			}
			OnPropertyChanged("FIRbypassStyle");
		}
	}

	/// <summary>
	/// Reports UNBYPASS when either the RMS or the peak limiter has its bypass byte equal to 1, and
	/// BYPASS otherwise or on non-output sides.
	/// </summary>
	public kBYPASS LimiterBypass
	{
		get
		{
			if (modData.GroupID > 0)
			{
				if (modData.IOside == IOside.OUTPUT)
				{
					if (ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].rms_limit.bypass == 1 || ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].peak_limit.bypass == 1)
					{
						return kBYPASS.UNBYPASS;
					}
					return kBYPASS.BYPASS;
				}
				return kBYPASS.BYPASS;
			}
			if (modData.IOside == IOside.OUTPUT)
			{
				if (DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].rms_limit.bypass == 1 || DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].peak_limit.bypass == 1)
				{
					return kBYPASS.UNBYPASS;
				}
				return kBYPASS.BYPASS;
			}
			return kBYPASS.BYPASS;
		}
		// Only FLIP reaches the device, through ManageDSP.OUTPUT_LIMIT; LimitStyle is raised for
		// every value.
		set
		{
			if (value == kBYPASS.FLIP)
			{
				ManageDSP.OUTPUT_LIMIT(modData, kStruct.Limiter_Param_Type.LIMITER_Bypass);
			}
			OnPropertyChanged("LimitStyle");
		}
	}

	/// <summary>
	/// On the read side, any side other than INPUT uses the output record. The setter writes only
	/// INPUT and OUTPUT channels and raises no notification.
	/// </summary>
	public kBYPASS Delay_Bypass
	{
		get
		{
			if (modData.GroupID > 0)
			{
				if (modData.IOside == IOside.INPUT)
				{
					return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Delay.bypass;
				}
				return (kBYPASS)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Delay.bypass;
			}
			if (modData.IOside == IOside.INPUT)
			{
				return (kBYPASS)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Delay.bypass;
			}
			return (kBYPASS)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Delay.bypass;
		}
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
			else if (modData.IOside == IOside.INPUT)
			{
				DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Delay.bypass = (byte)value;
			}
			else if (modData.IOside == IOside.OUTPUT)
			{
				DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Delay.bypass = (byte)value;
			}
			if (chLink.Length != 0)
			{
				for (int i = 0; i < chLink.Length; i++)
				{
					_ = modData.GroupID;
				}
			}
		}
	}

	/// <summary>
	/// Converts the channel's name character array to a string and trims it with
	/// kStruct.trimChartoString.
	/// </summary>
	public string CHname
	{
		get
		{
			if (!NewSession)
			{
				return "000";
			}
			if (modData.GroupID > 0)
			{
				if (modData.IOside == IOside.INPUT)
				{
					return kStruct.trimChartoString(new string(ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].name));
				}
				return kStruct.trimChartoString(new string(ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].name));
			}
			if (modData.IOside == IOside.INPUT)
			{
				return kStruct.trimChartoString(new string(DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].name));
			}
			return kStruct.trimChartoString(new string(DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].name));
		}
	}

	/// <summary>
	/// This and the following Style properties turn channel state into the style key strings that
	/// bindings use. They are re-read only when their own name is raised.
	/// </summary>
	public string LimitStyle
	{
		get
		{
			if (LimiterBypass == kBYPASS.BYPASS)
			{
				return "limiter_off";
			}
			return "limiter_on";
		}
	}

	public string MuteStyle
	{
		get
		{
			if (Mute == kMUTE.ON_MUTE)
			{
				return "mute";
			}
			return "un_mute";
		}
	}

	public string PhantomStyle
	{
		get
		{
			if (Phantom == kPHANTOM.ON_PHANTOM)
			{
				return "mute";
			}
			return "un_mute";
		}
	}

	public string PhaseStyle
	{
		get
		{
			if (Phase == kPHASE.NORMAL)
			{
				return "nor";
			}
			return "inv";
		}
	}

	/// <summary>
	/// Reading LinkToggle here also refreshes LinkToggle_val as a side effect.
	/// </summary>
	public string LinkStyle
	{
		get
		{
			if (LinkToggle)
			{
				return "delay_on";
			}
			return "un_mute";
		}
	}

	public string EQbypassStyle
	{
		get
		{
			if (EQ_MasterBypass == kBYPASS.BYPASS)
			{
				return "eq_off";
			}
			return "eq_on";
		}
	}

	public string GEQbypassStyle
	{
		get
		{
			if (GEQ_MasterBypass == kBYPASS.BYPASS)
			{
				return "eq_off";
			}
			return "eq_on";
		}
	}

	public string FIRbypassStyle
	{
		get
		{
			if (FIR_Bypass == kBYPASS.BYPASS)
			{
				return "fir_off";
			}
			return "fir_on";
		}
	}

	public string SourceLabel_str
	{
		get
		{
			if (HAchannelType == HAType.SOURCE_SELECT)
			{
				return "SOURCE";
			}
			return "MODE";
		}
	}

	/// <summary>
	/// The getter caches Link in LinkToggle_val so that LinkToggleChange has a value to compare
	/// against. The setter ignores its value; changes go through LinkToggleChange.
	/// </summary>
	public bool LinkToggle
	{
		get
		{
			LinkToggle_val = Link;
			return Link != 0;
		}
		set
		{
		}
	}

	/// <summary>
	/// Acts only when the side has exactly two ports, for INPUT and OUTPUT; other sides skip the
	/// port check. Turning the link on encodes as chindex + 1 and off as 0. For example, chindex 0
	/// switched on gives val 1. If that equals the cached value, nothing is sent.
	/// </summary>
	public void LinkToggleChange(bool value)
	{
		if (modData.IOside == IOside.OUTPUT)
		{
			if (DeviceModel.Output_port != 2)
			{
				return;
			}
		}
		else if (modData.IOside == IOside.INPUT && DeviceModel.Input_port != 2)
		{
			return;
		}
		byte val = 0;
		if (value)
		{
			val = (byte)(modData.chindex + 1);
		}
		if (LinkToggle_val == val)
		{
			return;
		}
		LinkToggle_val = val;
		if (modData.IOside == IOside.INPUT)
		{
			if (value)
			{
				// b_link_next true asks ManageDSP to link with the next channel. UpdateLINK
				// afterwards re-reads chLink so later bypass and gain writes reach the new
				// partner.
				ManageDSP.INPUT_LINK_PARAM(modData, modData.chindex + 1, b_link_next: true);
			}
			else
			{
				ManageDSP.INPUT_LINK_PARAM(modData, 0, b_link_next: true);
			}
		}
		else if (value)
		{
			ManageDSP.OUTPUT_LINK_PARAM(modData, modData.chindex + 1, b_link_next: true);
		}
		else
		{
			ManageDSP.OUTPUT_LINK_PARAM(modData, 0, b_link_next: true);
		}
		UpdateLINK();
	}

	/// <summary>
	/// Rebuilt in place by CreateLinkList, so bindings holding this list instance see the new
	/// entries.
	/// </summary>
	private List<LinkSel_cls> LinkItem_val = new List<LinkSel_cls>();

	public List<LinkSel_cls> LinkItem
	{
		get
		{
			return LinkItem_val;
		}
	}

	public byte LinkSelect
	{
		get
		{
			return Link;
		}
		set
		{
			_ = Link;
			_ = (byte)value;
		}
	}

	/// <summary>
	/// -1 means no list entry is selected; UpdateData sets it from Link and LinkNum.
	/// </summary>
	private int _linkX = -1;

	public int LinkSelectX
	{
		get
		{
			return _linkX;
		}
		set
		{
		}
	}

	/// <summary>
	/// value is a LinkID from LinkItem, sent with b_link_next false. UpdateLINK then refreshes
	/// chLink and notifies listeners.
	/// </summary>
	public void LinkSelectChange(byte value)
	{
		if (modData.IOside == IOside.INPUT)
		{
			ManageDSP.INPUT_LINK_PARAM(modData, value, b_link_next: false);
		}
		else
		{
			ManageDSP.OUTPUT_LINK_PARAM(modData, value, b_link_next: false);
		}
		UpdateLINK();
	}

	/// <summary>
	/// Stereo inputs get only an L/R suffix. For example, with StereoLinkInput 2, chindex 0 gives
	/// "INPUT R" and chindex 1 gives "INPUT L". Stereo outputs are numbered in pairs as (chindex +
	/// 2) / 2. For example, chindex 2 gives pair 2 and, unless StereoLinkOutput is 1, "OUT 2R".
	/// Non-stereo channels are numbered chindex + 1.
	/// </summary>
	public string ChannelLabel_str
	{
		get
		{
			if (modData.IOside == IOside.INPUT)
			{
				if (DeviceModel.StereoLinkInput > 0)
				{
					string text = "";
					if (DeviceModel.StereoLinkInput > 1)
					{
						text = (((modData.chindex + 1) % 2 == 0) ? "L" : "R");
					}
					return "INPUT " + text;
				}
				return "IN " + (modData.chindex + 1);
			}
			if (DeviceModel.StereoLinkOutput > 0)
			{
				string text2 = "";
				int num = (modData.chindex + 2) / 2;
				if (DeviceModel.StereoLinkOutput != 1)
				{
					text2 = (((modData.chindex + 1) % 2 == 0) ? "L" : "R");
				}
				return "OUT " + num + text2;
			}
			return "OUT " + (modData.chindex + 1);
		}
	}

	/// <summary>
	/// Maps Gain.Gain_db from the range MinGain..MaxGain onto SliderMin..SliderMax through
	/// TConvert.db2Value. The setter ignores writes; SetGainSliderValue carries slider input.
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
		set
		{
		}
	}

	/// <summary>
	/// Hands the raw slider value to Gain_DATA and raises "Gain" so bindings re-read the whole Gain
	/// object.
	/// </summary>
	public void SetGainSliderValue(double value)
	{
		Gain.Gain_sli = value;
		OnPropertyChanged("Gain");
	}

	/// <summary>
	/// Leaves chLink and Gain null and NewSession false until SetHAdata is called.
	/// </summary>
	public HA_DATA()
	{
	}

	/// <summary>
	/// Order matters here. chLink is fetched before Gain is built because the Gain_DATA constructor
	/// takes it, and ModelChannel is set before CreateLinkList reads it. Gain events are forwarded
	/// through HAmoduleChange. The channel type is chosen by priority: an input-source selector
	/// first, then amplifier types, then BLUE_ART, then an output stereo link, defaulting to
	/// SOURCE_SELECT.
	/// </summary>
	private void CreateHAdata()
	{
		chLink = ManageDSP.GetChannelLink(modData);
		ModelID = DSPdata.GETmodelData(modData).ID;
		TotalChannel = DSPdata.GetDevicePort(modData);
		ModelChannel = DSPdata.arrDevice[modData.DeviceID].ModelData.Output_port;

		Ability = new Ability_DATA(modData);

		_linkX = -1;
		OnPropertyChanged("LinkSelectX");
		CreateLinkList();
		Gain = new Gain_DATA(modData, chLink, ModelID, modData.IOside);
		Gain.evnGainChange += HAmoduleChange;
		if (DeviceModel.SelInputSource > 0)
		{
			HAchannelType = HAType.SOURCE_SELECT;
		}
		else if (DeviceModel.DeviceTYPE == kStruct.Device_TYPE.DSPICO_AMP || DeviceModel.DeviceTYPE == kStruct.Device_TYPE.DS_SERIES)
		{
			HAchannelType = HAType.AMP_MODE;
		}
		else if (DeviceModel.DeviceTYPE == kStruct.Device_TYPE.BLUE_ART)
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
	/// Re-targets an existing object at another channel. This rebuilds Ability, the link list and a
	/// new Gain_DATA instance.
	/// </summary>
	public void SetHAdata(kStruct.tag_module_header hdr)
	{
		modData = hdr;
		CreateHAdata();
	}

	public HA_DATA(kStruct.tag_module_header hdr)
	{
		modData = hdr;
		CreateHAdata();
	}

	/// <summary>
	/// IOside is overridden before CreateHAdata, so every lookup and ManageDSP call uses the given
	/// side for this channel.
	/// </summary>
	public HA_DATA(kStruct.tag_module_header hdr, IOside IOcustom)
	{
		modData = hdr;
		modData.IOside = IOcustom;
		CreateHAdata();
	}

	/// <summary>
	/// Raised with LINK by UpdateLINK, and with whatever type Gain_DATA reports through
	/// HAmoduleChange.
	/// </summary>
	public delegate void ModuleDataChange(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE modType);

	public event ModuleDataChange evnDataChange;

	/// <summary>
	/// With ModelChannel below 3 the list stays empty and LinkNum keeps its previous value.
	/// Otherwise the count of lettered entries follows ModelChannel / 2. For example, 8 ports give
	/// num 4, so "NOT LINK" plus A to D makes LinkNum 5, while 4 ports give "NOT LINK", A and B, so
	/// LinkNum 3.
	/// </summary>
	private void CreateLinkList()
	{
		LinkItem_val.Clear();
		if (ModelChannel >= 3)
		{
			LinkItem_val.Add(new LinkSel_cls
			{
				LinkID = 0,
				LinkName = "NOT LINK"
			});
			int num = ModelChannel / 2;
			if (ModelChannel > 1)
			{
				LinkItem_val.Add(new LinkSel_cls
				{
					LinkID = 1,
					LinkName = "LINK A"
				});
			}
			if (num > 1)
			{
				LinkItem_val.Add(new LinkSel_cls
				{
					LinkID = 2,
					LinkName = "LINK B"
				});
			}
			if (num > 2)
			{
				LinkItem_val.Add(new LinkSel_cls
				{
					LinkID = 3,
					LinkName = "LINK C"
				});
			}
			if (num > 3)
			{
				LinkItem_val.Add(new LinkSel_cls
				{
					LinkID = 4,
					LinkName = "LINK D"
				});
			}
			LinkNum = LinkItem_val.Count;
		}
	}

	/// <summary>
	/// Assigns LinkToggle from the current Link, then raises LinkStyle so bindings re-read the
	/// Link-derived style.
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
	/// The setter updates the store and the linked channels first, then the style is raised.
	/// SEND_EQ with MASTER_BYPASS and section 0 is issued after the store holds the new value.
	/// </summary>
	public void EQmasterBypassFlip()
	{
		if (EQ_MasterBypass == kBYPASS.BYPASS)
		{
			EQ_MasterBypass = kBYPASS.UNBYPASS;
		}
		else
		{
			EQ_MasterBypass = kBYPASS.BYPASS;
		}
		OnPropertyChanged("EQbypassStyle");
		ManageDSP.SEND_EQ(modData, 0, kStruct.EQ_CMD.MASTER_BYPASS);
	}

	/// <summary>
	/// The FIR_Bypass setter resolves FLIP against the current state before
	/// ManageDSP.OUTPUT_FIR_BYPASS is called for this channel.
	/// </summary>
	public void FIRbypassFlip()
	{
		FIR_Bypass = kBYPASS.FLIP;
		OnPropertyChanged("FIRbypassStyle");
		ManageDSP.OUTPUT_FIR_BYPASS(modData);
	}

	/// <summary>
	/// Per-channel link byte, where 0 means not linked. LinkToggleChange requests chindex + 1 and
	/// LinkSelectChange requests a LinkID. The setter writes only the store and issues no device
	/// command.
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
				return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Link;
			}
			if (modData.IOside == IOside.INPUT)
			{
				return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Link;
			}
			return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Link;
		}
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
			}
			else if (modData.IOside == IOside.INPUT)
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
	/// Re-queries the link set and hands the same array to Gain so gain writes reach the same
	/// channels, then notifies subscribers with MODULE_TYPE.LINK.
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
	/// Re-raises every bound property after the stores changed elsewhere. For example, with LinkNum
	/// 0 any Link value exceeds -1, so _linkX becomes -1. With LinkNum 5 and Link 2, _linkX becomes
	/// 2.
	/// </summary>
	public void UpdateData()
	{
		OnPropertyChanged("GainSliderValue");
		OnPropertyChanged("CHname");
		OnPropertyChanged("MuteStyle");
		OnPropertyChanged("PhaseStyle");
		OnPropertyChanged("LinkSelect");
		OnPropertyChanged("LinkStyle");
		OnPropertyChanged("LimitStyle");
		OnPropertyChanged("EQbypassStyle");
		OnPropertyChanged("Ability");
		OnPropertyChanged("Gain");

		if (LinkSelect > LinkNum - 1)
		{
			_linkX = -1;
		}
		else
		{
			_linkX = LinkSelect;
		}
		// Any exception thrown by a handler of this notification is swallowed, so the remaining
		// updates still run.
		try
		{
			OnPropertyChanged("LinkSelectX");
		}
		catch (Exception)
		{
		}
		// LinkToggle is only raised for two-port sides, matching the sides where LinkToggleChange
		// acts.
		if (modData.IOside == IOside.INPUT)
		{
			if (DeviceModel.Input_port == 2)
			{
				OnPropertyChanged("LinkToggle");
			}
		}
		else if (modData.IOside == IOside.OUTPUT && DeviceModel.Output_port == 2)
		{
			OnPropertyChanged("LinkToggle");
		}
		Gain.UpdateData();
	}

	/// <summary>
	/// Lighter refresh used when only the gain changed; any other module type is ignored.
	/// </summary>
	public void UpdateData(kStruct.MODULE_TYPE mod)
	{
		if (mod == kStruct.MODULE_TYPE.GAIN)
		{
			OnPropertyChanged("Gain");
			OnPropertyChanged("GainSliderValue");
		}
	}

	/// <summary>
	/// Re-raises Gain_DATA changes to this object's subscribers, passing on the header and type as
	/// received.
	/// </summary>
	private void HAmoduleChange(kStruct.tag_module_header hdr, kStruct.MODULE_TYPE modType)
	{
		if (evnDataChange != null)
		{
			evnDataChange(hdr, modType);
		}
	}
}
