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

        [Fact]
        public void AuxGainReply_ReachesTheBlueArtEditorsAuxCase()
        {
            int d = Stand.Device();
            // The library keeps AUX replies only for a BlueArt unit: the type the model list gives.
            Device_TYPE type = DSPdata.arrDevice[d].ModelData.DeviceTYPE;
            DSPdata.arrDevice[d].ModelData.DeviceTYPE = Device_TYPE.BLUE_ART;
            try
            {
                short gain = (short)(DSPdata.arrDevice[d].InputData[0].Volume - 150);
                // The packet GAIN_SEND makes for the H3 side, sent unstored, as a change made
                // elsewhere: the device's reply brings the new value in.
                ManageDSP.sendUDP(Stand.IP, DataStruct.ProcID.ID_INPUT, (byte)DataStruct.InputCmd.INPUT_AUX_GAIN, new short[] { (short)IOside.H3, 0, gain, 0 });
                Assert.True(Stand.Wait(() => DSPdata.arrDevice[d].InputData[0].Volume == gain), "no reply");
                Assert.Equal(Ctr_Responce.INPUT_AUX_GAIN, DSPdata.DeviceAr[d].REScmd);
                Assert.Equal(IOside.INPUT, DSPdata.DeviceAr[d].Response.RESside);   // frmBlueArt.UpdateData → ctrInput

                Assert.Equal(MODULE_TYPE.H3, ModuleTypeConverter(DSPdata.DeviceAr[d].REScmd));   // BlueArtInputEditor.UpdateData
            }
            finally { DSPdata.arrDevice[d].ModelData.DeviceTYPE = type; }
        }
    }
}
