using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core.GUIs;

namespace LorvoTia.Core
{
    /// <summary>
    /// Shows a control in a modal window owned by the main window; the main window's Tag is
    /// "modal" while it is open.
    /// </summary>
    public static class Dialogs
    {
        /// <summary>
        /// The window is sized to its content.
        /// </summary>
        public static void ShowModal(Control ctrl, string title)
        {
            var window = new ModalWindow(ctrl, title) { SizeToContent = SizeToContent.WidthAndHeight };
            Show(window);
        }

        /// <summary>
        /// The window takes the given shares of the main window's width and height.
        /// </summary>
        public static void ShowModal(Control ctrl, string title, double widthShare, double heightShare)
        {
            var window = new ModalWindow(ctrl, title);
            Window main = Application.Current?.MainWindow;
            if (main != null)
            {
                window.Width = main.ActualWidth * widthShare;
                window.Height = main.ActualHeight * heightShare;
            }
            Show(window);
        }

        private static void Show(ModalWindow window)
        {
            Window main = Application.Current?.MainWindow;
            if (main == null || !main.IsVisible)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.ShowDialog();
                return;
            }
            window.Owner = main;
            object tag = main.Tag;
            main.Tag = "modal";
            window.ShowDialog();
            main.Tag = tag;
        }
    }
}
