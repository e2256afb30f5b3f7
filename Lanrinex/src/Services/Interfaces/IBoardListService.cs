/*
 * Fetches board lists for a board either all at once or by page, plus the paged
 * GetByBoardIdwthoutIncludes and a single list by ID.
 */
using Lanrinex.Models;
using Lanrinex.Support;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lanrinex.Services.Interfaces
{
    public interface IBoardListService
    {
        Task<LanrinexResponse<List<BoardList>>> GetByBoardId(int projectBoardId);

        Task<LanrinexResponse<List<BoardList>>> GetByBoardId(int projectBoardId, int page);

        Task<LanrinexResponse<List<BoardList>>> GetByBoardIdwthoutIncludes(int projectBoardId, int page);

        Task<LanrinexResponse<BoardList>> Get(int projectBoardListId);
    }
}
