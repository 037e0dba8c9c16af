using System.IO;
using SmartDiskView.FileSystem;
using Xunit;

namespace LorvoTia.Tests
{
    public class DiskViewItemTests
    {
        [Fact]
        public void ScanTotalsTheFilesBelowEachFolderAndFollowsNoLink()
        {
            string root = Directory.CreateTempSubdirectory("diskview").FullName;
            string outside = Directory.CreateTempSubdirectory("diskview-outside").FullName;
            try
            {
                File.WriteAllBytes(Path.Combine(outside, "big.bin"), new byte[1000]);
                File.WriteAllBytes(Path.Combine(root, "a.bin"), new byte[100]);
                string sub1 = Directory.CreateDirectory(Path.Combine(root, "sub1")).FullName;
                File.WriteAllBytes(Path.Combine(sub1, "b.bin"), new byte[200]);
                string sub2 = Directory.CreateDirectory(Path.Combine(sub1, "sub2")).FullName;
                File.WriteAllBytes(Path.Combine(sub2, ".c.bin"), new byte[300]); // hidden on Linux
                Directory.CreateSymbolicLink(Path.Combine(sub1, "link"), outside);
                // Neither link may be followed: 600 = 100 + 200 + 300, without the 1000 bytes that
                // both links point to.
                File.CreateSymbolicLink(Path.Combine(root, "filelink.bin"), Path.Combine(outside, "big.bin"));

                DiskViewItem item = DiskViewItem.Scan(root);

                Assert.Equal(600, item.Size);
                Assert.Null(item.Parent);
                Assert.Equal(root, item.Path);
                // Files are not children, and the directory link in sub1 is not one either, so
                // each level holds exactly one folder.
                DiskViewItem item1 = Assert.Single(item.Children);
                // 500 = 200 in sub1 plus 300 in sub2. The 300 includes the dot-named file.
                Assert.Equal(500, item1.Size);
                Assert.Equal("sub1", item1.OwnPath);
                Assert.Same(item, item1.Parent);
                DiskViewItem item2 = Assert.Single(item1.Children);
                Assert.Equal(300, item2.Size);
                Assert.Equal(sub2, item2.Path);
                Assert.Same(item1, item2.Parent);
                Assert.Empty(item2.Children);
            }
            finally
            {
                // Runs even when an assertion fails, so no temp folders are left behind.
                Directory.Delete(root, true);
                Directory.Delete(outside, true);
            }
        }
    }
}
