using System.Collections.Generic;
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Support;

namespace Lanrinex.Services.Interfaces
{
    /// <summary>
    /// Customers are fetched one page at a time, narrowed by a filter text.
    /// </summary>
    public interface ICustomerService
    {
        /// <summary>
        /// Gets a list of customers (per page) that was found using the filter text
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="filterText">The filter text.</param>
        /// <returns>The list of customers per page and/or filter text</returns>
        Task<LanrinexResponse<List<Customer>>> GetCustomers(int page, string filterText);
    }
}
