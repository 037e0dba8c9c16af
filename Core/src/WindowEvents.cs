using System;

namespace LorvoTia.Core
{
    /// <summary>
    /// Asks every unlockable window, the main window first, to check the licence again.
    /// </summary>
    public static class UnlockableWindow
    {
        public static event Action CheckIfUnlockedMainWindow;

        public static void CheckIfUnlocked()
        {
            CheckIfUnlockedMainWindow?.Invoke();
        }
    }

    /// <summary>
    /// Asks the main window to play its firework.
    /// </summary>
    public static class Firework
    {
        public static event Action DispatchFire;

        public static void Fire()
        {
            DispatchFire?.Invoke();
        }
    }

    /// <summary>
    /// Asks the main window to show the smart tool with the given Id.
    /// </summary>
    public static class WindowManager
    {
        public static event Action<string> DispatchShowWindow;

        public static void ShowWindow(string toolId)
        {
            DispatchShowWindow?.Invoke(toolId);
        }
    }
}
