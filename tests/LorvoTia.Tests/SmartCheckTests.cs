using System;
using System.IO;
using System.Linq;
using BrowserCleaner;
using SmartCheck;
using Xunit;

namespace LorvoTia.Tests
{
    /// <summary>
    /// The check and mode classes implement ISmartCheck and ISmartMode, whose members name WPF's
    /// Control, so they cannot be loaded here; these tests run the work they hand on.
    /// </summary>
    public class SmartCheckTests
    {
        [Fact]
        public void FileCleanerFindsTheFilesBelowAFolderAndDeletesThem()
        {
            string folder = Directory.CreateTempSubdirectory("cleaner").FullName;
            string outside = Directory.CreateTempSubdirectory("cleaner-outside").FullName;
            try
            {
                string top = Path.Combine(folder, "top.tmp");
                File.WriteAllText(top, "x");
                string nested = Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "sub")).FullName, "nested.tmp");
                File.WriteAllText(nested, "x");
                string kept = Path.Combine(outside, "kept.tmp");
                File.WriteAllText(kept, "x");
                // This link leads outside the folder; since kept.tmp is never found, FindFiles
                // must not follow directory links.
                Directory.CreateSymbolicLink(Path.Combine(folder, "link"), outside);

                // A missing folder in the list must be skipped without throwing and without adding
                // anything.
                var found = FileCleaner.FindFiles(new[] { folder, Path.Combine(folder, "missing") });

                Assert.Equal(new[] { nested, top }, found.OrderBy(f => f));
                // One found file is removed first, so DeleteFiles must count only the files it
                // actually removed.
                File.Delete(nested);
                Assert.Equal(1, FileCleaner.DeleteFiles(found));
                Assert.False(File.Exists(top));
                Assert.True(File.Exists(kept));
            }
            finally
            {
                Directory.Delete(folder, true);
                Directory.Delete(outside, true);
            }
        }

        [Fact]
        public void BrowserCleanerFindsAndRemovesTheCacheFiles()
        {
            string localData = Directory.CreateTempSubdirectory("localdata").FullName;
            string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // Pointing XDG_DATA_HOME at the temp folder redirects where BrowserCaches looks. It is
            // process-wide, so it is restored in finally.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", localData);
            try
            {
                string chrome = Directory.CreateDirectory(Path.Combine(localData, "Google", "Chrome", "User Data", "Default", "Cache")).FullName;
                string firefox = Directory.CreateDirectory(Path.Combine(localData, "Mozilla", "Firefox", "Profiles", "abc.default", "cache2", "entries")).FullName;
                string chromeFile = Path.Combine(chrome, "data_1");
                string firefoxFile = Path.Combine(firefox, "0A1B");
                File.WriteAllText(chromeFile, "x");
                File.WriteAllText(firefoxFile, "x");

                var found = FileCleaner.FindFiles(BrowserCaches.Folders());

                Assert.Equal(new[] { chromeFile, firefoxFile }, found.OrderBy(f => f));
                Assert.Equal(2, FileCleaner.DeleteFiles(found));
                Assert.False(File.Exists(chromeFile));
                Assert.False(File.Exists(firefoxFile));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
                Directory.Delete(localData, true);
            }
        }

        [Fact]
        public void PowerSchemeSwitchesThroughPowercfg()
        {
            string stubs = AppContext.BaseDirectory;
            // Walk up from the output folder until the stubs folder is found. If no ancestor has
            // it, GetDirectoryName reaches null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(stubs, "stubs", "powercfg")))
                stubs = Path.GetDirectoryName(stubs);
            string stateFolder = Directory.CreateTempSubdirectory("powercfg").FullName;
            string oldPath = Environment.GetEnvironmentVariable("PATH");
            // The stub is put first on PATH so it shadows any real powercfg.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "stubs", "powercfg") + Path.PathSeparator + oldPath);
            // A fresh state file, so the first read returns Balanced.
            Environment.SetEnvironmentVariable("POWERCFG_STATE", Path.Combine(stateFolder, "scheme"));
            try
            {
                const string powerSaver = "a1841308-3541-4fab-bc81-f71556f20b4a";
                Assert.Equal(PowerScheme.Balanced, PowerScheme.GetActive());

                // The GUID goes in upper case but is expected back in lower case, so the round
                // trip must not keep the caller's casing.
                PowerScheme.SetActive(powerSaver.ToUpperInvariant());
                Assert.Equal(powerSaver, PowerScheme.GetActive());

                PowerScheme.SetActive(PowerScheme.Balanced);
                Assert.Equal(PowerScheme.Balanced, PowerScheme.GetActive());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", oldPath);
                Environment.SetEnvironmentVariable("POWERCFG_STATE", null);
                Directory.Delete(stateFolder, true);
            }
        }
    }
}
