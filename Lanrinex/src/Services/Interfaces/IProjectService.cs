/*
 * Project lookups, saves, deletion and member assignment are declared as asynchronous
 * LanrinexResponse calls. Queries scoped to a member take the member id. Saves and member
 * assignment go through view models rather than the Project type, and answer only with a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Support;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Lookups;

namespace Lanrinex.Services.Interfaces
{
    public interface IProjectService
    {
        Task<LanrinexResponse<Project>> Get(int id);

        Task<LanrinexResponse<Project>> GetProjectWithBoardDetails(int id, int projectBoardId);

        /// <summary>
        /// filterText defaults to null, so a call with only the member id and the page is valid.
        /// </summary>
        Task<LanrinexResponse<List<Project>>> GetProjectsByMember(int memberId, int page, string filterText = null);

        Task<LanrinexResponse<bool>> Delete(int id);

        Task<LanrinexResponse<bool>> Save(ProjectEditViewModel projectEditViewModel);

        Task<LanrinexResponse<List<User>>> GetProjectAssignableMembers(int projectId);

        Task<LanrinexResponse<bool>> ManageAssignedMembers(int projectId, LookupProjectAssignMemberViewModel projectAssignMember);

        Task<LanrinexResponse<List<Project>>> GetProjectsMemberByName(string searchTerm, int memberId);
    }
}
