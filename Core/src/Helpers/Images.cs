using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LorvoTia.Core.Helpers
{
    public static class Images
    {
        /// <summary>
        /// The first icon the file holds, frozen so that any thread may use it; null for an empty
        /// path or a file without one.
        /// </summary>
        public static ImageSource IcoFromFile(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            IntPtr[] large = new IntPtr[1];
            if (ExtractIconEx(path, 0, large, null, 1) == 0 || large[0] == IntPtr.Zero)
                return null;
            try
            {
                BitmapSource icon = Imaging.CreateBitmapSourceFromHIcon(large[0], Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                icon.Freeze();
                return icon;
            }
            finally
            {
                DestroyIcon(large[0]);
            }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern uint ExtractIconEx(string file, int iconIndex, IntPtr[] largeIcons, IntPtr[] smallIcons, uint icons);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr icon);
    }
}
