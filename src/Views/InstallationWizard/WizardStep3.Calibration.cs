/*
 * Runs the calibration and energy stages of installation wizard step 3.
 * StepCalibration_SilentFocus puts the box into calibration mode and lays out a countdown with a
 * progress bar and a timer label bound to TicksRemaining. It then polls the box about every ten
 * seconds until the time runs out, calibration is reported valid, or an error code appears.
 * StepAEnergy_BeforeCalib assigns btnNext, which the calibration stage later disables, relabels
 * and moves into its grid. StepBEnergy_SetFlow builds the zone list from valve or master data, and
 * FanSpeedSync saves the maximum fan level only during air calibration.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZalleDex.Controls;
using ZalleDex.Controls.LayoutWizard;
using ZalleDex.Controls.WizardContentPage;
using ZalleDex.Converters;
using ZalleDex.Helpers;
using ZalleDex.Models;
using ZalleDex.Renderers;
using ZalleDex.Resources;
using ZalleDex.Service.BusinessObjects;
using Newtonsoft.Json;
using Xamarin.Forms;
using static ZalleDex.Helpers.Constants;
using Application = Xamarin.Forms.Application;

namespace ZalleDex.Views.InstallationWizard
{
    public partial class WizardStep3 : WizardContentPage
    {
        private async Task StepCalibration_SilentFocus(WizardStepBadgeType stepBadge)
        {
            // The loading dialog stays up only until the StartCalib command completes, and
            // disposing it closes the dialog.
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading, null, null, true))
            {
                await NornetixService.Instance.SetCalibrationMode(BoxCalibrationCommands.StartCalib);
            }

            wizardLayout.SelectedBadge = stepBadge;
            // The bottom area is hidden for every badge except A.
            wizardLayout.HideBottom = stepBadge != WizardStepBadgeType.A;
            btnNext.Text = AppResources.ApplicationButtonNextStep;
            btnNext.VerticalOptions = LayoutOptions.EndAndExpand;
            // Next stays disabled until calibration is valid, an error ends polling, or the
            // countdown expires.
            btnNext.IsEnabled = false;

            // Counts the valve nodes by casting each node's devtype to NodeDeviceType and testing
            // IsValve.
            this.NumberOfValves = NornetixService.Instance.NornetixJSON.Nodes.Where((NodeInfo node) =>
            {
                return ((NodeTypes.NodeDeviceType)node.devtype).IsValve();
            }).Count();

            // On tablets the second row is Auto, so the progress bar row takes its own height; on
            // phones all rows use star sizing in a 2:2:2:1 ratio.
            if(Device.Idiom == TargetIdiom.Tablet)
            {
                gridLayout = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    RowDefinitions = new RowDefinitionCollection()
                        {
                            new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) },
                            new RowDefinition() { Height = new GridLength(2, GridUnitType.Auto) },
                            new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) },
                            new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }
                        }
                };
            } else
            {
                gridLayout = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    RowDefinitions = new RowDefinitionCollection()
                        {
                            new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) },
                            new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) },
                            new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) },
                            new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }
                        }
                };
            }

            StackLayout stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical
            };

            var lblInformationTitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3DTitle, NornetixColor.Black, FontAttributes.Bold, 19);
            var lblSubTitle = new NornetixLabel()
            {
                TextColor = NornetixColor.TextGray,
                Text = String.Format(AppResources.WizardStep3DSubTitle, ((MinutesForCalibration / 60.0)).ToString("0.0")),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 16
            };
            lblSubTitle.AdjustFontSize();
            lblSubTitle.Margin = new Thickness(0, 0, 0, 10);

            stackLayout.Children.Add(lblInformationTitle);
            stackLayout.Children.Add(lblSubTitle);

            gridLayout.Children.Add(stackLayout, 0, 0);

            var progressBar = new CustomProgressBar();
            // ticks keeps the starting total for the progress ratio, while TicksRemaining counts
            // down and drives the bound timer label.
            int ticks = TicksRemaining = MinutesForCalibration;

            gridLayout.Children.Add(progressBar, 0, 1);

            StackLayout progressBarLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical
            };

            var numberTimerLabel = Helpers.Controls.CreateHtmlLabel(string.Empty, NornetixColor.Black, FontAttributes.None, 16);
            numberTimerLabel.FontAttributes = FontAttributes.Bold;
            numberTimerLabel.FontSize = 36;
            numberTimerLabel.AdjustFontSize();
            numberTimerLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            // The timer text comes from this page's TicksRemaining through TicksToTimeConverter,
            // so the loop below only has to assign TicksRemaining.
            numberTimerLabel.SetBinding(Label.TextProperty, new Binding("TicksRemaining", BindingMode.OneWay, new TicksToTimeConverter(), null, null, this));
            
            var minLabel = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3DTimer, Xamarin.Forms.Color.Black, FontAttributes.None, 16);
            minLabel.HorizontalOptions = LayoutOptions.Center;

            progressBarLayout.Children.Add(numberTimerLabel);
            progressBarLayout.Children.Add(minLabel);

            gridLayout.Children.Add(progressBarLayout, 0, 2);

            gridLayout.Children.Add(btnNext, 0, 3);

            wizardLayout.AddElement(gridLayout);
            await wizardLayout.ScrollToTop(false);

            DateTime startTime = DateTime.Now;
            DateTime endTime = startTime.AddSeconds(ticks);

            // lastCheck starts just under the full duration. With ticks 900 it is 899, so the
            // first poll happens once TicksRemaining falls to 898.
            int lastCheck = (int)(endTime-DateTime.Now).TotalSeconds;

            while (DateTime.Now < endTime)
            {
                TimeSpan timeRemaining = endTime - DateTime.Now;

                // The progress fraction is (ticks - remaining + 1) / ticks. With ticks 900 and 450
                // seconds left it is 451/900, about 0.5. Each animation takes 250 ms, and with the
                // 100 ms delay one loop pass lasts about 350 ms.
                await progressBar.ProgressTo(((1.0 / ticks) * ((ticks) - timeRemaining.TotalSeconds+1)), 250, Easing.Linear);
                this.TicksRemaining = (int)(timeRemaining.TotalSeconds);

                if (TicksRemaining < lastCheck)
                {
                    // Lowering the threshold by 10 spaces the box polls about ten seconds apart:
                    // 898 polls, then 888, and so on.
                    lastCheck -= 10;

                    var box = await NornetixService.Instance.BoxService.GetInfo();

                    if (box != null && box.Calibration != null)
                    { 
                        try
                        {
                            // A valid calibration ends polling early. The bar animates back to 0,
                            // and the code after the loop still runs and animates it to 1.
                            if (box.Calibration.CalibIsValid == true)
                            {
                                TicksRemaining = 0;
                                btnNext.IsEnabled = true;

                                await progressBar.ProgressTo(0, (uint)MinutesForCalibration, Easing.Linear);
                                break;
                            }
                            else if (!box.Calibration.CalibError.Equals("0x0000"))
                            {
                                TicksRemaining = 0;

                                // The alert is queued on the main thread without being awaited, so
                                // the wizard returns to step A while the alert shows.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await App.ShowCalibrationError(box.Calibration.CalibError);
                                });

                                // This call is not awaited. After the break, the lines after the
                                // loop still set the bar to 1 and enable btnNext.
                                StepIntroduction_SilentFocus(WizardStepBadgeType.A);
                                break;
                            }
                        }
                        catch (Exception) { }
                    }
                }

                // The short pause keeps the loop from spinning between animations.
                await Task.Delay(100);
            }

            // Reached on timeout, a valid calibration or an error, so the bar always ends full.
            await progressBar.ProgressTo(1, 250, Easing.Linear);

            TicksRemaining = 0;
            btnNext.IsEnabled = true;
        }
        async Task Step4()
        {
            await this.Navigation.PushAsync(new WizardStep4());
        }

        /// <summary>
        /// This is async void, so callers cannot await it. A failure in SaveBoxConfig is swallowed,
        /// which leaves the fan setting unchanged without any notice.
        /// </summary>
        protected async void FanSpeedSync()
        {
            if (wizardLayout.SelectedStep == WizardStepType.AirCalibration)
            {
                try
                {
                    await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Fan, ModelTypes.BoxConfigParameters.Fan_MaxHighLevel);
                }
                catch (Exception) { }
            }
            else
            {
                // On any other step the shared fan speed task is stopped.
                App.WizardFanSpeedTask.Stop();
            }
        }

        private void StepAEnergy_BeforeCalib()
        {
            wizardLayout.SelectedBadge = WizardStepBadgeType.A;
            var lblTitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3ATitleEnergy, NornetixColor.Black, FontAttributes.Bold, 19);
            var lblInformation = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3ASubTitleEnergy, NornetixColor.TextGray, FontAttributes.None, 16);
            // A new btnNext is created and wired to btnNext_Tapped each time this stage is built.
            // The calibration stage reuses this instance.
            btnNext = Helpers.Controls.CreateButton(AppResources.ApplicationButtonNext, NornetixColor.White, FontAttributes.Bold, 19, NornetixColor.Green, new Thickness(0, 0, 0, 0), 40);
            btnNext.VerticalOptions = LayoutOptions.End;
            btnNext.Tapped += btnNext_Tapped;

            wizardLayout.AddElement(lblTitle);
            wizardLayout.AddElement(lblInformation);
            wizardLayout.AddElement(btnNext);

            // Node 1 is treated as the box. A null Nodes list gives a null box through the
            // null-conditional operator, and the version check is skipped.
            var box = NornetixService.Instance.NornetixJSON.Nodes?.FirstOrDefault(w => w.node == 1);

            // Only an exact match on this one swversion string triggers the alert. After the
            // alert, the wizard jumps straight to WizardStep4 and bypasses calibration.
            if (box != null && box.swversion == "19156.1.2.0")
            {

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.SetSoftwareVersionNornetixBoxNotOkAlert(box.NodeImageInfo.OfficialName, "1.4.0");
                    await this.Navigation.PushAsync(new WizardStep4());
                });
            }

        }

        /// <summary>
        /// This is async void; the connection check and list building run without the caller
        /// waiting.
        /// </summary>
        private async void StepBEnergy_SetFlow()
        {
            wizardLayout.SelectedBadge = WizardStepBadgeType.B;
            wizardLayout.HideBottom = true;

            if (await NornetixService.Instance.IsBoxConnected(null,"", false))
            {
                if (NornetixService.Instance.HasValves)
                {
                    // With valves the zone energy list is used, otherwise the master energy list;
                    // both are rendered by the same method.
                    ZoneList = NornetixService.Instance.WizardBuildZoneEnergyList().ToList();
                    RenderSetFlowZonesEnergy();
                }
                else
                {
                    ZoneList = NornetixService.Instance.WizardBuildMasterEnergyList().ToList();
                    RenderSetFlowZonesEnergy();
                }
            }
            else
            {
                // Each failed connection check shows the alert and then calls this method again.
                // There is no retry limit, so it repeats until the box reports as connected.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.ShowBoxConnectionAlert();
                    StepBEnergy_SetFlow();
                });
            }
        }
    }
}
