/*
 * Helpers for the library's XML handling: writing IXmlObject and ISerializableObject graphs to
 * strings through the library's own XmlWriter, stepping and checking a System.Xml.XmlReader,
 * reading typed attribute values that fall back to a caller default, formatting a type or assembly
 * as an assembly-qualified string, and turning an exception chain into nested XElements. The
 * methods keep no state. The reader helpers act on the reader's current node, so callers must
 * position the reader first.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Acquire.Library.Serialization;

namespace Acquire.Library.Xml
{
    public static class XmlExtensions
    {
        public static string ToXml(this IXmlObject xmlObject, bool formatted = false, bool inlineOnly = true)
        {
            // Routes ISerializableObject instances to the other ToXml overload. A caller holding
            // only an IXmlObject reference would otherwise always bind to this overload.
            if (xmlObject is ISerializableObject serializableObject)
            {
                return serializableObject.ToXml(formatted, inlineOnly);
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = formatted;
            settings.Encoding = null;
            using (XmlWriter writer = new XmlWriter(settings, SerializationVersion.Default))
            {
                // InlineOnly is set on the writer before WriteObject is called.
                writer.InlineOnly = inlineOnly;
                writer.WriteObject(xmlObject);
                return writer.ToString();
            }
        }

        public static string ToXml(this ISerializableObject xmlObject, bool formatted = false, bool inlineOnly = true)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = null;
            settings.Indent = formatted;

            using (XmlWriter writer = new XmlWriter(settings, SerializationVersion.Default))
            {
                writer.InlineOnly = inlineOnly;
                writer.WriteObject(xmlObject);
                return writer.ToString();
            }
        }

        public static bool ReadToDescendant(this System.Xml.XmlReader xmlReader)
        {
            // An empty element such as <a/> has no children and no separate end tag, so the reader
            // is left where it is.
            if (xmlReader.IsEmptyElement)
            {
                return false;
            }

            // Steps forward past text and other non-element nodes until it reaches the first child
            // element or the parent's end tag. If Read fails at the end of input, NodeType is no
            // longer Element, so the method returns false.
            do
            {
                if (!xmlReader.Read())
                {
                    break;
                }
            }
            while (xmlReader.NodeType != XmlNodeType.Element && xmlReader.NodeType != XmlNodeType.EndElement);

            return xmlReader.NodeType == XmlNodeType.Element;
        }

        public static TEnum ReadAttribute<TEnum>(this System.Xml.XmlReader xmlReader, string tag, TEnum defaultValue) where TEnum : struct, IConvertible, IComparable, IFormattable
        {
            string val = xmlReader[tag];
            TEnum enumValue = defaultValue;
            // A missing attribute gives null and keeps the default. Enum.TryParse writes
            // default(TEnum) to the out value on failure, so the caller's default is put back.
            // Numeric strings such as "3" also parse.
            if (val != null && !Enum.TryParse(val, out enumValue))
            {
                enumValue = defaultValue;
            }

            return enumValue;
        }

        public static string ReadAttribute(this System.Xml.XmlReader xmlReader, string tag, string defaultValue)
        {
            return xmlReader[tag] ?? defaultValue;
        }

        public static string ReadAttribute(this System.Xml.XmlReader xmlReader, string tag, string defaultValue, string ns)
        {
            // A null ns reads the attribute by its unqualified name. Otherwise it is matched by
            // local name and namespace URI. An empty attribute value is non-null, so it is
            // returned instead of the default.
            string val = (ns != null) ? xmlReader.GetAttribute(tag, ns) : xmlReader[tag];
            string theValue = defaultValue;

            if (val != null)
            {
                theValue = val;
            }

            return theValue;
        }

        public static int ReadAttribute(this System.Xml.XmlReader xmlReader, string tag, int defaultValue, string ns)
        {
            string val = (ns != null)? xmlReader.GetAttribute(tag, ns) : xmlReader[tag];
            int theValue = defaultValue;
            // NumberStyles.Any with the invariant culture accepts forms such as "1,000" (giving
            // 1000). A failed TryParse leaves 0 in the out value, so the default is restored:
            // "abc" with a default of 5 returns 5.
            if (val != null && !Int32.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out theValue))
            {
                theValue = defaultValue;
            }

            return theValue;
        }

        public static int ReadAttribute(this System.Xml.XmlReader xmlReader, string tag, int defaultValue)
        {
            string val = xmlReader[tag];
            int theValue = defaultValue;
            if (val != null && !Int32.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out theValue))
            {
                theValue = defaultValue;
            }

            return theValue;
        }

        public static double ReadAttribute(this System.Xml.XmlReader xmlReader, string tag, double defaultValue)
        {
            string val = xmlReader[tag];
            double theValue = defaultValue;
            if (val != null && !Double.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out theValue))
            {
                theValue = defaultValue;
            }

            return theValue;
        }

        public static long ReadAttribute(this System.Xml.XmlReader xmlReader, string tag, long defaultValue)
        {
            string val = xmlReader[tag];
            long theValue = defaultValue;
            if (val != null && !Int64.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out theValue))
            {
                theValue = defaultValue;
            }

            return theValue;
        }

        public static DateTime ReadAttribute(this System.Xml.XmlReader xmlReader, string tag, DateTime defaultValue)
        {
            string val = xmlReader[tag];
            DateTime theValue = defaultValue;
            // Unlike the numeric overloads, this parse uses the current culture's date formats.
            if (val != null && !DateTime.TryParse(val, out theValue))
            {
                theValue = defaultValue;
            }

            return theValue;
        }

        public static bool ReadAttribute(this System.Xml.XmlReader xmlReader, string tag, bool defaultValue)
        {
            string val = xmlReader[tag];
            bool theValue = defaultValue;
            // bool.TryParse accepts only "true" or "false", case-insensitively. A value such as
            // "1" falls back to the default.
            if (val != null && !bool.TryParse(val, out theValue))
            {
                theValue = defaultValue;
            }

            return theValue;
        }

        public static void ValidateElement(this System.Xml.XmlReader xmlReader, string tagName, bool allowEmptyElement = false)
        {
            // The checks run in a fixed order: node type, then local name (the prefix and
            // namespace are not compared), then emptiness. Each failure throws an XmlException
            // naming what was found.
            if (xmlReader.NodeType != XmlNodeType.Element)
            {
                throw new XmlException("The XmlReader was expecting to be positioned on an Element node but was on a " + xmlReader.NodeType + " node.");
            }

            if (xmlReader.LocalName != tagName)
            {
                throw new XmlException("The XmlReader was expecting " + tagName + " but found " + xmlReader.LocalName + ".");
            }

            if (!allowEmptyElement && xmlReader.IsEmptyElement)
            {
                throw new XmlException("The XmlReader was expecting a populated " + tagName + " but found an empty " + tagName + ".");
            }
        }

        public static string ToXmlString(this Type type)
        {
            // Gives the type's full name followed by the assembly string below. No Version part is
            // included.
            return type.FullName + ", " + ToXmlString(type.Assembly);
        }

        public static string ToXmlString(this Assembly assembly)
        {
            AssemblyName assemblyName = assembly.GetName();
            byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
            string cultureName = assemblyName.CultureInfo.Name;
            // The invariant culture has an empty name, which is written as "neutral".
            if (String.IsNullOrEmpty(cultureName))
            {
                cultureName = "neutral";
            }

            if (publicKeyToken != null)
            {
                // BitConverter gives bytes as dash-separated uppercase hex, for example { 0x0A,
                // 0xFF } becomes "0A-FF". The dashes are then removed and the result is lowercased
                // to "0aff".
                string publicKey = BitConverter.ToString(publicKeyToken).Replace("-", String.Empty).ToLowerInvariant();
                return String.Format(CultureInfo.InvariantCulture, "{0}, Culture={1}, PublicKeyToken={2}", assemblyName.Name, cultureName, publicKey);
            }

            return String.Format(CultureInfo.InvariantCulture, "{0}, Culture={1}", assemblyName.Name, cultureName);
        }

        public static XElement CreateExceptionXml(this Exception exception, string elementName = "Exception")
        {
            if (exception == null)
            {
                return null;
            }

            XElement exceptionXml = new XElement(elementName);

            // The Type object is added as content, so its string form (the full type name) becomes
            // the element text. A stack trace that is null yields an empty element.
            XElement exceptionType = new XElement("Type", exception.GetType());
            XElement message = new XElement("Message", exception.Message);
            XElement stackTrace = new XElement("StackTrace", exception.StackTrace);

            exceptionXml.Add(exceptionType);
            exceptionXml.Add(message);
            exceptionXml.Add(stackTrace);

            if (exception.InnerException != null)
            {
                // Recursion nests each inner exception inside its outer one, under the name
                // "InnerException", until InnerException is null.
                exceptionXml.Add(CreateExceptionXml(exception.InnerException, "InnerException"));
            }

            return exceptionXml;
        }
    }
}
