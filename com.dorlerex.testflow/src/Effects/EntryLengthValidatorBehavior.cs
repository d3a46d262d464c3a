/*
 * Keeps an Entry's text within MaxLength by watching each text change and restoring the previous
 * text when the new text is too long.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Effects
{
    public class EntryLengthValidatorBehavior : Behavior<Entry>
    {
        public int MaxLength { get; set; }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnEntryTextChanged;
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            // With MaxLength 5, typing a sixth character restores the previous five-character
            // text; if MaxLength is left at zero, any non-empty text is undone.
            if (entry.Text != null && entry.Text.Length > MaxLength)
            {
                //Set the value in case the OnTextChanged fires again.
                entry.TextChanged -= OnEntryTextChanged;
                entry.Text = e.OldTextValue;
                entry.TextChanged += OnEntryTextChanged;
            }
        }
    }
}
