/*
 * Reads, creates, deletes and renames the checklists of a card through the web API, each call
 * through a fresh WebRequestHelper with a checklist-specific error message for failures. Lists are
 * fetched either by a filter on the card id or by checklist id, and both return the list parsed
 * under the checklist key. Create and EditDescription reduce that same list to its first entry
 * through GetChecklist.
 */
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lanrinex.Services
{
    public class ChecklistService : IChecklistService
    {
        /// <summary>
        /// Gets the card's checklists with a POST to the filtered endpoint. The card id is an int
        /// concatenated into the filter, so card 12 gives the filter value "12".
        /// </summary>
        public async Task<LanrinexResponse<List<Checklist>>> GetChecklists(int cardId)
        {
            var webRequestHelper = new WebRequestHelper();
			var filterRules = new JArray(JObject.Parse("{property: \"project_board_task_id\", operator: \"eq\", value:\"" + cardId.ToString() + "\"}"));
			var payload = new JObject() { { "filter_rules", filterRules } };
            var response = await webRequestHelper.SendRequest(HttpMethod.Post, "checklists/filtered", payload.ToString());
            return new LanrinexResponse<List<Checklist>>(response, "checklist", new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Checklist)));
        }

        /// <summary>
        /// Returns the reply for one checklist id as the parsed list rather than a single item.
        /// Failures carry the cannot-get message.
        /// </summary>
        public async Task<LanrinexResponse<List<Checklist>>> GetChecklist(int checklistId)
        {
            var webRequestHelper = new WebRequestHelper();
            var response = await webRequestHelper.SendRequest(HttpMethod.Get, string.Format("checklists/{0}", checklistId));
            return new LanrinexResponse<List<Checklist>>(response, "checklist", new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Get_Message, AppStrings.Label_Module_Checklist)));
        }

        /// <summary>
        /// The new checklist is tied to the card by project_board_task_id and sent as the only
        /// element of the checklists array. The reply goes through GetChecklist with the cannot-add
        /// message.
        /// </summary>
        public async Task<LanrinexResponse<Checklist>> Create(int cardId, string description)
        {
            var checklists = new JObject();
            checklists.Add("project_board_task_id", cardId);
            checklists.Add("title", description);

            var checklistsArray = new JArray(checklists);
            var payload = new JObject() { { "checklists", checklistsArray } };
            var webRequestHelper = new WebRequestHelper();
            var response = await webRequestHelper.SendRequest(HttpMethod.Post, "checklists", payload.ToString());

            return GetChecklist(response, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Add_Message, AppStrings.Label_Module_Checklist)));
        }

        /// <summary>
        /// An id of 0 returns the parameterless response without a request.
        /// </summary>
        public async Task<LanrinexResponse<bool>> Delete(int id)
        {
            if (id == 0)
            {
                return new LanrinexResponse<bool>();
            }

            var webRequestHelper = new WebRequestHelper();
            var response = await webRequestHelper.SendRequest(HttpMethod.Delete, string.Format("checklists/{0}", id));
            return new LanrinexResponse<bool>(response, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Delete_Message, AppStrings.Label_Module_Checklist)));
        }

        /// <summary>
        /// Renames checklist id. The body sends the card id alongside the new title, while the URL
        /// names the checklist.
        /// </summary>
        public async Task<LanrinexResponse<Checklist>> EditDescription(int cardId, int id, string title)
        {
            var checklists = new JObject();
            checklists.Add("project_board_task_id", cardId);
            checklists.Add("title", title);

            var payload = LanrinexHelper.GetActionPayload("checklist_actions", "checklist_action_edit_description", "checklists", checklists);
            var webRequestHelper = new WebRequestHelper();
            var responseUpdatedDescription = await webRequestHelper.SendRequest(HttpMethod.Put, string.Format("checklists/{0}", id), payload);
            return GetChecklist(responseUpdatedDescription, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Update_Description_Message, AppStrings.Label_Module_Checklist)));
        }

        private LanrinexResponse<Checklist> GetChecklist(HttpResponseMessage response)
        {
            return GetChecklist(response, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Get_Message, AppStrings.Label_Module_Checklist)));
        }

        /// <summary>
        /// Parses the reply as a checklist list and keeps the first entry only when the call
        /// succeeded and the list is non-empty; otherwise Value is null. The status code and
        /// messages carry over either way.
        /// </summary>
        private LanrinexResponse<Checklist> GetChecklist(HttpResponseMessage response, MessageInfo customMessageInfo)
        {
            var responseChecklist = new LanrinexResponse<List<Checklist>>(response, "checklist", customMessageInfo);

            return new LanrinexResponse<Checklist>
            {
                StatusCode = responseChecklist.StatusCode,
                Value = responseChecklist.IsSuccess && responseChecklist.Value.Count() > 0 ? responseChecklist.Value.First() : null,
                Messages = responseChecklist.Messages
            };
        }
    }
}
