/*
 * Base for every text transformer and the shared registry of them; a subclass supplies Transform,
 * which rewrites the string passed by reference. AllTransformers builds one sorted list under a
 * lock and caches it. The list draws on types found by reflection in this assembly, transmogrifier
 * files under the transmogrifier folder, and the character and date replacer libraries.
 * GetAllTransformers keeps the enabled items and can insert group separators. AddTransmogrifier
 * and ClearCache drop the cached list so the next request rebuilds it. Serialize and Deserialize
 * move single transformers to and from files through a serializer chosen by file extension.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using TransformClipboard.Serialization;
using TransformClipboard.Transformers;

namespace TransformClipboard
{
  [Serializable]
  public abstract class TextTransformerBase : Toolkit.Alerter
  {
    public static readonly string DEFAULT_NEWLINE = Environment.NewLine;
    private static readonly string TRANSMOGRIFIER_ROOT = Tools.GetAppRelativePath("Transformers\\Transmogrifiers");

    /// <summary>
    /// Distinct removes Environment.NewLine when it equals "\n" or "\r". On Windows it is "\r\n"
    /// and stays first, so Split takes a CRLF pair as one separator instead of two.
    /// </summary>
    public static readonly string[] NEWLINE_SPLIT = new[] { DEFAULT_NEWLINE, "\n", "\r" }.Distinct().ToArray();
    public static readonly string[] WHITEPACE_SPLIT = new[] { DEFAULT_NEWLINE, "\n", "\r", "\t" }.Distinct().ToArray();
    private const int DEFAULT_RANK = 0;
    /// <summary>
    /// AddUT replaces this marker with the input, so a test can declare that the text must come
    /// back unchanged.
    /// </summary>
    public const string NO_CHANGE = "$$$NO_CHANGE$$$";

    private static object LOCK_OBJECT = new object();
    private static List<TextTransformerBase> _AllTransformers = null;
    /// <summary>
    /// Cached result of Hash; the Name, GroupCode and Group setters clear it because the hash is
    /// built from the group code and the name.
    /// </summary>
    private string _HashCache;
    private GroupSortOrder _Group = GroupSortOrder.UNKNOWN_GROUP;
    private string _Name;

    [JsonProperty(Order = 30)]
    public bool Enabled { get; set; } = true;

    [JsonProperty(Order = 10)]
    public string GroupCode { get { return _Group.Code; } set { _Group = GroupSortOrder.GetByCode(value); _HashCache = null; } }

    [JsonProperty(Order = 20)]
    public string Name { get { return _Name; } set { _Name = value; _HashCache = null; } }

    [XmlIgnore, JsonIgnore]
    public string DisplayName
    {
      get
      {
        return Name + (AdditionalIndicators.HasFlag(TransformerFlags.Beta) ? " (Beta)" : "");
      }
    }

    [JsonProperty(Order = 40)]
    public string HelpText { get; set; }

    [JsonProperty(Order = 50)]
    public int Rank { get; set; }

    [JsonProperty(Order = 60)]
    public TransformerFlags AdditionalIndicators { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    [JsonProperty(Order = 70)]
    public TextDataFormat ClipboardFormat { get; set; }

    [JsonProperty(Order = 80)]
    public List<InLineUnitTest> UnitTests { get; set; }

    [XmlIgnore, JsonIgnore]
    public string SourceFile { get; set; }

    [XmlIgnore, JsonIgnore]
    public GroupSortOrder Group
    {
      get
      {
        return _Group;
      }
      set
      {
        _Group = value;
        // Setting GroupCode runs the code lookup, so _Group ends up as whatever
        // GroupSortOrder.GetByCode returns for value.Code.
        GroupCode = value.Code;
        _HashCache = null;
      }
    }

    [XmlIgnore, JsonIgnore]
    private int GroupOrder { get { return Group != null ? Group.SortOrder : GroupSortOrder.DEFAULT_SORT_ORDER; } }

    /// <summary>
    /// Built on first read from "{GroupCode}_{Name}", so group TEXT and name Upper hash
    /// "TEXT_Upper"; it is recomputed only after a setter clears the cache.
    /// </summary>
    [XmlIgnore, JsonIgnore]
    public string Hash { get { if (_HashCache == null) { _HashCache = GetHash($"{GroupCode}_{Name}"); } return _HashCache; } }

    public abstract void Transform(ref string str);

    public TextTransformerBase()
        : this(string.Empty) { }

    protected TextTransformerBase(GroupSortOrder gso)
        : this(string.Empty) { Group = gso; }

    protected TextTransformerBase(string name)
        : this(DEFAULT_RANK, "", name, string.Empty) { }

    protected TextTransformerBase(string name, string help_text)
        : this(DEFAULT_RANK, "", name, help_text) { }

    protected TextTransformerBase(string groupCode, string name, string help_text)
        : this(DEFAULT_RANK, groupCode, name, help_text) { }

    /// <summary>
    /// UnitTests is created before AddUTs runs because subclass overrides add to it. An empty name
    /// falls back to the runtime type's name.
    /// </summary>
    protected TextTransformerBase(int rank, string groupCode, string name, string help_text)
    {
      GroupCode = groupCode ?? string.Empty;
      Rank = rank;
      Name = string.IsNullOrEmpty(name)
                 ? GetType().Name
                 : name;
      HelpText = help_text ?? string.Empty;
      ClipboardFormat = TextDataFormat.Text;
      UnitTests = new List<InLineUnitTest>();
      AddUTs();
    }

    public void AddUT(string name, string input, string expectedResult)
    {
      if (expectedResult == NO_CHANGE)
      {
        expectedResult = input;
      }
      UnitTests.Add(new InLineUnitTest(name, input, expectedResult));
    }

    public virtual void AddUTs()
    {
    }

    /// <summary>
    /// Null becomes empty, and commas at either end are trimmed before Tools.NormalizeString builds
    /// the key that ResolveFromCodes compares.
    /// </summary>
    public static string GetHash(string str_txt)
    {
      return Tools.NormalizeString((str_txt ?? "").Trim(','));
    }

    /// <summary>
    /// Splits on newlines and tabs plus any extra separators and keeps empty entries, so
    /// "a\r\n\r\nb" gives "a", "", "b". Spaces split only when passed in.
    /// </summary>
    public static string[] Split(string str, params string[] additionalSplitString)
    {
      if (String.IsNullOrEmpty(str)) { return new string[0]; }

      List<string> splitter = new List<string>(WHITEPACE_SPLIT);

      splitter.AddRange(additionalSplitString);

      return str.Split(splitter.ToArray(), StringSplitOptions.None).ToArray();
    }

    /// <summary>
    /// Splits on each CR and LF separately; the empty piece between a CR and its LF is dropped with
    /// the other blank lines, and the remaining lines are trimmed. The string itself is not
    /// reassigned.
    /// </summary>
    public static string[] SplitToNonBlankLines(ref string str)
    {
      if (String.IsNullOrEmpty(str)) { return new string[0]; }

      return str.Split(new char[] { '\r', '\n' }).Where(s => !String.IsNullOrWhiteSpace(s.Trim())).Select(s => s.Trim()).ToArray();
    }

    /// <summary>
    /// MemberwiseClone is shallow, so the copy shares reference members such as the UnitTests list
    /// with the original.
    /// </summary>
    public static T Clone<T>(T other) where T : TextTransformerBase
    {
      return (T)other.MemberwiseClone();
    }

    private static SerializationToolsFactory<T> GetSerializationFactory<T>() where T : TextTransformerBase
    {
      return new SerializationToolsFactory<T>();
    }

    public string Serialize<T>() where T : TextTransformerBase
    {
      return Serialize(GetSerializationFactory<T>().GetDefault());
    }

    public string Serialize<T>(ISerializationTools<T> serializer) where T : TextTransformerBase
    {
      return serializer.Serialize((T)this);
    }

    /// <summary>
    /// Uses the serializer mapped to the file's extension, or the default one when none is mapped,
    /// and overwrites any existing file.
    /// </summary>
    public void Serialize<T>(string ToFileName) where T : TextTransformerBase
    {
      var fac = GetSerializationFactory<T>();

      var serializer = fac.GetForFile(ToFileName) ?? fac.GetDefault();

      File.WriteAllText(ToFileName, Serialize(serializer));
    }

    public static T Deserialize<T>(FileInfo fi) where T : TextTransformerBase
    {
      return Deserialize<T>("", fi);
    }

    /// <summary>
    /// Returns null for a missing file or an unmapped extension. A loaded item gets its SourceFile
    /// and takes its name from the file name when blank. A blank group code is taken from the
    /// folder with fileRoot removed, matched without case: root C:\App\T and folder C:\App\T\Text
    /// leave \TEXT, which is then normalized.
    /// </summary>
    public static T Deserialize<T>(string fileRoot, FileInfo fi) where T : TextTransformerBase
    {
      if (fi == null || !fi.Exists) { return null; }

      var serializer = GetSerializationFactory<T>().GetForFile(fi);

      if (serializer == null)
      {
        DebugStatic("Unable to find a de/serializer for file \"{0}\". Extension \"{1}\" not mapped to a known de/serializer.", fi.FullName, fi.Extension);
        return null;
      }

      var txr = serializer.Deserialize(fi, null);

      if (txr != null)
      {
        DebugStatic("Loaded Transmogrifier: \"{0}\" from file \"{1}\".", txr.Name, fi.FullName);
        txr.SourceFile = fi.FullName;

        if (String.IsNullOrWhiteSpace(txr.Name))
        {
          txr.Name = Path.GetFileNameWithoutExtension(fi.Name);
        }

        if (String.IsNullOrWhiteSpace(txr.GroupCode))
        {
          var group_name = fi.Directory.FullName.ToUpper();

          // Look in context of the transmogrifier folder, not the full path as an anchoring group name!
          if (!String.IsNullOrWhiteSpace(fileRoot))
          { group_name = group_name.Replace(fileRoot.ToUpper(), ""); }

          txr.GroupCode = Tools.NormalizeString(group_name);
        }

        txr.Name = (txr.Name ?? "").Trim();
        txr.HelpText = (txr.HelpText ?? "").Trim();
      }

      return txr;
    }

    public static IEnumerable<TextTransformerBase> GetAllTransformers(bool include_spacers, Toolkit.Alerter alerter)
    {
      var list = AllTransformers(alerter).Where(t => t.Enabled);
      if (!include_spacers) { return list.ToArray(); }

      var spacedList = new List<TextTransformerBase>();
      var lastcode = "";

      // A separator goes in whenever the group code differs from the previous item's, so codes A,
      // A, B give separator A, a1, a2, separator B, b1. A first item with an empty code gets no
      // separator, since lastcode starts empty.
      foreach (var sortItem in list)
      {
        if (lastcode != sortItem.GroupCode)
        {
          spacedList.Add(new ListSeperatorTransformer(sortItem.Group));
          lastcode = sortItem.GroupCode;
        }
        spacedList.Add(sortItem);
      }

      return spacedList;
    }

    /// <summary>
    /// Scans only this assembly's exported subclasses, minus the four excluded types, and creates
    /// each with its parameterless constructor. A type that cannot be created is logged and
    /// skipped, and a failure of the scan itself returns what was gathered so far.
    /// </summary>
    private static List<TextTransformerBase> ReflecedTransformers()
    {
      var list = new List<TextTransformerBase>();
      var asms = new List<System.Reflection.Assembly>();

      Type[] ignore_types = { // Excluded Transformer classes
        typeof(Transmogrifier),
        typeof(ListSeperatorTransformer),
        typeof(CharReplaceTransformer),
        typeof(DateTimeReplaceTransformer)
      };

      asms.Add(System.Reflection.Assembly.GetAssembly(typeof(TextTransformerBase)));

      try
      {
        foreach (var asm in asms)
        {
          foreach (var tnt in asm.GetExportedTypes().Where(t => t.IsSubclassOf(typeof(TextTransformerBase)) && !ignore_types.Contains(t)))
          {
            TextTransformerBase txf = null;
            try
            {
              txf = Activator.CreateInstance(tnt) as TextTransformerBase;
            }
            catch (Exception ex)
            {
              Tools.WriteErrorEventLogEntry(ex); // Ignore it...
            }

            if (txf != null) { list.Add(txf); }
          }
        }
      }
      catch (Exception ex) { DebugStatic(ex.ToString()); }

      return list;
    }

    private static List<TextTransformerBase> AllTransformers(Toolkit.Alerter alerter)
    {
      lock (LOCK_OBJECT)
      {
        // An empty list counts as not loaded, as does the null list that ClearCache leaves, which
        // forces a rebuild.
        if (_AllTransformers == null || !_AllTransformers.Any())
        {
          var fullList = new List<TextTransformerBase>();

          fullList.AddRange(ReflecedTransformers());
          fullList.AddRange(Transmogrifier.GetAllTransmogrifiers(TRANSMOGRIFIER_ROOT));
          fullList.AddRange(CharReplacerLib.Instance.CharTransformers);
          fullList.AddRange(DateReplacerLib.Instance.DateTimeTransformers);

          // Null entries from any source are dropped. The order is group sort order, then rank,
          // then name ignoring case.
          _AllTransformers = new List<TextTransformerBase>(fullList.Where(t => t != null)
                                                                   .OrderBy(t => t.GroupOrder)
                                                                   .ThenBy(t => t.Rank)
                                                                   .ThenBy(t => (t.Name ?? "").ToLower()));

          // Only the alerter passed on the building call is subscribed; later calls reuse the
          // cache. With no enabled item, an error is raised and nothing is subscribed. A non-empty
          // list stays cached, while an empty one is rebuilt on the next call.
          if (_AllTransformers == null || !_AllTransformers.Any(tt => tt.Enabled))
          {
            alerter.Error("No valid and enabled transformers found.  Ensure all proper .dll files are in the application directory.");
          }
          else
          {
            foreach (var t in _AllTransformers)
            {
              t.Subscribe(alerter);
            }
          }
        }
        // Read inside the lock, so a reset on another thread cannot hand back null.
        return _AllTransformers;
      }
    }

    /// <summary>
    /// Returns false for a null path, a missing file, or an extension other than json or xml; the
    /// dot and case are ignored, so ".JSON" passes. An accepted file is copied, replacing one of
    /// the same name, into a drop folder under the root that the next load reads from.
    /// </summary>
    public static bool AddTransmogrifier(string fullFilePath, Toolkit.Alerter alerter)
    {
      if (fullFilePath == null) { alerter.Debug("Unexpected Drop Type Data"); return false; }
      if (!File.Exists(fullFilePath)) { alerter.Warn("Missing Dropped File: {0}", fullFilePath); return false; }

      var ext = Path.GetExtension(fullFilePath)
                    .TrimStart('.')
                    .ToLower()
                    .Trim();

      if (!new[] { "json", "xml" }.Contains(ext)) { alerter.Warn($"Unknown File Type: {ext}"); return false; }

      try
      {
        var dir = Path.Combine(TRANSMOGRIFIER_ROOT, "Drag-n-Dropped Transmogrifiers");
        if (!Directory.Exists(dir)) { Directory.CreateDirectory(dir); }

        File.Copy(fullFilePath, Path.Combine(dir, Path.GetFileName(fullFilePath)), true);

        // This waits for a load running at the same time, so the reset is not lost to it.
        lock (LOCK_OBJECT) { _AllTransformers = null; } // Force load reset -- The next load request will refresh the list.

        return true;
      }
      catch (Exception ex) { DebugStatic(ex.ToString()); }

      return false;
    }

    /// <summary>
    /// Keeps the order of codes, taking the first transformer whose Hash equals each code; a
    /// repeated code adds the same item again, and an unknown code is logged and skipped. Null or
    /// empty inputs give an empty list.
    /// </summary>
    public static List<TextTransformerBase> ResolveFromCodes(IEnumerable<TextTransformerBase> tranformers, IEnumerable<string> codes)
    {
      var list = new List<TextTransformerBase>();
      if (tranformers == null || tranformers.Count() == 0 ||
          codes == null || codes.Count() == 0) { return list; }

      foreach (var code in codes)
      {
        var txf = tranformers.FirstOrDefault(t => t.Hash == code);
        if (txf != null) { list.Add(txf); }
        else
        {
          var msg = $"Error: Cannot Find Transmogrifier \"{code}\" in TextTransformerBase.ResolveFromCodes.";
          DebugStatic(msg);
          Tools.WriteEventLogEntry(msg, true);
        }
      }

      return list;
    }

    public static void ClearCache()
    {
      // The list is dropped, not emptied, so a reader enumerating it keeps a whole list.
      lock (LOCK_OBJECT) { _AllTransformers = null; }
    }

    public override string ToString()
    {
      return $"{GroupCode}::{Name}";
    }
  }
}
