/*
 * User-company states, from Active (zero) through Pending (four).
 */
namespace Lanrinex.Models
{
    public enum UserCompanyStatus
    {
        Active,
        Revoked,
        Withdrawn,
        Inactive,
        Pending
    }
}
