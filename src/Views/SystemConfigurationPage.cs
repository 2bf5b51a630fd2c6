/*
 * Builds the installer's home page from its view model after loading. It shows three labels and
 * three rounded buttons inside the installer menu layout: two buttons push pages and one opens a
 * popup. Creating the page starts the shared periodic task when it is idle, and Refresh rebuilds
 * all of the content. Pressing back stops that task and pushes the system chooser.
 */
using ZalleDex.Controls.MenuLayout;
using ZalleDex.Extensions;
using ZalleDex.Resources;
using ZalleDex.ViewModels;
using ZalleDex.Views.Initial;
using ZalleDex.Views.InstallationWizard;
using ZalleDex.Views.StatusAndControl;
using static ZalleDex.Helpers.Constants;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace ZalleDex.Views
{
    /// <summary>
    /// The installer's home: the unit's name and status, and the ways to its installation wizard,
    /// the installer's information and the unit's name.
    /// </summary>
    public class SystemConfigurationPage : ContentPage
    {
        SystemConfigurationViewModel ViewModel => BindingContext as SystemConfigurationViewModel;

        public SystemConfigurationPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = new SystemConfigurationViewModel();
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
            await ViewModel.ExecuteLoadCommand();

            var wizardButton = Helpers.Controls.CreateRoundedButton(AppResources.SystemConfigurationStartWizard);
            // Handlers go on new buttons each time Init runs, so a refresh does not stack
            // duplicate handlers.
            wizardButton.Clicked += async (s, e) => await Navigation.ToPageWithoutNavigationBar<WizardStep1>();
            var installerButton = Helpers.Controls.CreateRoundedButton(AppResources.InstallerInfoPage_Title);
            installerButton.Clicked += async (s, e) => await Navigation.ToPageWithoutNavigationBar<InstallerInfoPage>();
            var systemButton = Helpers.Controls.CreateRoundedButton(AppResources.SystemConfigurationEditSystem);
            // Opens as a popup over this page instead of a pushed page.
            systemButton.Clicked += async (s, e) => await PopupNavigation.PushAsync(new ChooseSystemPopUP());

            var stack = new StackLayout { Spacing = 10, Margin = new Thickness(20, 0, 20, 10) };
            stack.Children.Add(Helpers.Controls.CreateHtmlLabel(ViewModel.BoxTitle, NornetixColor.Black, FontAttributes.Bold, 19));
            stack.Children.Add(Helpers.Controls.CreateHtmlLabel(ViewModel.BoxDescription, NornetixColor.TextGray, FontAttributes.None, 16));
            stack.Children.Add(Helpers.Controls.CreateHtmlLabel(ViewModel.SystemStatus, NornetixColor.Black, FontAttributes.None, 16));
            stack.Children.Add(wizardButton);
            stack.Children.Add(installerButton);
            stack.Children.Add(systemButton);

            // Passes black and the installer segment, where the end user pages pass green and
            // EndUser.
            Content = new MenuLayout(new ScrollView { Content = stack }, this, AppResources.SystemConfigurationPageTitle, NornetixColor.Black, PageSegmentUserType.InstallerUser);
        }

        protected override bool OnBackButtonPressed()
        {
            // The periodic task is stopped before leaving. The system chooser is then pushed
            // without animation instead of popping back, and returning true cancels the default
            // back handling.
            App.RunningTask.Stop();
            Device.BeginInvokeOnMainThread(async () => await Navigation.PushAsync(new ChooseSystemPage(), false));
            return true;
        }
    }
}
