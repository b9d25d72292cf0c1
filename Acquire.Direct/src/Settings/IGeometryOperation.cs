/*
 * One geometry selection step: an operation kind, an active flag and an integer parameter.
 */
namespace Acquire.Direct.Settings
{
    public interface IGeometryOperation
    {
        #region Public Properties

        GeometryOperationType Operation { get; set; }

        bool Active { get; set; }

        int Parameter { get; set; }

        #endregion Public Properties
    }
}
