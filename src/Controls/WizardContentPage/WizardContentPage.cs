/*
 * Base page for installation wizard steps, which sets the title and handles leaving the wizard in
 * either direction. Quitting, from a quit action or the hardware back button, asks the user to
 * confirm and then calls WizardUncompleted. That method turns off install and calibration modes,
 * stops a running fan-speed task, switches off node indicators and opens SystemConfigurationPage.
 * WizardCompleted instead runs every queued action in App.WizardActions concurrently, clears the
 * queue and pushes WizardFinalStep.
 */
using ZalleDex.Helpers;
using ZalleDex.Models;
using ZalleDex.Resources;
using ZalleDex.Service.BusinessObjects;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.Generic;
using Plugin.Connectivity;
using Acr.UserDialogs;
using ZalleDex.Views;
using Rg.Plugins.Popup.Extensions;
using ZalleDex.Views.InstallationWizard;
using static ZalleDex.Helpers.Constants;

namespace ZalleDex.Controls.WizardContentPage
{
    public class WizardContentPage : ContentPage
    {
        public WizardContentPage()
        {
            Title = AppResources.WizardPageTitle;
        }
        /// <summary>
        /// The given page is passed on so that navigation uses its stack, while the dialog is shown
        /// on this page.
        /// </summary>
        public void btnWizardQuit(Page page)
        {
            // The alert is queued on the main thread and not awaited, so this method returns
            // before the user answers.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var result = await DisplayAlert(AppResources.ApplicationAlert, AppResources.WizardInstallationQuitMessage, AppResources.ApplicationYes, AppResources.ApplicationNo);
                if (result)
                {
                    await WizardUncompleted(page);
                }
            });
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var result = await DisplayAlert(AppResources.ApplicationAlert, AppResources.WizardInstallationQuitMessage, AppResources.ApplicationYes, AppResources.ApplicationNo);
                if (result)
                {
                    await WizardUncompleted(null);
                }
            });
            // Returning true cancels the default back navigation; the page is left only if the
            // user confirms, through WizardUncompleted with null, which navigates from this page.
            return true;
        }

        /// <summary>
        /// Carried out if wizard completed. Runs all saved actions
        /// and then moves to WizardFinalStep
        /// </summary>
        public async Task WizardCompleted()
        {
            // The loading dialog stays up until the block ends, covering both the queued actions
            // and the navigation.
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
            {
                // Do all saved actions
                await Task.WhenAll(App.WizardActions.Select(o => o.RunAsync()));

                // Clean saved actions
                App.WizardActions = new List<TaskReference>();

                await Navigation.PushAsync(new WizardFinalStep());
            }
        }

        /// <summary>
        /// Carried out if wizard uncompleted
        /// </summary>
        public async Task WizardUncompleted(Page page)
        {
            // Install mode is cleared before calibration is stopped; an exception from either call
            // escapes this method before any navigation.
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
            {
                // Put installationmode = false (wizard)
                await NornetixService.Instance.SetInstallMode(false);

                // Stop calib also
                await NornetixService.Instance.SetCalibrationMode(BoxCalibrationCommands.StopCalib);

                // The fan-speed task is stopped only when it reports that it is running.
                if (App.WizardFanSpeedTask.IsTaskRunning)
                {
                    App.WizardFanSpeedTask.Stop();
                }

                // If show node indicator is enabled stop it
                try
                {
                    // Failures from reading the node list or switching an indicator off are
                    // swallowed, so the return to the configuration page still happens, but nodes
                    // after a failing one are not switched off.
                    if (NornetixService.Instance.NornetixJSON.Nodes.Any(a => a.show))
                    {
                        foreach (NodeInfo node in NornetixService.Instance.NornetixJSON.Nodes)
                        {
                            if (node.show)
                            {
                                // Nodes are switched off one at a time, each call awaited before
                                // the next.
                                await NornetixService.Instance.ShowNodeIndicator(node.node, false);
                            }
                        }
                    }
                }
                catch { } // If job fails terminate wizard

                // Push back to SystemConfigurationPage
                if (page == null) await Navigation.PushAsync(new SystemConfigurationPage());
                else await page.Navigation.PushAsync(new SystemConfigurationPage());
            }
        }
    }
}
