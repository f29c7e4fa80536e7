/*
 * Each pair's key and value go through their own XmlSerializer, so any type XmlSerializer handles
 * can be a key or value. ReadXml expects the same item/key/value nesting that WriteXml produces.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

/// <summary>
/// A Dictionary that XmlSerializer can write and read: each pair is an item element holding a key
/// and a value element.
/// </summary>
[Serializable]
[XmlRoot("dictionary")]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
{
    public SerializableDictionary()
    {
    }

    /// <summary>
    /// Dictionary is serialized through ISerializable, so this constructor is needed for binary or
    /// runtime deserialization to rebuild the instance and its pairs.
    /// </summary>
    protected SerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    /// <summary>
    /// Adds the pair, or replaces the value of a key already there.
    /// </summary>
    public void SetParameter(TKey key, TValue value)
    {
        this[key] = value;
    }

    /// <summary>
    /// Looks up without adding: a missing key returns def and leaves the dictionary unchanged.
    /// </summary>
    public TValue GetString(TKey key, TValue def)
    {
        return TryGetValue(key, out var value) ? value : def;
    }

    public XmlSchema GetSchema() => null;

    public void ReadXml(XmlReader reader)
    {
        var keySerializer = new XmlSerializer(typeof(TKey));
        var valueSerializer = new XmlSerializer(typeof(TValue));
        // The empty check must come before Read, because Read moves past the wrapper; a bare
        // <dictionary/> adds nothing and leaves the reader after it.
        bool empty = reader.IsEmptyElement;
        reader.Read();
        if (empty)
            return;
        while (reader.NodeType != XmlNodeType.EndElement)
        {
            // Whitespace, comments and other non-element nodes between items are stepped over.
            if (reader.NodeType != XmlNodeType.Element)
            {
                reader.Read();
                continue;
            }
            reader.ReadStartElement("item");
            reader.ReadStartElement("key");
            var key = (TKey)keySerializer.Deserialize(reader);
            reader.ReadEndElement();
            reader.ReadStartElement("value");
            var value = (TValue)valueSerializer.Deserialize(reader);
            reader.ReadEndElement();
            reader.ReadEndElement();
            // The indexer is used instead of Add, so a key repeated in the XML keeps its last
            // value instead of throwing.
            this[key] = value;
        }
        // Consumes the wrapper's end tag so the caller's reader continues after the dictionary.
        reader.ReadEndElement();
    }

    /// <summary>
    /// Only the items are written, because XmlSerializer writes the enclosing element itself.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
        var keySerializer = new XmlSerializer(typeof(TKey));
        var valueSerializer = new XmlSerializer(typeof(TValue));
        foreach (var pair in this)
        {
            writer.WriteStartElement("item");
            writer.WriteStartElement("key");
            keySerializer.Serialize(writer, pair.Key);
            writer.WriteEndElement();
            writer.WriteStartElement("value");
            valueSerializer.Serialize(writer, pair.Value);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
