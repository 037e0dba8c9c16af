using System;
using System.Collections.Generic;
using System.IO;

namespace BrowserCleaner
{
    /// <summary>
    /// The cache folders of Chrome, Edge and Firefox under the local application data.
    /// </summary>
    public static class BrowserCaches
    {
        public static List<string> Folders()
        {
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Chrome and Edge are listed whether or not they exist, and only their Default
            // profile.
            var folders = new List<string>()
            {
                Path.Combine(local, "Google", "Chrome", "User Data", "Default", "Cache"),
                Path.Combine(local, "Microsoft", "Edge", "User Data", "Default", "Cache")
            };
            string firefoxProfiles = Path.Combine(local, "Mozilla", "Firefox", "Profiles");
            // GetDirectories throws on a missing folder; each profile gets a cache2 path whether
            // or not it exists.
            if (Directory.Exists(firefoxProfiles))
            {
                foreach (string profile in Directory.GetDirectories(firefoxProfiles))
                    folders.Add(Path.Combine(profile, "cache2"));
            }
            return folders;
        }
    }
}
