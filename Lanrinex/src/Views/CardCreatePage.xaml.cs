/*
 * Page whose view model is built from the card id plus card and navigation services resolved from
 * the app's Autofac container.
 */
using Autofac;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels.Cards;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardCreatePage : ContentPage
    {
        public CardCreatePage(int cardId)
        {
            var container = App.GetContainer();
            // The binding context is set before the XAML loads, so its bindings attach to this
            // view model.
            BindingContext = new CardCreateViewModel(cardId, container.Resolve<ICardService>(), container.Resolve<INavigationService>());
            InitializeComponent();
        }
    }
}
