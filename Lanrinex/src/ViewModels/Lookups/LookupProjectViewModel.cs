/*
 * Holds one row of the project lookup: the project name, customer name, display color and billable
 * flag. LookupProjectsViewModel builds these rows through ProjectMapper and passes the chosen row
 * to its listener.
 */
namespace Lanrinex.ViewModels.Lookups
{
    public class LookupProjectViewModel : BaseViewModel
    {
        public LookupProjectViewModel() { }

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                SetProperty(ref _name, value);
            }
        }

        private string _customerName;
        public string CustomerName
        {
            get
            {
                return _customerName;
            }

            set
            {
                SetProperty(ref _customerName, value);
            }
        }

        /// <summary>
        /// Kept as a string; nothing here parses or checks its format.
        /// </summary>
        private string _displayColor;
        public string DisplayColor
        {
            get
            {
                return _displayColor;
            }

            set
            {
                SetProperty(ref _displayColor, value);
            }
        }

        private bool _isBillable;
        public bool IsBillable
        {
            get { return _isBillable;  }

            set { SetProperty(ref _isBillable, value); }
        }
    }
}
