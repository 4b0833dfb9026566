/*
 * Shows one channel's EQ as a list of band objects, read from either a group or a single device as
 * picked by the module header. The constructor stores the header and creates band objects up to
 * eqBandNum, and GetEQdata then copies each band's q, frequency, gain, type and bypass from
 * eqData. Both properties branch on GroupID and IOside over the same shared arrays, so the band
 * count and the section source must match.
 */
using static SyvoRio.lib.kStruct;
using static SyvoRio.lib.DataStruct;

namespace SyvoRio.lib.ViewModels
{
	public class EQ_Section_VIEW
	{
		private kStruct.tag_module_header modData = new kStruct.tag_module_header(0);

		/// <summary>
		/// Recomputed on every access, so reads reflect the shared device or group data at that
		/// moment; any IOside not matched, OUTPUT included, falls through to the output EQ.
		/// </summary>
		private tag_eq eqData
		{
			get
			{
				// A GroupID above zero reads group data, picking the same sides as the device data below.
				if (modData.GroupID > 0)
				{
					if (modData.IOside == IOside.INPUT)
					{
						return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQ;
					}
					if (modData.IOside == IOside.EQH)
					{
						return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQH;
					}
					if (modData.IOside == IOside.EQHin)
					{
						return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH;
					}
					if (modData.IOside == IOside.EQ_TONE)
					{
						return ToneEQ(ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH, ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Input_EQH);
					}
					return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ;
				}
				if (modData.IOside == IOside.INPUT)
				{
					return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQ;
				}
				if (modData.IOside == IOside.EQH)
				{
					return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQH;
				}
				if (modData.IOside == IOside.EQHin)
				{
					return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH;
				}
				if (modData.IOside == IOside.EQ_TONE)
				{
					return ToneEQ(DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH, DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQH);
				}
				return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQ;
			}
		}

		/// <summary>
		/// Builds an 8-slot section array and fills only the first three from the input high EQ,
		/// starting at offset inputEqh. For example, inputEqh 5 maps sections 5, 6 and 7 to bands
		/// 0, 1 and 2, and slots 3 to 7 keep their default value.
		/// </summary>
		private static tag_eq ToneEQ(tag_eq inputEQH, byte inputEqh)
		{
			tag_eq result = new tag_eq();
			result.eqSection = new tag_eq.eq_attr[8];
			for (int i = 0; i < 3; i++)
			{
				result.eqSection[i] = inputEQH.eqSection[inputEqh + i];
			}
			return result;
		}

		/// <summary>
		/// Tone mode is fixed at 3 to match the three sections ToneEQ copies.
		/// </summary>
		public int eqBandNum
		{
			get
			{
				if (modData.GroupID > 0)
				{
					if (modData.IOside == IOside.INPUT)
					{
						return ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Input_EQ;
					}
					if (modData.IOside == IOside.OUTPUT)
					{
						return ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Output_EQ;
					}
					if (modData.IOside == IOside.EQHin)
					{
						return ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Input_EQH;
					}
					if (modData.IOside == IOside.EQH)
					{
						return ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Output_EQH;
					}
					if (modData.IOside == IOside.EQ_TONE)
					{
						return 3;
					}
					return ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Output_EQ;
				}
				if (modData.IOside == IOside.INPUT)
				{
					return DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQ;
				}
				if (modData.IOside == IOside.OUTPUT)
				{
					return DSPdata.arrDevice[modData.DeviceID].ModelData.Output_EQ;
				}
				if (modData.IOside == IOside.EQHin)
				{
					return DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQH;
				}
				if (modData.IOside == IOside.EQH)
				{
					return DSPdata.arrDevice[modData.DeviceID].ModelData.Output_EQH;
				}
				if (modData.IOside == IOside.EQ_TONE)
				{
					return 3;
				}
				return DSPdata.arrDevice[modData.DeviceID].ModelData.Output_EQ;
			}
		}

		/// <summary>
		/// The constructor creates only the first eqBandNum entries, and the rest stay null.
		/// </summary>
		public EQbandDSP[] eqBandData = new EQbandDSP[8];

		public EQ_Section_VIEW(kStruct.tag_module_header hdr)
		{
			modData = hdr;
			for (int i = 0; i < eqBandNum; i++)
			{
				eqBandData[i] = new EQbandDSP();
			}
		}

		/// <summary>
		/// Each eqData access repeats the lookup, and in tone mode it rebuilds the array, once for
		/// each band field copied.
		/// </summary>
		public void GetEQdata()
		{
			for (int i = 0; i < eqBandNum; i++)
			{
				eqBandData[i].Band = i;
				eqBandData[i].Q_DSP = eqData.eqSection[i].q;
				eqBandData[i].Freq_DSP = eqData.eqSection[i].freq;
				eqBandData[i].Gain_DSP = eqData.eqSection[i].gain;
				eqBandData[i].Type_DSP = eqData.eqSection[i].type;
				eqBandData[i].Bypass_DSP = eqData.eqSection[i].bypass;
			}
		}
	}
}
