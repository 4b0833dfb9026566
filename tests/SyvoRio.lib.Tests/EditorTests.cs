using SyvoRio.lib;
using Xunit;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib.Tests
{
    /// <summary>
    /// Device replies as the editors take them: kStruct.ModuleTypeConverter turns the reply into
    /// the module name the editor's switch waits for.
    /// </summary>
    public class EditorTests
    {
        public EditorTests() { Stand.Init(); }

        [Fact]
        public void DelayReply_ReachesTheEditorsDelayCase()
        {
            int d = Stand.Device();
            var hdr = new tag_module_header(d, 1, 0, IOside.OUTPUT);
            ushort ms = (ushort)(DSPdata.arrDevice[d].OutputData[1].Delay.ms + 7);
            // The address sender stores nothing, as a change made elsewhere: the device's reply
            // brings the new value in.
            ManageDSP.DELAY_SEND(Stand.IP, 1, ms, hdr);
            Assert.True(Stand.Wait(() => DSPdata.arrDevice[d].OutputData[1].Delay.ms == ms), "no reply");
            Assert.Equal(Ctr_Responce.OUTPUT_DELAY, DSPdata.DeviceAr[d].REScmd);
            Assert.Equal(IOside.OUTPUT, DSPdata.DeviceAr[d].Response.RESside);

            MODULE_TYPE mod = ModuleTypeConverter(DSPdata.DeviceAr[d].REScmd);
            Assert.Equal(MODULE_TYPE.DLYDATA, mod);   // PicoRackEditor.UpdateData
            Assert.Equal(MODULE_TYPE.DELAY, mod);     // ChannelEditer.BlockUpdate
        }
    }
}
