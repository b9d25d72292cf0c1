/*
 * A reference standard: an identifier and name, an expected value with deviation and range, and
 * optional acceptable minimum and maximum.
 */
namespace Acquire.Direct.Definitions
{
    public interface IStandard
    {
        #region Public Properties

        string ID { get; }

        string Name { get; }

        double? Value { get; }

        double? Deviation { get; }

        double? Range { get; }

        double? AcceptableMinimum { get; }

        double? AcceptableMaximum { get; }

        #endregion Public Properties
    }
}
