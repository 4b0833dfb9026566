/*
 * Exposes the EQ of one channel, chosen by a module header, to data binding and routes every read
 * and write to the right shared store. The header's GroupID, DeviceID, IOside and chindex pick the
 * target: a GroupID above zero selects ManageGroup.arrGroupDevice, otherwise DSPdata.arrDevice is
 * used, or DSPdata.arrDetail for insert-port PEQs, and IOside selects the input, output, harmonic,
 * tone or insert-port EQ. Setters write the target channel and then repeat the same write on each
 * channel in chLink, which the header constructors and UpdateLink fill from
 * ManageDSP.GetChannelLink. eqData and MasterBypass hold the data, and ToggleBypass,
 * FlipMasterBypass and eqBandNum build on them. Only ToggleBypass and one FlipMasterBypass
 * overload send a MASTER_BYPASS command to the device.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using kStruct = SyvoRio.lib.kStruct;
using DSP = SyvoRio.lib;

namespace SyvoRio.lib.ViewModels
{

    /// <summary>
    /// Holds no EQ values of its own; each access reads the shared stores again, so results follow
    /// changes made elsewhere for as long as the header stays the same.
    /// </summary>
    public class EQ_Master_DATA : INotifyPropertyChanged
	{
		/// <summary>
		/// Channel indexes linked to this one, used in place of chindex when setters mirror a
		/// write. The parameterless constructor leaves it null until UpdateLink runs, and both
		/// setters read its Length, so it has to be set before any write.
		/// </summary>
		public int[] chLink;
		/// <summary>
		/// When true, both setters go straight to the device harmonic EQ whatever GroupID is. Only
		/// EQHin and EQH write on the channel itself. Linked channels then get the harmonic EQ of
		/// the same side: input for EQHin, output otherwise.
		/// </summary>
		public bool EQH;
		// Represents the EQ section of the channel strip.
		private kStruct.tag_module_header modData = new(0);
		public event PropertyChangedEventHandler? PropertyChanged;

		/// <summary>
		/// CallerMemberName fills propertyName when none is given; in this class only the
		/// ToggleBypass setter raises the event, and it passes its name explicitly.
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		// Represents the EQ settings of the assigned channel
		public DataStruct.tag_eq eqData
		{
			// Reads the group copy when GroupID is above zero and the device copy otherwise; in
			// both cases an IOside that no branch names falls back to the channel's output EQ.
			get
			{

				if (modData.GroupID > 0)
				{

					if (modData.IOside == kStruct.IOside.INPUT)
					{
						return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQ;
					}
					else if (modData.IOside == kStruct.IOside.OUTPUT)
					{
						return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ;
					}
					//add Harmonic
					else if (modData.IOside == kStruct.IOside.EQHin)
					{
						return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH;
					}
					else if (modData.IOside == kStruct.IOside.EQH)
					{   // za Harmonic na izlazu

						return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQH;
					}
					//add insert peq
					else if (modData.IOside == kStruct.IOside.INSERT_PORT_INPUT) return ManageGroup.arrGroupDevice[modData.GroupID].PortInputPEQ[modData.chindex];
					else if (modData.IOside == kStruct.IOside.INSERT_PORT_OUTPUT) return ManageGroup.arrGroupDevice[modData.GroupID].PortOutputPEQ[modData.chindex];
					else if (modData.IOside == kStruct.IOside.EQ_TONE) return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH;
					else
					{
						// Reached by sides that no branch above names. The group EQ_TONE branch
						// above returns the whole input harmonic EQ, not the three-section view
						// that the device branch builds.
						return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ;
					}
				}

				// Device mode: channel EQs come from DSPdata.arrDevice, while the insert-port PEQs
				// below come from DSPdata.arrDetail, both indexed by DeviceID.
				if (modData.IOside == kStruct.IOside.INPUT)
				{
					return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQ;
				}
				else if (modData.IOside == kStruct.IOside.OUTPUT)
				{
					return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQ;
				}
				//add Harmonic
				else if (modData.IOside == kStruct.IOside.EQHin)
				{
					return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH;
				}
				else if (modData.IOside == kStruct.IOside.EQH)
				{   // za Harmonic na izlazu

					return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQH;
				}
				else if (modData.IOside == kStruct.IOside.EQ_TONE)
				{
					//for EQ tone I use Harmonic EQ input eq
					byte starepeq = DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQH;                   //staru harmoniju ovde ponesem
					// The tone is three sections stored inside the input harmonic EQ, starting at
					// index Input_EQH from the model data. The result keeps the harmonic EQ's
					// other fields but gets a fresh 8-slot eqSection with those three sections at
					// 0 to 2. For example, Input_EQH = 5 moves sections 5, 6 and 7 to slots 0, 1
					// and 2, and slots 3 to 7 keep their default values. The source array needs at
					// least Input_EQH + 3 sections.
					DataStruct.tag_eq iequ = DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH; //ovde ubacim novi  eq  + tone
					iequ.eqSection = new DataStruct.tag_eq.eq_attr[8];     // make new 
					for (int i = 0; i < 3; i++)
					{
						iequ.eqSection[i] = DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH.eqSection[i + starepeq];  //na ovaj niz se zapisu podaci
					}
					return iequ;    //ovde vratim novi eq + tone

				}
				else if (modData.IOside == kStruct.IOside.INSERT_PORT_INPUT) return DSPdata.arrDetail[modData.DeviceID].PortInputPEQ[modData.chindex];
				else if (modData.IOside == kStruct.IOside.INSERT_PORT_OUTPUT) return DSPdata.arrDetail[modData.DeviceID].PortOutputPEQ[modData.chindex];
				else
				{
					return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQ;
				}
			}
			// Writes the channel first, then its linked channels with the same routing. Nothing
			// here sends to the device or raises PropertyChanged; that is left to callers.
			set
			{
				if (EQH)
				{
					if (modData.IOside == kStruct.IOside.EQHin)
						DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH = value;
					else if (modData.IOside == kStruct.IOside.EQH)
						DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQH = value;
				}
				else if (modData.GroupID > 0)
				{
					// The group branch has no OUTPUT case, so OUTPUT reaches the final else, which
					// writes the output EQ, as do any other sides not named here.
					if (modData.IOside == kStruct.IOside.INPUT)
					{
						ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQ = value;
					}
					else if (modData.IOside == kStruct.IOside.EQHin)
					{
						ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH = value;
					}
					else if (modData.IOside == kStruct.IOside.EQH)
					{
						ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQH = value;
					}
					else if (modData.IOside == kStruct.IOside.EQ_TONE)
					{
						// Unlike the device branch, group EQ_TONE replaces the whole input
						// harmonic EQ with value rather than only the three tone sections.
						ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH = value;
					}
					//add insert peq
					else if (modData.IOside == kStruct.IOside.INSERT_PORT_INPUT)
					{
						ManageGroup.arrGroupDevice[modData.GroupID].PortInputPEQ[modData.chindex] = value;
					}
					else if (modData.IOside == kStruct.IOside.INSERT_PORT_OUTPUT)
					{
						ManageGroup.arrGroupDevice[modData.GroupID].PortOutputPEQ[modData.chindex] = value;
					}
					else
					{
						ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ = value;
					}
				}
				else
				{
					if (modData.IOside == kStruct.IOside.INPUT)
					{
						DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQ = value;
					}
					else if (modData.IOside == kStruct.IOside.EQHin)
					{
						DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH = value;
					}
					else if (modData.IOside == kStruct.IOside.EQH)
					{
						DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQH = value;
					}
					else if (modData.IOside == kStruct.IOside.EQ_TONE)
					{
						// Inverse of the getter's tone view: value.eqSection 0 to 2 go back to
						// sections Input_EQH to Input_EQH + 2 of the input harmonic EQ, and its
						// other sections are kept. For example, with Input_EQH = 5, slots 0, 1 and
						// 2 land in 5, 6 and 7. value must carry at least three sections.
						byte starepeq = DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQH;          //staru harmoniju ovde ponesem
						for (int i = 0; i < 3; i++)
						{
							DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH.eqSection[i + starepeq] = value.eqSection[i];
						}
					}
					//add insert peq
					else if (modData.IOside == kStruct.IOside.INSERT_PORT_INPUT)
					{
						DSPdata.arrDetail[modData.DeviceID].PortInputPEQ[modData.chindex] = value;
					}
					else if (modData.IOside == kStruct.IOside.INSERT_PORT_OUTPUT)
					{
						DSPdata.arrDetail[modData.DeviceID].PortOutputPEQ[modData.chindex] = value;
					}
					else
					{
						DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQ = value;
					}
				}

				// Each chLink entry is a channel index on the same device or group and takes the
				// place of chindex. These branches mirror the ones above, so any routing change
				// above has to be repeated here.
				if (chLink.Length != 0)
				{
					for (int i = 0; i < chLink.Length; i++)
					{
						if (EQH)
						{
							// In harmonic mode, linked channels get the harmonic EQ of the
							// channel's own side.
							if (modData.IOside == kStruct.IOside.EQHin) DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH = value;
							else DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQH = value;
						}
						else if (modData.GroupID > 0)
						{
							if (modData.IOside == kStruct.IOside.INPUT)
							{
								ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].EQ = value;
							}
							else if (modData.IOside == kStruct.IOside.EQHin)
							{
								ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].EQH = value;
							}
							else if (modData.IOside == kStruct.IOside.EQH)
							{
								ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].EQH = value;
							}
							else if (modData.IOside == kStruct.IOside.EQ_TONE)
							{
								ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].EQH = value;
							}
							//add insert peq
							else if (modData.IOside == kStruct.IOside.INSERT_PORT_INPUT)
							{
								ManageGroup.arrGroupDevice[modData.GroupID].PortInputPEQ[chLink[i]] = value;
							}
							else if (modData.IOside == kStruct.IOside.INSERT_PORT_OUTPUT)
							{
								ManageGroup.arrGroupDevice[modData.GroupID].PortOutputPEQ[chLink[i]] = value;
							}
							else
							{
								ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].EQ = value;
							}
						}
						else 
						{
							if (modData.IOside == kStruct.IOside.INPUT)
							{
								DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQ = value;
							}
							else if (modData.IOside == kStruct.IOside.EQHin)
							{
								DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH = value;
							}
							else if (modData.IOside == kStruct.IOside.EQH)
							{
								DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQH = value;
							}
							else if (modData.IOside == kStruct.IOside.EQ_TONE)
							{
								// Linked channels use the same Input_EQH offset, read from this
								// device's model data, so the tone sections land at the same
								// positions on every linked channel.
								byte starepeq = DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQH;          //staru harmoniju ovde ponesem
								for (int j = 0; j < 3; j++)
								{
									DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH.eqSection[j + starepeq] = value.eqSection[j];
								}
							}							
							//add insert peq
							else if (modData.IOside == kStruct.IOside.INSERT_PORT_INPUT)
							{
								DSPdata.arrDetail[modData.DeviceID].PortInputPEQ[chLink[i]] = value;
							}
							else if (modData.IOside == kStruct.IOside.INSERT_PORT_OUTPUT)
							{
								DSPdata.arrDetail[modData.DeviceID].PortOutputPEQ[chLink[i]] = value;
							}
							else
							{
								DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQ = value;
							}
						}
					}
				}	
			}
		}

		// Returns/sets whether or not the EQ is bypassed or not as a byte
		public kStruct.tag_eq.Mbp_attr_tag MasterBypass
		{
			// Routes the same way as the eqData getter and casts the stored bypass byte to
			// Mbp_attr_tag.
			get
			{
				if (modData.GroupID > 0)
				{
					if (modData.IOside == kStruct.IOside.INPUT)
					{
						return (kStruct.tag_eq.Mbp_attr_tag)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQ.bypass;
					}
					else if (modData.IOside == kStruct.IOside.OUTPUT)
					{
						return (kStruct.tag_eq.Mbp_attr_tag)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ.bypass;
					}
					else if (modData.IOside == kStruct.IOside.EQHin)
					{
						return (kStruct.tag_eq.Mbp_attr_tag)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH.bypass;
					}
					else if (modData.IOside == kStruct.IOside.EQH)
					{   // za Harmonic na izlazu
						return (kStruct.tag_eq.Mbp_attr_tag)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQH.bypass;
					}
					//add insert peq
					else if (modData.IOside == kStruct.IOside.INSERT_PORT_INPUT)
					{
						return (kStruct.tag_eq.Mbp_attr_tag)ManageGroup.arrGroupDevice[modData.GroupID].PortInputPEQ[modData.chindex].bypass;
					}
					else if (modData.IOside == kStruct.IOside.INSERT_PORT_OUTPUT)
					{
						return (kStruct.tag_eq.Mbp_attr_tag)ManageGroup.arrGroupDevice[modData.GroupID].PortOutputPEQ[modData.chindex].bypass;
					}
					else if (modData.IOside == kStruct.IOside.EQ_TONE)
					{
						return (kStruct.tag_eq.Mbp_attr_tag)ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH.bypass;
					}
					else
					{
						return (kStruct.tag_eq.Mbp_attr_tag)ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ.bypass;
					}
				}

				if (modData.IOside == kStruct.IOside.INPUT)
				{
					return (kStruct.tag_eq.Mbp_attr_tag)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQ.bypass;
				}
				else if (modData.IOside == kStruct.IOside.OUTPUT)
				{
					return (kStruct.tag_eq.Mbp_attr_tag)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQ.bypass;
				}
				else if (modData.IOside == kStruct.IOside.EQHin)
				{
					return (kStruct.tag_eq.Mbp_attr_tag)DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH.bypass;
				}
				else if (modData.IOside == kStruct.IOside.EQH)
				{   // za Harmonic na izlazu
					return (kStruct.tag_eq.Mbp_attr_tag)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQH.bypass;
				}
				else if (modData.IOside == kStruct.IOside.EQ_TONE)
				{
					// The three-section view is rebuilt as in eqData, but only its bypass is
					// returned. That byte comes unchanged from the input harmonic EQ, so the tone
					// reports the bypass of the whole harmonic EQ.
					byte starepeq = DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQH;					//staru harmoniju ovde ponesem 11
					DataStruct.tag_eq iequ = DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH; //ovde ubacim novi  eq  + tone
					iequ.eqSection = new DataStruct.tag_eq.eq_attr[8];     // make new 
					for (int i = 0; i < 3; i++)
					{
						iequ.eqSection[i] = DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH.eqSection[i + starepeq];  //na ovaj niz se zapisu podaci od 11 do 13 u stvari u 0 do 2
					}
					return (kStruct.tag_eq.Mbp_attr_tag)iequ.bypass;    //vratim  samo bypass od novog eq + tone

				}
				//add insert peq
				else if (modData.IOside == kStruct.IOside.INSERT_PORT_INPUT)
				{
					return (kStruct.tag_eq.Mbp_attr_tag)DSPdata.arrDetail[modData.DeviceID].PortInputPEQ[modData.chindex].bypass;
				}
				else if (modData.IOside == kStruct.IOside.INSERT_PORT_OUTPUT)
				{
					return (kStruct.tag_eq.Mbp_attr_tag)DSPdata.arrDetail[modData.DeviceID].PortOutputPEQ[modData.chindex].bypass;
				}
				else
				{
					return (kStruct.tag_eq.Mbp_attr_tag)DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQ.bypass;
				}
			}
			// Stores the tag as a byte in the same places that the eqData setter routes to, first
			// on the channel and then on its linked channels. Like that setter, it neither sends a
			// command nor raises PropertyChanged.
			set
			{
				if (EQH)
				{
					if (modData.IOside == kStruct.IOside.EQHin)
						DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH.bypass = (byte)value; // vrednost je u stvari disabled
					else if (modData.IOside == kStruct.IOside.EQH)
						DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQH.bypass = (byte)value;
				}
				else if (modData.GroupID > 0)
				{
					// As in eqData, OUTPUT has no case of its own here and falls to the final
					// else, which sets the output EQ bypass.
					if (modData.IOside == kStruct.IOside.INPUT)
					{
						ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQ.bypass = (byte)value;

					}
					else if (modData.IOside == kStruct.IOside.EQHin)
					{
						ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH.bypass = (byte)value;
					}
					else if (modData.IOside == kStruct.IOside.EQH)
					{
						ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQH.bypass = (byte)value;
					}
					else if (modData.IOside == kStruct.IOside.EQ_TONE)
					{
						ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQH.bypass = (byte)value;
					}
					//add insert peq
					else if (modData.IOside == kStruct.IOside.INSERT_PORT_INPUT)
					{
						ManageGroup.arrGroupDevice[modData.GroupID].PortInputPEQ[modData.chindex].bypass = (byte)value;
					}
					else if (modData.IOside == kStruct.IOside.INSERT_PORT_OUTPUT)
					{
						ManageGroup.arrGroupDevice[modData.GroupID].PortOutputPEQ[modData.chindex].bypass = (byte)value;
					}
					else
					{
						ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ.bypass = (byte)value;
					}
				}
				else
				{
					if (modData.IOside == kStruct.IOside.INPUT)
					{
						DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQ.bypass = (byte)value;
					}
					else if (modData.IOside == kStruct.IOside.EQHin)
					{
						DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH.bypass = (byte)value;
					}
					else if (modData.IOside == kStruct.IOside.EQH)
					{
						DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQH.bypass = (byte)value;
					}
					else if (modData.IOside == kStruct.IOside.EQ_TONE)
					{
						// The tone has no bypass of its own: each pass writes the single bypass
						// byte of the input harmonic EQ. Toggling the tone therefore bypasses or
						// restores the whole harmonic EQ on the channel.
						byte starepeq = DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQH;          //staru harmoniju ovde ponesem
						for (int i = 0; i < 3; i++)
						{
							DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQH.bypass = (byte)value;  //posto ovi ne znaju u koga da smestim pa sam samo postavio samo dok ne uradim veze
							                                                                                          //svejedno kasnije povezi gasi se harmonic equalajzer ali mozda je dobro da se poteno javljaju pri promeni
						}
					}
					//add insert peq
					else if (modData.IOside == kStruct.IOside.INSERT_PORT_INPUT)
					{
						DSPdata.arrDetail[modData.DeviceID].PortInputPEQ[modData.chindex].bypass = (byte)value;
					}
					else if (modData.IOside == kStruct.IOside.INSERT_PORT_OUTPUT)
					{
						DSPdata.arrDetail[modData.DeviceID].PortOutputPEQ[modData.chindex].bypass = (byte)value;
					}
					else
					{
						DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQ.bypass = (byte)value;
					}
				}

				// Linked channels get the same byte, placed by the same branches as the channel
				// above.
				if (chLink.Length != 0)
				{
					for (int i = 0; i < chLink.Length; i++)
					{
						if (EQH)
						{
							if (modData.IOside == kStruct.IOside.EQHin) DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH.bypass = (byte)value;
							else DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQH.bypass = (byte)value;
						}
						else if (modData.GroupID > 0)
						{
							if (modData.IOside == kStruct.IOside.INPUT)
							{
								ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].EQ.bypass = (byte)value;
							}
							else if (modData.IOside == kStruct.IOside.EQHin)
							{
								ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].EQH.bypass = (byte)value;
							}
							else if (modData.IOside == kStruct.IOside.EQH)
							{
								ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].EQH.bypass = (byte)value;
							}
							else if (modData.IOside == kStruct.IOside.EQ_TONE)
							{
								ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].EQH.bypass = (byte)value;
							}
							//add insert peq
							else if (modData.IOside == kStruct.IOside.INSERT_PORT_INPUT)
							{
								ManageGroup.arrGroupDevice[modData.GroupID].PortInputPEQ[chLink[i]].bypass = (byte)value;
							}
							else if (modData.IOside == kStruct.IOside.INSERT_PORT_OUTPUT)
							{
								ManageGroup.arrGroupDevice[modData.GroupID].PortOutputPEQ[chLink[i]].bypass = (byte)value;
							}
							else
							{
								ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].EQ.bypass = (byte)value;
							}
						}
						else
						{
							if (modData.IOside == kStruct.IOside.INPUT)
							{
								DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQ.bypass = (byte)value;
							}
							else if (modData.IOside == kStruct.IOside.EQHin)
							{
								DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH.bypass = (byte)value;
							}
							else if (modData.IOside == kStruct.IOside.EQH)
							{
								DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQH.bypass = (byte)value;
							}
							else if (modData.IOside == kStruct.IOside.EQ_TONE)
							{
								byte starepeq = DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQH;          //staru harmoniju ovde ponesem
								for (int j = 0; j < 3; j++)
								{
									// As for the channel itself, the bypass of each linked
									// channel's whole input harmonic EQ is set.
									DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQH.bypass = (byte)value; //posto ovi ne znaju u koga da smestim pa sam samo postavio samo dok ne uradim veze
								}																								// svejedno kasnije povezi gasi se harmonic equalajzer ali mozda je dobro da se poteno javljaju pri promeni
							}
							//add insert peq
							else if (modData.IOside == kStruct.IOside.INSERT_PORT_INPUT)
							{
								DSPdata.arrDetail[modData.DeviceID].PortInputPEQ[chLink[i]].bypass = (byte)value;
							}
							else if (modData.IOside == kStruct.IOside.INSERT_PORT_OUTPUT)
							{
								DSPdata.arrDetail[modData.DeviceID].PortOutputPEQ[chLink[i]].bypass = (byte)value;
							}
							else
							{
								DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQ.bypass = (byte)value;
							}
						}
					}
				}
			}
		}

		// Returns the number of bands the GEQ/PEQ has.
		public int eqBandNum
		{
			// Takes the band count for the side from the group's or the device's model data.
			// EQ_TONE is fixed at three, which matches the three-section tone view in eqData, and
			// sides not named here use the output EQ count.
			get
			{
				if (modData.GroupID > 0)
				{
					if (modData.IOside == kStruct.IOside.INPUT) return ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Input_EQ;
					else if (modData.IOside == kStruct.IOside.OUTPUT) return ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Output_EQ;
					else if (modData.IOside == kStruct.IOside.EQHin) return ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Input_EQH;
					else if (modData.IOside == kStruct.IOside.EQH) return ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Output_EQH;
					else if (modData.IOside == kStruct.IOside.EQ_TONE) return 3;
					else if (modData.IOside == kStruct.IOside.INSERT_PORT_INPUT || modData.IOside == kStruct.IOside.INSERT_PORT_OUTPUT)
					{
						// Even in group mode, insert-port band counts come from the sub-model data
						// that DSPdata.GETsubModelData returns for the header, not from the
						// group's ModelData.
						kStruct.Device_SubModel arrPortModel = DSPdata.GETsubModelData(modData);
						// A port output takes its own insert type.
						kStruct.Plugin_Insert_TYPE insert = modData.IOside == kStruct.IOside.INSERT_PORT_INPUT ? arrPortModel.Port_Input_Insert : arrPortModel.Port_Output_Insert;
						// Maps the insert type to its band count; for example, GEQ15 gives 15, and
						// any insert type not listed gives 0.
						if (insert == kStruct.Plugin_Insert_TYPE.PEQ4) return 4;
						else if (insert == kStruct.Plugin_Insert_TYPE.PEQ8) return 8;
						else if (insert == kStruct.Plugin_Insert_TYPE.GEQ15) return 15;
						else if (insert == kStruct.Plugin_Insert_TYPE.GEQ31) return 31;
						else return 0;
					}
					else return ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Output_EQ;
				}

				if (modData.IOside == kStruct.IOside.INPUT) return DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQ;
				else if (modData.IOside == kStruct.IOside.OUTPUT) return DSPdata.arrDevice[modData.DeviceID].ModelData.Output_EQ;
				else if (modData.IOside == kStruct.IOside.EQHin) return DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQH;
				else if (modData.IOside == kStruct.IOside.EQH) return DSPdata.arrDevice[modData.DeviceID].ModelData.Output_EQH;
				else if (modData.IOside == kStruct.IOside.EQ_TONE) return 3;
				else if (modData.IOside == kStruct.IOside.INSERT_PORT_INPUT || modData.IOside == kStruct.IOside.INSERT_PORT_OUTPUT)
				{
					// Same insert-type mapping as in the group branch, here for a device header.
					kStruct.Device_SubModel arrPortModel = DSPdata.GETsubModelData(modData);
					// A port output takes its own insert type.
					kStruct.Plugin_Insert_TYPE insert = modData.IOside == kStruct.IOside.INSERT_PORT_INPUT ? arrPortModel.Port_Input_Insert : arrPortModel.Port_Output_Insert;
					if (insert == kStruct.Plugin_Insert_TYPE.PEQ4) return 4;
					else if (insert == kStruct.Plugin_Insert_TYPE.PEQ8) return 8;
					else if (insert == kStruct.Plugin_Insert_TYPE.GEQ15) return 15;
					else if (insert == kStruct.Plugin_Insert_TYPE.GEQ31) return 31;
					else return 0;
				}
				else return DSPdata.arrDevice[modData.DeviceID].ModelData.Output_EQ;
			}
		}
		/// <summary>
		/// True means the EQ is active: the getter returns false only when the stored tag is
		/// BYPASS.
		/// </summary>
		public bool ToggleBypass
		{
			get
			{
				if (MasterBypass == kStruct.tag_eq.Mbp_attr_tag.BYPASS) return false;
				else return true;
			}
			set
			{
				bool Bypassed = false;
				// The current state counts as active only when the stored tag is UNBYPASS. For
				// example, stored BYPASS with value true writes UNBYPASS, while stored UNBYPASS
				// with value true changes nothing and sends nothing.
				if (MasterBypass == kStruct.tag_eq.Mbp_attr_tag.UNBYPASS) Bypassed = true;

				if (Bypassed != value)
				{
					if (value == true)
						MasterBypass = kStruct.tag_eq.Mbp_attr_tag.UNBYPASS;
					else
						MasterBypass = kStruct.tag_eq.Mbp_attr_tag.BYPASS;

					// Runs after MasterBypass has written the channel and its links, so bindings
					// and the device command both follow the stored state. The command goes out
					// for this header with 0 as its second argument.
					OnPropertyChanged(nameof(ToggleBypass));
					DSP.ManageDSP.SEND_EQ(modData, 0, kStruct.EQ_CMD.MASTER_BYPASS);
				}
			}
		}
		/// <summary>
		/// Flips the stored bypass on the channel and its links without raising PropertyChanged or
		/// sending a command. A caller that needs the device updated has to send MASTER_BYPASS
		/// itself or use the other overload.
		/// </summary>
		public void FlipMasterBypass()
		{
			if (MasterBypass == kStruct.tag_eq.Mbp_attr_tag.BYPASS)
				MasterBypass = kStruct.tag_eq.Mbp_attr_tag.UNBYPASS;
			else
				MasterBypass = kStruct.tag_eq.Mbp_attr_tag.BYPASS;
		}
		/// <summary>
		/// Makes the same flip and then sends a MASTER_BYPASS command for this header.
		/// PropertyChanged is not raised, so a bound ToggleBypass is not refreshed.
		/// </summary>
		public void FlipMasterBypass(bool SendNow)
		{
			if (MasterBypass == kStruct.tag_eq.Mbp_attr_tag.BYPASS)
				MasterBypass = kStruct.tag_eq.Mbp_attr_tag.UNBYPASS;
			else
				MasterBypass = kStruct.tag_eq.Mbp_attr_tag.BYPASS;

			DSP.ManageDSP.SEND_EQ(modData, 0, kStruct.EQ_CMD.MASTER_BYPASS);
		}
		/// <summary>
		/// Rereads the link list for the current header. Setters use whatever chLink holds, so call
		/// this after links change or when the object was built with the parameterless constructor.
		/// </summary>
		public void UpdateLink()
		{
			chLink = DSP.ManageDSP.GetChannelLink(modData);
		}
		/// <summary>
		/// Leaves chLink null and modData at new(0); UpdateLink has to run before any setter is
		/// used.
		/// </summary>
		public EQ_Master_DATA()
		{
		}
		/// <summary>
		/// Takes the header and reads its link list right away, so setters can be used as soon as
		/// construction ends.
		/// </summary>
		public EQ_Master_DATA(kStruct.tag_module_header hdr)
		{
			modData = hdr;
			chLink = DSP.ManageDSP.GetChannelLink(modData);
		}
		public EQ_Master_DATA(kStruct.tag_module_header hdr, kStruct.IOside CustomIO)
		{
			// The IOside override is applied before the link lookup, so GetChannelLink receives
			// the header with the overridden side. For example, an input channel header with
			// CustomIO EQHin routes every member to that channel's input harmonic EQ.
			modData = hdr;
			modData.IOside = CustomIO;
			chLink = DSP.ManageDSP.GetChannelLink(modData);
		}
	}
}
