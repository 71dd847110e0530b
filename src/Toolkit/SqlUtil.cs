using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TransformClipboard;

namespace Toolkit
{
	public static class SqlUtil
	{
		public static readonly string NL = Environment.NewLine;

		public static readonly string TAB = Tools.GetAppSetting("SQL_TAB", "\t");

		/// <summary>Collect quoted text, replace it with a numbered placeholder, return the collected text.</summary>
		/// <returns>The removed text, indexed by placeholder number.</returns>
		public static List<string> RemoveQuotedTextToOrdinalCollection(ref string str)
		{
			var ret = new List<string>();

			//HACK: replace {n} with {{n}} so we don't interpret them incorrectly
			str = str.Replace("{", "{{").Replace("}", "}}");

			//skip -- ... \n lines
			foreach (Match m in RE_SINGLE_LINE_COMMENT.Matches(str))
			{
				if (m.Success)
				{
					// Only the comment, group 1, is hidden. Replace swaps every copy of it, so
					// repeated identical text shares one placeholder and the following entry is
					// never referenced.
					str = str.Replace(m.Groups[1].Value, "{" + ret.Count + "}");
					// The stored comment is trimmed, so whitespace after it, such as a CR, is not
					// restored.
					ret.Add(m.Groups[1].Value.Trim());
				}
			}

			//skip quoted text and /* ... */ comments entirely
			foreach (Match m in RE_QUOTED_TEXT.Matches(str))
			{
				if (m.Success)
				{
					str = str.Replace(m.Value, "{" + ret.Count + "}");
					ret.Add(m.Value);
				}
			}

			return ret;
		}

		public static readonly Regex RE_QUOTED_TEXT = new Regex(@"(['""]|/\*)(.*?)(['""]|\*/)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		/// <summary>
		/// The greedy ".*" leaves the capture, which is what gets hidden, at the last "--" on a
		/// line; the whole match is the entire line.
		/// </summary>
		public static readonly Regex RE_SINGLE_LINE_COMMENT = new Regex(@".*(--.*)$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

		/// <summary>
		/// With no collected text, Format is skipped and only the doubled braces are undone.
		/// </summary>
		public static void ReplaceQuotedTextToOrdinalCollection(ref string str, List<string> mapedTextByOrdinal)
		{
			//undo the hack
			if (mapedTextByOrdinal.Count > 0)
				str = string.Format(str, mapedTextByOrdinal.ToArray());

			str = str.Replace("{{", "{").Replace("}}", "}").Trim();
		}

		public static void AppendOriginalQuery(ref string str, string original)
		{
			// Wraps the original in a block comment with a marker line, which RemoveOriginalQuery
			// looks for. Comment markers in the original are split, so only the wrapper's close it.
			str = str + NL + NL + @"/*" + NL + @"-- Original Query --" + NL + NL + original.Replace("/*", "/ *").Replace("*/", "* /") + NL + @"*/";
		}

		public static void RemoveOriginalQuery(ref string str)
		{
			var re = new Regex(@"/\*[\r\n\s]+-- Original Query --[\r\n\s]+.*?\*/", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			// Removes only the first marked block.
			str = re.Replace(str, "", 1).Trim();
		}
	}
}
