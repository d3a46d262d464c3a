/*
 * Builds a settings TableSection from a section view model, turning each field view model into a
 * control wrapped in a UserPreferencesField row, chosen by the field's Type. Interactive controls
 * (button, entry, list, pickers, switch) write user changes into the field's Value property. The
 * pickers and the switch also listen to the field's PropertyChanged and copy later model changes
 * back into the control. All those handlers share the section view model's Resetting flag, which
 * is set while a control is updated from the model so that the control's own change event does not
 * write the value back. Callers read the finished section through GetTableSection.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using FipMobile.Files;
using FipMobile.Ui.Controls;
using FipMobile.ViewModels;
using Ralsanex.Mvvm;
using FipMobile.Files.UserPrefs;
using Xamarin.Essentials;
using Ralsanex.Fip.Api;
using SkiaSharp;
using Ralsanex.Fip.Resources.Properties;
using System.Security.Cryptography;
using Ralsanex.Fip2;

namespace FipMobile.Ui.Views
{
    public class UserPreferencesSection
    {
        /// <summary>
        /// Created once in the constructor and never replaced. Rows are appended in the order of
        /// the view model's Fields, and GetTableSection returns this same instance.
        /// </summary>
        private readonly TableSection _section;

        public TableSection GetTableSection()
        {
            return _section;
        }
        /// <summary>
        /// isSmallScreenSize only changes the DoubleLabelCommand and DoubleLabelCommandPhone rows,
        /// shrinking their labels to the Small size.
        /// </summary>
        public UserPreferencesSection(UserPreferencesSectionViewModel userPreferencesSectionViewModel, Boolean isSmallScreenSize = false)
        {
            // On iOS and WPF the Name becomes the section title. On every other platform it is
            // added as a first medium-blue TextCell row, so the fields there start one row lower.
            // A null Name gives an untitled section with no heading row.
            if (userPreferencesSectionViewModel.Name != null)
            {
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        _section = new TableSection { Title = userPreferencesSectionViewModel.Name };
                        break;
                    case Device.WPF:
                        _section = new TableSection { Title = userPreferencesSectionViewModel.Name };
                        break;
                    default:
                        _section = new TableSection { new TextCell { Text = userPreferencesSectionViewModel.Name, TextColor = Styles.DORLEREXMediumBlue } };
                        break;
                }
            }
            else
            {
                _section = new TableSection();
            }

            // Without Fields the section keeps only what the Name step put in it, which may be
            // nothing at all.
            if (userPreferencesSectionViewModel.Fields == null)
            {
                return;
            }

            foreach (var userPreferencesFieldViewModel in userPreferencesSectionViewModel.Fields)
            {
                // A Type not listed here adds no row, so that field is left out of the section
                // without any error.
                switch (userPreferencesFieldViewModel.Type)
                {
                    // Each click reads the current Value, unboxes it as bool and writes back its
                    // negation, so true becomes false. Value must therefore hold a bool for this
                    // type. Unlike most types, IsEnabled is set on the row here rather than on the
                    // button.
                    case UserPreferencesFieldType.Button:
                        var button = new Button();
                        button.Clicked += (sender, eventArgs) =>
                        {
                            userPreferencesFieldViewModel.SetValue(UserPreferencesFieldViewModel<bool>.ValueProperty, !(bool)userPreferencesFieldViewModel.GetValue(UserPreferencesFieldViewModel<bool>.ValueProperty));
                        };
                        button.HorizontalOptions = LayoutOptions.Fill;
                        button.Text = userPreferencesFieldViewModel.Text;
                        button.TextColor = userPreferencesFieldViewModel.TextColor;
                        {
                            var tableSection = new UserPreferencesField(button, userPreferencesFieldViewModel) { Height = 65 };
                            tableSection.IsEnabled = userPreferencesFieldViewModel.IsEnable;
                            _section.Add(tableSection);
                        }
                        break;
                    case UserPreferencesFieldType.Command:
                        // Shows Text only, and no event is attached to the label in this method.
                        var label = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, Text = userPreferencesFieldViewModel.Text, TextColor = userPreferencesFieldViewModel.TextColor };
                        label.IsEnabled = userPreferencesFieldViewModel.IsEnable;
                        _section.Add(new UserPreferencesField(label, userPreferencesFieldViewModel));
                        break;
                    case UserPreferencesFieldType.DoubleLabel:
                    case UserPreferencesFieldType.DoubleLabelCommandVersion:
                        // The right-hand label is bound to SecondText with the field as its
                        // binding context, so it follows later changes of SecondText. The left
                        // label's Text is copied once when the row is built.
                        var textLabel = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, Text = userPreferencesFieldViewModel.Text, TextColor = userPreferencesFieldViewModel.TextColor };
                        var secondLabel = new Label { HorizontalOptions = LayoutOptions.End, TextColor = userPreferencesFieldViewModel.TextColor };
                        secondLabel.BindingContext = userPreferencesFieldViewModel;
                        secondLabel.SetBinding(Label.TextProperty, "SecondText");
                        var stackLayout = new StackLayout
                        {
                            Children = { textLabel, secondLabel },
                            Orientation = StackOrientation.Horizontal
                        };
                        stackLayout.IsEnabled = userPreferencesFieldViewModel.IsEnable;
                        _section.Add(new UserPreferencesField(stackLayout, userPreferencesFieldViewModel));
                        break;
                    case UserPreferencesFieldType.DoubleLabelCommand:
                    case UserPreferencesFieldType.DoubleLabelCommandPhone:
                        // Here both texts are copied once at build time, so a later change of
                        // SecondText is not shown, unlike the bound DoubleLabel row.
                        var firstLabel = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, Text = userPreferencesFieldViewModel.Text, TextColor = userPreferencesFieldViewModel.TextColor, HorizontalTextAlignment = TextAlignment.Start };
                        var thirdLabel = new Label { HorizontalOptions = LayoutOptions.EndAndExpand, Text = userPreferencesFieldViewModel.SecondText, TextColor = userPreferencesFieldViewModel.TextColor, HorizontalTextAlignment = TextAlignment.End };
                        // Only these two types react to isSmallScreenSize, setting both labels to
                        // the platform's Small size.
                        if (isSmallScreenSize)
                        {
                            firstLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                            thirdLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                        }
                        var stackContainer = new StackLayout
                        {
                            Children = { firstLabel, thirdLabel },
                            Orientation = StackOrientation.Horizontal
                        };
                        stackContainer.IsEnabled = userPreferencesFieldViewModel.IsEnable;
                        _section.Add(new UserPreferencesField(stackContainer, userPreferencesFieldViewModel));
                        break;
                    case UserPreferencesFieldType.DoubleLabelUri:
                        // Same layout as the copied double label, but the row is told to fill and
                        // expand across the available width.
                        var inputLabel = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, Text = userPreferencesFieldViewModel.Text, TextColor = userPreferencesFieldViewModel.TextColor };
                        var secondInputLabel = new Label { HorizontalOptions = LayoutOptions.End, Text = userPreferencesFieldViewModel.SecondText, TextColor = userPreferencesFieldViewModel.TextColor };
                        var stackLayoutUri = new StackLayout
                        {
                            Children = { inputLabel, secondInputLabel },
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Orientation = StackOrientation.Horizontal
                        };
                        stackLayoutUri.IsEnabled = userPreferencesFieldViewModel.IsEnable;
                        _section.Add(new UserPreferencesField(stackLayoutUri, userPreferencesFieldViewModel));
                        break;
                    case UserPreferencesFieldType.Entry:
                        // The starting text is copied from Value, and every text change writes
                        // NewTextValue back. Nothing here listens to the model, so a later change
                        // of Value is not shown in the entry.
                        var entry = new Entry
                        {
                            Text = (string)userPreferencesFieldViewModel.GetValue(UserPreferencesFieldViewModel<string>.ValueProperty)
                        };
                        entry.TextChanged += (sender, eventArgs) =>
                        {
                            userPreferencesFieldViewModel.SetValue(UserPreferencesFieldViewModel<string>.ValueProperty, eventArgs.NewTextValue);
                        };
                        entry.TextColor = userPreferencesFieldViewModel.TextColor;
                        entry.IsEnabled = userPreferencesFieldViewModel.IsEnable;
                        _section.Add(new UserPreferencesField(entry, userPreferencesFieldViewModel));
                        break;
                    case UserPreferencesFieldType.HeaderLabel:
                        var headerLabel = new Label { Text = userPreferencesFieldViewModel.Text, TextColor = userPreferencesFieldViewModel.TextColor };
                        headerLabel.IsEnabled = userPreferencesFieldViewModel.IsEnable;
                        _section.Add(new UserPreferencesField(headerLabel, userPreferencesFieldViewModel));
                        break;
                    case UserPreferencesFieldType.Label:
                        var textInputLabel = new Label { Text = userPreferencesFieldViewModel.Text, TextColor = userPreferencesFieldViewModel.TextColor };
                        textInputLabel.IsEnabled = userPreferencesFieldViewModel.IsEnable;
                        _section.Add(new UserPreferencesField(textInputLabel, userPreferencesFieldViewModel));
                        break;
                    case UserPreferencesFieldType.ListView:
                        // Data must be a List<string> for the cast to succeed. A selection stores
                        // the selected item itself, not its index, into Value.
                        var listView = new ListView
                        {
                            ItemsSource = (List<string>)userPreferencesFieldViewModel.Data
                        };
                        listView.ItemSelected += (sender, eventArgs) =>
                        {
                            userPreferencesFieldViewModel.SetValue(UserPreferencesFieldViewModel<object>.ValueProperty, eventArgs.SelectedItem);
                        };
                        listView.SelectedItem = userPreferencesFieldViewModel.GetValue(UserPreferencesFieldViewModel<object>.ValueProperty);
                        listView.IsEnabled = userPreferencesFieldViewModel.IsEnable;
                        _section.Add(new UserPreferencesField(listView, userPreferencesFieldViewModel));
                        break;
                    case UserPreferencesFieldType.Picker:
                        // Items come from Data, which must be a List<string>. The starting
                        // SelectedIndex is read from Value as an int before the change handler is
                        // attached, so setting it does not write back into Value.
                        var picker = new Picker();
                        foreach (string item in (List<string>)userPreferencesFieldViewModel.Data)
                        {
                            picker.Items.Add(item);
                        }
                        picker.SelectedIndex = (int)userPreferencesFieldViewModel.GetValue(UserPreferencesFieldViewModel<int>.ValueProperty);
                        picker.SelectedIndexChanged += (sender, eventArgs) =>
                        {
                            // Skipped while the model is pushing a value into the control, so the
                            // change is not echoed back into Value.
                            if (userPreferencesSectionViewModel.Resetting)
                            {
                                return;
                            }
                            
                            // Clearing the items resets SelectedIndex to -1 and raises this event
                            // with no items left. This check stops that -1 from being stored in
                            // Value.
                            if (picker.Items.Count > 0)
                            {
                                userPreferencesFieldViewModel.SetValue(UserPreferencesFieldViewModel<int>.ValueProperty, picker.SelectedIndex);
                            }
                        };
                        picker.Title = userPreferencesFieldViewModel.Text;

                        // When Data changes, the items are rebuilt and the first entry is
                        // selected. Value is then set from SelectedIndex, so it holds whatever
                        // index the picker accepted, normally 0. When Value changes, the picker is
                        // moved to the new index with Resetting held true, so the handler above
                        // does not write it back.
                        userPreferencesFieldViewModel.PropertyChanged += (sender, eventArgs) =>
                        {
                            if (eventArgs.PropertyName.Equals(UserPreferencesFieldViewModel.DataProperty.PropertyName))
                            {
                                picker.Items.Clear();
                                foreach (string item in (List<string>)userPreferencesFieldViewModel.Data)
                                {
                                    picker.Items.Add(item);
                                }
                                picker.SelectedIndex = 0;
                                userPreferencesFieldViewModel.SetValue(UserPreferencesFieldViewModel<int>.ValueProperty, picker.SelectedIndex);
                            }
                            else if (eventArgs.PropertyName.Equals(UserPreferencesFieldViewModel<int>.ValueProperty.PropertyName))
                            {
                                // Resetting belongs to the section view model, not to this field,
                                // so while it is true the change handlers of every picker and
                                // switch in the section ignore their events.
                                userPreferencesSectionViewModel.Resetting = true;
                                picker.SelectedIndex = (int)userPreferencesFieldViewModel.GetValue(UserPreferencesFieldViewModel<int>.ValueProperty);
                                userPreferencesSectionViewModel.Resetting = false;
                            }
                        };
                        // Picker rows get a fixed height of 90. IsEnabled is set on the row rather
                        // than on the picker.
                        var pickerTableSection = new UserPreferencesField(picker, userPreferencesFieldViewModel) { Height = 90 };
                        pickerTableSection.IsEnabled = userPreferencesFieldViewModel.IsEnable;
                        _section.Add(pickerTableSection);
                        break;
                    case UserPreferencesFieldType.PickerWithNote:
                        // Declared null before the handler below because the handler captures it.
                        // It is only assigned once the row exists, and the handler checks for null
                        // before using it.
                        UserPreferencesField pickerWithNoteSection = null;
                        Picker pickerWithNote = new Picker();
                        Label pickerWithNoteLabel = new Label { Text = userPreferencesFieldViewModel.NoteText, TextColor = userPreferencesFieldViewModel.TextColor };
                        pickerWithNoteLabel.IsEnabled = userPreferencesFieldViewModel.IsEnable;
                        // The note's visibility starts from NoteVisible and is refreshed on every
                        // PropertyChanged of this field, whatever property changed.
                        pickerWithNoteLabel.IsVisible = userPreferencesFieldViewModel.NoteVisible;
                        foreach (string item in (List<string>)userPreferencesFieldViewModel.Data)
                        {
                            pickerWithNote.Items.Add(item);
                        }
                        pickerWithNote.SelectedIndex = (int)userPreferencesFieldViewModel.GetValue(UserPreferencesFieldViewModel<int>.ValueProperty);
                        // Same guard rules as the plain picker: no write while Resetting, and no
                        // write when the list is empty.
                        pickerWithNote.SelectedIndexChanged += (sender, eventArgs) =>
                        {
                            if (userPreferencesSectionViewModel.Resetting)
                            {
                                return;
                            }

                            if (pickerWithNote.Items.Count > 0)
                            {
                                userPreferencesFieldViewModel.SetValue(UserPreferencesFieldViewModel<int>.ValueProperty, pickerWithNote.SelectedIndex);
                            }
                        };
                        pickerWithNote.Title = userPreferencesFieldViewModel.Text;

                        userPreferencesFieldViewModel.PropertyChanged += (sender, eventArgs) =>
                        {
                            // Runs before the property checks so that any notification, including
                            // one for NoteVisible itself, shows or hides the note.
                            pickerWithNoteLabel.IsVisible = userPreferencesFieldViewModel.NoteVisible;
                            if (eventArgs.PropertyName.Equals(UserPreferencesFieldViewModel.DataProperty.PropertyName))
                            {
                                pickerWithNote.Items.Clear();
                                foreach (string item in (List<string>)userPreferencesFieldViewModel.Data)
                                {
                                    pickerWithNote.Items.Add(item);
                                }
                                pickerWithNote.SelectedIndex = 0;
                                userPreferencesFieldViewModel.SetValue(UserPreferencesFieldViewModel<int>.ValueProperty, pickerWithNote.SelectedIndex);
                            }
                            else if (eventArgs.PropertyName.Equals(UserPreferencesFieldViewModel<int>.ValueProperty.PropertyName))
                            {
                                userPreferencesSectionViewModel.Resetting = true;
                                pickerWithNote.SelectedIndex = (int)userPreferencesFieldViewModel.GetValue(UserPreferencesFieldViewModel<int>.ValueProperty);
                                userPreferencesSectionViewModel.Resetting = false;
                            }
                            if (pickerWithNoteSection != null)
                            {
                                // Removing and re-adding the row forces the table to lay it out
                                // again after the note appears or hides; it goes back at its
                                // earlier position in the section.
                                int pickerWithNoteIndex = _section.IndexOf(pickerWithNoteSection);
                                _section.Remove(pickerWithNoteSection);
                                _section.Insert(pickerWithNoteIndex, pickerWithNoteSection);
                            }
                        };
                        UserPreferencesField pickerWithNoteTableSection = new UserPreferencesField(pickerWithNote, userPreferencesFieldViewModel) { Height = 90 };
                        pickerWithNoteTableSection.IsEnabled = userPreferencesFieldViewModel.IsEnable;
                        // The picker and its note are stacked vertically, so the note appears
                        // under the picker inside a single row.
                        StackLayout pickerWithNoteStackLayout = new StackLayout
                        {
                            Children = { pickerWithNote, pickerWithNoteLabel },
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Orientation = StackOrientation.Vertical
                        };
                        // The stack is the row that goes into the section, and the relayout step
                        // in the handler moves this same instance.
                        pickerWithNoteSection = new UserPreferencesField(pickerWithNoteStackLayout, userPreferencesFieldViewModel);
                        _section.Add(pickerWithNoteSection);
                        break;
                    case UserPreferencesFieldType.Switch:
                        // The starting state is read from Value as a bool before Toggled is
                        // attached, so setting it does not write back.
                        var switchy = new Switch();
                        switchy.IsToggled = (bool)userPreferencesFieldViewModel.GetValue(UserPreferencesFieldViewModel<bool>.ValueProperty);
                        switchy.Toggled += (sender, eventArgs) =>
                        {
                            // Only real user toggles reach Value. A toggle caused by the model
                            // update below happens while Resetting is true and is ignored.
                            if (!userPreferencesSectionViewModel.Resetting)
                            {
                                userPreferencesFieldViewModel.SetValue(UserPreferencesFieldViewModel<bool>.ValueProperty, eventArgs.Value);
                            }
                        };
                        userPreferencesFieldViewModel.PropertyChanged += (sender, eventArgs) =>
                        {
                            // Only changes of Value move the switch; every other property
                            // notification is ignored.
                            if (!eventArgs.PropertyName.Equals(UserPreferencesFieldViewModel<bool>.ValueProperty.PropertyName))
                            {
                                return;
                            }

                            userPreferencesSectionViewModel.Resetting = true;
                            switchy.IsToggled = (bool)userPreferencesFieldViewModel.GetValue(UserPreferencesFieldViewModel<bool>.ValueProperty);
                            userPreferencesSectionViewModel.Resetting = false;
                        };
                        switchy.IsEnabled = userPreferencesFieldViewModel.IsEnable;
                        // Switch rows get a fixed height of 90, the same as the picker rows.
                        _section.Add(new UserPreferencesField(switchy, userPreferencesFieldViewModel) { Height = 90 });
                        break;
                    case UserPreferencesFieldType.Uri:
                        {
                            // Shows Text only, like the Command row. The braces scope label2 to
                            // this case.
                            var label2 = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, Text = userPreferencesFieldViewModel.Text, TextColor = userPreferencesFieldViewModel.TextColor };
                            label2.IsEnabled = userPreferencesFieldViewModel.IsEnable;
                            _section.Add(new UserPreferencesField(label2, userPreferencesFieldViewModel));
                        }
                        break;
                }
            }
        }
    }
}
