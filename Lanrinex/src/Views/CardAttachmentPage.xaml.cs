/*
 * Sets up the card attachment list: the constructor installs a code-built row template, resolves
 * the attachment and navigation services from the app container into the view model it binds, and
 * hides the Android menu button on iOS. The swipe handlers round a row's frame corners while it is
 * swiped and square them when the swipe ends. The menu tap handler slides and fades the Android
 * menu in or out, depending on whether it is visible.
 */
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels.Cards;
using System;
using System.Threading.Tasks;
using Autofac;
using Syncfusion.XForms.Chat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardAttachmentPage : ContentView
    {
        public CardAttachmentPage()
        {
            InitializeComponent();
            // The rows come from the code-built swipe template, whose swipe handlers are below.
            ColAttachments.ItemTemplate = CreateAttachmentTemplate();
            IContainer container = App.GetContainer();

            BindingContext = new CardAttachmentViewModel(container.Resolve<IAttachmentService>(),
                container.Resolve<INavigationService>());

            if(Device.RuntimePlatform == Device.iOS){
                AndroidMenuAdd.IsVisible = false;
            }
        }

        private void SwipeView_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            var swipeView = sender as Xamarin.Forms.SwipeView;

            // Finds the frame by name within the swiped row, so only that row's corners change.
            var attachmentFrame = swipeView.FindByName<Frame>("AttachmentFrame");
            attachmentFrame.CornerRadius = 5;
        }

        private void SwipeView_SwipeEnded(object sender, SwipeEndedEventArgs e)
        {
            var swipeView = sender as Xamarin.Forms.SwipeView;

            var attachmentFrame = swipeView.FindByName<Frame>("AttachmentFrame");
            attachmentFrame.CornerRadius = 0;
        }

        private async void ManageAndroidMenu_Tapped(object sender, EventArgs e)
        {
            await Task.Delay(200);
            if (AndroidMenu.IsVisible)
            {
                // TranslateTo is not awaited, so the slide and the fade run at the same time.
                AndroidMenu.TranslateTo(0,-5,250);
                await AndroidMenu.FadeTo(100,250);
            }
            else{
                AndroidMenu.TranslateTo(0,0,250);
                await AndroidMenu.FadeTo(0,250);
            }
        }
    }
}
