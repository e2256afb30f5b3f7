/*
 * Creates the time entries view and gives it a view model built from a time entry service and a
 * navigation service taken from the app's Autofac container. While an entry is being swiped, its
 * frame gets rounded corners.
 */
using Autofac;
using Lanrinex.ViewModels;
using Lanrinex.Support;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TimeEntriesPage : ContentView
    {
		public TimeEntriesPage ()
        {
            Autofac.IContainer container = App.GetContainer();

            InitializeComponent();

            BindingContext = new TimeEntriesViewModel(container.Resolve<ITimeEntryService>(), 
                                                      container.Resolve<INavigationService>());
		}

		private void SwipeView_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            var swipefrm = (SwipeView)sender;
            // The element named TimeEntryFrame is found from the swiped SwipeView and must be a
            // Frame for this cast to succeed.
            Frame frame = ((Frame)swipefrm.FindByName("TimeEntryFrame"));
            frame.CornerRadius = 5;
        }

        private void SwipeView_SwipeEnded(object sender, SwipeEndedEventArgs e)
        {
            var swipefrm = (SwipeView)sender;
            Frame frame = ((Frame)swipefrm.FindByName("TimeEntryFrame"));
            // Resetting the radius to 0 keeps rounded corners limited to the time a swipe is under
            // way.
            frame.CornerRadius = 0;
        }
    }
}
