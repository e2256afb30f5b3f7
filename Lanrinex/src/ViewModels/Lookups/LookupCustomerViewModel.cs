/*
 * Holds the name of one customer for a row of the customer lookup, and notifies bindings when it
 * changes.
 */
namespace Lanrinex.ViewModels.Lookups
{
    public class LookupCustomerViewModel : BaseViewModel
    {
        #region Properties
        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
        #endregion

        public LookupCustomerViewModel()
        {
        }
    }
}
