using System.Collections.Generic;
using SmartCheck;

namespace BrowserCleaner
{
    /// <summary>
    /// The files in the browsers' cache folders; the fix deletes them.
    /// </summary>
    public class BrowserCleanerBase : IssueCheckBase
    {
        public BrowserCleanerBase()
            : base("BrowserCleaner", SmartCheck.Properties.Resources.BrowserCleanerDisplayName, SmartCheck.Properties.Resources.BrowserCleanerDescription)
        {
        }

        protected override List<string> Find()
        {
            return FileCleaner.FindFiles(BrowserCaches.Folders());
        }

        protected override int Fix(List<string> found)
        {
            return FileCleaner.DeleteFiles(found);
        }
    }
}
