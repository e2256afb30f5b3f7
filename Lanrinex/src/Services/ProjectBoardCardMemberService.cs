/*
 * Fetches the members of one board card from the project_board_tasks route and returns them as a
 * ProjectMember list.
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
    public class ProjectBoardCardMemberService : IProjectBoardCardMemberService
    {   
        /// <summary>
        /// Gets the list of board card members 
        /// </summary>
        /// <param name="cardId"></param>
        /// <returns></returns>
        public async Task<LanrinexResponse<List<ProjectMember>>> GetProjectBoardCardMembers(int cardId)
        {
            var webHelper = new WebRequestHelper();
            var response = await webHelper.SendRequest(HttpMethod.Get, $"project_board_tasks/{cardId}/project_task_members");
            // Members are read from the "project_task_members" key of the reply; on failure the
            // response carries the members-list error text.
            return new LanrinexResponse<List<ProjectMember>>(response, "project_task_members", new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Members)}"));            
        }
    }
}
