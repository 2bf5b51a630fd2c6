using System;
using Xamarin.Forms;
using static ZalleDex.Helpers.Constants;

namespace ZalleDex.Controls.RadioButton
{
    /// <summary>
    /// One option of a BindableRadioGroup: a round mark (filled while Checked) before the option's
    /// content. Id is its index in the group (-1 before it joins one); a tap asks the group to check
    /// it.
    /// </summary>
    public class CustomRadioButton : ContentView
    {
        private readonly Label _mark = new Label { FontSize = 22, TextColor = NornetixColor.Green, VerticalOptions = LayoutOptions.Start };
        private bool _checked;

        public new int Id { get; set; } = -1;

        public bool Checked
        {
            get => _checked;
            set
            {
                _checked = value;
                _mark.Text = value ? "\u25C9" : "\u25CB";
            }
        }

        public event EventHandler Tapped;

        public CustomRadioButton(View content)
        {
            Checked = false;
            content.HorizontalOptions = LayoutOptions.FillAndExpand;
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 10, Children = { _mark, content } };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) => Tapped?.Invoke(this, EventArgs.Empty);
            GestureRecognizers.Add(tapGestureRecognizer);
        }
    }
}
