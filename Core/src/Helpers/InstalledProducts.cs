using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LorvoTia.Core.Helpers
{
    /// <summary>
    /// The installed programs as the Uninstall Wizard counted them, so that other tools can find
    /// the program that owns a folder and queue it for uninstalling.
    /// </summary>
    public static class InstalledProducts
    {
        private class Product
        {
            public string RegKeyName;
            public string InstallLocation;
            public string DisplayName;
        }

        private static readonly object productsLock = new object();
        private static readonly Dictionary<string, Product> Products = new Dictionary<string, Product>(StringComparer.OrdinalIgnoreCase);
        private static string QueuedProduct;

        public static void AddProduct(string regKeyName, string installLocation, string displayName)
        {
            lock (productsLock)
            {
                Products[regKeyName] = new Product() { RegKeyName = regKeyName, InstallLocation = NormalizeFolder(installLocation), DisplayName = displayName };
            }
        }

        /// <summary>
        /// The display name of the program whose install location holds the folder, or null.
        /// </summary>
        public static string GetProductForPath(string folder)
        {
            return FindProduct(folder)?.DisplayName;
        }

        public static void QueueUninstall(string folder)
        {
            QueuedProduct = FindProduct(folder)?.RegKeyName;
        }

        /// <summary>
        /// Returns the queued registry key once; later calls return null until the next queueing.
        /// </summary>
        public static string GetQueuedProduct()
        {
            lock (productsLock)
            {
                string queued = QueuedProduct;
                QueuedProduct = null;
                return queued;
            }
        }

        /// <summary>
        /// The deepest install location that holds the folder wins.
        /// </summary>
        private static Product FindProduct(string folder)
        {
            folder = NormalizeFolder(folder);
            if (folder.Length == 0)
                return null;
            lock (productsLock)
            {
                return Products.Values
                    .Where(p => p.InstallLocation.Length > 0 && folder.StartsWith(p.InstallLocation, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(p => p.InstallLocation.Length)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Without quotes and with one closing separator, so that C:\App does not hold C:\App2.
        /// </summary>
        private static string NormalizeFolder(string folder)
        {
            folder = (folder ?? "").Trim().Trim('"').TrimEnd('\\', '/');
            return folder.Length == 0 ? "" : folder + Path.DirectorySeparatorChar;
        }
    }
}
