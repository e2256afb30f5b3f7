/*
 * Fetches and records the current user's recent search terms over HTTP. Both methods build a JSON
 * body tied to the current user's UserCompanyId and send it with a new WebRequestHelper. Each
 * wraps the HttpResponseMessage in a LanrinexResponse with a formatted error message.
 * GetRecentSearch posts filter and sorting rules to the filtered endpoint, and Save posts one new
 * term.
 */
using Newtonsoft.Json.Linq;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.ViewModels.Lookups;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lanrinex.Services
{
    public class RecentSearchTermsService : IRecentSearchTermsService
    {
        public async Task<LanrinexResponse<List<RecentSearchTerms>>> GetRecentSearch()
        {
            JArray sortingRules = new JArray();
            // Newest first: results are sorted by search_date descending. Json.NET's JObject.Parse
            // accepts the unquoted property names used here.
            sortingRules.Add(JObject.Parse("{property: \"search_date\", direction: \"desc\"}"));
            JArray filterRules = new JArray();
            // Keeps only the rows whose member_id equals the current user's UserCompanyId. The
            // doubled brace at the end of the interpolated string emits a single "}" that closes
            // the JSON object.
            filterRules.Add(JObject.Parse("{property: \"member_id\"," + "operator: \"eq\"," +
                           $"value:\"{LanrinexHelper.GetCurrentUser().UserCompanyId}\"}}"));
            JObject propertyRules = new JObject
            {
                { "filter_rules" , filterRules },
                { "sorting_rules" , sortingRules }
            };
            WebRequestHelper webRequestHelper = new WebRequestHelper();

            // Asks for page 1 only, so at most 15 terms come back.
            HttpResponseMessage response =
                    await webRequestHelper.SendRequest(System.Net.Http.HttpMethod.Post,
                    $"recent_search_terms/filtered?limit={15}&page=1",
                    propertyRules.ToString());

            // The list is read from the response's "recent_search_terms" key.
            return new LanrinexResponse<List<RecentSearchTerms>>(response, "recent_search_terms",
                new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Recent_Search_Terms)}"));
        }

        public async Task<LanrinexResponse<bool>> Save(string searchTerm)
        {
            JObject recent_search_terms = new JObject
            {
                { "search_term", searchTerm } ,
                { "member_id", LanrinexHelper.GetCurrentUser().UserCompanyId }
            };

            // The sent body is {"recent_search_terms": {"search_term": ..., "member_id": ...}}.
            JObject values = new JObject
            {
                { "recent_search_terms", recent_search_terms }
            };

            WebRequestHelper webRequestHelper = new WebRequestHelper();
            HttpResponseMessage response =
                    await webRequestHelper.SendRequest(System.Net.Http.HttpMethod.Post,
                    $"recent_search_terms",
                    values.ToString());

            return new LanrinexResponse<bool>(response, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Save_Message, AppStrings.Label_Module_Recent_Search_Terms)}"));
        }
    }
}
