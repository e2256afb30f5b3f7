/*
 * Tracking by Duration (zero, the default) or by StartEnd times.
 */
namespace Lanrinex.Models
{
    public enum TimeTrackingType
    {
        Duration,
        StartEnd
    }
}
