/*
 * A content page that builds a top-aligned TitleBar for a given page and styles its buttons
 * according to the requested button flags. The TitleBar property stays null until CreateNav runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalleDex.Controls.Navigation
{
	public class NavigationController : ContentPage
	{
		private TitleBar _TitleBar;
		private TitleBar.BarBtnEnum _TypeButton;

		public TitleBar TitleBar
		{ 
			get { return _TitleBar; }
			set { _TitleBar = value; }
		}

		public TitleBar.BarBtnEnum TypeButton
		{ 
			get { return _TypeButton; }
			set { _TypeButton = value; }
		}

		public NavigationController()
		{
		}

		/// <summary>
		/// Each call creates a new TitleBar, replacing the stored TitleBar and TypeButton.
		/// </summary>
		public TitleBar CreateNav(Page page, TitleBar.BarBtnEnum typeButton, string Title, Xamarin.Forms.Color colorBar, Thickness? padding = null) {
			TitleBar = new TitleBar(page, typeButton, TitleBar.BarAlignEnum.baTop);
			TitleBar.BarColor = colorBar;
			TitleBar.Title = Title;

			TypeButton = typeButton;
			// bbBack is tested as a flag, so any combination that includes it takes this branch
			// and skips the left/right styling.
			if ((TypeButton & TitleBar.BarBtnEnum.bbBack) != 0) {
				TitleBar.BtnBack.BackgroundColor = Color.Transparent;
				TitleBar.BtnBack.Source = Device.RuntimePlatform == Device.iOS?"back.png":"ic_back.png";
			}
			else if (TypeButton == TitleBar.BarBtnEnum.bbLeftRight) {
				TitleBar.BtnLeft.BackgroundColor = Color.Transparent;
				TitleBar.BtnLeft.WidthRequest = 20;
				TitleBar.BtnLeft.HeightRequest = 20;
				TitleBar.BtnLeft.Source = "quit.png";
				// When no padding is passed, the left button gets an 8-unit left inset.
				TitleBar.BtnLeft.Padding = padding ?? new Thickness(8, 0, 0, 0);

				TitleBar.BtnRight.BackgroundColor = Color.Transparent;
				TitleBar.BtnRight.Source = "help_icon.png";
			}

			return TitleBar;
		}
	}
}
