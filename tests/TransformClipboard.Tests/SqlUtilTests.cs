/*
 * Checks SqlUtil's helpers that move quoted text and comments into numbered placeholders and put
 * them back, and those that wrap the source query in a comment.
 */
using Toolkit;
using Xunit;

namespace TransformClipboard.Tests
{
    public class SqlUtilTests
    {
        [Fact]
        public void QuotedTextAndCommentsAreHiddenAndPutBack()
        {
            var sql = "SELECT TOP 5 a + b, 'x y', {fn NOW()} /* note */\nFROM t WHERE c = \"{0}\" -- sum";
            var str = sql;
            // The trailing line comment becomes {0}, then the single-quoted string, the block
            // comment and the double-quoted text take {1} to {3} in order. Braces left in the text
            // and inside the hidden pieces are doubled, so the result stays a valid format string
            // and restoring it gives the exact input.
            var hidden = SqlUtil.RemoveQuotedTextToOrdinalCollection(ref str);

            Assert.Equal(new[] { "-- sum", "'x y'", "/* note */", "\"{{0}}\"" }, hidden);
            Assert.Equal("SELECT TOP 5 a + b, {1}, {{fn NOW()}} {2}\nFROM t WHERE c = {3} {0}", str);

            SqlUtil.ReplaceQuotedTextToOrdinalCollection(ref str, hidden);
            Assert.Equal(sql, str);
        }

        [Fact]
        public void OriginalQueryIsAppendedAndRemoved()
        {
            var str = "SELECT a FROM t FETCH FIRST 5 ROWS ONLY";
            SqlUtil.AppendOriginalQuery(ref str, "SELECT TOP 5 a FROM t");
            Assert.Contains("SELECT TOP 5 a FROM t", str);

            SqlUtil.RemoveOriginalQuery(ref str);
            Assert.Equal("SELECT a FROM t FETCH FIRST 5 ROWS ONLY", str);

            // A block comment in the original neither ends the wrapper nor stops its removal.
            SqlUtil.AppendOriginalQuery(ref str, "SELECT TOP 5 a /* the a */ FROM t");
            Assert.EndsWith("FROM t" + SqlUtil.NL + "*/", str);
            Assert.Equal(1, str.Split(new[] { "*/" }, System.StringSplitOptions.None).Length - 1);
            SqlUtil.RemoveOriginalQuery(ref str);
            Assert.Equal("SELECT a FROM t FETCH FIRST 5 ROWS ONLY", str);
        }
    }
}
