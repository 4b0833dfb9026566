/*
 * Exposes the EQ band count and EQ bypass flag of one channel. Values are read from and written to
 * the device tables in DSPdata or, when the header's GroupID is above 0, the group tables in
 * ManageGroup. The header passed to a constructor or SetHDR chooses the device or group, the side
 * and the channel index, and chLink is filled from ManageDSP.GetChannelLink. Setting the bypass
 * copies it to every linked channel but does not send it anywhere.
 */
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib.ViewModels
{
    public class EQ_DATA
    {
        /// <summary>
        /// Channel indices linked to this one; the EQbypass setter writes the same value to each.
        /// The header-taking constructors, SetHDR and UpdateLINK refresh it.
        /// </summary>
        public int[] chLink;
        /// <summary>
        /// Band count of the model: Input_EQ when the side is PORT_ANA_INPUT, and Output_EQ for any
        /// other side.
        /// </summary>
        public int eqBandNum
        {
            get
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.PORT_ANA_INPUT) return ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Input_EQ;
                    else return ManageGroup.arrGroupDevice[modData.GroupID].ModelData.Output_EQ;
                }
                else
                {
                    if (modData.IOside == IOside.PORT_ANA_INPUT) return DSPdata.arrDevice[modData.DeviceID].ModelData.Input_EQ;
                    else return DSPdata.arrDevice[modData.DeviceID].ModelData.Output_EQ;
                }
            }
        }

        public byte EQbypass
        {
            get
            {
                // Uses the same group-or-device and side choice as eqBandNum, at index chindex.
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.PORT_ANA_INPUT) return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQ.bypass;
                    else return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ.bypass;
                }
                else
                {
                    if (modData.IOside == IOside.PORT_ANA_INPUT) return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQ.bypass;
                    else return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQ.bypass;
                }
            }
            set
            {
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.PORT_ANA_INPUT) ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].EQ.bypass = value;
                    else ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].EQ.bypass = value;
                }
                else
                {
                    if (modData.IOside == IOside.PORT_ANA_INPUT) DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].EQ.bypass = value;
                    else DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].EQ.bypass = value;
                }

                // Each linked channel gets the same value, on the same group or device and the
                // same side as this channel.
                if (chLink.Length > 0)
                {
                    for (int i = 0; i < chLink.Length; i++)
                    {
                        if (modData.GroupID > 0)
                        {
                            if (modData.IOside == IOside.PORT_ANA_INPUT) ManageGroup.arrGroupDevice[modData.GroupID].InputData[chLink[i]].EQ.bypass = value;
                            else ManageGroup.arrGroupDevice[modData.GroupID].OutputData[chLink[i]].EQ.bypass = value;
                        }
                        else
                        {
                            if (modData.IOside == IOside.PORT_ANA_INPUT) DSPdata.arrDevice[modData.DeviceID].InputData[chLink[i]].EQ.bypass = value;
                            else DSPdata.arrDevice[modData.DeviceID].OutputData[chLink[i]].EQ.bypass = value;
                        }
                    }
                }
            }
        }

        private kStruct.tag_module_header modData = new kStruct.tag_module_header(0);
        public EQ_DATA() { }
        public EQ_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            chLink = ManageDSP.GetChannelLink(modData);
        }
        /// <summary>
        /// Sets the header's IOside to side before GetChannelLink is called, so the link set is
        /// looked up for that side.
        /// </summary>
        public EQ_DATA(kStruct.tag_module_header hdr, IOside side)
        {
            modData = hdr;
            modData.IOside = side;
            chLink = ManageDSP.GetChannelLink(modData);
        }
        public void SetHDR(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            chLink = ManageDSP.GetChannelLink(modData);
        }
        public void UpdateLINK()
        {
            chLink = ManageDSP.GetChannelLink(modData);
        }
        /// <summary>
        /// Uses a link set supplied by the caller instead of asking ManageDSP.
        /// </summary>
        public void UpdateLINK(int[] chl)
        {
            chLink = chl;
        }
    }
}
