/*
 * Loads project boards from the project_boards endpoints, either one page of a project's boards or
 * a single board with its tasks. Each reply is wrapped in a LanrinexResponse with an error message
 * that names the task list module. Single-board reads go through GetBoard, which reduces the
 * list-shaped reply to its first item.
 */
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System;

namespace Lanrinex.Services
{
    public class BoardService : IBoardService
    {

        /// <summary>
        /// Sends two filter rules: project_id equal to the given ID and status equal to "0". Paging
        /// is always applied at 20 per page, so project 12, page 2 requests
        /// project_boards/filtered?&amp;limit=20&amp;page=2, and page 0 still sends both
        /// parameters.
        /// </summary>
        public async Task<LanrinexResponse<List<Board>>> GetProjectBoardsByProject(int projectId, int page)
        {

            var helper = new WebRequestHelper();

            var filterRules = new JArray(JObject.Parse("{property: \"project_id\", operator: \"eq\",value:\"" + projectId.ToString() + "\"}"));
            filterRules.Add(JObject.Parse("{property: \"status\",operator: \"eq\",value: \"0\"}"));

            var jsonQuery = new JObject
            {
                ["filter_rules"] = filterRules
            };

            var response = await helper.SendRequest(
                HttpMethod.Post,
                string.Format("project_boards/filtered?&limit={0}&page={1}", 20, page),
                jsonQuery.ToString());

            return new LanrinexResponse<List<Board>>(response, "project_boards", new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Task_List)));
        }


        public async Task<LanrinexResponse<Board>> Get(int id)
        {
            var result = new LanrinexResponse<Board>();
            // ID 0 returns an empty response without contacting the server.
            if (id == 0)
                return result;

            var helper = new WebRequestHelper();
            
            // Asks for board_tasks to be included with the requested board.
            var response = await helper.SendRequest(
                       HttpMethod.Get, string.Format("project_boards/{0}?include=board_tasks", id));

            return GetBoard(response);
        }

        private LanrinexResponse<Board> GetBoard(HttpResponseMessage response)
        {
            return GetBoard(response, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Get_Message, AppStrings.Label_Module_Task_List)));
        }

        /// <summary>
        /// Returns the first board of a successful, non-empty reply and a null Value otherwise,
        /// keeping the reply's status code and messages in both cases.
        /// </summary>
        private LanrinexResponse<Board> GetBoard(HttpResponseMessage response, MessageInfo customMessageInfo)
        {
            var result = new LanrinexResponse<List<Board>>(response, "project_boards", customMessageInfo);
            return new LanrinexResponse<Board>()
            {
                StatusCode = result.StatusCode,
                Value = result.IsSuccess && result.Value.Count() > 0 ? result.Value.First() : null,
                Messages = result.Messages
            };
        }
    }
}
