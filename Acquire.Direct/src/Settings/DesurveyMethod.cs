/*
 * Desurvey methods for survey settings; None has value zero, the enum default.
 */
namespace Acquire.Direct.Settings
{
    public enum DesurveyMethod
    {
        None,
        FitSpline,
        BackCalculation, 
        SemiTangent,    
        SplitSegments,
        MinimumCurvature
    }
}
