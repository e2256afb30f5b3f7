/*
 * Resolves account, navigation and notification-registration services from the app's Autofac
 * container and hands them, with the caller's flag, to a new AccountExpiredViewModel that becomes
 * the page's binding context.
 */
using Autofac;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountExpiredMemberPage : ContentPage
    {
        public AccountExpiredMemberPage(bool multipleOrganizations)
        {
            var container = App.GetContainer();
            InitializeComponent();
            // The page keeps no state of its own; multipleOrganizations only reaches the view
            // model.
            BindingContext = new AccountExpiredViewModel(multipleOrganizations,
                container.Resolve<IAccountService>(),
               container.Resolve<INavigationService>(),
               container.Resolve<INotificationRegistrationService>());
        }
    }
}
