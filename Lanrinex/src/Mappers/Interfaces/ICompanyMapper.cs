using Lanrinex.Models;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Lookups;

namespace Lanrinex.Mappers.Interfaces
{
    /// <summary>
    /// Maps companies in both directions for company selection, and maps users to the member
    /// assignment lookup.
    /// </summary>
    internal interface ICompanyMapper
    {
        // Mapping for the CompaniesPage during the login
        CompanyViewModel MapModelToViewModel(Company company);

        Company MapViewModelToModel(CompanyViewModel companyViewModel);

        // Mapping for the AssignedMemberPage 
        LookupProjectAssignMemberViewModel MapUserModelToLookupProjectAssignMember(User user);
    }
}
