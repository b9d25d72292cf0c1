/*
 * Named integration kind that lists the section types it carries.
 */
using System.Collections.Generic;

namespace Acquire.Library.Integration
{
    public interface IIntegrationType
    {
        string Label { get; }
        IEnumerable<string> SectionTypes { get; }
    }
}
