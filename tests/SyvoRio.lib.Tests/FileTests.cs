using SyvoRio.lib;
using Xunit;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib.Tests
{
    /// <summary>Save and load of channel, device and group files, as MainWindow does them.</summary>
    public class FileTests
    {
        public FileTests() { Stand.Init(); }

        [Fact]
        public void ChannelFile_SavedAndLoaded_ShortFileRejected()
        {
            int d = Stand.Device();
            tag_module_header hdr = new tag_module_header(d, 1, 0, IOside.OUTPUT);
            ManageDSP.OUTPUT_GAIN(hdr, -15);
            string file = Lib.TempFile("ch.dco");
            File.WriteAllBytes(file, TConvert.DataCompress(DSPdata.getChannelData(hdr)));

            ManageDSP.OUTPUT_GAIN(hdr, 0);
            byte[] data = TConvert.DataDeCompress(File.ReadAllBytes(file));
            Assert.Equal(kSTATE.Success, DSPdata.setChannelData(hdr, data));
            Assert.Equal(-15, DSPdata.arrDevice[d].OutputData[1].Gain);

            ManageDSP.OUTPUT_GAIN(hdr, 3);
            Assert.Equal(kSTATE.Fail, DSPdata.setChannelData(hdr, data[..100]));
            Assert.Equal(3, DSPdata.arrDevice[d].OutputData[1].Gain);
        }

        [Fact]
        public async Task DeviceFile_SavedAndLoaded_OtherFileTypeRejected()
        {
            int d = Stand.Device();
            tag_module_header hdr = new tag_module_header(d, 0, 0, IOside.INPUT);
            tag_module_header in1 = new tag_module_header(d, 1, 0, IOside.INPUT);
            ManageDSP.GAIN_SEND(in1, -12);
            string file = Lib.TempFile("dev.dsp");
            File.WriteAllBytes(file, TConvert.DataCompress(DSPdata.getDeviceData(hdr, 0)));

            ManageDSP.GAIN_SEND(in1, 0);
            Assert.Equal(kSTATE.Success, await DSPdata.setDeviceData(hdr, File.ReadAllBytes(file)));
            Assert.Equal(-12, DSPdata.arrDevice[d].InputData[1].gain);

            // A channel file is not a device file; a file under 20 bytes is not read at all.
            ManageDSP.GAIN_SEND(in1, 4);
            Assert.Equal(kSTATE.Fail, await DSPdata.setDeviceData(hdr, DSPdata.getChannelData(in1)));
            Assert.Equal(kSTATE.Fail, await DSPdata.setDeviceData(hdr, new byte[10]));
            Assert.Equal(4, DSPdata.arrDevice[d].InputData[1].gain);
        }

        [Fact]
        public void GroupFile_SavedAndLoaded_BrokenFileRejected()
        {
            int gid = ManageGroup.AddNewGroup("Stage", "left", "PA", Lib.ModelID);
            ManageDSP.GAIN_SEND(new tag_module_header(0, 1, gid, IOside.INPUT), -9);
            string file = Lib.TempFile("groups.pgm");
            File.WriteAllBytes(file, ManageGroup.SaveGroupData());
            int count = ManageGroup.groupCount;

            ManageGroup.AddNewGroup("Extra", "", "", Lib.ModelID);
            ManageGroup.arrGroupDevice[gid].InputData[1].gain = 0;
            Assert.True(ManageGroup.LoadGroupData(File.ReadAllBytes(file)));
            Assert.Equal(count, ManageGroup.groupCount);
            Assert.Equal("Stage", ManageGroup.arrGroupDevice[gid].Name);
            Assert.Equal(-9, ManageGroup.arrGroupDevice[gid].InputData[1].gain);

            byte[] cut = File.ReadAllBytes(file)[..200];
            Assert.False(ManageGroup.LoadGroupData(cut));
            Assert.Equal(count, ManageGroup.groupCount);
            Assert.Equal("Stage", ManageGroup.arrGroupDevice[gid].Name);
        }
    }
}
