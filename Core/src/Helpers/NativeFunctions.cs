using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LorvoTia.Core.Helpers
{
    public static class NativeFunctions
    {
        private const int APPMODEL_ERROR_NO_PACKAGE = 15700;

        /// <summary>
        /// True only when the process has a package identity, which is the Store edition.
        /// </summary>
        public static bool IsRunningAsUwp()
        {
            if (!OperatingSystem.IsWindows())
                return false;
            try
            {
                int length = 0;
                return GetCurrentPackageFullName(ref length, null) != APPMODEL_ERROR_NO_PACKAGE;
            }
            catch (EntryPointNotFoundException)
            {
                // Windows before 8 has no packages
                return false;
            }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, StringBuilder packageFullName);
    }
}
