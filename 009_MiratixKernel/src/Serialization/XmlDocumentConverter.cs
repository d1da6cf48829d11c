/*
 * Stores an XmlDocument in JSON as one string holding its serialized markup, and parses that
 * string back into a new XmlDocument when reading.
 */
using System;
using System.Xml;
using Newtonsoft.Json;

namespace Miratix.Kernel.Serialization
{
	public class XmlDocumentConverter : JsonConverter
	{
		public override Boolean CanConvert(Type objectType)
		{
			return typeof(XmlDocument).IsAssignableFrom(objectType);
		}

		public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
		{
			XmlDocument document = new XmlDocument();

			// Expects the current token to be that string. It is parsed back with LoadXml.
			String xml = (String)reader.Value;
			document.LoadXml(xml);

			return document;
		}

		public override void WriteJson(JsonWriter writer, Object document, JsonSerializer serializer)
		{
			XmlDocument xml = (XmlDocument)document;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Save writes the document through this writer into the StringBuilder, and that text
			// becomes the JSON string value.
			Common.StringWriterWithEncoding strWriter = new Common.StringWriterWithEncoding(sb, new System.Text.UTF8Encoding());

			xml.Save(strWriter);
			string xmlToSave = sb.ToString();

			serializer.Serialize(writer, xmlToSave);
		}

	}
}
