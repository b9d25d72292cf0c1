/*
 * Adds no members to XrfSurvey; only its import section differs.
 */
using Acquire.Library.Database;

namespace Acquire.Reflex.Models
{
    [ImportCompound(ReflexIntegrationSectionTypes.XrfQaqcSurvey)]
    public class XrfQaqcSurvey : XrfSurvey
    {
    }
}
