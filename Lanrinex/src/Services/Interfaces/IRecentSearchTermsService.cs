/*
 * Saves a search term and reads back the recent terms, both as LanrinexResponse results with no
 * paging.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Support;

namespace Lanrinex.Services.Interfaces
{
    public interface IRecentSearchTermsService
    {
        Task<LanrinexResponse<List<RecentSearchTerms>>> GetRecentSearch();
        Task<LanrinexResponse<bool>> Save(string searchTerm);
    }
}
