/*
 * Reverses the items produced by the base class's Split and rejoins them one per line, so
 * tab-separated a, b, c comes out as c, b, a on separate lines; empty input is returned unchanged.
 */
using System;
using System.Linq;

namespace TransformClipboard.Transformers
{
    public class ReverseList : TextTransformerBase
    {
        public ReverseList() :
            base("LISTS", "Reverse List", "Reverse the order of items in a list.")
        {
        }

        public override void AddUTs()
        {
            AddUT("Blank", "", "");
            AddUT("Basic", "a\tb\tc", "c\\lb\\la");
        }

        public override void Transform(ref string str)
        {
            if (String.IsNullOrEmpty(str)) return;

            str = String.Join(Environment.NewLine, Split(str).Reverse());
        }
    }
}
