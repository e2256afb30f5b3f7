/*
 * Shows a popup whose binding context is a view model built from the card id, subtask id and
 * description, plus subtask and navigation services resolved from the app's Autofac container.
 */
using Autofac;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels.Cards;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardSubtaskDescriptionPopup : PopupPage
    {
        public CardSubtaskDescriptionPopup(int cardId, int subtaskId, string description)
        {
            // Loads the compiled XAML before the binding context is assigned.
            InitializeComponent();

            var container = App.GetContainer();
            this.BindingContext = new CardEditSubtaskDescriptionViewModel(cardId, subtaskId, description, container.Resolve<ISubtaskService>(), container.Resolve<INavigationService>());
        }
    }
}
