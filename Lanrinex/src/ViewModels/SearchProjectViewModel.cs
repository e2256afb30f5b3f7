/*
 * Carries one project search result for binding: its name, customer name, display color string and
 * billable flag. Each value is stored through the base class's SetProperty with no checks or
 * derived values.
 */
namespace Lanrinex.ViewModels
{
    public class SearchProjectViewModel : BaseViewModel
	{
		#region Properties

		private string _name;
		public string Name
		{
			get => _name;
            set => SetProperty(ref _name, value);
		}

		private string _customerName;
		public string CustomerName
		{
			get => _customerName;
            set => SetProperty(ref _customerName, value);
		}

		private string _displayColor;
		public string DisplayColor
		{
			get => _displayColor;
			set => SetProperty(ref _displayColor, value);
		}

		private bool _isBillable;
		public bool IsBillable
		{
			get => _isBillable;
            set => SetProperty(ref _isBillable, value);
		}


        #endregion
    }
}
