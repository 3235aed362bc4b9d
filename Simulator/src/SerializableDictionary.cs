/*
 * Serializes a generic dictionary to XML and back: WriteXml emits one item per entry, with key and
 * value elements each filled by that type's XmlSerializer, and ReadXml reads the same layout back
 * into the dictionary.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.Xml.Serialization;

[XmlRootAttribute("dictionary")]
public class SerializableDictionary<TKey, TValue>
    : Dictionary<TKey, TValue>, IXmlSerializable
{
    public System.Xml.Schema.XmlSchema GetSchema() { return (null); }

    public void ReadXml(System.Xml.XmlReader reader)
    {
        XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

        // Capture the empty flag before Read moves past the wrapper, because a self-closing
        // element has no end tag to consume.
        bool wasEmpty = reader.IsEmptyElement;
        reader.Read();

        if (wasEmpty)
            return;

        while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
        {
            reader.ReadStartElement("item");

            reader.ReadStartElement("key");
            TKey key = (TKey)keySerializer.Deserialize(reader);
            reader.ReadEndElement();

            reader.ReadStartElement("value");
            TValue value = (TValue)valueSerializer.Deserialize(reader);
            reader.ReadEndElement();

            // Add throws on a key already present, so duplicate keys in the XML stop the read.
            this.Add(key, value);

            reader.ReadEndElement();
            // MoveToContent skips whitespace between items, so the loop test sees the next item or
            // the wrapper's end tag.
            reader.MoveToContent();
        }
        reader.ReadEndElement();
    }
    
    /// <summary>
    /// Writes only item elements; the caller opens and closes the enclosing element.
    /// </summary>
    public void WriteXml(System.Xml.XmlWriter writer)
    {
        XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
        XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

        foreach (TKey key in this.Keys)
        {
            writer.WriteStartElement("item");

            writer.WriteStartElement("key");
            keySerializer.Serialize(writer, key);
            writer.WriteEndElement();

            writer.WriteStartElement("value");
            TValue value = this[key];
            valueSerializer.Serialize(writer, value);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
    }
} // End of Serializable Dictionary
