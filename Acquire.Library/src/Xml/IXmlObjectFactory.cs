/*
 * Reads IXmlObject instances of a given type and default tag from XML.
 */
using System;
using System.Xml;

namespace Acquire.Library.Xml
{
    public interface IXmlObjectFactory
    {
        string DefaultTag { get; }

        Type XmlType { get; }

        IXmlObject FromXml(XmlReader xmlReader, XmlScope xmlScope);
    }
}
