// Small replacement for the Forms9Patch package (no registry serves it): only the members the app calls.
using Xamarin.Forms;

namespace Forms9Patch
{
    /// <summary>A Xamarin.Forms stack layout with an outline (border) around it.</summary>
    public class StackLayout : Xamarin.Forms.StackLayout
    {
        public static readonly BindableProperty OutlineColorProperty = BindableProperty.Create(nameof(OutlineColor),
            typeof(Color), typeof(StackLayout), Color.Default);

        public static readonly BindableProperty OutlineWidthProperty = BindableProperty.Create(nameof(OutlineWidth),
            typeof(float), typeof(StackLayout), 0f);

        public static readonly BindableProperty OutlineRadiusProperty = BindableProperty.Create(nameof(OutlineRadius),
            typeof(float), typeof(StackLayout), 0f);

        public Color OutlineColor
        {
            get => (Color)GetValue(OutlineColorProperty);
            set => SetValue(OutlineColorProperty, value);
        }

        public float OutlineWidth
        {
            get => (float)GetValue(OutlineWidthProperty);
            set => SetValue(OutlineWidthProperty, value);
        }

        public float OutlineRadius
        {
            get => (float)GetValue(OutlineRadiusProperty);
            set => SetValue(OutlineRadiusProperty, value);
        }
    }

    /// <summary>A Xamarin.Forms frame whose outline is its border: OutlineColor is BorderColor, OutlineRadius is CornerRadius.</summary>
    public class Frame : Xamarin.Forms.Frame
    {
        public static readonly BindableProperty OutlineWidthProperty = BindableProperty.Create(nameof(OutlineWidth),
            typeof(float), typeof(Frame), 0f);

        public new Color OutlineColor
        {
            get => BorderColor;
            set => BorderColor = value;
        }

        public float OutlineWidth
        {
            get => (float)GetValue(OutlineWidthProperty);
            set => SetValue(OutlineWidthProperty, value);
        }

        public float OutlineRadius
        {
            get => CornerRadius;
            set => CornerRadius = value;
        }
    }

    /// <summary>A Xamarin.Forms image.</summary>
    public class Image : Xamarin.Forms.Image
    {
    }
}
