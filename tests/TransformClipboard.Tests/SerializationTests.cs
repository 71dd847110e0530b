/*
 * Checks that SerializationToolsFactory picks XML or JSON tools by file extension. It also checks
 * that both tools round-trip dictionaries and arrays and return a given fallback on bad input.
 */
using Toolkit;
using TransformClipboard.Serialization;
using Xunit;

namespace TransformClipboard.Tests
{
    public class SerializationTests
    {
        [Fact]
        public void FactoryPicksBySerializerAndExtension()
        {
            var factory = new SerializationToolsFactory<string[]>();
            // Extension matching ignores case, as .XSL shows. .xml and .xsl map to XML, .json maps
            // to JSON, and any other or empty name gives null. The default serializer is XML.
            Assert.IsType<XmlSerializationTools<string[]>>(factory.GetForFile("Groups.xml"));
            Assert.IsType<XmlSerializationTools<string[]>>(factory.GetForFile(@"C:\x\Style.XSL"));
            Assert.IsType<JsonSerializationTools<string[]>>(factory.GetForFile("Favorites.json"));
            Assert.Null(factory.GetForFile("notes.txt"));
            Assert.Null(factory.GetForFile(""));
            Assert.IsType<XmlSerializationTools<string[]>>(factory.Get(KnownSerializer.Default));
            Assert.IsType<XmlSerializationTools<string[]>>(factory.GetDefault());
        }

        [Fact]
        public void DictionariesAndArraysRoundTrip()
        {
            // The key with angle brackets, an ampersand and quotes, and the array with a CRLF and
            // an empty string, test escaping in both formats.
            var counts = new SerializableDictionary<string, int> { { "A", 1 }, { "B <&> \"b\"", 22 } };
            var formats = new[] { "yyyy-MM-dd", "line\r\nbreak", "" };
            foreach (var tools in new ISerializationTools<SerializableDictionary<string, int>>[] { new XmlSerializationTools<SerializableDictionary<string, int>>(), new JsonSerializationTools<SerializableDictionary<string, int>>() })
            {
                // The second argument is the fallback, passed as null because the text here is
                // valid.
                var back = tools.Deserialize(tools.Serialize(counts), null);
                Assert.Equal(counts, back);
            }
            foreach (var tools in new ISerializationTools<string[]>[] { new XmlSerializationTools<string[]>(), new JsonSerializationTools<string[]>() })
            {
                Assert.Equal(formats, tools.Deserialize(tools.Serialize(formats), null));
            }
            // An empty dictionary inside another is written as a self-closing element, and reading
            // goes on past it.
            var nested = new SerializableDictionary<string, SerializableDictionary<string, int>> { { "none", new SerializableDictionary<string, int>() }, { "one", counts } };
            var xml = new XmlSerializationTools<SerializableDictionary<string, SerializableDictionary<string, int>>>();
            var read = xml.Deserialize(xml.Serialize(nested), null);
            Assert.Empty(read["none"]);
            Assert.Equal(counts, read["one"]);
        }

        [Fact]
        public void BlankOrMalformedTextGivesTheDefault()
        {
            var fallback = new[] { "default" };
            foreach (var tools in new ISerializationTools<string[]>[] { new XmlSerializationTools<string[]>(), new JsonSerializationTools<string[]>() })
            {
                // Blank text, truncated XML and a null FileInfo all return the very fallback
                // instance passed in, as Assert.Same checks.
                Assert.Same(fallback, tools.Deserialize("  ", fallback));
                Assert.Same(fallback, tools.Deserialize("<ArrayOfString><string>a</str", fallback));
                Assert.Same(fallback, tools.Deserialize((System.IO.FileInfo)null, fallback));
            }
        }
    }
}
