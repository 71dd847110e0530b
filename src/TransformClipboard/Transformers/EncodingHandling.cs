/*
 * Converts between plain multi-line text and Java source that rebuilds the same text as quoted
 * lines joined by a line-separator variable. ToJavaMultiLineString escapes backslashes and quotes,
 * drops empty lines and emits one quoted piece per line. FromJavaMultiLineString goes the other
 * way: it unescapes, splits on line breaks and keeps the text between the quotes on each line.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace TransformClipboard.Transformers
{
    public class ToJavaMultiLineString : TextTransformerBase
    {
        public ToJavaMultiLineString() :
            base("CODE_JAVA", "Text To Java Multi Line String", "Multi Line text to java concatenated string")
        {
        }

        public override void Transform(ref string str)
        {
            // Backslashes are doubled before quotes are escaped; in the other order, the backslash
            // added before each quote would be doubled as well. RemoveEmptyEntries drops blank
            // lines.
            string[] pieces = str.Replace("\\", "\\\\").Replace("\"", "\\\"")
                .Split(new string[] { Environment.NewLine, "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);

            // For the lines a and b, this yields String text = "a", then a new line holding + nl +
            // "b"; so the last line gets no trailing separator.
            str = $@"
final String nl = System.lineSeparator();
String text = ""{String.Join("\"" + Environment.NewLine + " + nl + \"", pieces)}"";";
        }
    }

    public class FromJavaMultiLineString : TextTransformerBase
    {
        public FromJavaMultiLineString() :
            base("CODE_JAVA", "From Java Multi Line String", "Multi Line Java text to normal text")
        {
        }

        public override void Transform(ref string str)
        {
            // Escapes are read in one pass, so an escaped backslash never starts another escape.
            // Quotes and backslashes are restored; embedded \n, \r and \t escapes become single
            // spaces rather than real line breaks.
            string[] pieces = Regex.Replace(str, @"\\([""\\nrt])", m => "nrt".Contains(m.Groups[1].Value) ? " " : m.Groups[1].Value)
                .Split(new string[] { Environment.NewLine, "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);

            // Greedy .* captures from the first quote to the last quote on a line; lines with no
            // pair of quotes, such as the nl declaration, are skipped.
            Regex re = new Regex(@"\""(.*)\""");
            StringBuilder builder = new StringBuilder();
            foreach (string piece in pieces)
            {
                Match match = re.Match(piece);
                if (match.Success && match.Groups.Count > 0)
                {
                    // AppendLine adds a new line after every kept piece, the last one included.
                    builder.AppendLine(match.Groups[1].Value);
                }
            }

            str = builder.ToString();
        }
    }
}
