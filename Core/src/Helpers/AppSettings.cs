using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace LorvoTia.Core.Helpers
{
    /// <summary>
    /// Settings kept in settings.json in the program's data folder, so a value set in one run is
    /// read in the next.
    /// </summary>
    public static class AppSettings
    {
        private static readonly object settingsLock = new object();
        private static Dictionary<string, string> settings;

        /// <summary>
        /// The LorvoTia folder under the user's application data, shared with the log file;
        /// created once, on first use.
        /// </summary>
        public static readonly string DataDirectory = Directory.CreateDirectory(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LorvoTia")).FullName;

        private static readonly string SettingsFile = Path.Combine(DataDirectory, "settings.json");

        public static string PatchID => GetSetting("PatchID", "LorvoTia");

        public static string UpdateURL => GetSetting("UpdateURL", "");

        public static double ScalingFactor => GetDpiForSystem() / 96.0;

        public static string GetSetting(string key, string defaultValue)
        {
            lock (settingsLock)
            {
                return Load().TryGetValue(key, out string value) ? value : defaultValue;
            }
        }

        public static void SetSetting(string key, string value)
        {
            lock (settingsLock)
            {
                Load()[key] = value;
                File.WriteAllText(SettingsFile, JsonSerializer.Serialize(settings));
            }
        }

        private static Dictionary<string, string> Load()
        {
            if (settings == null)
            {
                settings = new Dictionary<string, string>();
                try
                {
                    if (File.Exists(SettingsFile))
                        settings = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(SettingsFile)) ?? settings;
                }
                catch (JsonException)
                {
                    // a damaged file starts over with the defaults
                }
            }
            return settings;
        }

        [DllImport("user32.dll")]
        private static extern uint GetDpiForSystem();
    }
}
