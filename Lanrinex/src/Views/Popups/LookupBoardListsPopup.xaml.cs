/*
 * A popup page that builds its own view model, resolving the board-list, card and navigation
 * services from the app's Autofac container and passing along the card id, board id and the
 * caller's listener.
 */
using Autofac;
using Lanrinex.Support.Localization;
using Lanrinex.ViewModels.Cards;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LookupBoardListsPopup : PopupPage
    {
        public LookupBoardListsPopup(CardEditBoardListViewModel.ILookupBoardListListener sender, int cardId, int boardId)
        {
            InitializeComponent();
            var container = App.GetContainer();
            // Bindings declared in the XAML only take effect once InitializeComponent has created
            // the controls, so the context is set after it.
            BindingContext = new CardEditBoardListViewModel(cardId, boardId, sender,
                container.Resolve<Services.Interfaces.IBoardListService>(),
                container.Resolve<Services.Interfaces.ICardService>(),
                container.Resolve<Services.Interfaces.INavigationService>()
            );
        }
    }
}
