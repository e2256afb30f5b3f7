/*
 * Shows a popup page whose XAML-defined content binds to the card image attachment view model
 * passed to its constructor.
 */
using Lanrinex.ViewModels.Cards;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardAttachementImageMenuPopup : PopupPage
    {
        public CardAttachementImageMenuPopup(CardEditAttachmentImageViewModel cardEditAttachmentImageViewModel)
        {
            InitializeComponent();
            // Bindings declared in the XAML resolve against this view model.
            BindingContext = cardEditAttachmentImageViewModel;
        }
    }
}
