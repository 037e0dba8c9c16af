/*
 * Hosts the app's current tool in a content control and reacts to events raised elsewhere: message
 * box requests, fireworks, unlock checks and a finished update download. Message boxes and
 * fireworks are run through the window's Dispatcher so code on other threads can trigger them. The
 * Pro overlay (ProGrid) is shown or hidden from the Protector state, and a darkening overlay
 * covers the window while it is inactive during the unlock flow. When loading, it sets the Pro
 * button image, wires up the tools menu and decides whether to show the welcome dialog.
 */
using SmartProtect;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using LorvoTia.Controls;
using LorvoTia.Core;
using LorvoTia.Core.Helpers;
using MessageBox = LorvoTia.Core.MessageBox;
using Protector = SmartProtect.Protector;

namespace LorvoTia
{
  public partial class MainWindow : Window
  {
    #region Constructor
    public MainWindow()
    {
      InitializeComponent();

      FontFamily = Fonts.Default;

      Loaded += MainWindow_Loaded;

      // These handlers attach to events of other classes, so those classes can reach this window
      // without holding a reference to it.
      MessageBox.ShowMessageBox += MessageBox_ShowMessageBox;
      Core.Firework.DispatchFire += ShowFirework;
      UnlockableWindow.CheckIfUnlockedMainWindow += CheckIfUnlocked;
      helpers.Updater.Instance.DownloadComplete += UpdateDownloadComplete;
      Closing += MainWindow_Closing;

      Deactivated += MainWindow_Deactivated;
      Activated += MainWindow_Activated;
    }

    private void MainWindow_Activated(object sender, EventArgs e)
    {
      Darken (false);
    }

    private void MainWindow_Deactivated(object sender, EventArgs e)
    {
      // Tag is "modal" only while BtnPro_Click is running, so the window darkens only when
      // unlocking takes focus away; MainWindow_Activated removes the darkening again.
      if ((string)Tag == "modal")
        Darken(true);
    }

    private void MainWindow_Closing(object sender, CancelEventArgs e)
    {
      try
      {
        UATracker.Instance?.Close();
      }
      catch (Exception _e) { Logger.Instance.Exception(_e, "Error UA Tracker Close", showMessageBox: false, showBackup: false); }
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
      BtnPro.ImgSrc = new BitmapImage(new Uri(Path.Combine(Globals.AbsoluteResourcesDirectory, "BtnPro.png")));
      CheckIfUnlocked();

      // additionally wire up the smarttools menu change
      Headline.SmartToolsMenu.ShowSmartTool += SmartToolsMenu_ShowSmartTool;

      ShowWelcomeDlg();
    }

    private void ShowWelcomeDlg()
    {
      // A Locked user sees it at most every ten days, below; any other user at every start.
      if (Protector.Instance.State != Protector.eProtectState.Locked)
        Dialogs.ShowModal(new WelcomeCtrl(), Application.Current.MainWindow.Title);

      // A Locked user is shown the dialog only after the stored timestamp is more than ten days
      // old or cannot be parsed.
      if (Protector.Instance.State == Protector.eProtectState.Locked)
      {
        var lastDlgTimeStr = AppSettings.GetSetting("welcomeDlgLastTime", "0");

        DateTime zeit = DateTime.MinValue;
        var valDate = DateTime.TryParse(lastDlgTimeStr, out zeit);

        // Days counts whole days only, so 10 days and 23 hours gives 10.
        var diffDays = (DateTime.Now - zeit).Days;


        // Example: last shown 11 days ago gives 11 > 10, so the dialog is shown and the time is
        // stored; at exactly 10 days it is skipped.
        if (!valDate || diffDays > 10)
        {
          AppSettings.SetSetting("welcomeDlgLastTime", DateTime.Now.ToString());
          Dialogs.ShowModal(new WelcomeCtrl(), Application.Current.MainWindow.Title);
        }
      }        
    }

    private void UpdateDownloadComplete(object sender, AsyncCompletedEventArgs e)
    {
      // ExecuteUpdate starts the downloaded installer if the file exists; the app shuts down
      // whatever that call returns.
      helpers.Updater.Instance.ExecuteUpdate();
      Application.Current.Shutdown();
    }

    private void SmartToolsMenu_ShowSmartTool(object sender, SmartToolsMenu.ShowSmartToolEventArgs e)
    {
      // Swapping the content replaces the tool on screen; the Pro overlay covers it only for a Pro
      // tool while still Locked.
      CurrentCtrl = e.Ctrl;

      // change protect image
      if (e.IsProTool && Protector.Instance.State == Protector.eProtectState.Locked)
        ProGrid.Visibility = Visibility.Visible;
      else
        ProGrid.Visibility = Visibility.Collapsed;

    }

    #region Properties
    public Control CurrentCtrl
    {
      get { return (Control)ContentCtrl.Content; }
      set { ContentCtrl.Content = value; }
    }

    #endregion Properties

    #endregion Constructor

    #region Event Handlers
    private MessageBoxResult MessageBox_ShowMessageBox(string text, string title, MessageBoxButton buttons, bool showBackup)
    {
      // Dispatcher.Invoke runs synchronously on the UI thread, so a worker-thread caller blocks
      // until the user answers and gets the result back through the cast.
      return (MessageBoxResult)Dispatcher.Invoke(new MessageBox.Delegate_Show(Event_ShowMessageBox), new object[] { text, title, buttons, showBackup});
    }

    private MessageBoxResult Event_ShowMessageBox(string text, string title, MessageBoxButton buttons, bool showBackup)
    {
      return MessageBox.ShowDispatched(text, title, buttons, showBackup);
    }

    private void ShowFirework()
    {
      // Runs StartFire on the UI thread no matter which thread raised DispatchFire.
      Dispatcher.Invoke(Firework.StartFire);
    }

    private void BtnPro_Click(object sender, RoutedEventArgs e)
    {
      // Marks the window so that losing focus during Unlock darkens it; cleared at the end.
      Tag = "modal";
      var cursor = Cursor;
      Cursor = Cursors.Wait;
      // The wait cursor stays until Unlock returns; a successful unlock fires the firework before
      // the UI is refreshed.
      if (Protector.Instance.Unlock())
        Core.Firework.Fire();
      CheckIfUnlocked();

      Cursor = cursor;
      Tag = "";
    }
    #endregion Event Handlers

    #region Unlock Methods
    public void CheckIfUnlocked()
    {
      // This only hides the overlay; it is made visible in SmartToolsMenu_ShowSmartTool.
      if (Protector.Instance.State == Protector.eProtectState.Unlocked)
        ProGrid.Visibility = Visibility.Collapsed;

      Headline.CheckIfUnlocked();
    }

    public void Darken(bool SetActive = true)
    {
      if (SetActive)
        DarkenGrid.Visibility = Visibility.Visible;
      else
        DarkenGrid.Visibility = Visibility.Collapsed;

    }

    #endregion Unlock
  }
}
