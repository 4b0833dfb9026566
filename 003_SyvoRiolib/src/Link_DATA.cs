/*
 * Exposes one channel's link setting and the link choices offered for it. Link reads and writes
 * the Link byte directly in shared storage: the group table when GroupID is above zero, otherwise
 * the device table, chosen by side and channel index. LinkSelect sends its value through the
 * ManageDSP link-parameter calls and then refreshes chLink through UpdateLINK. The header
 * constructor reads the port count and builds the choice list once; the parameterless constructor
 * leaves the count at zero and the list empty.
 */
using System.Collections.Generic;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib
{
    public class Link_DATA
    {
        #region	--- INTERFACE ---

        /// <summary>
        /// Port count from DSPdata.GetDevicePort, set only by the header constructor; it decides
        /// how many link names CreateLinkList offers.
        /// </summary>
        public int TotalChannel;
        /// <summary>
        /// Filled only by UpdateLINK, so it stays null until LinkSelect is set or UpdateLINK is
        /// called.
        /// </summary>
        public int[] chLink;

        public byte Link
        {
            get
            {
                // GroupID 0 means a standalone device indexed by DeviceID; a nonzero GroupID
                // selects the group record and DeviceID is not used here.
                if (modData.GroupID > 0)
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        return ManageGroup.arrGroupDevice[modData.GroupID].InputData[modData.chindex].Link;
                    }
                    else
                    {
                        return ManageGroup.arrGroupDevice[modData.GroupID].OutputData[modData.chindex].Link;
                    }
                }
                else
                {
                    if (modData.IOside == IOside.INPUT)
                    {
                        return DSPdata.arrDevice[modData.DeviceID].InputData[modData.chindex].Link;
                    }
                    else
                    {
                        return DSPdata.arrDevice[modData.DeviceID].OutputData[modData.chindex].Link;
                    }
                }
            }
            // Writes the stored byte only: unlike LinkSelect it makes no ManageDSP call and leaves
            // chLink unchanged.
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
                else
                {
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
        }

        /// <summary>
        /// Returns the same list instance each time; its contents change only when CreateLinkList
        /// runs.
        /// </summary>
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
                // Reads back through Link, so it shows whatever value ManageDSP left in storage.
                return Link;
            }
            set
            {
                if (modData.IOside == IOside.INPUT)
                {
                    ManageDSP.INPUT_LINK_PARAM(modData, value, false);
                }
                else
                {
                    // The input call takes the byte as is; the output call receives it as an int.
                    ManageDSP.OUTPUT_LINK_PARAM(modData, (int)value, false);
                }
                // Refreshes chLink after the parameter call so it matches the new selection.
                UpdateLINK();
            }

        }
        #endregion

        #region	--- PRIVATE ---

        /// <summary>
        /// Builds the link choices from the channel count. Units with fewer than two channels get
        /// an empty list, so no choice is offered. Example: 8 channels give 4 pairs and offer NOT
        /// LINK and LINK A to D; 4 channels give 2 pairs and stop at LINK B; 2 channels offer NOT
        /// LINK and LINK A.
        /// </summary>
        private void CreateLinkList()
        {
            LinkItem_val.Clear();
            if (TotalChannel < 2)
            {
                return;
            }

            LinkItem_val.Add(new LinkSel_cls { LinkID = 0, LinkName = "NOT LINK" });

            // Number of channel pairs; odd counts round down, so 5 channels give 2 pairs and offer
            // up to LINK B, and LINK D is the highest, so 10 channels still stop there.
            int tmpFlag = TotalChannel / 2;
            // After the early return TotalChannel is at least 2, so LINK A is added whenever the
            // list is not empty.
            if (TotalChannel > 1)
            {
                LinkItem_val.Add(new LinkSel_cls { LinkID = 1, LinkName = "LINK A" });
            }
            if (tmpFlag > 1)
            {
                LinkItem_val.Add(new LinkSel_cls { LinkID = 2, LinkName = "LINK B" });
            }
            if (tmpFlag > 2)
            {
                LinkItem_val.Add(new LinkSel_cls { LinkID = 3, LinkName = "LINK C" });
            }
            if (tmpFlag > 3)
            {
                LinkItem_val.Add(new LinkSel_cls { LinkID = 4, LinkName = "LINK D" });
            }
        }

        //-- Update LINK
        public void UpdateLINK()
        {
            // Replaces the whole array with the result from ManageDSP.GetChannelLink.
            chLink = ManageDSP.GetChannelLink(modData);
        }

        #endregion
        private kStruct.tag_module_header modData = new kStruct.tag_module_header(0);
        private List<LinkSel_cls> LinkItem_val = new List<LinkSel_cls>();

        public Link_DATA()
        {

        }

        public Link_DATA(tag_module_header hdr)
        {
            modData = hdr;
            TotalChannel = DSPdata.GetDevicePort(modData);
            // The choice list is built once here; later changes to TotalChannel do not rebuild it.
            CreateLinkList();
        }
    }
}
