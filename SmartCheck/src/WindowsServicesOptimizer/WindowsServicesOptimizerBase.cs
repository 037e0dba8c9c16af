using System.Collections.Generic;
using Microsoft.Win32;
using SmartCheck;

namespace WindowsServicesOptimizer
{
    /// <summary>
    /// Of a few rarely needed services, those that start automatically; the fix sets them to
    /// start manually.
    /// </summary>
    public class WindowsServicesOptimizerBase : IssueCheckBase
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";
        /// <summary>
        /// These are values of a service key's Start DWORD: 2 starts the service automatically, 3
        /// on demand.
        /// </summary>
        private const int StartAutomatic = 2;
        private const int StartManual = 3;

        private static readonly string[] Services = { "Fax", "RemoteRegistry", "RetailDemo", "MapsBroker", "WMPNetworkSvc" };

        public WindowsServicesOptimizerBase()
            : base("WindowsServicesOptimizer", SmartCheck.Properties.Resources.WindowsServicesOptimizerDisplayName, SmartCheck.Properties.Resources.WindowsServicesOptimizerDescription)
        {
        }

        /// <summary>
        /// Each service by its name.
        /// </summary>
        protected override List<string> Find()
        {
            var found = new List<string>();
            foreach (string service in Services)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey + "\\" + service))
                {
                    // A missing service key, or a Start value that is not an int, leaves the
                    // service out, so only installed services are reported.
                    if (key?.GetValue("Start") is int start && start == StartAutomatic)
                        found.Add(service);
                }
            }
            return found;
        }

        protected override int Fix(List<string> found)
        {
            int changed = 0;
            // Names come straight from found, without a check against Services. A service whose
            // key is gone by now is skipped and not counted.
            foreach (string service in found)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ServicesKey + "\\" + service, true))
                {
                    if (key == null)
                        continue;
                    key.SetValue("Start", StartManual, RegistryValueKind.DWord);
                    changed++;
                }
            }
            return changed;
        }
    }
}
