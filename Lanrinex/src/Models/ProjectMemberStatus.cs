/*
 * Member status; Inactive is zero, so it is this enum's default value.
 */
namespace Lanrinex.Models
{
    public enum ProjectMemberStatus
    {
        Inactive,
        Active
    }
}
