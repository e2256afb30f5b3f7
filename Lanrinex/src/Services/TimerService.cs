/*
 * Talks to the timer endpoints of the web API: it lists timers with their linked projects,
 * services, boards and tasks, and it starts, stops and deletes timers. Each call builds a new
 * WebRequestHelper and sends one request. It wraps the raw reply in a LanrinexResponse together
 * with a formatted snackbar error message. The two view-model Start overloads only map their input
 * to a Timer model and pass it to the model overload, so every start request has the same body.
 */
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lanrinex.Services
{
    public class TimerService : ITimerService
    {
        public async Task<LanrinexResponse<List<Models.Timer>>> GetTimers()
        {
            var webHelper = new WebRequestHelper();
            // The includes query asks for the linked project records in the same request, and
            // "timers" is passed to LanrinexResponse along with the reply.
            return new LanrinexResponse<List<Models.Timer>>(await webHelper.SendRequest(HttpMethod.Get, "timers?includes=projects,project_services,project_boards,project_board_tasks"), "timers",
                new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Timer) ?? ""));
        }

        public async Task<LanrinexResponse<List<Models.Timer>>> Start(TimerViewModel timerViewModel)
        {
            var timerMapper = new TimerMapper();
            return await Start(timerMapper.MapViewModelToModel(timerViewModel));
        }

        public async Task<LanrinexResponse<List<Models.Timer>>> Start(TimerEditViewModel timerEditViewModel)
        {
            var timerMapper = new TimerMapper();
            return await Start(timerMapper.MapEditViewModelToModel(timerEditViewModel));
        }



        public async Task<LanrinexResponse<List<Models.Timer>>> Start(Models.Timer timer)
        {
            // The timer is serialized with Json.NET's default settings and placed in a one-element
            // array, so the body has the form {"timer":[{...}]}; the reply is read as a list of
            // timers.
            var timerJArray = new JArray(JObject.Parse(JsonConvert.SerializeObject(timer)));

            var jsonData = new JObject()
            {
                ["timer"] = timerJArray,
            };

            var webHelper = new WebRequestHelper();
            return new LanrinexResponse<List<Models.Timer>>(await webHelper.SendRequest(HttpMethod.Post, "timers", jsonData.ToString()), "timers",
                new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Start_Message, AppStrings.Label_Module_Timer) ?? ""));
        }

        public async Task<LanrinexResponse<bool>> Stop(int timerId)
        {
            // Stopping is done by asking the API to create a time entry from the timer, not
            // through the timers endpoint; for timerId 42 the body is
            // {"create_time_entry_from_timer":[{"timer_id":42}]}. Json.NET's parser accepts the
            // unquoted key in this text.
            var jsonData = new JObject()
            {
                ["create_time_entry_from_timer"] = new JArray(JObject.Parse("{timer_id:" + timerId.ToString() + "}"))
            };

            var webHelper = new WebRequestHelper();
            return new LanrinexResponse<bool>(await webHelper.SendRequest(HttpMethod.Post, "time_entries", jsonData.ToString()),
                new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Stop_Message, AppStrings.Label_Module_Timer) ?? ""));
        }

        public async Task<LanrinexResponse<bool>> Delete(int timerId)
        {
            // A zero id sends no request and returns a default-constructed response.
            if (timerId == 0)
            {
                return new LanrinexResponse<bool>();
            }

            var webHelper = new WebRequestHelper();
            return new LanrinexResponse<bool>(await webHelper.SendRequest(HttpMethod.Delete, $"timers/{timerId}"),
                new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Delete_Message, AppStrings.Label_Module_Timer) ?? ""));
        }
    }
}
