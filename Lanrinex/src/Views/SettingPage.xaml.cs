/*
 * Builds the settings page from its compiled XAML, then binds it to a SettingViewModel whose four
 * services are resolved from the app's Autofac container.
 */
using Autofac;
using Lanrinex.ViewModels;
using Lanrinex.Services.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingPage : ContentPage
    {
        public SettingPage()
        {
            var container = App.GetContainer();

            InitializeComponent();

            // Each Resolve throws if its service is not registered in the container, so the page
            // fails to construct rather than binding with a missing service.
            this.BindingContext = new SettingViewModel(container.Resolve<IUserCompanyPreferenceService>(),
                                                       container.Resolve<INavigationService>(),
                                                       container.Resolve<INotificationRegistrationService>(),
                                                       container.Resolve<IAccountService>());
        }
    }
}
