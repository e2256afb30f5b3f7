/*
 * Creates, deletes and edits checklist items through the web API. Each call uses a fresh
 * WebRequestHelper and returns a LanrinexResponse with a checklist-item error message. Create
 * POSTs a one-element checklist_items array. The edits PUT an action payload from
 * LanrinexHelper.GetActionPayload to the item's URL. Both paths finish in GetChecklistItem, which
 * parses the reply as a list and keeps its first entry.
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
    /// <summary>
    /// Checklist item calls on the web API. Each call returns a LanrinexResponse with a
    /// module-specific error message.
    /// </summary>
    public class ChecklistItemService : IChecklistItemService
    {
        /// <summary>
        /// The new item is tied to its checklist by checklist_id and sent as the only element of
        /// the checklist_items array. The reply goes through GetChecklistItem with the cannot-add
        /// message.
        /// </summary>
        public async Task<LanrinexResponse<ChecklistItem>> Create(int checklistId, string checklistItemdescription)
        {
            var checklistItems = new JObject();
            checklistItems.Add("checklist_id", checklistId);
            checklistItems.Add("title", checklistItemdescription);

            var checklistItemArray = new JArray(checklistItems);
            var payload = new JObject() { { "checklist_items", checklistItemArray } };
            var webRequestHelper = new WebRequestHelper();
            var response = await webRequestHelper.SendRequest(HttpMethod.Post, "checklist_items", payload.ToString());

            return GetChecklistItem(response, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Add_Message, AppStrings.Label_Module_CheckListItem)));
        }

        /// <summary>
        /// An id of 0 returns the parameterless response without sending a request.
        /// </summary>
        public async Task<LanrinexResponse<bool>> Delete(int checklisItemId)
        {
            if (checklisItemId == 0)
            {
                return new LanrinexResponse<bool>();
            }

            var webRequestHelper = new WebRequestHelper();
            var response = await webRequestHelper.SendRequest(HttpMethod.Delete, string.Format("checklist_items/{0}", checklisItemId));
            return new LanrinexResponse<bool>(response, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Delete_Message, AppStrings.Label_Module_CheckListItem)));
        }

        /// <summary>
        /// The body carries only the new title. The item is named by the URL alone.
        /// </summary>
        public async Task<LanrinexResponse<ChecklistItem>> EditDescription(int checklisItemId, string checklistItemdescription)
        {
            var checklistItems = new JObject();
            checklistItems.Add("title", checklistItemdescription);

            var payload = LanrinexHelper.GetActionPayload("checklist_item_actions", "checklist_item_action_edit_description", "checklist_items", checklistItems);
            var webRequestHelper = new WebRequestHelper();
            var responseUpdatedDescription = await webRequestHelper.SendRequest(HttpMethod.Put, string.Format("checklist_items/{0}", checklisItemId), payload);
            return GetChecklistItem(responseUpdatedDescription, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Update_Description_Message, AppStrings.Label_Module_CheckListItem)));
        }

        /// <summary>
        /// The same action token is used whether isCompleted is true or false. The value travels as
        /// is_completed, and failures carry the cannot-update-status message.
        /// </summary>
        public async Task<LanrinexResponse<ChecklistItem>> EditStatus(int checklisItemId, bool isCompleted)
        {
            var checklistItems = new JObject();
            checklistItems.Add("is_completed", isCompleted);

            var payload = LanrinexHelper.GetActionPayload("checklist_item_actions", "checklist_item_action_edit_status", "checklist_items", checklistItems);
            var webRequestHelper = new WebRequestHelper();
            var responseUpdatedStatus = await webRequestHelper.SendRequest(HttpMethod.Put, string.Format("checklist_items/{0}", checklisItemId), payload);
            return GetChecklistItem(responseUpdatedStatus, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Update_Status_Message, AppStrings.Label_Module_CheckListItem)));
        }

        private LanrinexResponse<ChecklistItem> GetChecklistItem(HttpResponseMessage response)
        {
            return GetChecklistItem(response, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Get_Message, AppStrings.Label_Module_CheckListItem)));
        }

        /// <summary>
        /// Parses the reply as a list under the checklist_item key. Value is its first entry only
        /// when the call succeeded and the list is non-empty; otherwise it is null. The status code
        /// and messages pass through either way.
        /// </summary>
        private LanrinexResponse<ChecklistItem> GetChecklistItem(HttpResponseMessage response, MessageInfo customMessageInfo)
        {
            var responseChecklistItems = new LanrinexResponse<List<ChecklistItem>>(response, "checklist_item", customMessageInfo);

            return new LanrinexResponse<ChecklistItem>
            {
                StatusCode = responseChecklistItems.StatusCode,
                Value = responseChecklistItems.IsSuccess && responseChecklistItems.Value.Count() > 0 ? responseChecklistItems.Value.First() : null,
                Messages = responseChecklistItems.Messages
            };
        }
    }
}
