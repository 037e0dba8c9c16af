using SmartProtect;
using Xunit;

namespace LorvoTia.Tests
{
    public class ProtectorTests
    {
        [Fact]
        public void WithoutLicenceEntryTheStateIsLocked()
        {
            // No licence entry exists in a test run, so Locked is expected.
            Assert.Equal(Protector.eProtectState.Locked, Protector.Instance.State);
        }
    }
}
