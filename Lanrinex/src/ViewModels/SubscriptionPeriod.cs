/*
 * The explicit values skip 1 and 2, so those integers match no subscription length.
 */
namespace Lanrinex.ViewModels
{
    public enum SubscriptionPeriod
    {
        OneMonth = 0,
        OneYear = 3,
    }
}
