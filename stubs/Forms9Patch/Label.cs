// Small replacement for the Forms9Patch package (no registry serves it): only the members the app calls.
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Forms9Patch
{
    /// <summary>How a label shrinks its font to fit.</summary>
    public enum LabelFit { None, Width, Lines }

    /// <summary>
    /// A Xamarin.Forms label that also shows HtmlText, an HTML subset (b, strong, font color, br, sub,
    /// entities), rendered into FormattedText. Lines maps to MaxLines.
    /// </summary>
    public class Label : Xamarin.Forms.Label
    {
        public static readonly BindableProperty HtmlTextProperty = BindableProperty.Create(nameof(HtmlText),
            typeof(string), typeof(Label), null, propertyChanged: (b, o, n) => ((Label)b).RenderHtml());

        /// <summary>
        /// In this stub nothing reads Fit, so the font never shrinks, unlike Forms9Patch, whose
        /// Width and Lines fits shrink the font size until the text fits.
        /// </summary>
        public static readonly BindableProperty FitProperty = BindableProperty.Create(nameof(Fit),
            typeof(LabelFit), typeof(Label), LabelFit.None);

        public static readonly BindableProperty LinesProperty = BindableProperty.Create(nameof(Lines),
            typeof(int), typeof(Label), 0, propertyChanged: (b, o, n) => ((Label)b).MaxLines = (int)n > 0 ? (int)n : -1);

        public string HtmlText
        {
            get => (string)GetValue(HtmlTextProperty);
            set => SetValue(HtmlTextProperty, value);
        }

        /// <summary>Kept for the renderer; a text-only screen does not measure text.</summary>
        public LabelFit Fit
        {
            get => (LabelFit)GetValue(FitProperty);
            set => SetValue(FitProperty, value);
        }

        /// <summary>Maximum number of lines (0: no limit).</summary>
        public int Lines
        {
            get => (int)GetValue(LinesProperty);
            set => SetValue(LinesProperty, value);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == FontSizeProperty.PropertyName && !string.IsNullOrEmpty(HtmlText))
                RenderHtml();
        }

        static readonly Regex Tag = new Regex(@"<\s*(/?)\s*([a-zA-Z]+)([^>]*)>");
        static readonly Regex ColorAttribute = new Regex(@"color\s*=\s*[""']?([^""'\s>]+)", RegexOptions.IgnoreCase);

        void RenderHtml()
        {
            string html = HtmlText;
            if (string.IsNullOrEmpty(html))
            {
                FormattedText = null;
                return;
            }

            var formatted = new FormattedString();
            var text = new StringBuilder();
            var colors = new Stack<Color>();
            int bold = 0, sub = 0;

            void Flush()
            {
                if (text.Length == 0)
                    return;
                var span = new Span { Text = WebUtility.HtmlDecode(text.ToString()) };
                if (bold > 0)
                    span.FontAttributes = FontAttributes.Bold;
                if (colors.Count > 0)
                    span.TextColor = colors.Peek();
                if (sub > 0 && IsSet(FontSizeProperty) && FontSize > 0)
                    span.FontSize = FontSize * 0.7;
                formatted.Spans.Add(span);
                text.Clear();
            }

            int at = 0;
            foreach (Match tag in Tag.Matches(html))
            {
                text.Append(html, at, tag.Index - at);
                at = tag.Index + tag.Length;
                bool closing = tag.Groups[1].Length > 0;
                // Only br, b, strong, sub and font change the output here; any other tag, such as
                // i or u, which Forms9Patch renders as formatting, is dropped and its text stays
                // plain.
                switch (tag.Groups[2].Value.ToLowerInvariant())
                {
                    case "br":
                        text.Append('\n');
                        break;
                    case "b":
                    case "strong":
                        Flush();
                        bold = closing ? System.Math.Max(0, bold - 1) : bold + 1;
                        break;
                    case "sub":
                        Flush();
                        sub = closing ? System.Math.Max(0, sub - 1) : sub + 1;
                        break;
                    case "font":
                        Flush();
                        if (closing)
                        {
                            if (colors.Count > 0)
                                colors.Pop();
                        }
                        else
                        {
                            Match color = ColorAttribute.Match(tag.Groups[3].Value);
                            colors.Push(color.Success ? ParseColor(color.Groups[1].Value)
                                : colors.Count > 0 ? colors.Peek() : Color.Default);
                        }
                        break;
                }
            }
            text.Append(html, at, html.Length - at);
            Flush();
            FormattedText = formatted;
        }

        static Color ParseColor(string value)
        {
            try
            {
                return (Color)new ColorTypeConverter().ConvertFromInvariantString(value);
            }
            catch (System.InvalidOperationException)
            {
                return Color.Default;
            }
        }
    }
}
