/*
 * Holds an adapter name, IP text and selection state as settable strings.
 */
namespace SyvoRio.lib
{
    public class IFnetworkList
    {
        public string AdapterName
        {
            get ; set;
        }
        public string IPstring 
        {
            get; set;
        }
        public string SelState
        {
            get; set;
        }
    }
}
