/*
 * Maps a Customer model to LookupCustomerViewModel, copying only ID and Name, either into a new
 * instance or into one the caller supplies.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Lookups;

namespace Lanrinex.Mappers
{
    internal class CustomerMapper : Interfaces.ICustomerMapper
    {
        public LookupCustomerViewModel MapModelToViewModel(Customer customer)
        {
            LookupCustomerViewModel customerViewModel = new LookupCustomerViewModel();
            MapModelToViewModel(customer, customerViewModel);
            return customerViewModel;
        }

        /// <summary>
        /// Fills an existing lookup in place, leaving its other properties unchanged.
        /// </summary>
        public void MapModelToViewModel(Customer customer, LookupCustomerViewModel customerViewModel)
        {
            customerViewModel.ID = customer.ID;
            customerViewModel.Name = customer.Name;
        }
    }
}
