/*
 * Node-by-node reader modelled on System.Xml.XmlReader. It exposes the current node's name,
 * prefix, value, depth, attributes, read state and name table, and InputFormat says whether the
 * source is XML or JSON.
 */
using System;

namespace Acquire.Library.Serialization
{
    public interface IReader : IDisposable
    {
        SerializationFormat InputFormat { get; }

        string LocalName { get; }
        String Prefix { get; }
        string Value { get; }
        int Depth { get; }
        bool IsEmptyElement { get; }
        System.Xml.ReadState ReadState { get; }
        System.Xml.XmlNameTable NameTable { get; }
        string GetAttribute(string name);
        string GetAttribute(string name, string namespaceUri);
        string GetAttribute(string name, Uri namespaceUri);
        string GetAttribute(int index);
        bool Read();
        string LookupNamespace(string prefix);
        void ResolveEntity();
    }
}
