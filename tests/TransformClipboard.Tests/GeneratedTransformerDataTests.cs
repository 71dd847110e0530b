/*
 * Checks the character and date-format data that CharReplacerLib and DateReplacerLib read from
 * their shipped files.
 */
using Xunit;

namespace TransformClipboard.Tests
{
    public class GeneratedTransformerDataTests
    {
        [Fact]
        public void ShippedCharacterSetsAreRead()
        {
            var lib = CharReplacerLib.Instance;
            Assert.Equal("Left Double Quote", lib.CharName("\u201C"));
            Assert.Equal("Space", lib.CharName(" "));
            // A character with no entry, such as x, comes back unchanged.
            Assert.Equal("x", lib.CharName("x"));
            Assert.Equal(new[] { " ", "\u00A0", "\u2002", "\u2003", "\u2009" }, lib.ReplaceChars["Spaces"]);
        }

        [Fact]
        public void CharNumbersAreHex()
        {
            // Each character becomes 0x and its code in upper-case hex, and the codes are joined
            // by commas with no spaces.
            Assert.Equal("0x41", CharReplacerLib.CharNumbers("A"));
            Assert.Equal("0x41,0x2014", CharReplacerLib.CharNumbers("A\u2014"));
        }

        [Fact]
        public void ShippedDateFormatsAreRead()
        {
            Assert.Equal(new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "MM/dd/yyyy", "dd MMMM yyyy", "yyyyMMdd" }, DateReplacerLib.GetOutputFormats());
        }
    }
}
