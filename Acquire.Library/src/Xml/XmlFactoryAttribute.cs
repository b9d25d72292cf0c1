/*
 * Names the factory type that builds a class or interface from XML. XmlScopeFactory.GetFactory
 * creates and caches it according to Scope, which defaults to Global.
 */
using System;

namespace Acquire.Library.Xml
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
    public sealed class XmlFactoryAttribute : System.Attribute
    {
        public XmlFactoryAttribute(Type factoryType)
        {
            this.FactoryType = factoryType;
            this.Scope = XmlFactoryScope.Global;
        }

        public Type FactoryType { get; private set; }

        public XmlFactoryScope Scope { get; set; }
    }
}
