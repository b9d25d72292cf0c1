/*
 * Binds the QASample import section to SampleBase, adding no members.
 */
using Acquire.Library.Database;

namespace Acquire.Reflex.Models
{
    [ImportCompound(ReflexIntegrationSectionTypes.QASample)]
    public class QaSample : SampleBase
    {
    }
}
