using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace Acquire.Library.Xml
{
    /// <summary>
    /// Resolves IXmlObjectFactory instances from XmlFactoryAttribute and holds the base scope data
    /// copied into each new XmlScope.
    /// </summary>
    public class XmlScopeFactory
    {
        private readonly Dictionary<Type, IXmlObjectFactory> factories = new Dictionary<Type, IXmlObjectFactory>();
        private readonly Dictionary<Type, object> scopeData = new Dictionary<Type, object>();

        /// <summary>
        /// Create the base scope.
        /// </summary>
        public XmlScopeFactory() { }

        public XmlScope CreateScope() { return new XmlScope(this, this.scopeData); }

        /// <summary>
        /// Retrieve data of a specified type from the factory scope.
        /// Returns null if there is no data in the factory level scope of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of data to be retrieved.</typeparam>
        public T ResolveScopeData<T>() where T : class
        {
            object o = null;
            if (this.scopeData.TryGetValue(typeof(T), out o))
            {
                return o as T;
            }

            return null;
        }

        /// <summary>
        /// Set data in this scope.
        /// </summary>
        /// <typeparam name="T">The type of the data to be set.</typeparam>
        /// <param name="scopeDataValue">The data value to be stored in the scope against this type.</param>
        public void SetScopeData<T>(T scopeDataValue) where T : class { this.scopeData[typeof(T)] = scopeDataValue; }

        protected internal virtual IXmlObjectFactory GetFactory(Type type)
        {
            IXmlObjectFactory factory;

            // The dictionaries are read under the same locks they are written under below.
            lock (GlobalFactories)
            {
                if (GlobalFactories.TryGetValue(type, out factory))
                {
                    return factory;
                }
            }

            lock (this.factories)
            {
                if (this.factories.TryGetValue(type, out factory))
                {
                    return factory;
                }
            }

            Type requestedType = type;

            // Locate the attribute on the type or a base-class of the type
            XmlFactoryAttribute factoryAttribute = this.GetCustomAttribute<XmlFactoryAttribute>(type, out type);

            if (factoryAttribute == null)
            {
                throw new XmlException("Unable to locate XML factory for type " + requestedType.FullName);
            }

            try
            {
                switch (factoryAttribute.Scope)
                {
                    case XmlFactoryScope.Global:
                        lock (GlobalFactories)
                        {
                            // Checked again inside the lock because another thread may have added
                            // the factory since the first check.
                            if (GlobalFactories.TryGetValue(type, out factory))
                            {
                                return factory;
                            }

                            factory = (IXmlObjectFactory)Activator.CreateInstance(factoryAttribute.FactoryType);
                            // The factory is stored under its own XmlType, which can differ from
                            // the declaring type used for the lookups above. If the two differ, a
                            // later call finds no cache entry and Add throws ArgumentException for
                            // the duplicate key.
                            GlobalFactories.Add(factory.XmlType, factory);
                        }
                        break;
                    case XmlFactoryScope.XmlScopeFactory:
                        lock (this.factories)
                        {
                            if (this.factories.TryGetValue(type, out factory))
                            {
                                return factory;
                            }

                            factory = (IXmlObjectFactory)Activator.CreateInstance(factoryAttribute.FactoryType);
                            this.factories.Add(factory.XmlType, factory);
                        }
                        break;

                    case XmlFactoryScope.XmlScope:
                        // No caching: each call creates a new instance. XmlScope's own cache keeps
                        // it to one instance per scope.
                        factory = (IXmlObjectFactory)Activator.CreateInstance(factoryAttribute.FactoryType);
                        break;
                }
            }
            catch (TargetInvocationException ex)
            {
                // Errors from the factory constructor are unwrapped to the root cause.
                throw new XmlException("Cannot create XML Factory for type " + type.FullName, ex.GetBaseException());
            }
            catch (MethodAccessException ex)
            {
                throw new XmlException("Cannot create XML Factory for type " + type.FullName, ex);
            }
            catch (MissingMethodException ex)
            {
                throw new XmlException("Cannot create XML Factory for type " + type.FullName, ex);
            }

            return factory;
        }

        private T GetCustomAttribute<T>(Type type, out Type declaringType) where T : Attribute
        {
            if (type == null)
            {
                declaringType = null;
                return null;
            }

            // Searches only the declared attributes of each class on the way up the base-class
            // chain. The first match wins, so a subclass's attribute overrides its base class's.
            object[] attributes = type.GetCustomAttributes(typeof(T), false);
            if (attributes.Length > 0)
            {
                declaringType = type;
                return (T)attributes[0];
            }

            return GetCustomAttribute<T>(type.BaseType, out declaringType);
        }

        // The Global Factories are shared across the AppDomain
        private static readonly Dictionary<Type, IXmlObjectFactory> GlobalFactories = new Dictionary<Type, IXmlObjectFactory>();
    }
}
