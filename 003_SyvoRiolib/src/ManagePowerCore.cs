/*
 * Static receiver for incoming byte arrays; its body does no processing.
 */
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib
{
    public class ManagePowerCore
    {
        public static void RecivePowerCoreData(byte[] data)
        {
            ;
        }
    }
}
