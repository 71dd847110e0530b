/*
 * Builds configurable transformers that replace, remove or trim a set of strings in clipboard
 * text. The constructor normalises its arguments, names the instance and its group from the
 * CharReplacerLib names and code numbers of the entries, and disables it when there is nothing
 * usable to do. Transform then switches on the stored mode: Replace and Remove run one string
 * replacement per entry in array order, while the trim modes pool the characters of all entries
 * into one set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TransformClipboard.Transformers
{
    [Serializable]
    public class CharReplaceTransformer : Transmogrifier
    {
        public enum CharReplaceMode { Unknown, Replace, Trim_Start, Trim_End, Trim_Both, Remove };

        private static readonly CharReplacerLib charLib = CharReplacerLib.Instance;

        /// <summary>
        /// Runs inside the base constructor call, before the instance exists, so it has to be
        /// static and accept a null or empty array; with no entries the group name trims down to
        /// "Character Replacements".
        /// </summary>
        private static string GetFirstCharName(string[] find)
        {
            if (find == null || find.Length == 0) return "";
            return charLib.CharName(find[0]);
        }

        /// <summary>
        /// The entries to act on, with any entry equal to replace removed; never null once
        /// constructed.
        /// </summary>
        string[] find;
        string replace;
        CharReplaceMode mode;

        /// <summary>
        /// find and replace may be null and are then treated as empty. Rank is set to 0 for a
        /// single-entry replace and to 1 for a multi-entry replace or a remove; the trim modes do
        /// not set Rank here.
        /// </summary>
        public CharReplaceTransformer(CharReplaceMode mode, string[] find, string replace)
           : base(GroupSortOrder.GetSystemTranformerGroup((GetFirstCharName(find) + " Character Replacements").Trim()))
        {
            if (find == null) find = new string[] { };
            if (replace == null) replace = string.Empty;

            // Replacing an entry with itself changes nothing, so such entries are dropped; if none
            // are left, the instance is disabled below.
            this.find = find.Where(s => s != replace).ToArray();
            this.replace = replace;
            this.mode = mode;

            if ((this.mode == CharReplaceMode.Unknown) || this.find.Length == 0)
            {
                this.Enabled = false;
            }
            else if (this.mode == CharReplaceMode.Replace)
            {
                if (this.find.Length == 1)
                {
                    this.Name = string.Format("{0} to {1}", string.Join("", find.Select(s => charLib.CharName(s))), charLib.CharName(replace));
                    this.HelpText = string.Format("Replace character (code) '{0}' with '{1}'.", string.Join("", find.Select(s => CharReplacerLib.CharNumbers(s))), CharReplacerLib.CharNumbers(replace));
                    this.Rank = 0;
                }
                else
                {
                    this.Name = string.Format("[{0}] to {1}", string.Join(", ", find.Select(s => charLib.CharName(s))), charLib.CharName(replace));
                    this.HelpText = string.Format("Replace character (code{2}) ['{0}'] with '{1}'.", string.Join("', '", find.Select(s => CharReplacerLib.CharNumbers(s)).ToArray()), CharReplacerLib.CharNumbers(replace), this.find.Length == 1 ? "" : "s");
                    this.Rank = 1;
                }
            }
            else if (this.mode == CharReplaceMode.Remove)
            {
                this.Name = string.Format("Remove [{0}]", string.Join(", ", find.Select(s => charLib.CharName(s))));
                this.HelpText = string.Format("Remove Characters (code{1}) ['{0}'].", string.Join("', '", find.Select(s => CharReplacerLib.CharNumbers(s)).ToArray()), this.find.Length == 1 ? "" : "s");
                this.Rank = 1;
            }
            else
            {
                string modePrefix = string.Empty;
                // Only the three trim modes give a prefix; any other value reaching here, such as
                // an undefined enum number, disables the instance.
                switch (this.mode)
                {
                    case CharReplaceMode.Trim_Start:
                        modePrefix = "Leading";
                        break;
                    case CharReplaceMode.Trim_End:
                        modePrefix = "Trailing";
                        break;
                    case CharReplaceMode.Trim_Both:
                        modePrefix = "Both Leading and Trailing";
                        break;
                }
                if (!string.IsNullOrEmpty(modePrefix))
                {
                    this.Name = string.Format("Trim {0} {1}", modePrefix, string.Join(", ", find.Select(s => charLib.CharName(s))));
                    this.HelpText = string.Format("Trim {0} Character (code[s]) {1}", modePrefix, string.Join(", ", find.Select(s => CharReplacerLib.CharNumbers(s))));
                }
                else
                {
                    this.Enabled = false;
                }
            }
        }

        public override void Transform(ref string str)
        {
            switch (mode)
            {
                // Unknown and any unhandled mode leave the text unchanged.
                default:
                    return;
                case CharReplaceMode.Replace:
                    // Entries apply in order on the running result, so a later entry can match
                    // text an earlier one inserted: find ["a","b"] with replace "bb" turns "a"
                    // into "bb" and then into "bbbb".
                    foreach (var s in find)
                        str = str.Replace(s, replace);
                    return;
                case CharReplaceMode.Remove:
                    foreach (var s in find)
                        str = str.Replace(s, string.Empty);
                    return;
                // Trimming takes the characters of every find entry at once, so the ends are
                // cleared whatever order their characters stand in.
                case CharReplaceMode.Trim_Start:
                    // If find were empty the pooled array would be empty too, and the char-array
                    // Trim overloads then trim white space instead.
                    str = str.TrimStart(find.SelectMany(s => s.ToCharArray()).ToArray());
                    return;
                case CharReplaceMode.Trim_End:
                    str = str.TrimEnd(find.SelectMany(s => s.ToCharArray()).ToArray());
                    return;
                case CharReplaceMode.Trim_Both:
                    str = str.Trim(find.SelectMany(s => s.ToCharArray()).ToArray());
                    return;
            }
        }

    }

}
