using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Toolkit;

namespace TransformClipboard
{
	[Serializable]
	public class Transmogrifier : TextTransformerBase
	{
		private const string TAB = "\t";

		/// <summary>
		/// OPTIONS to be applied to the Transmogrifier
		/// </summary>
		[Flags]
		public enum TransmogrifierOptions
		{
			NONE = 0,

			TRIM_ON_SPLIT_ROW = 1,

			TRIM_ON_SPLIT_COL = 1 << 1,

			REMOVE_EMPTY_ROWS = 1 << 2,

			REMOVE_EMPTY_CELLS = 1 << 3,

			NORMALIZE_NEW_LINES = 1 << 5,

			NORMALIZE_SPACES = 1 << 6,

			USE_COMMON_ESCAPE_CHARS = 1 << 7,

			DISTINCT_ROWS = 1 << 8,

			SORT_ROWS = 1 << 9,

			GRIDIFY = 1 << 10,

			SKIP_MASK_LAST_CELL = 1 << 11,
		}

		/// <summary>
		/// Case Conversion
		/// </summary>
		public enum CaseNormalizationOption
		{
			NONE = 0,

			LOWER = 1,

			UPPER = 2,

			TITLE = 3
		}

		/// <summary>
		/// Specifies how to split a string
		/// </summary>
		public enum SplitOption
		{
			CHAR = 0,

			STRING = 1,
			REGEX = 2
		};

		/// <summary>
		/// Characters used to split input into multiple rows
		/// </summary>
		public string LineSplitChars { get; set; }

		/// <summary>
		/// How line_split_chars are interpreted
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public SplitOption LineSplitMode { get; set; }

		/// <summary>
		/// Optional string to put between joined rows
		/// </summary>
		public string LineJoinString { get; set; }

		/// <summary>
		/// Characters used to split each row into multiple columns
		/// </summary>
		public string ColSplitChars { get; set; }

		/// <summary>
		/// How col_split_chars are interpreted
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public SplitOption ColSplitMode { get; set; }

		/// <summary>
		/// Optional string to put between joined columns
		/// </summary>
		public string ColJoinString { get; set; }

		/// <summary>
		/// Maps strings to replace to their replaced values
		/// </summary>
		public SerializableDictionary<string, string> ReplaceChars { get; set; }

		/// <summary>
		/// Maps regular expressions to their replaced values
		/// </summary>
		public SerializableDictionary<string, string> ReplaceRegex { get; set; }

		/// <summary>
		/// Indicates whether to perform string/regex replaces recursivelye until no more replaces can be performed
		/// </summary>
		public bool ReplaceRecurively { get; set; }

		private static readonly int RECURSIVE_LIMIT = Tools.GetAppSettingInt("RECURSIVE_LIMIT", 100);

		private static readonly ConcurrentDictionary<Type, int> InfiniteLoopCounter = new ConcurrentDictionary<Type, int>();

		public List<string> BeforeOrderedTransformerKeyCodes { get; set; }

		public List<string> AfterOrderedTransformerKeyCodes { get; set; }

		private List<TextTransformerBase> BeforeTransformers = new List<TextTransformerBase>();

		private List<TextTransformerBase> AfterTransformers = new List<TextTransformerBase>();

		/// <summary>
		/// Controls how the transmogrifier splits, joins, replaces, and filters strings
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		[JsonProperty(Order = -9600)]
		public TransmogrifierOptions Options { get; set; }

		public uint? TopRows { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		public RegexOptions RegularExpressionOptions { get; set; }

		[JsonConverter(typeof(StringEnumConverter))]
		[JsonProperty(Order = -9500)]
		public CaseNormalizationOption TargetCase { get; set; }

		[JsonProperty(Order = -9400)]
		public string Mask { get; set; }

		[JsonProperty(Order = -9300)]
		public SerializableDictionary<string, string> ConditionalMasks { get; set; }

		public string XSLTPath { get; set; }

		private bool Gridify => Options.HasFlag(TransmogrifierOptions.GRIDIFY);

		public Transmogrifier()
		{
			Name = string.Empty;
			HelpText = string.Empty;
			Enabled = true;
			Options = TransmogrifierOptions.NONE;
			TargetCase = CaseNormalizationOption.NONE;
			LineSplitMode = SplitOption.STRING;
			ColSplitMode = SplitOption.STRING;
			RegularExpressionOptions = RegexOptions.IgnoreCase;
			ReplaceChars = new SerializableDictionary<string, string>();
			ReplaceRegex = new SerializableDictionary<string, string>();
			ConditionalMasks = new SerializableDictionary<string, string>();
			BeforeOrderedTransformerKeyCodes = new List<string>();
			AfterOrderedTransformerKeyCodes = new List<string>();
			BeforeTransformers = new List<TextTransformerBase>();
			AfterTransformers = new List<TextTransformerBase>();
			ReplaceRecurively = false;
		}

		protected Transmogrifier(GroupSortOrder gso) : this()
		{
			Group = gso;
		}

		/// <summary>
		/// Transformer Entry Point
		/// </summary>
		/// <param name="str"></param>
		public override void Transform(ref string str)
		{
			// Null or empty input is returned unchanged, with no before or after transformers run.
			if (string.IsNullOrEmpty(str))
			{
				return;
			}

			// Normalize input first
			Step_Normalize(ref str);

			// do before transformations
			TransformReferenceTransformations(BeforeTransformers, ref str);

			// Split into rows
			var rows = Step_SplitLines(ref str);

			// Remove top and distinct lines, sort and truncate rows index
			Step_RowTopDistinctSort(ref rows);

			// Split each row into columns (char arrays)
			var cells = Step_SplitColumns(ref rows);

			// Remove empty rows/cells
			Step_RemoveEmpty(ref cells);

			// After removing empties nothing may remain; the result is then an empty string and
			// the later steps, including the after transformers, do not run.
			if (cells == null || cells.Count == 0)
			{
				str = string.Empty;
				Debug("Results Empty, exiting.");
				return;
			}

			// Perform character replacements
			Step_ReplaceChars(ref cells);

			// Perform regex replacements
			Step_ReplaceRegex(ref cells);

			// Apply any conditional masks
			Step_ApplyConditionalMasks(ref cells);

			// Apply mask
			Step_ApplyMask(ref cells, Mask);

			// Join resulting cells
			str = Step_JoinCells(ref cells);

			// Apply XSLT transforms
			Step_XSLTTranform(ref str);

			// Convert text case
			Step_ToCase(ref str);

			// do after transformations
			TransformReferenceTransformations(AfterTransformers, ref str);

			// Max throws when every row is empty, so this debug line is wrapped to keep it from
			// failing the transform.
			try
			{
				Debug("Rows {0} x Cells {1}.", cells.Count, cells.Max(a => a.Length));
			}
			catch (Exception)
			{
			}
		}

		private void Step_Normalize(ref string str)
		{
			// Normalize new lines
			if (Options.HasFlag(TransmogrifierOptions.NORMALIZE_NEW_LINES))
			{
				Debug("NORMALIZE_NEW_LINES");
				str = Tools.NormalizeNewLines(str);
			}

			// Normalize spaces
			if (Options.HasFlag(TransmogrifierOptions.NORMALIZE_SPACES))
			{
				Debug("NORMALIZE_SPACES");
				str = Tools.NormalizeSpaces(str);
			}
		}

		private List<string> Step_SplitLines(ref string str)
		{
			List<string> rows = new List<string>();

			//Split into rows/lines
			string rowSplitString = UnescapeInputString(LineSplitChars) ?? string.Empty;
			bool rowSplitTrim = Options.HasFlag(TransmogrifierOptions.TRIM_ON_SPLIT_ROW);
			SplitOption splitType = LineSplitMode;

			// no line spliting, but grid specified, split by environment
			if (string.IsNullOrEmpty(rowSplitString) && Gridify)
			{
				splitType = SplitOption.CHAR;
				rowSplitString = Environment.NewLine;
				rowSplitTrim = false;
			}

			if (!string.IsNullOrEmpty(rowSplitString))
			{
				Debug("Splitting Rows On: {0}", rowSplitString);

				rows.AddRange(SplitString(str, rowSplitString, splitType, rowSplitTrim));
			}
			else
			{
				rows.Add(rowSplitTrim ? str.Trim() : str);
			}

			return rows;
		}

		private void Step_RowTopDistinctSort(ref List<string> rows)
		{
			// Remove any rows
			if (TopRows > 0 && rows != null && TopRows < rows.Count)
			{
				Debug("TopRows");
				rows = rows.Where(r => !string.IsNullOrWhiteSpace(r)).Take((int)TopRows.Value).ToList();
			}

			// Create list of distict items
			if (Options.HasFlag(TransmogrifierOptions.DISTINCT_ROWS) && rows != null)
			{
				Debug("DISTINCT_ROWS");
				rows = rows.Distinct().ToList();
			}

			// Sort rows
			if (Options.HasFlag(TransmogrifierOptions.SORT_ROWS) && rows != null)
			{
				Debug("SORT_ROWS");
				// Sorting ignores case by lowering a copy of each row; the rows keep their own
				// case.
				rows = rows.OrderBy(s => (s ?? "").ToLower()).ToList();
			}
		}

		private List<string[]> Step_SplitColumns(ref List<string> rows)
		{
			// Split each row into columns (char arrays)
			var cells = new List<string[]>();
			string colSplitString = UnescapeInputString(ColSplitChars) ?? string.Empty;
			bool colSplitTrim = Options.HasFlag(TransmogrifierOptions.TRIM_ON_SPLIT_COL);

			// Gridify with no column splitter uses tab, matching the tab join in Step_JoinCells.
			if (string.IsNullOrEmpty(colSplitString) && Gridify)
			{
				colSplitString = TAB;
				colSplitTrim = false;
			}

			bool haveSplitter = !string.IsNullOrEmpty(colSplitString);

			if (haveSplitter)
			{
				Debug("Splitting Columns On: {0}", colSplitString);
			}

			foreach (string row in rows)
			{
				// Split input into cells
				if (haveSplitter)
				{
					cells.Add(SplitString(row, colSplitString, ColSplitMode, colSplitTrim));
				}
				else
				{
					cells.Add(new string[1] { colSplitTrim ? row.Trim() : row });
				}
			}

			return cells;
		}

		private void Step_RemoveEmpty(ref List<string[]> cells)
		{
			// Remove empty cells (in rows)
			if (Options.HasFlag(TransmogrifierOptions.REMOVE_EMPTY_CELLS))
			{
				Debug("REMOVE_EMPTY_CELLS");
				for (int i = cells.Count - 1; i >= 0; i--)
				{
					cells[i] = cells[i].Where(s => !string.IsNullOrEmpty(s)).ToArray();
				}
			}

			// Remove cells that only contain blank strings
			if (Options.HasFlag(TransmogrifierOptions.REMOVE_EMPTY_ROWS) || Gridify)
			{
				Debug("REMOVE_EMPTY_ROWS");
				cells.RemoveAll(arr => arr == null || arr.Length == 0 || arr.All(s => string.IsNullOrEmpty(s)));
			}
		}

		private void Step_ReplaceChars(ref List<string[]> cells)
		{
			// character replacements
			if (ReplaceChars != null && ReplaceChars.Count > 0)
			{
				foreach (var replaceChar in ReplaceChars)
				{
					var from = UnescapeInputString(replaceChar.Key);
					var to = UnescapeInputString(replaceChar.Value);

					Debug("Replacing Chars: \"{0}\" with \"{1}\".", from, to);

					// This runs the replacement once, then repeats it only while something changed
					// and recursion is on, up to RECURSIVE_LIMIT more passes.
					for (int i = RECURSIVE_LIMIT; ReplaceCellsInLine(ref cells, false, c => c.Replace(from, to)) && ReplaceRecurively && i > 0; i--) ;
				}
			}
		}

		private void Step_ReplaceRegex(ref List<string[]> cells)
		{
			// regex replacements
			if (ReplaceRegex != null && ReplaceRegex.Count > 0)
			{
				var options = ReOptions;

				foreach (var kvp in ReplaceRegex)
				{
					Debug("Replacing Regex: \"{0}\" with \"{1}\".", kvp.Key, kvp.Value);
					// The recursion rule matches the char replacements; a pattern that keeps
					// matching its own output stops at RECURSIVE_LIMIT passes rather than looping
					// forever.
					for (int i = RECURSIVE_LIMIT; ReplaceCellsInLine(ref cells, false, c => Regex.Replace(c, kvp.Key, kvp.Value, options)) && ReplaceRecurively && i > 0; i--) ;
				}
			}
		}

		private void Step_ApplyConditionalMasks(ref List<string[]> cells)
		{
			if (ConditionalMasks == null || ConditionalMasks.Count == 0)
				return;

			foreach (var kvp in ConditionalMasks)
			{
				if (string.IsNullOrEmpty(kvp.Key) || string.IsNullOrEmpty(kvp.Value))
					continue;

				Debug("Applying Conditional ({0}) Mask: \"{1}\".", kvp.Key, kvp.Value);

				var encapsulatingPat = new Regex(kvp.Key, RegularExpressionOptions);

				Step_ApplyMask(ref cells, kvp.Value, encapsulatingPat);
			}
		}

		private void Step_ApplyMask(ref List<string[]> cells, string rawMask, Regex matchPattern = null)
		{
			// Apply mask
			string mask = UnescapeInputString(rawMask) ?? string.Empty;

			//skip masking if the mask is basically a no-op
			if (!string.IsNullOrEmpty(mask) && Regex.IsMatch(mask, @".*(\{\d+.*\}).*") && mask != "{0}")
			{
				Debug("Applying Mask: \"{0}\".", mask);

				var firstPassCounters = Regex.Matches(mask, @"(\{\d+.*?\})");
				// All braces are doubled so literal braces survive string.Format, then each
				// placeholder match is restored. For example "a{0}b{x}" becomes "a{0}b{{x}}" and
				// formats "Q" to "aQb{x}".
				mask = mask.Replace("{", "{{")
					.Replace("}", "}}");
				foreach (var m in firstPassCounters
					.OfType<Match>()
					.Select(m => m.Groups[1].Value)
					.Distinct())
					mask = mask.Replace("{" + m + "}", m);

				// With no pattern the null-conditional gives null, which is not false, so every
				// cell is masked; with a pattern only matching cells are masked.
				ReplaceCellsInLine(ref cells, Options.HasFlag(TransmogrifierOptions.SKIP_MASK_LAST_CELL), c => matchPattern?.IsMatch(c) != false ?
					string.Format(mask, c) :
					c);
			}
		}

		private string Step_JoinCells(ref List<string[]> cells)
		{
			// Join resulting cells

			string lineJoinStr = UnescapeInputString(LineJoinString) ?? string.Empty;
			string colJoinStr = UnescapeInputString(ColJoinString) ?? string.Empty;

			if (Gridify)
			{
				if (string.IsNullOrEmpty(lineJoinStr))
				{
					lineJoinStr = Environment.NewLine;
				}

				if (string.IsNullOrEmpty(colJoinStr))
				{
					colJoinStr = TAB;
				}
			}

			Debug("Joining On: Row: \"{0}\", Col: \"{1}\".", lineJoinStr, colJoinStr);

			return string.Join(lineJoinStr, cells.Select(row => string.Join(colJoinStr, row)));
		}

		private void Step_XSLTTranform(ref string str)
		{
			// XSLT Processing (optional)
			if (string.IsNullOrEmpty(XSLTPath))
			{
				return;
			}

			string absXSLPath = Tools.GetAppRelativePath(XSLTPath);
			if (string.IsNullOrEmpty(absXSLPath) || !File.Exists(absXSLPath))
			{
				Tools.WriteEventLogEntry($"Missing XSLT File: {absXSLPath}", true);
				return;
			}

			// When the input is not valid XML or the transform fails, the error is logged and str
			// keeps its pre-XSLT value.
			XDocument output = new XDocument();
			try
			{
				using (XmlWriter outputWriter = output.CreateWriter())
				{
					XslCompiledTransform xslt = new XslCompiledTransform();
					using (XmlReader xslReader = XmlReader.Create(absXSLPath))
					{
						xslt.Load(xslReader);
					}

					XDocument doc = XDocument.Parse(str);

					xslt.Transform(doc.CreateReader(), outputWriter);
				}
			}
			catch (Exception x)
			{
				Tools.WriteEventLogEntry("Error Transforming XML with XSLT File: " + x.ToString(), true);
				return;
			}

			str = output.ToString();
		}

		private void Step_ToCase(ref string str)
		{
			// Convert case
			switch (TargetCase)
			{
				case CaseNormalizationOption.LOWER:
					Debug("Converting to lower case.");
					str = str.ToLower();
					break;

				case CaseNormalizationOption.UPPER:
					Debug("Converting to UPPPER case.");
					str = str.ToUpper();
					break;

				case CaseNormalizationOption.TITLE:
					Debug("Converting to Title case.");
					// Lowering first lets ToTitleCase change all-caps words, which it otherwise
					// leaves as they are.
					str = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str.ToLower());
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Round trips a string through a string literal so special characters can be backslash-escaped
		/// </summary>
		/// <param name="input"></param>
		/// <returns></returns>
		private string UnescapeInputString(string input)
		{
			return Tools.UnescapePseudoEscapeSequences(input, Options.HasFlag(TransmogrifierOptions.USE_COMMON_ESCAPE_CHARS));
		}

		/// <summary>
		/// Gets a correct re2 options object
		/// </summary>
		private RegexOptions ReOptions => RegularExpressionOptions;

		/// <summary>
		/// Splits a string by a character, string, or regex object
		/// </summary>
		/// <param name="data"></param>
		/// <param name="splitter"></param>
		/// <param name="mode"></param>
		/// <param name="doTrim"></param>
		/// <returns></returns>
		private string[] SplitString(string data, string splitter, SplitOption mode, bool doTrim)
		{
			// Empty data gives no elements rather than one empty one, so an empty row yields a row
			// with no cells.
			if (string.IsNullOrEmpty(data))
			{
				return Array.Empty<string>();
			}

			if (string.IsNullOrEmpty(splitter))
			{
				return new string[] { data };
			}

			string[] arr = null;

			switch (mode)
			{
				case SplitOption.CHAR:
					// In CHAR mode each character of the splitter is a separate delimiter, not a
					// sequence.
					arr = data.Split(splitter.ToCharArray());
					break;
				case SplitOption.STRING:
					arr = data.Split(new string[] { splitter }, StringSplitOptions.None);
					break;
				case SplitOption.REGEX:
					arr = Regex.Split(data, splitter, ReOptions);
					break;
				default:
					Tools.WriteEventLogEntry("Invalid SplitString Mode: " + mode, true);

					throw new InvalidOperationException("Invalid SplitString Mode: " + mode);
			}

			if (arr == null)
			{
				return Array.Empty<string>();
			}

			return doTrim ? arr.Select(s => s.Trim()).ToArray() : arr;
		}

		/// <summary>
		/// Runs a function against a line object, iterating over the list.
		/// </summary>
		/// <param name="cells"></param>
		/// <param name="skipLast">skips the last cell in a line, on redundant masks</param>
		/// <param name="replaceFunction"></param>
		/// <returns></returns>
		private bool ReplaceCellsInLine(ref List<string[]> cells, bool skipLast, Func<string, string> replaceFunction)
		{
			bool replaced = false;

			if (cells == null || cells.Count == 0)
			{
				return false;
			}

			// With skipLast, the last row is skipped, not the last cell in each row.
			var target = skipLast ? 
				cells.Take(cells.Count - 1) :
				cells;

			foreach (var row in target)
			{
				// The change is written back into the row array itself, so the caller's list sees
				// it without reassignment.
				for (int j = row.Length - 1; j >= 0; j--)
				{
					string temp = replaceFunction(row[j]);

					if (temp != row[j])
					{
						row[j] = temp;
						replaced = true;
					}
				}
			}

			return replaced;
		}

		public static List<Transmogrifier> GetAllTransmogrifiers(string DirectoryRoot)
		{
			List<Transmogrifier> transmogrifiers = new List<Transmogrifier>();

			if (string.IsNullOrEmpty(DirectoryRoot))
			{
				return transmogrifiers;
			}

			var di = new DirectoryInfo(DirectoryRoot);
			if (di == null || !di.Exists)
			{
				return transmogrifiers; //we don't want to throw any errors on "just not found"
			}

			string diFullName = di.FullName;

			var fi = new List<FileInfo>();
			// Both xml and json files in all subfolders are loaded; files that fail to deserialize
			// are dropped.
			fi.AddRange(di.GetFiles($"*.xml", System.IO.SearchOption.AllDirectories));
			fi.AddRange(di.GetFiles($"*.json", System.IO.SearchOption.AllDirectories));

			transmogrifiers.AddRange(
				fi.Select(f => Deserialize<Transmogrifier>(diFullName, f))
				.Where(mt => mt != null));

			PostLoadedInitAll(transmogrifiers);

			Alerter.DebugStatic("Loaded {0} Transmogrifier(s)", transmogrifiers.Count);

			return transmogrifiers;
		}

		public static void PostLoadedInitAll(IEnumerable<TextTransformerBase> items)
		{
			if (items == null)
			{
				return;
			}

			var mogs = items.OfType<Transmogrifier>();

			if (mogs == null)
			{
				return;
			}

			foreach (var t in mogs)
			{
				t.PostLoadedInit(mogs);
			}
		}

		/// <summary>
		/// Must run after all transformers are loaded, since key codes resolve against the full
		/// set.
		/// </summary>
		private void PostLoadedInit(IEnumerable<Transmogrifier> allTransformers)
		{
			BeforeTransformers = ResolveFromCodes(allTransformers, BeforeOrderedTransformerKeyCodes);
			AfterTransformers = ResolveFromCodes(allTransformers, AfterOrderedTransformerKeyCodes);

			// Removing itself stops a direct self reference; indirect cycles rely on the loop
			// counter instead.
			BeforeTransformers.Remove(this);
			AfterTransformers.Remove(this);
		}

		/// <summary>
		/// called by base.Transform, will resolve nested transformations
		/// </summary>
		/// <param name="transformers"></param>
		/// <param name="str"></param>
		private void TransformReferenceTransformations(IEnumerable<TextTransformerBase> transformers, ref string str)
		{
			if (transformers == null)
			{
				return;
			}

			foreach (var reft in transformers)
			{
				try
				{
					// The counter is keyed by type and shared by all instances and threads, so
					// nested transformers of the same type stop once their total calls reach
					// RECURSIVE_LIMIT until ResetInfiniteLoopCounter runs.
					if (InfiniteLoopCounter.AddOrUpdate(reft.GetType(), 1, (t, c) => c + 1) < RECURSIVE_LIMIT)
					{
						reft.Transform(ref str);
					}
					else
					{
						Debug("Recursive limit reached for reference transformer: {0}", reft.Name);
					}
				}
				catch (Exception x)
				{
					Tools.WriteErrorEventLogEntry(x);
				}
			}
		}

		public static void ResetInfiniteLoopCounter()
		{
			InfiniteLoopCounter.Clear();
		}
	}
}
