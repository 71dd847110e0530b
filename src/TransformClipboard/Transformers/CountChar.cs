/*
 * Two text transformers that replace the input with a count, both under the COUNT group. CountChar
 * gives the character length and treats null as empty. CountItems gives the number of non-blank
 * lines returned by the base class's SplitToNonBlankLines. Each one registers sample input and
 * output pairs through AddUT.
 */
namespace TransformClipboard.Transformers
{
    public class CountChar : TextTransformerBase
    {
        public CountChar() :
            base("COUNT", "Character Count", "Count the number of characters passed in setting the clipboard to the result.")
        {
        }

        public override void AddUTs()
        {
            AddUT("Empty", "", "0");
            AddUT("Basic", "abc", "3");
            AddUT("Spaces", " a b c ", "7");
        }

        public override void Transform(ref string str)
        {
            // Counts UTF-16 code units, spaces included, so " a b c " gives 7.
            str = string.Format("{0}", (str ?? "").Length);
        }
    }

    public class CountItems : TextTransformerBase
    {
        public CountItems() :
            base("COUNT", "Word Count", "Count of items if the input were split on common delimiters.")
        {
        }

        public override void AddUTs()
        {
            AddUT("Empty", "", "0");
            AddUT("Basic", "abc\r\ndef\r\nghi", "3");
            AddUT("Spaces", " a\r\nb\r\nc ", "3");
        }

        public override void Transform(ref string str)
        {
            // Null and empty input both yield "0" before any splitting is attempted.
            if (string.IsNullOrEmpty(str))
            {
                str = "0";
                return;
            }

            string[] words = SplitToNonBlankLines(ref str);

            str = string.Format("{0}", words.Length);
        }
    }
}
