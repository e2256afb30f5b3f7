/*
 * Wraps the web API's card endpoints under project_board_tasks in async calls that return
 * LanrinexResponse objects. Each request goes through a fresh WebRequestHelper, and the
 * HttpResponseMessage is handed to a LanrinexResponse constructor along with a card-specific error
 * message. List queries return the list parsed under the board_tasks key. Single-card calls go
 * through the GetCard pair, which parses that same list and keeps its first entry. Most edits
 * share one shape: LanrinexHelper.GetActionPayload wraps a small JObject with an action token, and
 * the result is PUT to the card's URL. The class has no fields, so nothing is shared between calls
 * and they can run in any order.
 */
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.ViewModels.Cards;
using Lanrinex.ViewModels.Lookups;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lanrinex.Services
{
    /// <summary>
    /// Each method builds its own WebRequestHelper and wraps the reply in a LanrinexResponse, so
    /// failures come back as a response with messages, not as exceptions thrown from here.
    /// </summary>
    public class CardService : ICardService
    {
        /// <summary>
        /// Asks for the card with its board lists, labels and members through the include query.
        /// The result comes from the one-argument GetCard, so a failed call carries the generic
        /// cannot-get message.
        /// </summary>
        public async Task<LanrinexResponse<Card>> Get(int id)
        {
            var response = new LanrinexResponse<Card>();

            // An id of 0 sends no request and returns whatever the parameterless LanrinexResponse
            // constructor builds.
            if (id == 0)
            {
                return response;
            }

            var webRequestHelper = new WebRequestHelper();
            var responseCard = await webRequestHelper.SendRequest(HttpMethod.Get, string.Format("project_board_tasks/{0}?include=board_lists,task_labels,task_members", id));

            return GetCard(responseCard);
        }
		
		/// <summary>
		/// Fetches one page of cards filtered on the board list's board_id, with the page size
		/// fixed at 20. For example, board 7 and page 2 give the filter value "7" and a URL asking
		/// for limit 20 and page 2.
		/// </summary>
		public async Task<LanrinexResponse<List<Card>>> GetByBoardId(int projectBoardId, int page)
		{
			var webRequestHelper = new WebRequestHelper();
			// The filter is built by string concatenation. projectBoardId is an int, so its text
			// holds only digits and a possible minus sign and stays valid inside the quoted JSON
			// value.
			var filterRules = new JArray(JObject.Parse("{entity: \"ProjectBoardList\",property: \"board_id\", operator: \"eq\",value:\"" + projectBoardId.ToString() + "\"}"));
			var payload = new JObject() { { "filter_rules", filterRules } };
			var response = await webRequestHelper.SendRequest(HttpMethod.Post, string.Format("project_board_tasks/filtered?&limit={0}&page={1}", 20, page), payload.ToString());
			// The cards are read from the board_tasks key of the reply, and a failure carries the
			// cannot-get-list message for cards.
			return new LanrinexResponse<List<Card>>(response, "board_tasks", new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Card)));
		}

        /// <summary>
        /// Fetches one page of up to 20 cards for the current user, filtered on DoneDate, with the
        /// sort order chosen by the workspace view.
        /// </summary>
        public async Task<LanrinexResponse<List<Card>>> GetUserCards(int page, UserCompanyPreference.WorkspaceViewType workspaceView)
        {
            var webRequestHelper = new WebRequestHelper();
            var filterRules = new JArray(JObject.Parse("{property: \"DoneDate\", operator: \"eq\",value:\"\"}"));
            var sortingRules = new JArray();

            // The Sprint view sorts by due date alone. Every other view sorts by project name and
            // then due date, added to the array in that order.
            if (workspaceView == UserCompanyPreference.WorkspaceViewType.Sprint)
            {
                sortingRules.Add(JObject.Parse("{property: \"due_date\", direction: \"asc\"}"));
            }
            else 
            {
                sortingRules.Add(JObject.Parse("{property: \"project_name\", direction: \"asc\"}"));
                sortingRules.Add(JObject.Parse("{ property: \"due_date\", direction: \"asc\"}"));
            }

            var payload = new JObject() { { "sorting_rules", sortingRules }, { "filter_rules", filterRules } };
            // The user segment of the URL is the UserCompanyId of LanrinexHelper.GetCurrentUser().
            // If that call returns null, reading UserCompanyId throws before any request is sent.
            var response = await webRequestHelper.SendRequest(HttpMethod.Post, string.Format("users/{0}/board_tasks/filtered?includes=board_lists&limit={1}&page={2}", LanrinexHelper.GetCurrentUser().UserCompanyId, 20, page), payload.ToString());

            return new LanrinexResponse<List<Card>>(response, "board_tasks", new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Card)));
        }

        /// <summary>
        /// Creates a card from the view model and returns the card found in the reply, built
        /// through GetCard with the cannot-add message for failures.
        /// </summary>
        public async Task<LanrinexResponse<Card>> Create(CardCreateViewModel cardCreateViewModel)
        {
            var cardMapper = new CardMapper();
            // The mapped model is serialized with Json.NET and parsed back into a JObject so it
            // can be the single element of the board_tasks array in the body.
            var boardTasks = new JArray(JObject.Parse(JsonConvert.SerializeObject(cardMapper.MapCreateViewModelToModel(cardCreateViewModel))));
            var payload = new JObject() { { "board_tasks", boardTasks } };
            var webRequestHelper = new WebRequestHelper();
            var responseCardCreated = await webRequestHelper.SendRequest(HttpMethod.Post, "project_board_tasks", payload.ToString());

            return GetCard(responseCardCreated, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Add_Message, AppStrings.Label_Module_Card)));
        }

        /// <summary>
        /// Sends the done action as a PUT to the card, with board lists asked for in the query. The
        /// first card of the reply becomes the value, and failures carry the cannot-update message.
        /// </summary>
        public async Task<LanrinexResponse<Card>> MarkAsDone(int cardId)
        {
            var payload = LanrinexHelper.GetActionPayload("board_task_actions", "task_action_done", "true");
            var webRequestHelper = new WebRequestHelper();
            var responseCardMarkedAsDone = await webRequestHelper.SendRequest(HttpMethod.Put, string.Format("project_board_tasks/{0}?includes=board_lists", cardId), payload);

            return GetCard(responseCardMarkedAsDone, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Update_Message, AppStrings.Label_Module_Card)));
        }

        /// <summary>
        /// Mirrors MarkAsDone with the not-done action token, using the same URL and the same
        /// cannot-update message.
        /// </summary>
        public async Task<LanrinexResponse<Card>> MarkAsNotDone(int cardId)
        {
            var payload = LanrinexHelper.GetActionPayload("board_task_actions", "task_action_not_done", "true");
            var webRequestHelper = new WebRequestHelper();
            var responseCardMarkedAsNotDone = await webRequestHelper.SendRequest(HttpMethod.Put, string.Format("project_board_tasks/{0}?includes=board_lists", cardId), payload);

            return GetCard(responseCardMarkedAsNotDone, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Update_Message, AppStrings.Label_Module_Card)));
        }

        /// <summary>
        /// Sends both the description and its raw form in one edit-description action. The card id
        /// goes into the body as well as the URL.
        /// </summary>
        public async Task<LanrinexResponse<Card>> EditDescription(int cardId, string description, string rawDescritpion)
        {
            var boardTasks = new JObject();
            boardTasks.Add("id", cardId);
            boardTasks.Add("description", description);
            boardTasks.Add("raw_description", rawDescritpion);

            var payload = LanrinexHelper.GetActionPayload("board_task_actions", "task_action_edit_description", "board_tasks", boardTasks);
            var webRequestHelper = new WebRequestHelper();
            var responseCardUpdatedDescription = await webRequestHelper.SendRequest(HttpMethod.Put, string.Format("project_board_tasks/{0}", cardId), payload);

            return GetCard(responseCardUpdatedDescription, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Update_Description_Message, AppStrings.Label_Module_Card)));
        }

        /// <summary>
        /// Sends one member change for the card: the member's ID, plus the view model's IsAssigned
        /// flag as assign. A null view model or a null Member throws NullReferenceException before
        /// any request is sent.
        /// </summary>
        public async Task<LanrinexResponse<Card>> ManageAssignedMembers(int cardId, LookupCardAssignMemberViewModel cardAssignMemberViewModel)
        {
            var boardTasks = new JObject();
            boardTasks.Add("id", cardId);
            boardTasks.Add("member_id", cardAssignMemberViewModel.Member.ID);
            boardTasks.Add("assign", cardAssignMemberViewModel.IsAssigned);

            var payload = LanrinexHelper.GetActionPayload("board_task_actions", "task_action_manage_member", "board_tasks", boardTasks);
            var webRequestHelper = new WebRequestHelper();
            // The query asks for task_members in the reply. The failure message is the one for
            // member changes.
            var responseCardManageMember = await webRequestHelper.SendRequest(HttpMethod.Put, string.Format("project_board_tasks/{0}?include=task_members", cardId), payload);

            return GetCard(responseCardManageMember, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Apply_Member_Changes_Message, AppStrings.Label_Module_Card)));
        }

        /// <summary>
        /// Same shape as ManageAssignedMembers, but for a label. The body also carries the view
        /// model's Version, and the query asks for task_labels.
        /// </summary>
        public async Task<LanrinexResponse<Card>> ManageAssignedLabels(int cardId, LookupCardAssignLabelViewModel cardAssignLabelViewModel)
        {
            var boardTasks = new JObject();
            boardTasks.Add("id", cardId);
            boardTasks.Add("label_id", cardAssignLabelViewModel.Label.ID);
            boardTasks.Add("version", cardAssignLabelViewModel.Version);
            boardTasks.Add("assign", cardAssignLabelViewModel.IsAssigned);

            var payload = LanrinexHelper.GetActionPayload("board_task_actions", "task_action_manage_label", "board_tasks", boardTasks);
           var webRequestHelper = new WebRequestHelper();
            var responseCardManageLabel = await webRequestHelper.SendRequest(HttpMethod.Put, string.Format("project_board_tasks/{0}?include=task_labels", cardId), payload);

            return GetCard(responseCardManageLabel, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Apply_Label_Changes_Message, AppStrings.Label_Module_Card)));
        }

        /// <summary>
        /// Both date edits delegate to EditDate and differ only in the action token they pass.
        /// </summary>
        public async Task<LanrinexResponse<Card>> EditPlannedStartDate(int cardId, string value)
        {
            return await EditDate(cardId, "task_action_edit_planned_start_date", value);
        }

        /// <summary>
        /// The due date is sent with the planned end date action token.
        /// </summary>
        public async Task<LanrinexResponse<Card>> EditDueDate(int cardId, string value)
        {
            return await EditDate(cardId, "task_action_edit_planned_end_date", value);
        }

        /// <summary>
        /// Unlike the other card edits, the body holds only the priority, with no id. The card is
        /// named by the URL alone.
        /// </summary>
        public async Task<LanrinexResponse<Card>> EditPriority(int cardId, int priority)
        {
            var boardTasks = new JObject();
            boardTasks.Add("priority", priority);

            var payload = LanrinexHelper.GetActionPayload("board_task_actions", "task_action_edit_priority", "board_tasks", boardTasks);
            var webRequestHelper = new WebRequestHelper();
            var responseCardUpdatedPriority = await webRequestHelper.SendRequest(HttpMethod.Put, string.Format("project_board_tasks/{0}", cardId), payload);

            return GetCard(responseCardUpdatedPriority, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Update_Priority_Message, AppStrings.Label_Module_Card)));
        }

        /// <summary>
        /// Shared by the two date edits. The value string goes into date_field_value unchanged, so
        /// its format is whatever the caller passes, and dateFieldToken is sent as the action name.
        /// </summary>
        private async Task<LanrinexResponse<Card>> EditDate(int cardId, string dateFieldToken, string value)
        {
            var boardTasks = new JObject();
            boardTasks.Add("id", cardId);
            boardTasks.Add("date_field_value", value);

            var payload = LanrinexHelper.GetActionPayload("board_task_actions", dateFieldToken, "board_tasks", boardTasks);
            var webRequestHelper = new WebRequestHelper();
            var responseCardUpdatedDates = await webRequestHelper.SendRequest(HttpMethod.Put, string.Format("project_board_tasks/{0}", cardId), payload);

            return GetCard(responseCardUpdatedDates, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Update_Date_Message, AppStrings.Label_Module_Card)));
        }

        /// <summary>
        /// Moves the card to another board list through the edit-status action. It uses the
        /// one-argument GetCard, so a failure carries the cannot-get message rather than an update
        /// message.
        /// </summary>
        public async Task<LanrinexResponse<Card>> EditBoardList(int cardId, int boardListId)
        {
            var boardTasks = new JObject();
            boardTasks.Add("id", cardId);
            boardTasks.Add("board_list_id", boardListId);
            
            var payload = LanrinexHelper.GetActionPayload("board_task_actions", "task_action_edit_status", "board_tasks", boardTasks);
            var webRequestHelper = new WebRequestHelper();
            var responseCardUpdatedStatus = await webRequestHelper.SendRequest(HttpMethod.Put, string.Format("project_board_tasks/{0}", cardId), payload);
            return GetCard(responseCardUpdatedStatus);
        }

        /// <summary>
        /// An id of 0 returns the parameterless response without a request. Otherwise the bool
        /// response is built straight from the reply, with no list parsing.
        /// </summary>
        public async Task<LanrinexResponse<bool>> Delete(int id)
        {
            if (id == 0)
            {
                return new LanrinexResponse<bool>();
            }

            var webRequestHelper = new WebRequestHelper();
            var response = await webRequestHelper.SendRequest(HttpMethod.Delete, string.Format("project_board_tasks/{0}", id));
            return new LanrinexResponse<bool>(response, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Delete_Message, AppStrings.Label_Module_Card)));
        }

        /// <summary>
        /// Searches cards by title, sorted by title ascending. The URL carries no limit or page.
        /// </summary>
        public async Task<LanrinexResponse<List<Card>>> GetCardsByTitle(string searchTerm)
        {
            var webRequestHelper = new WebRequestHelper();
            var sortingRules = new JArray(JObject.Parse("{property: \"title\", direction: \"asc\"}"));
            // This rule is built from JObject members rather than a parsed string, so Json.NET
            // escapes quotes or backslashes in the search term. A null term is sent as an empty
            // string.
            var filterRules = new JArray
            {
                new JObject() { { "property", "title" }, { "operator", "ct" }, { "value", searchTerm ?? string.Empty } }
            };
            var payload = new JObject() { { "sorting_rules", sortingRules }, { "filter_rules", filterRules } };
            var response = await webRequestHelper.SendRequest(HttpMethod.Post, "project_board_tasks/filtered", payload.ToString());

            return new LanrinexResponse<List<Card>>(response, "board_tasks", new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Card)));
        }

        /// <summary>
        /// Fallback used by Get and EditBoardList, which pass no message of their own.
        /// </summary>
        private LanrinexResponse<Card> GetCard(HttpResponseMessage response)
        {
            return GetCard(response, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Get_Message, AppStrings.Label_Module_Card)));
        }

        /// <summary>
        /// Parses the reply as a card list under board_tasks and reduces it to one card. Value is
        /// the first card only when the call succeeded and the list has at least one entry;
        /// otherwise it is null. The status code and messages carry over in both cases.
        /// </summary>
        private LanrinexResponse<Card> GetCard(HttpResponseMessage response, MessageInfo customMessageInfo)
        {
            var responseCards = new LanrinexResponse<List<Card>>(response, "board_tasks", customMessageInfo);

            return new LanrinexResponse<Card>
            {
                StatusCode = responseCards.StatusCode,
                Value = responseCards.IsSuccess && responseCards.Value.Count() > 0 ? responseCards.Value.First() : null,
                Messages = responseCards.Messages
            };
        }
    }
}
