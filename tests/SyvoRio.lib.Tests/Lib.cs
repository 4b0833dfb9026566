using SyvoRio.lib;

// The library keeps its state in statics, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SyvoRio.lib.Tests
{
    /// <summary>
    /// Start-up as the program does it (DSPdata.InitializeData), without the network: the
    /// application data folder points at a temp folder, the model list (normally from the
    /// server or DSPmodel.dat) holds one small test model, and one device is found the way a
    /// search reply adds it. No device answers, so the reply wait is kept short.
    /// </summary>
    public static class Lib
    {
        public const byte ModelID = 1;
        public const string MAC = "02:00:00:00:00:01";
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "syvorio-tests");

        static Lib()
        {
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);
            kStruct.DataWaitTime = 2;
            DSPdata.InitializeData();
            kStruct.Device_Model m = new kStruct.Device_Model();
            m.ID = ModelID; m.ModelName = "T22"; m.ProductName = "Test 2x2";
            m.Input_DSP = 2; m.Output_DSP = 2; m.Input_EQ = 1; m.Output_EQ = 1;
            kStruct.DeviceModelLIB = new kStruct.Device_Model[] { new kStruct.Device_Model(), m };
            kStruct.ModelLIBcount = 2;
            Device();
        }

        public static void Init() { }

        /// <summary>
        /// The test device. It has no address, so nothing in the background writes to it; a device
        /// search (DeviceTests) clears the list, and then it is added again as a search reply adds it.
        /// </summary>
        public static int Device()
        {
            int d = DSPdata.SearchIDFromMAC(MAC);
            return d >= 0 ? d : DSPreciver.DrawDeviceList(new DataStruct.tag_dev(ModelID), MAC, "", false);
        }

        public static string TempFile(string name) => Path.Combine(Dir, name);
    }
}
