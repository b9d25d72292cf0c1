/*
 * Lists the data types an IField can report through Type; String has value zero and so is the
 * default.
 */
namespace Acquire.Direct.Definitions
{
    public enum FieldType
    {
        String,
        Byte,
        Integer,
        Float,
        Double,
        Bool,
        Long,
        Time,
        ByteArray,
        LongBinary,
        Date,
        Decimal,
        WideString,
        Xml,
        NotDefined
    }
}
