using System;
using Xamarin.Forms;

namespace FipMobile.UiNew.Pages
{
    /// <summary>
    /// A view that is told when it is put on display and when it leaves it.
    /// </summary>
    public interface IActivableView
    {
        void Activate();

        void Deactivate();
    }

    /// <summary>
    /// The single page of the plug-in: the main content on top, the information on the test below.
    /// </summary>
    public class SpaView : Grid
    {
        private View _mainContent;
        private View _infoContent;

        public SpaView()
        {
            RowSpacing = 0;
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }

        public View MainContent
        {
            get { return _mainContent; }
            set
            {
                if (_mainContent != null)
                    Children.Remove(_mainContent);

                _mainContent = value;
                if (_mainContent != null)
                    Children.Add(_mainContent, 0, 0);
            }
        }

        public View InfoContent
        {
            get { return _infoContent; }
            set
            {
                if (_infoContent != null)
                    Children.Remove(_infoContent);

                _infoContent = value;
                if (_infoContent != null)
                    Children.Add(_infoContent, 0, 1);
            }
        }
    }

    /// <summary>
    /// A content centred in the space it is given.
    /// </summary>
    public class RatioContentView : ContentView
    {
        public RatioContentView(View content)
        {
            content.VerticalOptions = LayoutOptions.CenterAndExpand;
            content.HorizontalOptions = LayoutOptions.FillAndExpand;
            Content = content;
        }
    }

    /// <summary>
    /// A fibre image with its focus indication beside it.
    /// </summary>
    public class FiberView<T> : ContentView, IActivableView where T : View
    {
        protected FiberView(T imageView, View focusView)
            : this(imageView, focusView, 1, null)
        {
        }

        protected FiberView(T imageView, View focusView, double ratioContent, Func<RelativeLayout, double> imageWidthConstraint)
        {
            FiberImageView = imageView;
            FiberImageView.HorizontalOptions = LayoutOptions.FillAndExpand;
            FiberImageView.VerticalOptions = LayoutOptions.FillAndExpand;

            FocusLayout = new StackLayout { Orientation = StackOrientation.Vertical, WidthRequest = FipMobile.Ui.Styles.FocusWidth + FipMobile.Ui.Styles.FocusOffset };
            FocusLayout.Children.Add(focusView);

            var layout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = FipMobile.Ui.Styles.Spacing };
            layout.Children.Add(FiberImageView);
            layout.Children.Add(FocusLayout);
            Content = layout;
        }

        protected T FiberImageView { get; private set; }

        protected Layout<View> FocusLayout { get; private set; }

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

    /// <summary>
    /// Holds the test information view below the probe screens.
    /// </summary>
    class TestInfoViewContainer : ContentView
    {
        public TestInfoViewContainer(TestInfoView infoView)
        {
            InfoView = infoView;
            Content = infoView;
        }

        public TestInfoView InfoView { get; private set; }
    }
}
