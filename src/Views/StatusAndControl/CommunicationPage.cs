/*
 * Builds a page that lists network communications and filters them with three badges: all, RF and
 * wired. The constructor reads the RF and wired counts from NornetixService, builds the badges,
 * the title label and the list, and then loads the first list. Each badge tap writes the shared
 * type field, turns the tapped badge green, grays the others through badgesDefaultColor, and
 * reloads through loadListViewComponents, which asks the view model for items of that type.
 * Tapping a row pushes a detail page for its node. The back button stops the app's running task
 * and pushes the system selection page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using ZalleDex.Controls.Badge;
using ZalleDex.Controls.MenuLayout;
using ZalleDex.Helpers;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Models;
using ZalleDex.ViewCells;
using ZalleDex.ViewModels.StatusAndControl;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalleDex.Views.StatusAndControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunicationPage : ContentPage
    {
        ListView listViewCommunication;
        /// <summary>
        /// This is a cast of BindingContext, so it is null whenever the binding context is not a
        /// CommunicationViewModel; loadListViewComponents checks for that.
        /// </summary>
        CommunicationViewModel ViewModel => BindingContext as CommunicationViewModel;
        /// <summary>
        /// Holds the current filter. The badge handlers write it and loadListViewComponents reads
        /// it, so it must be set before each reload.
        /// </summary>
        NodeTypes.NodeNetwork type;
        Forms9Patch.Label labelSecondTitle;
        /// <summary>
        /// Collects the three badges so that badgesDefaultColor can gray out every badge except the
        /// selected one.
        /// </summary>
        List<Badge> badgeList;
        Badge badgeAll;
        Badge badgeRF;
        Badge badgeWired;

        public CommunicationPage()
        {
            InitializeComponent();
            BindingContext = new CommunicationViewModel();
            badgeList = new List<Badge>();

            // SEGMENT
            int rfValue = NornetixService.Instance.GetNetworkStatistics()[NodeTypes.NodeNetwork.RF];
            int WiredValue = NornetixService.Instance.GetNetworkStatistics()[NodeTypes.NodeNetwork.WI];
            // The All badge shows the sum, so 3 RF and 5 wired nodes show 8. The three counts are
            // read once here and captured by the tap handlers, so badge texts and titles keep
            // these values until the page is rebuilt.
            int totalValue = rfValue + WiredValue;
            type = NodeTypes.NodeNetwork.ALL;

            StackLayout segmentContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                MinimumHeightRequest = 80,
                HeightRequest = 80
            };

            StackLayout bagdeSegmentContainer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 20,
                BackgroundColor = Color.Transparent
            };

            // Only this badge starts green, because type starts as ALL.
            badgeAll = Helpers.Controls.CreateBadge(80, 16, string.Format(ZalleDex.Resources.AppResources.CommunicationPageBadgeAll, totalValue), NornetixColor.Green, LayoutOptions.Center);
            badgeAll.HeightRequest = 80; badgeAll.WidthRequest = 80;
            // Type is assigned before loadListViewComponents runs, so the reload filters by the
            // badge that was just tapped.
            badgeAll.Tapped += (s, e) =>
            {
                type = NodeTypes.NodeNetwork.ALL;
                labelSecondTitle.Text = string.Format(ZalleDex.Resources.AppResources.CommunicationPageBadgeAllTitle, totalValue);
                badgeAll.BoxColor = NornetixColor.Green;
                // The tapped badge is passed as the one to skip, so it keeps the green set on the
                // line before while the other two turn gray.
                badgesDefaultColor(badgeAll);
                loadListViewComponents();
            };
            badgeList.Add(badgeAll);

            badgeRF = Helpers.Controls.CreateBadge(80, 16, string.Format(ZalleDex.Resources.AppResources.CommunicationPageBadgeRF, rfValue), NornetixColor.ButtonGray, LayoutOptions.Center);
            badgeRF.HeightRequest = 80; badgeRF.WidthRequest = 80;
            badgeRF.Tapped += (s, e) =>
            {
                type = NodeTypes.NodeNetwork.RF;
                labelSecondTitle.Text = string.Format(ZalleDex.Resources.AppResources.CommunicationPageBadgeRFTitle, rfValue);
                badgeRF.BoxColor = NornetixColor.Green;
                badgesDefaultColor(badgeRF);
                loadListViewComponents();
            };
            badgeList.Add(badgeRF);

            badgeWired = Helpers.Controls.CreateBadge(80, 16, string.Format(ZalleDex.Resources.AppResources.CommunicationPageBadgeWired, WiredValue), NornetixColor.ButtonGray, LayoutOptions.Center);
            badgeWired.HeightRequest = 80; badgeWired.WidthRequest = 80;
            badgeWired.Tapped += (s, e) =>
            {
                type = NodeTypes.NodeNetwork.WI;
                labelSecondTitle.Text = string.Format(ZalleDex.Resources.AppResources.CommunicationPageBadgeWiredTitle, WiredValue);
                badgeWired.BoxColor = NornetixColor.Green;
                badgesDefaultColor(badgeWired);
                loadListViewComponents();
            };
            badgeList.Add(badgeWired);

            bagdeSegmentContainer.Children.Add(badgeAll);
            bagdeSegmentContainer.Children.Add(badgeRF);
            bagdeSegmentContainer.Children.Add(badgeWired);

            segmentContainer.Children.Add(bagdeSegmentContainer);

            StackLayout titleLabels = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical
            };

            // Type is still ALL at this point, so the first branch is taken and the page opens
            // with the All title and the total count.
            labelSecondTitle = new Forms9Patch.Label
            {
                HtmlText = type == NodeTypes.NodeNetwork.ALL ? string.Format(ZalleDex.Resources.AppResources.CommunicationPageBadgeAllTitle, totalValue) : type == NodeTypes.NodeNetwork.RF ? string.Format(ZalleDex.Resources.AppResources.CommunicationPageBadgeRFTitle, rfValue) : string.Format(ZalleDex.Resources.AppResources.CommunicationPageBadgeWired, WiredValue),
                FontAttributes = FontAttributes.Bold,
                FontSize = 22,
                TextColor = NornetixColor.Green,
                Margin = new Thickness(20, 10, 0, 0)
            };
            labelSecondTitle.AdjustFontSize();

            // Visibility is set again after each load, to the view model's IsNotBusy value.
            listViewCommunication = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = new DataTemplate(typeof(CommunicationViewCell)),
                HasUnevenRows = true,
                IsVisible = ViewModel.IsBusy,
                SeparatorVisibility = SeparatorVisibility.None
            };
            listViewCommunication.ItemAppearing += listViewCommunication_ItemAppearing;
            // The selection is cleared at once so that no row stays highlighted; navigation is
            // handled by ItemTapped instead.
            listViewCommunication.ItemSelected += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
            };
            listViewCommunication.ItemTapped += listViewCommunication_ItemTapped;

            titleLabels.Children.Add(labelSecondTitle);
            titleLabels.Children.Add(listViewCommunication);

            StackLayout bodyStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical
            };
            bodyStack.Children.Add(segmentContainer);
            bodyStack.Children.Add(titleLabels);
            // This must run after listViewCommunication is created, because loadListViewComponents
            // assigns its ItemsSource.
            loadListViewComponents();

            // Check device orientation and render desired layout.
            if (DependencyService.Get<Interfaces.IDeviceOrientation>().GetOrientation() == Interfaces.DeviceOrientations.Portrait)
            {
                // In portrait, iOS wraps the body in a ScrollView with a 5-unit top margin while
                // other platforms use the stack directly; landscape always scrolls.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    MenuLayout menu = new MenuLayout(new ScrollView { Margin = new Thickness(0, 5, 0, 0), Content = bodyStack }, this, ZalleDex.Resources.AppResources.CommunicationPageTitle, NornetixColor.Black, PageSegmentUserType.InstallerUser);
                    Content = menu;
                }
                else
                {
                    MenuLayout menu = new MenuLayout(bodyStack, this, ZalleDex.Resources.AppResources.CommunicationPageTitle, NornetixColor.Black, PageSegmentUserType.InstallerUser);
                    Content = menu;
                }
            }
            else
            {
                MenuLayout menu = new MenuLayout(new ScrollView { Margin = new Thickness(0, 5, 0, 0), Content = bodyStack }, this, ZalleDex.Resources.AppResources.CommunicationPageTitle, NornetixColor.Black, PageSegmentUserType.InstallerUser);
                Content = menu;
            }

            BackgroundColor = Color.White;
        }

        async void listViewCommunication_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on null or non-Communication items are ignored, so the cast below cannot fail.
            if (e.Item == null || !(e.Item is Communication))
                return;

            // The loading dialog stays up until PushAsync completes and is closed when the using
            // block disposes it.
            using (UserDialogs.Instance.Loading(ZalleDex.Resources.AppResources.ApplicationLoading))
            {
                var detailPage = new CommunicationDetailPage(((Communication)e.Item).NodeID);
                NavigationPage.SetHasNavigationBar(detailPage, false);
                await Navigation.PushAsync(detailPage);
            }
        }

        /// <summary>
        /// Sizes the list to fit all of its rows at 150 units each, so 4 items give a height of
        /// 600. This runs again for every row that appears.
        /// </summary>
        void listViewCommunication_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var listview = sender as ListView;
            if ((ObservableCollection<Communication>)listview.ItemsSource != null)
            {
                listview.HeightRequest = ((ObservableCollection<Communication>)listview.ItemsSource).Count * 150;
            }
        }

        async void loadListViewComponents()
        {
            // Returns without loading when there is no view model, when CanLoadMore is false, or
            // when a load is already running. A badge tap made during a load therefore changes
            // type but does not reload.
            if (ViewModel == null || !ViewModel.CanLoadMore || ViewModel.IsBusy)
                return;

            // Copies the view model's busy flag onto the page before and after the awaited load.
            this.IsBusy = ViewModel.IsBusy;

            using (UserDialogs.Instance.Loading(ZalleDex.Resources.AppResources.ApplicationLoading))
            {
                // Awaits the items for the current filter and replaces the whole ItemsSource, so
                // earlier rows are not kept.
                listViewCommunication.ItemsSource = await ViewModel.ExecuteLoadItems(type);
                listViewCommunication.IsVisible = ViewModel.IsNotBusy;
            }

            this.IsBusy = ViewModel.IsBusy;
        }

        protected internal void badgesDefaultColor(Badge element)
        {
            // Compares each badge with the tapped one by reference and skips only that badge.
            foreach (Badge w in badgeList.Where(w => w != element))
            {
                w.BoxColor = NornetixColor.ButtonGray;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Stops the app-wide running task before leaving the page.
            App.RunningTask.Stop();

            // Pushes the next page on the main thread without animation, so it is added on top of
            // the stack instead of popping this page.
            Device.BeginInvokeOnMainThread(async () => {
                await Navigation.PushAsync(new ChooseSystemPage(), false);
            });

            // Returning true consumes the back press, so the platform's default pop does not
            // happen.
            return true;
        }
    }
}
