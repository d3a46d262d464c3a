/*
 * Bridges a ListView event to an ICommand by reflection. Attaching looks up the event named by
 * EventName on the list's runtime type, wraps OnEvent in a delegate of that event's handler type
 * and subscribes it. Detaching removes that same delegate. EventName is read only at attach time,
 * so it must be set before then.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Behaviors
{
    /// <summary>
    /// Runs Command when the list raises the event named by EventName; the event args go through
    /// Converter to become the command parameter. The behavior follows the list's BindingContext,
    /// so its Command binding resolves against the list's data.
    /// </summary>
    public class EventToCommandBehavior : Behavior<ListView>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create("EventName", typeof(string), typeof(EventToCommandBehavior), null);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create("Command", typeof(ICommand), typeof(EventToCommandBehavior), null);

        private ListView associatedObject;
        /// <summary>
        /// The exact delegate instance that was subscribed; RemoveEventHandler needs this same
        /// instance to unsubscribe.
        /// </summary>
        private Delegate eventHandler;
        private EventInfo eventInfo;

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

        public IValueConverter Converter { get; set; }

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            associatedObject = bindable;
            // The behavior does not take the list's context by itself, so the context is copied
            // here for its Command binding to resolve; later changes arrive through
            // OnListBindingContextChanged.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnListBindingContextChanged;

            // GetRuntimeEvent also finds inherited public events such as ItemTapped; an unknown
            // name gives null, and attaching fails.
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            if (eventInfo == null)
            {
                throw new ArgumentException($"EventToCommandBehavior: cannot register the '{EventName}' event.");
            }
            // Through parameter contravariance, OnEvent's (object, EventArgs) signature fits
            // handler types with derived args, such as EventHandler<ItemTappedEventArgs>.
            eventHandler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)));
            eventInfo.AddEventHandler(bindable, eventHandler);
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            eventInfo?.RemoveEventHandler(bindable, eventHandler);
            bindable.BindingContextChanged -= OnListBindingContextChanged;
            associatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnListBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = associatedObject.BindingContext;
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            if (Command == null)
            {
                return;
            }

            // Without a Converter the raw event args become the parameter.
            object parameter = Converter != null ? Converter.Convert(eventArgs, typeof(object), null, null) : eventArgs;
            if (Command.CanExecute(parameter))
            {
                Command.Execute(parameter);
            }
        }
    }
}
