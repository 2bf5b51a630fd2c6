/*
 * Lists the zones returned by the service in a recycling ListView inside the end user menu layout.
 * Tapping a row pushes a ZoneDetailPage for that row's item. RefreshZones swaps in a fresh list
 * from the service, and pressing back asks whether to close the app.
 */
using ZalleDex.Controls.MenuLayout;
using ZalleDex.Interfaces;
using ZalleDex.Models;
using ZalleDex.Resources;
using ZalleDex.ViewCells;
using static ZalleDex.Helpers.Constants;
using Xamarin.Forms;

namespace ZalleDex.Views
{
    /// <summary>
    /// The end user's zones: one row per zone with its air quality and ventilation level; a tap
    /// opens the zone.
    /// </summary>
    public class ZonesPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor; RefreshZones only replaces its ItemsSource.
        /// </summary>
        private readonly ListView listZones;

        public ZonesPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.White;

            listZones = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = new DataTemplate(typeof(ZonesViewCell)),
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None
            };
            // Clears the selection so rows don't stay highlighted; the tap handler does the
            // navigation.
            listZones.ItemSelected += (sender, e) => { ((ListView)sender).SelectedItem = null; };
            listZones.ItemTapped += async (sender, e) =>
            {
                // The pattern match skips taps on items that are not ZoneListItem.
                if (e.Item is ZoneListItem zone)
                {
                    var page = new ZoneDetailPage(zone);
                    // ToPageWithoutNavigationBar only builds pages with new T(), so this page,
                    // which takes the zone, hides the bar itself.
                    NavigationPage.SetHasNavigationBar(page, false);
                    await Navigation.PushAsync(page);
                }
            };
            RefreshZones();

            Content = new MenuLayout(listZones, this, AppResources.ZonesPageTitle, NornetixColor.Green, PageSegmentUserType.EndUser);
        }

        public void RefreshZones()
        {
            listZones.ItemsSource = NornetixService.Instance.GetZones();
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert(AppResources.ApplicationAlert, AppResources.ApplicationExit, AppResources.ApplicationYes, AppResources.ApplicationNo))
                    DependencyService.Get<IMethodsPlatforms>()?.CloseApp();
            });
            return true;
        }
    }
}
