
/*
 * Pairs a crossover type byte with its display name and holds data only.
 */
using kBYPASS = SyvoRio.lib.kStruct.kBYPASS;
using IOside = SyvoRio.lib.kStruct.IOside;

namespace SyvoRio.lib.ViewModels
{
    public class XoverType_cls
    {
        public byte TypeID { get; set; }
        public string TypeName { get; set; }
    }
}
