using System.Windows.Media;
using MediaColor = System.Windows.Media.Color;

namespace LorvoTia.Core
{
    /// <summary>
    /// The program's palette; brushes are frozen so that any thread and any default value can use them.
    /// </summary>
    public static class Colors
    {
        public static readonly MediaColor Green = MediaColor.FromRgb(0x4C, 0xAF, 0x50);
        public static readonly MediaColor GreyLight = MediaColor.FromRgb(0xE6, 0xE6, 0xE6);
        /// <summary>
        /// Green's RGB, fully transparent.
        /// </summary>
        public static readonly MediaColor GreenAlpha00 = MediaColor.FromArgb(0x00, 0x4C, 0xAF, 0x50);
        /// <summary>
        /// Green's RGB with alpha 0x33, 51 of 255, about 20 percent opaque.
        /// </summary>
        public static readonly MediaColor GreenAlpha02 = MediaColor.FromArgb(0x33, 0x4C, 0xAF, 0x50);
        public static readonly MediaColor Red = MediaColor.FromRgb(0xE5, 0x39, 0x35);
        public static readonly MediaColor Grey = MediaColor.FromRgb(0x9E, 0x9E, 0x9E);
    }

    public static class Brushs
    {
        /// <summary>
        /// White with alpha 0x40, about a quarter opaque.
        /// </summary>
        public static readonly SolidColorBrush Bright = Create(MediaColor.FromArgb(0x40, 0xFF, 0xFF, 0xFF));
        public static readonly SolidColorBrush Dark = Create(MediaColor.FromRgb(0x75, 0x75, 0x75));
        public static readonly SolidColorBrush Foreground = Create(MediaColor.FromRgb(0x21, 0x21, 0x21));
        public static readonly SolidColorBrush GreyDark = Create(MediaColor.FromRgb(0x61, 0x61, 0x61));
        public static readonly SolidColorBrush GreyLight = Create(Colors.GreyLight);
        public static readonly SolidColorBrush Yellow = Create(MediaColor.FromRgb(0xFF, 0xEB, 0x80));
        public static readonly SolidColorBrush YellowHover = Create(MediaColor.FromRgb(0xFF, 0xF5, 0xC0));
        public static readonly SolidColorBrush BackgroundBright = Create(MediaColor.FromRgb(0xFA, 0xFA, 0xFA));
        public static readonly SolidColorBrush BlueDark = Create(MediaColor.FromRgb(0x1A, 0x37, 0x6C));

        internal static SolidColorBrush Create(MediaColor color)
        {
            var brush = new SolidColorBrush(color);
            // A frozen brush can be shared across threads and used as a default value; changing it
            // afterwards throws.
            brush.Freeze();
            return brush;
        }
    }

    public static class Fonts
    {
        public static readonly FontFamily Default = new FontFamily("Segoe UI");
        public static readonly FontFamily Bold = new FontFamily("Segoe UI Semibold");
    }
}
