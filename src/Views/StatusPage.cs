/*
 * Builds the end user's home page after its view model loads. It shows the name and description
 * labels, the air quality circles, the status and the last update, inside the end user menu
 * layout. Creating the page starts the app's periodic task if it is not already running. Refresh
 * reruns Init, which replaces all of the content. Pressing back asks whether to close the app.
 */
using System;
using ZalleDex.Controls.MenuLayout;
using ZalleDex.Controls.ZoneStatus;
using ZalleDex.Extensions;
using ZalleDex.Interfaces;
using ZalleDex.Resources;
using ZalleDex.ViewModels;
using static ZalleDex.Helpers.Constants;
using Xamarin.Forms;

namespace ZalleDex.Views
{
    /// <summary>
    /// The end user's home: the unit's name, its overall, CO2 and humidity air quality in circles,
    /// the system status and the time of the last update. A tap on a circle opens the zones.
    /// </summary>
    public class StatusPage : ContentPage
    {
        StatusPageViewModel ViewModel => BindingContext as StatusPageViewModel;

        public StatusPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = new StatusPageViewModel();
            BackgroundColor = Color.White;

            // Guarded so that Start is only called while the task is not running.
            if (!App.RunningTask.IsTaskRunning)
                App.RunningTask.Start();

            Device.BeginInvokeOnMainThread(Init);
        }

        /// <summary>Shows the unit's file as it is now; the periodic refresh calls it.</summary>
        public void Refresh() => Init();

        private async void Init()
        {
            // The labels read the view model only after this await, so they show the loaded
            // values.
            await ViewModel.ExecuteLoadCommand();

            var stack = new StackLayout { Spacing = 5, Margin = new Thickness(20, 0, 20, 10) };
            stack.Children.Add(Helpers.Controls.CreateHtmlLabel(ViewModel.BoxTitle, NornetixColor.Black, FontAttributes.Bold, 19));
            stack.Children.Add(Helpers.Controls.CreateHtmlLabel(ViewModel.BoxDescription, NornetixColor.TextGray, FontAttributes.None, 16));
            // The third quality is always None, and all three tap handlers are OpenZones, so any
            // circle leads to the same page.
            stack.Children.Add(new ZoneStatus(ViewModel.CO2AirQualityStatus, ViewModel.RHAirQualityStatus, ZoneQualityStatus.None, ViewModel.AirQualityStatus, OpenZones, OpenZones, OpenZones));
            stack.Children.Add(Helpers.Controls.CreateHtmlLabel(ViewModel.SystemStatus, NornetixColor.Black, FontAttributes.None, 16));
            stack.Children.Add(Helpers.Controls.CreateHtmlLabel(ViewModel.LastInfoUpdate, NornetixColor.TextGray, FontAttributes.None, 14));

            Content = new MenuLayout(new ScrollView { Content = stack }, this, AppResources.StatusPageTitle, NornetixColor.Green, PageSegmentUserType.EndUser);
        }

        private async void OpenZones(object sender, EventArgs e)
        {
            await Navigation.ToPageWithoutNavigationBar<ZonesPage>();
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert(AppResources.ApplicationAlert, AppResources.ApplicationExit, AppResources.ApplicationYes, AppResources.ApplicationNo))
                    DependencyService.Get<IMethodsPlatforms>()?.CloseApp();
            });
            // Returning true cancels the default back navigation. The question runs later on the
            // main thread, and the app closes only on Yes and only if a platform service is
            // registered.
            return true;
        }
    }
}
