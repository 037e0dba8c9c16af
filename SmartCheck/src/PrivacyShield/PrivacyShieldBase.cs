using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using PrivacyShield.Common;
using SmartCheck;

namespace PrivacyShield
{
    /// <summary>
    /// The privacy settings of the current user that are not at their private value; the fix
    /// writes it.
    /// </summary>
    public class PrivacyShieldBase : IssueCheckBase
    {
        /// <summary>
        /// All three values live under the current user, and each one's private value is zero.
        /// </summary>
        private static readonly PrivacySetting[] Settings =
        {
            new PrivacySetting(@"Software\Microsoft\Windows\CurrentVersion\AdvertisingInfo", "Enabled", 0),
            new PrivacySetting(@"Software\Microsoft\Windows\CurrentVersion\Privacy", "TailoredExperiencesWithDiagnosticDataEnabled", 0),
            new PrivacySetting(@"Software\Microsoft\Siuf\Rules", "NumberOfSIUFInPeriod", 0)
        };

        public PrivacyShieldBase()
            : base("PrivacyShield", SmartCheck.Properties.Resources.PrivacyShieldDisplayName, SmartCheck.Properties.Resources.PrivacyShieldDescription)
        {
        }

        /// <summary>
        /// Each setting as its key and value name; a missing value is not private.
        /// </summary>
        protected override List<string> Find()
        {
            var found = new List<string>();
            foreach (PrivacySetting setting in Settings)
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(setting.Key))
                {
                    // A missing key, a missing value or a value that is not a DWORD counts as not
                    // private, so the fix writes it.
                    if (!(key?.GetValue(setting.ValueName) is int value && value == setting.PrivateValue))
                        found.Add(Describe(setting));
                }
            }
            return found;
        }

        protected override int Fix(List<string> found)
        {
            int written = 0;
            // Only settings whose description appears in found are written. A found string that
            // matches no setting is ignored.
            foreach (PrivacySetting setting in Settings.Where(s => found.Contains(Describe(s))))
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(setting.Key))
                {
                    key.SetValue(setting.ValueName, setting.PrivateValue, RegistryValueKind.DWord);
                    written++;
                }
            }
            return written;
        }

        private static string Describe(PrivacySetting setting)
        {
            // Find reports this string and Fix matches on it, so both must build it the same way.
            return setting.Key + "\\" + setting.ValueName;
        }
    }
}
