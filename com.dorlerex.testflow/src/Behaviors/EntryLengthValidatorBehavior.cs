/*
 * Limits an Entry's text to MaxLength characters by cutting the last character whenever an edit
 * makes the text too long.
 */
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Behaviors
{
    /// <summary>
    /// Behavior to enforce a maximum length on the input field.
    /// </summary>
    internal class EntryLengthValidatorBehavior : Behavior<Entry>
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
            var entry = (Entry) sender;
            // MaxLength defaults to 0, so any non-empty text is trimmed unless it is set.
            // Assigning Text raises TextChanged again, so pasting "abcdef" with MaxLength 4 trims
            // to "abcde", then to "abcd".
            if (entry.Text != null && entry.Text.Length > MaxLength)
            {
                var t = entry.Text;
                t = t.Remove(t.Length - 1); // remove last char
                entry.Text = t;
            }
        }
    }
}
