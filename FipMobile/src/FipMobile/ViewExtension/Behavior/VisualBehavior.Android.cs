/*
 * Gives behaviors on visual elements a View reference to the attached element. It relays that
 * element's PropertyChanging and PropertyChanged names into the behavior's own OnPropertyChanging
 * and OnPropertyChanged, which subclasses can override. Those overrides also receive property
 * changes of the behavior itself.
 */
using Xamarin.Forms;

namespace FipMobile.ViewExtension.Behavior
{
    abstract class VisualBehavior<TView> : Behavior<TView>
        where TView : VisualElement
    {
        protected TView View { get; private set; }

        protected override void OnAttachedTo(TView bindable)
        {
            base.OnAttachedTo(bindable);

            this.View = bindable;
            this.View.PropertyChanged += OnPropertyChanged;
            this.View.PropertyChanging += OnPropertyChanging;
        }

        protected override void OnDetachingFrom(TView bindable)
        {
            base.OnDetachingFrom(bindable);

            // Removes the same handlers added in OnAttachedTo, so the element stops calling into
            // this behavior.
            this.View.PropertyChanged -= OnPropertyChanged;
            this.View.PropertyChanging -= OnPropertyChanging;
        }

        private void OnPropertyChanging(object sender, PropertyChangingEventArgs args)
        {
            this.OnPropertyChanging(args.PropertyName);
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            this.OnPropertyChanged(args.PropertyName);
        }
    }
}
