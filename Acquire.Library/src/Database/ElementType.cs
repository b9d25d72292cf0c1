using System;

namespace Acquire.Library.Database
{
    /// <summary>
    /// Valid Element of collect data types.
    /// </summary>
    [Flags]
    public enum ElementType
    {
        /// <summary>
        /// No data value.
        /// </summary>
        None = 0,
        /// <summary>
        /// Text data value.
        /// </summary>
        Text = 1,
        /// <summary>
        /// DateTime data value.
        /// </summary>
        Date = 2,
        /// <summary>
        /// Integer data value.
        /// </summary>
        Integer = 4,
        /// <summary>
        /// Double data value.
        /// </summary>
        Double = 8,
        /// <summary>
        /// Boolean data value.
        /// </summary>
        Boolean = 16,
        /// <summary>
        /// Mime data value.
        /// </summary>
        Mime = 32,
        /// <summary>
        /// Collection of data values.
        /// </summary>
        Relationship = 64,
        /// <summary>
        /// Singleton Xml data value.
        /// </summary>
        XmlObject = 128,
        /// <summary>
        /// Long Integer data value.
        /// </summary>
        Long = 256,

        /// <summary>
        /// Mask of all known element types.
        /// </summary>
        All = None | Text | Date | Integer | Double | Boolean | Mime | Relationship | XmlObject | Long,

        /// <summary>
        /// Mask of all numeric known element types.
        /// </summary>
        Numeric = Integer | Double | Long,

        /// <summary>
        /// Other spellings of the members above, as the import models write them.
        /// </summary>
        String = Text, STRING = Text, _char = Text,
        DateTime = Date, Datetime = Date, DATETIME = Date, _date = Date,
        Int = Integer, INT = Integer, _integer = Integer,
        Decimal = Double, DOUBLE = Double, _double = Double,
        BOOLEAN = Boolean,

    }
}
