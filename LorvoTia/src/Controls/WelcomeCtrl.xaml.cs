using System;
using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core.Helpers;

namespace LorvoTia.Controls
{
  /// <summary>
  /// The welcome panel: name, version, copyright and the homepage, EULA and terms links.
  /// </summary>
  public partial class WelcomeCtrl : UserControl
  {
    public WelcomeCtrl()
    {
      InitializeComponent();
      // The bitness is the process's: a 32-bit process on 64-bit Windows shows x86.
      Version.Text = string.Format(Properties.Resources.InfoVersion, Globals.MainExeVersion, Environment.Is64BitProcess ? "x64" : "x86");
    }

    private void Homepage_Click(object sender, RoutedEventArgs e)
    {
      // Opened through the shell in the default browser.
      Globals.OpenUrl(Properties.Resources.InfoUrlHttp);
    }

    private void Eula_Click(object sender, RoutedEventArgs e)
    {
      Globals.OpenUrl(Properties.Resources.InfoEULAHttp);
    }

    private void Agb_Click(object sender, RoutedEventArgs e)
    {
      Globals.OpenUrl(Properties.Resources.InfoAGBHttp);
    }
  }
}
