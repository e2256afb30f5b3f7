/*
 * Project billing methods; NotBillable is zero, so it is the default.
 */
namespace Lanrinex.Models
{
    public enum ProjectBillingMethod
    {
        NotBillable,
        TaskRate,
        MemberRate,
        FlatAmount,
        ProjectHourlyRate
    }
}
