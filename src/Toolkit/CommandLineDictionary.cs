/*
 * Turns "/key:value" switch text into a string dictionary and back. ParseCommandLine splits on "/"
 * and then on ":", upper-cases keys and strips quotes from values. Merge copies pairs in and
 * overwrites existing keys. ToString rebuilds the switch text, and ContainsKeyCaseInsensitive
 * compares keys after lower-casing them and stripping separators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Toolkit
{
	[Serializable]
	public class CommandLineDictionary : Dictionary<string, string>
	{
		private const string CLP_KEY_SEP = @"/";
		private const string CLP_VAL_SEP = @":";

		/// <summary>
		/// The first element, the executable path, is dropped, and the remaining arguments are
		/// rejoined with single spaces.
		/// </summary>
		public static string CommandLineArgs
		{
			get
			{
				var args = Environment.GetCommandLineArgs().Skip(1);
				return string.Join(" ", args);
			}
		}

		public CommandLineDictionary() : this(false)
		{
		}

		public CommandLineDictionary(bool get_current_command_line) : this(get_current_command_line ? CommandLineArgs : string.Empty)
		{
		}

		public CommandLineDictionary(string command_line)
		{
			if (string.IsNullOrEmpty(command_line))
				return;
			Merge(command_line);
		}

		/// <summary>
		/// For "/a:1 /b:\"x:y\"" the pieces "a:1 " and "b:\"x:y\"" give A=1 and B=x:y, because the
		/// text after the first ":" is rejoined. Text before the first "/" becomes a key of its
		/// own, and a repeated key keeps its last value.
		/// </summary>
		public static Dictionary<string, string> ParseCommandLine(string command_line, string key_seperator, string value_seperator)
		{
			var ret = new Dictionary<string, string>();
			if (string.IsNullOrEmpty(command_line))
				return ret;

			if (string.IsNullOrEmpty(key_seperator))
				return ret;

			var has_value_seperator = !string.IsNullOrEmpty(value_seperator);

			var normalize = new Func<string,string>(s => s.Trim().ToUpper());

			var parsed = command_line.Split(new string[] { key_seperator }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var item in parsed)
			{
				if (has_value_seperator)
				{
					var kvp = item.Split(new string[] { value_seperator }, StringSplitOptions.None);
					string key = string.Empty;
					string val = string.Empty;
					if (kvp.Length > 0)
					{
						//possible leading whitespace
						key = normalize(kvp[0]);
						//trim whitespace and any value quotes
						if (kvp.Length > 1)
							val = string.Join(value_seperator, kvp.Skip(1)).Trim().TrimStart(@""""[0]).TrimEnd(@""""[0]);

						ret[key] = val;
					}
				}
				else
					ret[normalize(item)] = string.Empty;
			}

			return ret;
		}

		public void Merge(string command_line)
		{
			Merge(ParseCommandLine(command_line, CLP_KEY_SEP, CLP_VAL_SEP));
		}

		/// <summary>
		/// Keys are stored as given, not normalized, so entries merged here can differ in case from
		/// parsed ones.
		/// </summary>
		public void Merge(Dictionary<string,string> command_line_dict)
		{
			foreach (var item in command_line_dict)
				this[item.Key] = item.Value;
		}

		public override string ToString()
		{
			return ToString(CLP_KEY_SEP, CLP_VAL_SEP);
		}

		/// <summary>
		/// Each pair becomes " /KEY:value", or " /KEY" when the value is empty, and the leading
		/// space is trimmed off the result.
		/// </summary>
		public string ToString(string key_seperator, string value_seperator)
		{
			var ret = new StringBuilder();
			foreach (var kvp in this)
				ret.AppendFormat(" {0}{1}{2}{3}", key_seperator, kvp.Key, string.IsNullOrEmpty(kvp.Value) ? string.Empty : value_seperator, kvp.Value);
			return ret.ToString().Trim();
		}

		/// <summary>
		/// Scans every key and compares after the same normalization, because the dictionary's own
		/// lookup is case-sensitive.
		/// </summary>
		public bool ContainsKeyCaseInsensitive(string seek)
		{
			var needle = Normalize(seek);
			var haystack = this.Keys.Select(s => Normalize(s));
			return haystack.Contains(needle);
		}

		private string Normalize(string str)
		{
			return (str ?? "").Trim(CLP_KEY_SEP[0]).Trim(CLP_VAL_SEP[0]).Trim().ToLower();
		}

	}
}
