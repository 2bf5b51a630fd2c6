/*
 * Shows the known systems in a list, filters them by a search bar, opens a popup to add one by
 * hand, and on a tap makes that system the active box and moves to the next page. The constructor
 * hands setup to Init on the main thread, which stops any running background task, builds the view
 * model, the custom title bar and the list template, then loads the systems. Only after that first
 * load does it subscribe to the "Delete" message, which reloads the list. OnAppearing and
 * OnDisappearing then keep that subscription on while the page is visible and off while it is
 * hidden.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

using Xamarin.Forms;

using Rg.Plugins.Popup.Services;
using Newtonsoft.Json;
using ZalleDex.Interfaces;
using Acr.UserDialogs;
using ZalleDex.Extensions;
using ZalleDex.ViewModels;

namespace ZalleDex.Views
{
	public partial class ChooseSystemPage : ContentPage
	{
        /// <summary>
        /// Returns null until Init sets BindingContext, so every member that uses it relies on Init
        /// having run.
        /// </summary>
        ChooseSystemPageViewModel ViewModel => BindingContext as ChooseSystemPageViewModel;

        /// <summary>
        /// Set only after the first load; OnAppearing checks it so it does not subscribe to
        /// "Delete" before Init has.
        /// </summary>
        bool _initialLoadDone;

        public ChooseSystemPage ()
		{
			InitializeComponent();

            // Init is async void and queued, so the constructor returns before setup and loading
            // finish.
            Device.BeginInvokeOnMainThread(() =>
            {
                Init();
            });
		}

        async void Init()
        {
            if (App.RunningTask.IsTaskRunning)
            {
                App.RunningTask.Stop();
            }

            NornetixService.Instance.isOnline = true;

            BindingContext = new ChooseSystemPageViewModel();

            if (Device.RuntimePlatform == Device.iOS)
                systemSearchBar.BackgroundColor = Helpers.Constants.NornetixColor.Green;

            NavigationPage.SetHasNavigationBar(this, false);
            Controls.Navigation.NavigationController navigation = new Controls.Navigation.NavigationController();
            StackNav.Children.Add(navigation.CreateNav(this, Controls.Navigation.TitleBar.BarBtnEnum.bbNone, ZalleDex.Resources.AppResources.ChooseSystemPageTitle, Helpers.Constants.NornetixColor.Green));

            listView.ItemTemplate = new DataTemplate(typeof(ViewCells.ChooseSystemViewCell));

            addSystemBtn.Clicked += LaunchAddSystemView;
            addSystemBtn.FontSize = 16;
            addSystemBtn.AdjustFontSize();

            if (Device.RuntimePlatform == Device.iOS)
                ChooseSystemStack.Padding = new Thickness(20, 10, 20, 20);

            // Awaited before the flag is set and the subscription made, so a "Delete" message
            // cannot start a second load during the first.
            await ViewModel.ExecuteLoadCommand();
            _initialLoadDone = true;

            MessagingCenter.Subscribe<ChooseSystemPage>(this, "Delete", async (sender) =>
            {
                await ViewModel.ExecuteLoadCommand();
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_initialLoadDone)
            {
                // Unsubscribing first keeps at most one handler for this page, however often the
                // page appears.
                MessagingCenter.Unsubscribe<ChooseSystemPage>(this, "Delete");
                MessagingCenter.Subscribe<ChooseSystemPage>(this, "Delete", async (sender) =>
                {
                    await ViewModel.ExecuteLoadCommand();
                });
            }
        }

        protected override void OnDisappearing()
        {
            // While the page is hidden, "Delete" messages no longer reload this list.
            MessagingCenter.Unsubscribe<ChooseSystemPage>(this, "Delete");
            base.OnDisappearing();
        }

        private async void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Ignores taps on anything that is not a SystemItem.
            if (e.Item == null || !(e.Item is SystemItem))
                return;

            using (UserDialogs.Instance.Loading(ZalleDex.Resources.AppResources.ApplicationLoading))
            {
                SystemItem systemBox = e.Item as SystemItem;
                // These shared values tell the pages opened next which box to talk to.
                Helpers.Constants.Network.BoxNetworkIPAddress = systemBox.SystemIP;
                Helpers.Constants.Network.BoxUniqueID = systemBox.SystemUniqueID;

                // Creates the file when there is none or it has no profiles. If this box's ID has
                // a profile, the file is refreshed with the new IP only when the box is online. An
                // offline box keeps its stored IP. An unknown ID gets a new file.
                if (!NornetixService.Instance.NornetixJSONExists || NornetixService.Instance.NornetixJSONList.Profiles == null)
                {
                    await NornetixService.Instance.CreateFile();
                }
                else if (NornetixService.Instance.NornetixJSONList.Profiles != null && NornetixService.Instance.NornetixJSONList.Profiles.ContainsKey(systemBox.SystemUniqueID))
                {
                    if (systemBox.SystemIsOnline)
                    {
                        NornetixService.Instance.NornetixJSON.IPAddress = systemBox.SystemIP;
                        await NornetixService.Instance.RefreshFile();
                    }
                }
                else
                    await NornetixService.Instance.CreateFile();

                NornetixService.Instance.isOnline = systemBox.SystemIsOnline;

                // Installer users go to configuration, all other users to status.
                if (App.IsInstallerUser)
                    await this.Navigation.ToPageWithoutNavigationBar<SystemConfigurationPage>();
                else
                {
                    await this.Navigation.ToPageWithoutNavigationBar<StatusPage>();
                }
            }
        }

        /// <summary>
        /// Clears the selection so no row stays highlighted after a tap.
        /// </summary>
        private void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        private async void LaunchAddSystemView(object sender, EventArgs e)
        {
            await PopupNavigation.PushAsync(new Views.Initial.ChooseSystemManualPopup(), true);
        }

        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var filter = e.NewTextValue;

            // Nothing is filtered until a list is shown.
            if (listView.ItemsSource != null)
            {
                listView.BeginRefresh();
                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    // Restores the binding to the full collection instead of a fixed list, so
                    // later changes to SystemItems show again.
                    listView.SetBinding(ListView.ItemsSourceProperty, "SystemItems");
                }
                else
                {
                    // Replaces the binding with a case-insensitive match on title or description,
                    // so "office" matches "Office 2".
                    listView.ItemsSource = ViewModel.SystemItems.Where((l) => (l.SystemTitle.ToLower().Contains(filter.ToLower()) || (l.SystemDescription.ToLower().Contains(filter.ToLower()))));
                }
                listView.EndRefresh();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The app closes only if the user confirms and the platform provides an
                // IMethodsPlatforms service.
                if (await DisplayAlert(ZalleDex.Resources.AppResources.ApplicationAlert, ZalleDex.Resources.AppResources.ApplicationExit, ZalleDex.Resources.AppResources.ApplicationYes, ZalleDex.Resources.AppResources.ApplicationNo))
                {
                    var appClosable = DependencyService.Get<IMethodsPlatforms>();
                    appClosable?.CloseApp();
                }
            });

            // Returning true stops the default back navigation, whatever the user answers.
            return true;
        }
    }
}
