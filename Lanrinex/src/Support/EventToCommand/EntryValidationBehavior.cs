using Lanrinex.ViewModels;
using Xamarin.Forms;

namespace Lanrinex.Support.EventToCommand
{
    /// <summary>
    /// Validates the view model property named PropertyName against each new text of the entry, for
    /// a property whose setter does not validate itself.
    /// </summary>
    public class EntryValidationBehavior : Behavior<Entry>
    {
        public string PropertyName { get; set; }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ((BaseValidationViewModel)((Entry)sender).BindingContext).Validate(e.NewTextValue, PropertyName);
        }
    }
}
