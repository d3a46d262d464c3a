/*
 * A text cell for one identification field; the base cell builds the cell around the entry made
 * here, and the entry's two-way binding writes typed text into the field's Value.
 */
#region using

using Ralsanex.Fip.ViewModels.ViewModels.Identifications;
using Xamarin.Forms;

#endregion

namespace FipMobile.Ui.Controls.Identification
{
    /// <summary>
    /// An editable text identifier: the entry writes its text into the field.
    /// </summary>
    internal class IdentificationStringCell : IdentificationBaseCell<Entry>
    {
        public IdentificationStringCell(IdentificationFieldViewModel identificationField)
            : base(identificationField, CreateEditView)
        {
        }

        private static Entry CreateEditView()
        {
            var entry = new Entry
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The path is resolved against the entry's binding context, so the field's value shows
            // in the entry and each edit goes back to it.
            entry.SetBinding(Entry.TextProperty, nameof(IdentificationFieldViewModel.Value), BindingMode.TwoWay);
            return entry;
        }
    }
}
