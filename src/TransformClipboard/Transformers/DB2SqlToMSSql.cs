/*
 * Rewrites a simple DB2 query into SQL Server syntax. "||" becomes "+", and a FETCH FIRST n ROWS
 * ONLY clause becomes TOP n after the first SELECT. FOR READ ONLY or WITH UR is dropped and
 * replaced by a leading READ UNCOMMITTED isolation statement. The text from
 * RemoveQuotedTextToOrdinalCollection is handed back to ReplaceQuotedTextToOrdinalCollection after
 * the rewrites, and the text as it stood before that removal goes to AppendOriginalQuery.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TransformClipboard.Transformers
{
    public class DB2SqlToMSSql : TextTransformerBase
    {
        public DB2SqlToMSSql()
            : base("CODE_SQL", "DB2 SQL to MS SQL", "Attempt to change the SQL format.  Note, this only works against extremely simple SQL statements.")
        { 
            AdditionalIndicators = TransformerFlags.Beta; 
        }

        public override void Transform(ref string str)
        {
            Toolkit.SqlUtil.RemoveOriginalQuery(ref str);
            var orig = str;
            List<string> stringContents = Toolkit.SqlUtil.RemoveQuotedTextToOrdinalCollection(ref str);

            str = str.Replace("||", "+");

            Regex toplimit = new Regex(@"\bfetch\s+first\s+(\d+)\s+rows\s+only\b",
                RegexOptions.Multiline | RegexOptions.IgnoreCase);
            Regex ur = new Regex(@"\bfor\s+read\s+only\b|\bwith\s+ur\b",
                RegexOptions.Singleline | RegexOptions.IgnoreCase);
            Regex sel = new Regex(@"(\bselect\s+)",
                RegexOptions.Multiline | RegexOptions.IgnoreCase);

            var topLimitMatch = toplimit.Match(str);
            var readOnlyMatch = ur.Match(str);
            var selectMatch = sel.Match(str);

            // Example: "select a from t fetch first 5 rows only" becomes "select  TOP 5 a from t
            // ", since the whole matched clause is removed and $1 keeps the original select with
            // its trailing space.
            if (topLimitMatch != null && topLimitMatch.Success)
            {
                str = str.Replace(topLimitMatch.Value, "");
                if (selectMatch != null && selectMatch.Success)
                {
                    str = sel.Replace(str, "$1 TOP " + topLimitMatch.Groups[1].Value + " ", 1);
                }
            }

            // Only the first read-only match decides the text removed, but string Replace removes
            // every identical occurrence of it.
            if (readOnlyMatch != null && readOnlyMatch.Success)
            { 
                str = str.Replace(readOnlyMatch.Value, "");
                str = "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED;" + NL + NL + str;
            }
            Toolkit.SqlUtil.ReplaceQuotedTextToOrdinalCollection(ref str, stringContents);
            Toolkit.SqlUtil.AppendOriginalQuery(ref str, orig);
        }

        static readonly string NL = Environment.NewLine;
    }
}
