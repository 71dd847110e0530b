/*
 * Provides interchangeable XML and JSON serializers for a type T behind ISerializationTools<T>,
 * chosen by a factory from a format name or a file extension. The factory builds one serializer of
 * each kind up front. It maps Default to the format named by the DEFAULT_SERIALIZER app setting,
 * falling back to XML. Names match exactly, or by substring when guessing is requested, and
 * anything unrecognised becomes Unknown, which the factory turns into null. Both serializers share
 * one deserialize contract: a missing file, blank input or a parse failure returns the caller's
 * fallback, and parse exceptions are written to the error event log.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace TransformClipboard.Serialization
{
    public class SerializationToolsFactory<T>
    {
        /// <summary>
        /// Read once per factory instance. Guessing is off, so only exact names count, and a blank
        /// or unrecognised setting falls back to XML.
        /// </summary>
        private readonly KnownSerializer DEFAULT_SERIALIZER = KnownSerializerForString(Tools.GetAppSetting("DEFAULT_SERIALIZER", ""), false, KnownSerializer.XML);

        /// <summary>
        /// Unknown and Default hold null entries. Get never looks up Default directly, because it
        /// swaps Default for DEFAULT_SERIALIZER first.
        /// </summary>
        private readonly Dictionary<KnownSerializer, ISerializationTools<T>> _cache = new Dictionary<KnownSerializer, ISerializationTools<T>>();

        public SerializationToolsFactory()
        {
            _cache[KnownSerializer.Unknown] = null;
            _cache[KnownSerializer.Default] = null;
            _cache[KnownSerializer.XML] = new XmlSerializationTools<T>();
            _cache[KnownSerializer.JSON] = new JsonSerializationTools<T>();
        }

        public static KnownSerializer KnownSerializerForString(string str, bool guess)
        {
            return KnownSerializerForString(str, guess, KnownSerializer.Unknown);
        }

        /// <summary>
        /// Exact names are checked first. With guess set, substrings are tried in the order xml,
        /// json, xsl(t), js. For example, "myxml.json" guesses XML because xml is checked before
        /// json, and "script.js" guesses JSON. Null or blank input returns errorDefault.
        /// </summary>
        public static KnownSerializer KnownSerializerForString(string str, bool guess, KnownSerializer errorDefault)
        {
            if (string.IsNullOrWhiteSpace(str)) { return errorDefault; }
            // Case and surrounding whitespace are ignored, so " JSON " matches json.
            str = str.Trim().ToLower();
            switch (str)
            {
                case "xml":
                case "xslt":
                case "xsl":
                    return KnownSerializer.XML;

                case "json":
                case "js":
                case "jsn":
                    return KnownSerializer.JSON;

                default:
                    if (guess)
                    {
                        if (str.Contains("xml")) { return KnownSerializer.XML; }
                        if (str.Contains("json")) { return KnownSerializer.JSON; }
                        if (str.Contains("xslt") || str.Contains("xsl")) { return KnownSerializer.XML; }
                        if (str.Contains("js")) { return KnownSerializer.JSON; }
                    }
                    break;
            }
            return errorDefault;
        }

        public static KnownSerializer KnownSerializerForFileExtension(string ext)
        {
            // Dots are trimmed from both ends, so ".json" and "json" both give JSON. There is no
            // guessing, so ".txt" or a null extension gives Unknown and therefore a null
            // serializer.
            return KnownSerializerForString((ext ?? "").Trim('.'), false);
        }

        public ISerializationTools<T> Get(KnownSerializer ks)
        {
            // Default resolves to the configured format, and any value not in the cache yields
            // null.
            if (ks == KnownSerializer.Default)
            {
                ks = DEFAULT_SERIALIZER;
            }

            ISerializationTools<T> t;
            return _cache.TryGetValue(ks, out t) ? t : null;
        }

        public ISerializationTools<T> GetDefault()
        {
            return Get(DEFAULT_SERIALIZER);
        }

        public ISerializationTools<T> GetForFile(FileInfo fi)
        {
            if (fi == null) { return null; }
            return GetForFileExtension(fi.Extension);
        }

        public ISerializationTools<T> GetForFile(string fileNameOrPath)
        {
            if (String.IsNullOrEmpty(fileNameOrPath)) { return null; }
            // Path.GetExtension keeps the dot, so "a/b.xml" gives ".xml", which
            // KnownSerializerForFileExtension then strips.
            return GetForFileExtension(Path.GetExtension(fileNameOrPath));
        }

        public ISerializationTools<T> GetForFileExtension(string ext)
        {
            return Get(KnownSerializerForFileExtension(ext));
        }
    }

    /// <typeparam name="T">The type of object that will be serialized or deserialized. It should be decorated for serialization.</typeparam>
    public class JsonSerializationTools<T> : ISerializationTools<T>
    {
        public string DefaultFileExtension => ".json";

        public string Serialize(T thing)
        {
            // Writes indented JSON with the library's default settings rather than
            // JsonConfig.Settings.
            return JsonConvert.SerializeObject(thing, Newtonsoft.Json.Formatting.Indented);
        }

        public T Deserialize(FileInfo fi, T errorNullDefault)
        {
            // A null or missing file returns the fallback without reading the disk; exceptions
            // from reading the file itself reach the caller.
            if (fi == null || !fi.Exists) { return errorNullDefault; }
            var str = File.ReadAllText(fi.FullName);
            return Deserialize(str, errorNullDefault);
        }

        public T Deserialize(string serialized_object, T errorNullDefault)
        {
            if (string.IsNullOrWhiteSpace(serialized_object)) { return errorNullDefault; }
            try
            {
                // A literal JSON null comes back as default(T) and is returned as is, whereas the
                // XML path replaces a null result with the fallback.
                return JsonConvert.DeserializeObject<T>(serialized_object);
            }
            catch (Exception e)
            {
                Tools.WriteErrorEventLogEntry(e);
            }
            return errorNullDefault;
        }
    }

    public class XmlSerializationTools<T> : ISerializationTools<T>
    {
        public string DefaultFileExtension
        {
            get { return ".xml"; }
        }

        public XmlSerializer GetSerializerForType()
        {
            return GetSerializerForType(null);
        }


        /// <summary>
        /// Builds a new XmlSerializer for T on every call. When debugHandler is non-null, the
        /// unknown-node and unreferenced-object events are hooked to XMLEventDebugging.
        /// </summary>
        public XmlSerializer GetSerializerForType(Action<object, EventArgs> debugHandler)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            if (debugHandler != null)
            {
                xmlSerializer.UnknownAttribute += new XmlAttributeEventHandler(XMLEventDebugging);
                xmlSerializer.UnknownElement += new XmlElementEventHandler(XMLEventDebugging);
                xmlSerializer.UnknownNode += new XmlNodeEventHandler(XMLEventDebugging);
                xmlSerializer.UnreferencedObject += new UnreferencedObjectEventHandler(XMLEventDebugging);
            }

            return xmlSerializer;
        }

        private XmlSerializer Serializer() { return GetSerializerForType(); }

        private static void XMLEventDebugging(object sender, EventArgs e)
        {
            // do nothing, purposefully
        }

        /// <summary>
        /// Serializes an object to a XML string.
        /// </summary>
        /// <param name="thing">the item to make a string out of</param>
        /// <returns>a serialized string representation of the object</returns>
        public string Serialize(T thing)
        {
            var xmlSerializer = Serializer();

            String XmlizedString = "";
            // Entitize writes newline characters as entities, so they are preserved when the XML
            // is read back.
            var settings = new XmlWriterSettings() { NewLineHandling = NewLineHandling.Entitize };
            using (var memoryStream = new MemoryStream())
            {
                var xmlWriter = settings == null ? XmlWriter.Create(memoryStream) : XmlWriter.Create(memoryStream, settings);
                xmlSerializer.Serialize(xmlWriter, thing);
                memoryStream.Flush();
                // Rewinds the stream so the StreamReader reads the whole serialized document from
                // the start.
                memoryStream.Position = 0;
                using (var reader = new StreamReader(memoryStream))
                {
                    XmlizedString = reader.ReadToEnd();
                }
            }
            return XmlizedString;
        }

        public T Deserialize(FileInfo fi, T errorNullDefault)
        {
            if (fi == null || !fi.Exists) { return errorNullDefault; }
            var str = File.ReadAllText(fi.FullName);
            return Deserialize(str, errorNullDefault);
        }

        public T Deserialize(string serialized_object, T errorNullDefault)
        {
            if (string.IsNullOrWhiteSpace(serialized_object)) { return errorNullDefault; }
            try
            {
                using (var stringReader = new System.IO.StringReader(serialized_object))
                {
                    using (var xmlReader = XmlReader.Create(stringReader))
                    {
                        var ret = (T)Serializer().Deserialize(xmlReader);
                        // A null result is treated like a failure and replaced by the fallback,
                        // while malformed XML throws and is logged below.
                        return (ret == null) ? errorNullDefault : ret;
                    }
                }
            }
            catch (Exception e)
            {
                Tools.WriteErrorEventLogEntry(e);
            }
            return errorNullDefault;
        }
    }
}
