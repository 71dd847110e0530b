using Xunit;

namespace TransformClipboard.Tests
{
    public class ShortcutHelperTests
    {
        [Fact]
        public void ShortcutNamesTakeStrayUnderscores()
        {
            // The shell link itself needs Windows; the name is built before it, whatever the underscores.
            Assert.Null(Record.Exception(() => ShortcutHelper.CreateDesktopShortcutToMe("_STRINGS__TRIM_", "WEB_URL_ENCODE")));
        }
    }
}
