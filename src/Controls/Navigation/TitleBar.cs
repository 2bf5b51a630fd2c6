using Xamarin.Forms;

namespace ZalleDex.Controls.Navigation
{
    /// <summary>
    /// The title bar the pages draw themselves: the title in the middle of a bar of BarColor, with
    /// the buttons that BarBtnEnum asks for. bbBack shows BtnBack on the left, which pops the page;
    /// bbLeftRight shows BtnLeft and BtnRight, whose Click the page handles.
    /// </summary>
    public class TitleBar : ContentView
    {
        public enum BarBtnEnum
        {
            bbNone = 0,
            bbBack = 1,
            bbLeftRight = 2
        }

        public enum BarAlignEnum
        {
            baTop
        }

        private readonly Label _title;

        public TitleBarButton BtnBack { get; }
        public TitleBarButton BtnLeft { get; }
        public TitleBarButton BtnRight { get; }

        public Color BarColor
        {
            get => BackgroundColor;
            set => BackgroundColor = value;
        }

        public string Title
        {
            get => _title.Text;
            set => _title.Text = value;
        }

        public TitleBar(Page page, BarBtnEnum buttons, BarAlignEnum align)
        {
            _title = new Label
            {
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 19,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            BtnBack = new TitleBarButton { IsVisible = (buttons & BarBtnEnum.bbBack) != 0 };
            BtnBack.Click += async (s, e) => await page.Navigation.PopAsync();
            BtnLeft = new TitleBarButton { IsVisible = (buttons & BarBtnEnum.bbLeftRight) != 0 };
            BtnRight = new TitleBarButton { IsVisible = (buttons & BarBtnEnum.bbLeftRight) != 0 };

            var grid = new Grid
            {
                HeightRequest = 50,
                Padding = new Thickness(8, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 40 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 40 }
                }
            };
            grid.Children.Add(BtnBack, 0, 0);
            grid.Children.Add(BtnLeft, 0, 0);
            grid.Children.Add(_title, 1, 0);
            grid.Children.Add(BtnRight, 2, 0);
            Content = grid;
        }
    }
}
