/*
 * Builds the help page HTML from Forms/Help.html. Image markers become tags taken from a static
 * cache of Forms/HelpImages files, keyed by name without extension. File markers become the file's
 * encoded text in a clickable block. Placeholder comments get the version, compile date,
 * transformer count, app folder and per-transformer help from the view model. The cache is shared
 * by all instances and is filled by the first constructor that finds it empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace TransformClipboard
{
	public class HelpHelper
	{
		private const string IMAGES_FOLDER = @"Forms/HelpImages";
		private MainWindowVM VM;

		/// <summary>
		/// The greedy (.+) keeps any spaces before "--&gt;" in the capture, so callers trim it.
		/// </summary>
		private static readonly Regex reEmbededImage = new Regex(@"<!--\s*IMAGE:\s*(.+)\s*-->", RegexOptions.IgnoreCase);
		private static readonly Regex reEmbededFiles = new Regex(@"<!--\s*FILE:\s*(.+)\s*-->", RegexOptions.IgnoreCase);

		private static Dictionary<string, EmbeddedImage> images = new Dictionary<string, EmbeddedImage>();

		public HelpHelper(MainWindowVM vm)
		{
			VM = vm;
			if (images == null)
				images = new Dictionary<string, EmbeddedImage>();
			if (images.Count == 0)
				LoadImages();
		}

		private void LoadImages()
		{
			images.Clear();
			var files = Directory.EnumerateFiles(Tools.GetAppRelativePath(IMAGES_FOLDER));
			foreach (var itemPath in files)
			{
				if (itemPath != null)
				{
					var itemName = Path.GetFileNameWithoutExtension(itemPath);
					var itemValue = new EmbeddedImage(itemPath);
					// Files that share a name but have different extensions overwrite each other,
					// and the last one enumerated wins.
					images[itemName] = itemValue;

					//HACK: so much...
					if (itemName == "Transmogrifier")
					{
						itemValue.ToolTip = @"Calvin and Hobbes Rule!";
					}
					else
					{
						// A name like "Copy_Text" gets the tooltip "Copy Text".
						itemValue.ToolTip = itemName.Replace("_", " ").Trim();
					}
				}
			}
		}

		/// <summary>
		/// Unknown names leave the marker, an HTML comment, in place; Replace swaps every identical
		/// marker at once.
		/// </summary>
		private void EmbedImages(ref string ret)
		{
			var matches = reEmbededImage.Matches(ret);
			if (matches != null && matches.Count > 0)
			{
				foreach (Match match in matches)
				{
					var key = match.Groups[1].Value?.Trim();
					var matchText = match.Value;
					EmbeddedImage val = null;
					if (images.TryGetValue(key, out val) && val != null)
					{
						ret = ret.Replace(matchText, val.GetHtmlImageTag());
					}
				}
			}
		}

		private void EmbedFiles(ref string ret)
		{
			var matches = reEmbededFiles.Matches(ret);
			if (matches != null && matches.Count > 0)
			{
				foreach (Match match in matches)
				{
					var path = match.Groups[1].Value?.Trim();
					var matchText = match.Value;
					if (File.Exists(Tools.GetAppRelativePath(path)))
					{
						// The full newline is replaced before lone CR and LF so that "\r\n" yields
						// one <br/>, not two.
						var contents = HttpUtility.HtmlEncode(File.ReadAllText(Tools.GetAppRelativePath(path)) ?? "")
							.Replace("\t", "&nbsp;&nbsp;&nbsp;&nbsp;")
							.Replace(" ", "&nbsp;")
							.Replace(Environment.NewLine, "<br/>")
							.Replace("\r", "<br/>")
							.Replace("\n", "<br/>");

						// Markers naming the same path get the same anchor.
						var anchor = "FILE" + path.GetHashCode();

						string text = @"
<a name=""" + anchor + @"""></a>
<a href='#" + anchor + @"' onclick=""toggle('" + anchor + @"')"">" + path + @"</a>
<br/>
<div class=""InlineFile"" id=""" + anchor + @""" onclick=""toggle('" + anchor + @"')"">" + contents + @"</div>
";

						ret = ret.Replace(matchText, text);
					}
					else
					{
						ret = ret.Replace(matchText, @"(File Not Found)");
					}
				}
			}
		}

		public string GetHelpText()
		{
			var ret = Tools.GetFileText(@"./Forms/Help.html");
			if (string.IsNullOrEmpty(ret))
				return "<html><body>Help File Not Found.</body></html>";

			// Embedding runs first, and embedded file text is HTML-encoded, so placeholder
			// comments inside it are not replaced.
			EmbedImages(ref ret);
			EmbedFiles(ref ret);

			var dateFormat = @"{0:dd MMMM yyyy}";
			if (VM.DebugAndFrillsMode)
				dateFormat += " {0:hh:mm:ss tt}";

			var version = string.Empty;
			try
			{
				version = Assembly.GetEntryAssembly().GetName().Version.ToString();
			}
			catch (Exception ex)
			{
				version = "0.0.0.0";
				VM.IgnoreException(ex);
			}

			ret = ret.Replace("<!-- DISPLAY NOFRILLS -->", VM.DebugAndFrillsMode ? "" : "display: none;");

			return ret.
				Replace("<!-- VERSION -->", version).
				Replace("<!-- COMPILE DATE -->", string.Format(dateFormat, Tools.GetCodeCompileDate())).
				Replace("<!-- TRANSFORMER COUNT -->", VM.TranformerCount + "").
				Replace("<!-- APP FOLDER -->", Tools.CurrentPath).
				Replace("<!-- TRANSFORMER HELP -->", GetTransformerHelpHtml());
		}

		private string GetTransformerHelpHtml()
		{
			var ret = new StringBuilder();
			// Transformers whose group is not system-added come first, then order by lower-cased
			// name; a shortcut code longer than 50 characters starts on its own line.
			foreach (var tx in VM.ActiveTransformers.OrderBy(t => t.Group.IsSystemAddedGroup ? 1 : 0).ThenBy(t => t.Name.ToLower()))
			{
				ret.Append($@"
<span title=""{(string.IsNullOrWhiteSpace(tx.SourceFile) ? "Code" : tx.SourceFile)}""><b>{HttpUtility.HtmlEncode(tx.Name)}</b></span>
{(tx.Hash.Length > 50 ? "<br/>" : "")}
<span class=""ShortcutHash"">
(Shortcut Code: ""<b>{tx.Hash}</b>"")
</span>
<br/>
{HttpUtility.HtmlEncode(tx.HelpText)}
<p/>
");
			}

			return ret.ToString();
		}
	}
}
