/*
 * Lists, reads, saves and deletes projects and manages project members through the web API. Each
 * method builds its request with its own WebRequestHelper, using JSON filter and sorting rules for
 * the list queries, and wraps the HTTP reply in a LanrinexResponse with a project-specific error
 * message. Get and GetProjectWithBoardDetails pass the reply through GetProject, which reads the
 * "projects" list and keeps its first entry. Save chooses between create and update from the view
 * model's ID.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Lookups;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lanrinex.Services
{
    /// <summary>
    /// Project service
    /// </summary>
    public class ProjectService : IProjectService
    {
        /// <summary>
        /// Gets list of project from member
        /// </summary>
        /// <param name="memberId">Id of the member</param>
        /// <param name="page">Current page</param>
        /// <param name="projectFilter">Search term for filter (optional)</param>
        /// <returns>Lanrinex Response of project</returns>
        public async Task<LanrinexResponse<List<Project>>> GetProjectsByMember(int memberId, int page, string projectFilter)
        {
            var webHelper = new WebRequestHelper();
            // Results are sorted by project name in ascending order.
            JArray sortingPayload = new JArray(JObject.Parse("{property: \"name\", direction: \"asc\"}"));
            JArray andRulesPayload = new JArray();
            // This rule keeps only projects whose status is below 4.
            andRulesPayload.Add(JObject.Parse("{property: \"status\",operator: \"lt\",value: \"4\"}"));
            JArray orRulesPayload = new JArray();
            // Without a search term the OR rules stay an empty array, and the key is still sent.
            if (!string.IsNullOrEmpty(projectFilter))
            {
                // The term is set through JObject rather than spliced into JSON text, so quotes or
                // braces typed by the user stay inside the string value. It is matched with the ct
                // operator against both the project name and the customer name.
                orRulesPayload.Add(new JObject { ["property"] = "name", ["operator"] = "ct", ["value"] = projectFilter });
                orRulesPayload.Add(new JObject { ["entity"] = "Customer", ["property"] = "name", ["operator"] = "ct", ["value"] = projectFilter });
            }

            JObject payload = new JObject();
            payload.Add("sorting_rules", sortingPayload);
            payload.Add("filter_rules", andRulesPayload);
            payload.Add("filter_rules_or", orRulesPayload);

            // Pages hold 20 projects; e.g. memberId 9 with page 1 posts to
            // projects/GetProjectsByMember/9?limit=20&page=1.
            var response = await webHelper.SendRequest(HttpMethod.Post, $"projects/GetProjectsByMember/{memberId}?{"limit="}{20}{"&page="}{page}", payload.ToString());
                        
            // When a search term was given, the failure text switches to the filtered-list
            // message.
            return new LanrinexResponse<List<Project>>(response, "projects", new MessageInfo(MessageType.CustomError, $"{string.Format(string.IsNullOrEmpty(projectFilter) ? AppStrings.Snackbar_Cannot_GetList_Message : AppStrings.Snackbar_Cannot_GetFilteredList_Message, AppStrings.Label_Module_Project)}"));
        }

        /// <summary>
        /// Get Project With Board Details
        /// </summary>
        /// <param name="id">Id of the project</param>
        /// <param name="projectBoardId">Id of the project board</param>
        /// <returns>Project Lanrinex Response</returns>
        public async Task<LanrinexResponse<Project>> GetProjectWithBoardDetails(int id, int projectBoardId)
        {  
            var webHelper = new WebRequestHelper();
            JArray andRulesPayload = new JArray();
            // Besides the status limit, the rules match the project id and a board id, and
            // include=boards is added to the URL; GetProject keeps the first project returned.
            andRulesPayload.Add(JObject.Parse("{property: \"status\",operator: \"lt\",value: \"4\"}"));
            andRulesPayload.Add(JObject.Parse("{property: \"id\", operator: \"eq\",value:\"" + id.ToString() + "\"}"));
            andRulesPayload.Add(JObject.Parse("{property: \"boards.id\", operator: \"eq\",value:\"" + projectBoardId.ToString() + "\"}"));
            JObject payload = new JObject();
            payload.Add("filter_rules", andRulesPayload);
            var response = await webHelper.SendRequest(HttpMethod.Post, $"projects/filtered?include=boards", payload.ToString());
                        
            return GetProject(response);
        }


        /// <summary>
        /// Get Project
        /// </summary>
        /// <param name="id">Id of the project</param>
        /// <returns>Project Lanrinex Response</returns>
        public async Task<LanrinexResponse<Project>> Get(int id)
        {
            var projectResponse = new LanrinexResponse<Project>();

            // An id of 0 returns an empty response without sending a request.
            if (id == default(int))
                return projectResponse;

            var webHelper = new WebRequestHelper();
            // include=boards is requested here as well, so Get and GetProjectWithBoardDetails
            // share the same reply handling.
            var response = await webHelper.SendRequest(HttpMethod.Get, $"projects/{id}?include=boards");

            return GetProject(response);
        }

        /// <summary>
        /// Delete Project
        /// </summary>
        /// <param name="id">Id of the project</param>
        /// <returns>Delete Lanrinex Response</returns>
        public async Task<LanrinexResponse<bool>> Delete(int id)
        {
            // Unlike Get, this check also rejects negative ids without sending a request.
            if (id <= default(int))
                return new LanrinexResponse<bool>();

            var webHelper = new WebRequestHelper();
            var response = await webHelper.SendRequest(HttpMethod.Delete, $"projects/{id}");

            return new LanrinexResponse<bool>(response, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Delete_Message, AppStrings.Label_Module_Project)}"));
        }

        /// <summary>
        /// It serializes the json response onto our project model 
        /// </summary>
        /// <param name="response">Http response</param>
        /// <returns>The project wrapped in a Lanrinex Response</returns>
        private LanrinexResponse<Project> GetProject(HttpResponseMessage response)
        {
            return GetProject(response, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Get_Message, AppStrings.Label_Module_Project)}"));
        }

        /// <summary>
        /// It serializes the json response onto our project model 
        /// </summary>
        /// <param name="response">Http response</param>
        /// <param name="customMessageInfo">Custom message information</param>
        /// <returns>The project wrapped in a Lanrinex Response</returns>
        private LanrinexResponse<Project> GetProject(HttpResponseMessage response, MessageInfo customMessageInfo)
        {
            // The reply is read as a list under the "projects" key, and StatusCode and Messages
            // come from that read.
            var projectResponse = new LanrinexResponse<List<Project>>(response, "projects", customMessageInfo);

            // Value is the first project only on success with a non-empty list; otherwise it is
            // null, while status and messages are still copied.
            return new LanrinexResponse<Project>
            {
                StatusCode = projectResponse.StatusCode,
                Value = projectResponse.IsSuccess && projectResponse.Value.Count() > 0 ? projectResponse.Value.First() : default(Project),
                Messages = projectResponse.Messages
            };
        }

        /// <summary>
        /// Save Project
        /// </summary>
        /// <param name="projectEditViewModel">project model to save</param>
        /// <returns>Lanrinex Response</returns>
        public async Task<LanrinexResponse<bool>> Save(ProjectEditViewModel projectEditViewModel)
        {
            var projectMapper = new ProjectMapper();
            // The view model is mapped to the Project model, serialized and parsed back, so it
            // becomes the only element of the "projects" array.
            JArray projectRulesPayload = new JArray(JObject.Parse(JsonConvert.SerializeObject(projectMapper.MapViewModelToModel(projectEditViewModel))));
            JObject payload = new JObject();
            payload.Add("projects", projectRulesPayload);
            
            var webHelper = new WebRequestHelper();
            // An ID of 0 means a new project and is sent with POST to projects; any other ID, e.g.
            // 12, is sent with PUT to projects/12.
            var requestType = projectEditViewModel.ID != default(int) ? HttpMethod.Put : HttpMethod.Post;
            var url = projectEditViewModel.ID != default(int) ? $"projects/{projectEditViewModel.ID}" : "projects";
            var response = await webHelper.SendRequest(requestType, url, payload.ToString());

            return new LanrinexResponse<bool>(response, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Save_Message, AppStrings.Label_Module_Project)}"));
        }

        /// <summary>
        /// Gets the list of assignable members for a project
        /// </summary>
        /// <param name="projectId">The project identificator</param>
        /// <returns></returns>
        public async Task<LanrinexResponse<List<Models.User>>> GetProjectAssignableMembers(int projectId)
        {
            var webHelper = new WebRequestHelper();
            // An empty string is passed as the body of this GET.
            var response = await webHelper.SendRequest(HttpMethod.Get, $"projects/{projectId}/assignable_members", "");
            // Members are read from the "members" key and returned as User models.
            return new LanrinexResponse<List<Models.User>>(response, "members", new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Project)}"));
        }

        /// <summary>
        /// Add or remove a member from a project
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="projectAssignMember"></param>
        /// <returns></returns>
        public async Task<LanrinexResponse<bool>> ManageAssignedMembers(int projectId, LookupProjectAssignMemberViewModel projectAssignMember)
        {
            JObject payloadObject = new JObject();
            // The project id is sent both in the payload and in the URL.
            payloadObject.Add("id", projectId);
            payloadObject.Add("member_id", projectAssignMember.ID);
            // Adding and removing a member use the same request; only the IsAssigned value, sent
            // as assign, differs.
            payloadObject.Add("assign", projectAssignMember.IsAssigned);

            var payload = LanrinexHelper.GetActionPayload("project_actions", "project_action_manage_member", "projects", payloadObject);
            var webHelper = new WebRequestHelper();
            var response = await webHelper.SendRequest(HttpMethod.Put, $"projects/{projectId}/project_members", payload);

            return new LanrinexResponse<bool>(response, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Save_Message, AppStrings.Label_Module_Project)}"));
        }

        /// <summary>
        /// Gets list of project from member by name
        /// </summary>
        /// <param name="searchTerm">Search term for filter (optional)</param>
        /// <param name="memberId">Id of the member</param>
        /// <returns>Lanrinex Response of project</returns>
        public async Task<LanrinexResponse<List<Project>>> GetProjectsMemberByName(string searchTerm, int memberId)
        {
            
            var webHelper = new WebRequestHelper();
            JArray sortingPayload = new JArray(JObject.Parse("{property: \"name\", direction: \"asc\"}"));
            
            var andRulesPayload = new JArray();
            // A null term is sent as an empty string, so the rule always carries a string value.
            andRulesPayload.Add(new JObject { ["property"] = "name", ["operator"] = "ct", ["value"] = searchTerm ?? "" });

            JObject payload = new JObject();
            payload.Add("sorting_rules", sortingPayload);
            payload.Add("filter_rules", andRulesPayload);

            // No paging parameters are sent, and unlike GetProjectsByMember there is no status
            // rule, only the name rule.
            var response = await webHelper.SendRequest(HttpMethod.Post, $"projects/GetProjectsByMember/{memberId}", payload.ToString());
            // As in GetProjectsByMember, the failure text depends on whether a term was given.
            return new LanrinexResponse<List<Project>>(response, "projects", new MessageInfo(MessageType.CustomError, $"{string.Format(string.IsNullOrEmpty(searchTerm) ? AppStrings.Snackbar_Cannot_GetList_Message : AppStrings.Snackbar_Cannot_GetFilteredList_Message, AppStrings.Label_Module_Project)}"));
        }
    }
}
