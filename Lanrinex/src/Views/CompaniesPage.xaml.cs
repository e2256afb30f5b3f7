/*
 * Builds the companies screen and binds it to a view model whose four services are resolved from
 * the app's Autofac container when the page is constructed.
 */
using Autofac;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompaniesPage : ContentPage
    {
        public CompaniesPage()
        {
            var container = App.GetContainer();
            InitializeComponent();
            // Each page instance gets its own new view model, so per-page state is not shared
            // between instances.
            BindingContext = new CompaniesViewModel(
                container.Resolve<ICompanyService>(),
                container.Resolve<IUserCompanyPreferenceService>(),
                container.Resolve<INavigationService>(),
                container.Resolve<INotificationRegistrationService>());
        }
    }
}
