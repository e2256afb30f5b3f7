/*
 * Builds a popup page for editing one checklist item's description, binding it to a view model
 * given the ids, the text, and services taken from the app's Autofac container.
 */
using Autofac;
using Lanrinex.ViewModels.Cards;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Lanrinex.Services.Interfaces;

namespace Lanrinex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardChecklistItemDescriptionPopup : PopupPage
    {
        public CardChecklistItemDescriptionPopup(int checkListId, int checklistItemId, string description)
        {
            InitializeComponent();
            var container = App.GetContainer();
            // Both services are resolved when the popup is constructed, so the container must
            // already have registrations for them; Autofac's Resolve throws otherwise.
            BindingContext = new CardEditChecklistItemDescriptionViewModel(checkListId, checklistItemId, description, container.Resolve<IChecklistItemService>(), container.Resolve<INavigationService>());
        }
    }
}
