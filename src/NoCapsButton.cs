/*
 * Sets up a button with fixed gray styling and a fixed size, then rescales its font for the
 * current display.
 */
using static ZalleDex.Helpers.Constants;
using Xamarin.Forms;

namespace ZalleDex
{
    public class NoCapsButton : Button
    {
        public NoCapsButton()
        {
            this.TextColor = NornetixColor.TextGray;
            this.BorderWidth = 1;
            this.BorderColor = NornetixColor.BorderGray;
            this.BackgroundColor = NornetixColor.LightGray;
            this.HeightRequest = 45;
            this.FontSize = 16;
            // Must run after FontSize is set, since it offsets the current value by scale factor;
            // for example, factor 3 turns 16 into 15.
            this.AdjustFontSize();
        }
    }
}
