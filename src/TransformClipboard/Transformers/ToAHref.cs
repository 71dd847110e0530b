/*
 * Wraps clipboard text in an HTML anchor. Both transformers delegate to the static TransformHref,
 * which trims the input, HTML-encodes it and fills a mask passed in by the caller. ToAHref's mask
 * adds title and alt attributes, while ToAHrefSimple's sets only href and target.
 */
using System.Web;

namespace TransformClipboard.Transformers
{
    public class ToAHref : TextTransformerBase
    {
        public ToAHref() :
            base(
                "WEB",
                "To <A HREF> Tag",
                "Assuming the input is a URL, create an anchor tag that can be pasted into a page. Include alt and title tags.")
        {
        }

        public override void AddUTs()
        {
            AddUT("Blank", "", "");
            AddUT("Web", "www.test.com", "<a href=\"www.test.com\" title=\"www.test.com\" alt=\"www.test.com\" target=\"_blank\">www.test.com</a>");
            AddUT("Email", "test@test.com", "<a href=\"mailto:test@test.com\">test@test.com</a>");
        }

        public override void Transform(ref string str)
        {
            // {1} appears three times in this mask, so title, alt and the link text all carry the
            // same encoded text.
            str = ToAHrefSimple.TransformHref(str,
                "<a href=\"{0}\" title=\"{1}\" alt=\"{1}\" target=\"_blank\">{1}</a>");
        }
    }

    public class ToAHrefSimple : TextTransformerBase
    {
        /// <summary>
        /// Input containing both "@" and "." is treated as an email address and gets a mailto link
        /// whatever formatMask is. {0} is the HTML-encoded href; {1} is the HTML-encoded visible text.
        /// </summary>
        public static string TransformHref(string str, string formatMask)
        {
            // Null or empty input is returned as it is, before Trim, which would throw on null.
            if (string.IsNullOrEmpty(str)) return str;

            str = str.Trim();

            // Any text holding both an @ and a dot takes this branch, including a URL whose query
            // contains an address.
            if (str.Contains("@") && str.Contains("."))
            {
                str = string.Format("<a href=\"mailto:{0}\">{1}</a>",
                    HttpUtility.HtmlEncode(str),
                    HttpUtility.HtmlEncode(str)
                    );
            }
            else
            {
                // Text longer than 100 characters, measured after trimming, keeps the full href
                // but shows "Link" as its visible text.
                str = string.Format(formatMask,
                    HttpUtility.HtmlEncode(str),
                    HttpUtility.HtmlEncode((str.Length > 100) ? "Link" : str)
                    );
            }

            return str;
        }

        public ToAHrefSimple() :
            base("WEB", "To <A HREF> Tag (Simple)", "Assuming the input is a URL, create an anchor tag that can be pasted into a page.")
        {
        }

        public override void AddUTs()
        {
            AddUT("Blank", "", "");
            AddUT("Web", "www.test.com", "<a href=\"www.test.com\" target=\"_blank\">www.test.com</a>");
            AddUT("Email", "test@test.com", "<a href=\"mailto:test@test.com\">test@test.com</a>");
        }

        public override void Transform(ref string str)
        {
            str = TransformHref(str, "<a href=\"{0}\" target=\"_blank\">{1}</a>");
        }
    }
}
