using System;
using Xamarin.Forms;

namespace ZalleDex.Controls.Badge
{
    /// <summary>
    /// A round badge: a short white text on a RoundedBox of BoxColor, size units high. It hides
    /// while its text is empty or "0" and widens by a third for each character after the first.
    /// Tapped is a handler that callers assign or add to; once one is set, a tap on the badge
    /// calls it with the badge as sender.
    /// </summary>
    public class Badge : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Badge), null);
        public static readonly BindableProperty BoxColorProperty = BindableProperty.Create(nameof(BoxColor), typeof(Color), typeof(Badge), Color.Default);

        private EventHandler _tapped;
        private TapGestureRecognizer _tapGestureRecognizer;

        public RoundedBox Box { get; }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color BoxColor
        {
            get => (Color)GetValue(BoxColorProperty);
            set => SetValue(BoxColorProperty, value);
        }

        public EventHandler Tapped
        {
            get { return _tapped; }
            set
            {
                if (_tapGestureRecognizer == null)
                {
                    _tapGestureRecognizer = new TapGestureRecognizer();
                    _tapGestureRecognizer.Tapped += (s, e) => _tapped?.Invoke(this, e);
                    GestureRecognizers.Add(_tapGestureRecognizer);
                }
                _tapped = value;
            }
        }

        public Badge(double size, double fontSize)
        {
            HeightRequest = size;
            Box = new RoundedBox { CornerRadius = size / 2 };
            Box.SetBinding(BoxView.ColorProperty, new Binding(nameof(BoxColor), source: this));

            var label = new Label
            {
                TextColor = Color.White,
                FontSize = fontSize,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));

            Content = new Grid { Children = { Box, label } };

            SetBinding(IsVisibleProperty, new Binding(nameof(Text), converter: new BadgeVisibleValueConverter(), source: this));
            SetBinding(WidthRequestProperty, new Binding(nameof(Text), converter: new BadgeWidthConverter(size), source: this));
        }
    }
}
