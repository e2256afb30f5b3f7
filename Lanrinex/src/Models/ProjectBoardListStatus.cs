/*
 * Board list status: Default is zero, Archived is one.
 */
namespace Lanrinex.Models
{
    public enum ProjectBoardListStatus
    {
        Default,
        Archived
    }
}
