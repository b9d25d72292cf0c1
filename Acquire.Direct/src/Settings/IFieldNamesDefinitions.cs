/*
 * Settable field choices for the east, north, RL, depth, dip and azimuth columns, each given as an
 * IField rather than a bare name.
 */
using Acquire.Direct.Definitions;

namespace Acquire.Direct.Settings
{
    public interface IFieldNamesDefinitions
    {
        #region Public Properties

        IField EastField { get; set; }

        IField NorthField { get; set; }

        IField RLField { get; set; }

        IField DepthField { get; set; }

        IField DipField { get; set; }

        IField AzimuthField { get; set; }

        #endregion Public Properties
    }
}
