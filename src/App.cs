using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Xamarin.Forms;
using ZalleDex.Controls.MenuLayout;
using ZalleDex.Interfaces;
using ZalleDex.Models;
using ZalleDex.Resources;
using ZalleDex.Views;
using ZalleDex.Views.Notifications;
using ZalleDex.Views.StatusAndControl;
using static ZalleDex.Helpers.Constants;

namespace ZalleDex
{
    /// <summary>
    /// The application: global state (user role, screen metrics, connectivity, the periodic
    /// refresh, the wizard's deferred actions) and the alerts that every page shares.
    /// </summary>
    public class App : Application
    {
        /// <summary>Starts in the phone's language, on the choice of profile.</summary>
        public App()
        {
            var localize = DependencyService.Get<ILocalize>();
            AppResources.Culture = localize.GetCurrentCultureInfo();
            localize.SetLocale(AppResources.Culture);
            MainPage = new NavigationPage(new ChooseProfilePage());
        }

        /// <summary>Pixel density of the screen, as the platform reports it.</summary>
        public static double DisplayScaleFactor => Device.Info.ScalingFactor;

        /// <summary>Screen width in device-independent units.</summary>
        public static double DisplayScreenWidth => Device.Info.ScaledScreenSize.Width;

        /// <summary>Screen height in device-independent units.</summary>
        public static double DisplayScreenHeight => Device.Info.ScaledScreenSize.Height;

        /// <summary>The phone has a network.</summary>
        public static bool IsConnected => CrossConnectivity.Current.IsConnected;

        /// <summary>Set when the installer's PIN was entered, cleared for the end user.</summary>
        public static bool IsInstallerUser { get; set; }

        /// <summary>The periodic refresh: downloads the unit's file again, then refreshes the page on top.</summary>
        public static RecurringTask RunningTask { get; } = new RecurringTask(RefreshAsync, TimeSpan.FromSeconds(Network.FileRefreshRate));

        /// <summary>The fan push of the calibration wizard; the wizard's steps replace it.</summary>
        public static RecurringTask WizardFanSpeedTask { get; set; } = new RecurringTask();

        /// <summary>Writes to the unit that wait until the wizard is completed.</summary>
        public static List<TaskReference> WizardActions { get; set; } = new List<TaskReference>();

        /// <summary>Queues a write for the end of the wizard, once.</summary>
        public static void AddWizardAction(TaskReference action)
        {
            if (!WizardActions.Contains(action))
                WizardActions.Add(action);
        }

        private static async void RefreshAsync()
        {
            await NornetixService.Instance.RefreshFile();
            var page = (Current?.MainPage as NavigationPage)?.CurrentPage;
            switch (page)
            {
                case ZonesPage zonesPage:
                    zonesPage.RefreshZones();
                    break;
                case NornetixNetworkPage networkPage:
                    networkPage.RefreshNetwork();
                    break;
                case CommunicationDetailPage detailPage:
                    detailPage.RefreshInformation();
                    break;
                case StatusPage statusPage:
                    statusPage.Refresh();
                    break;
                case SystemConfigurationPage configurationPage:
                    configurationPage.Refresh();
                    break;
                case NotificationsPage notificationsPage:
                    notificationsPage.Refresh();
                    break;
            }
            ((page as ContentPage)?.Content as MenuLayout)?.RefreshInformation();
        }

        private static Task ShowAlert(string title, string message)
        {
            return Current?.MainPage?.DisplayAlert(title, message, AppResources.ApplicationOk) ?? Task.CompletedTask;
        }

        public static Task ShowBoxConnectionAlert() => ShowAlert(AppResources.BoxConnectionAlertTitle, AppResources.BoxConnectionAlertMessage);

        public static Task ShowActionNotPerformedAlert() => ShowAlert(AppResources.ActionNotPerformedAlertTitle, AppResources.ActionNotPerformedAlertMessage);

        public static Task ShowActionOnlyLocallySavedAlert() => ShowAlert(AppResources.ActionOnlyLocallySavedAlertTitle, AppResources.ActionOnlyLocallySavedAlertMessage);

        public static Task ShowCalibrationAlert() => ShowAlert(AppResources.CalibrationAlertTitle, AppResources.CalibrationAlertMessage);

        /// <summary>Shows the description of a calibration error code such as "0x0003" of the unit or its eco module.</summary>
        public static Task ShowCalibrationError(string calibError)
        {
            var code = int.TryParse((calibError ?? "").Replace("0x", ""), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value) ? value : -1;
            Enum error = NornetixService.Instance.IsEco ? (Enum)(EcoCalibrationErrors)code : (BoxCalibrationErrors)code;
            var description = Enum.IsDefined(error.GetType(), error) ? error.ToDescription() : calibError;
            return ShowAlert(AppResources.CalibrationErrorAlertTitle, string.Format(AppResources.CalibrationErrorAlertMessage, description));
        }

        public static Task ShowEnergySup12EtaFlowNotOkAlert() => ShowAlert(AppResources.EnergySup12EtaFlowNotOkAlertTitle, AppResources.EnergySup12EtaFlowNotOkAlertMessage);

        public static Task ShowEnergySupEtaFlowNotOkAlert() => ShowAlert(AppResources.EnergySupEtaFlowNotOkAlertTitle, AppResources.EnergySupEtaFlowNotOkAlertMessage);

        public static Task ShowFileReadErrorAlert() => ShowAlert(AppResources.FileReadErrorAlertTitle, AppResources.FileReadErrorAlertMessage);

        public static Task ShowFileSaveErrorAlert() => ShowAlert(AppResources.FileSaveErrorAlertTitle, AppResources.FileSaveErrorAlertMessage);

        public static Task ShowNetworkConnectionAlert() => ShowAlert(AppResources.NetworkConnectionAlertTitle, AppResources.NetworkConnectionAlertMessage);

        public static Task ShowNotAllExhaustVentsAreMeasuredAlert() => ShowAlert(AppResources.NotAllExhaustVentsAreMeasuredAlertTitle, AppResources.NotAllExhaustVentsAreMeasuredAlertMessage);

        public static Task SetInstallerFailedAlert() => ShowAlert(AppResources.InstallerFailedAlertTitle, AppResources.InstallerFailedAlertMessage);

        public static Task SetSoftwareVersionNornetixBoxNotOkAlert(string officialName, string minimumVersion) => ShowAlert(AppResources.SoftwareVersionBoxNotOkAlertTitle, string.Format(AppResources.SoftwareVersionBoxNotOkAlertMessage, officialName, minimumVersion));
    }
}
