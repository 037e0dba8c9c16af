using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using LorvoTia.Core.Helpers;
using LorvoTia.Properties;

namespace LorvoTia
{
  public partial class App : Application
  {
    #region Constructor

    public App()
    {
      if (!mutex.WaitOne(TimeSpan.Zero, true))
      {
        ActivateRunningInstance();
        Application.Current.Shutdown();
      }
      else
      {
        SplashScreen ss = new SplashScreen(Assembly.GetExecutingAssembly(), "resources/splash.png");
        ss.Show(true);

        // hook up unhandled exception
        DispatcherUnhandledException += App_DispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

        CheckWorkingDir();

        if (!string.IsNullOrEmpty(Globals.CommandLineArgs.Language))
        {
          var ni = new CultureInfo(Globals.CommandLineArgs.Language);
          Thread.CurrentThread.CurrentCulture = ni;
          Thread.CurrentThread.CurrentUICulture = ni;
        }

        Logger.Instance.Trace(Globals.MainExePath + " in " + Directory.GetCurrentDirectory());
        Logger.Instance.Trace("Is64BitProcess: " + Environment.Is64BitProcess.ToString());
        Logger.Instance.Trace("Is64BitOperatingSystem: " + Environment.Is64BitOperatingSystem.ToString());

        Logger.Instance.Trace("Version: " + Globals.MainExeVersion);
        Logger.Instance.Trace("Commandline: " + Environment.CommandLine);

        Exit += new ExitEventHandler(App_Exit);
        Activated += App_Activated;
      }
    }
    private void ActivateRunningInstance()
    {
      Process[] mainProcess = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Globals.MainExePath));
      if (mainProcess.Length > 0)
      {
        foreach (var p in mainProcess)
          if (p.Id != Process.GetCurrentProcess().Id)
            SetForegroundWindow(p.MainWindowHandle);
      }
    }
    #endregion

    #region Event handlers
    private void App_Exit(object sender, ExitEventArgs e)
    {
      mutex.ReleaseMutex();
    }

    /// <summary>
    /// Once the main window is up: checks for an update and offers to download it.
    /// </summary>
    private async void App_Activated(object sender, EventArgs e)
    {
      Activated -= App_Activated;
      await CheckForUpdate();
      if (helpers.Updater.Instance.IsUpdateAvailable
        && MessageBox.Show(LorvoTia.Properties.Resources.AutoUpdateText, LorvoTia.Properties.Resources.AutoUpdateTitle, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
        await helpers.Updater.Instance.StartDownload();
    }
    #endregion

    #region Methods

    async System.Threading.Tasks.Task CheckForUpdate()
    {
#if !DEBUG
      await helpers.Updater.Instance.IsUpdateAvailableCheckAsync();
#endif
    }

    private void SetCulture(string culture)
    {
      Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
    }

    private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      Logger.Instance.Exception(e.Exception, "Crash with Exception (MainThread): ", showMessageBox: true, showBackup: true);
    }

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      Logger.Instance.Exception((Exception)e.ExceptionObject, "Crash with Exception (WorkerThread): ", showMessageBox: true, showBackup: true);
    }

    private void TaskScheduler_UnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
    {
      Logger.Instance.Exception(e.Exception, "Crash with Exception (TaskScheduler) : ", showMessageBox: true, showBackup: true);
    }

    private static string GetSplashScreenFileName()
    {
      var scale = AppSettings.ScalingFactor;
      var splashFileFormat = @"SplashScreen\" + AppSettings.PatchID + @"\SplashScreen_{0}.png";

      var splashFile = string.Format(splashFileFormat, 100);
      if (scale >= 2.0)
        splashFile = string.Format(splashFileFormat, 200);
      return splashFile;
    }
    private void CheckWorkingDir()
    {
      // check if working dir is different to exe dir
      // e.g. start from normal user will wrong working dir
      var mainExeDir = Path.GetDirectoryName(Globals.MainExePath);
      var currentDir = Directory.GetCurrentDirectory();
      if (mainExeDir.ToLower() != currentDir.ToLower())
        Directory.SetCurrentDirectory(mainExeDir);
    }

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);
    #endregion

    #region Data
    private static Mutex mutex = new Mutex(true, "{63F7206B-76D5-4709-A5DE-BF935299250D}");
    #endregion
  }
}
