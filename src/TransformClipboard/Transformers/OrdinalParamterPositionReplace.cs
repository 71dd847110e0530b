/*
 * Fills ? placeholders in a SQL statement with values given after it as "parameters(...)",
 * "parameter(...)" or "param(...)", working left to right.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace TransformClipboard.Transformers
{
    public class OrdinalParamterPositionReplace : TextTransformerBase
    {
        public OrdinalParamterPositionReplace()
            : base("CODE_SQL", "Parameterized SQL Parameter Replace", "Given SQL like \"SELECT * FROM AAA WHERE B = ? AND C = ?\" and an array of replace values like \"Parameters(1, 'X')\", merge the two into a viable SQL statement.")
        {
        }

        public override void Transform(ref string str)
        {
            if (string.IsNullOrWhiteSpace(str)) return;

            // The groups are greedy under Singleline: group 1 takes all text before the last
            // keyword and group 3 runs to the last ")". Values are split on commas and not
            // trimmed, so "Parameters(1, 'X')" yields "1" and " 'X'".
            Regex matchStr = new Regex(@"(.*)\b(parameters|parameter|param)\b\s*\((.+)\).*", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var matches = matchStr.Matches(str);
            if (matches == null || matches.Count == 0) return;
            var m1 = matches[0];
            if (m1.Groups.Count <= 3) return;

            var sql = m1.Groups[1].Value;
            var replacers = m1.Groups[3].Value.Split(',');
            if (string.IsNullOrWhiteSpace(sql)) return;

            int replace_pos = 0;
            int q_pos = 0;
            string r = "";
            do
            {
                // The search goes on from after the last inserted value, so a ? inside a value is
                // never replaced.
                q_pos = sql.IndexOf('?', q_pos + r.Length);
                if (q_pos >= 0)
                {
                    // Each ? takes the next value in order, and NULL is used once values run out.
                    r = replace_pos < replacers.Length ? replacers[replace_pos] : "NULL";
                    // Example: "B = ? AND C = ?" with those values becomes "B = 1 AND C =  'X'".
                    sql = sql.Remove(q_pos, 1);
                    sql = sql.Insert(q_pos, r);
                }
                replace_pos++;
            } while (q_pos >= 0);

            str = sql;
        }
    }

}
