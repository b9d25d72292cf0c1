/*
 * Lists the import section kinds that ImportCompound attributes refer to; members take implicit
 * values from 0 in order, so inserting one shifts every later value.
 */
namespace Acquire.Reflex
{
    public enum ReflexIntegrationSectionTypes
    {
        EzGammaHeader,
        EzGammaDetails,
        Tn14Reading,
        EzGyroSurvey,
        XrfSurvey,
        XrfQaqcSurvey,
        XrfCorrectedSurvey,
        XrfQaqcCorrectedSurvey,
        SurfaceSample,
        QASample,
        IqLoggerReading,
        EzTracSurvey,
        SprintIqSurvey,
        OmniSurveys,
        Omnix42Surveys,
        DeviGyroSurveys,
        DeviAlignerSurveys
    }
}
