/*
 * Returns new JSON settings on each read: indented output, unknown members ignored and null values
 * kept.
 */
using Newtonsoft.Json;
using TransformClipboard.Transformers;

namespace TransformClipboard.Transformers
{
  internal static class JsonConfig
  {
    public static JsonSerializerSettings Settings
    {
      get
      {
        return new JsonSerializerSettings()
        {
          Formatting = Newtonsoft.Json.Formatting.Indented
          ,
          MissingMemberHandling = MissingMemberHandling.Ignore
          ,
          NullValueHandling = NullValueHandling.Include
        };
      }
    }
  }
}
