/*
 * Declares two Entry subclasses that add no members and keep all of Entry's behaviour.
 */
using Xamarin.Forms;

namespace ZalleDex.Renderers
{
    public class CustomEntry : Entry
    {
        public CustomEntry() : base()
        {

        }
    }

    public class EntryNumeric : Entry
    {
        public EntryNumeric()
        {

        }
    }
}
