/*
 * Builds per-channel data for one module: the constructor stores the given header and sets its
 * side to INPUT before both lookups, so the linked channels and model ID are resolved for the
 * input side.
 */
using static SyvoRio.lib.kStruct;
namespace SyvoRio.lib.ViewModels
{
    public class BLUE_ART_HA_DATA
    {
        kStruct.tag_module_header modData = new kStruct.tag_module_header(0);
        public int[] chLink;
        public int ModelID;
        public byte MuteAUX;
        public BLUE_ART_HA_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            modData.IOside = IOside.INPUT;
            chLink = ManageDSP.GetChannelLink(modData);
            ModelID = DSPdata.GETmodelData(modData).ID;
        }
    }
    public class LinkSel_cls
    {
        public byte LinkID { get; set; }
        public string LinkName { get; set; }
        public LinkSel_cls() { }
    }
}
