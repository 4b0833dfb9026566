
/*
 * Defines plain data holders: two ID and name pairs, and a record built from a module header that
 * derives its channel links and model ID from it.
 */
namespace SyvoRio.lib
{
    public class PickerList_cls
    {
        public byte ID { get; set; }
        public string Name { get; set; }


    }
    
    public class BLUE_ART_HA_DATA
    {
        public int[] chLink;
        public int ModelID;
        public byte MuteAUX;

        kStruct.tag_module_header modData = new kStruct.tag_module_header((byte)0);
        public BLUE_ART_HA_DATA(kStruct.tag_module_header hdr)
        {
            modData = hdr;
            // The side is set to input before both lookups, so the channel links and model ID are
            // read for the input side whatever side the given header named.
            modData.IOside = IOside.INPUT;
            chLink = ManageDSP.GetChannelLink(modData);
            ModelID = DSPdata.GETmodelData(modData).ID;

        }

    }

    public class LinkSel_cls
    {
        public byte LinkID { get; set; }
        public string LinkName { get; set; }

    }
}
