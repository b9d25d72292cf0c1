/*
 * Attribute that maps a model property onto a Reflex JSON element, with an ordering sequence, an
 * optional field name, an optional enum type to cast the value to, and a flag for values taken
 * from a parent object.
 */
using Acquire.Library.Database;
using System;
using System.Collections.Generic;

namespace Acquire.Reflex
{
    /// <summary>
    /// Attribute to denote which JSON field of Reflex model the attribute lies over.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ImportFieldAttribute : System.Attribute
    {
        public ImportFieldAttribute(ElementType elementType, int sequence = 0, string fieldName = null, Type castToEnum = null, bool parentField = false, bool identity = false, bool isKeyField = false)
        {
            FieldName = fieldName;
            ElementType = elementType;
            CastToEnum = castToEnum;
            ParentField = parentField;
            Sequence = sequence;
        }

        public string FieldName { get; set; }
        public ElementType ElementType { get; set; }
        /// <summary>
        /// Not set by the constructor, so it stays null unless assigned afterwards.
        /// </summary>
        public Func<Dictionary<Type, object>, object> Converter { get; set; }
        public Type CastToEnum { get; set; }
        public bool ParentField { get; set; }
        public int Sequence { get; set; }
    }
}
