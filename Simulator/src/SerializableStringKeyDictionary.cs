/*
 * An XML-serializable dictionary keyed by strings. Each entry is written as an "item" element
 * whose "key" attribute holds the key and whose child holds the value, encoded by an XmlSerializer
 * for TValue. ReadXml reverses this, reading items until the closing tag of the enclosing element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

[XmlRoot("dictionary")]
public class SerializableStringKeyDictionary<TValue> : Dictionary<string, TValue>, IXmlSerializable
{
    public System.Xml.Schema.XmlSchema GetSchema() { return null; }

    public void ReadXml(System.Xml.XmlReader reader)
    {
        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

        bool wasEmpty = reader.IsEmptyElement;
        // This consumes the wrapper's start tag, or the whole element when it is empty, so the
        // loop starts at the first item.
        reader.Read();

        if (wasEmpty)
            return;

        while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
        {
            reader.IsStartElement("item");
            string key = reader.GetAttribute("key");
            // This steps inside the item to the value element. An item with no key attribute adds
            // nothing.
            reader.Read();
            if (key != null)
            {
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                Add(key, value);
            }
            reader.ReadEndElement();
            // This skips whitespace, so the loop test sees either the next item or the wrapper's
            // end tag.
            reader.MoveToContent();
        }
        
        reader.ReadEndElement();
    }

    /// <summary>
    /// No wrapper element is written here, because XmlSerializer writes it around this output. With
    /// TValue string, {"a": "x"} becomes &lt;item
    /// key="a"&gt;&lt;string&gt;x&lt;/string&gt;&lt;/item&gt;.
    /// </summary>
    public void WriteXml(System.Xml.XmlWriter writer)
    {
        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

        foreach (string key in this.Keys)
        {
            writer.WriteStartElement("item");
            writer.WriteAttributeString("key", key);
            TValue value = this[key];
            valueSerializer.Serialize(writer, value);
            writer.WriteEndElement();
        }
    }
}
