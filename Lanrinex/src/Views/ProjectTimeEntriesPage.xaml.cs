/*
 * A Xamarin.Forms view that binds a time-entries view model built from container-resolved
 * services, and rounds the entry frame's corners while a row is being swiped.
 */
using System;
using Autofac;
using Lanrinex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectTimeEntriesPage : ContentView
    {
        public ProjectTimeEntriesPage()
        {
            InitializeComponent();

            // The view model receives both services through its constructor.
            var container = App.GetContainer();

            BindingContext = new ProjectTimeEntriesViewModel(
               container.Resolve<Services.Interfaces.ITimeEntryService>(),
               container.Resolve<Services.Interfaces.INavigationService>()
           );
        }

        /// <summary>
        /// Rounds the swiped row's frame to radius 5 while the swipe is in progress.
        /// </summary>
        void SwipeView_SwipeStarted(System.Object sender, Xamarin.Forms.SwipeStartedEventArgs e)
        {
            ((SwipeView)sender).FindByName<Frame>("TimeEntryFrame").CornerRadius = 5;
        }

        /// <summary>
        /// Restores square corners once the swipe finishes.
        /// </summary>
        void SwipeView_SwipeEnded(System.Object sender, Xamarin.Forms.SwipeEndedEventArgs e)
        {
            ((SwipeView)sender).FindByName<Frame>("TimeEntryFrame").CornerRadius = 0;
        }
    }
}
