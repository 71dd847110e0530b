/*
 * Reverses the characters of the text while keeping each CRLF line break in its original order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shell;

namespace TransformClipboard.Transformers
{
    public class ReverseString : TextTransformerBase
    {
        public ReverseString()
            : base("STRINGS", "Reverse String", "Reverse (make backwards) the characters in the string of text.")
        {
        }

        /// <summary>
        /// Registers test cases as a name, an input and the expected output.
        /// </summary>
        public override void AddUTs()
        {
            AddUT("Blank", "", "");
            AddUT("Basic", "abc", "cba");
            AddUT("Case Insensitive", "AbC", "CbA");
            AddUT("New Line", "AbC\n", "\nCbA");
            AddUT("Space", "A b C", "C b A");
        }

        public override void Transform(ref string str)
        {
            if (string.IsNullOrEmpty(str)) return;
            // Each CRLF pair is folded into one NUL character before the reversal and expanded
            // after it, so "a\r\nb" becomes "b\r\na" rather than "b\n\ra".
            str = str.Replace("\r\n", "\0");
            int max = str.Length - 1;
            char[] c = new char[max + 1];
            for (int i = max; i >= 0; i--)
            {
                c[i] = str[max - i];
            }
            str = new string(c).Replace("\0", "\r\n");
        }
    }
}
