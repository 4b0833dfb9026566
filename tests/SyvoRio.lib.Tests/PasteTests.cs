/*
 * Runs copy-and-paste of a crossover low-pass part and two EQ send paths through ManageDSP, then
 * checks what reaches the device state kept by Stand. Each test edits host data in DSPdata or
 * ManageGroup and calls the copy, paste or send methods in the order a window would. It then
 * asserts on Stand.S, or on Stand.S2 for a second device, through Stand.Wait. The group test
 * returns both devices to group 0 in a finally block.
 */
using DeviceStandIn;
using Xunit;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib.Tests
{
    /// <summary>Jobs 6 and 17: a pasted crossover part (one device, a group) and a Panel EQ send reach the device.</summary>
    public class PasteTests
    {
        static readonly DeviceState S = Stand.S;

        /// <summary>
        /// xUnit builds a new instance for each test, so Stand.Init runs before every test.
        /// </summary>
        public PasteTests() { Stand.Init(); }

        [Fact]
        public void Crossover_LowPassCopiedAndPasted_ReachesDevice()
        {
            int d = Stand.Device();
            var from = new tag_module_header(d, 0, 0, IOside.OUTPUT);
            var to = new tag_module_header(d, 1, 0, IOside.OUTPUT);
            DSPdata.arrDevice[d].OutputData[0].XOVER.lowpass.freq = 171;
            DSPdata.arrDevice[d].OutputData[0].XOVER.lowpass.type = 3;
            DSPdata.arrDevice[d].OutputData[0].XOVER.lowpass.bypass = 0;
            // Output 1 starts with bypass 1, so if the paste or the send left bypass out, the
            // assert would fail.
            DSPdata.arrDevice[d].OutputData[1].XOVER.lowpass.bypass = 1;

            // As MainWindow.CMDtools on XoverFilter's (LPF, PASTE).
            ManageDSP.CopyParam(from, MODULE_TYPE.LPF);
            ManageDSP.PasteParam(to, MODULE_TYPE.LPF);
            // Type, frequency and bypass each go out as a separate command, and the assert needs
            // all three on output 1.
            ManageDSP.OUTPUT_XOVER(to, EQ_CMD.LP_TYPE);
            ManageDSP.OUTPUT_XOVER(to, EQ_CMD.LP_FREQ);
            ManageDSP.OUTPUT_XOVER(to, EQ_CMD.LP_BYPASS);

            Assert.True(Stand.Wait(() => S.Out[1].XOVER.lowpass.freq == 171 && S.Out[1].XOVER.lowpass.type == 3
                && S.Out[1].XOVER.lowpass.bypass == 0), "crossover paste");
        }

        [Fact]
        public void Crossover_InGroupEditor_LowPassPasted_ReachesBothMembers()
        {
            // The second device is created at Stand.S2's address, so its results are read from
            // Stand.S2.
            int d1 = Stand.Device(), d2 = Stand.Device(Stand.S2.IP);
            int gid = ManageGroup.AddNewGroup("Xover", "", "", Lib.ModelID);
            // Members that take the group's id, with no data moved: the group's sends go to them.
            ManageGroup.editDeviceGroupSelect(DSPdata.arrDevice[d1].devMACstring, gid, Transfer_TYPE.OnlineToMember);
            ManageGroup.editDeviceGroupSelect(DSPdata.arrDevice[d2].devMACstring, gid, Transfer_TYPE.OnlineToMember);
            try
            {
                // A group editor's headers carry the main window's device and the group.
                var from = new tag_module_header(0, 0, gid, IOside.OUTPUT);
                var to = new tag_module_header(0, 1, gid, IOside.OUTPUT);
                // The values go into the group's own data, not into either member's, so matching
                // values on both devices show the send went through the group.
                ManageGroup.arrGroupDevice[gid].OutputData[0].XOVER.lowpass.freq = 163;
                ManageGroup.arrGroupDevice[gid].OutputData[0].XOVER.lowpass.type = 2;

                ManageDSP.CopyParam(from, MODULE_TYPE.LPF);
                ManageDSP.PasteParam(to, MODULE_TYPE.LPF);
                ManageDSP.OUTPUT_XOVER(to, EQ_CMD.LP_TYPE);
                ManageDSP.OUTPUT_XOVER(to, EQ_CMD.LP_FREQ);

                Assert.True(Stand.Wait(() => S.Out[1].XOVER.lowpass.freq == 163 && Stand.S2.Out[1].XOVER.lowpass.freq == 163
                    && S.Out[1].XOVER.lowpass.type == 2 && Stand.S2.Out[1].XOVER.lowpass.type == 2), "group crossover paste");
            }
            finally
            {
                // Group id 0 takes each device out of the group even when the assert fails.
                ManageGroup.editDeviceGroupSelect(DSPdata.arrDevice[d1].devMACstring, 0, Transfer_TYPE.OnlineToMember);
                ManageGroup.editDeviceGroupSelect(DSPdata.arrDevice[d2].devMACstring, 0, Transfer_TYPE.OnlineToMember);
            }
        }

        [Fact]
        public void PanelEQ_Send_ReachesDeviceUnderPanelSide()
        {
            int d = Stand.Device();
            // The side frmPanelEQ puts on its header; the tone bands sit at Input_EQH onward.
            var panel = new tag_module_header(d, 0, 0, IOside.EQ_TONE);
            int first = DSPdata.arrDevice[d].ModelData.Input_EQH;
            // The test expects send band 1 to be read from Input_EQH + 1; for example, with
            // Input_EQH at 4, the gain sits in eqSection[5].
            DSPdata.arrDevice[d].InputData[0].EQH.eqSection[first + 1].gain = -42;

            var stored = (DataStruct.tag_eq.eq_attr[])DSPdata.arrDevice[d].InputData[0].EQH.eqSection.Clone();
            ManageDSP.SEND_EQ(panel, 1, EQ_CMD.GAIN);
            // The send has its own bands: the stored EQH (EQH window, SEND_EQHin, files) is kept.
            Assert.Equal(stored, DSPdata.arrDevice[d].InputData[0].EQH.eqSection);

            // The key holds proc id, command, side, channel 0 and band 1, and the device's entry
            // holds the gain in val[3].
            Assert.True(Stand.Wait(() => S.ParamTable.TryGetValue(((byte)DataStruct.ProcID.ID_EQ, (byte)DataStruct.PeqCmd.EQ_GAIN,
                (short)IOside.EQ_TONE, 0, 1), out var c) && c.val[3] == -42), "panel EQ send");
        }

        [Fact]
        public void EQHWindow_InputSent_DeviceStaysMutedUntilTheBandsAreIn()
        {
            int d = Stand.Device();
            // Starting unmuted means any mute seen after the send comes from the send.
            ManageDSP.SYS_MUTE(d, kMUTE.UNMUTE);
            Assert.True(Stand.Wait(() => S.SysMute == kMUTE.UNMUTE && DSPdata.arrDevice[d].DSPstatus.sys_mute == kMUTE.UNMUTE), "start");
            DataStruct.tag_eq eqh = ManageDSP.copyEQ(DSPdata.arrDevice[d].InputData[0].EQH);
            // Adding 11 to the device's current band-2 gain makes the new value differ from what
            // the device holds; for example, -20 becomes -9.
            short gain = (short)(S.In[1].EQH.eqSection[2].gain + 11);
            eqh.eqSection[2].gain = gain;

            // frmDSPicoEQH's input side, loaded from a file (MainWindow.LoadEQFile).
            ManageDSP.SEND_EQHin(d, eqh, true);
            // The host record is already muted right after SEND_EQHin with true, before any wait.
            Assert.Equal(kMUTE.MUTE, DSPdata.arrDevice[d].Parameter.sys_mute);
            Assert.True(Stand.Wait(() => DSPdata.arrDevice[d].Parameter.sys_mute == kMUTE.UNMUTE && S.SysMute == kMUTE.UNMUTE), "not unmuted");
            // After the unmute, band 2 on the device must hold the raised gain.
            Assert.Equal(gain, S.In[1].EQH.eqSection[2].gain);
        }
    }
}
