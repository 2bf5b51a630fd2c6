/*
 * Declares a ProgressBar subclass that adds nothing to ProgressBar.
 */
using Xamarin.Forms;

namespace ZalleDex.Renderers
{
    public class CustomProgressBar : ProgressBar
    {
        public CustomProgressBar() : base()
        {
        }
    }
}
