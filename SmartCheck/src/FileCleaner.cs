using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SmartCheck
{
    /// <summary>
    /// Finds and deletes the files below folders, for the checks that clean folders.
    /// </summary>
    public static class FileCleaner
    {
        private static readonly EnumerationOptions AllFiles = new EnumerationOptions()
        {
            RecurseSubdirectories = true,
            IgnoreInaccessible = true,
            AttributesToSkip = FileAttributes.ReparsePoint
        };

        /// <summary>
        /// Every file below the folders that exist; links are not followed.
        /// </summary>
        public static List<string> FindFiles(IEnumerable<string> folders)
        {
            return folders.Where(Directory.Exists).SelectMany(folder => Directory.EnumerateFiles(folder, "*", AllFiles)).ToList();
        }

        /// <summary>
        /// Deletes the files, skipping those in use or gone; returns how many it deleted.
        /// </summary>
        public static int DeleteFiles(IEnumerable<string> files)
        {
            int deleted = 0;
            foreach (string file in files)
            {
                try
                {
                    if (!File.Exists(file))
                        continue;
                    File.Delete(file);
                    deleted++;
                }
                catch (IOException)
                {
                    // in use
                }
                catch (System.UnauthorizedAccessException)
                {
                    // in use or protected
                }
            }
            return deleted;
        }
    }
}
