/*
 * Fetches organizations from the backend, either one page of them or one by ID. Each call creates
 * a fresh WebRequestHelper, sends a GET, and wraps the HTTP response in a LanrinexResponse of
 * List<Company>, together with a fallback error message for the company module.
 */
using System;
using System.Threading.Tasks;

using System.Collections.Generic;
using System.Net.Http;

using Lanrinex.Models;
using Newtonsoft.Json.Linq;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;

namespace Lanrinex.Services
{
    public class CompanyService : ICompanyService
    {
        public async Task<LanrinexResponse<List<Company>>> GetCompanies(int page)
        {
            var webRequestHelper = new WebRequestHelper();

            // The page size is fixed at 20 through the interpolated constant, and page is passed
            // through unchecked, so the caller decides the numbering.
            var response = await webRequestHelper.SendRequest(HttpMethod.Get, $"organizations/?limit={20}&page={page}");

            return new LanrinexResponse<List<Company>>(response, "organizations", new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Company)));
        }

        public async Task<LanrinexResponse<List<Company>>> GetCompany(int companyId)
        {
            var webRequestHelper = new WebRequestHelper();

            var response = await webRequestHelper.SendRequest(HttpMethod.Get, $"organizations/{companyId}");

            // Even a single company is returned as a List<Company>, built with the same
            // "organizations" key, so callers must take the element out themselves. Only the error
            // text differs from GetCompanies.
            return new LanrinexResponse<List<Company>>(response, "organizations", new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Get_Message, AppStrings.Label_Module_Company)));
        }
    }
}
