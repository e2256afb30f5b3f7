/*
 * Popup page that binds a view model for the given card id, with the view model's card, project
 * label and navigation services resolved from the application's shared container.
 */
using Autofac;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.ViewModels.Cards;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LookupCardLabelsPopup : PopupPage
    {
        public LookupCardLabelsPopup(int cardId)
        {
            InitializeComponent();
            // Services are resolved here rather than passed in, so callers only need to supply the
            // card id.
            var container = App.GetContainer();
            BindingContext = new CardAssignLabelViewModel(cardId, container.Resolve<ICardService>(), container.Resolve<IProjectLabelService>(), container.Resolve<INavigationService>());
        }
    }
}
