/*
 * Requests one page of customers by POSTing a JSON body of sort and filter rules to the filtered
 * customers endpoint. The response is wrapped as a list of Customer with a fallback list-error
 * message for the customers module.
 */
using System;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using System.Collections.Generic;
using System.Net.Http;


namespace Lanrinex.Services
{
    public class CustomerService : ICustomerService
    {
        public async Task<LanrinexResponse<List<Customer>>> GetCustomers(int page, string customerFilter)
        {
            var webRequestHelper = new WebRequestHelper();
            // Results are always sorted by name in ascending order.
            var sorting = new JArray { JObject.Parse("{property: \"name\", direction: \"asc\"}") };
            
            // The status equals 0 rule is always sent, so every request is narrowed by status, and
            // any name rule is added on top of it.
            JArray filter = new JArray
            {
                JObject.Parse("{property: \"status\",operator: \"eq\",value:0}"),
            };

            // Null or empty filter text sends only the status rule. Otherwise a name rule with
            // operator "ct" is appended, so "acme" produces two rules.
            if (!string.IsNullOrEmpty(customerFilter))
            {
                filter.Add(new JObject { { "property", "name" }, { "operator", "ct" }, { "value", customerFilter } });
            }
            JObject json = new JObject()
            {
                { "sorting_rules", sorting },
                { "filter_rules", filter }
            };

            // As with companies, the page size is fixed at 20.
            var response = await webRequestHelper.SendRequest(HttpMethod.Post, $"customers/filtered?limit={20}&page={page}", json.ToString());

            return new LanrinexResponse<List<Customer>>(response, "customers", new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Customers)));
        }
    }
}
