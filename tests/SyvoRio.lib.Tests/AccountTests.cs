using SyvoRio.lib;
using Xunit;

namespace SyvoRio.lib.Tests
{
    /// <summary>
    /// The sign-in and licence server is not rebuilt: its address is 127.0.0.1, where nothing
    /// answers, so login, unlock codes and the feature licences stay refused.
    /// </summary>
    public class AccountTests
    {
        public AccountTests() { Lib.Init(); }

        [Fact]
        public async Task Login_And_UnlockCode_RefusedWithoutServer_LicencesStayOff()
        {
            Assert.Equal("127.0.0.1", kStruct.servIP);
            Assert.Equal(0, await ConnServer.CheckUserlogin("user", "password"));
            Assert.False(kStruct.OnlineRDY);

            await ConnServer.ActivateUnlockCode("1234", ServResponse.ACTIVATE);
            Assert.False(ConnPC.CheckPCconfig(PGMconfigType.PanelEQ));
            Assert.False(ConnPC.CheckPCconfig(PGMconfigType.DstackEQH));
            Assert.False(ConnPC.CheckPCconfig(PGMconfigType.MULTI_PC));
        }
    }
}
