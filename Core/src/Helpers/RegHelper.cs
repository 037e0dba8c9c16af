using Microsoft.Win32;

namespace LorvoTia.Core.Helpers
{
    public static class RegHelper
    {
        /// <summary>
        /// Opens a key from its full name as RegistryKey.Name gives it, such as
        /// HKEY_LOCAL_MACHINE\SOFTWARE\...; null when the key is gone.
        /// </summary>
        public static RegistryKey OpenRegistryKeyByFullName(string fullName)
        {
            int split = fullName.IndexOf('\\');
            string hive = split < 0 ? fullName : fullName.Substring(0, split);
            RegistryKey root = hive.ToUpperInvariant() switch
            {
                "HKEY_LOCAL_MACHINE" => Registry.LocalMachine,
                "HKEY_CURRENT_USER" => Registry.CurrentUser,
                "HKEY_CLASSES_ROOT" => Registry.ClassesRoot,
                "HKEY_USERS" => Registry.Users,
                "HKEY_CURRENT_CONFIG" => Registry.CurrentConfig,
                _ => null
            };
            if (root == null || split < 0)
                return root;
            return root.OpenSubKey(fullName.Substring(split + 1));
        }
    }
}
