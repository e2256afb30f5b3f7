using System.Collections.Generic;
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Support;

namespace Lanrinex.Services.Interfaces
{
    /// <summary>
    /// Company lookups return LanrinexResponse results, and both methods yield lists.
    /// </summary>
    public interface ICompanyService
    {
        /// <summary>
        /// Gets a list of companies per page
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns>The list of companies per page</returns>
        Task<LanrinexResponse<List<Company>>> GetCompanies(int page);

        /// <summary>
        /// Gets a company.
        /// </summary>
        /// <param name="companyId">The company identifier.</param>
        /// <returns>The company</returns>
        Task<LanrinexResponse<List<Company>>> GetCompany(int companyId);
    }
}
