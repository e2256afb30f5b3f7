/*
 * Shows a popup for editing an attachment's description, binding it to a view model built from the
 * constructor arguments and from services taken from the app's Autofac container.
 */
using Autofac;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels.Cards;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardAttachmentDescriptionPopup : PopupPage
    {
        public CardAttachmentDescriptionPopup(int attachmentId, int projectBoardCardAttachmentId, string displayName)
        {
            InitializeComponent();

            var container = App.GetContainer();

            // The three identifiers are passed through unchanged, and Resolve throws if either
            // service is not registered in the container.
            BindingContext = new CardEditAttachmentDescriptionViewModel(
                attachmentId,
                projectBoardCardAttachmentId,
                displayName,
                container.Resolve<IAttachmentService>(),
                container.Resolve<INavigationService>()
            );
        }
    }
}
