/*
 * Checks that ConfigService values written in one run are read back in the next, and that an
 * unparsable config.json gives the defaults. NextRun clears ConfigService's private static
 * "values" field by reflection, so the next Get reads the file again as a fresh start would.
 */
using System.Reflection;
using SyvoRio.lib;
using Xunit;

namespace SyvoRio.lib.Tests
{
    /// <summary>What one run saves through ConfigService, the next run reads.</summary>
    public class ConfigTests
    {
        /// <summary>
        /// Lib.Init runs Lib's static constructor once, which makes the temp folder and points the
        /// configuration there.
        /// </summary>
        public ConfigTests() { Lib.Init(); }

        // A new run starts with nothing read yet.
        private static void NextRun() =>
            typeof(ConfigService).GetField("values", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        [Fact]
        public void Setting_SavedAndReadNextRun_BrokenFileGivesDefaults()
        {
            string file = Path.Combine(kStruct.appPath, "config.json");
            // The file must sit under Lib.Dir, so these writes land in the test folder.
            Assert.StartsWith(Lib.Dir, file);

            ConfigService.SetValue(ConfigKey.Temperature, 25.5);
            ConfigService.SetValue(ConfigKey.InterfaceMAC, "02:00:00:00:00:09");
            NextRun();
            Assert.Equal(25.5, ConfigService.GetDouble(ConfigKey.Temperature));
            Assert.Equal("02:00:00:00:00:09", ConfigService.GetString(ConfigKey.InterfaceMAC));

            File.WriteAllText(file, "{ not json");
            NextRun();
            // With the file unreadable, both getters fall back to their defaults.
            Assert.Equal(20, ConfigService.GetDouble(ConfigKey.Temperature));
            Assert.Equal("", ConfigService.GetString(ConfigKey.InterfaceMAC));
        }
    }
}
