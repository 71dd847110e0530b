/*
 * Stores a dictionary as XML, writing each entry as <el><k>key</k><v>value</v></el>, optionally
 * inside an <r> element, with keys and values written by per-type XmlSerializers. ReadXml walks
 * the same layout back and overwrites duplicate keys. The string and FileStream helpers use
 * fragment-level settings so that a root-less run of entries is valid, and Deserialize always
 * builds an instance without the <r> wrapper.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using TransformClipboard;
using TransformClipboard.Serialization;

namespace Toolkit
{
	[Serializable]
	[XmlRoot(ElementName = "r")]
	public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
	{
		private const string KEY = "k";
		private const string VALUE = "v";
		private const string ELEMENT = "el";
		private const string ROOT = "r";

		private bool IncludeRoot = false;
		public SerializableDictionary() : this(false)
		{
		}

		readonly XmlSerializer keySer = new XmlSerializationTools<TKey>().GetSerializerForType();
		readonly XmlSerializer valSer = new XmlSerializationTools<TValue>().GetSerializerForType();

		public SerializableDictionary(bool includeRoot) : base()
		{
			IncludeRoot = includeRoot;
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// An empty element, or one that cannot be read past, leaves the dictionary unchanged; the
		/// reader still moves past an empty element.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			// The empty flag is read before Read moves off the element; an XmlSerializer parent
			// leaves the reader on the wrapper element, and Read steps inside it.
			var isEmptyElement = reader.IsEmptyElement;
			if (!reader.Read() || isEmptyElement)
			{
				return;
			}

			if (IncludeRoot)
				reader.ReadStartElement(ROOT);

			// Ends at the parent's end tag or, for a bare fragment, at the end of input.
			while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
			{
				reader.ReadStartElement(ELEMENT);

				reader.ReadStartElement(KEY);
				var key = (TKey)keySer.Deserialize(reader);
				reader.ReadEndElement();

				reader.ReadStartElement(VALUE);
				this[key] = (TValue)valSer.Deserialize(reader);
				reader.ReadEndElement();

				reader.ReadEndElement();
				// Skips whitespace between entries so the loop test sees the next element or end
				// tag.
				reader.MoveToContent();
			}

			if (IncludeRoot)
				reader.ReadEndElement();

			// Consumes the parent's end tag so the caller's reader continues with the next
			// sibling.
			reader.Read();
		}

		public void WriteXml(XmlWriter writer)
		{
			if (IncludeRoot)
				writer.WriteStartElement(ROOT);

			foreach (var kvp in this)
			{
				writer.WriteStartElement(ELEMENT);

				writer.WriteStartElement(KEY);
				keySer.Serialize(writer, kvp.Key);
				writer.WriteEndElement();

				writer.WriteStartElement(VALUE);
				valSer.Serialize(writer, kvp.Value);
				writer.WriteEndElement();

				writer.WriteEndElement();
			}

			if (IncludeRoot)
				writer.WriteEndElement();
		}

		/// <summary>
		/// Fragment allows several top-level &lt;el&gt; elements when no root is written; Entitize
		/// writes line breaks in values as character references so they survive reading.
		/// </summary>
		static readonly XmlWriterSettings WRITER_SETTINGS = new XmlWriterSettings
		{
			ConformanceLevel = ConformanceLevel.Fragment,
			NewLineHandling = NewLineHandling.Entitize,
			Indent = true,
			IndentChars = "\t",
			NewLineChars = Environment.NewLine
		};

		static readonly XmlReaderSettings READER_SETTINGS = new XmlReaderSettings
		{
			ConformanceLevel = ConformanceLevel.Fragment,
			IgnoreComments = true,
			IgnoreWhitespace = false,
			ValidationType = ValidationType.None
		};

		/// <summary>
		/// The writer is disposed before ToString so its buffered output reaches the StringWriter.
		/// </summary>
		public string Serialize()
		{
			using (var outStr = new StringWriter())
			{
				using (var writer = XmlWriter.Create(outStr, WRITER_SETTINGS))
					WriteXml(writer);

				return outStr.ToString();
			}
		}

		/// <summary>
		/// Disposing the XmlWriter leaves fs open, since CloseOutput defaults to false.
		/// </summary>
		public void Serialize(FileStream fs)
		{
			using (var writer = XmlWriter.Create(fs, WRITER_SETTINGS))
				WriteXml(writer);
		}

		public static SerializableDictionary<TKey, TValue> Deserialize(string xmlText)
		{
			using (var sr = new StringReader(xmlText))
			using (var reader = XmlReader.Create(sr, READER_SETTINGS))
			{
				var ret = new SerializableDictionary<TKey, TValue>();
				ret.ReadXml(reader);
				return ret;
			}
		}

		public static SerializableDictionary<TKey, TValue> Deserialize(FileStream fs)
		{
			using (var reader = XmlReader.Create(fs, READER_SETTINGS))
			{
				var ret = new SerializableDictionary<TKey, TValue>();
				ret.ReadXml(reader);
				return ret;
			}
		}
	}
}
