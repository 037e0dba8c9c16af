using System;

namespace LorvoTia.Manager
{
  class SmartManager
  {
    #region Singleton

    private static readonly Lazy<SmartManager> instance =
    new Lazy<SmartManager>(() => new SmartManager());

    public static SmartManager Instance => instance.Value;

    private SmartManager()
    {
    }
    #endregion
  }
}
