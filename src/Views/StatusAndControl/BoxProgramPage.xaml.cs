/*
 * Shows and edits the box program of one zone. Init builds a view model, loads the zone's program
 * into it, then adds a back bar and a title that name the zone only when the service reports a
 * two-zone setup. Tapping the mode button or a list row opens a popup, but only while the service
 * is online. Each popup's Disappearing handler reloads the view model, so the lists show whatever
 * the popup changed. The three add buttons ask the box service to append a point to one list,
 * store the returned table in the shared JSON state, reload, and open the last entry of the
 * matching list for editing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ZalleDex.Helpers.Constants;
using Acr.UserDialogs;
using ZalleDex.Service.BusinessObjects;
using ZalleDex.Helpers;
using ZalleDex.Resources;
using ZalleDex.Interfaces;
using ZalleDex.Controls.Navigation;
using ZalleDex.ViewModels.StatusAndControl;
using Rg.Plugins.Popup.Services;
using ZalleDex.Models;

namespace ZalleDex.Views.StatusAndControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class BoxProgramPage : ContentPage
    {
        /// <summary>
        /// Returns null until Init assigns the BindingContext.
        /// </summary>
        BoxProgramViewModel ViewModel { get { return BindingContext as BoxProgramViewModel; } }

        /// <summary>
        /// Set by Init and reused by every handler for reloads, popup keys and add requests.
        /// </summary>
        int zone;

        public BoxProgramPage (int zone)
		{
			InitializeComponent ();

            // Init is queued on the main thread instead of being called inline, so it runs after
            // the constructor has returned.
            Device.BeginInvokeOnMainThread(() => {
                Init(zone);
            });
        }

        async void Init(int zone)
        {
            BindingContext = new BoxProgramViewModel();

            this.zone = zone;

            // Awaited before the bar and labels are built, so they appear only once the load has
            // finished.
            await ViewModel.ExecuteLoadCommand(zone);

            bool isEnergy2Zone = NornetixService.Instance.IsEnergyTwoZone;

            var nav = new NavigationController();

            if (isEnergy2Zone)
                stackNav.Children.Add(nav.CreateNav(this, TitleBar.BarBtnEnum.bbBack, String.Format(AppResources.BoxProgram_ZoneX, zone), NornetixColor.Green));
            else
                stackNav.Children.Add(nav.CreateNav(this, TitleBar.BarBtnEnum.bbBack, AppResources.BoxProgram_NoZone, NornetixColor.Green));

            if (isEnergy2Zone)
                LabelBoxProgramTitle.HtmlText = string.Format(AppResources.BoxProgram_ZoneX + ": ", (int)zone);
            else
                LabelBoxProgramTitle.HtmlText = AppResources.BoxProgram_NoZone + ": ";

            LabelBoxProgramTitle.FontSize = 19;
            LabelBoxProgramTitle.TextColor = NornetixColor.Black;
            LabelBoxProgramTitle.AdjustFontSize();

            LabelBoxProgramMode.FontSize = 16;
            LabelBoxProgramMode.TextColor = NornetixColor.TextGray;
            LabelBoxProgramMode.AdjustFontSize();
            // One-way binding, so the mode label follows CurrentBoxProgramModeString on the view
            // model after each reload.
            LabelBoxProgramMode.SetBinding(Forms9Patch.Label.HtmlTextProperty, new Binding("CurrentBoxProgramModeString", BindingMode.OneWay, source: ViewModel));
        }

        async void EditBoxProgramButton_Tapped(object sender, EventArgs e)
        {
            // Offline taps do nothing.
            if(NornetixService.Instance.isOnline)
            {
                // The setting key joins the text with the zone, e.g. zone 1 gives
                // "ProgramModeZone1". The value starts at the current mode as an int and ranges
                // from 0 to 2 in steps of 1.
                var popup = new SettingsPopup(new KeyValuePair<string, BoxDeviceConfig>("ProgramModeZone" + this.zone.ToString(), new BoxDeviceConfig { Val = (int)ViewModel.CurrentBoxProgramMode, Min = 0, Inc = 1, Max = 2 }), "Energy", 1);

                // Reloads whenever the popup closes, whether or not the value changed.
                popup.Disappearing += async (s, en) =>
                {
                    await ViewModel.ExecuteLoadCommand(this.zone);
                };

                await PopupNavigation.PushAsync(popup);
            }
        }

        void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var orientation = DependencyService.Get<IDeviceOrientation>().GetOrientation();

            var listView = sender as ListView;
            // Height is item count times 13% of the screen width in landscape, or of its height
            // otherwise. For example, 5 points on an 800-unit tall portrait screen give 5 × 104 =
            // 520. It is recomputed each time an item appears.
            if (listView.ItemsSource != null)
                listView.HeightRequest = (listView.ItemsSource as ObservableCollection<KeyValuePair<string, ProgramPoint>>).Count * (0.13 * (orientation == DeviceOrientations.Landscape ? App.DisplayScreenWidth : App.DisplayScreenHeight));
        }

        /// <summary>
        /// Clearing the selection keeps no row highlighted after a tap.
        /// </summary>
        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
        }

        async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (NornetixService.Instance.isOnline)
            {
                // The tapped row's item is cast to the key/value pair the list holds.
                var pointPopup = new ProgramPointPopup(this.zone, (KeyValuePair<string, ProgramPoint>)e.Item);

                pointPopup.Disappearing += async (s, en) =>
                {
                    await ViewModel.ExecuteLoadCommand(this.zone);
                };

                await PopupNavigation.PushAsync(pointPopup);
            }
        }

        async void AddProgramPointEveryDayButton_Tapped(object sender, EventArgs e)
        {
            // The loading dialog stays up through the add request, the reload and the popup push,
            // and closes when the using block ends.
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
            {
                var newBoxProgram = await NornetixService.Instance.BoxService.AddBoxProgram(this.zone, ModelTypes.ProgramPointListName.Everyday);

                if (newBoxProgram != null)
                {
                    // The returned table replaces the shared one before the reload.
                    NornetixService.Instance.NornetixJSON.BoxProgramTable = newBoxProgram;

                    await ViewModel.ExecuteLoadCommand(this.zone);

                    // The appended point is taken as the last entry of PointList after the reload.
                    var pointPopup = new ProgramPointPopup(this.zone, ViewModel.PointList[ViewModel.PointList.Count - 1]);

                    pointPopup.Disappearing += async (s, en) =>
                    {
                        await ViewModel.ExecuteLoadCommand(this.zone);
                    };

                    await PopupNavigation.PushAsync(pointPopup);
                }
                else
                {
                    // The failure alert is raised on the main thread.
                    Device.BeginInvokeOnMainThread(async () => {
                        await App.ShowActionNotPerformedAlert();
                    });
                }
            }
        }

        async void AddProgramPointWorkweekButton_Tapped(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
            {
                var newBoxProgram = await NornetixService.Instance.BoxService.AddBoxProgram(this.zone, ModelTypes.ProgramPointListName.Workweek);

                if (newBoxProgram != null)
                {
                    NornetixService.Instance.NornetixJSON.BoxProgramTable = newBoxProgram;

                    await ViewModel.ExecuteLoadCommand(this.zone);

                    // Workweek points are also read from PointList, the same list the everyday
                    // handler uses.
                    var pointPopup = new ProgramPointPopup(this.zone, ViewModel.PointList[ViewModel.PointList.Count - 1]);

                    pointPopup.Disappearing += async (s, en) =>
                    {
                        await ViewModel.ExecuteLoadCommand(this.zone);
                    };

                    await PopupNavigation.PushAsync(pointPopup);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () => {
                        await App.ShowActionNotPerformedAlert();
                    });
                }
            }
        }

        async void AddProgramPointWeekendButton_Tapped(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
            {
                var newBoxProgram = await NornetixService.Instance.BoxService.AddBoxProgram(this.zone, ModelTypes.ProgramPointListName.Weekend);

                if (newBoxProgram != null)
                {
                    NornetixService.Instance.NornetixJSON.BoxProgramTable = newBoxProgram;

                    await ViewModel.ExecuteLoadCommand(this.zone);

                    // Weekend points come from PointListWeekend instead of PointList.
                    var pointPopup = new ProgramPointPopup(this.zone, ViewModel.PointListWeekend[ViewModel.PointListWeekend.Count - 1]);

                    pointPopup.Disappearing += async (s, en) =>
                    {
                        await ViewModel.ExecuteLoadCommand(this.zone);
                    };

                    await PopupNavigation.PushAsync(pointPopup);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () => {
                        await App.ShowActionNotPerformedAlert();
                    });
                }
            }
        }
    }
}
