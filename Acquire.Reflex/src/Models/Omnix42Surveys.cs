using Acquire.Library.Integration;

namespace Acquire.Reflex.Models
{
    /// <summary>
    /// Same columns and identity rules as OmniSurveys, registered under a different section type.
    /// </summary>
    [ImportCompound(ReflexIntegrationSectionTypes.Omnix42Surveys)]
    public class Omnix42Surveys : OmniSurveys
    {
        // Using fields defined in OmniSurveys
    }
}
