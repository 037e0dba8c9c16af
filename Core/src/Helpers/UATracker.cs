using System;

namespace LorvoTia.Core.Helpers
{
    /// <summary>
    /// Stand-in for the usage analytics service, which cannot be had here: it sends nothing and
    /// only logs the events it would send.
    /// </summary>
    public class UATracker
    {
        private static readonly Lazy<UATracker> instance = new Lazy<UATracker>(() => new UATracker());

        public static UATracker Instance => instance.Value;

        private UATracker()
        {
        }

        public void Track_SC_Details(string smartCheckId)
        {
            Logger.Instance.Trace("UATracker stand-in, would send: SmartCheck details " + smartCheckId);
        }

        public void Close()
        {
            Logger.Instance.Trace("UATracker stand-in, would close the session");
        }
    }
}
