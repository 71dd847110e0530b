/*
 * Rejoins paragraph breaks that OCR has placed in the middle of a sentence. The punctuation sets
 * and an uppercase-start pattern come from app settings, which are read once into static fields
 * when the type initializes. When neither punctuation set is configured, the main regex is null
 * and Transform leaves the text unchanged. Otherwise Transform finds each distinct run of word,
 * punctuation, line break and next character. It skips runs that end a sentence or that are
 * followed by an uppercase start, and collapses the others into a single-space join.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace TransformClipboard.Transformers
{
    public class OcrTextTranform : TextTransformerBase
    {
        public OcrTextTranform() :
            base(
                "STRINGS",
                "Join OCR Scanned Text",
                "When an OCR scanner scans two pages at a time, it may split a sentence crossing the pages into two paragraphs.  This is intended to help correct that.")
        {
        }

        /// <summary>
        /// An empty default means the setting is off; the has* flags below also treat
        /// whitespace-only values as unset.
        /// </summary>
        static readonly string SENTENCE_END_PUNCTUATION = Tools.GetAppSetting("SENTENCE_END_PUNCTUATION", "");
        static readonly string MID_SENTENCE_PUNCTUATION = Tools.GetAppSetting("MID_SENTENCE_PUNCTUATION", "");
        static readonly string UPPERCASE_SENTENCE_START_REGEX = Tools.GetAppSetting("UPPERCASE_SENTENCE_START_REGEX", "");

        static readonly bool hasSENTENCE_END_PUNCTUATION = !string.IsNullOrWhiteSpace(SENTENCE_END_PUNCTUATION);
        static readonly bool hasMID_SENTENCE_PUNCTUATION = !string.IsNullOrWhiteSpace(MID_SENTENCE_PUNCTUATION);
        static readonly bool hasUPPERCASE_SENTENCE_START_REGEX = !string.IsNullOrWhiteSpace(UPPERCASE_SENTENCE_START_REGEX);

        /// <summary>
        /// Group 1 is the last word before the break, group 2 any run of configured punctuation,
        /// and group 3 the first non-space character after it; the lazy +? has nothing after it, so
        /// group 3 is exactly one character. Example: "ccc.\r\n  ddd" gives ccc, "." and d.
        /// </summary>
        static Regex reSENTENCE_END_PUNCTUATION = (!hasSENTENCE_END_PUNCTUATION && !hasMID_SENTENCE_PUNCTUATION) ? null : new Regex(
            @"(\w+)\s*([" + Regex.Escape(SENTENCE_END_PUNCTUATION + MID_SENTENCE_PUNCTUATION) + @"]*)\s*[\r\n]+\s*(\S+?)",
            RegexOptions.IgnoreCase | RegexOptions.Multiline);

        /// <summary>
        /// Built only when configured; when it is null, startsWithUppercase stays false, so every
        /// break that does not end a sentence is joined.
        /// </summary>
        static Regex reUPPERCASE_SENTENCE_START = (!hasUPPERCASE_SENTENCE_START_REGEX) ? null : new Regex(UPPERCASE_SENTENCE_START_REGEX);

        /// <summary>
        /// Keeps the first match for each distinct matched text, which suits Transform because it
        /// replaces a match's text at every occurrence. Only matches with all three groups count. A
        /// null regex gives an empty list.
        /// </summary>
        private List<Match> getDistinctMatches(Regex re, string text)
        {
            if (re == null) return new List<Match>();

            MatchCollection matches = re.Matches(text ?? "");
            if (matches == null || matches.Count == 0) return new List<Match>();

            return matches
                .OfType<Match>()
                .Where(m => m != null && m.Success && m.Groups.Count == 4)
                .GroupBy(m => m.Value)
                .Select(g => g.First())
                .ToList();
        }

        /// <summary>
        /// Returns an empty string rather than null for a missing match or group.
        /// </summary>
        private string getGroup(Match match, int index)
        {
            if (match == null || match.Groups == null || match.Groups.Count < index) return string.Empty;
            Group group = match.Groups[index];
            if (group == null) return string.Empty;
            return group.Value ?? string.Empty;
        }

        public override void Transform(ref string str)
        {
            List<Match> matches = getDistinctMatches(reSENTENCE_END_PUNCTUATION, str);
            // Also covers null input and the unconfigured case, leaving str untouched.
            if (matches.Count == 0) return;

            // Trace of "aaa\r\nbbb\r\nccc.\r\nddd": the matches are "aaa\r\nb", "bb\r\nc" and
            // "ccc.\r\nd"; the first two join, giving "aaa bbb ccc.", and the third is kept when
            // "." is sentence-end punctuation.
            Debug("Found {0} Distinct Matches", matches.Count());

            foreach (Match match in matches)
            {
                string block1 = getGroup(match, 1).TrimEnd();            // everything until punctuation or new lines
                string optionalPunctuation = getGroup(match, 2);        // optional punctuation characters
                string block2 = getGroup(match, 3).TrimStart();         // everything after the new lines

                bool hasOptionalPunctuation =
                    !string.IsNullOrWhiteSpace(optionalPunctuation);

                // end the work if there is end punctuation and we are configured to have sntence end punctuation;
                // a run such as a period and a quote ends the sentence when each mark does
                if (hasOptionalPunctuation &&
                    hasSENTENCE_END_PUNCTUATION && optionalPunctuation.All(c => SENTENCE_END_PUNCTUATION.Contains(c)))
                    continue;

                // Contains tests the whole run as a substring of the setting, so a run such as
                // ",;" counts only if those characters sit side by side, in that order, in the
                // configured string.
                bool isMidSentencePunctuation =
                    hasOptionalPunctuation &&
                    hasMID_SENTENCE_PUNCTUATION && MID_SENTENCE_PUNCTUATION.Contains(optionalPunctuation);

                // block2 is the single character after the break, so the pattern is tested against
                // just that character.
                bool startsWithUppercase =
                    reUPPERCASE_SENTENCE_START != null && reUPPERCASE_SENTENCE_START.IsMatch(block2);

                // join if it is mid-sentence punctuation or the next line does not start with an uppercase letter
                if (!isMidSentencePunctuation && startsWithUppercase)
                    continue;

                // String.Replace rewrites every occurrence of the matched text, and the break plus
                // the spaces around it collapse to one space: "aaa, \r\n bbb" becomes "aaa, bbb".
                str = str.Replace(match.Value, block1 + optionalPunctuation + " " + block2);
            }
        }

        public override void AddUTs()
        {
            // The expected outputs hold only for the punctuation and pattern values set in the app
            // configuration.
            AddUT("Blank", "", "");
            AddUT("Basic Pass With Leading White Space", "aaa\r\n      bbb\r\n    ccc.\r\n  ddd", "aaa bbb ccc.\\r\\nddd");
            AddUT("Basic Pass No White Space", "aaa\r\nbbb\r\nccc.\r\nddd", "aaa bbb ccc.\\r\\nddd");
            AddUT("Next line is upper case, no join", "aaa\r\n        Bbb\r\n        ccc.\r\n        ddd", "aaa\\r\\nBbb ccc.\\r\\nddd");
            AddUT("Next line is upper case, no join", " aaa\r\n      1a\r\n      ccc.\r\n      ddd", "aaa\\r\\n1a ccc.\\r\\nddd");
            AddUT("Comma Test", "This is the end of the left page,\r\nthis is the beginning of the next page.", "This is the end of the left page, this is the beginning of the next page.");
            AddUT("Colon Test", "This is the end of the left page: \r\nthis is the beginning of the next page.", "This is the end of the left page: this is the beginning of the next page.");
            AddUT("Join 1a", "aaa, \r\n bbb", "aaa, bbb");
            AddUT("Join 1b", "aaa: \r\n bbb", "aaa: bbb");
            AddUT("Join 1c", "aaa; \r\n bbb", "aaa; bbb");
            AddUT("Join 2a", "aaa; \r\n Bbb", "aaa; Bbb");
            AddUT("Join 2b", "aaa; \r\n Àbb", "aaa; Àbb");
            AddUT("Join 2c", "aaa; \r\n 1bb", "aaa; 1bb");
            AddUT("No Join 4a", "aaa! \r\n BBB", NO_CHANGE);
            AddUT("No Join 4a", "aaa. \r\n 1BB", NO_CHANGE);
            AddUT("No Join 4a", "aaa? \r\n ÀBB", NO_CHANGE);
            AddUT("No Join 4a", "aaa\" \r\n BBB", NO_CHANGE);
        }
    }
}
