using Xamarin.Forms;

namespace ZalleDex.Controls
{
    /// <summary>
    /// An icon image drawn in one colour: Foreground is the tint the platform paints the icon in.
    /// </summary>
    public class IconView : Image
    {
        public static readonly BindableProperty ForegroundProperty = BindableProperty.Create(nameof(Foreground), typeof(Color), typeof(IconView), Color.Default);

        public Color Foreground
        {
            get => (Color)GetValue(ForegroundProperty);
            set => SetValue(ForegroundProperty, value);
        }
    }
}
