/*
 * Shows a popup of lookup cards for one board, backed by a view model that receives a listener and
 * card and navigation services from the app's Autofac container.
 */
using Autofac;

using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Lookups;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support.Localization;

using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class LookupCardsPage : PopupPage
    {
        public LookupCardsPage(LookupCardsViewModel.ILookupCardListener sender, int boardId)
        {
            var container = App.GetContainer();
            InitializeComponent();
            // The binding context is set after InitializeComponent, so the XAML elements created
            // there inherit the view model.
            BindingContext = new LookupCardsViewModel(sender, container.Resolve<ICardService>(), container.Resolve<INavigationService>(), boardId);
        }
    }
}
