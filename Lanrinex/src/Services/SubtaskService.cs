using Newtonsoft.Json.Linq;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.ViewModels.Cards;
using Lanrinex.ViewModels.Lookups;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lanrinex.Services
{
    public class SubtaskService : ISubtaskService
    {
        public async Task<LanrinexResponse<List<Subtask>>> GetSubtasks(int cardId)
        {
            WebRequestHelper webRequestHelper = new WebRequestHelper();

            JArray filterRules = new JArray();
            filterRules.Add(JObject.Parse($"{{property: \"project_board_task_id\", operator: \"eq\",value:\"{cardId}\"}}"));
            JObject propertyRules = new JObject
            {
                {"filter_rules", filterRules}
            };

            HttpResponseMessage response =
                await webRequestHelper.SendRequest(System.Net.Http.HttpMethod.Post,
                $"subtasks/filtered",
                propertyRules.ToString());

            return new LanrinexResponse<List<Subtask>>(response, "sub_tasks",new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Subtask)}")); 
        }

        public async Task<LanrinexResponse<Subtask>> EditStatus(int cardId, int id, SubtaskStatusViewModel selectedSubtaskStatus)
        {
            JObject jObject = new JObject();
            jObject.Add("project_board_task_id", cardId);
            jObject.Add("status", selectedSubtaskStatus.ID);

            string subtaskData = LanrinexHelper.GetActionPayload("sub_task_actions", "sub_task_action_edit_status", "sub_tasks", jObject);

            WebRequestHelper webRequestHelper = new WebRequestHelper();
            HttpResponseMessage httpResponseMessage = await webRequestHelper.SendRequest(System.Net.Http.HttpMethod.Put, $"subtasks/{id}", subtaskData);
            return GetSubTask(httpResponseMessage, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Update_Status_Message, AppStrings.Label_Module_Subtask)}"));
        }

        public async Task<LanrinexResponse<Subtask>> EditAssignMember(int cardId, int id, LookupCardAssignMemberViewModel selectedMember)
        {
            JObject jObject = new JObject();
            jObject.Add("project_board_task_id", cardId);
            jObject.Add("member_id", selectedMember.Member.ID);
            jObject.Add("assign", selectedMember.IsAssigned);

            string subtaskData = LanrinexHelper.GetActionPayload("sub_task_actions", "sub_task_action_manage_member", "sub_tasks", jObject);

            WebRequestHelper webRequestHelper = new WebRequestHelper();
            HttpResponseMessage httpResponseMessage = await webRequestHelper.SendRequest(System.Net.Http.HttpMethod.Put, $"subtasks/{id}?include=task_members", subtaskData);
            return GetSubTask(httpResponseMessage, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Apply_Member_Changes_Message, AppStrings.Label_Module_Subtask)}"));
        }

        public async Task<LanrinexResponse<Subtask>> EditDescription(int cardId, int id, string description, string rawDescritpion)
        {
            JObject jObject = new JObject();
            jObject.Add("project_board_task_id", cardId);
            jObject.Add("description", description);
            jObject.Add ("raw_description",rawDescritpion);

            string subtaskData = LanrinexHelper.GetActionPayload("sub_task_actions", "sub_task_action_edit_description", "sub_tasks", jObject);

            WebRequestHelper webRequestHelper = new WebRequestHelper();
            HttpResponseMessage httpResponseMessage = await webRequestHelper.SendRequest(System.Net.Http.HttpMethod.Put, $"subtasks/{id}", subtaskData);
            return GetSubTask(httpResponseMessage, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Update_Description_Message, AppStrings.Label_Module_Subtask)}"));
        }

        public async Task<LanrinexResponse<Subtask>> Create(int cardId, string description, string rawDescritpion)
        {
            JObject subTask = new JObject();
            subTask.Add("project_board_task_id", cardId);
            subTask.Add("description", description);
            subTask.Add("raw_description", rawDescritpion);
            JArray jArray = new JArray(subTask);

            JObject newItem = new JObject
            {
                {"sub_tasks", jArray },
            };

            WebRequestHelper webRequestHelper = new WebRequestHelper();
            HttpResponseMessage response = await webRequestHelper.SendRequest(System.Net.Http.HttpMethod.Post, $"subtasks/?include=task_members", newItem.ToString());
            return GetSubTask(response, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Add_Message, AppStrings.Label_Module_Subtask)}"));
        }

        public async Task<LanrinexResponse<bool>> Delete(int id)
        {
            if (id == 0)
            {
                return new LanrinexResponse<bool>();
            }

            WebRequestHelper webRequestHelper = new WebRequestHelper();
            HttpResponseMessage response = await webRequestHelper.SendRequest(System.Net.Http.HttpMethod.Delete, $"subtasks/{id}");
            return new LanrinexResponse<bool>(response, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Delete_Message, AppStrings.Label_Module_Subtask)}"));
        }

        public async Task<LanrinexResponse<List<User>>> GetSubtaskMember(int cardSubCardId)
        {
            WebRequestHelper webRequestHelper = new WebRequestHelper();
            HttpResponseMessage httpResponseMessageMember = await webRequestHelper.SendRequest(System.Net.Http.HttpMethod.Get, $"subtasks/{cardSubCardId}/subtask_member", "");
            return new LanrinexResponse<List<User>>(httpResponseMessageMember, "members", new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Get_Member_Message, AppStrings.Label_Module_Subtask)}"));
        }

        private LanrinexResponse<Subtask> GetSubTask(HttpResponseMessage response)
        {
            return GetSubTask(response, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Get_Message, AppStrings.Label_Module_Subtask)}"));
        }

        private LanrinexResponse<Subtask> GetSubTask(HttpResponseMessage response, MessageInfo customMessageInfo)
        {
            LanrinexResponse<List<Subtask>> lanrinexResponseList = new LanrinexResponse<List<Subtask>>(response, "sub_tasks",customMessageInfo);

            LanrinexResponse<Subtask> lanrinexResponse = new LanrinexResponse<Subtask>
            {
                StatusCode = lanrinexResponseList.StatusCode,
                Value = lanrinexResponseList.IsSuccess && lanrinexResponseList.Value.Count() > 0 ? lanrinexResponseList.Value.First() : null,
                Messages = lanrinexResponseList.Messages
            };

            return lanrinexResponse;
        }
    }
}
