/*
 * Reformats date text with a fixed .NET format mask, under the "Date Time Formatters" system
 * group.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using TransformClipboard.Transformers;

namespace TransformClipboard.Transformers
{
  [Serializable]
  public class DateTimeReplaceTransformer : Transmogrifier
  {
    private string OutputFormatMask;

    public DateTimeReplaceTransformer(string outputFormatMask)
      : base(GroupSortOrder.GetSystemTranformerGroup("Date Time Formatters"))
    {
      // A blank mask disables the transformer, but it is still named and built.
      if (String.IsNullOrWhiteSpace(outputFormatMask)) { Enabled = false; }
      OutputFormatMask = outputFormatMask;
      Name = $"Format Date as ({OutputFormatMask})";
      // The example is rendered from the current time when the object is constructed.
      HelpText = $"For Example: \"{DateTime.Now.ToString(OutputFormatMask)}\"";
    }

    public override void Transform(ref string str)
    {
      // Text that DateTime.TryParse rejects under the current culture is left unchanged.
      if (!TryParseInputDate(str, out DateTime dt)) { return; }
      str = dt.ToString(OutputFormatMask);
    }

    private bool TryParseInputDate(string str, out DateTime dateTime)
    {
      return DateTime.TryParse(str, out dateTime);
    }
  }
}
