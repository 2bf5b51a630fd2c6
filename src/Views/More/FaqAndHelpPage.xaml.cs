/*
 * Shows the FAQ and help page. After the XAML is loaded, a green navigation bar with the page
 * title and no bar button is added to stackNav. BtGoBack_Clicked pops this page off the navigation
 * stack.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Resources;
using ZalleDex.Controls.Navigation;
using static ZalleDex.Controls.Navigation.TitleBar;

namespace ZalleDex.Views.More
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaqAndHelpPage : ContentPage
    {
        public FaqAndHelpPage()
        {
            InitializeComponent();

            // Init is queued on the main thread rather than run inline, so the bar is added after
            // the constructor returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                Init();
            });
        }

        private void Init()
        {
            NavigationController Nav = new NavigationController();

            stackNav.Children.Add(Nav.CreateNav(this, BarBtnEnum.bbNone, AppResources.FaqAndHelpPageTitle, NornetixColor.Green));
        }

        void BtGoBack_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
