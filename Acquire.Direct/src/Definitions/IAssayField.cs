/*
 * Extends a field definition with assay metadata: a code flag, description, comments, analysis
 * method, weight, element, digest type and degree, rank, detection limits and a set of standards.
 */
using System.Collections.Generic;

namespace Acquire.Direct.Definitions
{
    public interface IAssayField : IField
    {
        #region Public Properties

        bool IsCode { get; }

        string Description { get; }

        string Comments { get; }

        string AnalysisMethod { get; }

        double? AnalyticalWeight { get; }

        string Element { get; }

        string DigestType { get; }

        string DigestDegree { get; }

        double? Rank { get; }

        IAssayDetection Detection { get; }

        IEnumerable<IStandard> Standards { get; }

        #endregion Public Properties
    }
}
