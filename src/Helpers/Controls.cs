using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ZalleDex.Controls;
using ZalleDex.Controls.Badge;
using ZalleDex.Controls.RadioButton;
using static ZalleDex.Helpers.Constants;

namespace ZalleDex.Helpers
{
    /// <summary>
    /// Builds the app's standard widgets. Font sizes pass through AdjustFontSize, as elsewhere.
    /// </summary>
    public static class Controls
    {
        /// <summary>
        /// A label that shows text as HTML (b, font color, br, ...).
        /// </summary>
        public static NornetixLabel CreateHtmlLabel(string text, Color textColor, FontAttributes fontAttributes = FontAttributes.None, double fontSize = 16)
        {
            var label = new NornetixLabel
            {
                HtmlText = text,
                TextColor = textColor,
                FontAttributes = fontAttributes,
                FontSize = fontSize
            };
            label.AdjustFontSize();
            return label;
        }

        /// <summary>
        /// A round badge size units high, e.g. (60, 40, "+") for the plus button of a value or
        /// (20, 10, "A") for a wizard sub-step.
        /// </summary>
        public static Badge CreateBadge(double size, double fontSize, string text, Color color, LayoutOptions? horizontalOptions = null)
        {
            var badge = new Badge(size, fontSize) { Text = text, BoxColor = color };
            if (horizontalOptions.HasValue)
                badge.HorizontalOptions = horizontalOptions.Value;
            return badge;
        }

        /// <summary>
        /// A filled button whose Tapped the caller handles. defalutFontSize (the callers' name) is
        /// the height it asks for.
        /// </summary>
        public static Forms9Patch.MaterialButton CreateButton(string text, Color textColor, FontAttributes fontAttributes, double fontSize, Color backgroundColor, Thickness margin = default(Thickness), double defalutFontSize = 40)
        {
            var button = new Forms9Patch.MaterialButton
            {
                Text = text,
                FontColor = textColor,
                FontAttributes = fontAttributes,
                FontSize = fontSize,
                BackgroundColor = backgroundColor,
                Margin = margin,
                HeightRequest = defalutFontSize
            };
            button.AdjustFontSize();
            return button;
        }

        /// <summary>
        /// The app's grey button with fully rounded ends.
        /// </summary>
        public static NoCapsButton CreateRoundedButton(string text)
        {
            var button = new NoCapsButton { Text = text };
            button.CornerRadius = (int)(button.HeightRequest / 2);
            return button;
        }

        /// <summary>
        /// A radio group with one option per item (the key as its title, the value, if any, under
        /// it), the option at selectedIndex checked; checkedChanged hears every later choice.
        /// </summary>
        public static BindableRadioGroup CreateRadioButtons<T>(List<KeyValuePair<T, T>> items, EventHandler<int> checkedChanged, int selectedIndex, BindableRadioGroupOrientation orientation) where T : Label
        {
            var group = new BindableRadioGroup(orientation);
            foreach (var item in items)
            {
                var option = new StackLayout { Spacing = 2, Children = { item.Key } };
                if (item.Value != null)
                    option.Children.Add(item.Value);
                group.Add(new CustomRadioButton(option));
            }
            group.Check(selectedIndex);
            group.CheckedChanged += checkedChanged;
            return group;
        }
    }
}
