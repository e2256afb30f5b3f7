/*
 * Time formats; TwentyFourHours is an alias of ISO, and both are zero.
 */
namespace Lanrinex.Models
{
    public enum TimeFormat
    {
        ISO,
        AmPm,
        TwentyFourHours = ISO
    }
}
