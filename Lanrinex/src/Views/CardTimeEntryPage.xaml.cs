/*
 * Shows a time-entry card, bound to a view model built from services in the app's Autofac
 * container, and rounds the card's frame corners only while a swipe is in progress.
 */
using Autofac;
using Lanrinex.ViewModels.Cards;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardTimeEntryPage : ContentView
    {
        public CardTimeEntryPage()
        {
            InitializeComponent();

            var container = App.GetContainer();
            // Each card instance gets its own view model, so the container must be set up before
            // any card is created.
            BindingContext = new CardTimeEntryViewModel(container.Resolve<Services.Interfaces.ITimeEntryService>(), container.Resolve<Services.Interfaces.INavigationService>());
        }

        /// <summary>
        /// The frame named TimeEntryFrame keeps radius 5 until SwipeEnded sets it back to 0.
        /// </summary>
        private void SwipeView_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            ((Xamarin.Forms.SwipeView)sender).FindByName<Frame>("TimeEntryFrame").CornerRadius = 5;
        }

        private void SwipeView_SwipeEnded(object sender, SwipeEndedEventArgs e)
        {
            ((Xamarin.Forms.SwipeView)sender).FindByName<Frame>("TimeEntryFrame").CornerRadius = 0;
        }
    }
}
