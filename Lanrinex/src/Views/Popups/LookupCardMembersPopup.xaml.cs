/*
 * Builds a popup page bound to a card member assignment view model for one card id, with its
 * services resolved from the app's Autofac container.
 */
using Autofac;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels.Cards;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LookupCardMembersPopup : PopupPage
    {
        public LookupCardMembersPopup(int cardId)
        {
            InitializeComponent();

            var container = App.GetContainer();
            // Each popup instance creates its own view model for the card id passed in.
            BindingContext = new CardAssignMemberViewModel(
                cardId,
                container.Resolve<ICardService>(),
                container.Resolve<IProjectMemberService>(),
                container.Resolve<INavigationService>());
        }
    }
}
