/*
 * Returns the project members linked to one card id, asynchronously and wrapped in a
 * LanrinexResponse.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Support;

namespace Lanrinex.Services.Interfaces
{
    public interface IProjectBoardCardMemberService
    {
        Task<LanrinexResponse<List<ProjectMember>>> GetProjectBoardCardMembers(int cardId);
    }
}
