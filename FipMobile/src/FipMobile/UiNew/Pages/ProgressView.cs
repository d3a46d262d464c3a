/*
 * A vertical stack with a bold, centred description label above a running activity indicator, and
 * optionally a Cancel button below them. Subclasses reach the label and button through protected
 * properties, for example to bind the label text. Activate and Deactivate only track the Activated
 * flag.
 */
using FipMobile.Ui;
using Resources = Ralsanex.Fip.Resources.Properties.Fip.Resources;
using Xamarin.Forms;

namespace FipMobile.UiNew.Pages
{
    class ProgressView : StackLayout, IActivableView
    {
        protected ThreadSafeButton CancelButton { get; private set; }
        protected Label ProgressLabel { get; private set; }

        public ProgressView()
            : this("", false, false)
        { }

        /// <summary>
        /// This form always builds the label and spinner, even for an empty description, which
        /// CaptureInProgressView relies on.
        /// </summary>
        public ProgressView(string description)
            : this(description, false, true)
        { }

        public ProgressView(string description, bool addCancel, bool addProgress)
        {
            Orientation = StackOrientation.Vertical;

            // The stack is left empty only when there is nothing to show, and then ProgressLabel
            // and CancelButton stay null. Apart from this check, addProgress has no effect: the
            // spinner is added whenever the layout is built.
            if (!addProgress && !addCancel && string.IsNullOrEmpty(description))
                return;

            ProgressLabel = new Label
            {
                Text = description,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            var spinner = new ActivityIndicator() { IsRunning = true };

            if (addCancel)
            {
                // With a Cancel button, the spinner stays close to the label and the button takes
                // the expanding space. Without one, the spinner itself expands.
                spinner.VerticalOptions = LayoutOptions.Start;

                // CancelButton exists only when addCancel is true; otherwise it stays null.
                CancelButton = new ThreadSafeButton
                {
                    Text = Ralsanex.Fip.Resources.Properties.Fip.Resources.Cancel,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                };

                Children.Add(ProgressLabel);
                Children.Add(spinner);
                Children.Add(CancelButton);
            }
            else
            {
                spinner.VerticalOptions = LayoutOptions.StartAndExpand;

                Children.Add(ProgressLabel);
                Children.Add(spinner);
            }
        }

        public bool Activated { get; private set; }

        public virtual void Activate()
        {
            Activated = true;
        }

        public virtual void Deactivate()
        {
            Activated = false;
        }
    }
}
