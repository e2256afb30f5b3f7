/*
 * Fetches one page of a project's service items, sorted by item code, from the web API.
 */
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lanrinex.Services
{
    public class ProjectItemService : IProjectItemService
    {
        public async Task<LanrinexResponse<List<ProjectItem>>> GetProjectItems(int projectId, int page)
        {
            var webHelper = new WebRequestHelper();
            JArray sortingPayload = new JArray(JObject.Parse("{property: \"Item.code\", direction: \"asc\"}"));
            // Only items whose status equals 0 are requested.
            JArray rulesPayload = new JArray(JObject.Parse("{property: \"status\",operator: \"eq\",value: \"0\"}"));

            JObject payload = new JObject();
            payload.Add("sorting_rules", sortingPayload);
            payload.Add("filter_rules", rulesPayload);

            // Pages hold 20 items; e.g. projectId 7 with page 2 posts to
            // projects/7/project_services/filtered?limit=20&page=2.
            var response = await webHelper.SendRequest(HttpMethod.Post, $"projects/{projectId}/project_services/filtered?{"limit="}{20}{"&page="}{page}", payload.ToString());
            // Items are read from the "project_services" key, whose name differs from the
            // ProjectItem type name.
            return new LanrinexResponse<List<ProjectItem>>(response, "project_services", new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Project_Service)}"));
        }
    }
}
