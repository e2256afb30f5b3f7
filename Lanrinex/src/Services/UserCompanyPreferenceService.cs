/*
 * Reads and writes one user's company preference record through the users/{id}/preferences
 * endpoint. Reading asks for a list and keeps only its first entry, copying the status code and
 * messages into a single-value response. Saving maps a view model to the model, serializes it and
 * posts it. Each method builds its own WebRequestHelper and attaches a formatted snackbar error
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Lanrinex.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lanrinex.Mappers;
using Lanrinex.Support;
using Lanrinex.ViewModels;
using Lanrinex.Services.Interfaces;
using Lanrinex.Resources;

namespace Lanrinex.Services
{
    public class UserCompanyPreferenceService : IUserCompanyPreferenceService
    {
        public async Task<LanrinexResponse<UserCompanyPreference>> GetByUserCompany(int id)
        {
            var lanrinexResponse = new LanrinexResponse<UserCompanyPreference>();
            // A zero id skips the request and returns the empty response with no value set.
            if (id != default(int))
            {
                var webHelper = new WebRequestHelper();
                var userCompanyPreferenceResponse = new LanrinexResponse<List<UserCompanyPreference>>(await webHelper.SendRequest(HttpMethod.Get, $"users/{id}/preferences/"), "user_company_preference",
                    new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Get_Message, AppStrings.Label_Module_UserCompany_Preference) ?? ""));

                lanrinexResponse.StatusCode = userCompanyPreferenceResponse.StatusCode;
                // The reply is parsed as a list; FirstOrDefault takes its first preference, or the
                // type's default when the list is empty.
                lanrinexResponse.Value = userCompanyPreferenceResponse.Value.FirstOrDefault();
                lanrinexResponse.Messages = userCompanyPreferenceResponse.Messages;
                return lanrinexResponse;
            }
            return lanrinexResponse;
        }
        public async Task<LanrinexResponse<bool>> Save(UserCompanyPreferenceViewModel userCompanyPreferenceViewModel)
        {
            var userCompanyPreferenceMapper = new UserCompanyPreferenceMapper();
            var userCompanyPreferenceJObject = JObject.Parse(JsonConvert.SerializeObject(userCompanyPreferenceMapper.MapViewModelToModel(userCompanyPreferenceViewModel)));

            // Unlike the timer start request, the preference is sent as a single object rather
            // than an array: {"user_company_preference":{...}}.
            var jsonData = new JObject()
            {
                ["user_company_preference"] = userCompanyPreferenceJObject
            };

            var webHelper = new WebRequestHelper();
            // The user id in the URL comes from the view model's ID, not from the mapped model.
            return new LanrinexResponse<bool>(await webHelper.SendRequest(HttpMethod.Post, $"users/{userCompanyPreferenceViewModel.ID}/preferences", jsonData.ToString()),
                new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Save_Message, AppStrings.Label_Module_UserCompany_Preference) ?? ""));
        }
    }
}
