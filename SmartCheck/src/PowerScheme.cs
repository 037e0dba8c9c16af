using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace SmartCheck
{
    /// <summary>
    /// Reads and sets the active power scheme through powercfg.
    /// </summary>
    public static class PowerScheme
    {
        public const string Balanced = "381b4222-f694-41f0-9685-ff5bb260df2e";

        private static readonly Regex SchemeGuid = new Regex("[0-9a-f]{8}(-[0-9a-f]{4}){3}-[0-9a-f]{12}", RegexOptions.IgnoreCase);

        /// <summary>
        /// The GUID of the active scheme in lower case, from "Power Scheme GUID: guid  (name)";
        /// null when powercfg cannot be run or answers otherwise.
        /// </summary>
        public static string GetActive()
        {
            Match match = SchemeGuid.Match(Run("/getactivescheme") ?? "");
            return match.Success ? match.Value.ToLowerInvariant() : null;
        }

        public static void SetActive(string scheme)
        {
            Run("/setactive " + scheme);
        }

        /// <summary>
        /// What powercfg printed, or null when it cannot be run.
        /// </summary>
        private static string Run(string arguments)
        {
            var startInfo = new ProcessStartInfo("powercfg", arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };
            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output;
                }
            }
            catch (Win32Exception)
            {
                return null;
            }
        }
    }
}
