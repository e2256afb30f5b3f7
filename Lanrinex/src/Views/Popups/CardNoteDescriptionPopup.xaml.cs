/*
 * Shows a popup for editing a note's description, binding it to a view model built from the given
 * note plus note and navigation services taken from the app's Autofac container.
 */
using Autofac;
using Lanrinex.ViewModels.Cards;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardNoteDescriptionPopup : PopupPage
    {
        public CardNoteDescriptionPopup(NoteViewModel commentToEdit)
        {
            InitializeComponent();
            // The services come from the shared container, so callers only need to pass the note.
            var container = App.GetContainer();
            BindingContext = new CardEditNoteDescriptionViewModel(commentToEdit, container.Resolve<Services.Interfaces.INoteService>(), container.Resolve<Services.Interfaces.INavigationService>());
        }
    }
}
