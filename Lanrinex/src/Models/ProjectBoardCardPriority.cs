/*
 * Card priority levels, from None (zero) up to High (four).
 */
namespace Lanrinex.Models
{
    public enum ProjectBoardCardPriority
    {
        None,
        Low,
        Normal,
        Medium,
        High
    }
}
