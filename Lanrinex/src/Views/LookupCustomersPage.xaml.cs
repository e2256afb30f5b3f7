/*
 * Shows a customer lookup popup: it resolves the customer and navigation services from the app's
 * Autofac container and passes them, with the given listener and project id, to a new view model.
 */
using Autofac;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels.Lookups;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{     
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LookupCustomersPage : PopupPage
    {
        public LookupCustomersPage(LookupCustomersViewModel.ILookupCustomerListener sender, int projectId)
		{
			var container = App.GetContainer();
			InitializeComponent();
            var customerService = container.Resolve<ICustomerService>();
            var navigationService = container.Resolve<INavigationService>();
            // The compiled XAML bindings resolve against this view model once it is set.
            BindingContext = new LookupCustomersViewModel(sender, customerService, navigationService, projectId);
		}
    }
}
