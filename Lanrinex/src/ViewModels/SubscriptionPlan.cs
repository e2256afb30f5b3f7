/*
 * The plan values are explicit and leave gaps, so 1 and 4 match no member.
 */
namespace Lanrinex.ViewModels
{
    public enum SubscriptionPlan
    {
        Expired = 0,
        Pro = 2,
        Enterprise = 3,
        Freelancer = 5,
        Free = 6,
    }
}
