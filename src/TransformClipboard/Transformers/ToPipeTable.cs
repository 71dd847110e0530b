/*
 * Turns tab-separated lines into a pipe table: each line from SplitToNonBlankLines has its tabs
 * replaced by " | " and is wrapped in pipes, so "a\tb" becomes "| a | b |".
 */
using System;
using System.Linq;

namespace TransformClipboard.Transformers
{
    public class ToPipeTable : TextTransformerBase
    {
        public ToPipeTable()
            : base("GRID", "Grid to Pipe Table", "Replace Tabs with Pipes, wrapping each line in pipes.")
        {
        }

        public override void Transform(ref string str)
        {
            var split = SplitToNonBlankLines(ref str);
            if (split == null || split.Length == 0) return;

            str = string.Join(Environment.NewLine, split.Select(s => string.Format("| {0} |", s.Replace("\t", " | "))));
        }

    }
}
