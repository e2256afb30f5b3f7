/*
 * Attached to a ContentView whose binding context is a CardNoteViewModel, and listens to that view
 * model's Messages collection. When messages are added, it scrolls the SfChat named "sfChat" to
 * each one. For messages by the current user, it hides the outgoing avatar instead. Detaching
 * unsubscribes and drops both references.
 */
using System;
using System.Collections.Specialized;
using Lanrinex.ViewModels.Cards;
using Syncfusion.XForms.Chat;
using Xamarin.Forms;
namespace Lanrinex.Support
{
    public class ScrollBehavior : Behavior<ContentView>
    {
        CardNoteViewModel viewModel;
        SfChat sfChat;

        public ScrollBehavior()
        {
        }

        protected override void OnAttachedTo(ContentView bindable)
        {
            // Both the chat control and the view model are captured once at attach time. A binding
            // context set later is not picked up.
            sfChat = bindable.FindByName<SfChat>("sfChat");
            viewModel = bindable.BindingContext as CardNoteViewModel;
            if (viewModel != null) 
            {
                viewModel.Messages.CollectionChanged += Messages_CollectionChanged;
            }
            base.OnAttachedTo(bindable);
        }

        async void Messages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if(e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach(var obj in e.NewItems)
                {
                    NoteViewModel note = obj as NoteViewModel;
                    // Only a NoteViewModel written by the current user skips the scroll. Any other
                    // added item, including one that is not a NoteViewModel, is scrolled to.
                    if(note != null && note.Author == viewModel.CurrentUser)
                    { 
                        sfChat.ShowOutgoingMessageAvatar = false;
                    }
                    else
                    {
                        sfChat.ScrollToMessage(obj);
                    }
                }
            }
        }

        protected override void OnDetachingFrom(ContentView bindable)
        {
            // Unsubscribing lets the view model's collection stop holding this behavior.
            if (viewModel != null)
            {
                viewModel.Messages.CollectionChanged -= Messages_CollectionChanged;
            }
            sfChat = null;
            viewModel = null;
            base.OnDetachingFrom(bindable);
        }
    }
}
