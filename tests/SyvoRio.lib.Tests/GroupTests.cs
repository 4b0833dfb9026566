using System.Reflection;
using DeviceStandIn;
using SyvoRio.lib;
using Xunit;
using static SyvoRio.lib.kStruct;

namespace SyvoRio.lib.Tests
{
    /// <summary>Groups of both stand-ins, as the Group tab makes them, a deleted group, and the OTA firmware bar.</summary>
    public class GroupTests
    {
        static readonly DeviceState S = Stand.S, S2 = Stand.S2;

        public GroupTests() { Stand.Init(); }

        [Fact]
        public void GroupMute_ReachesBothMembers_MemberTakenOutRefreshesGroups()
        {
            int d1 = Stand.Device(), d2 = Stand.Device(S2.IP);
            string mac1 = DSPdata.arrDevice[d1].devMACstring, mac2 = DSPdata.arrDevice[d2].devMACstring;
            int gid = ManageGroup.AddNewGroup("Both", "", "", Lib.ModelID);
            // As a tile's group box with no data transfer: membership only.
            ManageGroup.editDeviceGroupSelect(mac1, gid, Transfer_TYPE.OFF);
            ManageGroup.editDeviceGroupSelect(mac2, gid, Transfer_TYPE.OFF);

            // The group row's mute button; the row shows Parameter.sys_mute.
            ManageDSP.SYS_MUTE_GROUP(gid);
            Assert.Equal(kMUTE.MUTE, ManageGroup.arrGroupDevice[gid].Parameter.sys_mute);
            Assert.True(Stand.Wait(() => S.SysMute == kMUTE.MUTE && S2.SysMute == kMUTE.MUTE), "mute");
            ManageDSP.SYS_MUTE_GROUP(gid);
            Assert.True(Stand.Wait(() => S.SysMute == kMUTE.UNMUTE && S2.SysMute == kMUTE.UNMUTE), "unmute");

            // frmGroupManage's DEL: the screen's response timer refreshes the groups on U_GROUP.
            ConnDSP.frmRes = Frm_Responce.NONE;
            ManageGroup.editDeviceGroupSelect(mac2, 0, Transfer_TYPE.OnlineToMember);
            Assert.Equal(Frm_Responce.U_GROUP, ConnDSP.frmRes);
            ManageGroup.editDeviceGroupSelect(mac1, 0, Transfer_TYPE.OFF);
        }

        [Fact]
        public void GroupDeleted_OthersRemain_NextGroupTakesNewSlot()
        {
            int g1 = ManageGroup.AddNewGroup("A", "", "", Lib.ModelID);
            int g2 = ManageGroup.AddNewGroup("B", "", "", Lib.ModelID);
            int g3 = ManageGroup.AddNewGroup("C", "", "", Lib.ModelID);
            // frmGroupManage's Delete on the first of them.
            DSPdata.GroupAr[g1].DeleteGroup();
            Assert.Equal(GROUP_STATUS.DELETED, ManageGroup.arrGroupDevice[g1].Status);
            // The group rows show the groups below groupCount that are not deleted.
            Assert.True(g3 < ManageGroup.groupCount);
            Assert.Equal(GROUP_STATUS.ACTIVE, ManageGroup.arrGroupDevice[g2].Status);
            int g4 = ManageGroup.AddNewGroup("D", "", "", Lib.ModelID);
            Assert.Equal(g3 + 1, g4);
            Assert.Equal("C", ManageGroup.arrGroupDevice[g3].Name);
        }

        [Fact]
        public void GroupPack_ReadBack_AllRecordsAndMembers()
        {
            int g1 = ManageGroup.AddNewGroup("PackA", "", "", Lib.ModelID);
            int g2 = ManageGroup.AddNewGroup("PackB", "", "", Lib.ModelID);
            ManageGroup.arrGroupDevice[g2].MemberData[0].MACstring = "11:22:33:44:55:66";
            byte[] pack = ManageGroup.GroupDataPack();
            int count = ManageGroup.groupCount;

            ManageGroup.arrGroupDevice[g2].MemberData[0].MACstring = DefaultMAC;
            // Every packed group is read back in place (same name and model), none added.
            ManageGroup.LoadGroupData(pack);   // MainWindow.LoadGroupDataFile
            Assert.Equal(count, ManageGroup.groupCount);
            Assert.Equal("11:22:33:44:55:66", ManageGroup.arrGroupDevice[g2].MemberData[0].MACstring);
        }

        [Fact]
        public void FirmwareOTA_BarFollowsUpload_HandlerAddedOnce()
        {
            int d = Stand.Device();
            byte[] bin = new byte[16 * 1024]; new Random(5).NextBytes(bin);
            Assert.Equal(kSTATE.Ready, ConnDSP.InitialFirmware(DeviceTests.FirmwareFile(Lib.ModelID, bin), d));

            // The bar as seen while blocks are still going out.
            double shown = 0;
            updater.StatusData look = (detail, st, done) => { if (st == (byte)updater.Status.SENDING && done < 100) shown = Math.Max(shown, ProcBar.Value); };
            updater.evnStatusData += look;
            try
            {
                for (int run = 1; run <= 2; run++)
                {
                    int n = S.OtaUpdates;
                    ProcBar.Start();
                    ConnDSP.UpdateFirmwareOTA();
                    Assert.True(Stand.Wait(() => S.OtaUpdates == n + 1 && !ConnDSP.FirmwareUpdate, 10000), "update " + run);
                }
            }
            finally { updater.evnStatusData -= look; }
            Assert.True(shown > 0, "bar stayed at 0");
            Assert.Equal(bin.Length, S.OtaBytes);

            var handlers = ((Delegate)typeof(updater).GetField("evnStatusData", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).GetInvocationList();
            Assert.Single(handlers, h => h.Method.Name == "OTAresComplete");
        }
    }
}
