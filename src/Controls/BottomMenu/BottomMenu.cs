using Xamarin.Forms;

namespace ZalleDex.Controls.BottomMenu
{
    /// <summary>
    /// The bottom tab bar: its buttons side by side in equal columns under a thin top border. A
    /// button that becomes selected by a tap clears the selection of the others.
    /// </summary>
    public class BottomMenu : ContentView
    {
        private readonly BoxView _topBorder = new BoxView { HeightRequest = 1 };
        private readonly Grid _buttons = new Grid { ColumnSpacing = 0 };

        public Color TopBorderColor
        {
            get => _topBorder.Color;
            set => _topBorder.Color = value;
        }

        public BottomMenu()
        {
            Content = new StackLayout { Spacing = 0, Children = { _topBorder, _buttons } };
        }

        public void Add(BottomButton button)
        {
            _buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            _buttons.Children.Add(button, _buttons.ColumnDefinitions.Count - 1, 0);
            button.OnSelected += (s, e) =>
            {
                if (!button.IsSelected)
                    return;
                foreach (BottomButton other in _buttons.Children)
                    if (other != button)
                        other.IsSelected = false;
            };
        }
    }
}
