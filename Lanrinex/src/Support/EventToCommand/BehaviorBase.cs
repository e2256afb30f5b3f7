/*
 * Keeps a Xamarin.Forms behavior's BindingContext matched to the element it is attached to, so
 * bindable properties on a derived behavior bind against the same context as that element.
 * Attaching stores the element, copies any context it already has and subscribes to its context
 * changes. Detaching unsubscribes before clearing the stored element.
 */
using System;
using Xamarin.Forms;

namespace Lanrinex.Support.EventToCommand
{
    /// <summary>
    /// Helper class for suppoting behaviors with BindableProperties.
    /// Make sure you step the BindingContext via OnBindingContextChanged.
    /// </summary>
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }
        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            this.AssociatedObject = bindable;
            if (bindable.BindingContext != null)
                this.BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
        }
        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            this.AssociatedObject = null;
        }
        void OnBindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Whenever the element's context changes, the handler routes here and the behavior
            // takes the element's new context.
            this.BindingContext = AssociatedObject.BindingContext;
        }
    }

}
