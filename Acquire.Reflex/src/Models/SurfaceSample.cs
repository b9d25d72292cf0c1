/*
 * Binds SampleBase, with nothing added, to the SurfaceSample import section.
 */
using Acquire.Library.Database;
using Acquire.Library.Integration;

namespace Acquire.Reflex.Models
{
    [ImportCompound(ReflexIntegrationSectionTypes.SurfaceSample)]
    public class SurfaceSample : SampleBase
    {
    }
}
