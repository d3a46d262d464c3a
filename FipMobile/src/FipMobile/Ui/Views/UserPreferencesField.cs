/*
 * Wraps a given view in a list cell whose layout and tap behaviour depend on the view model's
 * field type. The constructor branches once on that type. Plain and header types get a padded
 * vertical stack. Command types get a horizontal row with a trailing image and a tap bound to a
 * command stored in the view model. URI types get the same row but open a URI on tap, and any
 * other type gets a caption label stacked above the view. The chosen stack is assigned to the
 * cell's View, so the cell is fully built on construction.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using FipMobile.Files.UserPrefs;
using FipMobile.ViewModels;

namespace FipMobile.Ui.Views
{
    public class UserPreferencesField : ViewCell
    {
        public UserPreferencesField(View view, UserPreferencesFieldViewModel userPreferencesFieldViewModel)
        {
            // Display-only types; of these, only DoubleLabelCommandVersion gets a tap handler
            // below.
            if (userPreferencesFieldViewModel.Type == UserPreferencesFieldType.Header
                || userPreferencesFieldViewModel.Type == UserPreferencesFieldType.DoubleLabel
                || userPreferencesFieldViewModel.Type == UserPreferencesFieldType.DoubleLabelCommandVersion
                || userPreferencesFieldViewModel.Type == UserPreferencesFieldType.HeaderLabel
                || userPreferencesFieldViewModel.Type == UserPreferencesFieldType.Label)
            {
                // Stays transparent unless the type is HeaderLabel, so only header labels get a
                // tinted background.
                var color = Color.Transparent;
                if(userPreferencesFieldViewModel.Type == UserPreferencesFieldType.HeaderLabel)
                {
                    // Components are given on a 0–255 scale and divided by 255 to reach the 0–1
                    // range FromRgba takes; alpha 25/255 is about 0.098, a faint overlay.
                    color = Color.FromRgba((double)147 / 255, (double)149 / 255, (double)152 / 255, (double)25 /255);
                }


                StackLayout stackLayout = new StackLayout
                {
                    BackgroundColor = color,
                    Children = { view },
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(15, 12, 15, 12),
                    Spacing = 0

                };

                if(userPreferencesFieldViewModel.Type == UserPreferencesFieldType.DoubleLabelCommandVersion)
                {
                    // The command is read from the view model once, here, so replacing the stored
                    // value later does not change what this tap runs.
                    Command command = (Command)userPreferencesFieldViewModel.GetValue(UserPreferencesFieldViewModel<Command>.ValueProperty);
                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer
                    {
                        Command = command
                    };

                    stackLayout.GestureRecognizers.Add(tapGestureRecognizer);

                }
               

                View = stackLayout;
            }
            else if (userPreferencesFieldViewModel.Type == UserPreferencesFieldType.Command 
            || userPreferencesFieldViewModel.Type == UserPreferencesFieldType.DoubleLabelCommand
            || userPreferencesFieldViewModel.Type == UserPreferencesFieldType.DoubleLabelCommandPhone)
            {
                var image = new Image
                {
                    HorizontalOptions = LayoutOptions.End,
                    Source = ImageSource.FromFile("ic_menu_next_medium_dorlerex_light_blue"),
                    VerticalOptions = LayoutOptions.Center
                };

                // FillAndExpand lets the view take the row's free width, which pushes the
                // End-aligned image to the right edge.
                view.HorizontalOptions = LayoutOptions.FillAndExpand;
                view.VerticalOptions = LayoutOptions.Center;

                // Left padding 15 lines the text up with the vertical layouts, while right padding
                // 5 keeps the image close to the edge.
                StackLayout stackLayout = new StackLayout
                {
                    Children = { view, image },
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(15, 5, 5, 5),
                    Spacing = 0
                };
                if(userPreferencesFieldViewModel.Type.Equals(UserPreferencesFieldType.DoubleLabelCommandPhone))
                {
                    // On iOS tablets this variant drops the image and uses the vertical padded
                    // layout instead; the view keeps the layout options set above.
                    if(Device.RuntimePlatform == Device.iOS
                    && Device.Idiom.Equals(TargetIdiom.Tablet))
                    {
                        stackLayout = new StackLayout
                        {
                            Children = { view },
                            Orientation = StackOrientation.Vertical,
                            Padding = new Thickness(15, 12, 15, 12),
                            Spacing = 0
                        };

                    }
                }
                

                // The tap is attached after the possible layout swap, so whichever stack ends up
                // as the cell's View receives it.
                Command command = (Command)userPreferencesFieldViewModel.GetValue(UserPreferencesFieldViewModel<Command>.ValueProperty);
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer
                {
                    Command = command
                };

                stackLayout.GestureRecognizers.Add(tapGestureRecognizer);

                View = stackLayout;
            }
            else if (userPreferencesFieldViewModel.Type == UserPreferencesFieldType.DoubleLabelUri
            || userPreferencesFieldViewModel.Type == UserPreferencesFieldType.Uri)
            {
                var image = new Image
                {
                    HorizontalOptions = LayoutOptions.End,
                    Source = ImageSource.FromFile("ic_menu_next_medium_dorlerex_light_blue"),
                    VerticalOptions = LayoutOptions.Center
                };

                view.HorizontalOptions = LayoutOptions.FillAndExpand;
                view.VerticalOptions = LayoutOptions.Center;

                // Same row as the command branch, except that 5 units separate the view from the
                // image.
                StackLayout stackLayout = new StackLayout
                {
                    Children = { view, image },
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(15, 5, 5, 5),
                    Spacing = 5
                };

                // The URI string is read when the row is tapped, not when the cell is built, so it
                // reflects the view model's value at tap time.
                Command command = new Command(() =>
                {
                    Launcher.OpenAsync(new System.Uri((string)userPreferencesFieldViewModel.GetValue(UserPreferencesFieldViewModel<string>.ValueProperty)));
                });

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer
                {
                    Command = command
                };

                stackLayout.GestureRecognizers.Add(tapGestureRecognizer);

                View = stackLayout;
            }
            else
            {
                // Fallback for any remaining type: the view model's Text and TextColor form a
                // caption label placed above the view, 12 units apart.
                var label = new Label()
                {
                    Text = userPreferencesFieldViewModel.Text,
                    TextColor = userPreferencesFieldViewModel.TextColor
                };

                StackLayout stackLayout = new StackLayout
                {
                    Children = { label, view },
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(15, 12, 15, 12),
                    Spacing = 12
                };

                View = stackLayout;
            }
            
        }
    }
}
