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
        public void GainModel_BuildsWithAFloodTimeOfWholeSeconds()
        {
            int d = Stand.Device();
            TimeSpan keep = pgmConfig.FloodTime;
            // The setting box stores 1000 as 1 s: its millisecond component is 0.
            pgmConfig.FloodTime = new TimeSpan(0, 0, 0, 0, 1000);
            try
            {
                var gain = new ViewModels.Gain_DATA(new tag_module_header(d, 0, 0, IOside.INPUT));
                Assert.NotNull(gain);
            }
            finally { pgmConfig.FloodTime = keep; }
        }

        [Fact]
        public void AuxGainReply_ReachesTheBlueArtEditorsAuxCase()
        {
            BlueArt(d =>
            {
                short gain = (short)(DSPdata.arrDevice[d].InputData[0].Volume - 150);
                // The packet GAIN_SEND makes for the H3 side, sent unstored, as a change made
                // elsewhere: the device's reply brings the new value in.
                ManageDSP.sendUDP(Stand.IP, DataStruct.ProcID.ID_INPUT, (byte)DataStruct.InputCmd.INPUT_AUX_GAIN, new short[] { (short)IOside.H3, 0, gain, 0 });
                Assert.True(Stand.Wait(() => DSPdata.arrDevice[d].InputData[0].Volume == gain), "no reply");
                Assert.Equal(Ctr_Responce.INPUT_AUX_GAIN, DSPdata.DeviceAr[d].REScmd);
                Assert.Equal(IOside.INPUT, DSPdata.DeviceAr[d].Response.RESside);   // frmBlueArt.UpdateData → ctrInput

                Assert.Equal(MODULE_TYPE.H3, ModuleTypeConverter(DSPdata.DeviceAr[d].REScmd));   // BlueArtInputEditor.UpdateData
            });
        }

        [Fact]
        public void AuxPolarityAndMuteButtons_SendTheAuxCommands()
        {
            BlueArt(d =>
            {
                byte pol = Stand.S.In[0].pol;
                // BlueArtInputEditor's AUX buttons: HA_DATA on the H3 side, toggled.
                var aux = new ViewModels.HA_DATA(new tag_module_header(d, 0, 0, IOside.INPUT), IOside.H3);
                aux.Phase = kPHASE.Toggle;
                aux.Mute = kMUTE.Toggle;
                short cue = DSPdata.arrDevice[d].InputData[0].CUE, mute = DSPdata.arrDevice[d].InputData[0].Mute_Group;
                Assert.True(Stand.Wait(() => Written(DataStruct.InputCmd.INPUT_AUX_POL) == cue), "AUX polarity");
                Assert.True(Stand.Wait(() => Written(DataStruct.InputCmd.INPUT_AUX_MUTE) == mute), "AUX mute");
                Assert.Equal(pol, Stand.S.In[0].pol);
            });
        }

        [Fact]
        public void DelayKnobBypass_OnAnInput_ReachesTheInputChannel()
        {
            int d = Stand.Device();
            DSPdata.arrDevice[d].InputData[0].Delay.bypass = 0;
            byte outBypass = DSPdata.arrDevice[d].OutputData[0].Delay.bypass;
            // DelayKnob's toggle on an input channel.
            var dly = new ViewModels.Delay_DATA(new tag_module_header(d, 0, 0, IOside.INPUT));
            Assert.False(dly.ToggleBypass);
            dly.ToggleBypass = true;
            Assert.Equal(1, DSPdata.arrDevice[d].InputData[0].Delay.bypass);
            Assert.Equal(outBypass, DSPdata.arrDevice[d].OutputData[0].Delay.bypass);
            Assert.True(Stand.Wait(() => Stand.S.In[0].Delay.bypass == 1), "input delay bypass");
        }

        [Fact]
        public void DelayTyped_AboveTheLimit_IsCappedNotWrapped()
        {
            int d = Stand.Device();
            ushort max = DSPdata.arrDevice[d].ModelData.Input_Delay;
            DSPdata.arrDevice[d].ModelData.Input_Delay = 100;
            try
            {
                // DelayKnob's text box: 700 ms typed where the limit is 100 ms.
                var dly = new ViewModels.Delay_DATA(new tag_module_header(d, 1, 0, IOside.INPUT));
                dly.SetDelay(700);
                Assert.Equal(10000, DSPdata.arrDevice[d].InputData[1].Delay.ms);
                Assert.True(Stand.Wait(() => Stand.S.In[1].Delay.ms == 10000), "capped delay sent");
            }
            finally { DSPdata.arrDevice[d].ModelData.Input_Delay = max; }
        }

        [Fact]
        public void CrossoverView_OnAnInput_WritesTheInputsHighPass()
        {
            int d = Stand.Device();
            DSPdata.arrDevice[d].InputData[0].HPF.highpass.freq = 10;
            ushort outFreq = DSPdata.arrDevice[d].OutputData[0].XOVER.highpass.freq;
            var xov = new ViewModels.XoverView(new tag_module_header(d, 0, 0, IOside.INPUT), 8);
            xov.HPFfreq = 77;
            Assert.Equal(77, xov.HPFfreq);
            Assert.Equal(outFreq, DSPdata.arrDevice[d].OutputData[0].XOVER.highpass.freq);
        }

        [Fact]
        public void InsertEQ_OnAPortOutput_HasTheOutputInsertsBands()
        {
            int d = Stand.Device();
            Device_SubModel[] keep = DeviceSubModelLIB;
            // The server's sub model table: a PEQ8 insert on the port inputs, a PEQ4 on the outputs.
            DeviceSubModelLIB = new[] { new Device_SubModel { ModelID = Lib.ModelID, SubModelID = (byte)DSPdata.arrDevice[d].DeviceDetail.SubModel,
                Port_Input_Insert = Plugin_Insert_TYPE.PEQ8, Port_Output_Insert = Plugin_Insert_TYPE.PEQ4 } };
            try
            {
                Assert.Equal(4, new ViewModels.EQ_Master_DATA(new tag_module_header(d, 0, 0, IOside.INSERT_PORT_OUTPUT)).eqBandNum);
            }
            finally { DeviceSubModelLIB = keep; }
        }

        /// <summary>
        /// Runs with the stand-in's device typed BlueArt: the library keeps AUX replies only for a
        /// BlueArt unit, the type the model list gives.
        /// </summary>
        static void BlueArt(Action<int> run)
        {
            int d = Stand.Device();
            Device_TYPE type = DSPdata.arrDevice[d].ModelData.DeviceTYPE;
            DSPdata.arrDevice[d].ModelData.DeviceTYPE = Device_TYPE.BLUE_ART;
            try { run(d); }
            finally { DSPdata.arrDevice[d].ModelData.DeviceTYPE = type; }
        }

        /// <summary>The value the stand-in holds for an input 1 write, or -1.</summary>
        static short Written(DataStruct.InputCmd cmd) =>
            Stand.S.ParamTable.TryGetValue(((byte)DataStruct.ProcID.ID_INPUT, (byte)cmd, 0, 0, 0), out var c) ? c.val[2] : (short)-1;
    }
}
