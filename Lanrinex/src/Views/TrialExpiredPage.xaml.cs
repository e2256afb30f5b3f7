/*
 * Builds the page from its compiled XAML and binds it to a view model built from four services
 * resolved from the Autofac container.
 */
namespace Lanrinex.Views
{
    using Autofac;
    using ViewModels;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Trial expired page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrialExpiredPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TrialExpiredPage"/> class.
        /// </summary>
        public TrialExpiredPage()
        {
            var container = App.GetContainer();

            // The XAML loads before BindingContext is set, so its bindings read the view model
            // once it is assigned.
            InitializeComponent();

            // Autofac's Resolve throws if any of these services is not registered, so the page
            // then fails to construct.
            BindingContext = new TrialExpiredViewModel(
                container.Resolve<Services.Interfaces.IAccountService>(),
                container.Resolve<Services.Interfaces.ICompanyService>(),
                container.Resolve
                <Services.Interfaces.INavigationService>(),
                container.Resolve<Services.Interfaces.INotificationRegistrationService>());
        }
    }
}
