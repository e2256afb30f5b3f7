using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lanrinex.Services
{
    public class TimeEntryService : ITimeEntryService
    {
        public async Task<LanrinexResponse<TimeEntry>> Get(int id)
        {
            WebRequestHelper webRequestHelper = new WebRequestHelper();

            HttpResponseMessage response =
                    await webRequestHelper.SendRequest(HttpMethod.Get, $"time_entries/{id}?includes=projects,project_services,project_boards,project_board_tasks,members");
            
            return GetTimeEntry(response);
        }

        public async Task<LanrinexResponse<List<TimeEntry>>> GetAll(int page)
        {
            WebRequestHelper webRequestHelper = new WebRequestHelper();

            JArray filterRules = new JArray();
            filterRules.Add(JObject.Parse($"{{property: \"member_id\", operator: \"eq\",value:\"{LanrinexHelper.GetCurrentUser().UserCompanyId}\"}}"));

            JArray sortingRules = new JArray();
            sortingRules.Add(JObject.Parse("{property: \"working_date\", direction: \"desc\"}"));
            sortingRules.Add(JObject.Parse("{ property: \"id\", direction: \"desc\"}"));

            JObject propertyRules = new JObject
            {
                { "sorting_rules", sortingRules },
                { "filter_rules" , filterRules }
            };

            HttpResponseMessage response =
                    await webRequestHelper.SendRequest(System.Net.Http.HttpMethod.Post,
                    $"time_entries/filtered?includes=projects,project_services,project_boards,project_board_tasks&limit={20}&page={page}",
                    propertyRules.ToString());

            return new LanrinexResponse<List<TimeEntry>>(response, "time_entries",
                new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_TimeEntry)}"));
        }

        public async Task<LanrinexResponse<List<TimeEntry>>> GetAllByCard(int cardId)
        {
            WebRequestHelper webRequestHelper = new WebRequestHelper();

            JArray filterRules = new JArray();
            filterRules.Add(JObject.Parse($"{{property: \"project_board_task_id\", operator: \"eq\",value:\"{cardId}\"}}"));

            JArray sortingRules = new JArray();
            sortingRules.Add(JObject.Parse("{property: \"working_date\", direction: \"desc\"}"));
            sortingRules.Add(JObject.Parse("{ property: \"id\", direction: \"desc\"}"));

            JObject propertyRules = new JObject
            {
                { "sorting_rules", sortingRules },
                { "filter_rules" , filterRules }
            };

            HttpResponseMessage response =
                    await webRequestHelper.SendRequest(System.Net.Http.HttpMethod.Post,
                    "time_entries/filtered?includes=members",
                    propertyRules.ToString());

            return new LanrinexResponse<List<TimeEntry>>(response, "time_entries",
                new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_TimeEntry)}"));
        }

        public async Task<LanrinexResponse<List<TimeEntry>>> GetAllByProject(int projectId, int page)
        {
            WebRequestHelper webRequestHelper = new WebRequestHelper();

            JArray filterRules = new JArray();
            filterRules.Add(JObject.Parse($"{{property: \"project_id\", operator: \"eq\",value:\"{projectId}\"}}"));

            JArray sortingRules = new JArray();
            sortingRules.Add(JObject.Parse("{property: \"working_date\", direction: \"desc\"}"));
            sortingRules.Add(JObject.Parse("{ property: \"id\", direction: \"desc\"}"));

            JObject propertyRules = new JObject
            {
                { "sorting_rules", sortingRules },
                { "filter_rules" , filterRules }
            };

            HttpResponseMessage response =
                    await webRequestHelper.SendRequest(System.Net.Http.HttpMethod.Post,
                    $"time_entries/filtered?includes=members&limit={20}&page={page}",
                    propertyRules.ToString());

            return new LanrinexResponse<List<TimeEntry>>(response, "time_entries",
                new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_TimeEntry)}"));
        }

        public async Task<LanrinexResponse<List<TimeEntry>>> GetLastFromTimer()
        {
            WebRequestHelper webRequestHelper = new WebRequestHelper();
            HttpResponseMessage response =
                    await webRequestHelper.SendRequest(System.Net.Http.HttpMethod.Get,
                    "time_entries/get_fivedays_working_hours_from_timer?include=projects,project_services,project_boards,project_board_tasks");

            return new LanrinexResponse<List<TimeEntry>>(response, "time_entries",
                new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_TimeEntry)}"));
        }

        public async Task<LanrinexResponse<bool>> Save(TimeEntryEditViewModel timeEntryEditViewModel)
        {
            TimeEntryMapper timeEntryMapper = new TimeEntryMapper();

            JArray timeEntries = new JArray(JObject.Parse(JsonConvert.SerializeObject(timeEntryMapper.MapEditViewModelToModel(timeEntryEditViewModel))));
        
                JObject credentials = new JObject
                {
                    { "time_entries", timeEntries }
                };

            WebRequestHelper webRequestHelper = new WebRequestHelper();
            var method = timeEntryEditViewModel.ID != 0 ? HttpMethod.Put : HttpMethod.Post;
            var path = timeEntryEditViewModel.ID != 0 ? $"time_entries/{timeEntryEditViewModel.ID}" : "time_entries";

            HttpResponseMessage response =
                    await webRequestHelper.SendRequest(method, path, credentials.ToString());

            return new LanrinexResponse<bool>(response, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Save_Message, AppStrings.Label_Module_TimeEntry)}"));
        }

        public async Task<LanrinexResponse<bool>> Save(CardEditTimeEntryViewModel cardEditTimeEntryViewModel)
        {
            TimeEntryMapper timeEntryMapper = new TimeEntryMapper();

            JArray timeEntries = new JArray(JObject.Parse(JsonConvert.SerializeObject(timeEntryMapper.MapEditViewModelToModel(cardEditTimeEntryViewModel))));

            JObject credentials = new JObject
                {
                    { "time_entries", timeEntries }
                };

            WebRequestHelper webRequestHelper = new WebRequestHelper();
            var method = cardEditTimeEntryViewModel.ID != 0 ? HttpMethod.Put : HttpMethod.Post;
            var path = cardEditTimeEntryViewModel.ID != 0 ? $"time_entries/{cardEditTimeEntryViewModel.ID}" : "time_entries";

            HttpResponseMessage response =
                    await webRequestHelper.SendRequest(method, path, credentials.ToString());

            return new LanrinexResponse<bool>(response, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Save_Message, AppStrings.Label_Module_TimeEntry)}"));
        }

        public async Task<LanrinexResponse<List<Timer>>> StartTimer(int timeEntryId)
        {
            if (timeEntryId == 0)
            {
                return new LanrinexResponse<List<Timer>>(new MessageInfo(MessageType.Error, $"{string.Format(AppStrings.Snackbar_Cannot_Start_Message, AppStrings.Label_Module_Timer)}"));
            }
            JArray timeEntry = new JArray(JObject.Parse("{time_entry_id:\"" + timeEntryId + "\", client_date: \"" + DateTime.Now.ToString("s") + "\"}"));

            JObject credentials = new JObject
                {
                    { "create_timer", timeEntry }
                };

            WebRequestHelper webRequestHelper = new WebRequestHelper();

            HttpResponseMessage response =
                    await webRequestHelper.SendRequest(HttpMethod.Post, $"timers/create_timer_from_time_entry", credentials.ToString());

            return new LanrinexResponse<List<Timer>>(response, "timers", new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Start_Message, AppStrings.Label_Module_Timer)}"));
        }

        public async Task<LanrinexResponse<bool>> Delete(int timeEntryId)
        {
            if (timeEntryId == 0)
            {
                return new LanrinexResponse<bool>(new MessageInfo(MessageType.Error, $"{string.Format(AppStrings.Snackbar_Cannot_Delete_Message,AppStrings.Label_Module_TimeEntry)}"));
            }

            WebRequestHelper webRequestHelper = new WebRequestHelper();
            HttpResponseMessage response = await webRequestHelper.SendRequest(System.Net.Http.HttpMethod.Delete, $"time_entries/{timeEntryId}");

            return new LanrinexResponse<bool>(response, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Delete_Message, AppStrings.Label_Module_TimeEntry)}"));
        }

        private LanrinexResponse<TimeEntry> GetTimeEntry(HttpResponseMessage response)
        {
            return GetTimeEntry(response, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Get_Message, AppStrings.Label_Module_TimeEntry)}"));
        }

        private LanrinexResponse<TimeEntry> GetTimeEntry(HttpResponseMessage response, MessageInfo customMessageInfo)
        {
            LanrinexResponse<List<TimeEntry>> lanrinexResponseList = new LanrinexResponse<List<TimeEntry>>(response, "time_entries", customMessageInfo);

            LanrinexResponse<TimeEntry> lanrinexResponse = new LanrinexResponse<TimeEntry>
            {
                StatusCode = lanrinexResponseList.StatusCode,
                Value = lanrinexResponseList.IsSuccess && lanrinexResponseList.Value.Count() > 0 ? lanrinexResponseList.Value.First() : null,
                Messages = lanrinexResponseList.Messages
            };

            return lanrinexResponse;
        }
    }
}
