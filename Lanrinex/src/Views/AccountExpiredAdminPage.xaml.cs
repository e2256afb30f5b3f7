/*
 * Builds a page whose binding context is a new account-expired view model, given the
 * multiple-organizations flag and account, navigation and notification-registration services
 * resolved from the app's Autofac container.
 */
using Autofac;
using Lanrinex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountExpiredAdminPage : ContentPage
    {
        public AccountExpiredAdminPage(bool multipleOrganizations)
        {
            // The container is fetched once and reused for all three service resolutions below.
            var appContainer = App.GetContainer();

            InitializeComponent();
            BindingContext = new AccountExpiredViewModel(multipleOrganizations,
                appContainer.Resolve<Services.Interfaces.IAccountService>(),
                appContainer.Resolve<Services.Interfaces.INavigationService>(),
                appContainer.Resolve<Services.Interfaces.INotificationRegistrationService>());
        }

    }

}
