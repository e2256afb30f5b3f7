/*
 * Builds the search screen and binds it to a view model whose four services come from the app's
 * Autofac container.
 */
using Autofac;

using Lanrinex.ViewModels;

using Xamarin.Forms;

namespace Lanrinex.Views
{
    public partial class SearchPage : ContentPage
    {
        public SearchPage()
        {
            var container = App.GetContainer();

            InitializeComponent();

            // Each new page gets its own view model instance.
            BindingContext = new SearchViewModel(
                container.Resolve<Services.Interfaces.IProjectService>(),
                container.Resolve<Services.Interfaces.ICardService>(),
                container.Resolve<Services.Interfaces.IRecentSearchTermsService>(),
                container.Resolve<Services.Interfaces.INavigationService>());
        }
    }
}
