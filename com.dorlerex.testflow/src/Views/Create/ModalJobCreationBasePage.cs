/*
 * Builds a navigation container whose root page draws its own toolbar above a supplied view, with
 * the platform navigation bar hidden. The nested page type builds that toolbar, with a left button
 * (or a tappable image on Android), a centered title and a right button, and subclasses reuse it
 * for the pages they push. Command, text and toolbar color setters hand their work to TaskRunner
 * to run on the UI thread, while the image setters assign directly. Back navigation is declined
 * unless a subclass overrides GoBack and CanGoBack.
 */
using System.Windows.Input;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNGMobile.App.Effects;
using Ralsanex.TestFlowNGMobile.App.Views.Common;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views.Create
{
	public abstract class ModalJobCreationBasePage : CustomNavigationPage, IGoBackPage, IValidateGoBackPage
	{
		private readonly ModalJobCreationPage modalPage;

        /// <summary>
        /// Chains to the private constructor first, so modalPage is stored before the safe area
        /// effect is added.
        /// </summary>
        protected ModalJobCreationBasePage(View modalView, string title) : this(new ModalJobCreationPage(modalView, title))
		{
			Effects.Add(new SafeAreaPaddingEffect(this, false));
		}

		private ModalJobCreationBasePage(ModalJobCreationPage modalPage) : base(modalPage, Color.White)
		{
			this.modalPage = modalPage;
			BackgroundColor = Color.White;
			// The page constructor also hides its own bar; this sets it once more after the page
			// becomes the navigation root.
			NavigationPage.SetHasNavigationBar(this.modalPage, false);
		}

		public virtual void GoBack() {}

		/// <summary>
		/// Default answer: going back is not allowed.
		/// </summary>
		public virtual bool CanGoBack()
		{
			return false;
		}

		public Button LeftButton { get { return modalPage.LeftButton; } }

		public Button RightButton { get { return modalPage.RightButton; } }

		/// <summary>
		/// Full-screen page whose first row is the custom toolbar and whose second row is the
		/// supplied view.
		/// </summary>
		protected class ModalJobCreationPage : ContentPage
		{
			private readonly View toolBar;
			private readonly Button rightButton;
			private readonly Button leftButton;
			private readonly Image leftAndroidImage;
			/// <summary>
			/// One tap recognizer shared by the Android left image and the hidden overlay, so a tap
			/// on either runs the same command.
			/// </summary>
			private readonly TapGestureRecognizer leftAndroidTapGestures;

			public ModalJobCreationPage(View modalView) : this(modalView, string.Empty)
			{

			}

			public ModalJobCreationPage(View modalView, string title)
			{
				// Toolbar height of 45 on iOS and 55 on every other platform; the right button
				// uses the same height.
				var toolBarHeight = Device.RuntimePlatform == Device.iOS ? 45 : 55; 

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

				// The left image exists only on Android and stays null elsewhere, so code that
				// uses it must run only on Android.
				if (Device.RuntimePlatform == Device.Android)
				{
					leftAndroidImage = new Image
					{
						Margin = new Thickness(15, 0, 0, 0)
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
					FontAttributes = FontAttributes.Bold
				};

				rightButton = new Button
				{
					HorizontalOptions = LayoutOptions.EndAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Padding = new Thickness(0, 0, 10, 0),
					HeightRequest = toolBarHeight,
					TextColor = Color.White,
					BackgroundColor = Color.Transparent,
				};

				toolBar = MakeToolbar(titleLabel, toolBarHeight);

				// Toolbar row sized to its content; the supplied view fills the remaining height.
				Grid grid = new Grid
				{
					RowDefinitions =
						{
							new RowDefinition {Height = GridLength.Auto},
							new RowDefinition {Height = GridLength.Star}
						},
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					RowSpacing = 0
				};

				grid.Children.Add(toolBar, 0, 0);
				grid.Children.Add(modalView, 0, 1);

				Content = grid;
			}

			/// <summary>
			/// Five columns; on Android the first is a fixed 40 units for the image, otherwise all
			/// five share the width equally. The title spans columns 1 to 3 and the right button
			/// takes column 4, so on iOS each takes a fifth: title three fifths, right button one.
			/// </summary>
			private Grid MakeToolbar(Label titleLabel, int toolbarHeight)
			{
				var grid = new Grid
				{
					HeightRequest = toolbarHeight,
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = Device.RuntimePlatform == Device.Android ? 40 : GridLength.Star },
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
					},
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Start,
					BackgroundColor = CustomNavigationPage.DefaultBarColor
				};

                // Transparent overlay carrying the shared tap recognizer. Added last in cell 0,0
                // and spanning two columns, it sits above the left control and the first title
                // column. Taps there go to it, and LeftCommand sets its command too.
                var hiddenLayoutForGestures = new ContentView
                {
                    GestureRecognizers =
                    {
                        leftAndroidTapGestures
                    }
                };

				if (Device.RuntimePlatform == Device.Android)
				{
					grid.Children.Add(leftAndroidImage, 0, 0);
				}
				else
				{
					grid.Padding = new Thickness(0, 30, 0, 0); // Header for both Home and Training context, padding to move the buttons
					grid.Children.Add(leftButton, 0, 0);
				}
				grid.Children.Add(titleLabel, 1, 0);
				Grid.SetColumnSpan(titleLabel, 3);
				grid.Children.Add(rightButton, 4, 0);
                grid.Children.Add(hiddenLayoutForGestures, 0, 0);
				Grid.SetColumnSpan(hiddenLayoutForGestures, 2);

				return grid;
			}

			/// <summary>
			/// Setters pass the assignment to TaskRunner to run on the UI thread, so callers off
			/// that thread can set these values.
			/// </summary>
			public ICommand RightCommand
			{
				get { return rightButton.Command; }
				set
				{
					TaskRunner.Current.RunOnUiThread(() =>
					{
						rightButton.Command = value;
					});
				}
			}

			public ICommand LeftCommand
			{
				get { return leftButton.Command; }
				set
				{
					TaskRunner.Current.RunOnUiThread(() =>
						{
							leftButton.Command = value;
							// The shared tap recognizer gets the same command, so the overlay also
							// triggers it on iOS.
							leftAndroidTapGestures.Command = value;
						});
				}
			}

			public string RightText
			{
				get { return rightButton.Text; }
				set
				{
					TaskRunner.Current.RunOnUiThread(() =>
					{
						rightButton.Text = value;
					});
				}
			}

			public string LeftText
			{
				get { return leftButton.Text; }
				set
				{
					TaskRunner.Current.RunOnUiThread(() =>
					{
						leftButton.Text = value;
					});
				}
			}

			public Color ToolbarColor
			{
				get { return toolBar.BackgroundColor; }
				set
				{
					TaskRunner.Current.RunOnUiThread(() =>
					{
						toolBar.BackgroundColor = value;
					});
				}
			}

				public ICommand LeftAndroidCommand
		{
			get { return leftAndroidTapGestures.Command; }
			set
			{
				TaskRunner.Current.RunOnUiThread(() =>
					{
						leftAndroidTapGestures.Command = value;
					});
			}
		}

		/// <summary>
		/// Assigns directly and needs the Android-only image. SetCurrentModelView calls it only in
		/// its Android branch.
		/// </summary>
		public ImageSource LeftAndroidImage
		{
			set
			{
				leftAndroidImage.Source = value;
			}
		}

			/// <summary>
			/// Unlike the command and text setters, the image setters are not routed through
			/// TaskRunner.
			/// </summary>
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
				}
			}

			public Button LeftButton { get { return leftButton; } }

			public Button RightButton { get { return rightButton; } }
		}
	}
}
