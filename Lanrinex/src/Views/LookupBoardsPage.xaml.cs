/*
 * Shows a popup for looking up one project's boards, binding it to a view model built from the
 * caller's listener, the project id, and board and navigation services resolved from the app's
 * Autofac container.
 */
using Autofac;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels.Lookups;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;
using static Lanrinex.ViewModels.Lookups.LookupBoardsViewModel;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LookupBoardsPage : PopupPage
    {
        public LookupBoardsPage(ILookupBoardListener sender, int projectId)
        {
            var container = App.GetContainer();
            InitializeComponent();
            // The view model is created anew with each page, so each popup has its own binding
            // state.
            BindingContext =
                new LookupBoardsViewModel(sender, container.Resolve<IBoardService>(),
                    container.Resolve<INavigationService>(), projectId);
        }
    }
}
