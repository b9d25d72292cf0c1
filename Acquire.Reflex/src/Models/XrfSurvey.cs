/*
 * Extends SampleBase with a drillhole name that is imported but, through JsonIgnore, left out of
 * Newtonsoft JSON output.
 */
using Acquire.Library.Database;
using Newtonsoft.Json;

namespace Acquire.Reflex.Models
{
    [ImportCompound(ReflexIntegrationSectionTypes.XrfSurvey)]
    public class XrfSurvey : SampleBase
    {
        [JsonIgnore]
        [ImportField(ElementType.String, 0, null, null, true)]
        public string DrillholeName { get; set; }
    }
}
