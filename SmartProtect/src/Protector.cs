using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using BCrypt.Net;
using Microsoft.Win32;
using SmartProtect.Controls;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;
using Windows.Services.Store;
using Windows.System;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using Control = System.Windows.Controls.Control;
using MessageBox = System.Windows.MessageBox;

namespace SmartProtect
{
    public class Protector
    {   
        /// <summary>
        /// Built when the class is first used. The constructor starts the background computer id
        /// load at once.
        /// </summary>
        private static Protector ProtectorInstance = new Protector();
        public static Protector Instance
        { get { return ProtectorInstance; } }

        private Protector()
        {
            Init();
        }


        public static readonly string NTIU_STOREID_SUB_YEAR = "STORE_ADDON_YEAR_ID";
        public static readonly string NTIU_STOREID_SUB_MONTH = "STORE_ADDON_MONTH_ID";
        private WindowsStoreSubcriptionCtrl SubcriptionCtrl;
        private StoreContext context;
        private bool ContextLicenseChangedAdded;


        /// <summary>
        /// The mutex is named, so every process using this class shares it. Store_Unlock holds it
        /// briefly after a successful purchase, and LaunchMsStoreRunner stops waiting once it can
        /// no longer take it.
        /// </summary>
        static Mutex mutex = new Mutex(false, "{FE97AB75-9ADF-4F05-95C0-254BCF48D694}");
        public enum eProtectState
        {
            Locked,
            Unlocked
        }

        /// <summary>
        /// Null means the state has not been read yet; the State getter fills it on first use.
        /// </summary>
        private eProtectState? _State;


        private string ELLEMEX_UnlockCommandline = "https://www.shop.example/redir.php?id=14350";
        private string ELLEMEX_UnlockCommandlineParams = "";
        Task taskInit;

        /// <summary>
        /// When the state is already Unlocked nothing is started and true is returned.
        /// </summary>
        public bool Unlock()
        {
            if (State == eProtectState.Locked)
            {

                if (NativeFunctions.IsRunningAsUwp())
                { 
                    LaunchMsStoreRunner();
                }
                else
                {
                    ELLEMEX_Unlock(); 
                }
            }
            return (State == eProtectState.Unlocked);
        }

        private void LaunchMsStoreRunner()
        {
            if (SubcriptionCtrl == null)
            {                
                SubcriptionCtrl = new WindowsStoreSubcriptionCtrl();
            }
            else
                SubcriptionCtrl.Visibility = Visibility.Visible;
            // The dialog is modal, so the call returns only once it has closed and
            // SubscriptionState is final.
            Dialogs.ShowModal(SubcriptionCtrl,Properties.Resources.SubTitle,0.5,0.8);
            if (SubcriptionCtrl.SubscriptionState == WindowsStoreSubcriptionCtrl.eSubscriptionState.Canceled)
            {
                return;
            }
            if (SubcriptionCtrl.SubscriptionState== WindowsStoreSubcriptionCtrl.eSubscriptionState.Month)            
            { 
                // Store_Unlock only checks that this file exists, not what it holds. Deleting it
                // makes the yearly add-on the default.
                File.WriteAllText(Path.Combine(Path.GetTempPath(), "MsStoreRunnerId.txt"),"id");
            }
            else
                File.Delete(Path.Combine(Path.GetTempPath(), "MsStoreRunnerId.txt"));
            // Each file is copied next to the runner in the temp folder. A failed copy is ignored,
            // and any copy already there stays in use.
            foreach (var item in new string[] { "MsStoreRunner.exe", "MsStoreRunner.dll", "MsStoreRunner.runtimeconfig.json", "SmartProtect.dll", "Core.dll", "BCrypt.Net.dll", "BCrypt-Net-Next.dll", "System.Management.dll", "Microsoft.Windows.SDK.NET.dll", "WinRT.Runtime.dll" })
            {
                try
                {

                    string s = Path.Combine(Globals.WorkingDirectory, item);
                    string d = Path.Combine(Path.GetTempPath(), item);
                    File.Copy(s, d, true);
                }
                catch (Exception)
                {

                }
            }
            // The runner is started through explorer.exe, so p is not the runner; the runner is
            // looked up by name instead.
            Process p = Process.Start("explorer.exe", Path.Combine(Path.GetTempPath(), "MsStoreRunner.exe"));
            if (p != null)
            {
                var prs = Process.GetProcessesByName("MsStoreRunner");
                int i = 0;
                // Waits up to about 16 seconds for the runner to appear. If it never does, prs
                // stays empty and the next loop is skipped.
                while (prs.Length == 0)
                {
                    Thread.Sleep(1000);
                    i++;
                    if (i > 15) break;
                    prs = Process.GetProcessesByName("MsStoreRunner");
                }
                // Polls every half second while the runner runs and the mutex is free. It stops
                // when the runner exits or another process holds the mutex after a purchase.
                while (State != eProtectState.Unlocked && prs.Length > 0)
                {
                    if (mutex.WaitOne(TimeSpan.Zero, true))
                    {
                        mutex.ReleaseMutex();
                        Thread.Sleep(500);
                        prs = Process.GetProcessesByName("MsStoreRunner");
                        continue;
                    }
                    break;
                }
                // A purchase made in the runner's process does not change this instance, so the
                // license is read again here.
                if (this.State != eProtectState.Unlocked)
                {
                    RefreshState();
                }
            }
        }

        public void Store_Unlock(string subType = "")
        {
            // The yearly add-on is the default. The marker file switches to the monthly one and is
            // deleted, so it applies to one purchase only.
            if (string.IsNullOrEmpty(subType))
                subType = NTIU_STOREID_SUB_YEAR;
            if (File.Exists(Path.Combine(Path.GetTempPath(), "MsStoreRunnerId.txt")))
            {
                subType = NTIU_STOREID_SUB_MONTH;
                File.Delete(Path.Combine(Path.GetTempPath(), "MsStoreRunnerId.txt"));
            }
            bool ok = false;
            if (GetContext() != null)
            {
                var task=   GetContext().RequestPurchaseAsync(subType).AsTask();
                // Blocks the calling thread until the store purchase dialog closes.
                task.Wait();
                var storePurchaseResult = task.Result;
                if (storePurchaseResult.ExtendedError != null)
                {
                    Logger.Instance.Error(storePurchaseResult.ExtendedError.Message);
                }

                ok = storePurchaseResult.Status == StorePurchaseStatus.Succeeded;
            }
            if (!ok)
            {
                // Any other outcome, including a cancelled purchase or no context, opens the store
                // home page without waiting for it.
                Launcher.LaunchUriAsync(new Uri("ms-windows-store://home")).AsTask();
            }
            else
            {
                // Holding the mutex for five seconds is what ends the waiting loop in
                // LaunchMsStoreRunner. If the mutex is not taken within three seconds, nothing is
                // held.
                if (mutex.WaitOne(3000, true))
                {
                    Thread.Sleep(5000);
                    mutex.ReleaseMutex();
                }
            }
        }

        private void ELLEMEX_Unlock()
        {
            // Reading the registry first avoids opening the purchase link when a valid license
            // already exists. It can also replace the link with a stored Purchase_LINK value.
            ELLEMEX_RefreshState();
            if (State == eProtectState.Locked)
            {
                // A web link opens in the browser; anything else is started as a program with
                // ELLEMEX_UnlockCommandlineParams.
                if (ELLEMEX_UnlockCommandline.StartsWith("http"))
                {
                    Globals.OpenUrl(ELLEMEX_UnlockCommandline);
                    return;
                }
                Process.Start(ELLEMEX_UnlockCommandline, ELLEMEX_UnlockCommandlineParams);
            }

        }

        /// <summary>
        /// Inverse of ELLEMEX_Encrypt with the same key and IV: the first 32 characters give a
        /// 256-bit key and the first 16 a 128-bit IV. Input that does not decrypt throws, and the
        /// caller logs it.
        /// </summary>
        private string ELLEMEX_Decrypt(byte[] cipherText)
        {
            string plaintext = null;

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = System.Text.Encoding.ASCII.GetBytes("{KEY-PLACEHOLDER-0000-0000-000000000000}".Substring(0, 32));
                aesAlg.IV = System.Text.Encoding.ASCII.GetBytes("{IV-PLACEHOLDER-0000-0000-000000000000}".Substring(0, 16));

                // Create a decryptor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }

                    }
                }
            }

            return plaintext;

        }

        private byte[] ELLEMEX_Encrypt(string plainText)
        {
            byte[] encrypted;

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Encoding.ASCII.GetBytes("{KEY-PLACEHOLDER-0000-0000-000000000000}".Substring(0, 32));
                aesAlg.IV = Encoding.ASCII.GetBytes("{IV-PLACEHOLDER-0000-0000-000000000000}".Substring(0, 16));

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            // Write data to the stream
                            swEncrypt.Write(plainText);
                        }
                        // The array is read only after the writer's disposal has flushed the final
                        // padded block through the CryptoStream. MemoryStream.ToArray still works
                        // once the stream is disposed.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            return encrypted;
        }

        private void ELLEMEX_RefreshState()
        {
            try
            {


                // Covers both registry views of the product-type key and of its NTIU_PRO subkey. A
                // key that does not exist opens as null and is skipped.
                RegistryKey[] KEYS = new RegistryKey[] {
                Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Ellemex\\Shared\\ProductType")
                , Registry.LocalMachine.OpenSubKey("SOFTWARE\\Ellemex\\Shared\\ProductType"),
                Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Ellemex\\Shared\\ProductType\\NTIU_PRO")
                , Registry.LocalMachine.OpenSubKey("SOFTWARE\\Ellemex\\Shared\\ProductType\\NTIU_PRO")
                 };

                foreach (RegistryKey KEY in KEYS)
                {
                    byte[] settings = null;
                    if (KEY != null)
                    {
                        var loToLower = KEY.GetValueNames();
                        foreach (var Valu in loToLower)
                        {
                            // Only values named NTIU... count. One ending in Purchase_LINK
                            // replaces the unlock link; every other one is treated as encrypted
                            // license data.
                            if (Valu.StartsWith("NTIU"))
                            {
                                if (Valu.EndsWith("Purchase_LINK"))
                                {
                                    ELLEMEX_UnlockCommandline = (string)KEY.GetValue(Valu, ELLEMEX_UnlockCommandline);
                                }
                                else
                                {
                                    try
                                    {

                                        // A value that is not binary throws InvalidCastException
                                        // here; it is logged and the next value is tried.
                                        settings = (byte[])KEY.GetValue(Valu, null);
                                        if (settings != null)
                                        {

                                            string xml =ELLEMEX_Decrypt(settings);
                                            // After the expire_date key, braces, quotes and
                                            // backslashes are stripped. The year is then read from
                                            // characters 0–3, the month from 5–6 and the day from
                                            // 8–9, whatever the separators are. Text that is too
                                            // short throws and is logged.
                                            var j = xml.IndexOf("\"expire_date\":");
                                            if (j > 0)
                                            {
                                                j = j + "\"expire_date\":".Length;
                                                xml = xml.Substring(j);
                                                xml = xml.Replace("}", "");
                                                xml = xml.Replace("\"", "");
                                                xml = xml.Replace("\\", "");
                                                xml = xml.Trim();

                                                DateTime expDate = new DateTime(int.Parse(xml.Substring(0, 4)), int.Parse(xml.Substring(5, 2)), int.Parse(xml.Substring(8, 2)));
                                                // A license that expires today already counts as
                                                // expired.
                                                if (expDate > DateTime.Today)
                                                {
                                                    State = eProtectState.Unlocked;
                                                    // This break only leaves the value loop; the check
                                                    // below also ends the key loop.
                                                    break;
                                                }
                                                else
                                                {
                                                    Logger.Instance.Info("Licence Expired: " + expDate.ToString("s") + " < " + DateTime.Today.ToString("s"));
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Instance.Exception(ex, "Userdata error");
                                    }
                                }
                            }
                        }



                    }
                    if (State == eProtectState.Unlocked)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("Error RefreshState (LockState)");
                Logger.Instance.Exception(ex, $"Protector RefreshState");
            }
        }

        [ComImport]
        [Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IInitializeWithWindow
        {
            void Initialize(IntPtr hwnd);
        }

        public eProtectState State
        {
            get
            {
                // The first read starts Locked and refreshes, so a failed refresh leaves the state
                // Locked. Later reads return the cached value until a refresh or a license event
                // changes it.
                if (_State == null)
                {
                    _State = eProtectState.Locked;
                    RefreshState();
                }
                return (eProtectState)_State;
            }
            private set { _State = value; }
        }

        public StoreContext GetContext()
        {
            if (context == null)
            {
                context = StoreContext.GetDefault();

                IntPtr windowHandle = Process.GetCurrentProcess().MainWindowHandle;
                // A desktop process has to tie the store context to a window before store dialogs
                // can show.
                WinRT.Interop.InitializeWithWindow.Initialize(context, windowHandle);
            }

            return context;
        }

        private void StoreState()
        {
            if (GetContext() != null)
            {
                // Runs the handler once now to set the state, then subscribes. The flag stops the
                // handler from being added twice on later refreshes.
                Context_OfflineLicensesChanged(GetContext(), null);
                if (!ContextLicenseChangedAdded)
                {
                    this.GetContext().OfflineLicensesChanged += Context_OfflineLicensesChanged;
                    ContextLicenseChangedAdded = true;
                }
            }
        }


        
        private void RefreshState()
        {
            if (NativeFunctions.IsRunningAsUwp())
            {
                StoreState();
            }
            else
            {
                ELLEMEX_RefreshState();
            }
        }

        private void Context_OfflineLicensesChanged(StoreContext sender, object args)
        {
            var task = (sender.GetAppLicenseAsync().AsTask<StoreAppLicense>());
            task.Wait();
            // The state is reset before the check, so a license that is no longer active locks
            // again. Add-ons are matched by prefix of their store id.
            _State = eProtectState.Locked;
            var appLicense = task.Result;
            if (appLicense.IsActive)
            {
                foreach (KeyValuePair<string, StoreLicense> item in appLicense.AddOnLicenses)
                {
                    StoreLicense currentLicense = item.Value;
                    if (currentLicense.IsActive)
                    {
                        if (currentLicense.SkuStoreId.StartsWith(NTIU_STOREID_SUB_YEAR)
                            || currentLicense.SkuStoreId.StartsWith(NTIU_STOREID_SUB_MONTH)
                            )
                        {
                            _State = eProtectState.Unlocked;
                        }
                    }
                }
            }
        }

        public string ComputerId
        {
            get
            {
                // Blocks until LoadComputerId has finished. An exception thrown there surfaces
                // here wrapped in an AggregateException.
                this.taskInit.Wait();
                return this.InternalComputerId;
            }
        }
        private void Init()
        {
            taskInit = Task.Run(LoadComputerId);
        }

        private string InternalComputerId { get; set; }

        private void LoadComputerId()
        {
            string compkey = AppSettings.GetSetting("Id", "");
            string compkey1 = AppSettings.GetSetting("Id1", "");
            string compkey2 = AppSettings.GetSetting("Id2", "");
            // A stored id is kept only when all three settings exist and either the MAC or the CPU
            // hash still matches. If both MAC and CPU have changed, a new id is made.
            if (!(string.IsNullOrEmpty(compkey) || string.IsNullOrEmpty(compkey1) || string.IsNullOrEmpty(compkey2)))
            {
                if (!BCrypt.Net.BCrypt.Verify(compkey + GetMACAddress(), compkey2)
                    && !BCrypt.Net.BCrypt.Verify(compkey + GetCPUId(), compkey1))
                {
                    compkey = String.Empty;
                }
            }
            if (String.IsNullOrEmpty(compkey)) { compkey = Guid.NewGuid().ToString("N"); }
            // The hashes are rewritten on every load with a fresh salt, so they follow the current
            // hardware.
            AppSettings.SetSetting("Id", compkey);
            AppSettings.SetSetting("Id1", BCrypt.Net.BCrypt.HashString(compkey + GetCPUId(), SaltRevision.Revision2B));
            AppSettings.SetSetting("Id2", BCrypt.Net.BCrypt.HashString(compkey + GetMACAddress(), SaltRevision.Revision2B));
            this.InternalComputerId = compkey;
        }
        private string _cpuId;
        private string _macAddress;
        private string GetCPUId()
        {
            if (_cpuId == null)
            {
                _cpuId = "";
                ManagementClass mc = new ManagementClass("win32_processor");
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    // If there are several processors, the last one's id is kept.
                    _cpuId = mo.Properties["processorID"].Value.ToString();
                }
            }
            return _cpuId;

        }
        private string GetMACAddress()
        {
            if (_macAddress == null)
            {
                _macAddress = "";
                // Takes the first active interface that is not loopback. With none, this is null
                // and the id is hashed without a MAC part; null also means it is looked up again
                // on the next call.
                _macAddress = NetworkInterface.GetAllNetworkInterfaces().
                Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback).
                Select(nic => nic.GetPhysicalAddress().ToString()).
                FirstOrDefault();
            }
            return _macAddress;
        }
    }
}
