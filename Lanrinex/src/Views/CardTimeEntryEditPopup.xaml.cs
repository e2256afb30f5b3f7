/*
 * Popup page for editing one time entry: the constructor resolves the time entry and navigation
 * services from the app's Autofac container and binds the page to an edit view model built with
 * them.
 */
using Autofac;
using Lanrinex.DataTransferObjects;
using Lanrinex.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardTimeEntryEditPopup : PopupPage
    {

        public CardTimeEntryEditPopup(TimeEntryDTO timeEntryDTO)
        {
            IContainer Container = App.GetContainer();
            // Autofac's Resolve throws if either service is not registered, so the page cannot be
            // created without them.
            BindingContext = new CardEditTimeEntryViewModel(timeEntryDTO, Container.Resolve<Services.Interfaces.ITimeEntryService>(), Container.Resolve<Services.Interfaces.INavigationService>());
            InitializeComponent();
        }
    }
}
