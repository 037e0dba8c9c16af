using System;
using System.IO;

namespace LorvoTia.Core.Helpers
{
    /// <summary>
    /// Writes timestamped lines into LorvoTia.log in the program's data folder.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Lazy creates the logger on first use, once, even when threads race.
        /// </summary>
        private static readonly Lazy<Logger> instance = new Lazy<Logger>(() => new Logger());

        public static Logger Instance => instance.Value;

        private readonly object writeLock = new object();
        /// <summary>
        /// The path is fixed when the logger is created, on the first use of Instance.
        /// </summary>
        private readonly string LogFile = Path.Combine(AppSettings.DataDirectory, "LorvoTia.log");

        private Logger()
        {
        }

        public void Trace(string text)
        {
            Write("TRACE", text);
        }

        public void Info(string text)
        {
            Write("INFO", text);
        }

        public void Error(string text)
        {
            Write("ERROR", text);
        }

        public void Exception(Exception e, string text, bool showMessageBox = false, bool showBackup = false)
        {
            // The exception's text includes its type, message and stack trace.
            Write("EXCEPTION", text + " " + e);
            if (showMessageBox)
                LorvoTia.Core.MessageBox.WorkingThreadShowInformation(text + Environment.NewLine + e.Message, "LorvoTia");
        }

        private void Write(string level, string text)
        {
            try
            {
                // Threads of this process write one at a time, so lines do not interleave.
                lock (writeLock)
                {
                    File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {text}{Environment.NewLine}");
                }
            }
            catch (Exception)
            {
                // a log that cannot be written must not stop the program
            }
        }
    }
}
