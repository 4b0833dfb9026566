using SyvoRio.lib;
using Xunit;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib.Tests
{
    /// <summary>Device replies as the screens read them.</summary>
    public class ReplyTests
    {
        public ReplyTests() { Stand.Init(); }

        [Fact]
        public void WifiSearch_EveryAccessPointStored()
        {
            int d = Stand.Device();
            int res = DSPdata.DeviceAr[d].Response.WifiSSIDlist;
            Stand.S.WifiAPs = 40;
            try
            {
                // The device settings' Search button (frmDeviceSetting.cmdSearchWIFI_Click).
                DSPdata.DeviceAr[d].GetAbility(kDetail.WIFI_LIST);
                Assert.True(Stand.Wait(() => DSPdata.DeviceAr[d].Response.WifiSSIDlist != res), "no list");
            }
            finally { Stand.S.WifiAPs = 0; }
            // Entry 40 holding AP40 shows the reply was stored up to the fortieth access point.
            Assert.Equal("AP40", DSPdata.arrDetail[d].Wifi_List[40].Name_String);
        }
    }
}
