/*
 * Checks that CommandLineDictionary splits a command line into switches and answers lookups in any
 * case.
 */
using Toolkit;
using Xunit;

namespace TransformClipboard.Tests
{
    public class CommandLineDictionaryTests
    {
        [Fact]
        public void SwitchesAreParsedWithValues()
        {
            // Keys are stored upper-case without the slash, and a switch without a colon maps to
            // an empty string. In "/k:v w" the space and the next word stay in the value, so there
            // are three entries.
            var switches = new CommandLineDictionary("/install /Test /k:v w");
            Assert.Equal(3, switches.Count);
            Assert.Equal("", switches["INSTALL"]);
            Assert.True(switches.ContainsKey("TEST"));
            Assert.Equal("v w", switches["K"]);
        }

        [Fact]
        public void InstallSwitchIsFoundInAnyCase()
        {
            Assert.True(new CommandLineDictionary("/install").ContainsKeyCaseInsensitive("/INSTALL"));
            Assert.True(new CommandLineDictionary("/Install").ContainsKeyCaseInsensitive("/INSTALL"));
            // A trailing colon on the searched name still matches, and an empty command line
            // matches nothing.
            Assert.True(new CommandLineDictionary("/INSTALL").ContainsKeyCaseInsensitive("/install:"));
            Assert.False(new CommandLineDictionary("/install").ContainsKeyCaseInsensitive("/UNINSTALL"));
            Assert.False(new CommandLineDictionary("").ContainsKeyCaseInsensitive("/INSTALL"));
        }
    }
}
