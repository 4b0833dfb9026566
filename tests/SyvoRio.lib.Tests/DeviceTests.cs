using DeviceStandIn;
using SyvoRio.lib;
using Xunit;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib.Tests
{
    /// <summary>
    /// The library (started by Lib as MainWindow starts it) against two device stand-ins
    /// (stubs/DeviceStandIn) that run in this process on 127.0.0.2 and 127.0.0.200, both in the
    /// serial table; the serial checks themselves run as they are.
    /// </summary>
    public static class Stand
    {
        /// <summary>
        /// Default address for Index and Device; it is also the first entry of Lib.Listed, so its
        /// serial check can pass.
        /// </summary>
        public const string IP = "127.0.0.2";
        /// <summary>
        /// The trailing 2, 2, 7 are the same numbers Lib gives the T22 model for Input_DSP,
        /// Output_DSP and PresetNum.
        /// </summary>
        public static readonly DeviceState S = new DeviceState(IP, Lib.ModelID, "Stand", null, 2, 2, 7);
        public static readonly DeviceState S2 = new DeviceState("127.0.0.200", Lib.ModelID, "Stand 2", null, 2, 2, 7);

        static Stand()
        {
            Lib.Init();
            new UdpDevice(S) { Log = _ => { } }.Start();
            new OtaListener(S, _ => { }).Start();
            new UdpDevice(S2) { Log = _ => { } }.Start();
        }

        /// <summary>
        /// Empty on purpose: calling it from a test constructor is enough to trigger the static
        /// constructor.
        /// </summary>
        public static void Init() { }

        /// <summary>
        /// Polls every 10 ms until ok holds or ms pass, then checks once more, so a condition that
        /// becomes true at the deadline still counts; returns false on timeout.
        /// </summary>
        public static bool Wait(Func<bool> ok, int ms = 3000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!ok() && DateTime.Now < end) Thread.Sleep(10);
            return ok();
        }

        /// <summary>
        /// Linear scan of the first devCount entries; returns -1 when the address is not listed.
        /// </summary>
        public static int Index(string ip = IP)
        {
            for (int i = 0; i < DSPdata.devCount; i++) if (DSPdata.arrDevice[i].devIPstring == ip) return i;
            return -1;
        }

        /// <summary>
        /// The stand-in listed (found by its address when not yet), connected, and its scene read,
        /// so that the program's copy of its settings is no longer overwritten by that read.
        /// </summary>
        public static int Device(string ip = IP)
        {
            // Searches only when the address is not already listed, so later tests reuse the same
            // entry.
            if (Index(ip) < 0)
            {
                ConnDSP.SearchDevice(ip);
                Assert.True(Wait(() => Index(ip) >= 0, 6000), "not found: " + ip);
            }
            int d = Index(ip);
            Assert.True(Wait(() => DSPdata.arrDevice[d].dev_Mode == DEV_MODE.CONNECTED), "not connected: " + DSPdata.arrDevice[d].dev_Mode);
            // The scene read can take longer than connecting, hence 8000 ms instead of the default
            // 3000.
            Assert.True(Wait(() => DSPdata.arrDetail[d].DSP_Detail_State[(byte)kDetail.SCENE].state == kSTATE.Success, 8000), "scene not read");
            return d;
        }
    }

    public class DeviceTests
    {
        static readonly DeviceState S = Stand.S;

        public DeviceTests() { Stand.Init(); }

        [Fact]
        public void Find_ByAddress_OnLoopbackOnly_SerialChecked()
        {
            Assert.Equal(Interface_Type.Loopback, ManageNetwork.CurrentAdapter.iType);
            Assert.Equal("127.0.0.1", ManageNetwork.CurrentAdapter.ipString);

            int d = Stand.Device();
            Assert.Equal(S.Name, DSPdata.arrDevice[d].devName);
            // The serial must match the table Lib wrote from the same DeviceState values.
            Assert.True(Stand.Wait(() => DSPdata.arrDetail[d].SNpass == kSTATE.CTrue, 6000), "serial not checked");
            Assert.Equal(S.Serial, DSPdata.arrDevice[d].DSPsn);
        }

        [Fact]
        public void Sweep_AsTheSearchButton_FindsListedDevices_AndHandsThemOn()
        {
            // Found only because the start loaded the model list and serial table files.
            Assert.Equal("T22", DeviceModelLIB[Lib.ModelID].ModelName);
            // The table holds one row for each of Lib.Listed's six addresses.
            Assert.True(dspTable.Length == Lib.Listed.Length && DSPmodelRDY && DSPserialRDY);

            // The sweep asks .1 to .254 2 ms apart and the library takes one new device at a time
            // (ConnDSP.CreateDeviceModule), so the stand-ins' answers come well apart.
            var dev = new UdpDevice(new DeviceState("127.0.0.100", Lib.ModelID, "Unlisted", null, 2, 2, 7)) { Log = _ => { } };
            dev.Start();
            try
            {
                // TilesMade is counted by Lib.Screen each time it takes DEVICE_CREATED.
                int made = Lib.TilesMade;
                // As the Search button: ShowFrmPSB starts the bar, then the sweep.
                ProcBar.Start();
                ProcBar.Header = "Search Device.......";
                ShowPSB = true;
                ConnDSP.SearchDevice();
                Assert.True(Stand.Wait(() => Stand.Index() >= 0 && Stand.Index(Stand.S2.IP) >= 0, 8000), "sweep found " + DSPdata.devCount);
                Assert.True(Stand.Wait(() => Lib.TilesMade == made + 2), "handed on " + (Lib.TilesMade - made));
                // The pause gives a late answer from .100 time to arrive before the test checks
                // that it was not listed.
                Thread.Sleep(500);
                Assert.True(Stand.Index("127.0.0.100") < 0);
                Assert.Equal(2, DSPdata.devCount);
            }
            finally { dev.Stop(); ShowPSB = false; }
        }

        /// <summary>
        /// Header builders: device index, channel, 0, and the input or output side.
        /// </summary>
        static tag_module_header In(int d, int ch) => new tag_module_header(d, ch, 0, IOside.INPUT);
        static tag_module_header Out(int d, int ch) => new tag_module_header(d, ch, 0, IOside.OUTPUT);

        [Fact]
        public void DeviceName_Edited_ComesBackFromDevice()
        {
            int d = Stand.Device();
            ManageDSP.SET_DEVICE_NAME(new tag_module_header(d, 0), "Stage L");
            Assert.True(Stand.Wait(() => S.Name == "Stage L"));
            // Index is looked up again inside the lambda rather than reusing d.
            Assert.True(Stand.Wait(() => DSPdata.arrDevice[Stand.Index()].devName == "Stage L"), DSPdata.arrDevice[Stand.Index()].devName);
        }

        [Fact]
        public void Parameters_EachKind_ReachDevice()
        {
            int d = Stand.Device();
            var dev = DSPdata.arrDevice[d];
            ManageDSP.GAIN_SEND(In(d, 0), -45);
            ManageDSP.MUTE_SEND(In(d, 1), kMUTE.MUTE);
            ManageDSP.PHASE_SEND(In(d, 0), kPHASE.FLIP);
            ManageDSP.DELAY_SEND(Out(d, 1), 250);
            // The EQ, crossover and limiter senders take their values from the program's copy, so
            // that copy is set first.
            dev.OutputData[0].EQ.eqSection[2].gain = 60;
            ManageDSP.SEND_EQ(Out(d, 0), 2, EQ_CMD.GAIN);
            dev.OutputData[1].XOVER.highpass.freq = 80;
            ManageDSP.OUTPUT_XOVER(Out(d, 1), EQ_CMD.HP_FREQ);
            DSPdata.arrDetail[d].Output_Dynamic_RMS[0].threshold = -100;
            ManageDSP.LIMITER_SEND(Out(d, 0), Limiter_Param_Type.THRESHOLD, LimiterType.RMS);
            ManageDSP.OUTPUT_MATRIX(In(d, 1), 3UL, 1, 0, true);
            // The array is sized by the output's FIR tap count; only the first two taps are set,
            // and the check reads tap 1.
            float[] fir = new float[DSPdata.GetFIRtabs(Out(d, 1))]; fir[0] = 0.5f; fir[1] = 0.25f;
            ManageDSP.OUTPUT_FIR_SEND(Out(d, 1), fir);

            Assert.True(Stand.Wait(() => S.In[0].gain == -45), "gain");
            Assert.True(Stand.Wait(() => S.ParamTable.TryGetValue(((byte)DataStruct.ProcID.ID_INPUT, (byte)DataStruct.InputCmd.INPUT_MUTE, 0, 1, 0), out var m) && m.val[2] == (short)kMUTE.MUTE), "mute");
            Assert.True(Stand.Wait(() => S.In[0].pol != 0), "phase");
            Assert.True(Stand.Wait(() => S.Out[1].Delay.ms == 250), "delay");
            Assert.True(Stand.Wait(() => S.Out[0].EQ.eqSection[2].gain == 60), "EQ");
            Assert.True(Stand.Wait(() => S.Out[1].XOVER.highpass.freq == 80), "crossover");
            Assert.True(Stand.Wait(() => S.OutRMS[0].threshold == -100), "limiter");
            // Bit 0 of input 1's SendTO is checked after sending the mask 3.
            Assert.True(Stand.Wait(() => (S.In[1].SendTO & 1UL) != 0), "routing");
            Assert.True(Stand.Wait(() => S.OutFIR[1].fir_coefs[1] == 0.25f), "FIR");
        }

        [Fact]
        public void Channel_CopiedAndPasted()
        {
            int d = Stand.Device();
            // Copy and paste change only the program's copy; SEND_EQ_ALL pushes the pasted EQ to
            // the device, while the delay paste is checked locally.
            DSPdata.arrDevice[d].OutputData[0].EQ.eqSection[4].gain = -30;
            ManageDSP.CopyParam(Out(d, 0), MODULE_TYPE.EQ_PARA);
            ManageDSP.PasteParam(Out(d, 1), MODULE_TYPE.EQ_PARA);
            ManageDSP.SEND_EQ_ALL(Out(d, 1));
            Assert.True(Stand.Wait(() => S.Out[1].EQ.eqSection[4].gain == -30));

            DSPdata.arrDevice[d].OutputData[0].Delay.ms = 1234;
            ManageDSP.CopyParam(Out(d, 0), MODULE_TYPE.DELAY);
            ManageDSP.PasteParam(Out(d, 1), MODULE_TYPE.DELAY);
            Assert.Equal(1234, DSPdata.arrDevice[d].OutputData[1].Delay.ms);
        }

        [Fact]
        public void Levels_ArriveWhileConnected()
        {
            int d = Stand.Device();
            // Either nonzero field shows that level replies are arriving.
            Assert.True(Stand.Wait(() => DSPdata.DeviceAr[d].Response.LevelSpeed > 0 || DSPdata.DeviceAr[d].Response.RESlevel > 0, 3000), "no levels");
            Assert.True(Stand.Wait(() => DSPdata.arrDevice[d].DSPlevel.INPUT_PFLlevel[0] == S.InMeter(0) && DSPdata.arrDevice[d].DSPlevel.OUTPUT_PFLlevel[1] == S.OutMeter(1), 3000));
        }

        [Fact]
        public void Preset_SavedAndRecalled()
        {
            int d = Stand.Device();
            ManageDSP.GAIN_SEND(In(d, 1), -20);
            Assert.True(Stand.Wait(() => S.In[1].gain == -20));
            ConnDSP.SavePreset(new tag_module_header(d, 0), 3);
            Assert.True(Stand.Wait(() => S.Presets.ContainsKey(3)), "not saved");
            ManageDSP.GAIN_SEND(In(d, 1), -70);
            Assert.True(Stand.Wait(() => S.In[1].gain == -70));
            ConnDSP.LoadPreset(new tag_module_header(d, 0), 3);
            Assert.True(Stand.Wait(() => S.CurrentPreset == 3 && S.In[1].gain == -20), "not recalled");
            // The recall reply arms the scene read-back, which the alive tick sends later.
            Assert.True(Stand.Wait(() => DSPdata.DeviceAr[d].SceneLoadState == kSTATE.Loading), "recall reply not taken");
            // Later sends to any device carry the recalled number (ConnDSP.LoadPreset), so go back
            // to the current scene.
            ConnDSP.LoadPreset(new tag_module_header(d, 0), 0);
        }

        [Fact]
        public void SystemMute_PressedTwice_MutesThenUnmutes_PresetLoadKeepsIt()
        {
            int d = Stand.Device();
            // shown reads the mute state the program displays.
            Func<kMUTE> shown = () => DSPdata.arrDevice[d].DSPstatus.sys_mute;
            // Sets a known start state, because the plain SYS_MUTE(d) call below toggles whatever
            // state is current.
            ManageDSP.SYS_MUTE(d, kMUTE.UNMUTE);
            Assert.True(Stand.Wait(() => S.SysMute == kMUTE.UNMUTE && shown() == kMUTE.UNMUTE), "start");

            // The Meter tab's and the tile's button (ManageDSP.SYS_MUTE(dspID)), pressed twice.
            ManageDSP.SYS_MUTE(d);
            Assert.True(Stand.Wait(() => S.SysMute == kMUTE.MUTE && shown() == kMUTE.MUTE), "not muted");
            ManageDSP.SYS_MUTE(d);
            Assert.True(Stand.Wait(() => S.SysMute == kMUTE.UNMUTE && shown() == kMUTE.UNMUTE), "not unmuted");

            // The load reply mutes, then sets back the mute saved by LoadPreset.
            int writes = S.ParamWrites;
            ConnDSP.LoadPreset(new tag_module_header(d, 0), 6);
            // At least two writes: the mute sent by the load reply, then the restored mute.
            Assert.True(Stand.Wait(() => S.ParamWrites >= writes + 2), "load reply not taken");
            // A short pause, so a late write would show up before the final state is asserted.
            Thread.Sleep(100);
            Assert.Equal(kMUTE.UNMUTE, S.SysMute);
            ConnDSP.LoadPreset(new tag_module_header(d, 0), 0);
        }

        /// <summary>
        /// Builds an encoded firmware file: the binary goes into a FirmwareDataSize buffer, the
        /// data is encoded, then the whole struct is encoded; the version "2.1.7" is read back by
        /// the test.
        /// </summary>
        internal static byte[] FirmwareFile(ushort model, byte[] bin)
        {
            tag_Firmware fw = new tag_Firmware();
            fw.ModelType = model; fw.ver = trimStringtoChar("2.1.7", 8); fw.binSize = bin.Length;
            fw.data = new byte[FirmwareDataSize];
            Array.Copy(bin, fw.data, bin.Length);
            fw.data = enCodeFileByte(fw.data);
            return enCodeFileByte(TConvert.StructToBytes(fw));
        }

        [Fact]
        public void Firmware_UpdatedFromFile_WrongModelAndSizeRejected()
        {
            int d = Stand.Device();
            byte[] bin = new byte[1000]; new Random(3).NextBytes(bin);
            // The checks cover a wrong model (99), a raw 500-byte file of the wrong size, then a
            // valid file.
            Assert.Equal(kSTATE.Model_not_match, ConnDSP.InitialFirmware(FirmwareFile(99, bin), d));
            Assert.Equal(kSTATE.File_Size_not_match, ConnDSP.InitialFirmware(new byte[500], d));
            Assert.Equal(kSTATE.Ready, ConnDSP.InitialFirmware(FirmwareFile(Lib.ModelID, bin), d));
            Assert.Equal("2.1.7", ConnDSP.FirmwareUpdateVersion);
            ConnDSP.StartBootMode();
            Assert.True(Stand.Wait(() => S.FwUpdates == 1, 5000), "packets " + S.FwPacketsSeen);
            // Only the first bin.Length bytes are compared, since the image is larger than the
            // binary.
            Assert.Equal(bin, S.FwImage[..bin.Length]);
            // Either state is accepted after the upload.
            Assert.True(Stand.Wait(() => DSPdata.arrDevice[Stand.Index()].dev_Mode == DEV_MODE.REBOOT || DSPdata.arrDevice[Stand.Index()].dev_Mode == DEV_MODE.CONNECTED));
        }

        [Fact]
        public void DeviceNotAnswering_NotFound_AndDisconnected()
        {
            var gone = new UdpDevice(new DeviceState("127.0.0.5", Lib.ModelID, "Gone", null, 2, 2, 7)) { Log = _ => { } };
            gone.Start();
            // Nothing answers at .9; the search is sent before the .5 connection is awaited,
            // giving it time to fail.
            ConnDSP.SearchDevice("127.0.0.9");
            Stand.Device("127.0.0.5");
            Assert.True(Stand.Index("127.0.0.9") < 0);
            gone.Stop();
            Assert.True(Stand.Wait(() => DSPdata.arrDevice[Stand.Index("127.0.0.5")].dev_Mode == DEV_MODE.DIS_CONNETC, 10000));
        }
    }
}
