/*
 * Popup for editing a card checklist's description: it loads its XAML, then binds a new view model
 * that holds the ids, the current text, and checklist and navigation services resolved from the
 * app's container.
 */
using Autofac;
using Lanrinex.ViewModels.Cards;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardChecklistDescriptionPopup : PopupPage
    {
        public CardChecklistDescriptionPopup(int cardId, int checklistId, string description)
        {
            InitializeComponent();

            var container = App.GetContainer();
            // The binding context is set after InitializeComponent, so the XAML-created bindings
            // resolve against this view model.
            BindingContext = new CardEditChecklistDescriptionViewModel(
                cardId,
                checklistId,
                description,
                container.Resolve<Services.Interfaces.IChecklistService>(),
                container.Resolve<Services.Interfaces.INavigationService>());
        }
    }
}
