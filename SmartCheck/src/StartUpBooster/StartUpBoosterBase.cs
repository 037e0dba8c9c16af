using System.Collections.Generic;
using Microsoft.Win32;
using SmartCheck;

namespace StartUpBooster
{
    /// <summary>
    /// The start-up entries of the current user and of the machine whose program file no longer
    /// exists; the fix deletes those entries.
    /// </summary>
    public class StartUpBoosterBase : IssueCheckBase
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        private static readonly RegistryKey[] Roots = { Registry.CurrentUser, Registry.LocalMachine };

        public StartUpBoosterBase()
            : base("StartUpBooster", SmartCheck.Properties.Resources.StartUpBoosterDisplayName, SmartCheck.Properties.Resources.StartUpBoosterDescription)
        {
        }

        /// <summary>
        /// Each entry as its key's full name and value name, such as HKEY_CURRENT_USER\...\Run\Name.
        /// </summary>
        protected override List<string> Find()
        {
            var found = new List<string>();
            foreach (RegistryKey root in Roots)
            {
                using (RegistryKey key = root.OpenSubKey(RunKey))
                {
                    if (key == null)
                        continue;
                    foreach (string valueName in key.GetValueNames())
                    {
                        // Only string values are checked; a value of any other kind reaches
                        // ProgramIsMissing as null.
                        if (ProgramIsMissing(key.GetValue(valueName) as string))
                            found.Add(key.Name + "\\" + valueName);
                    }
                }
            }
            return found;
        }

        protected override int Fix(List<string> found)
        {
            int deleted = 0;
            foreach (RegistryKey root in Roots)
            {
                using (RegistryKey key = root.OpenSubKey(RunKey, true))
                {
                    if (key == null)
                        continue;
                    foreach (string valueName in key.GetValueNames())
                    {
                        // This is the same key.Name + "\\" + valueName form that Find produced.
                        // Values not in found stay untouched.
                        if (found.Contains(key.Name + "\\" + valueName))
                        {
                            // The names were read into an array before the loop, so deleting here
                            // does not disturb the iteration. With false, a value already gone
                            // throws nothing.
                            key.DeleteValue(valueName, false);
                            deleted++;
                        }
                    }
                }
            }
            return deleted;
        }
    }
}
