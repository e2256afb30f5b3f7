using System.Collections.Generic;
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Support;

namespace Lanrinex.Services.Interfaces
{
    /// <summary>
    /// Board lookups return results wrapped in a LanrinexResponse, so callers check the wrapper
    /// before reading the boards.
    /// </summary>
    public interface IBoardService
    {
        Task<LanrinexResponse<Board>> Get(int id);

        Task<LanrinexResponse<List<Board>>> GetProjectBoardsByProject(int projectId, int page);
    }
}
