using System;
using System.Diagnostics;
using System.IO;

namespace LorvoTia.Core.Helpers
{
    public static class Globals
    {
        /// <summary>
        /// The arguments given as /Name=value on the command line.
        /// </summary>
        public static class CommandLineArgs
        {
            public static string Language => Get("/Language=");

            private static string Get(string prefix)
            {
                foreach (string arg in Environment.GetCommandLineArgs())
                {
                    // Case is ignored and the first match wins; "/Language=" alone yields an empty
                    // value.
                    if (arg.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                        return arg.Substring(prefix.Length);
                }
                // An empty string means the argument was not given.
                return "";
            }
        }

        public static string MainExePath => Environment.ProcessPath;

        public static string MainExeVersion => FileVersionInfo.GetVersionInfo(MainExePath).FileVersion;

        /// <summary>
        /// The trailing separator is dropped; Path.Combine adds one back.
        /// </summary>
        public static string WorkingDirectory => AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);

        public static string AbsoluteResourcesDirectory => Path.Combine(WorkingDirectory, "resources");

        public static bool IsDriveInfoValid(DriveInfo drive)
        {
            // Only ready fixed drives count; removable, network and optical drives and empty
            // drives are left out.
            return drive.IsReady && drive.DriveType == DriveType.Fixed;
        }

        /// <summary>
        /// For example 1536 MB gives "1.5 GB"; without oneDecimal the number is rounded to whole
        /// units.
        /// </summary>
        public static string SizeInBytesToString(ulong bytes, bool oneDecimal)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB", "PB" };
            double size = bytes;
            int unit = 0;
            // The loop stops at PB, so larger sizes show as many PB.
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            // Bytes never show decimals, and "0.#" drops a trailing zero: 2048 gives "2 KB". The
            // current culture picks the decimal separator.
            return size.ToString(oneDecimal && unit > 0 ? "0.#" : "0") + " " + units[unit];
        }

        public static void OpenUrl(string url)
        {
            // Shell execution opens the URL in its default handler rather than running it as a
            // file.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
