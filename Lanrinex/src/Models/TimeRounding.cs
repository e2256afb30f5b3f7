/*
 * Rounding modes for time; None, with value zero, is the default.
 */
namespace Lanrinex.Models
{
    public enum TimeRounding
    {
        None,
        ToNearest,
        UpToNearest
    }
}
