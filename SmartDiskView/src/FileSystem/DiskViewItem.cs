using System;
using System.Collections.Generic;
using System.IO;

namespace SmartDiskView.FileSystem
{
    /// <summary>
    /// One folder of a scanned drive with the bytes of all files below it and its sub-folders.
    /// </summary>
    public class DiskViewItem
    {
        /// <summary>
        /// Hidden and system files count; of the reparse points, ScanFolder skips only links and
        /// junctions, so that the scan follows none of them.
        /// </summary>
        private static readonly EnumerationOptions ScanOptions = new EnumerationOptions()
        {
            AttributesToSkip = 0,
            IgnoreInaccessible = true
        };

        /// <summary>
        /// The full path; a drive root's path is the drive name, such as C:\.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// The folder's own name; the drive name for a drive root.
        /// </summary>
        public string OwnPath { get; private set; }

        public long Size { get; private set; }

        /// <summary>
        /// Null for the root of a scan.
        /// </summary>
        public DiskViewItem Parent { get; private set; }

        public List<DiskViewItem> Children { get; } = new List<DiskViewItem>();

        private DiskViewItem(string path, DiskViewItem parent)
        {
            Path = path;
            Parent = parent;
            OwnPath = parent == null ? path : System.IO.Path.GetFileName(path);
        }

        /// <summary>
        /// Scans the folder tree below path; folders that may not be read count as empty.
        /// </summary>
        public static DiskViewItem Scan(string path)
        {
            var root = new DiskViewItem(path, null);
            root.ScanFolder();
            return root;
        }

        private void ScanFolder()
        {
            try
            {
                foreach (FileSystemInfo entry in new DirectoryInfo(Path).EnumerateFileSystemInfos("*", ScanOptions))
                {
                    if (entry.Attributes.HasFlag(FileAttributes.ReparsePoint) && entry.LinkTarget != null)
                        continue;
                    if (entry is FileInfo file)
                    {
                        Size += file.Length;
                        continue;
                    }
                    var child = new DiskViewItem(entry.FullName, this);
                    child.ScanFolder();
                    Children.Add(child);
                    Size += child.Size;
                }
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is IOException)
            {
                // a folder that may not be read keeps what was counted so far
            }
        }
    }
}
