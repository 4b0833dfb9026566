/*
 * Exposes a channel's link setting and the list of link choices for a selector. Link reads and
 * writes the stored value directly: in the group copy when the header's group ID is above zero,
 * otherwise in the device copy, picking input or output data by side. LinkSelect instead pushes
 * the choice through ManageDSP and then refreshes chLink, whereas SetChLink pushes without
 * refreshing.
 */
using System.Collections.Generic;

namespace SyvoRio.lib.ViewModels
{
    public class Link_DATA
    {
        kStruct.tag_module_header modData = new kStruct.tag_module_header((byte)0);

        /// <summary>
        /// Port count from DSPdata, read at construction; it decides how many link choices
        /// CreateLinkList offers.
        /// </summary>
        public int TotalChannel;
        /// <summary>
        /// Per-channel link layout from ManageDSP; it is null until UpdateLINK runs, and only the
        /// LinkSelect setter calls that here.
        /// </summary>
        public int[] chLink;
        public byte Link { 
            get { 
                // Group ID 0 means a single device; chindex picks the entry in either store.
                if (modData.GroupID > 0) {
                    if ((int)modData.IOside == 0)
                    {
                        return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Link; 
                    } else
                    {
                        return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Link;
                    }
                }
                else
                {
                    if ((int)modData.IOside == 0)
                    {
                        return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Link;  
                    }
                    else
                    {
                        return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Link;
                    }
                }
            }
            set {
                if (modData.GroupID > 0) {
                    if ((int)modData.IOside == 0)
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Link = value;
                    }
                    else
                    {
                        ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Link = value;
                    }
                } else
                {
                    if ((int)modData.IOside == 0)
                    {
                        DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Link = value;

                    }
                    else
                    {
                        DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Link = value;
                    }
                }
            }
        }

        private List<ViewModels.LinkSel_cls> LinkItem_val = new List<ViewModels.LinkSel_cls>();

        public List<ViewModels.LinkSel_cls> LinkItem { get { return LinkItem_val; } }
        public byte LinkSelect { 
            get { 
                return Link; 
            } 
            set { 
                // Side 0 goes through the input link call and any other side through the output
                // one, with the byte widened to int for the latter.
                if ((int)modData.IOside == 0){
                    ManageDSP.INPUT_LINK_PARAM(modData, value, false);
                } else
                {
                    ManageDSP.OUTPUT_LINK_PARAM(modData, (int)value, false);
                }
                // Reread the link layout so chLink matches the value just sent.
                UpdateLINK();
            } 
        }

        /// <summary>
        /// Sends a link value like the LinkSelect setter but does not refresh chLink, so callers
        /// that need chLink must call UpdateLINK afterwards.
        /// </summary>
        public void SetChLink(byte Lnk, bool LinkAll) {
            if ((int)modData.IOside == 0)
            {
                ManageDSP.INPUT_LINK_PARAM(modData, Lnk, false);
            }
            else
            {
                ManageDSP.OUTPUT_LINK_PARAM(modData, (int)Lnk, false);
            }
        }
        /// <summary>
        /// Builds the selectable link options; fewer than two channels leaves the list empty, so
        /// a single-channel unit offers no link choice at all.
        /// </summary>
        void CreateLinkList()
        {
            LinkItem_val.Clear();
            if (TotalChannel < 2) return;
            LinkItem_val.Add(new LinkSel_cls() { LinkID=0, LinkName="NOT LINK"});
            // Each link covers a channel pair. With 6 channels, TotalLink is 3 and the list reads
            // NOT LINK, LINK A, LINK B, LINK C. With 2 channels, only NOT LINK and LINK A appear,
            // and from 8 channels up the list stops at LINK D.
            int TotalLink = TotalChannel / 2;
            if (TotalChannel > 1) LinkItem_val.Add(new LinkSel_cls() { LinkID = 1, LinkName = "LINK A" });
            if (TotalLink > 1) LinkItem_val.Add(new LinkSel_cls() { LinkID = 2, LinkName = "LINK B" });
            if (TotalLink > 2) LinkItem_val.Add(new LinkSel_cls() { LinkID = 3, LinkName = "LINK C" });
            if (TotalLink > 3) LinkItem_val.Add(new LinkSel_cls() { LinkID = 4, LinkName = "LINK D" });
        }

        public void UpdateLINK()
        {
            chLink = ManageDSP.GetChannelLink(modData);
        }
        public Link_DATA() { }
        public Link_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            TotalChannel = DSPdata.GetDevicePort(modData);
            // The list is built only here, so a later change in port count does not reach
            // LinkItem.
            CreateLinkList();
        }
    }
}
