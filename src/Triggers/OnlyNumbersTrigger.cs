/*
 * Keeps an Entry's text limited to what int.TryParse accepts. Each text change is checked, and
 * invalid text is put back to the last accepted text.
 */
using Xamarin.Forms;

namespace ZalleDex.Triggers
{
    public class OnlyNumbersTrigger : TriggerAction<Entry>
    {
        private string _prevValue = string.Empty;

        public static EventTrigger GetTextChangedEvenTrigger()
        {
            var eventTrigger = new EventTrigger
            {
                Event = "TextChanged"
            };
            eventTrigger.Actions.Add(new OnlyNumbersTrigger());
            return eventTrigger;
        }

        protected override void Invoke(Entry entry)
        {
            int val;
            var isValid = int.TryParse(entry.Text, out val);

            // Blank or whitespace text is accepted and stored, so the field can be cleared. Typing
            // "12a" after "12" restores "12", as does a value past int's range.
            if (!string.IsNullOrWhiteSpace(entry.Text) && !isValid)
            {
                entry.Text = _prevValue;
                return;
            }
            _prevValue = entry.Text;
        }
    }
}
