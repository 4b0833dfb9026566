/*
 * Keeps program settings as strings, loaded once from config.json on first use. A key missing from
 * the file falls back to the defaults table, then to "". The typed getters parse that string with
 * the invariant culture. Each setter updates the dictionary under the lock and then rewrites the
 * whole file. FloodTime, SWlang and the user data come from kStruct.pgmConfig, not from the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace SyvoRio.lib
{
    public enum ConfigKey
    {
        GUI_LAG_ONOFF,
        DSP_EQH_ONOFF,
        Velocity,
        Temperature,
        SoundSpeed,
        EQ_updatetime,
        PLAYBACK_TIMER,
        DeviceCmdSleep,
        UseC6EQ,
        USER_INTERFACE,
        InterfaceMAC,
        /// <summary>
        /// Both names share one value, so they read and write the same setting.
        /// </summary>
        USER_INTERFACE_MAC = InterfaceMAC,
        PanelEQenable,
        EQHUserEnable,
        MultiPCenable,
        EQHAdminEnable,
        FWVersion,
    }

    /// <summary>
    /// Program settings by key, kept in a JSON file in the program folder (kStruct.appPath).
    /// Every SetValue writes the file, so the next run reads what this run set.
    /// </summary>
    public static class ConfigService
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// Null until the first access through Values. Every caller reaches it inside _lock.
        /// </summary>
        private static Dictionary<string, string> values;

        /// <summary>
        /// Defaults are only looked up, never written to the file unless set.
        /// </summary>
        private static readonly Dictionary<ConfigKey, string> defaults = new Dictionary<ConfigKey, string>
        {
            { ConfigKey.GUI_LAG_ONOFF, "0" },
            { ConfigKey.DSP_EQH_ONOFF, "0" },
            { ConfigKey.Velocity, "343.3" },
            { ConfigKey.Temperature, "20" },
            { ConfigKey.SoundSpeed, "343.3" },
            { ConfigKey.EQ_updatetime, "50" },
            { ConfigKey.PLAYBACK_TIMER, "50" },
            { ConfigKey.DeviceCmdSleep, "20" },
            { ConfigKey.UseC6EQ, "0" },
            { ConfigKey.USER_INTERFACE, "0" },
            { ConfigKey.InterfaceMAC, "" },
            { ConfigKey.PanelEQenable, "0" },
            { ConfigKey.EQHUserEnable, "0" },
            { ConfigKey.MultiPCenable, "0" },
            { ConfigKey.EQHAdminEnable, "0" },
            { ConfigKey.FWVersion, "0" },
        };

        private static string ConfigFile { get { return Path.Combine(kStruct.appPath, "config.json"); } }

        public static TimeSpan FloodTime { get { return kStruct.pgmConfig.FloodTime; } }

        public static LangType SWlang { get { return (LangType)(byte)kStruct.pgmConfig.Lang; } }

        /// <summary>
        /// True only when the stored user data was issued for this machine.
        /// </summary>
        public static bool ConfigPass
        {
            get
            {
                string client = GetUserData().client_id;
                // An empty CPUID string gives false, even when client_id is empty too.
                return !string.IsNullOrEmpty(kStruct.CPUID_string) && client == kStruct.CPUID_string;
            }
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                // A missing or unreadable file, or invalid JSON, leaves an empty dictionary, so
                // every key reads its default. A file holding only null also ends up empty through
                // the ?? fallback.
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    try
                    {
                        if (File.Exists(ConfigFile))
                            values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(ConfigFile)) ?? new Dictionary<string, string>();
                    }
                    catch (Exception) { }
                }
                return values;
            }
        }

        public static string GetString(ConfigKey key)
        {
            lock (_lock)
            {
                string val;
                // The value in the file comes first, then the default, then "".
                if (Values.TryGetValue(key.ToString(), out val)) return val;
                if (defaults.TryGetValue(key, out val)) return val;
                return "";
            }
        }

        public static double GetDouble(ConfigKey key)
        {
            double val;
            // A failed parse leaves 0. "343.3" parses, but "343,3" gives 0 because Float does not
            // allow a thousands separator.
            double.TryParse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out val);
            return val;
        }

        public static int GetInt(ConfigKey key)
        {
            // Truncates toward zero, so "50.9" reads as 50.
            return (int)GetDouble(key);
        }

        public static byte GetByte(ConfigKey key)
        {
            return (byte)GetInt(key);
        }

        public static bool GetBool(ConfigKey key)
        {
            string val = GetString(key);
            // Only "1" or "true" in any case count as true. Any other text, including "0" or
            // "yes", is false.
            return val == "1" || val.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public static void SetValue(ConfigKey key, object value)
        {
            lock (_lock)
            {
                // Invariant formatting writes 343.3 as "343.3" on every locale. A bool is stored
                // as "True", which GetBool accepts.
                Values[key.ToString()] = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            }
            // Save takes the lock again on its own, so each SetValue rewrites the full file once.
            Save();
        }

        public static void Save()
        {
            lock (_lock)
            {
                try
                {
                    // Write errors are swallowed; the in-memory values stay set for this run.
                    File.WriteAllText(ConfigFile, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
                }
                catch (Exception) { }
            }
        }

        public static kStruct.tag_UserData GetUserData()
        {
            return kStruct.pgmConfig.UserData;
        }

        public static void UpdateUserData(kStruct.tag_UserData data)
        {
            // Changes only pgmConfig; config.json is not written.
            kStruct.pgmConfig.UserData = data;
        }

        /// <summary>
        /// Stores a sound speed in m/s and the air temperature that gives it (331.3 + 0.6 T).
        /// </summary>
        public static void SaveSoundSpeedByTime(double speed)
        {
            lock (_lock)
            {
                Values[ConfigKey.Velocity.ToString()] = speed.ToString(CultureInfo.InvariantCulture);
                Values[ConfigKey.SoundSpeed.ToString()] = speed.ToString(CultureInfo.InvariantCulture);
                // 343.3 m/s gives (343.3 - 331.3) / 0.6 = 20 °C, matching the defaults.
                Values[ConfigKey.Temperature.ToString()] = ((speed - 331.3) / 0.6).ToString(CultureInfo.InvariantCulture);
            }
            Save();
        }

        /// <summary>
        /// Stores an air temperature in °C and its sound speed, 331.3 * sqrt(1 + T / 273.15).
        /// </summary>
        public static void SaveSoundSpeedByTempPrecise(double temp)
        {
            // 20 °C gives 331.3 * sqrt(1.0732), about 343.2 m/s.
            double speed = 331.3 * Math.Sqrt(1 + temp / 273.15);
            lock (_lock)
            {
                Values[ConfigKey.Velocity.ToString()] = speed.ToString(CultureInfo.InvariantCulture);
                Values[ConfigKey.SoundSpeed.ToString()] = speed.ToString(CultureInfo.InvariantCulture);
                Values[ConfigKey.Temperature.ToString()] = temp.ToString(CultureInfo.InvariantCulture);
            }
            Save();
        }
    }
}
