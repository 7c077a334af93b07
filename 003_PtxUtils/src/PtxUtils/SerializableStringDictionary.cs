using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PtxUtils
{
	/// <summary>
	/// A string-to-string dictionary that XmlSerializer, and so a settings file, can hold: each
	/// entry is an &lt;item key="..."&gt;value&lt;/item&gt; element.
	/// </summary>
	public class SerializableStringDictionary : Dictionary<string, string>, IXmlSerializable
	{
		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmpty)
				return;
			while (reader.MoveToContent() == XmlNodeType.Element)
			{
				string key = reader.GetAttribute("key");
				this[key] = reader.ReadElementContentAsString();
			}
			reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			foreach (var item in this)
			{
				writer.WriteStartElement("item");
				writer.WriteAttributeString("key", item.Key);
				writer.WriteString(item.Value);
				writer.WriteEndElement();
			}
		}
	}
}
