/*
 * Builds a lookup page for one project's items, passing the caller's listener and project id to
 * the view model and resolving its item and navigation services from the app's Autofac container.
 */
using Autofac;
using Lanrinex.ViewModels.Lookups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LookupProjectItemsPage
    {
        public LookupProjectItemsPage(LookupProjectItemsViewModel.ILookupProjectItemListener sender, int projectId)
        {
            var container = App.GetContainer();

            // Loads the XAML before the view model is assigned below, so its bindings exist when
            // the binding context is set.
            InitializeComponent();
            BindingContext = new LookupProjectItemsViewModel(sender,
                                                             container.Resolve<Services.Interfaces.IProjectItemService>(),
                                                             container.Resolve<Services.Interfaces.INavigationService>(), projectId);

        }
    }
}
