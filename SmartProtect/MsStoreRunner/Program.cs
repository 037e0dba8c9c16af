using System;
using System.Windows;
using SmartProtect;

namespace MsStoreRunner
{
    /// <summary>
    /// Started by Protector from the temp folder: shows a small window, whose handle the Store's
    /// purchase dialog takes, runs the Store purchase and closes.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var app = new Application();
            var window = new Window()
            {
                Title = "LorvoTia",
                Width = 320,
                Height = 120,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            window.ContentRendered += (sender, e) =>
            {
                Protector.Instance.Store_Unlock();
                window.Close();
            };
            app.Run(window);
        }
    }
}
