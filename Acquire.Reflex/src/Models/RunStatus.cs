/*
 * Three-value status enum; Pending is 0 and so the default.
 */
namespace Acquire.Reflex.Models
{
    public enum RunStatus
    {
        Pending,
        Approved,
        Rejected
    }
}
