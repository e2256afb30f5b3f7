/*
 * Date categories for cards, from Overdue (zero, the default) through Unplanned.
 */
namespace Lanrinex.Models
{
    public enum CardDateType
    {
        Overdue,
        Today,
        Tomorrow,
        Later,
        Upcoming,
        Unplanned
    }
}
