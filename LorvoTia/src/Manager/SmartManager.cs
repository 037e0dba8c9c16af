using System;
using System.Collections.Generic;
using LorvoTia.Core.Interfaces;
using ProcessViewer;
using SmartCheck;
using SmartDiskView;
using UninstallWizard;

namespace LorvoTia.Manager
{
  class SmartManager
  {
    #region Singleton

    private static readonly Lazy<SmartManager> instance =
    new Lazy<SmartManager>(() => new SmartManager());

    public static SmartManager Instance => instance.Value;

    /// <summary>
    /// Starts each tool's check once.
    /// </summary>
    private SmartManager()
    {
      foreach (var smartTool in SmartTools)
        smartTool.StartCheck();
    }
    #endregion

    /// <summary>
    /// The tools in the order of the menu.
    /// </summary>
    public List<SmartToolBase> SmartTools { get; } = new List<SmartToolBase>()
    {
      new SmartCheckBase(),
      new UninstallWizardBase(),
      new ProcessViewerBase(),
      new SmartDiskViewBase()
    };
  }
}
