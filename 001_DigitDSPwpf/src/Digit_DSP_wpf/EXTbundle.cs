using System;
using System.IO;
using System.Text.Json;
using SyvoRio.lib;

namespace Digit_DSP_wpf
{
    /// <summary>
    /// Loads and saves kStruct.pgmConfig as JSON in the program folder under the application data
    /// folder.
    /// </summary>
    public class EXTbundle
    {
        private static string ConfigFile { get { return Path.Combine(kStruct.appPath, "pgmConfig.json"); } }

        // pgmConfig.UserData is a struct with fields, so fields are included.
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        /// <summary>
        /// A missing or unreadable file leaves the defaults in place.
        /// </summary>
        public void LoadConfig()
        {
            try
            {
                if (File.Exists(ConfigFile))
                {
                    kStruct.ProgramConfig cfg = JsonSerializer.Deserialize<kStruct.ProgramConfig>(File.ReadAllText(ConfigFile), jsonOptions);
                    if (cfg != null)
                        kStruct.pgmConfig = cfg;
                }
            }
            catch (Exception) { }
            // Until the Setting tab chooses an adapter, the one set in config.json is kept.
            if (string.IsNullOrEmpty(kStruct.pgmConfig.InterfaceMAC))
                kStruct.pgmConfig.InterfaceMAC = ConfigService.GetString(ConfigKey.InterfaceMAC);
        }

        public void SaveConfig()
        {
            try
            {
                File.WriteAllText(ConfigFile, JsonSerializer.Serialize(kStruct.pgmConfig, jsonOptions));
            }
            catch (Exception) { }
            // ManageNetwork reads the chosen adapter from ConfigService at the next start.
            ConfigService.SetValue(ConfigKey.InterfaceMAC, kStruct.pgmConfig.InterfaceMAC);
        }
    }
}
