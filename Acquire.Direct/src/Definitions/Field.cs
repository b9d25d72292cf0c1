/*
 * Describes one field by name, alias, type, length, precision and units. Each constructor chains
 * to the one with fewer arguments, so every field starts with empty strings, FieldType.NotDefined
 * and -1 length and precision. LogData writes all six values on a single line.
 */
using System.IO;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Definitions
{
    /// <summary>
    /// The acquire representation of a single field in a Direct DLL.
    /// </summary>
    internal class Field : IField
    {
        #region service member variables

        private string name;
        /// <summary>
        /// The @ prefix makes a verbatim identifier; the constructors refer to the same field as
        /// alias.
        /// </summary>
        private string @alias;
        private FieldType type;
        private int length;
        private int precision;
        private string units;

        #endregion service member variables

        #region constructors

        public Field()
        {
            name = string.Empty;
            alias = string.Empty;
            type = FieldType.NotDefined;
            // A -1 length or precision is kept when no other value is given.
            length = -1;
            precision = -1;
        }

        public Field(string fieldName) : this()
        {
            name = fieldName;
        }

        internal Field(string fieldName, int fieldType, int fieldLength, int fieldPrecision) : this(fieldName)
        {
            // These constructors assign the backing fields directly, so the precision limit in the
            // Precision setter is not applied: a precision of 1500 stays 1500.
            type = TypesMapping.GetFieldType(fieldType);
            length = fieldLength;
            precision = fieldPrecision;
        }

        internal Field(string fieldName, int fieldType, int fieldLength, int fieldPrecision, string fieldAlias) : this(fieldName, fieldType, fieldLength, fieldPrecision)
        {
            alias = fieldAlias;
        }

        #endregion constructors

        #region operators

        /// <summary>
        /// Copies through the property setters, so precision is limited here, and Units is copied,
        /// which no other constructor sets.
        /// </summary>
        internal Field(IField source)
            : this()
        {
            Name = source.Name;
            Alias = source.Alias;
            Type = source.Type;
            Length = source.Length;
            Precision = source.Precision;
            Units = source.Units;
        }

        #endregion operators

        #region published API

        #region field properties

        public string Name { get { return name; } set { name = value; } }

        public string Alias { get { return alias; } set { alias = value; } }

        public FieldType Type { get { return type; } internal set { type = value; } }

        public int Length { get { return length; } internal set { length = value; } }

        /// <summary>
        /// A value above 1000 becomes -1: 1001 becomes -1, while 1000 and 4 are kept as they are.
        /// </summary>
        public int Precision { get { return precision; } internal set { precision = ((value > 1000) ? -1 : value); } }

        public string Units { get { return units; } internal set { units = value; } }

        #endregion field properties

        #endregion published API

        #region internal functions

        /// <summary>
        /// Writes the field to the log file.
        /// </summary>
        /// <param name="writer">Log file writer.</param>
        public virtual void LogData(StreamWriter writer)
        {
            // AssayField overrides this method, calls it first and then writes its own lines.
            writer.WriteLine("Field : " + Name + " Type : " + Type + " Length : " + Length + " Precision : " + Precision + " Units : " + Units + " Alias : " + Alias);
        }

        #endregion internal functions
    }
}
