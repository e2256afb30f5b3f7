/*
 * Holds one row of the project item lookup, with a code and a description.
 * LookupProjectItemsViewModel builds these rows through ProjectItemMapper and passes the chosen
 * row to its listener.
 */
using Lanrinex.Models;

namespace Lanrinex.ViewModels.Lookups
{
    public class LookupProjectItemViewModel : BaseViewModel
    {
        public LookupProjectItemViewModel() { }

        private string _code;
        public string Code
        {
            get
            {
                return _code;
            }

            set
            {
                SetProperty(ref _code, value);
            }
        }

        private string _description;
        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                SetProperty(ref _description, value);
            }
        }
    }
}
