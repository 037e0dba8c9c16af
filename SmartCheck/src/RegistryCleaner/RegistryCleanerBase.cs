using System.Collections.Generic;
using Microsoft.Win32;
using SmartCheck;

namespace RegistryCleaner
{
    /// <summary>
    /// The application paths of the current user and of the machine whose program file no longer
    /// exists; the fix deletes those keys.
    /// </summary>
    public class RegistryCleanerBase : IssueCheckBase
    {
        private const string AppPathsKey = @"Software\Microsoft\Windows\CurrentVersion\App Paths";

        /// <summary>
        /// Entries from both roots end up in one list and are told apart by their full key name.
        /// </summary>
        private static readonly RegistryKey[] Roots = { Registry.CurrentUser, Registry.LocalMachine };

        public RegistryCleanerBase()
            : base("RegistryCleaner", SmartCheck.Properties.Resources.RegistryCleanerDisplayName, SmartCheck.Properties.Resources.RegistryCleanerDescription)
        {
        }

        /// <summary>
        /// Each entry as its key's full name.
        /// </summary>
        protected override List<string> Find()
        {
            var found = new List<string>();
            foreach (RegistryKey root in Roots)
            {
                using (RegistryKey appPaths = root.OpenSubKey(AppPathsKey))
                {
                    if (appPaths == null)
                        continue;
                    foreach (string name in appPaths.GetSubKeyNames())
                    {
                        using (RegistryKey entry = appPaths.OpenSubKey(name))
                        {
                            // The entry's default value is taken as the program path. A missing or
                            // non-string value reaches ProgramIsMissing as null.
                            if (entry != null && ProgramIsMissing(entry.GetValue("") as string))
                                found.Add(entry.Name);
                        }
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
                using (RegistryKey appPaths = root.OpenSubKey(AppPathsKey, true))
                {
                    if (appPaths == null)
                        continue;
                    foreach (string name in appPaths.GetSubKeyNames())
                    {
                        // This rebuilds the entry.Name that Find stored, such as
                        // HKEY_CURRENT_USER\...\App Paths\Name. An entry added after Find is left
                        // alone.
                        if (found.Contains(appPaths.Name + "\\" + name))
                        {
                            // With false, a subkey already gone throws nothing, but it is still
                            // counted.
                            appPaths.DeleteSubKeyTree(name, false);
                            deleted++;
                        }
                    }
                }
            }
            return deleted;
        }
    }
}
