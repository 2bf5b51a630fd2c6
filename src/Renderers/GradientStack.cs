/*
 * A StackLayout with two plain colour properties; changing them raises no change notification.
 */
using Xamarin.Forms;

namespace ZalleDex.Renderers
{
    public class GradientStack : StackLayout
    {
        public Color StartColor { get; set; }
        public Color EndColor { get; set; }
    }
}
