using System.Windows;

namespace LorvoTia.Core
{
    /// <summary>
    /// Message boxes callable from any thread: they go through ShowMessageBox, which the main
    /// window hands to its Dispatcher, and are shown directly when nobody subscribed.
    /// </summary>
    public static class MessageBox
    {
        public delegate MessageBoxResult Delegate_Show(string text, string title, MessageBoxButton buttons, bool showBackup);

        public static event Delegate_Show ShowMessageBox;

        /// <summary>
        /// Shows the box on the calling thread, which must be the UI thread.
        /// </summary>
        public static MessageBoxResult ShowDispatched(string text, string title, MessageBoxButton buttons, bool showBackup)
        {
            return System.Windows.MessageBox.Show(text, title, buttons);
        }

        public static void WorkingThreadShowInformation(string text, string title)
        {
            Show(text, title, MessageBoxButton.OK, false);
        }

        public static MessageBoxResult WorkingThreadShowConfirmation(string text, string title, bool showBackup)
        {
            return Show(text, title, MessageBoxButton.OKCancel, showBackup);
        }

        private static MessageBoxResult Show(string text, string title, MessageBoxButton buttons, bool showBackup)
        {
            Delegate_Show handler = ShowMessageBox;
            if (handler != null)
                return handler(text, title, buttons, showBackup);
            return ShowDispatched(text, title, buttons, showBackup);
        }
    }
}
