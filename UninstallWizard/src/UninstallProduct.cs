/*
 * Builds the list of removable programs from the Windows registry Uninstall keys and runs their
 * uninstall commands. CountOfProducts and AllProducts both walk the native Uninstall key and, on a
 * 64-bit OS, its WOW6432Node twin, skipping update entries. AllProducts hands each remaining
 * subkey to FromRegKey, which reads the display data, assigns a category and tries to build a
 * silent command line from the installer type it detects. It also seeds Size from a settings cache
 * or from EstimatedSize, and may prepare an unstarted SizeTask that measures the install folder.
 * StartUninstall runs the chosen command on a worker thread and polls the registry until the entry
 * disappears or the caller cancels.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using LorvoTia.Core.Helpers;

namespace UninstallWizard
{
    public class UninstallProduct
    {
        /// <summary>
        /// Only Unknown, Game and System are assigned by the code below; Bad and Important are
        /// never set here.
        /// </summary>
        public enum eCategory { Bad, Unknown, Game, Important, System }

        public eCategory Category { get; private set; } = eCategory.Unknown;
        /// <summary>
        /// Private, so instances come only from FromRegKey, which fills the properties from a
        /// registry key.
        /// </summary>
        private UninstallProduct() { }

        public string DisplayName { get; private set; }
        public bool DisplaySeparator { get; set; }
        public delegate void SelectChangedEventHandler();
        /// <summary>
        /// Raised by the IsSelected setter on whatever thread sets the value.
        /// </summary>
        public event SelectChangedEventHandler SelectChanged;

        public delegate void Update_ProgressChangeDelegate(double Progress);
        public delegate void UninstallDoneDelegate();
        public delegate bool UninstallCancelDelegate();
        public delegate void SizeCheckDoneHandler();
        /// <summary>
        /// Raised from the SizeTask worker thread, and only when the folder scan produced a nonzero
        /// total.
        /// </summary>
        public event SizeCheckDoneHandler SizeCheckDone;

        /// <summary>
        /// Created but not started by FromRegKey, so the caller decides when to run it; it stays
        /// null when a cached size existed or InstallLocation was empty.
        /// </summary>
        public Task SizeTask;

        private bool _isSelected;
        public bool IsSelected
        {
            get { return this._isSelected; }
            // The event fires on every assignment, even when the value is unchanged.
            set
            {
                this._isSelected = value;
                SelectChanged?.Invoke();
            }
        }
        private long _size = 0;
        /// <summary>
        /// Size is written by the SizeTask thread and read by the UI, so both accessors take this
        /// lock.
        /// </summary>
        private object sizeLock = new object();
        public long Size
        {
            get { lock (this.sizeLock) return this._size; }
            private set { lock (this.sizeLock) this._size = value; }
        }
        public string DisplaySize
        {
            get
            {
                // A size of zero means none is known, so a dash is shown instead of "0 bytes".
                if (this.Size == 0)
                    return "-";
                else
                    return Globals.SizeInBytesToString((ulong)Size, true);
            }
        }
        public DateTime InstallDate { get; private set; }
        public string Manufacturer { get; private set; }
        public ImageSource Icon { get; private set; }
        private string ProgramPath { get; set; }
        /// <summary>
        /// True once FromRegKey derived a silent command line for one of the installer types it
        /// recognises.
        /// </summary>
        public bool IsQuietInstall { get { return !string.IsNullOrEmpty(this.QuietUninstallCommandline); } }

        public bool IsInstalled
        {
            get
            {
                // Reopens the key by its stored full name and reruns only the validity checks, so
                // this turns false once the key is deleted or loses its display name or uninstall
                // string; Uninstall polls it to detect completion.
                using (RegistryKey key = RegHelper.OpenRegistryKeyByFullName(this.RegKey))
                    return UninstallProduct.TryFromRegKey(key, true) != null;
            }
        }

        private string UninstallCommandline { get; set; }
        private string QuietUninstallCommandline { get; set; }

        public string RegKey { get; private set; }

        /// <summary>
        /// Applies the same skip rules as FromRegKey's validity checks, without building objects,
        /// and registers each counted entry with InstalledProducts along the way.
        /// </summary>
        public static int CountOfProducts()
        {
            int productCount = 0;

            RegistryKey installKeyLocalMachine = Registry.LocalMachine;
            RegistryKey[] subKeys;
            subKeys = new RegistryKey[] { installKeyLocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"), installKeyLocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall") };
            // A 32-bit OS has no WOW6432Node branch, so only the native key is scanned.
            if (Environment.Is64BitOperatingSystem == false)
                subKeys = new RegistryKey[] { installKeyLocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall") };

            foreach (RegistryKey key in subKeys)
            {
                foreach (string subkeyName in key.GetSubKeyNames())
                {
                    // Names containing "}.KB" are skipped outright.
                    if (subkeyName.Contains("}.KB"))
                        continue;

                    // Names such as "KB123456" are skipped because the text after the first two
                    // characters parses as an integer; "MyKBTool" is kept because "KBTool" does
                    // not.
                    if (subkeyName.Contains("KB"))
                    {
                        int nr = 0;
                        if (int.TryParse(subkeyName.Substring(2), out nr))
                            continue;
                    }

                    using RegistryKey regKey = key.OpenSubKey(subkeyName);
                    if (regKey != null)
                    {
                        // An absent SystemComponent counts as 0; a value of 1 hides the entry from
                        // the list.
                        int sc = (int)(regKey.GetValue("SystemComponent")==null ? 0 : regKey.GetValue("SystemComponent"));
                        if (sc == 1)
                            continue;

                        string dn = (string)regKey.GetValue("Displayname");
                        if (string.IsNullOrEmpty(dn) || dn.Contains("(KB)"))
                            continue;

                        string us = (string)regKey.GetValue("UninstallString");
                        if (string.IsNullOrEmpty(us))
                            continue;

                        productCount++;

                        // Receives the raw display name, not the cleaned form that FromRegKey
                        // produces.
                        InstalledProducts.AddProduct(regKey.Name, (string)regKey.GetValue("InstallLocation"), dn);
                    }
                }
            }

            return productCount;
        }

        /// <summary>
        /// A lazy iterator: each registry key is read only as the caller enumerates, and progress
        /// is reported before each subkey is examined.
        /// </summary>
        public static IEnumerable<UninstallProduct> AllProducts(Update_ProgressChangeDelegate setProgress)
        {
            RegistryKey installKeyLocalMachine = Registry.LocalMachine;
            RegistryKey[] keys;
            keys = new RegistryKey[] { installKeyLocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"), installKeyLocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall") };
            if (Environment.Is64BitOperatingSystem == false)
                keys = new RegistryKey[] { installKeyLocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall") };

            double keyIndex = 0;
            foreach (RegistryKey key in keys)
            {
                keyIndex++;
                string[] subkeys = key.GetSubKeyNames();
                double subkeyIndex = 0;
                foreach (string subkeyName in subkeys)
                {
                    try
                    {
                        // Progress runs from 0 toward 1 across all keys. With 2 keys, on the
                        // second key (keyIndex 2) at subkey 25 of 50, it is 1/2 + 25/50/2 = 0.75.
                        setProgress?.Invoke(((keyIndex - 1) / keys.Count()) + (subkeyIndex / subkeys.Count() / keys.Count()));
                        subkeyIndex++;

                        if (subkeyName.Contains("}.KB"))
                            continue;

                        if (subkeyName.Contains("KB"))
                        {
                            int nr = 0;
                            if (int.TryParse(subkeyName.Substring(2), out nr))
                                continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while filtering one name is logged, and that subkey is skipped
                        // so the rest of the scan continues.
                        Logger.Instance.Exception(ex, "Uninstaller error with subkey");
                        continue;
                    }

                    using RegistryKey regKey = key.OpenSubKey(subkeyName);
                    if (regKey != null)
                    {
                        // Entries that fail validation or throw while loading come back null and
                        // are left out.
                        UninstallProduct product = UninstallProduct.TryFromRegKey(regKey);
                        if (product != null)
                            yield return product;
                    }
                }
            }

            yield break;
        }

        /// <summary>
        /// Checks in order: the platform vendor's name in the display name or publisher gives
        /// System; otherwise certain registry-key or publisher substrings give Game; anything else
        /// stays Unknown. Matching is by lowercase substring, so the first rule that hits wins.
        /// </summary>
        private static eCategory FindCategory(UninstallProduct uninstallProduct)
        {
            if (uninstallProduct.DisplayName.ToLower().Contains("microsoft"))
                return eCategory.System;
            if ((string.IsNullOrEmpty(uninstallProduct.Manufacturer) == false) && uninstallProduct.Manufacturer.ToLower().Contains("microsoft"))
                return eCategory.System;

            // These two tests look at the registry key path, not the publisher, since such entries
            // are recognised by their key names.
            if (uninstallProduct.RegKey.ToLower().Contains("steam app"))
                return eCategory.Game;
            if (uninstallProduct.RegKey.ToLower().Contains("uplay"))
                return eCategory.Game;
            if ((string.IsNullOrEmpty(uninstallProduct.Manufacturer) == false) && uninstallProduct.Manufacturer.ToLower().Contains("electronic arts"))
                return eCategory.Game;
            if ((string.IsNullOrEmpty(uninstallProduct.Manufacturer) == false) && uninstallProduct.Manufacturer.ToLower().Contains("games"))
                return eCategory.Game;
            if ((string.IsNullOrEmpty(uninstallProduct.Manufacturer) == false) && uninstallProduct.Manufacturer.ToLower().Contains("blizzard"))
                return eCategory.Game;
            if ((string.IsNullOrEmpty(uninstallProduct.Manufacturer) == false) && uninstallProduct.Manufacturer.ToLower().Contains("gog.com"))
                return eCategory.Game;
            if ((string.IsNullOrEmpty(uninstallProduct.Manufacturer) == false) && uninstallProduct.Manufacturer.ToLower().Contains("paradox"))
                return eCategory.Game;

            return eCategory.Unknown;
        }

        /// <summary>
        /// Any exception while reading, such as a registry value of an unexpected type failing a
        /// cast, is logged and turned into null. One bad key therefore drops out instead of ending
        /// the scan.
        /// </summary>
        private static UninstallProduct TryFromRegKey(RegistryKey key, bool CheckOnlyIfValid = false)
        {
            try
            {
                return FromRegKey(key, CheckOnlyIfValid);
            }
            catch (Exception e)
            {
                Logger.Instance.Exception(e, "Uninstaller error load from regkey");
                return null;
            }
        }

        /// <summary>
        /// Returns null for a null key, a system component, or an entry without a display name or
        /// uninstall string. With CheckOnlyIfValid set, it stops after those checks, so Category
        /// stays Unknown and no icon, date, size or silent command is filled.
        /// </summary>
        private static UninstallProduct FromRegKey(RegistryKey key, bool CheckOnlyIfValid = false)
        {
            if (key != null)
            {
                int systemComponent = (int)(key.GetValue("SystemComponent") == null ? 0 : key.GetValue("SystemComponent"));
                if (systemComponent == 1)
                    return null;

                UninstallProduct product = new UninstallProduct();
                product.RegKey = key.Name;
                // Entries whose display name contains "(KB)" are rejected before the name is
                // cleaned, so the cleanup cannot hide that marker.
                product.DisplayName = (string)key.GetValue("Displayname");
                if (string.IsNullOrEmpty(product.DisplayName) || product.DisplayName.Contains("(KB)"))
                    return null;

                product.DisplayName = CleanUpDisplayName(product.DisplayName);
                product.UninstallCommandline = (string)key.GetValue("UninstallString");
                if (string.IsNullOrEmpty(product.UninstallCommandline))
                    return null;
                // IsInstalled uses this short path, so polling avoids icon loading, file reads and
                // settings writes.
                if (CheckOnlyIfValid)
                    return product;

                product.Manufacturer = (string)key.GetValue("Publisher");
                // The compact yyyyMMdd form is tried first, then a culture-dependent general
                // parse. If both fail, InstallDate keeps its default value.
                if (DateTime.TryParseExact((string)key.GetValue("InstallDate"), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime installDate) ||
                    DateTime.TryParse((string)key.GetValue("InstallDate"), out installDate))
                    product.InstallDate = installDate;
                string iconPath = (string)key.GetValue("DisplayIcon");
                if (string.IsNullOrEmpty(iconPath) == false)
                {
                    // Quotes and trailing arguments are stripped so that only a file path is
                    // handed to the icon loader.
                    iconPath = UninstallProduct.PathFromCommandline(iconPath);
                    product.Icon = Images.IcoFromFile(iconPath);
                }
                product.Category = FindCategory(product);
                // Keys ending in "_is1" take this branch; every other entry goes through the
                // display-name and command-line tests in the else branch.
                if (key.Name.EndsWith("_is1"))
                {
                    // InnoSetup
                    int indexStart = product.UninstallCommandline.ToLower().IndexOf(".exe") + 4;
                    // IndexOf returns -1 when ".exe" is missing, giving 3, so indexStart > 4 means
                    // ".exe" was found after at least one character.
                    if (indexStart > 4)
                    {
                        product.QuietUninstallCommandline = product.UninstallCommandline;

                        if ((indexStart < product.QuietUninstallCommandline.Length) && product.QuietUninstallCommandline[indexStart] == '"')
                            indexStart++;
                        else
                        {
                            product.QuietUninstallCommandline = product.QuietUninstallCommandline.Insert(0, @"""");
                            product.QuietUninstallCommandline = product.QuietUninstallCommandline.Insert(indexStart + 1, @"""");
                            indexStart += 2;
                        }

                        // The switches go right after the executable, ahead of any existing
                        // arguments.
                        product.QuietUninstallCommandline = product.QuietUninstallCommandline.Insert(indexStart, @" /VERYSILENT /SUPPRESSMSGBOXES /NORESTART");
                    }
                }
                else
                {
                    string lowerDisplayName = product.DisplayName.ToLower();
                    string lowerUninstallCmdLine = product.UninstallCommandline.ToLower();
                    // These entries get a fixed "-uninstall" argument appended at the end rather
                    // than inserted after the exe.
                    if (lowerDisplayName.Contains("adobe") && (lowerDisplayName.Contains("flash") || lowerDisplayName.Contains("shockwave")))
                    {
                        // Adobe crap
                        product.QuietUninstallCommandline = product.UninstallCommandline + " -uninstall";
                    }
                    else if (lowerUninstallCmdLine.Contains("unwise.exe"))
                    {
                        // UnWise
                        int indexStart = product.UninstallCommandline.ToLower().IndexOf(".exe") + 4;
                        // Same quoting and insertion steps as the "_is1" branch, but with /S.
                        if (indexStart > 4)
                        {
                            product.QuietUninstallCommandline = product.UninstallCommandline;

                            if ((indexStart < product.QuietUninstallCommandline.Length) && product.QuietUninstallCommandline[indexStart] == '"')
                                indexStart++;
                            else
                            {
                                product.QuietUninstallCommandline = product.QuietUninstallCommandline.Insert(0, @"""");
                                product.QuietUninstallCommandline = product.QuietUninstallCommandline.Insert(indexStart + 1, @"""");
                                indexStart += 2;
                            }

                            product.QuietUninstallCommandline = product.QuietUninstallCommandline.Insert(indexStart, @" /S");
                        }
                    }
                    else if (lowerUninstallCmdLine.Contains("msiexec.exe"))
                    {
                        // MsiExec
                        int indexStart = product.UninstallCommandline.ToLower().IndexOf(".exe") + 4;
                        // Example: MsiExec.exe /I{GUID} becomes "MsiExec.exe" /qn /I{GUID} after
                        // quoting and inserting /qn, and then "MsiExec.exe" /qn  /X{GUID} after
                        // the replacements below.
                        if (indexStart > 4)
                        {
                            product.QuietUninstallCommandline = product.UninstallCommandline;

                            if ((indexStart < product.QuietUninstallCommandline.Length) && product.QuietUninstallCommandline[indexStart] == '"')
                                indexStart++;
                            else
                            {
                                product.QuietUninstallCommandline = product.QuietUninstallCommandline.Insert(0, @"""");
                                product.QuietUninstallCommandline = product.QuietUninstallCommandline.Insert(indexStart + 1, @"""");
                                indexStart += 2;
                            }

                            product.QuietUninstallCommandline = product.QuietUninstallCommandline.Insert(indexStart, @" /qn");
                            // Replace is case-sensitive, so both spellings are handled; this turns
                            // the install or repair switch into the msiexec uninstall switch /X.
                            product.QuietUninstallCommandline = product.QuietUninstallCommandline.Replace("/I", " /X");
                            product.QuietUninstallCommandline = product.QuietUninstallCommandline.Replace("/i", " /X");
                        }
                    }
                    else
                    {
                        // NullSoft
                        string path = UninstallProduct.PathFromCommandline(product.UninstallCommandline).Trim();
                        // The else branch is the fallback: only an uninstaller file that exists
                        // and carries the marker string gets a silent command.
                        if (File.Exists(path))
                        {
                            using (FileStream fileStream = File.OpenRead(path))
                            {
                                // At most the first 1 MiB of the file is read; the buffer is
                                // always that size, so shorter files leave zero bytes after their
                                // content. ASCII decoding keeps the marker text searchable.
                                byte[] bytesHeader = new byte[1048576];
                                fileStream.Read(bytesHeader, 0, (int)Math.Min(1048576L, fileStream.Length));
                                string textHeader = Encoding.ASCII.GetString(bytesHeader);
                                if (textHeader.Contains("Nullsoft.NSIS"))
                                {
                                    int indexStart = product.UninstallCommandline.ToLower().IndexOf(".exe") + 4;
                                    if (indexStart > 4)
                                    {
                                        product.QuietUninstallCommandline = product.UninstallCommandline;

                                        if ((indexStart < product.QuietUninstallCommandline.Length) && product.QuietUninstallCommandline[indexStart] == '"')
                                            indexStart++;
                                        else
                                        {
                                            product.QuietUninstallCommandline = product.QuietUninstallCommandline.Insert(0, @"""");
                                            product.QuietUninstallCommandline = product.QuietUninstallCommandline.Insert(indexStart + 1, @"""");
                                            indexStart += 2;
                                        }

                                        product.QuietUninstallCommandline = product.QuietUninstallCommandline.Insert(indexStart, @" /S");
                                    }
                                }
                            }
                        }
                    }
                }
                // Kept in ProgramPath for the size scan below.
                product.ProgramPath = (string)key.GetValue("InstallLocation");
                // Sizes are cached per registry key path in the app settings, with "-" meaning
                // nothing has been stored yet.
                string sizeStr = AppSettings.GetSetting("SIZE." + product.RegKey, "-");
                if (sizeStr!="-")
                    product.Size = long.Parse(sizeStr);
                else
                {
                    // With no cached size, EstimatedSize (kept in KiB, or 0) is stored at once, so
                    // the next load skips the scan even if it is never run.
                    product.Size = key.GetValue("EstimatedSize") != null ? (int)key.GetValue("EstimatedSize") * 1024L : 0;
                    AppSettings.SetSetting("SIZE." + product.RegKey, product.Size.ToString());

                    if (string.IsNullOrEmpty(product.ProgramPath) == false)
                    {
                        // LongRunning suggests a dedicated thread, since the recursive file walk
                        // can take a long time.
                        product.SizeTask = new Task(() =>
                        {
                            product.ProgramPath = product.ProgramPath.Trim(new char[] { '"' });
                            // Appending a backslash makes GetDirectoryName keep the last folder
                            // name: C:\Games\Foo stays C:\Games\Foo instead of becoming C:\Games.
                            product.ProgramPath = Path.GetDirectoryName(product.ProgramPath + "\\");
                            // Drive roots (length 4 or less, e.g. C:\) and shared system or
                            // profile folders are blanked, so the scan never totals a folder many
                            // programs share; the estimated size then stays.
                            if (product.ProgramPath.Length <= 4 ||
                                product.ProgramPath.Equals(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StringComparison.OrdinalIgnoreCase) ||
                                product.ProgramPath.Equals(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), StringComparison.OrdinalIgnoreCase) ||
                                product.ProgramPath.Equals(Environment.GetFolderPath(Environment.SpecialFolder.Windows), StringComparison.OrdinalIgnoreCase) ||
                                product.ProgramPath.Equals(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringComparison.OrdinalIgnoreCase) ||
                                product.ProgramPath.Equals(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringComparison.OrdinalIgnoreCase) ||
                                product.ProgramPath.Equals(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), StringComparison.OrdinalIgnoreCase) ||
                                product.ProgramPath.Equals(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringComparison.OrdinalIgnoreCase) ||
                                product.ProgramPath.Equals(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), StringComparison.OrdinalIgnoreCase) ||
                                product.ProgramPath.Equals(Environment.GetFolderPath(Environment.SpecialFolder.System), StringComparison.OrdinalIgnoreCase)
                                )
                                product.ProgramPath = "";
                            // A blanked or missing path fails this test, so the scan is skipped.
                            if (Directory.Exists(product.ProgramPath))
                            {
                                // Check directory size
                                try
                                {
                                    long size = 0;
                                    foreach (string filePath in Directory.EnumerateFiles(product.ProgramPath, "*.*", SearchOption.AllDirectories))
                                        size += new FileInfo(filePath).Length;
                                    // A total of zero, for example from an empty folder, keeps the
                                    // registry estimate and does not raise SizeCheckDone.
                                    if (size != 0)
                                    {
                                        product.Size = size;
                                        product.SizeCheckDone?.Invoke();
                                    }
                                }
                                catch (Exception e)
                                {
                                    ;
                                }
                            }
                            // The cache is rewritten whether or not the scan changed Size, so a
                            // later load takes the cached branch and creates no task.
                            AppSettings.SetSetting("SIZE." + product.RegKey, product.Size.ToString());
                        }, TaskCreationOptions.LongRunning);

                    }
                }
                return product;
            }
            return null;
        }

        /// <summary>
        /// Strips dotted version numbers and the leftovers around them. For example, "App 10.2.1
        /// (x64)" becomes "App (x64)", and "Tool - v1.0" becomes "Tool". The trims are repeated
        /// because each strip can expose new spaces, dashes or a lone 'v' at either end.
        /// </summary>
        private static string CleanUpDisplayName(string name)
        {
            // Removes runs of two or more dot-separated digit groups, such as "10.2.1" or "1.0",
            // while a lone number like "2019" stays.
            string pattern = @"[\d]+\.{1}[\d]+((\.{1}[\d]+)+)?";
            name = Regex.Replace(name, pattern, "");
            name = name.Trim(new char[] { ' ' });
            name = name.Replace("()", "");
            name = name.Replace("( )", "");
            while (name.Contains("  "))
                name = name.Replace("  ", " ");
            name = name.Trim(new char[] { ' ' });
            // Removes a "v" only when it stands as a whole word at either end, so "Tool v" loses
            // it but "vlc" keeps its first letter.
            name = Regex.Replace(name, @"^v\b|\bv$", "");
            name = name.Trim(new char[] { '-' });
            name = name.Trim(new char[] { ' ' });
            name = name.Trim(new char[] { '-' });
            name = name.Trim(new char[] { ' ' });
            return name;
        }

        private static string PathFromCommandline(string cmdline)
        {
            string path = cmdline.Trim();
            if (path.StartsWith(@""""))
            {
                // The search for the closing quote starts at index 1, so it skips the opening
                // quote itself.
                path = path.Substring(1, (path.IndexOf('"', 1) - 1));
                return path.Trim();
            }
            if (path.Contains(' ') == false)
                return path.Trim();

            if (path.ToLower().Contains("msiexec"))
                return "msiexec.exe";

            // Each step calls File.Exists, so a long argument tail means one file-system check per
            // removed character.
            while (!File.Exists(path) && path.Length > 4)
                path = path.Substring(0, path.Length - 1);
            // If nothing matched, the whole command line is returned trimmed.
            if (path.Length <= 4)
                path = cmdline;

            return path.Trim();
        }

        /// <summary>
        /// Runs on a worker thread started by StartUninstall. It quotes the executable path, starts
        /// the command through cmd.exe, and then polls IsInstalled every 500 ms. The wait ends only
        /// when the registry entry is gone or the cancel callback returns true. uninstallDone is
        /// called on both the normal and the exception path.
        /// </summary>
        private void Uninstall(string commandline, UninstallDoneDelegate uninstallDone, UninstallCancelDelegate uninstallCancel)
        {
            try
            {
                string path = PathFromCommandline(commandline);
                // The path can be absent from the command line, for example the "msiexec.exe"
                // mapping against "MsiExec.exe", and then no quotes are added.
                int pathIndex = commandline.IndexOf(path);
                if (pathIndex >= 0)
                {
                    // A quote is added before the path unless one is already there; pathIndex then
                    // moves past it so the closing check points after the path.
                    if (pathIndex == 0 || commandline[pathIndex - 1] != '"')
                    {
                        commandline = commandline.Insert(pathIndex, @"""");
                        pathIndex++;
                    }

                    if (pathIndex + path.Length == commandline.Length || commandline[pathIndex + path.Length] != '"')
                        commandline = commandline.Insert(pathIndex + path.Length, @"""");
                }

                bool uninstalled = true;
                bool retryQuotes = false;
                do
                {
                    // Execute uninstall command
                    using (Process process = new Process())
                    {
                        process.StartInfo.FileName = "cmd.exe";
                        process.StartInfo.CreateNoWindow = true;
                        process.StartInfo.UseShellExecute = false;
                        // cmd.exe /C may remove the first and last quote of its command, which is
                        // why the retry below wraps the whole line in one more pair.
                        process.StartInfo.Arguments = @"/C " + commandline;
                        process.Start();

                        int waitTime = 0;
                        // Starts true, so the first pass always enters; afterwards it holds the
                        // last IsInstalled result.
                        while (uninstalled)
                        {
                            Thread.Sleep(500);
                            // Completion is judged by the registry, not by the process exiting,
                            // because an uninstaller may start a child process and exit before the
                            // work is done.
                            uninstalled = this.IsInstalled;

                            // Cancel clears retryQuotes so the outer loop stops even while the
                            // product is still installed.
                            if (uninstallCancel != null && uninstallCancel.Invoke())
                            {
                                retryQuotes = false;
                                break;
                            }
                            else if (waitTime == 0 && !retryQuotes && process.HasExited && process.ExitCode != 0)
                            {
                                // Only on the first poll (waitTime 0) and only once: if the
                                // process already failed, the line is wrapped in extra quotes and
                                // rerun by the outer loop.
                                Logger.Instance.Error("Error uninstalling: " + commandline);
                                commandline = commandline.Insert(0, @"""");
                                commandline = commandline + @"""";
                                retryQuotes = true;
                                break;
                            }

                            waitTime++;
                        }
                    }
                } while (retryQuotes && uninstalled);

                // Called even when cancelled or still installed; callers use it to learn that
                // waiting stopped, and should check IsInstalled for the outcome.
                if (uninstallDone != null)
                    uninstallDone();
            }
            catch (Exception e)
            {
                Logger.Instance.Error("Error uninstalling");
                Logger.Instance.Exception(e, "UninstallProduct Uninstall");
                if (uninstallDone != null)
                    uninstallDone();
            }
        }

        /// <summary>
        /// Returns at once. The uninstall and both callbacks run on a thread-pool thread.
        /// ForceManual, or the lack of a derived silent command, uses the original interactive
        /// uninstall string.
        /// </summary>
        public void StartUninstall(UninstallDoneDelegate uninstallDone, UninstallCancelDelegate uninstallCancel, bool ForceManual = false)
        {
            if (ForceManual || string.IsNullOrEmpty(QuietUninstallCommandline))
                Task.Factory.StartNew(() => Uninstall(UninstallCommandline, uninstallDone, uninstallCancel));
            else
                Task.Factory.StartNew(() => Uninstall(QuietUninstallCommandline, uninstallDone, uninstallCancel));
        }

    }
}
