/*
 * Assembly-internal mapping of Customer models to customer lookup view models, either new or
 * filled in place.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels.Lookups;

namespace Lanrinex.Mappers.Interfaces
{
    internal interface ICustomerMapper
    {
        LookupCustomerViewModel MapModelToViewModel(Customer customer);

        void MapModelToViewModel(Customer customer, LookupCustomerViewModel customerViewModel);
    }
}
