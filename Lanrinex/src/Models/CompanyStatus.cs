/*
 * Company states; Operative is an alias sharing Active's value, zero.
 */
namespace Lanrinex.Models
{
    public enum CompanyStatus
    {
        Active,
        Inactive,
        Expired,
        Operative = Active
    }
}
