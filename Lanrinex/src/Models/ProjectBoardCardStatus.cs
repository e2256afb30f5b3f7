/*
 * Card status: Default (zero) or Archived (one).
 */
namespace Lanrinex.Models
{
    public enum ProjectBoardCardStatus
    {
        Default,
        Archived
    }
}
