using System.Windows;
using System.Windows.Controls;
using SmartProtect;

namespace LorvoTia.Controls
{
  /// <summary>
  /// The title, the Pro mark and the tool menu.
  /// </summary>
  public partial class HeadlineCtrl : UserControl
  {
    public HeadlineCtrl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Shows the Pro mark while the licence is unlocked.
    /// </summary>
    public void CheckIfUnlocked()
    {
      ProMark.Visibility = Protector.Instance.State == Protector.eProtectState.Unlocked ? Visibility.Visible : Visibility.Collapsed;
    }
  }
}
