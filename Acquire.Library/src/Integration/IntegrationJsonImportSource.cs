/*
 * Extends the JSON import source with a map from integration section IDs to enum section types,
 * filled from the constructor argument, plus a list of section IDs and a current section ID.
 */
using Acquire.Library.Database;
using Acquire.Library.Utilities;
using Acquire.Library.Xml;
using System;
using System.Collections.Generic;

namespace Acquire.Library.Integration
{
    public class IntegrationJsonImportSource<TIntegrationSectionTypes> : JsonImportSource
        where TIntegrationSectionTypes : struct, IConvertible, IComparable, IFormattable
    {
        public IntegrationJsonImportSource(string objectId, Dictionary<int, TIntegrationSectionTypes> sectionTypes) : base(objectId)
        {
            // Set in the constructor with a private setter, so the list is never null for callers,
            // though they can still add to it.
            IntegrationSectionIds = new List<int>();
            this.SectionTypes.AddRange(sectionTypes);
        }

        public Dictionary<int, TIntegrationSectionTypes> SectionTypes { get; } = new Dictionary<int, TIntegrationSectionTypes>();

        public List<int> IntegrationSectionIds { get; private set; }

        public int IntegrationSectionId { get; set; }
    }
}
