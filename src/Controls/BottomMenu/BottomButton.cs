/*
 * Builds one tab button whose icon and text colours are recomputed from four stored colours each
 * time any of them or the selection changes, so the setters can be called in any order. A tap runs
 * the selection step first and then raises OnSelected. BottomMenu's OnSelected handler relies on
 * IsSelected already being true to clear the other buttons.
 */
using System;
using Xamarin.Forms;
using static ZalleDex.Helpers.Constants;

namespace ZalleDex.Controls.BottomMenu
{
    /// <summary>
    /// One button of the BottomMenu: an icon over a short text, in the Selected colours while
    /// IsSelected, with a red badge of BadgeText at its top right (hidden while it is empty or
    /// "0"). A tap selects it, unless AllowSelected is false, then raises OnSelected.
    /// </summary>
    public class BottomButton : ContentView
    {
        public static readonly BindableProperty BadgeTextProperty = BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(BottomButton), null);

        private readonly IconView _icon = new IconView { HeightRequest = 24, WidthRequest = 24, HorizontalOptions = LayoutOptions.Center };
        private readonly Label _label = new Label { FontSize = 10, HorizontalTextAlignment = TextAlignment.Center };
        /// <summary>
        /// Any colour that is never assigned keeps the struct's default value, and UpdateColors
        /// paints with that value.
        /// </summary>
        private Color _imageColor, _imageColorSelected, _textColor, _textColorSelected;
        private bool _isSelected;

        public event EventHandler OnSelected;

        public string BadgeText
        {
            get => (string)GetValue(BadgeTextProperty);
            set => SetValue(BadgeTextProperty, value);
        }

        public string Image
        {
            // Write-only; the string converts implicitly to an ImageSource.
            set => _icon.Source = value;
        }

        public string Text
        {
            get => _label.Text;
            set => _label.Text = value;
        }

        public Color ImageColor { set { _imageColor = value; UpdateColors(); } }
        public Color ImageColorSelected { set { _imageColorSelected = value; UpdateColors(); } }
        public Color TextColor { set { _textColor = value; UpdateColors(); } }
        public Color TextColorSelected { set { _textColorSelected = value; UpdateColors(); } }

        public bool IsSelected
        {
            get => _isSelected;
            // Colours are recomputed even when the value does not change.
            set { _isSelected = value; UpdateColors(); }
        }

        /// <summary>
        /// When false, a tap leaves the selection as it is but still raises OnSelected, so the
        /// button acts as a plain action. BottomMenu's OnSelected handler then returns early,
        /// because IsSelected stays false.
        /// </summary>
        public bool AllowSelected { get; set; } = true;

        public BottomButton()
        {
            var badge = new Badge.Badge(18, 10)
            {
                BoxColor = NornetixColor.Red,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            };
            // The badge follows BadgeText, so an empty value or "0" hides it.
            badge.SetBinding(Badge.Badge.TextProperty, new Binding(nameof(BadgeText), source: this));

            Padding = new Thickness(0, 6);
            // Both children share the grid's single cell, so the badge overlays the icon; its
            // End/Start options pin it to the top-right corner.
            Content = new Grid
            {
                Children =
                {
                    new StackLayout { Spacing = 2, Children = { _icon, _label } },
                    badge
                }
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // This must come before raising OnSelected, because BottomMenu's handler checks
                // IsSelected to decide whether to deselect the other buttons.
                if (AllowSelected)
                    IsSelected = true;
                OnSelected?.Invoke(this, EventArgs.Empty);
            };
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        private void UpdateColors()
        {
            _icon.Foreground = IsSelected ? _imageColorSelected : _imageColor;
            _label.TextColor = IsSelected ? _textColorSelected : _textColor;
        }
    }
}
