/*
 * Four web transformers in encode and decode pairs. UrlEncode percent-escapes with
 * Uri.EscapeDataString, then restores backslashes and forward slashes; UrlDecode unescapes with
 * Uri.UnescapeDataString. HtmlDecode turns break and paragraph tags into new lines, strips every
 * other tag and then decodes entities. HtmlEncode encodes entities and maps new lines to paragraph
 * and break tags.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;

namespace TransformClipboard.Transformers
{
    public class UrlEncode : TextTransformerBase
    {
        public UrlEncode() :
            base("WEB", "URL Encode", "Encode string suitable for passing as URL parameters (e.g. replace space with %20).")
        {
        }

        public override void AddUTs()
        {
            AddUT("Blank", "", "");
            AddUT("Basic", "aaa&bbb?ccc", "aaa%26bbb%3Fccc");
        }

        public override void Transform(ref string str)
        {
            // Uri.EscapeDataString throws on null. Both hex cases are restored; an input "%2F" is
            // first escaped to "%252F", which holds neither pattern, so it survives intact.
            str = Uri.EscapeDataString(str)
                .Replace("%5c", @"\")
                .Replace("%5C", @"\")
                .Replace("%2f", "/")
                .Replace("%2F", "/");
        }
    }

    public class UrlDecode : TextTransformerBase
    {
        public UrlDecode() :
            base("WEB", "URL Decode", "Decode string URL formatted string (e.g. replace %20 with space).")
        {
        }

        public override void AddUTs()
        {
            AddUT("Blank", "", "");
            AddUT("Basic", "aaa%26bbb%3Fccc", "aaa&bbb?ccc");
        }

        public override void Transform(ref string str)
        {
            // Decodes only %XX sequences; a plus sign is not turned into a space.
            str = Uri.UnescapeDataString(str);
        }
    }

    public class HtmlDecode : TextTransformerBase
    {
        public HtmlDecode() :
            base("WEB", "HTML Decode", "Decode HTML Text, removing tags, replacing breaks with new lines.")
        {
        }

        public override void AddUTs()
        {
            AddUT("Blank", "", "");
            AddUT("Basic", "aaa&amp;bbb<br/>ccc<p/>ddd", "aaa&bbb" + Environment.NewLine + "ccc" + Environment.NewLine + "ddd");
        }

        public override void Transform(ref string str)
        {
            // These run before the catch-all strip below, which would otherwise erase the breaks.
            // \s* accepts "<br />", but a tag with attributes such as "<p class=x>" is not matched
            // here and is simply removed.
            str = Regex.Replace(str, "<br\\s*>", Environment.NewLine, RegexOptions.IgnoreCase);
            str = Regex.Replace(str, "<br\\s*/>", Environment.NewLine, RegexOptions.IgnoreCase);
            str = Regex.Replace(str, "<p\\s*>", Environment.NewLine, RegexOptions.IgnoreCase);
            str = Regex.Replace(str, "<p\\s*/>", Environment.NewLine, RegexOptions.IgnoreCase);
            str = Regex.Replace(str, "</p>", Environment.NewLine, RegexOptions.IgnoreCase);
            str = Regex.Replace(str, "<[^>]*>", "");

            // Entities are decoded last, so an encoded "&lt;b&gt;" becomes literal text and is not
            // stripped as a tag.
            str = HttpUtility.HtmlDecode(str);
        }
    }

    public class HtmlEncode : TextTransformerBase
    {
        public HtmlEncode() :
            base("WEB", "HTML Encode", "Encode an string, swapping out characters with HTML.")
        {
        }

        public override void AddUTs()
        {
            AddUT("Blank", "", "");
            AddUT("Basic", "aaa&bbb" + Environment.NewLine + "ccc" + Environment.NewLine + Environment.NewLine + "ddd", "aaa&amp;bbb<br/>ccc<p/>ddd");
        }

        public override void Transform(ref string str)
        {
            // Encoding runs first so that the inserted tags are not escaped. Double new lines are
            // replaced before single ones, so "ccc", a blank line, then "ddd" gives "ccc<p/>ddd"
            // rather than two <br/> tags.
            str = HttpUtility.HtmlEncode(str)
                            .Replace(Environment.NewLine + Environment.NewLine, "<p/>")
                            .Replace(Environment.NewLine, "<br/>");
        }
    }
}
