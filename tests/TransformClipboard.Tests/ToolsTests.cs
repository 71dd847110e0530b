using TransformClipboard;
using Xunit;

namespace TransformClipboard.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void NormalizeStringMakesShortcutCodes()
        {
            Assert.Equal("A_B", Tools.NormalizeString("  a-b!"));
            Assert.Equal("WEB_TO_A_HREF_TAG", Tools.NormalizeString("WEB_To <A HREF> Tag"));
        }
    }
}
