/*
 * Inherits XrfCorrectedSurvey unchanged and only registers its own import section type.
 */
using Acquire.Library.Database;

namespace Acquire.Reflex.Models
{
	[ImportCompound(ReflexIntegrationSectionTypes.XrfQaqcCorrectedSurvey, ImportCompoundAttribute.ParentField.Id)]
	public class XrfQaqcCorrectedSurvey : XrfCorrectedSurvey
	{

	}
}
