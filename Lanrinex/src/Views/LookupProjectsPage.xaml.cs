/*
 * Shows a popup page for looking up projects, whose view model gets the caller's listener plus
 * project and navigation services resolved from the app's Autofac container.
 */
using Autofac;
using Lanrinex.ViewModels.Lookups;
using Lanrinex.Services.Interfaces;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LookupProjectsPage : PopupPage
    {
        /// <summary>
        /// Constructor of the independent list of Project for lookups.
        /// </summary>
        public LookupProjectsPage(LookupProjectsViewModel.ILookupProjectListener sender)
        {
            var container = App.GetContainer();
            InitializeComponent();

            // Autofac's Resolve throws if either service is not registered, so the page cannot be
            // constructed unless both are registered.
            BindingContext = new LookupProjectsViewModel(
                sender, 
                container.Resolve<IProjectService>(),
                container.Resolve<INavigationService>()
                    );
        }
    }
}
