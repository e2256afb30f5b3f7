/*
 * Builds its own note view model from the app's dependency container and clears the chat editor
 * whenever a CardNoteViewModel sends the "ClearMessageEditor" message.
 */
using Autofac;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.ViewModels.Cards;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardCommentPage : ContentView
    {
        public CardCommentPage()
        {
            var container = App.GetContainer();

            BindingContext = new CardNoteViewModel(container.Resolve<INoteService>(), container.Resolve<INavigationService>());

            InitializeComponent();
            // Messages from any CardNoteViewModel instance trigger this handler, which needs
            // sfChat from InitializeComponent.
            MessagingCenter.Subscribe<CardNoteViewModel>(this, "ClearMessageEditor", (val) =>
            {
                this.sfChat.Editor.Text = null;
            });
        }
    }
}
