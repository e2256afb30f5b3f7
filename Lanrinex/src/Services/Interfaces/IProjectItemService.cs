/*
 * Fetches one page of a project's items, keyed by project id and wrapped in a LanrinexResponse.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Support;

namespace Lanrinex.Services.Interfaces
{
    public interface IProjectItemService
    {
        Task<LanrinexResponse<List<ProjectItem>>> GetProjectItems(int projectId, int page);
    }
}
