/*
 * Loads project board lists from the project_board_lists endpoints, filtered by board ID and
 * sorted by their order field, and can also load a single list together with its tasks. Queries
 * are posted as JSON containing filter_rules and sorting_rules. Paging parameters are added only
 * for a page other than 0, with a fixed limit of 20. Single-list reads go through
 * GetProjectBoardList, which reduces the list-shaped reply to its first item.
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
    public class BoardListService : IBoardListService
    {
        public async Task<LanrinexResponse<List<BoardList>>> GetByBoardId(int projectBoardId)
        {
            // Page 0 means the request carries no limit or page parameters.
            return await GetByBoardId(projectBoardId, 0);
        }

        public async Task<LanrinexResponse<List<BoardList>>> GetByBoardId(int projectBoardId, int page)
        {
            var helper = new WebRequestHelper();

            // The board ID is concatenated into the rule text and sent as a string value. Board 5
            // gives value:"5", matched with the eq operator.
            var filterRules = new JArray(JObject.Parse("{property: \"board_id\", operator: \"eq\",value:\"" + projectBoardId.ToString() + "\"}"));
            var sortingRules = new JArray(JObject.Parse("{property: \"order\", direction: \"asc\"}"));

            var jsonQuery = new JObject
            {
                ["sorting_rules"] = sortingRules,
                ["filter_rules"] = filterRules,
            };

            // includes=boards already opens the query string, so paging is appended with &. Page 3
            // gives project_board_lists/filtered?includes=boards&limit=20&page=3.
            var response = await helper.SendRequest(
                HttpMethod.Post,
                "project_board_lists/filtered?includes=boards" + (page != 0 ? string.Format("&limit={0}&page={1}", 20, page) : string.Empty),
                jsonQuery.ToString());

            return new LanrinexResponse<List<BoardList>>(response, "project_board_lists", new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Task_Status)));
        }
        /// <summary>
        /// Sends the same filter and sort as GetByBoardId but without includes, so paging has to
        /// open the query string with ?. Page 3 gives
        /// project_board_lists/filtered?limit=20&amp;page=3, and page 0 gives the bare path.
        /// </summary>
        public async Task<LanrinexResponse<List<BoardList>>> GetByBoardIdwthoutIncludes(int projectBoardId, int page)
        {
            var helper = new WebRequestHelper();

            var filterRules = new JArray(JObject.Parse("{property: \"board_id\", operator: \"eq\",value:\"" + projectBoardId.ToString() + "\"}"));
            var sortingRules = new JArray(JObject.Parse("{property: \"order\", direction: \"asc\"}"));

            var jsonQuery = new JObject
            {
                ["sorting_rules"] = sortingRules,
                ["filter_rules"] = filterRules,
            };

            var response = await helper.SendRequest(
                HttpMethod.Post,
                "project_board_lists/filtered" + (page != 0 ? string.Format("?limit={0}&page={1}", 20, page) : string.Empty),
                jsonQuery.ToString());

            return new LanrinexResponse<List<BoardList>>(response, "project_board_lists", new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Task_Status)));
        }
        public async Task<LanrinexResponse<BoardList>> Get(int projectBoardListId)
        {
            var result = new LanrinexResponse<BoardList>();
            // ID 0 returns an empty response without contacting the server, and Value is left
            // unset.
            if (projectBoardListId == 0)
                return result;

            var helper = new WebRequestHelper();
            // Asks for project_board_tasks to be included with the requested list.
            var response = await helper.SendRequest(
                       HttpMethod.Get, string.Format("project_board_lists/{0}?include=project_board_tasks", projectBoardListId));

            return GetProjectBoardList(response);
        }

        private LanrinexResponse<BoardList> GetProjectBoardList(HttpResponseMessage response)
        {
            return GetProjectBoardList(response, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Get_Message, AppStrings.Label_Module_Task_Status)));
        }

        /// <summary>
        /// Any() guards against an empty successful reply, which produces a null Value while
        /// keeping the reply's status code and messages.
        /// </summary>
        private LanrinexResponse<BoardList> GetProjectBoardList(HttpResponseMessage response, MessageInfo customMessageInfo)
        {
            var result = new LanrinexResponse<List<BoardList>>(response, "project_board_lists", customMessageInfo);
            return new LanrinexResponse<BoardList>()
            {
                StatusCode = result.StatusCode,
                Value = result.IsSuccess && result.Value.Any() ? result.Value.First() : null,
                Messages = result.Messages
            };
        }
    }
}
