/*
 * Converts a pasted tab-separated range, whose first row is the header, into a SQL Server script
 * that rebuilds the data as a CTE. The base class puts each cell on its own line. The horizontal
 * subclass only swaps the separators so each row sits on one line. Both call the shared protected
 * Transform with a column separator and a cell indent.
 */
using System;
using System.Linq;
using System.Text;

namespace TransformClipboard.Transformers
{
    public class ExcelToSqlScriptHorizontal : ExcelToSqlScript
    {
        public ExcelToSqlScriptHorizontal()
        {
            this.Name = "Excel To SQL Insert Script (Horizontally Aligned)";
            this.HelpText = "Excel range to SQL insert script where each row is on its own line.";
        }

        public override void Transform(ref string str)
        {
            Transform(ref str, " ", " ");
        }
    }

    public class ExcelToSqlScript : TextTransformerBase
    {
        public ExcelToSqlScript() : base(
            "CODE_SQL", "Excel To SQL Insert Script", "Excel range to SQL insert script where each cell is on its own line.")
        {
        }


        public override void Transform(ref string str)
        {
            Transform(ref str, DEFAULT_NEWLINE + " ", "\t");
        }

        protected void Transform(ref string str, string col_sep, string cell_sep)
        {
            if (string.IsNullOrWhiteSpace(str)) return;
            // This is the separator between SELECT items: " , " for the horizontal layout, or a
            // comma, DEFAULT_NEWLINE and a space for the vertical one.
            string column_selector_tmpl = " ," + col_sep;

            int unnamed_column_count = 0;
            StringBuilder sql = new StringBuilder();
            // Single quotes are doubled once for the whole text so data cells can sit inside '...'
            // literals; header names undo this below.
            var split = str.Replace("'", "''").Split(NEWLINE_SPLIT, StringSplitOptions.None);
            if (split.Length == 0) return;
            // Blank headers become COL1, COL2 and so on; the counter only advances for blank
            // headers. Names keep their single quotes and escape a closing bracket.
            var headers = split[0].Split('\t').Select(s => string.Format("[{0}]",
                !string.IsNullOrEmpty(s) ? s.Trim().Replace("''", "'").Replace("]", "]]") : string.Format("COL{0}", ++unnamed_column_count)
                )).ToArray();

            var hcount = headers.Count();

            sql.Append(
@"
;with cte as 
(
	SELECT
    -- TOOD: Cast to proper types here
");

            // cell_sep is written twice as indentation; this outer select turns trimmed blank
            // cells into NULL.
            sql.Append(string.Join(", " + DEFAULT_NEWLINE, headers
                        .Select(s => string.Format("{1}{1}NULLIF(LTRIM(RTRIM(CAST({0} as nvarchar(max)))),'') as {0}", s, cell_sep))));

            sql.Append(
@"
    FROM 
    (
    SELECT
");

            // The typed NULL row gives every column the type nvarchar(max) and is filtered out by
            // WHERE 1=0, so the UNION ALL rows only add values.
            sql.Append(string.Join(column_selector_tmpl, headers.Select(s => string.Format("{1}{1}CAST(NULL as nvarchar(max)) as {0}", s, cell_sep))));

            sql.Append(
@"
    WHERE 1=0 -- Omit this first record that defines the table definition
");

            // Empty rows, and rows whose cell count differs from the header count, are skipped
            // without notice.
            foreach (var row in split.Skip(1).Where(itm => itm.Length > 0 && itm.Split('\t').Count() == hcount))
            {
                sql.AppendFormat("\r\n    UNION ALL SELECT {0}", col_sep);
                sql.Append(string.Join(column_selector_tmpl, row.Split('\t').Select(s => string.Format("{1}{1}'{0}'", s, cell_sep))));
            }

            sql.Append(
@"
    ) as [temp_table]
)
SELECT * 
-- INTO #Temp1
FROM cte
");
            str = sql.ToString();
        }
    }
}
