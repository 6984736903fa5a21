using Xunit;

namespace Ellemex.Framework.SmmBasics.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Runs()
        {
            Assert.Equal("a/b", Ellemex.Framework.Toolkit.IO.FileHelper.NormalizePath("a//./c/../b/"));
        }
    }
}
