/*
 * Builds the project tasks view and binds it to a view model whose four services are resolved from
 * the app's Autofac container during construction.
 */
using Autofac;
using Lanrinex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectTasksPage : ContentView
    {
        public ProjectTasksPage()
        {
            InitializeComponent();
            var container = App.GetContainer();
            // Autofac's Resolve throws if any of these services is unregistered, so construction
            // fails.
            BindingContext = new ProjectTasksViewModel(
                container.Resolve<Services.Interfaces.IBoardService>(),
                container.Resolve<Services.Interfaces.INavigationService>(),
                container.Resolve<Services.Interfaces.IBoardListService>(),
                container.Resolve<Services.Interfaces.ICardService>()
            );
        }

    }
}
