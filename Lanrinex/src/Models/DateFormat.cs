/*
 * Date format choices; ISO is zero and so the default value.
 */
namespace Lanrinex.Models
{
    public enum DateFormat
    {
        ISO,
        USDash,
        USSlash,
        InternationalDash,
        InternationalSlash,
        InternationalDots
    }
}
