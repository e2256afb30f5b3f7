/*
 * Fetches the labels of one board card from the web API and returns them as a ProjectLabel list.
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
    public class ProjectLabelService : IProjectLabelService
    {   
        /// <summary>
        /// Gets the list of board card labels 
        /// </summary>
        /// <param name="cardId"></param>
        /// <returns></returns>
        public async Task<LanrinexResponse<List<ProjectLabel>>> GetProjectLabels(int cardId)
        {
            var webHelper = new WebRequestHelper();
            var response = await webHelper.SendRequest(HttpMethod.Get, $"project_board_tasks/{cardId}/project_labels");
            // Labels are read from the "project_labels" key; a failed call yields the labels-list
            // error text.
            return new LanrinexResponse<List<ProjectLabel>>(response, "project_labels", new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Labels)}"));
        }
    }
}
