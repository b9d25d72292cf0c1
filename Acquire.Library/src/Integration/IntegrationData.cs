/*
 * Holds one integration data record: an ID, a text payload, a date and a map from section ID to an
 * enum section type.
 */
using System;
using System.Collections.Generic;

namespace Acquire.Library.Integration
{
    public class IntegrationData<TEnum> where TEnum : struct, IConvertible, IComparable, IFormattable
    {
        public int Id { get; set; }

        public Dictionary<int, TEnum> IntegrationSections { get; } = new Dictionary<int, TEnum>();

        public string Data { get; set; }

        public DateTime Date { get; set; }
    }
}
