using System.Collections.Generic;
using System.IO;
using SmartCheck;

namespace SmartCleaner
{
    /// <summary>
    /// The files in the user's temp folder; the fix deletes them, skipping files in use.
    /// </summary>
    public class SmartCleanerBase : IssueCheckBase
    {
        public SmartCleanerBase()
            : base("SmartCleaner", SmartCheck.Properties.Resources.SmartCleanerDisplayName, SmartCheck.Properties.Resources.SmartCleanerDescription)
        {
        }

        protected override List<string> Find()
        {
            return FileCleaner.FindFiles(new[] { Path.GetTempPath() });
        }

        protected override int Fix(List<string> found)
        {
            return FileCleaner.DeleteFiles(found);
        }
    }
}
