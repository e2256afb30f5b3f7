/*
 * Backs the popup that creates or edits a project: ID 0 means a new project, and any other ID is
 * loaded from the project service. The Name and CustomerId setters validate through data
 * annotations and then recheck SaveCommand, whose CanExecute reads CanBeSubmitted. The customer is
 * picked in a lookup popup that gets this view model as its listener and calls back
 * OnCustomerSelected. The customer can also be cleared back to the placeholder text. Saving passes
 * this view model to the service, then closes the popup and shows a created or updated message, or
 * shows the service errors.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Lanrinex.Mappers;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.ViewModels.Lookups;
using Xamarin.Forms;

namespace Lanrinex.ViewModels
{
    public class ProjectEditViewModel : BaseValidationViewModel, LookupCustomersViewModel.ILookupCustomerListener
    {
        private IProjectService _projectService;
        private readonly INavigationService _navigationService;

        private string _name;
        private string _description;
        private int? _customerId;
        private string _customerName;
        private string _customerTextColor;
        private bool _canDuplicate;
        private bool _canInvoiceProject;
        private bool _canInvoiceClient;

        private AsyncCommand _saveCommand;
        private AsyncCommand _displayCustomersCommand;
        private Command _clearCustomerCommand;

        #region Properties
        /// <summary>
        /// Required with AllowEmptyStrings false rejects null, empty and whitespace-only names.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(AppStrings), ErrorMessageResourceName = "Required_Field_Validation_Message")]
        public string Name
        {
            get => _name;
            set
            {
                // Validation runs before the value is stored, then SaveCommand is rechecked. This
                // needs SaveCommand to exist already, and the constructor creates it before the
                // load that maps values in.
                ValidateProperty(value);
                SetProperty(ref _name, value);
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Null fails Required. Range from 1 to int.MaxValue makes 0 invalid, so
        /// ExecuteClearCustomer, which sets 0, leaves the form unsubmittable.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(AppStrings), ErrorMessageResourceName = "Required_Field_Validation_Message")]
        [Range(minimum: 1, maximum: int.MaxValue, ErrorMessageResourceType = typeof(AppStrings), ErrorMessageResourceName = "Required_Field_Validation_Message")]
        public int? CustomerId
        {
            get => _customerId;
            set { ValidateProperty(value); SetProperty(ref _customerId, value); SaveCommand.RaiseCanExecuteChanged(); }
        }

        public string Description
        {
            get => _description;
            set { SetProperty(ref _description, value); }
        }

        public string CustomerName
        {
            get => _customerName;
            set
            {
                SetProperty(ref _customerName, value);
                // IsCustomerSelected depends on CustomerId, but its change is raised only here. So
                // CustomerName has to be set after CustomerId, as OnCustomerSelected and
                // ExecuteClearCustomer do.
                OnPropertyChanged("IsCustomerSelected");
            }
        }

        public string CustomerTextColor
        {
            get => _customerTextColor;
            set { SetProperty(ref _customerTextColor, value); }
        }

        /// <summary>
        /// This is a lifted comparison, so both a null CustomerId and 0 give false.
        /// </summary>
        public bool IsCustomerSelected => CustomerId > 0;

        public bool CanInvoiceProject
        {
            get => _canInvoiceProject;
            set { SetProperty(ref _canInvoiceProject, value); }
        }

        public bool CanInvoiceClient
        {
            get => _canInvoiceClient;
            set { SetProperty(ref _canInvoiceClient, value); }
        }

        public bool CanDuplicate
        {
            get => _canDuplicate;
            set { SetProperty(ref _canDuplicate, value); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The load is not awaited. Until InitializeProject maps the project, the fields keep their
        /// defaults and CustomerName shows the placeholder text.
        /// </summary>
        public ProjectEditViewModel(int projectId, IProjectService projectService, INavigationService navigationService)
        {
            // Services
            _projectService = projectService;
            _navigationService = navigationService;

            // State
            ID = projectId;

            // Commands
            SaveCommand = new AsyncCommand(ExecuteSaveCommand, CanExecuteSave);
            DisplayCustomersCommand = new AsyncCommand(ExecuteDisplayCustomers, CanExecuteDisplayCustomers);
            ClearCustomerCommand = new Command(ExecuteClearCustomer);

            // Default Values
            CustomerName = AppStrings.DefaultCustomerDDLText;

            // Data Load
            TaskUtilities.FireAndForgetSafeAsync(InitializeProject());
        }

        #endregion

        #region Lifecycle

        private async Task InitializeProject()
        {
            IsBusy = true;

            var projectMapper = new ProjectMapper();
            if (ID == 0)
            {
                // A new project maps an empty Project model, so the form starts from the model's
                // defaults through the same path as an edit.
                projectMapper.MapModelToViewModel(new Models.Project(), this);
            }
            else
            {
                var projectResponse = await _projectService.Get(ID);
                if (projectResponse.IsSuccess)
                {
                    projectMapper.MapModelToViewModel(projectResponse.Value, this);
                }
                else
                {
                    // On a failed load the error is shown, but the popup stays open with the
                    // default values.
                    _navigationService.DisplayMessage(projectResponse.GetErrorMessages());
                }
            }

            IsBusy = false;
        }

        #endregion

        public void OnCustomerSelected(LookupCustomerViewModel selectedLookupCustomerViewModel)
        {
            CustomerId = selectedLookupCustomerViewModel.ID;
            CustomerName = selectedLookupCustomerViewModel.Name;
        }

        protected override void ValidateProperty(object value, [CallerMemberName] string propertyName = null)
        {
            // Every validating setter also raises CanBeSubmitted, so bindings on it refresh along
            // with SaveCommand.
            base.ValidateProperty(value, propertyName);
            OnPropertyChanged("CanBeSubmitted");
        }

        #region Common Commands

        private async Task ExecuteSaveCommand()
        {
            try
            {
                IsBusy = true;
                // Chooses the message shown after saving: ID 0 gives the created message, and any
                // other ID gives the updated one.
                bool isNew = ID == 0;

                var response = await _projectService.Save(this);
                if(response.IsSuccess)
                {
                    // The popup closes only on success. On failure it stays open, so the user can
                    // correct the input and save again.
                    _navigationService.HideTopPopup();
                    _navigationService.DisplayMessage(isNew ? AppStrings.ProjectCreatedSuccessfully : AppStrings.ProjectUpdatedSuccessfully);
                }
                else
                {
                    _navigationService.DisplayMessage(response.GetErrorMessages());
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private bool CanExecuteSave()
        {
            return CanBeSubmitted;
        }

        public AsyncCommand SaveCommand
        {
            get => _saveCommand;
            set { SetProperty(ref _saveCommand, value); }
        }

        #endregion Common Commands

        public AsyncCommand DisplayCustomersCommand
        {
            get => _displayCustomersCommand;
            set { SetProperty(ref _displayCustomersCommand, value); }
        }

        private bool CanExecuteDisplayCustomers()
        {
            // Returns false while IsBusy is true, which ExecuteDisplayCustomers sets for as long
            // as it awaits the popup call.
            return !IsBusy;
        }

        private async Task ExecuteDisplayCustomers()
        {
            try
            {
                IsBusy = true;

                // Passes this view model as the listener, so the lookup can call
                // OnCustomerSelected with the chosen customer.
                await _navigationService.DisplayPopup(TargetPopup.LookupCustomers, this, ID);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public Command ClearCustomerCommand
        {
            get => _clearCustomerCommand;
            set { SetProperty(ref _clearCustomerCommand, value); }
        }

        private void ExecuteClearCustomer()
        {
            // Setting 0 fails the Range check and turns Save off until another customer is chosen.
            // CustomerName is set afterwards, so the IsCustomerSelected change it raises reads the
            // new ID.
            CustomerId = 0;
            CustomerName = AppStrings.DefaultCustomerDDLText;
        }
    }
}
