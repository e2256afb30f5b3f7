/*
 * Connects a view's event, chosen by name, to a bound command through reflection, so that XAML can
 * turn events such as ItemTapped into view-model commands. Attaching looks up the event on the
 * view's runtime type and subscribes a delegate built from OnEvent. Detaching removes that same
 * delegate, so both stored fields must stay unchanged between the two calls.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Lanrinex.Support.EventToCommand
{
    /// <summary>
    /// Runs Command when the attached view raises the event named EventName. The parameter is
    /// CommandParameter when set, otherwise the event args, passed through Converter when one is
    /// given.
    /// </summary>
    public class EventToCommandBehavior : BehaviorBase<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));
        public static readonly BindableProperty ConverterProperty = BindableProperty.Create(nameof(Converter), typeof(IValueConverter), typeof(EventToCommandBehavior));

        private EventInfo _eventInfo;
        private Delegate _eventHandler;

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public IValueConverter Converter
        {
            get { return (IValueConverter)GetValue(ConverterProperty); }
            set { SetValue(ConverterProperty, value); }
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            // EventName must be set before attaching. An unknown name leaves _eventInfo null, and
            // the next line then throws.
            _eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            // Because OnEvent takes (object, object), delegate contravariance lets it bind to any
            // handler type whose arguments are reference types.
            _eventHandler = GetType().GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(bindable, _eventHandler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            _eventInfo.RemoveEventHandler(bindable, _eventHandler);
            base.OnDetachingFrom(bindable);
        }

        private void OnEvent(object sender, object eventArgs)
        {
            // A set CommandParameter takes precedence over the event args. For example, with
            // ItemTappedEventArgsConverter as Converter, a ListView tap passes the tapped item.
            var parameter = CommandParameter ?? (Converter != null ? Converter.Convert(eventArgs, typeof(object), null, null) : eventArgs);
            // Checking CanExecute here skips the call even for commands whose Execute does not
            // check it.
            if (Command != null && Command.CanExecute(parameter))
            {
                Command.Execute(parameter);
            }
        }
    }
}
