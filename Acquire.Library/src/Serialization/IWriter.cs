/*
 * Writer abstraction over XML or JSON output, together with its version and format enums. Elements
 * and collections are opened and closed by paired Start and End calls, with attributes and values
 * written in between. The writer reports the version, format and compression of its output.
 */
using System;
using System.Collections.Generic;

namespace Acquire.Library.Serialization
{
    /// <summary>
    /// Default is 0, so an unset version means the most recent format; Version1 and Version2 are 1
    /// and 2.
    /// </summary>
    public enum SerializationVersion
    {
        /// <summary>
        /// Represents the most recent version of the serialization 
        /// format.
        /// </summary>
        Default,
        /// <summary>
        /// V1 has being deprecated
        /// </summary>
        Version1,
        /// <summary>
        /// V2 is the latest
        /// </summary>
        Version2
    }

    /// <summary>
    /// Xml is 0, so it is the value an unset format takes.
    /// </summary>
    public enum SerializationFormat
    {
        Xml,
        Json
    }

    public interface IWriter : IDisposable
    {
        SerializationVersion OutputVersion { get; }
        SerializationFormat OutputFormat { get; }

        bool CompressOutput { get; }

        void StartCollection(string name);
        void EndCollection();
        void WriteCollection(string collectionName, string elementName, IEnumerable<string> values);

        /// <summary>
        /// Keys and values must both implement IConvertible, so only primitive-like types such as
        /// int, string or enums can be written this way.
        /// </summary>
        void WritePrimitiveDictionary<TKey, TValue>(string name, IDictionary<TKey, TValue> dictionary) where TKey : IConvertible where TValue : IConvertible;
        
        void WriteAttribute(string name, string value);
        void WriteAttribute(string name, Int32 value);
        void WriteAttribute(string name, Boolean value, Boolean defaultValue);
        void WriteAttribute(string name, string value, string defaultValue);
        void WriteAttribute(string name, Int32 value, Int32 defaultValue);
        void WriteAttribute(string name, DateTime value, DateTime defaultValue);
        void WriteAttribute(string name, Double value);
        void WriteAttribute(string name, Double value, Double defaultValue);
        void WriteAttribute(string name, Boolean value);
        /// <summary>
        /// The struct, IConvertible, IComparable and IFormattable constraints admit every enum
        /// type, though not only enums.
        /// </summary>
        void WriteAttribute<TEnum>(string name, TEnum value) where TEnum : struct, IConvertible, IComparable, IFormattable;

        void WriteValue(Int32 value);
        void WriteValue(Int64 value);
        void WriteValue(Double value);
        void WriteValue(string value);
        void WriteValue(DateTime value);
        void WriteValue(Boolean value);
        void WriteNull();

        void WriteStartElement(string name);
        void WriteEndElement();

        void WriteStartContent();
        void EndWrite();
    }
}
