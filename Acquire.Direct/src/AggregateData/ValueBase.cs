/*
 * Turns one native aggregate value into a managed one. CreateValue picks the kind of value from a
 * field type, and SetData then fills that value from an AcqAggregate. Each kind reads only its own
 * member: Number, Strings or Time. CreateValue must come first, with the type of the field the
 * value belongs to, because each kind ignores the other members.
 */
using System;
using System.Collections.Generic;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Definitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.AggregateData
{
    /// <summary>
    /// An aggregate value read from an AcqAggregate; the field type picks the kind.
    /// </summary>
    internal abstract class ValueBase : IValueBase
    {
        internal static ValueBase CreateValue(FieldType type)
        {
            // String, wide string and XML fields become text, and date and time fields become
            // dates. Every other type falls to the default, including any type not listed, and is
            // read as a number.
            switch (type)
            {
                case FieldType.String:
                case FieldType.WideString:
                case FieldType.Xml:
                    return new TextValue();
                case FieldType.Date:
                case FieldType.Time:
                    return new DateValue();
                default:
                    return new NumericValue();
            }
        }

        internal abstract void SetData(AcqAggregate acqData);
    }

    internal class NumericValue : ValueBase, INumericValue
    {
        public double? Value { get; private set; }

        internal override void SetData(AcqAggregate acqData)
        {
            Value = acqData.Number.NumericValue();
        }
    }

    internal class TextValue : ValueBase, ITextValue
    {
        private string[] value = new string[0];

        public IEnumerable<string> Value { get { return value; } }

        internal override void SetData(AcqAggregate acqData)
        {
            // NumStrings and the Strings pointer together give the array, so one text aggregate
            // can hold several strings.
            value = MarshalAcquireData.MarshalStringArray(acqData.NumStrings, acqData.Strings);
        }
    }

    /// <summary>
    /// A zero time means no value.
    /// </summary>
    internal class DateValue : ValueBase, IDateValue
    {
        public DateTime? Value { get; private set; }

        internal override void SetData(AcqAggregate acqData)
        {
            // Testing before converting keeps a zero time from ever reaching
            // GetTimeFromAcqDirectTime; in that case Value is simply not assigned.
            if (acqData.Time != 0)
                Value = TypesMapping.GetTimeFromAcqDirectTime(acqData.Time);
        }
    }
}
