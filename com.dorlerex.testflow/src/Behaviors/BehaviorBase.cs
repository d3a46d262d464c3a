/*
 * Base behavior that remembers the object it is attached to and copies that object's binding
 * context onto itself, so bindings declared on the behavior resolve against the same view model.
 * Attaching stores the object, copies any existing context and subscribes to changes; detaching
 * unsubscribes and clears the object.
 */
using System;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Behaviors
{
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }
        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            // Must be set before the subscription below, because the change handler reads
            // AssociatedObject.BindingContext.
            this.AssociatedObject = bindable;

            if (bindable.BindingContext != null)
            {
                this.BindingContext = bindable.BindingContext;
            }
            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);
            // Unsubscribing before clearing AssociatedObject keeps a later context change from
            // reaching the override with a null object.
            bindable.BindingContextChanged -= OnBindingContextChanged;
            this.AssociatedObject = null;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            this.BindingContext = AssociatedObject.BindingContext;
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }
    }
}
