/*
 * Builds the table cells that each show one identification field as a two-column grid, with the
 * field's name on the left and a value view on the right. The static Create method picks the kind
 * of cell from the field's original model type and from its read-only and clickable flags. Each
 * subclass hands the generic base a factory that builds its right-hand view. The base runs that
 * factory inside its own constructor, so the factories are static and work only from the arguments
 * they capture. Enum cells write the picked item back into the view model's Value, while the other
 * cells only display it.
 */
#region using

using System;
using System.Windows.Input;
using FipMobile.Ui.Utilities;
using Ralsanex.Fip.Models.Identifications;
using Ralsanex.Fip.ViewModels.ViewModels.Identifications;
using Xamarin.Forms;

#endregion

namespace FipMobile.Ui.Controls.Identification
{
    /// <summary>
    /// Generic base that lays out the grid; TView is the type of the right-hand view, so subclasses
    /// get EditView typed without casts.
    /// </summary>
    internal abstract class IdentificationBaseCell<TView> : IdentificationBaseCell
        where TView : View
    {
        private readonly Grid _mainLayout;

        private readonly Picker _identifiersPicker;

        /// <summary>
        /// Set once in the constructor from the factory; subclasses use it after their base call
        /// returns, as the enum cell does to hook its event.
        /// </summary>
        protected TView EditView { get; private set; }

        /// <summary>
        /// createEditView is invoked during this constructor, before any subclass constructor body
        /// runs, which is why callers pass static factories instead of instance members.
        /// useSmallerText affects only the name label built here.
        /// </summary>
        protected IdentificationBaseCell(IdentificationFieldViewModel identificationField, Func<TView> createEditView, bool useSmallerText = false) : base(identificationField)
        {
            // Bindings created on this cell resolve against the field view model.
            BindingContext = IdentificationField;

            _mainLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15, 5, 15, 5)
            };
            // With isSamsung set, the label column gets 0.42 of the star width and the edit column
            // the remaining 0.58, and a single auto-height row is added.
            var isSamsung = true;
            var percentLabelWidth = isSamsung ? 0.42f : 0.38f;
            _mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(percentLabelWidth, GridUnitType.Star) });
            _mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1 - percentLabelWidth, GridUnitType.Star) });

            if (isSamsung)
            {
                _mainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            }

            View identifierView;
            // A picker of identifiers replaces the name label only when an identifier index is
            // selected (0 or more) and isSamsung is false.
            if (identificationField.SelectedIdentifier >= 0 && !isSamsung)
            {
                _identifiersPicker = new Picker();
                foreach (var item in identificationField.IdentifiersList)
                {
                    _identifiersPicker.Items.Add(item);
                }

                // The two-way binding keeps the picker's index and the view model's
                // SelectedIdentifier in step; the picker's BindingContext is set explicitly to the
                // field.
                _identifiersPicker.SetBinding(Picker.SelectedIndexProperty, IdentificationFieldViewModel.SelectedIdentifierProperty, BindingMode.TwoWay);
                _identifiersPicker.BindingContext = identificationField;

                identifierView = _identifiersPicker;
            }
            else
            {
                var label = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.Black,
                    Text = identificationField.Name,
                    VerticalOptions = LayoutOptions.Center
                };

                // Custom fields show their user-defined identifier instead of the name.
                if (identificationField.OriginalField.CustomField)
                {
                    label.Text = identificationField.CustomIdentifier;
                }

                if (useSmallerText)
                {
                    label.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                }

                identifierView = label;
            }

            EditView = createEditView.Invoke();
            // Editability is copied once at construction, not bound, so later changes to
            // IsEditable do not reach this view.
            EditView.IsEnabled = IdentificationField.IsEditable;

            if (identificationField.IsClickable)
            {
                // The recognizer's own BindingContext is the original model field, so the
                // "Command" path is looked up on that object rather than on the view model.
                var tapGestureRecognizer = new TapGestureRecognizer
                {
                    BindingContext = identificationField.OriginalField,
                };
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "Command");
                _mainLayout.GestureRecognizers.Add(tapGestureRecognizer);
            }

            // The name goes to column 0 and the edit view to column 1, both in row 0.
            _mainLayout.Children.Add(identifierView, 0, 0);
            _mainLayout.Children.Add(EditView, 1, 0);

            // Outside iPhone-class iOS devices, a fixed height of 45 is set only when the edit
            // view's runtime type is exactly Entry; a subclass of Entry does not match this type
            // comparison.
            if (!(Device.Idiom == TargetIdiom.Phone && Device.RuntimePlatform == Device.iOS))
            {
                if (EditView.GetType() == typeof(Entry))
                    Height = 45;
            }

            View = _mainLayout;
        }
    }

    /// <summary>
    /// Non-generic base, so callers can hold any kind of cell and read its Name.
    /// </summary>
    public abstract class IdentificationBaseCell : ViewCell
    {
        protected readonly IdentificationFieldViewModel IdentificationField;

        public string Name
        {
            get { return IdentificationField.Name; }
        }

        protected IdentificationBaseCell(IdentificationFieldViewModel identificationField)
        {
            IdentificationField = identificationField;
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins. Date fields always become
        /// read-only date cells even if editable, clickable read-only fields are checked before
        /// plain read-only ones, and enum pickers are used only for fields that are not read-only.
        /// For example, a read-only enum field gets an IdentificationReadOnlyCell. Only the
        /// clickable cell uses the command.
        /// </summary>
        public static IdentificationBaseCell Create(IdentificationFieldViewModel identificationField, ICommand command)
        {
            var dateField = identificationField.OriginalField as DateTimeIdentificationField;
            if (dateField != null)
            {
                return new IdentificationDateCell(identificationField, dateField);
            }

            if (identificationField.IsClickable && identificationField.IsReadOnly)
            {
                return new IdentificationReadOnlyClickableCell(identificationField, command);
            }

            if (identificationField.IsReadOnly)
            {
                return new IdentificationReadOnlyCell(identificationField);
            }

            var enumIdentificationField = identificationField.OriginalField as EnumIdentificationField;
            if (enumIdentificationField != null)
            {
                return new IdentificationEnumCell(identificationField, enumIdentificationField);
            }

            return new IdentificationStringCell(identificationField);
        }
    }

    /// <summary>
    /// Read-only cell whose text is the date as formatted here instead of the view model's Value.
    /// </summary>
    internal class IdentificationDateCell : IdentificationReadOnlyCell
    {
        public IdentificationDateCell(IdentificationFieldViewModel identificationField, DateTimeIdentificationField dateField) :
            base(identificationField, FormatDate(dateField))
        {
        }

        private static string FormatDate(DateTimeIdentificationField dateField)
        {
            // DateTime.MinValue is treated as no date and shows an empty label.
            if (dateField.DateTime == DateTime.MinValue)
            {
                return string.Empty;
            }

            // Converted to local time and shown as year-month-day with 24-hour time and seconds.
            return dateField.DateTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
        }
    }

    internal class IdentificationEnumCell : IdentificationBaseCell<Picker>
    {
        public IdentificationEnumCell(IdentificationFieldViewModel identificationField,
            EnumIdentificationField enumField)
            : base(identificationField, () => CreateEditView(identificationField, enumField))
        {
            // Subscribed only after the base constructor has already set the initial
            // SelectedIndex, so building the cell does not write back to Value.
            EditView.SelectedIndexChanged += EditViewOnSelectedIndexChanged;
        }

        private void EditViewOnSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            // A negative index means nothing is selected; Value is left unchanged then.
            if (EditView.SelectedIndex < 0)
            {
                return;
            }

            IdentificationField.Value = EditView.Items[EditView.SelectedIndex];
        }

        private static Picker CreateEditView(IdentificationFieldViewModel identificationField,
            EnumIdentificationField enumField)
        {
            var picker = new Picker
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Defaults to the first item, so a Value that is not among the possible values still
            // shows item 0; if a matching value appears twice, the later index wins.
            var selectedIndex = 0;
            foreach (var value in enumField.GetPossibleValues())
            {
                // Items.Count before the Add is the index the matching value is about to receive;
                // for example, a match on the third value gives 2.
                if (identificationField.Value == value)
                    selectedIndex = picker.Items.Count;

                picker.Items.Add(value);
            }

            picker.SelectedIndex = selectedIndex;
            return picker;
        }
    }

    /// <summary>
    /// Shows Value as grey text; the same small-text rule is passed to the base for the name label
    /// and applied here to the value label.
    /// </summary>
    internal class IdentificationReadOnlyCell : IdentificationBaseCell<Label>
    {
        public IdentificationReadOnlyCell(IdentificationFieldViewModel identificationField)
            : this(identificationField, identificationField.Value)
        {
        }

        /// <summary>
        /// This protected overload lets subclasses such as the date cell supply text that is
        /// already formatted.
        /// </summary>
        protected IdentificationReadOnlyCell(IdentificationFieldViewModel identificationField, string formattedValue)
            : base(identificationField, () => CreateEditView(formattedValue), UseSmallerText())
        {
        }

        private static Label CreateEditView(string value)
        {
            var label = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = value,
                TextColor = Styles.DORLEREXGray,
            };

            if (UseSmallerText())
            {
                label.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            }

            return label;
        }

        /// <summary>
        /// True only on phone-idiom devices running iOS; the same test is what skips the fixed
        /// height of 45 in the base.
        /// </summary>
        public static bool UseSmallerText()
        {
            return Device.Idiom == TargetIdiom.Phone && Device.RuntimePlatform == Device.iOS;
        }
    }

    /// <summary>
    /// Read-only value followed by an arrow image that runs the given command when tapped.
    /// </summary>
    internal class IdentificationReadOnlyClickableCell : IdentificationBaseCell<View>
    {
        public IdentificationReadOnlyClickableCell(IdentificationFieldViewModel identificationField, ICommand command)
            : this(identificationField, identificationField.Value, command)
        {
        }

        protected IdentificationReadOnlyClickableCell(IdentificationFieldViewModel identificationField, string formattedValue, ICommand command)
            : base(identificationField, () => CreateEditView(formattedValue, command), IdentificationReadOnlyCell.UseSmallerText())
        {
        }

        private static View CreateEditView(string value, ICommand command)
        {
            var label = new Label { HorizontalOptions = LayoutOptions.FillAndExpand,
                                    LineBreakMode = LineBreakMode.TailTruncation,
                                    Text = value,
                                    TextColor = Styles.DORLEREXGray,
                                    VerticalOptions = LayoutOptions.Center };

            if (IdentificationReadOnlyCell.UseSmallerText())
            {
                label.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            }

            // Empty text gets a bare label, with no arrow and no tap recognizer of its own.
            if (value.Length <= 0)
                return label;

            var plusIcon = new Image { HorizontalOptions = LayoutOptions.EndAndExpand,
                                       Source = "ic_menu_next_medium_thin_dorlerex_light_blue",
                                       VerticalOptions = LayoutOptions.Center };

            var stackLayout = new StackLayout();
            stackLayout.Children.Add(label);
            stackLayout.Children.Add(plusIcon);

            stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackLayout.Orientation = StackOrientation.Horizontal;
            stackLayout.Spacing = 5;
            stackLayout.VerticalOptions = LayoutOptions.Center;
            // Only this layout's recognizer runs the passed command; because this cell is created
            // only for clickable fields, the base grid also adds its own recognizer bound to the
            // original field's Command.
            stackLayout.GestureRecognizers.Clear();
            stackLayout.GestureRecognizers.Add(new TapGestureRecognizer { Command = command });

            return stackLayout;
        }
    }
}
