using ZalleDex.Controls.MenuLayout;
using ZalleDex.Controls.NornetixNotification;
using ZalleDex.Resources;
using ZalleDex.ViewModels.Notifications;
using static ZalleDex.Helpers.Constants;
using Xamarin.Forms;

namespace ZalleDex.Views.Notifications
{
    /// <summary>
    /// The unit's notifications: a summary of how many errors, warnings and informations there
    /// are, then one row per notification with its icon and text.
    /// </summary>
    public class NotificationsPage : ContentPage
    {
        NotificationsViewModel ViewModel => BindingContext as NotificationsViewModel;

        public NotificationsPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = new NotificationsViewModel();
            BackgroundColor = Color.White;

            Device.BeginInvokeOnMainThread(Init);
        }

        /// <summary>Shows the unit's file as it is now; the periodic refresh calls it.</summary>
        public void Refresh() => Init();

        private async void Init()
        {
            var notifications = await ViewModel.ExecuteLoadItems();

            var stack = new StackLayout { Spacing = 10, Margin = new Thickness(20, 0, 20, 10) };
            stack.Children.Add(Helpers.Controls.CreateHtmlLabel(ViewModel.DescriptionText, NornetixColor.Black, FontAttributes.None, 16));
            foreach (NornetixNotification notification in notifications)
            {
                stack.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        new Image { Source = notification.Icon, WidthRequest = 30, HeightRequest = 30 },
                        Helpers.Controls.CreateHtmlLabel(notification.Text, NornetixColor.TextGray, FontAttributes.None, 16)
                    }
                });
            }

            Content = new MenuLayout(new ScrollView { Content = stack }, this, AppResources.MenuLayoutNotifications, NornetixColor.Green, PageSegmentUserType.EndUser) { ShowTopMenu = false };
        }
    }
}
