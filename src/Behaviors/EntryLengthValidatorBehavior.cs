/*
 * Attached to an Entry, this behavior handles each text change and cuts text longer than MaxLength
 * back to its first MaxLength characters.
 */
using Xamarin.Forms;

namespace ZalleDex.Behaviors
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

            if (entry.Text != null && entry.Text.Length > MaxLength)
            {
                string entryText = entry.Text;
                // Remove keeps the first MaxLength characters; for example, MaxLength 3 turns
                // "12345" into "123". Writing the text back raises TextChanged again, but the
                // length check then fails, so it does not loop.
                entryText = entryText.Remove(MaxLength);
                entry.Text = entryText;
            }
        }
    }
}
