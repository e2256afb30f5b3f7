/*
 * Shows a compiled-XAML popup bound to a view model that gets the card id, its current
 * description, and card and navigation services from the app's Autofac container.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Autofac;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.ViewModels.Cards;

namespace Lanrinex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardDescriptionPopup
    {
        public CardDescriptionPopup (int cardId, string description)
        {
            // Builds the XAML elements first, so they exist when the binding context is assigned.
            InitializeComponent ();

            var container = App.GetContainer();
            BindingContext = new CardEditDescriptionViewModel(cardId, description, container.Resolve<ICardService>(), container.Resolve<INavigationService>());
        }
    }
}
