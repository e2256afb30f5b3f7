/*
 * Fetches the project members reached through a board card and returns them as a ProjectMember
 * list.
 */
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lanrinex.Services
{
    public class ProjectMemberService : IProjectMemberService
    {   
        /// <summary>
        /// Gets the list of board card members 
        /// </summary>
        /// <param name="cardId"></param>
        /// <returns></returns>
        public async Task<LanrinexResponse<List<ProjectMember>>> GetProjectMembers(int cardId)
        {
            var webHelper = new WebRequestHelper();
            // This uses the same card route as ProjectBoardCardMemberService, but with the
            // project_members path rather than project_task_members.
            var response = await webHelper.SendRequest(HttpMethod.Get, $"project_board_tasks/{cardId}/project_members");            
            // Members are read from the "project_members" key of the reply.
            return new LanrinexResponse<List<ProjectMember>>(response, "project_members", new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Members)}"));            
        }
    }
}
