/*
 * Turns the header row of a pasted result set into a column list for SQL. Only the first line of
 * the trimmed text is kept and passed to the base Split with "," and ";". Blank pieces are
 * dropped, and each name is trimmed and wrapped in double quotes if it contains a space. The names
 * are joined with a comma and DEFAULT_NEWLINE.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TransformClipboard.Transformers
{
    public class DB2SQLTextColumnHeadToCSL : TextTransformerBase
    {
        public DB2SQLTextColumnHeadToCSL()
            : base("CODE_SQL", "DB Vis SQL Header To Escaped Column List", "Take the first row (header) of a SQL result set and format the column headers as escaped SQL column names.")
        {
        }

        public override void Transform(ref string str)
        {
            if (string.IsNullOrEmpty(str)) return;

            str = string.Join(string.Format(",{0}", DEFAULT_NEWLINE), Split(str.Trim().Split('\n', '\r')[0], ",", ";")
                .Where(s => !string.IsNullOrWhiteSpace(s.Trim()))
                .Select(s => s.Contains(" ") ? string.Format("\"{0}\"", s.Trim()) : s.Trim())
                );
        }
    }

}
