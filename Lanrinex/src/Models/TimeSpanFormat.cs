/*
 * Duration display formats: Decimal (zero, the default) or ShortTime.
 */
namespace Lanrinex.Models
{
    public enum TimeSpanFormat
    {
        Decimal,
        ShortTime
    }
}
