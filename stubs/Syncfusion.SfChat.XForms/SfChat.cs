// Stand-in for the Syncfusion.SfChat.XForms package (not served here): a chat view listing its Messages and sending its editor's text.
using System;
using System.Collections;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.Chat
{
    public enum MessageShape
    {
        Rectangle
    }

    public class Author
    {
        public string Name { get; set; }
        public ImageSource Avatar { get; set; }
    }

    public class TextMessage
    {
        public Author Author { get; set; }
        public string Text { get; set; }
        public DateTime DateTime { get; set; }
    }

    public class SendMessageEventArgs : EventArgs
    {
        public TextMessage Message { get; set; }

        /// <summary>
        /// Set by the command when it takes the message over: the chat then neither adds it to
        /// Messages nor clears the editor.
        /// </summary>
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Lists Messages with MessageTemplate in a scroll view above Editor. Completing the editor
    /// sends its text through SendMessageCommand.
    /// </summary>
    public class SfChat : ContentView
    {
        public static readonly BindableProperty MessagesProperty = BindableProperty.Create(nameof(Messages), typeof(IList), typeof(SfChat), null,
            propertyChanged: (bindable, oldValue, newValue) => BindableLayout.SetItemsSource(((SfChat)bindable)._list, (IList)newValue));
        public static readonly BindableProperty CurrentUserProperty = BindableProperty.Create(nameof(CurrentUser), typeof(Author), typeof(SfChat), null);
        public static readonly BindableProperty SendMessageCommandProperty = BindableProperty.Create(nameof(SendMessageCommand), typeof(ICommand), typeof(SfChat), null);

        readonly StackLayout _list = new StackLayout();
        readonly ScrollView _scroll;

        public SfChat()
        {
            _scroll = new ScrollView { Content = _list, VerticalOptions = LayoutOptions.FillAndExpand };
            // Sending happens only when the editor completes, because this stub has no send
            // button, unlike Syncfusion's chat.
            Editor.Completed += (sender, e) => SendMessage();
            Content = new StackLayout { Children = { _scroll, Editor } };
        }

        public IList Messages
        {
            get { return (IList)GetValue(MessagesProperty); }
            set { SetValue(MessagesProperty, value); }
        }

        public Author CurrentUser
        {
            get { return (Author)GetValue(CurrentUserProperty); }
            set { SetValue(CurrentUserProperty, value); }
        }

        public ICommand SendMessageCommand
        {
            get { return (ICommand)GetValue(SendMessageCommandProperty); }
            set { SetValue(SendMessageCommandProperty, value); }
        }

        public DataTemplate MessageTemplate
        {
            get { return BindableLayout.GetItemTemplate(_list); }
            set { BindableLayout.SetItemTemplate(_list, value); }
        }

        public Editor Editor { get; } = new Editor();

        /// <summary>
        /// These only hold their values here: no time breaks, outgoing avatars or message shapes
        /// are drawn, unlike Syncfusion's chat, which shows them.
        /// </summary>
        public bool ShowTimeBreak { get; set; }
        public bool StickyTimeBreak { get; set; }
        public bool ShowOutgoingMessageAvatar { get; set; }
        public MessageShape MessageShape { get; set; }

        public void ScrollToMessage(object message)
        {
            var view = _list.Children.FirstOrDefault(v => v.BindingContext == message);
            if (view != null)
                _scroll.ScrollToAsync(view, ScrollToPosition.MakeVisible, true);
        }

        void SendMessage()
        {
            if (string.IsNullOrEmpty(Editor.Text))
                return;

            var args = new SendMessageEventArgs { Message = new TextMessage { Author = CurrentUser, Text = Editor.Text, DateTime = DateTime.Now } };
            if (SendMessageCommand != null && SendMessageCommand.CanExecute(args))
                SendMessageCommand.Execute(args);

            if (!args.Handled)
            {
                Messages?.Add(args.Message);
                Editor.Text = null;
            }
        }
    }
}
