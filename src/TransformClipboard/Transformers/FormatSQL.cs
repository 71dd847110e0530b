/*
 * Reformats T-SQL by putting line breaks around keyword groups and then re-indenting line by line.
 * Quoted text goes through the Toolkit.SqlUtil remove and replace calls around the work, and line
 * breaks are normalised to NL. Regex passes built by toRe and toReNormalizedSpace break before
 * clauses and joins, indent ON, OR, WHEN, THEN and ELSE, and break after ASC, DESC and PERCENT.
 * They also isolate BEGIN, UNION and similar words, and pad comparison operators with spaces. The
 * loop then indents by SELECT and FROM and by lines holding only one kind of bracket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace TransformClipboard.Transformers
{
    public class FormatSQL : TextTransformerBase
    {
        public FormatSQL() : base("CODE_SQL", "Format T-SQL", "Format T-SQL the way Sam likes (to the bane of Jo).")
        {
            Enabled = false;
            AdditionalIndicators = TransformerFlags.Beta;
        }

        public override void Transform(ref string sql)
        {
            string str = sql;
            List<string> stringContents = Toolkit.SqlUtil.RemoveQuotedTextToOrdinalCollection(ref str);
            // When NL is CRLF, the first replacement turns each CRLF into a single break before
            // lone CRs are converted.
            str = str.Replace(Environment.NewLine, "\n").Replace("\r", "\n").Replace("\n", NL);

            var res = toRe(KW_LINE_BEFORE);
            var res_indented = toRe(KW_LINE_BEFORE_INDENTED);
            var res_after = toRe(KW_LINE_AFTER);
            var res_own = toRe(KW_OWN_LINE);
            var res_repl_whitespace = toReNormalizedSpace(NORMALIZE_SPACING);
            // toRe returns one combined regex, so this adds the join keywords as a second regex in
            // the line-before pass.
            res.AddRange(toRe(KW_TABLE_JOINS));

            // Each keyword match is upper-cased into the mask, so "select a from b" becomes NL +
            // "SELECT a" + NL + "FROM b".
            replace(res, ref str, NL + "{0}");
            replace(res_indented, ref str, NL + TAB + "{0}");
            replace(res_after, ref str, "{0}" + NL);
            replace(res_own, ref str, NL + NL + "{0}" + NL + NL);
            replace(res_repl_whitespace, ref str, " {0} ");

            StringBuilder sb = new StringBuilder(str.Length);
            bool spaceAlreadyRendered = true;
            int indent = 0;
            foreach (var ln in str.Split(new string[] { NL }, StringSplitOptions.None))
            {
                if (string.IsNullOrWhiteSpace(ln))
                {
                    spaceAlreadyRendered = true;
                }
                else
                {
                    var ws = ln.Trim();

                    if (spaceAlreadyRendered) sb.AppendLine("");
                    // Whole words only, so ORDER BY is not taken for OR.
                    if (KW_LINE_BEFORE_INDENTED.Any(item => Regex.IsMatch(ws, "^" + item + @"\b", RegexOptions.IgnoreCase)))
                    {
                        sb.Append(TAB);
                        if (ws.ToUpper().StartsWith("THEN")) sb.Append(TAB);
                    }

                    // A line holding only a closing bracket is split at the first ")". The text
                    // before it stays at the current depth, then the bracket and the rest go one
                    // level out. An opening-only line mirrors this and steps one level in.
                    if (ws.Contains(")") && !ws.Contains("("))
                    {
                        int pos = ws.IndexOf(")");
                        sb.Append(ind(indent));
                        sb.Append(ws.Substring(0, pos));
                        sb.AppendLine("");
                        indent--;

                        sb.Append(ind(indent));
                        sb.Append(")");
                        sb.AppendLine("");

                        sb.Append(ind(indent));
                        sb.Append(ws.Substring(pos + 1));
                        sb.AppendLine("");
                    }
                    else if (ws.Contains("(") && !ws.Contains(")"))
                    {
                        int pos = ws.IndexOf("(");
                        sb.Append(ind(indent));
                        sb.Append(ws.Substring(0, pos));
                        sb.AppendLine("");

                        sb.Append(ind(indent));
                        sb.Append("(");
                        indent++;
                        sb.AppendLine("");

                        sb.Append(ind(indent));
                        sb.Append(ws.Substring(pos + 1));
                        sb.AppendLine("");
                    }
                    else
                    {
                        // FROM steps back out before printing and SELECT steps in after printing;
                        // ind ignores depths of zero or below.
                        if (ws.ToUpper().StartsWith("FROM")) indent--;
                        sb.Append(ind(indent));
                        sb.AppendLine(ws);
                        if (ws.ToUpper().StartsWith("SELECT")) indent++;
                    }

                    spaceAlreadyRendered = false;
                    if (ws.EndsWith(";") || ws.ToUpper() == "GO")
                    {
                        sb.AppendLine("");
                        sb.AppendLine("");
                        spaceAlreadyRendered = true;
                    }
                }
            }
            str = sb.ToString();
            // Collapses every run of line breaks to one, which also removes the blank lines added
            // above.
            for (; str.Contains(NL + NL); str = str.Replace(NL + NL, NL)) ;
            Toolkit.SqlUtil.ReplaceQuotedTextToOrdinalCollection(ref str, stringContents);
            sql = str;
        }

        static string ind(int indent)
        {
            return indent > 0 ? string.Concat(Enumerable.Repeat(TAB, indent)) : string.Empty;
        }

        /// <summary>
        /// Each regex is tested against the text as it was on entry, and only matching ones rewrite
        /// it, with the upper-cased group 1 put into mask at {0}.
        /// </summary>
        static void replace(List<Regex> res, ref string str, string mask)
        {
            var searchString = str;
            foreach (var re in res.Where(item => item.IsMatch(searchString)))
            {
                str = re.Replace(str, m => string.Format(mask, m.Groups[1].Value.ToUpper()));
            }
        }

        /// <summary>
        /// Longest words come first, so "LEFT OUTER JOIN" wins over "JOIN". Literal \t, \r and \n
        /// text and runs of spaces become one space, which then becomes \s+, so multi-word keywords
        /// match across any white space.
        /// </summary>
        static List<Regex> toRe(IEnumerable<string> words)
        {
            var ret = new List<Regex>();

            string allWords = string.Join("|", words.Select(s => s.Trim()).OrderByDescending(s => s.Length))
                    .ToUpper()
                    .Replace("\\t", " ")
                    .Replace("\\r", " ")
                    .Replace("\\n", " ");
            for (; allWords.Contains("  "); allWords = allWords.Replace("  ", " ")) ;
            allWords = allWords.Replace(" ", "\\s+");
            ret.Add(new Regex(@"\b(" + allWords + @")\b", RegexOptions.IgnoreCase));

            return ret;
        }

        /// <summary>
        /// Longer operators come first so "&lt;=" matches whole; surrounding spaces and tabs are
        /// absorbed, so "a&lt;=b" becomes "a &lt;= b".
        /// </summary>
        static List<Regex> toReNormalizedSpace(IEnumerable<string> words)
        {
            var ret = new List<Regex>();

            string allWords = string.Join("|", words.Select(s => s.Trim()).OrderByDescending(s => s.Length));
            ret.Add(new Regex(@"[ \t]*(" + allWords + @")[ \t]*", RegexOptions.IgnoreCase));

            return ret;
        }

        static readonly string NL = Environment.NewLine;
        static readonly string TAB = Toolkit.SqlUtil.TAB;

        static readonly string[] KW_UPPER = new string[]{
            "AS"
        };
        /// <summary>
        /// toRe re-sorts by length, so the order of entries here does not matter.
        /// </summary>
        static readonly string[] KW_LINE_BEFORE = new string[]{
            "ADD", "ALTER", "AND", "BETWEEN", "CASE", "COALESCE", "CREATE", "DBCC", "DEALLOCATE", "DECLARE", "DELETE", 
            "DROP", "DUMP", "END", "EXEC", "EXECUTE", "FETCH", "GRANT", 
            "GROUP BY", "HAVING", "IF", "INSERT", 
            "MERGE",
            "OPTION", 
            "ORDER BY", 
            "REFERENCES", "SELECT", "SET", "TRUNCATE", "UPDATE", "USE", "VALUES", "WHERE", "WHILE", "WITH"
        };
        static readonly string[] KW_LINE_AFTER = new string[]{
            "ASC", "DESC", "PERCENT"
        };
        static readonly string[] KW_OWN_LINE = new string[]{
            "BEGIN", "COMMIT", "EXCEPT", "INTERSECT", "PRINT", "RAISERROR", "RETURN", "UNION"
        };
        /// <summary>
        /// Lines starting with one of these words get an extra tab, and THEN gets two.
        /// </summary>
        static readonly string[] KW_LINE_BEFORE_INDENTED = new string[]{
            "ON", "OR", "WHEN", "THEN", "ELSE"
        };
        static readonly string[] KW_TABLE_JOINS = new string[]{
            "FROM", "JOIN", 
            "FULL JOIN", "FULL OUTER JOIN", "FULL INNER JOIN", 
            "INNER JOIN", "LEFT JOIN", "LEFT OUTER JOIN", "LEFT INNER JOIN", 
            "RIGHT JOIN", "RIGHT OUTER JOIN", "RIGHT INNER JOIN", 
            "APPLY", "CROSS APPLY"
        };
        static readonly string[] NORMALIZE_SPACING = new string[]{
            "=", "==", "!=", "<>", ">", "<", "<=", ">="
        };

    }
}
