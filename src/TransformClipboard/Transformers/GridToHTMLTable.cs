/*
 * Turns tab-separated grid text, whose first row is the header, into an HTML table wrapped in the
 * clipboard HTML format. That format's header gives byte offsets of the document and of the
 * fragment. The base class shows headers trimmed, and the header-format subclass passes a delegate
 * that title-cases them. Both go through the protected Transform, which builds the rows and reads
 * the stylesheet, then works out the offsets once the whole HTML string is known.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;

namespace TransformClipboard.Transformers
{
    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/ms649015
    /// http://msdn.microsoft.com/en-us/library/ms649043(VS.85).aspx
    /// Technically inheritting from TextTransformerBase could be a bad idea if somewhere down the line it appliess
    /// a trailing newline character.  At the time of this implementation, it does not, so we will just use it for 
    /// the convenience provided.
    /// </summary>
    public class GridToHTMLTable : TextTransformerBase
    {
        public GridToHTMLTable()
            : base("GRID", "Grid To HTML Table", "SQL or EXCEL results to an HTML table.")
        {
           // Selects the WPF HTML text format for the result.
           ClipboardFormat = System.Windows.TextDataFormat.Html;
        }

        protected void Transform(ref string str, Func<string, string> header_cell_transformer)
        {
            if (string.IsNullOrWhiteSpace(str)) return;

            #region Lines/Column Data Init
            var split = str.Split(NEWLINE_SPLIT, StringSplitOptions.None);
            if (split.Length == 0) return;
            // Every header and cell is HTML-encoded; a null transformer means the header is only
            // trimmed.
            var headers = split[0].Split('\t').Select(s => string.Format("<th>{0}</th>",
               (System.Web.HttpUtility.HtmlEncode(header_cell_transformer == null ? s.Trim() : header_cell_transformer(s)))
                )).ToArray();
            StringBuilder body = new StringBuilder();
            int rcounter = 0;
            int hcount = headers.Count();
            bool err = false;
            string thisClass = string.Empty;
            string styleString = string.Empty;
            #endregion

            #region Build Body/Style
            foreach (var row in split.Skip(1))
            {
                var cols = row.Split('\t');
                // Rows whose cells are all empty, such as a trailing blank line, are skipped and
                // do not count toward striping.
                if (cols.All(s => string.IsNullOrEmpty(s))) continue;
                // A row with a different cell count is still written, with class err, and does not
                // advance rcounter. Rows good, bad, good therefore get no class, err, alt.
                if (cols.Count() != hcount)
                {
                    thisClass = " class=\"err\"";
                    err = true;
                }
                else if ((++rcounter % 2) == 0)
                {
                    thisClass = " class=\"alt\"";
                }
                else
                {
                    thisClass = string.Empty;
                }
                body.AppendFormat("<tr{0}>{1}</tr>", thisClass, string.Join("", cols.Select(s => string.Format("<td>{0}</td>",
                   System.Web.HttpUtility.HtmlEncode(s.Trim())
                   ))));
            }
            // The stylesheet is read through Tools from the app-relative path
            // ./Forms/ToHTMLTableStyle.css and inlined into a style element.
            styleString = Tools.GetFileText(Tools.GetAppRelativePath("./Forms/ToHTMLTableStyle.css"));
            #endregion

            string errors = string.Empty;
            // One explanatory row spanning all hcount columns follows the body if any row was
            // malformed.
            if (err)
            {
                errors = string.Format(@"
<tr class=""err"">
    <td colspan=""{0}""><i>
There were errors formatting your results.  This is usually because the input data contained un-escaped TAB or NEWLINE characters that interfered with the table formatting.
    </i></td>
</tr>
", hcount);
            }

            // StartSelection and EndSelection reuse the fragment offsets, arguments 2 and 3.
            string clipboardForm = @"Version:0.9
StartHTML:{0:D10}
EndHTML:{1:D10}
StartFragment:{2:D10}
EndFragment:{3:D10}
StartSelection:{2:D10}
EndSelection:{3:D10}
";

            string html = @"
<!DOCTYPE>
<html>
<body>
<style>
" + styleString + @"
</style>
<table>
<tr>" + string.Join("", headers) + @"</tr>" + body.ToString() + errors + @"
</table>
</body>
</html>
";
            // The offsets are ten digits wide, so the header is as long with any numbers, and they
            // count the UTF-8 bytes that the clipboard holds.
            int headerLength = string.Format(clipboardForm, 0, 0, 0, 0).Length;
            // Adds the header length to the UTF-8 byte count of html before index i, so each
            // non-ASCII character earlier in the page moves later offsets by its extra bytes.
            Func<int, int> offset = (i) => headerLength + Encoding.UTF8.GetByteCount(html.Substring(0, i));

            // The end offsets add the tag length, 7 for "</html>" and 8 for "</table>".
            str = string.Format(clipboardForm, 
                offset(html.IndexOf("<!DOCTYPE>")),
                offset(html.LastIndexOf("</html>") + 7),
                offset(html.IndexOf("<table>")),
                offset(html.LastIndexOf("</table>") + 8)
                ) + html;
        }

        public override void Transform(ref string str)
        {
            Transform(ref str, null);
        }
    }

    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/ms649015
    /// http://msdn.microsoft.com/en-us/library/ms649043(VS.85).aspx
    /// </summary>
    public class GridToHTMLTableHeaderFormat : GridToHTMLTable
    {
        /// <summary>
        /// Taken from the current culture when the instance is constructed.
        /// </summary>
        System.Globalization.TextInfo TextFormattingInfo { get; set; }

        public GridToHTMLTableHeaderFormat()
            : base()
        {
            this.Name = "Grid To HTML Table (Header Formatted)";
            this.HelpText = "SQL or EXCEL results to an HTML table, with light-weight header formatting.";
            TextFormattingInfo = System.Globalization.CultureInfo.CurrentCulture.TextInfo;
        }

        public override void Transform(ref string str)
        {
            // Underscores become spaces and the text is lower-cased before title-casing, so
            // "FIRST_NAME" shows as "First Name"; an empty header stays empty.
            Transform(ref str, (c) =>
            {
                return string.IsNullOrEmpty(c) ? string.Empty : (
                    TextFormattingInfo != null ?
                    TextFormattingInfo.ToTitleCase(c.Replace("_", " ").Trim().ToLower()) :
                    c);
            });
        }
    }

}
