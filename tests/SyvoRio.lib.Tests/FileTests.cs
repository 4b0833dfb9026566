using System.Runtime.InteropServices;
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
            // The channel file is the channel's data compressed, as a .dco file holds it.
            File.WriteAllBytes(file, TConvert.DataCompress(DSPdata.getChannelData(hdr)));

            ManageDSP.OUTPUT_GAIN(hdr, 0);
            // The device's echo of 0 must not land after the load.
            Assert.True(Stand.Wait(() => Stand.S.Out[1].Gain == 0));
            // Extra pause so any late echo is already applied before the load, not after it.
            Thread.Sleep(200);
            byte[] data = TConvert.DataDeCompress(File.ReadAllBytes(file));
            Assert.Equal(kSTATE.Success, DSPdata.setChannelData(hdr, data));
            Assert.Equal(-15, DSPdata.arrDevice[d].OutputData[1].Gain);

            ManageDSP.OUTPUT_GAIN(hdr, 3);
            // Only the first 100 bytes are passed; the load fails and the gain set just before
            // stays 3.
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
            // The header names the device; the device file comes from getDeviceData, compressed.
            File.WriteAllBytes(file, TConvert.DataCompress(DSPdata.getDeviceData(hdr, 0)));

            ManageDSP.GAIN_SEND(in1, 0);
            // The compressed file bytes go to setDeviceData as read, unlike the channel load,
            // which decompresses first.
            Assert.Equal(kSTATE.Success, await DSPdata.setDeviceData(hdr, File.ReadAllBytes(file)));
            Assert.Equal(-12, DSPdata.arrDevice[d].InputData[1].gain);

            // A channel file is not a device file; a file under 20 bytes is not read at all.
            ManageDSP.GAIN_SEND(in1, 4);
            Assert.Equal(kSTATE.Fail, await DSPdata.setDeviceData(hdr, DSPdata.getChannelData(in1)));
            Assert.Equal(kSTATE.Fail, await DSPdata.setDeviceData(hdr, new byte[10]));
            Assert.Equal(4, DSPdata.arrDevice[d].InputData[1].gain);
        }

        [Fact]
        public async Task DeviceFile_FromOneStandIn_LoadedOntoAnother_GainAndDelayArrive()
        {
            int a = Stand.Device(), b = Stand.Device(Stand.S2.IP);
            ManageDSP.GAIN_SEND(new tag_module_header(a, 1, 0, IOside.INPUT), -120);
            ManageDSP.OUTPUT_DELAY(a, 0, 0, 480);
            Assert.True(Stand.Wait(() => Stand.S.In[1].gain == -120 && Stand.S.Out[0].Delay.ms == 480));
            byte[] file = TConvert.DataCompress(DSPdata.getDeviceData(new tag_module_header(a, 0, 0, IOside.INPUT), 0));

            ManageDSP.OUTPUT_DELAY(b, 0, 0, 0);
            Assert.True(Stand.Wait(() => Stand.S2.Out[0].Delay.ms == 0));
            Assert.Equal(kSTATE.Success, await DSPdata.setDeviceData(new tag_module_header(b, 0, 0, IOside.INPUT), file));
            Assert.True(Stand.Wait(() => Stand.S2.In[1].gain == -120), "gain");
            // Each whole channel lands on its own channel, so output 1 does not overwrite output 0.
            Assert.True(Stand.Wait(() => Stand.S2.Out[0].Delay.ms == 480), "delay " + Stand.S2.Out[0].Delay.ms);
        }

        [Fact]
        public async Task ChannelFileOfAnotherModel_AndDeviceFileCutShort_Refused()
        {
            int a = Stand.Device(), b = Stand.Device(Stand.S2.IP);
            tag_module_header outB = new tag_module_header(b, 1, 0, IOside.OUTPUT);
            ManageDSP.OUTPUT_DELAY(a, 0, 0, 300);
            // Channel file of output 0 on device a, holding the 300 ms delay.
            byte[] chFile = TConvert.ConvertCHdataFile(new tag_module_header(a, 0, 0, IOside.OUTPUT));
            // Output 1 on device b is set to 7 as the value a refused load must leave alone.
            ManageDSP.OUTPUT_DELAY(b, 1, 0, 7);
            Assert.True(Stand.Wait(() => Stand.S2.Out[1].Delay.ms == 7));

            // The same channel file with another model in its model field (1: model does not match).
            byte[] other = (byte[])chFile.Clone();
            // Marshal.OffsetOf finds the ModelID byte in tag_ChData_File; it is overwritten with
            // 2, one past the test model 1.
            other[Marshal.OffsetOf<tag_ChData_File>("ModelID").ToInt32()] = Lib.ModelID + 1;
            Assert.Equal(1, TConvert.ConvertFileCHdata(outB, other));
            // A device file cut short after 1000 bytes. Neither one sends anything.
            byte[] dev = DSPdata.getDeviceData(new tag_module_header(a, 0, 0, IOside.INPUT), 0);
            Assert.Equal(kSTATE.Fail, await DSPdata.setDeviceData(new tag_module_header(b, 0, 0, IOside.INPUT), dev[..1000]));
            Thread.Sleep(200);
            Assert.Equal(7, Stand.S2.Out[1].Delay.ms);

            // The unaltered file returns 0 and lands on b's output 1, although it was saved from
            // a's output 0.
            Assert.Equal(0, TConvert.ConvertFileCHdata(outB, chFile));
            Assert.True(Stand.Wait(() => Stand.S2.Out[1].Delay.ms == 300), "delay " + Stand.S2.Out[1].Delay.ms);
        }

        [Fact]
        public void GroupFile_SavedAndLoaded_BrokenFileRejected()
        {
            int gid = ManageGroup.AddNewGroup("Stage", "left", "PA", Lib.ModelID);
            // Device 0 with the group's id in the header sets input 1 gain on the group.
            ManageDSP.GAIN_SEND(new tag_module_header(0, 1, gid, IOside.INPUT), -9);
            string file = Lib.TempFile("groups.pgm");
            File.WriteAllBytes(file, ManageGroup.SaveGroupData());
            // The file holds the active groups packed from slot 1; "Stage" is the last of them.
            int count = 1 + Enumerable.Range(1, ManageGroup.groupCount - 1).Count(n => ManageGroup.arrGroupDevice[n].Status == GROUP_STATUS.ACTIVE);
            // Slot 0 counts in count, so the last packed group sits at count - 1. For example,
            // with groupCount 6 and slots 1, 2 and 5 active, count is 4 and Stage loads into slot
            // 3.
            int loaded = count - 1;

            // The extra group and the zeroed gain must both be undone by the load: groupCount
            // returns to count and gain to -9.
            ManageGroup.AddNewGroup("Extra", "", "", Lib.ModelID);
            ManageGroup.arrGroupDevice[gid].InputData[1].gain = 0;
            Assert.True(ManageGroup.LoadGroupData(File.ReadAllBytes(file)));
            Assert.Equal(count, ManageGroup.groupCount);
            Assert.Equal("Stage", ManageGroup.arrGroupDevice[loaded].Name);
            Assert.Equal(-9, ManageGroup.arrGroupDevice[loaded].InputData[1].gain);

            // Only the first 200 bytes; the load returns false and the loaded groups stay as they
            // are.
            byte[] cut = File.ReadAllBytes(file)[..200];
            Assert.False(ManageGroup.LoadGroupData(cut));
            Assert.Equal(count, ManageGroup.groupCount);
            Assert.Equal("Stage", ManageGroup.arrGroupDevice[loaded].Name);
        }
    }
}
