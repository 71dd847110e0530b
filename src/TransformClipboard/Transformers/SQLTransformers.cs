/*
 * Two text transformers reformat JSON text. One pretty-prints any JSON, and the other pulls out
 * the value of a top-level pipeline property and replaces quoted $numberDecimal wrappers with bare
 * numbers. Both parse with Newtonsoft.Json and re-serialize with JsonConfig.Settings. On a parse
 * error they log it and keep the input text.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace TransformClipboard.Transformers
{
  public class FormatJson : TextTransformerBase
  {
    public FormatJson() : base("STRINGS", "Format JSON", "Try to format JSON in a pretty way.")
    {
    }

    public override void AddUTs()
    {
      AddUT("Blank", "", "");
      AddUT("Valid", "{a : 1, b: \"Hello\"}", "{\r\n\"a\": 1,\r\n\"b\": \"Hello\"\r\n}");
    }

    public override void Transform(ref string str)
    {
      // Empty input returns early, and text that fails to parse is logged and left unchanged.
      if (string.IsNullOrEmpty(str)) { return; }
      
      var settings = JsonConfig.Settings;
      try
      {
        var o = JsonConvert.DeserializeObject(str);
        str = JsonConvert.SerializeObject(o, settings);
      }
      catch (Exception e)
      {
        Tools.WriteErrorEventLogEntry(e);
      }
    }
  }

  public class ExtractMongoPipelineFromJson : TextTransformerBase
  {
    public ExtractMongoPipelineFromJson() : base("CODE_SQL", "Extract MongoDB Pipeline", "Try extract the aggregate pipeline from MongoDB Json.  For this to work, the input string must be valid Json.")
    {
    }

    public override void AddUTs()
    {
      AddUT("Blank", "", "");
      AddUT("Valid", "{ \"aggregate\" : \"__collection__\", \"pipeline\" : [{ \"$match\" : { \"$and\" : [{ \"companyCode\" : { \"$in\" : [\"EI\"]}}, { \"glSubType\" : { \"$ne\" : \"PAY\"}}, { \"glCategoryCode\" : { \"$ne\" : null}}, { \"$or\" : [{ \"currentPeriodBalanceCost\" : { \"$ne\" : { \"$numberDecimal\" : \"123.45\"}}}]}]}}]}",
        "[\r\n{\r\n\"$match\": {\r\n\"$and\": [\r\n{\r\n\"companyCode\": {\r\n\"$in\": [\r\n\"EI\"\r\n]\r\n}\r\n},\r\n{\r\n\"glSubType\": {\r\n\"$ne\": \"PAY\"\r\n}\r\n},\r\n{\r\n\"glCategoryCode\": {\r\n\"$ne\": null\r\n}\r\n},\r\n{\r\n\"$or\": [\r\n{\r\n\"currentPeriodBalanceCost\": {\r\n\"$ne\": 123.45\r\n}\r\n}\r\n]\r\n}\r\n]\r\n}\r\n}\r\n]");
    }

    public override void Transform(ref string str)
    {
      if (string.IsNullOrEmpty(str)) { return; }

      var settings = JsonConfig.Settings;
      try
      {
        // The cast requires a JSON object at the top level; a top-level array throws into the
        // catch and the text is kept.
        var o = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(str);
        if ((o != null) && o.ContainsKey("pipeline"))
        {
          var ja = o["pipeline"];
          // A pipeline that is JSON null leaves str as it was, and input with no pipeline key has
          // the whole object reformatted.
          if (ja != null && ja.Type != Newtonsoft.Json.Linq.JTokenType.Null)
          {
            str = JsonConvert.SerializeObject(ja, settings);
          }
        }
        else
        {
          str = JsonConvert.SerializeObject(o, settings);
        }
      }
      catch (Exception e)
      {
        Tools.WriteErrorEventLogEntry(e);
      }

      // unquote the {"$numberDecimal" : "123.45"} forms
      str = Regex.Replace(str, @"\{\s*\""\$numberDecimal\""\s*:\s*\""(\d+(.\d+)?)\""\s*\}", "$1");
    }
  }
}
