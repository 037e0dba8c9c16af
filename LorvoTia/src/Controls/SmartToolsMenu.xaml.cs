using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core;
using LorvoTia.Core.Controls;
using LorvoTia.Core.Interfaces;
using LorvoTia.Manager;

namespace LorvoTia.Controls
{
  /// <summary>
  /// One button per smart tool with its name and state text; a click asks for the tool's control.
  /// </summary>
  public partial class SmartToolsMenu : UserControl
  {
    public class ShowSmartToolEventArgs : EventArgs
    {
      public Control Ctrl { get; set; }
      public bool IsProTool { get; set; }
    }

    public delegate void ShowSmartToolEventHandler(object sender, ShowSmartToolEventArgs e);

    public event ShowSmartToolEventHandler ShowSmartTool;

    private bool alreadyLoaded;

    public SmartToolsMenu()
    {
      InitializeComponent();
      Loaded += SmartToolsMenu_Loaded;
    }

    /// <summary>
    /// The first tool is shown once everything has loaded, so the main window has subscribed.
    /// </summary>
    private void SmartToolsMenu_Loaded(object sender, RoutedEventArgs e)
    {
      if (alreadyLoaded)
        return;
      alreadyLoaded = true;

      foreach (var smartTool in SmartManager.Instance.SmartTools)
        AddButton(smartTool);

      WindowManager.DispatchShowWindow += ShowWindow;
      Dispatcher.BeginInvoke(new Action(() => Show(SmartManager.Instance.SmartTools[0])));
    }

    private void AddButton(SmartToolBase smartTool)
    {
      var name = new TextBlock() { Text = smartTool.Name, FontFamily = Fonts.Bold };
      var stateText = new TextBlock();
      var panel = new StackPanel() { Margin = new Thickness(12, 6, 12, 6) };
      panel.Children.Add(name);
      panel.Children.Add(stateText);
      var btn = new EasyColorBtn() { Content = panel, Tag = smartTool };
      btn.Click += (s, e) => Show(smartTool);
      MenuPanel.Children.Add(btn);

      // subscribed before the text is read, so a check that ends in between is not missed
      smartTool.StateChange += (s, e) => Dispatcher.BeginInvoke(new Action(() => stateText.Text = e.StateText));
      stateText.Text = smartTool.StateText;
    }

    /// <summary>
    /// Shows the tool with that Id (WindowManager.ShowWindow).
    /// </summary>
    private void ShowWindow(string toolId)
    {
      var smartTool = SmartManager.Instance.SmartTools.FirstOrDefault(t => t.Id == toolId);
      if (smartTool != null)
        Show(smartTool);
    }

    private void Show(SmartToolBase smartTool)
    {
      foreach (EasyColorBtn btn in MenuPanel.Children)
        btn.ColorDefault = btn.Tag == smartTool ? Colors.GreenAlpha02 : Colors.GreenAlpha00;
      ShowSmartTool?.Invoke(this, new ShowSmartToolEventArgs() { Ctrl = smartTool.Ctrl, IsProTool = smartTool.IsPro });
    }
  }
}
