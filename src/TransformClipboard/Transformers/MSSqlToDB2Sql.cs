/*
 * Rewrites simple SQL Server queries into DB2 syntax. "+" becomes "||" and square brackets are
 * stripped. A TOP n after the first SELECT is removed and FETCH FIRST n ROWS ONLY is appended. A
 * READ UNCOMMITTED isolation statement is removed and WITH UR FOR READ ONLY is appended. Quoted
 * text and the original query pass through the same Toolkit.SqlUtil calls as the DB2-to-MS
 * transformer.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TransformClipboard.Transformers
{
    public class MSSqlToDB2Sql : TextTransformerBase
    {
        public MSSqlToDB2Sql()
            : base("CODE_SQL", "MS SQL to DB2 SQL", "Attempt to change the SQL format.  Note, this only works against extremely simple SQL statements.")
        {
            AdditionalIndicators = TransformerFlags.Beta;
        }

        public override void Transform(ref string str)
        {
            Toolkit.SqlUtil.RemoveOriginalQuery(ref str);
            var orig = str;
            List<string> stringContents = Toolkit.SqlUtil.RemoveQuotedTextToOrdinalCollection(ref str);

            str = str.Replace("+", "||").Replace("[", "").Replace("]", "");

            Regex no_lock = new Regex(@"\bSET\s+TRANSACTION\s+ISOLATION\s+LEVEL\s+READ\s+UNCOMMITTED(;)?\s+",
                RegexOptions.Multiline | RegexOptions.IgnoreCase);
            Regex top_limit = new Regex(@"\bselect\s+(top\s+(\d+))\s+",
                RegexOptions.Multiline | RegexOptions.IgnoreCase);

            // Both matches are taken before any edit; when both succeed, FETCH FIRST ends up
            // before WITH UR at the end of the text.
            var noLockMatch = no_lock.Match(str);
            var topLimitMatch = top_limit.Match(str);

            if (topLimitMatch != null && topLimitMatch.Success)
            {
                // Replace the "top X" with the DB2 limit clause.
                str = top_limit.Replace(str, "SELECT ", 1);
                // Trailing spaces, line breaks, tabs and semicolons are cut first so the appended
                // clause follows the statement text.
                str = str.TrimEnd(' ', '\r', '\n', '\t', ';') + NL + " FETCH FIRST " + topLimitMatch.Groups[2].Value + " ROWS ONLY ";
            }

            if (noLockMatch != null && noLockMatch.Success)
            {
                str = no_lock.Replace(str, "", 1);
                str = str.TrimEnd(' ', '\r', '\n', '\t', ';') + NL + " WITH UR FOR READ ONLY ";
            }
            Toolkit.SqlUtil.ReplaceQuotedTextToOrdinalCollection(ref str, stringContents);
            Toolkit.SqlUtil.AppendOriginalQuery(ref str, orig);
        }

        static readonly string NL = Environment.NewLine;
    }
}
