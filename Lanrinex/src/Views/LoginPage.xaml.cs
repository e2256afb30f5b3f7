/*
 * Sets up the login screen: it resolves services from the app's Autofac container, hides Google
 * sign-in on iOS, binds a LoginViewModel built from those services, and moves focus from username
 * to password on return.
 */
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            var autoFacContainer = App.GetContainer();

            // The named XAML elements used below are only assigned here, so this call must come
            // first.
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
                LoginWithGoogleButton.IsVisible = false;
            
            BindingContext = new LoginViewModel(autoFacContainer.Resolve<IAccountService>(),
                autoFacContainer.Resolve<ICompanyService>(), autoFacContainer.Resolve<INavigationService>(),
                autoFacContainer.Resolve<IUserCompanyPreferenceService>(), autoFacContainer.Resolve<INotificationRegistrationService>());

            entry_username.ReturnCommand = new Command(() =>
            {
                entry_password.Focus();
            });
        }
    }
}
