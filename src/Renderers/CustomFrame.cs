/*
 * A ContentView that carries border width, outline colour and corner radius as bindable
 * properties, so they can be set from styles, XAML or bindings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZalleDex.Renderers
{
    public class CustomFrame : ContentView
    {
        public int BorderWidth
        {
            get { return (int)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }
        public Color OutlineColor
        {
            get { return (Color)GetValue(OutlineColorProperty); }
            set { SetValue(OutlineColorProperty, value); }
        }
        public int BorderRadius
        {
            get { return (int)GetValue(BorderRadiusProperty); }
            set { SetValue(BorderRadiusProperty, value); }
        }
        /// <summary>
        /// The defaults are radius 5, outline Color.Default and width 2. The name strings must
        /// match the wrapper properties for XAML to find them.
        /// </summary>
        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create("BorderRadius", typeof(int), typeof(CustomFrame), 5);
        public static readonly BindableProperty OutlineColorProperty = BindableProperty.Create("OutlineColor", typeof(Color), typeof(CustomFrame), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create("BorderWidth", typeof(int), typeof(CustomFrame), 2);

        public CustomFrame()
        {
            // The Size converts to a Thickness of 20 on the left and right and 20 on the top and
            // bottom.
            Padding = new Size(20, 20);
        }
    }
}
