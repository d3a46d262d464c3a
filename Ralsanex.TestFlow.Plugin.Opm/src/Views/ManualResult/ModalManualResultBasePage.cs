/*
 * Supplies a navigation-page shell for modal manual-result screens. The caller's view is wrapped
 * in an inner ContentPage that hides the native navigation bar and draws its own toolbar above the
 * view. The toolbar grid holds a left control, a centred title and a right button. On Android the
 * left control is an image with a tap recognizer; elsewhere it is a text button. Subclasses pass
 * in the body view and title. The outer page exposes the two buttons, and the inner page's text,
 * command and colour setters push changes through TaskRunner onto the UI thread.
 */
using Plugin.Permissions;
using System.Windows.Input;
using Xamarin.Forms;
using Ralsanex.TestFlow.Plugin.Opm.Effects;
using Ralsanex.TestFlow.Plugin.Opm.Views.Controls;
using SystemTask = System.Threading.Tasks.Task;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.ManualResult
{
    /// <summary>
    /// The protected constructor chains to the private one, so the inner page is built and handed
    /// to the base navigation page first.
    /// </summary>
    public abstract class ModalManualResultBasePage : CustomNavigationPage
    {


        private readonly ModalManualResultPage modalPage;
        protected ModalManualResultBasePage(View modalView, string title) : this(new ModalManualResultPage(modalView, title))
        {
            // Runs after the private constructor, so the padding effect is added once the inner
            // page is already in place.
            Effects.Add(new SafeAreaPaddingEffect(this, false));
        }
        private ModalManualResultBasePage(ModalManualResultPage modalPage) : base(modalPage, Color.White)
        {
            this.modalPage = modalPage;
            BackgroundColor = Color.White;
            // The inner page also hides its own bar, so the custom toolbar is the only header
            // shown.
            NavigationPage.SetHasNavigationBar(this.modalPage, false);

        }

        /// <summary>
        /// Returns the inner page's button itself, so callers can set its text, image or command
        /// directly and bypass the UI-thread setters.
        /// </summary>
        public Button LeftButton
        {
            get { return modalPage.LeftButton; }
        }

        public Button RightButton
        {
            get { return modalPage.RightButton; }
        }

        /// <summary>
        /// Nested page holding the toolbar and the body. Being protected, its type is visible only
        /// to subclasses.
        /// </summary>
        protected class ModalManualResultPage : ContentPage
        {
            private readonly View toolBar;
            private readonly Button rightButton;
            private readonly Button leftButton;
            private readonly Image leftAndroidImage;
            private readonly TapGestureRecognizer leftAndroidTapGestures;
            public ModalManualResultPage(View modalView, string title)
            {
                // The toolbar is 45 units tall on iOS and 55 elsewhere. The right button is given
                // the same height.
                int toolbarHeight = Device.RuntimePlatform == Device.iOS ? 45 : 55;

                NavigationPage.SetHasNavigationBar(this, false);

                BackgroundColor = Color.White;
                // This single recognizer serves both the Android image and the overlay added in
                // MakeToolbar, so one command reaches both.
                leftAndroidTapGestures = new TapGestureRecognizer();

                leftButton = new Button
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent,
                    TextColor = Color.White,
                    Padding = new Thickness(10, 0, 0, 0)
                };

                // Only Android creates the image. On other platforms leftAndroidImage stays null,
                // and setting LeftAndroidImage there throws.
                if (Device.RuntimePlatform == Device.Android)
                {
                    leftAndroidImage = new Image();
                    leftAndroidImage.Margin = new Thickness(15, 0, 0, 0);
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
                    FontAttributes = FontAttributes.Bold
                };

                rightButton = new Button
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = toolbarHeight,
                    TextColor = Color.White,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(0, 0, 10, 0)
                };



                // MakeToolbar reads the buttons, the Android image and the recognizer, so it must
                // run after they are built.
                toolBar = MakeToolbar(titleLabel, toolbarHeight);
                // Row 0 sizes to the toolbar, and row 1 gives the modal view all remaining height.
                Grid mainGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions = new RowDefinitionCollection{
                       new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Star },
                    },
                    RowSpacing = 0
                };

                if (Device.RuntimePlatform == Device.iOS)
                {
                    mainGrid.BackgroundColor = Color.FromHex("#f2f2f7");
                }

                mainGrid.Children.Add(toolBar, 0, 0);

                mainGrid.Children.Add(modalView, 0, 1);

                Content = mainGrid;
            }


            /// <summary>
            /// Lays out five columns. On Android the first is fixed at 40 units; elsewhere all five
            /// are equal stars. Column 0 holds the image on Android, or elsewhere the left button
            /// spanning two columns. The title spans columns 1 to 3, and the right button takes
            /// column 4.
            /// </summary>
            private Grid MakeToolbar(Label titleLabel, int toolbarHeight)
            {
                var toolbarGrid = new Grid
                {
                    HeightRequest = toolbarHeight,
                    ColumnDefinitions = new ColumnDefinitionCollection{
                        new ColumnDefinition {Width = Device.RuntimePlatform == Device.Android ? 40 : GridLength.Star },
                        new ColumnDefinition {Width = GridLength.Star },
                        new ColumnDefinition {Width = GridLength.Star },
                        new ColumnDefinition {Width = GridLength.Star },
                        new ColumnDefinition {Width = GridLength.Star }},
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                };
                // Added last, so it lies on top of columns 0 and 1 and its recognizer receives
                // taps there, including over the left button and the start of the title.
                var backgorunView = new ContentView();
                backgorunView.GestureRecognizers.Add(this.leftAndroidTapGestures);
                if (Device.RuntimePlatform == Device.Android)
                {
                    toolbarGrid.Children.Add(this.leftAndroidImage, 0, 0);
                    titleLabel.Padding = new Thickness(30, 0, 0, 0);
                    // Android uses the default bar colour and other platforms the alternate one.
                    // ToolbarColor can override either later.
                    toolbarGrid.BackgroundColor = CustomNavigationPage.DefaultBarColor;

                }
                else
                {
                    toolbarGrid.Padding = new Thickness(0, 30, 0, 0);
                    toolbarGrid.Children.Add(leftButton, 0, 0);
                    Grid.SetColumnSpan(leftButton, 2);
                    toolbarGrid.BackgroundColor = CustomNavigationPage.AlternateBarColor;
                }
                toolbarGrid.Children.Add(titleLabel, 1, 0);
                Grid.SetColumnSpan(titleLabel, 3);
                toolbarGrid.Children.Add(rightButton, 4, 0); ;

                toolbarGrid.Children.Add(backgorunView, 0, 0);
                Grid.SetColumnSpan(backgorunView, 2);
                return toolbarGrid;
            }

            public ICommand RightCommand
            {
                get
                {
                    return rightButton.Command;
                }
                set
                {
                    // Commands, texts and the toolbar colour are set through
                    // TaskRunner.Current.RunOnUiThread. The image setters further down assign
                    // directly.
                    Mvvm.TaskRunner.Current.RunOnUiThread(() =>
                  {
                      rightButton.Command = value;

                  });
                }
            }

            public ICommand LeftCommand
            {
                get
                {
                    return leftButton.Command;
                }
                set
                {
                    Mvvm.TaskRunner.Current.RunOnUiThread(() =>
                    {
                        leftButton.Command = value;
                        // The recognizer gets the same command, so the Android image and the
                        // overlay do what the button does.
                        leftAndroidTapGestures.Command = value;
                    });
                }
            }

            public string RightText
            {
                get
                {
                    return rightButton.Text;
                }
                set
                {
                    Mvvm.TaskRunner.Current.RunOnUiThread(() =>
                    {
                        rightButton.Text = value;
                        // On iOS, setting text also widens the right padding from 10 to 15.
                        if (Device.RuntimePlatform == Device.iOS) { rightButton.Padding = new Thickness(0, 0, 15, 0); }
                    });
                }
            }

            public string LeftText
            {
                get
                {
                    return leftButton.Text;
                }

                set
                {
                    Mvvm.TaskRunner.Current.RunOnUiThread(() =>
                    {
                        leftButton.Text = value;
                        // Replaces the initial 10-unit left padding with 15. LeftButtonImage sets
                        // 20 instead, so whichever setter runs last decides the padding.
                        leftButton.Padding = new Thickness(15, 0, 0, 0);
                    });
                }
            }

            public Color ToolbarColor
            {
                get
                {
                    // Reads the grid built by MakeToolbar, not a page-level colour.
                    return toolBar.BackgroundColor;
                }

                set
                {
                    Mvvm.TaskRunner.Current.RunOnUiThread(() =>
                    {
                        toolBar.BackgroundColor = value;

                    });
                }
            }

            public ICommand LeftAndroidCommand
            {
                get
                {
                    return leftAndroidTapGestures.Command;
                }
                set
                {
                    Mvvm.TaskRunner.Current.RunOnUiThread(() =>
                    {
                        // Changes only the recognizer and leaves leftButton's command as it was. A
                        // later LeftCommand set overwrites this value.
                        leftAndroidTapGestures.Command = value;

                    });
                }
            }

            public ImageSource LeftAndroidImage
            {
                set
                {
                    // Applied directly rather than through the UI thread, and throws off Android
                    // because the image was never created there.
                    leftAndroidImage.Source = value;
                }
            }

            public FileImageSource RightButtonImage
            {
                set
                {
                    rightButton.Image = value;
                }
            }

            public FileImageSource LeftButtonImage
            {
                set
                {
                    leftButton.Image = value;
                    // Setting an image also resets the left padding to 20.
                    leftButton.Padding = new Thickness(20, 0, 0, 0);
                }
            }


            public Button LeftButton
            {
                get
                {
                    return leftButton;
                }
            }

            public Button RightButton
            {
                get
                {
                    return rightButton;
                }
            }
        }
    }
}
