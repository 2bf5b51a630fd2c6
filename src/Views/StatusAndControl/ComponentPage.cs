/*
 * Builds one component's page once its view model has loaded the node id given to the constructor.
 * The page has a title bar with a back button, a block of HTML info labels, and one fixed-height
 * list per settings group. The settings sit in their own stack, which LoadSettings clears and
 * refills, so only they are rebuilt after an edit popup closes.
 */
using System.Collections;
using ZalleDex.Controls.Navigation;
using ZalleDex.Resources;
using ZalleDex.ViewCells;
using ZalleDex.ViewModels.StatusAndControl;
using static ZalleDex.Helpers.Constants;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace ZalleDex.Views.StatusAndControl
{
    /// <summary>
    /// One component: its name, location, measured values and versions, then its settings (and
    /// for the box, the settings of each box module). A tap on a setting edits it while the unit
    /// is online.
    /// </summary>
    public class ComponentPage : ContentPage
    {
        ComponentViewModel ViewModel => BindingContext as ComponentViewModel;
        private readonly int nodeId;
        /// <summary>
        /// Kept as a field so that a reload can clear and refill the settings alone while the
        /// header labels stay in place.
        /// </summary>
        private readonly StackLayout settingsStack = new StackLayout { Spacing = 0 };

        public ComponentPage(int nodeId)
        {
            this.nodeId = nodeId;
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = new ComponentViewModel();
            BackgroundColor = Color.White;

            // Queued so that the constructor returns before the async load and the page build run.
            Device.BeginInvokeOnMainThread(Init);
        }

        private async void Init()
        {
            await ViewModel.ExecuteLoadCommand(nodeId);

            var stack = new StackLayout { Spacing = 5 };
            stack.Children.Add(new NavigationController().CreateNav(this, TitleBar.BarBtnEnum.bbBack, ViewModel.ComponentName, NornetixColor.Green));
            var info = new StackLayout { Spacing = 5, Margin = new Thickness(20, 0, 20, 10) };
            info.Children.Add(Helpers.Controls.CreateHtmlLabel(ViewModel.ComponentLocation, NornetixColor.Black, FontAttributes.Bold, 19));
            info.Children.Add(Helpers.Controls.CreateHtmlLabel(ViewModel.Description, NornetixColor.TextGray, FontAttributes.None, 16));
            info.Children.Add(Helpers.Controls.CreateHtmlLabel(ViewModel.SerialNumberValue, NornetixColor.TextGray, FontAttributes.None, 16));
            info.Children.Add(Helpers.Controls.CreateHtmlLabel(ViewModel.SoftwareVersion, NornetixColor.TextGray, FontAttributes.None, 16));
            info.Children.Add(Helpers.Controls.CreateHtmlLabel(ViewModel.LastInfoUpdate, NornetixColor.TextGray, FontAttributes.None, 14));
            stack.Children.Add(info);
            stack.Children.Add(settingsStack);
            LoadSettings();

            Content = new ScrollView { Content = stack };
        }

        private void LoadSettings()
        {
            settingsStack.Children.Clear();
            AddSettings(ViewModel.SettingsList, null);
            // Only the master node gets the six box module lists, and each list passes its module
            // name on to the edit popup.
            if (!ViewModel.IsMaster)
                return;
            AddSettings(ViewModel.BoxVENTCTRLSettingsList, "VentCtrl");
            AddSettings(ViewModel.BoxVENTCOOLSettingsList, "VentCool");
            AddSettings(ViewModel.BoxNIGHTBOOSTSettingsList, "NightBoost");
            AddSettings(ViewModel.BoxFANSettingsList, "Fan");
            AddSettings(ViewModel.BoxMODBUSSettingsList, "Modbus");
            AddSettings(ViewModel.BoxENERGYSettingsList, "Energy");
        }

        /// <summary>Adds the rows of one settings list; boxParameter is the box module, null for the node's own.</summary>
        private void AddSettings(IList settings, string boxParameter)
        {
            // Null or empty lists are skipped, so no empty list view is added.
            if (settings == null || settings.Count == 0)
                return;

            // The height comes from the row count at 70 per row; for example, 4 settings ask for
            // 280. This lets each list take its full height inside the page's ScrollView.
            var list = new ListView
            {
                ItemTemplate = new DataTemplate(typeof(ComponentPageViewCell)),
                ItemsSource = settings,
                HasUnevenRows = true,
                HeightRequest = settings.Count * 70
            };
            // Resetting the selection keeps a tapped row from staying highlighted; the ItemTapped
            // handler does the actual work.
            list.ItemSelected += (sender, e) => { ((ListView)sender).SelectedItem = null; };
            list.ItemTapped += async (sender, e) =>
            {
                // While offline, a tap does nothing and no popup opens.
                if (!NornetixService.Instance.isOnline)
                    return;
                var popup = new SettingsPopup(e.Item, boxParameter, nodeId);
                popup.Disappearing += async (s, en) =>
                {
                    // After the popup closes, the node is reloaded and every settings list is
                    // rebuilt with the new values.
                    await ViewModel.ExecuteLoadCommand(nodeId);
                    LoadSettings();
                };
                await PopupNavigation.PushAsync(popup);
            };
            settingsStack.Children.Add(list);
        }
    }
}
