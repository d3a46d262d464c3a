/*
 * Provides a navigation page whose root is a full-screen page with a custom toolbar, used as the
 * container for modal report creation. ModalReportGenerationPage stacks a fixed-height toolbar
 * above the given content view in a two-row grid. The toolbar holds a left cancel control, a
 * centred single-line title and a right action button. On Android the left control is an image
 * with a tap gesture, and on iOS it is a text button. Command and text setters apply their values
 * through TaskRunner.Current.RunOnUiThread, so pages can be configured from any thread. The outer
 * page hides the system navigation bar and refuses back navigation.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Ralsanex.TestFlowNGMobile.App.Effects;
using Ralsanex.TestFlowNGMobile.App.Services;
using Ralsanex.TestFlowNGMobile.App.Views.Common;
using System.Windows.Input;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views.Reports
{
    /// <summary>
    /// Empty placeholder content for the root page; report views are pushed above it.
    /// </summary>
    public class BaseReportCreationView : ContentView
    {
        public BaseReportCreationView()
        {
        }
    }

    /// <summary>
    /// Back navigation is disabled: CanGoBack returns false and GoBack does nothing unless a
    /// subclass overrides them.
    /// </summary>
    public abstract class ModalReportGenerationBasePage : CustomNavigationPage, IGoBackPage, IValidateGoBackPage
    {
        private readonly ModalReportGenerationPage modalPage;

        /// <summary>
        /// Chains to the private constructor so that the same root page instance is both handed to
        /// the base navigation page and stored in modalPage.
        /// </summary>
        protected ModalReportGenerationBasePage(View modalView, string title) : this(new ModalReportGenerationPage(modalView, title))
        {
            Effects.Add(new SafeAreaPaddingEffect(this, false));
        }

        private ModalReportGenerationBasePage(ModalReportGenerationPage modalPage) : base(modalPage, Color.White)
        {
            this.modalPage = modalPage;

            BackgroundColor = Color.White;
            // The root page draws its own toolbar, so the navigation bar is hidden for it.
            NavigationPage.SetHasNavigationBar(this.modalPage, false);
        }

        public virtual void GoBack() { }

        public virtual bool CanGoBack()
        {
            return false;
        }


        /// <summary>
        /// These expose the root page's buttons, not those of pages pushed later.
        /// </summary>
        public Button LeftButton => modalPage.LeftButton;

        public Button RightButton => modalPage.RightButton;

        /// <summary>
        /// Content page with a self-drawn toolbar; every pushed step and the root are instances of
        /// it.
        /// </summary>
        protected class ModalReportGenerationPage : ContentPage
        {
            private readonly View toolBar;
            private readonly Button rightButton;
            private readonly Button leftButton;
            private readonly Image leftAndroidImage;
            /// <summary>
            /// One recognizer is shared by the Android image and the toolbar's transparent overlay,
            /// so tapping either fires the same command.
            /// </summary>
            private readonly TapGestureRecognizer leftAndroidTapGestures;

            public ModalReportGenerationPage(View modalView) : this(modalView, string.Empty) { }

            public ModalReportGenerationPage(View modalView, string title)
            {

                // iOS uses a 45-unit toolbar and every other platform 55; the right button's
                // height uses the same value.
                int toolbarHeight = Device.RuntimePlatform == Device.iOS ? 45 : 55;

                NavigationPage.SetHasNavigationBar(this, false);

                BackgroundColor = Color.White;
                leftAndroidTapGestures = new TapGestureRecognizer();

                leftButton = new Button
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(10, 0, 0, 0),
                    BackgroundColor = Color.Transparent,
                    TextColor = Color.White

                };
                // The image exists only on Android; elsewhere leftAndroidImage stays null.
                if (Device.RuntimePlatform == Device.Android)
                {
                    leftAndroidImage = new Image()
                    {
                        Margin = new Thickness(15, 0, 0, 0),

                    };
                    leftAndroidImage.GestureRecognizers.Add(leftAndroidTapGestures);
                }

                var titleLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = title,
                    FontSize = 18,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontAttributes = FontAttributes.Bold

                };
                rightButton = new Button
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0, 0, 10, 0),
                    HeightRequest = toolbarHeight,
                    TextColor = Color.White,
                    BackgroundColor = Color.Transparent,

                };

                toolBar = MakeToolbar(titleLabel, toolbarHeight);
                // Row 0 sizes to the toolbar and row 1 takes all remaining height for the content
                // view.
                var layer = new Grid
                {
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition
                        {
                            Height = GridLength.Auto
                        },
                        new RowDefinition
                        {
                            Height = GridLength.Star
                        }
                    },

                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    Children =
                    {
                        {toolBar, 0, 0},
                        {modalView, 0, 1}
                    }
                };
                Content = layer;

            }


            private Grid MakeToolbar(Label titleLabel, int toolbarHeight)
            {
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {

                        new ColumnDefinition
                        {
                            // On Android the left column is a fixed 40 units wide, with the other
                            // four sharing the rest. Elsewhere all five columns are equal, so the
                            // title spanning three of them takes 60% of the width.
                            Width = Device.RuntimePlatform == Device.Android? 40: GridLength.Star
                        },
                        new ColumnDefinition
                        {
                            Width = GridLength.Star
                        },
                        new ColumnDefinition
                        {
                            Width = GridLength.Star
                        },
                        new ColumnDefinition
                        {
                            Width = GridLength.Star
                        },
                        new ColumnDefinition
                        {
                            Width = GridLength.Star
                        },
                       
                    },

                    HeightRequest = toolbarHeight,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = AlternateBarColor
                };
                // Transparent view with no content that only carries the shared tap recognizer.
                var contentGestures = new ContentView();
                contentGestures.GestureRecognizers.Add(leftAndroidTapGestures);

                if (Device.RuntimePlatform == Device.Android)
                {
                    grid.Children.Add(leftAndroidImage, 0, 0);

                    // The left padding shifts the title to the right of the fixed-width image
                    // column.
                    titleLabel.Padding = new Thickness(30, 0, 0, 0);
                }
                else
                {
                    grid.Padding = new Thickness(0, 30, 0, 0); // Status Bar covering the toolbar.
                    grid.Children.Add(leftButton, 0, 0);
                }

                // The title spans columns 1 to 3 and the right button sits in column 4.
                grid.Children.Add(titleLabel, 1, 0);
                Grid.SetColumnSpan(titleLabel, 3);
                grid.Children.Add(rightButton, 4, 0);
                // Added last and spanning columns 0 and 1, so the overlay sits above the left
                // control and gives a wider tap target.
                grid.Children.Add(contentGestures, 0, 0);
                Grid.SetColumnSpan(contentGestures, 2);
                return grid;
            }

            /// <summary>
            /// The setter hands the assignment to RunOnUiThread, so reading the getter straight
            /// after may still return the old value.
            /// </summary>
            public ICommand RightCommand
            {
                get => rightButton.Command;

                set => TaskRunner.Current.RunOnUiThread(() =>
                    rightButton.Command = value);
            }

            public ICommand LeftCommand
            {
                get => leftButton.Command;

                // Assigns the same command to the text button and to the shared tap recognizer, so
                // the overlay triggers it on iOS as well.
                set => TaskRunner.Current.RunOnUiThread(() =>
                {
                    leftButton.Command = value;
                    leftAndroidTapGestures.Command = value;
                });
            }

            public string RightText
            {
                get => rightButton.Text;

                set => TaskRunner.Current.RunOnUiThread(() =>
                    rightButton.Text = value);
            }

            public string LeftText
            {
                get => leftButton.Text;

                set => TaskRunner.Current.RunOnUiThread(() =>
                    leftButton.Text = value);
            }


            public Color ToolbarColor
            {
                get => toolBar.BackgroundColor;

                set => TaskRunner.Current.RunOnUiThread(() =>
                    toolBar.BackgroundColor = value);
            }

            /// <summary>
            /// Sets only the tap recognizer, leaving the iOS text button's command unchanged.
            /// </summary>
            public ICommand LeftAndroidCommand
            {
                get => leftAndroidTapGestures.Command;

                set => TaskRunner.Current.RunOnUiThread(() =>
                    leftAndroidTapGestures.Command = value);
            }

            /// <summary>
            /// Unlike the other setters this one assigns directly, and it requires the Android-only
            /// image; SetCurrentModelView calls it only in its Android branch.
            /// </summary>
            public ImageSource LeftAndroidImage { set => leftAndroidImage.Source = value; }

            public FileImageSource RightButtonImage { set => rightButton.Image = value; }

            public FileImageSource LeftButtonImage { set => leftButton.Image = value; }

            public Button LeftButton => leftButton;
            public Button RightButton => rightButton;
        }
    }
}
