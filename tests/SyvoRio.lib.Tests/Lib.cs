using System.Runtime.InteropServices;
using DeviceStandIn;
using SyvoRio.lib;
using static SyvoRio.lib.kStruct;

// The library keeps its state in statics, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SyvoRio.lib.Tests
{
    /// <summary>
    /// The library started once, as MainWindow starts it: kStruct.StartDLLlib, ConnPC.InitialPCdata,
    /// kStruct.StartUIsuccess. Before that, only what is not the program's own is put in place: the
    /// application data folder is a temp folder; the user's interface setting names the loopback
    /// adapter, so the device search stays inside 127.0.0.0/8; and the model list and serial table
    /// that the absent server would give lie in that folder as its last answer saved them
    /// (DSPmodel.dat, DSPserial.dat), for the start to load.
    /// </summary>
    public static class Lib
    {
        public const byte ModelID = 1;
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "syvorio-tests");
        /// <summary>Addresses of the stand-ins the serial table lists; 127.0.0.100 is left out.</summary>
        public static readonly string[] Listed = { "127.0.0.2", "127.0.0.200", "127.0.0.5", "127.0.0.10", "127.0.0.11", "127.0.0.12" };
        /// <summary>How many new devices the screen has taken (see Screen).</summary>
        public static int TilesMade;

        static Lib()
        {
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);
            ConfigService.SetValue(ConfigKey.InterfaceMAC, DefaultMAC);
            WriteServerFiles();

            StartDLLlib(SoftwareType.DSPICO);
            ConnPC.InitialPCdata();
            kStruct.StartUIsuccess();
            new Thread(Screen) { IsBackground = true }.Start();
        }

        public static void Init() { }

        public static string TempFile(string name) => Path.Combine(Dir, name);

        /// <summary>
        /// The screen's part of a search, which WPF cannot run here: MainWindow's response timer
        /// takes Ctr_Responce.DEVICE_CREATED (UpdateCTR_Res → UpdateDevice), and once the device's
        /// tile is made UpdateDeviceList sets ConnDSP.CreateDeviceModule again.
        /// </summary>
        static void Screen()
        {
            while (true)
            {
                if (ConnDSP.CtrRES == Ctr_Responce.DEVICE_CREATED)
                {
                    ConnDSP.CtrRES = Ctr_Responce.NONE;
                    TilesMade++;
                    ConnDSP.CreateDeviceModule = true;
                }
                Thread.Sleep(1);
            }
        }

        static void WriteServerFiles()
        {
            Device_Model[] models = new Device_Model[6];
            for (int i = 0; i < models.Length; i++) models[i] = new Device_Model { ID = (ushort)i, ModelName = "", ProductName = "" };
            ref Device_Model m = ref models[ModelID];
            m.ModelName = "T22"; m.ProductName = "Test 2x2"; m.ModelStatus = 1; m.PresetNum = 7;
            m.Input_DSP = 2; m.Output_DSP = 2; m.Input_EQ = 1; m.Input_EQH = 3; m.Output_EQ = 8; m.Output_FIR = DataStruct.FIR_TAPS;
            File.WriteAllBytes(Path.Combine(appPath, ConsData[9]), Table(models));

            tag_DSP_SN[] serials = new tag_DSP_SN[Listed.Length];
            for (int i = 0; i < Listed.Length; i++)
            {
                var s = new DeviceState(Listed[i], ModelID, null, null, 2, 2, 7);
                serials[i] = new tag_DSP_SN { ID = i + 1, dsp_MAC = trimBytetoString(s.MAC), dsp_SN = s.Serial, dsp_Model = ModelID };
            }
            File.WriteAllBytes(Path.Combine(appPath, ConsData[8]), TConvert.DataCompress(Table(serials)));
        }

        /// <summary>A tag_DSP_db header and the entries, the layout of the server's saved tables.</summary>
        static byte[] Table<T>(T[] rows)
        {
            var ms = new MemoryStream();
            ms.Write(TConvert.StructToBytes(new tag_DSP_db { ver = ModelVersion, dsp_count = rows.Length }));
            foreach (T r in rows) ms.Write(TConvert.StructToBytes(r));
            return ms.ToArray();
        }
    }
}
