using System;
using Xunit;

namespace TransformClipboard.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void NormalizeStringMakesShortcutCodes()
        {
            // Letters are upper-cased, and each run of other characters becomes one underscore.
            // Leading and trailing runs are dropped, so "  a-b!" gives A_B, and null gives an
            // empty string.
            Assert.Equal("A_B", Tools.NormalizeString("  a-b!"));
            Assert.Equal("WEB_TO_A_HREF_TAG", Tools.NormalizeString("WEB_To <A HREF> Tag"));
            Assert.Equal("", Tools.NormalizeString(null));
        }

        [Fact]
        public void UnescapePseudoEscapeSequencesOnlyWhenEnabled()
        {
            // With the flag set, \t becomes a tab, \l becomes Environment.NewLine, and \n and \r
            // become LF and CR. An unknown sequence such as \x is left as it is. With the flag off
            // the text is unchanged, and null gives an empty string.
            Assert.Equal("a\tb" + Environment.NewLine + "c\nd\r\\x", Tools.UnescapePseudoEscapeSequences(@"a\tb\lc\nd\r\x", true));
            Assert.Equal(@"a\tb", Tools.UnescapePseudoEscapeSequences(@"a\tb", false));
            Assert.Equal("", Tools.UnescapePseudoEscapeSequences(null, false));
        }

        [Fact]
        public void AppSettingsFallBackToTheirDefaults()
        {
            // The asserts need TEST_INT to read as 42, TEST_BOOL as true and TEST_LIST as four
            // items. Unparsable or missing settings return the default given, and a missing list
            // comes back empty.
            Assert.Equal(42, Tools.GetAppSettingInt("TEST_INT", 1));
            Assert.Equal(1, Tools.GetAppSettingInt("TEST_BAD_INT", 1));
            Assert.Equal(1, Tools.GetAppSettingInt("TEST_MISSING", 1));

            Assert.True(Tools.GetAppSettingBool("TEST_BOOL", false));
            Assert.True(Tools.GetAppSettingBool("TEST_BAD_BOOL", true));
            Assert.False(Tools.GetAppSettingBool("TEST_MISSING", false));

            Assert.Equal(new[] { "a", "b", "c", "d" }, Tools.GetAppSettingList("TEST_LIST"));
            Assert.Empty(Tools.GetAppSettingList("TEST_MISSING"));
        }

        [Fact]
        public void ToBoolNullableKnowsItsWords()
        {
            // Words are trimmed and matched in any case, and a bool passes through. Unknown, empty
            // or null input gives null.
            Assert.True(Tools.ToBoolNullable(" Y "));
            Assert.True(Tools.ToBoolNullable("on"));
            Assert.True(Tools.ToBoolNullable(true));
            Assert.False(Tools.ToBoolNullable("False"));
            Assert.False(Tools.ToBoolNullable("0"));
            Assert.Null(Tools.ToBoolNullable("maybe"));
            Assert.Null(Tools.ToBoolNullable(""));
            Assert.Null(Tools.ToBoolNullable(null));
        }

        [Fact]
        public void UnicodeSpacesAndLineBreaksBecomePlainOnes()
        {
            // Other characters, such as the CJK \u8239, stay as they are.
            Assert.Equal("a b c \u8239", Tools.NormalizeSpaces("a\u00A0b\u3000c\u2009\u8239"));
            Assert.Equal("a\nb\nc\u8232", Tools.NormalizeNewLines("a\u2028b\r\nc\u8232"));
        }

        [Fact]
        public void CompileDateIsTheDayTheAssemblyWasBuilt()
        {
            var assembly = typeof(Tools).Assembly;
            var written = System.IO.File.GetLastWriteTime(assembly.Location);
            // The result must fall within a day of the assembly file's last write time, so the
            // default(DateTime) passed in cannot pass the check.
            var compiled = Tools.GetCodeCompileDate(assembly, default(DateTime));
            Assert.InRange(compiled, written.AddDays(-1), written.AddDays(1));
        }
    }
}
