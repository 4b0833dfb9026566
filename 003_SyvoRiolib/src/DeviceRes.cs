/*
 * Raises the static evnDeviceRESchData event for one channel-data notification on a background
 * worker, so the caller of CreateRESchData returns without waiting for subscribers. With
 * ResponseThread set, each call starts its own new thread; otherwise the handlers run on a
 * thread-pool task.
 */
using System.Threading;
using System.Threading.Tasks;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib
{
    public class DeviceRes
    {
        static bool ResponseThread = true;
        public delegate void DeviceRESchData(DataStruct.tag_Channel_Data_type typ, int devID, IOside side, int chindex);
        public static event DeviceRESchData evnDeviceRESchData;
        public static void CreateRESchData(DataStruct.tag_Channel_Data_type typ, int devID, IOside side, int chindex)
        {
            if (ResponseThread)
            {
                Thread thread = new Thread(delegate ()
                {
                    // Copies the delegate to a local so the null check and the call see the same
                    // subscriber list, even if handlers are added or removed in between.
                    DeviceRESchData handler = evnDeviceRESchData;
                    if (handler != null)
                    {
                        handler(typ, devID, side, chindex);
                    }
                });
                thread.Start();
            }
            else
            {
                Task.Run(() =>
                {
                    if (evnDeviceRESchData != null)
                    {
                        evnDeviceRESchData(typ, devID, side, chindex);
                    }
                });
            }
        }
    }
}
