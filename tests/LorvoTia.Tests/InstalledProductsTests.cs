using LorvoTia.Core.Helpers;
using Xunit;

namespace LorvoTia.Tests
{
    public class InstalledProductsTests
    {
        [Fact]
        public void TheDeepestInstallLocationOwnsAFolderAndItsQueueIsTakenOnce()
        {
            // The quotes and trailing slash on the first location must not stop it from owning
            // /opt/suite/toolbox.
            InstalledProducts.AddProduct(@"HKEY_LOCAL_MACHINE\Uninstall\Suite", "\"/opt/suite/\"", "Suite");
            InstalledProducts.AddProduct(@"HKEY_LOCAL_MACHINE\Uninstall\SuiteTool", "/opt/suite/tool", "Suite Tool");

            Assert.Equal("Suite Tool", InstalledProducts.GetProductForPath("/opt/suite/tool/bin"));
            // Paths are matched by whole folder name: toolbox is not under tool, and /opt/suit
            // matches no product.
            Assert.Equal("Suite", InstalledProducts.GetProductForPath("/opt/suite/toolbox"));
            Assert.Null(InstalledProducts.GetProductForPath("/opt/suit"));

            InstalledProducts.QueueUninstall("/opt/suite/tool");
            Assert.Equal(@"HKEY_LOCAL_MACHINE\Uninstall\SuiteTool", InstalledProducts.GetQueuedProduct());
            // A queued product is handed out only once.
            Assert.Null(InstalledProducts.GetQueuedProduct());
        }
    }
}
