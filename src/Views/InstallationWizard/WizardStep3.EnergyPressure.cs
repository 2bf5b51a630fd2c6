/*
 * Runs the air calibration sub-steps of the installation wizard: the energy exhaust-pressure step
 * and the first two eco steps. StepEEnergy_PressureExhaust checks that the box is connected, seeds
 * FanSpeed from the stored exhaust calibration value and calls RenderPressureZonesEnergyCalib.
 * That method builds the title, the pressure readout and the plus/minus badges, then starts a
 * recurring task running FanSpeedSyncEnergy. The badges change only the in-memory BoxConfig value
 * and FanSpeed. Each timer tick saves the parameter chosen by the shared ptype field to the box,
 * re-reads box info and refreshes the PWM percentage text, and the tick stops the task once the
 * wizard leaves the AirCalibration step.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ZalleDex.Controls;
using ZalleDex.Controls.WizardContentPage;
using ZalleDex.Controls.LayoutWizard;
using ZalleDex.Views;
using Forms9Patch;
using ZalleDex.Helpers;
using ZalleDex.Controls.Badge;
using ZalleDex.Resources;
using ZalleDex.Models;
using Xamarin.Forms;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Converters;
using Acr.UserDialogs;
using ZalleDex.ViewModels;
using Rg.Plugins.Popup.Services;

namespace ZalleDex.Views.InstallationWizard
{
    public partial class WizardStep3 : WizardContentPage
    {
        #region StepEnergy_Pressure
        /// <summary>
        /// Energy step E, exhaust side. Badge E is selected and the bottom area hidden before the
        /// awaited connection check, so the layout switches at once even though the check is
        /// asynchronous.
        /// </summary>
        async void StepEEnergy_PressureExhaust()
        {
            wizardLayout.SelectedBadge = Constants.WizardStepBadgeType.E;
            wizardLayout.HideBottom = true;

            // The whole step depends on a live box. With no connection, none of the calibration
            // controls are built.
            var boxConnected = await NornetixService.Instance.IsBoxConnected();
            if (boxConnected)
            {
                if (NornetixService.Instance.IsEnergyTwoZone)
                {
                    // FanSpeed is seeded from the stored exhaust value before rendering. The
                    // lblSpeed binding created in RenderPressureZonesEnergyCalib then shows the
                    // box's current setting, and the plus/minus badges step from there.
                    FanSpeed = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPoutMax.Val;
                    await RenderPressureZonesEnergyCalib(EnergyCalibType.eha);
                    // Two-zone boxes also get CalibSubState set to 3, and only that one parameter
                    // is saved. The single-zone branch leaves CalibSubState untouched.
                    NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibSubState.Val = 3;
                    await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibSubState);
                }
                else
                {
                    FanSpeed = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPoutMax.Val;
                    await RenderPressureZonesEnergyCalib(EnergyCalibType.eha);
                }
            }
            else
            {
                // The alert and the follow-up navigation run on the UI thread. Once the awaited
                // alert completes, the wizard returns to StepBEnergy_SetFlow instead of showing
                // this step.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.ShowBoxConnectionAlert();
                    StepBEnergy_SetFlow();
                });
                
            }
        }

        /// <summary>
        /// Builds the pressure calibration screen for one fan side. The parameter read here sets
        /// three things: the clamp range for the badges, the starting value, and which PWM
        /// percentage is shown. The order is: choose the parameter, restart the sync timer, then
        /// build the controls and add them to wizardLayout. The AddElement calls come last, so if
        /// anything throws before them, nothing from this screen is added.
        /// </summary>
        private async Task RenderPressureZonesEnergyCalib(EnergyCalibType ptype)
        {
            // The plus and minus badges clamp to the Min and Max of the selected config parameter.
            try
            {
                int maxCalibValue;
                int minCalibValue;
                int value;
                // Stored in the field so FanSpeedSyncEnergy, which runs later on the timer, saves
                // the same parameter that the badges are editing.
                this.ptype = ptype;
                string headerText = "";
                string titleText = "";
                int progressValue;

                switch (ptype)
                {

                    // For a supply side, the per-zone parameter (CalibPinMaxZone1 or
                    // CalibPinMaxZone2) is used only when the box is two-zone and its country is
                    // TheNetherlands. Every other case edits the shared CalibPinMax.
                    case EnergyCalibType.sup1:
                        if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == Constants.BoxTypes.BoxSettingsCountry.TheNetherlands)
                        {
                            maxCalibValue = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone1.Max;
                            minCalibValue = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone1.Min;
                            value = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone1.Val;
                            if (NornetixService.Instance.IsEnergyTwoZone)
                            {
                                headerText = AppResources.WizardStep3CEnergyCalibrateSup1Title;
                                titleText = AppResources.WizardStep3CEnergyCalibrateSup1Subtitle;
                            }
                            else
                            {
                                headerText = AppResources.WizardStep3CEnergyCalibrateSupTitle;
                                titleText = AppResources.WizardStep3CEnergyCalibrateSupSubtitle;
                            }
                        }
                        else
                        {
                            maxCalibValue = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Max;
                            minCalibValue = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Min;
                            value = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Val;
                            headerText = AppResources.WizardStep3CEnergyCalibrateSupTitle;
                            titleText = AppResources.WizardStep3CEnergyCalibrateSupSubtitle;
                        }
                        // Supply steps show the supply fan PWM percentage. The default (exhaust)
                        // branch below shows the exhaust fan's.
                        progressValue = NornetixService.Instance.NornetixJSON.Box.EnergyFan.SupplyFanPwmPercentage;
                        break;
                    case EnergyCalibType.sup2:
                        if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == Constants.BoxTypes.BoxSettingsCountry.TheNetherlands)
                        {
                            maxCalibValue = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone2.Max;
                            minCalibValue = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone2.Min;
                            value = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone2.Val;
                            if (NornetixService.Instance.IsEnergyTwoZone)
                            {
                                headerText = AppResources.WizardStep3CEnergyCalibrateSup2Title;
                                titleText = AppResources.WizardStep3CEnergyCalibrateSup2Subtitle;
                            }
                            else
                            {
                                headerText = AppResources.WizardStep3CEnergyCalibrateSupTitle;
                                titleText = AppResources.WizardStep3CEnergyCalibrateSupSubtitle;
                            }
                        }
                        else
                        {
                            maxCalibValue = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Max;
                            minCalibValue = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Min;
                            value = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Val;
                            headerText = AppResources.WizardStep3CEnergyCalibrateSupTitle;
                            titleText = AppResources.WizardStep3CEnergyCalibrateSupSubtitle;
                        }
                        progressValue = NornetixService.Instance.NornetixJSON.Box.EnergyFan.SupplyFanPwmPercentage;
                        break;
                    // Any value other than sup1 or sup2 reaches this branch, including the eha
                    // value passed from StepEEnergy_PressureExhaust. It edits CalibPoutMax.
                    default:
                        maxCalibValue = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPoutMax.Max;
                        minCalibValue = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPoutMax.Min;
                        value = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPoutMax.Val;
                        headerText = AppResources.WizardStep3CEnergyCalibrateEhaTitle;
                        titleText = AppResources.WizardStep3CEnergyCalibrateEhaSubtitle;
                        progressValue = NornetixService.Instance.NornetixJSON.Box.EnergyFan.ExhaustFanPwmPercentage;
                        break;
                }

                // Any earlier sync task is stopped before it is replaced. Otherwise the old timer
                // would keep running alongside the new one and saving to the box.
                App.WizardFanSpeedTask?.Stop();
                // FanSpeedSyncEnergy is scheduled every WizardFanSpeedRefreshRateEnergyEco
                // seconds. Taps are therefore sent to the box on the next tick, not at the moment
                // of the tap.
                App.WizardFanSpeedTask = new RecurringTask(FanSpeedSyncEnergy, TimeSpan.FromSeconds(Constants.Network.WizardFanSpeedRefreshRateEnergyEco));
                App.WizardFanSpeedTask.Start();

                // Only the text of btnNext is changed here; its creation and Tapped handler come
                // from elsewhere, such as StepAEco_BeforeCalib. If btnNext were null, this line
                // would throw into the catch below and the screen would stay empty.
                btnNext.Text = AppResources.ApplicationButtonNextStep;

                NornetixLabel lblTitle = Helpers.Controls.CreateHtmlLabel(headerText, NornetixColor.Black, FontAttributes.Bold, 19);
                NornetixLabel lblSubTitle = Helpers.Controls.CreateHtmlLabel(titleText, NornetixColor.TextGray, FontAttributes.None, 16);

                // A star column holds the readout and an auto column holds the badges stacked
                // vertically. The left and right margins of 10 keep the content off the screen
                // edges.
                Grid g = new Grid
                {
                    RowDefinitions = new RowDefinitionCollection()
                    {
                        new RowDefinition() { Height = new GridLength(1,GridUnitType.Auto) },
                        new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) }
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection()
                    {
                        new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition() { Width = new GridLength(1,GridUnitType.Auto)},
                    },
                    Margin = new Thickness
                    {
                        Left = 10,
                        Right = 10
                    },
                    HorizontalOptions = LayoutOptions.Center
                };

                // The 60 by 40 size passed at creation is overridden by the width and height
                // requests set just below.
                Badge btnPlus = Helpers.Controls.CreateBadge(60, 40, "+", NornetixColor.Green); 

                btnPlus.Box.BoxNotification = true;
                btnPlus.HorizontalOptions = LayoutOptions.Center;

                btnPlus.MinimumWidthRequest = 28;
                btnPlus.MinimumHeightRequest = 28;
                // On Android the badge is fixed at 28 units. On other platforms it scales with the
                // page: a page 400 units wide gives 400 × 0.2 = 80.
                btnPlus.WidthRequest = Device.RuntimePlatform == Device.Android ? 28 : Width * 0.2;
                btnPlus.HeightRequest = Device.RuntimePlatform == Device.Android ? 28 : Width * 0.2;

                // The increment is allowed only while FanSpeed is below the parameter's Max, so
                // FanSpeed never exceeds it. Example: Min 20, Max 200, FanSpeed 200, and a tap
                // does nothing. Both the bounds and ptype are captured when the screen is built.
                btnPlus.Tapped += (s, e) =>
                {
                    if (FanSpeed < maxCalibValue)
                    {
                        FanSpeed++;
                        // The new value is written to the same BoxConfig parameter that supplied
                        // the bounds, using the same two-zone and country test as the switch
                        // above. The next timer tick saves exactly this parameter.
                        switch (ptype)
                        {
                            case EnergyCalibType.sup1:
                                if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == Constants.BoxTypes.BoxSettingsCountry.TheNetherlands)
                                {
                                    NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone1.Val = FanSpeed;
                                }
                                else
                                {
                                    NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Val = FanSpeed;
                                }
                                break;
                            case EnergyCalibType.sup2:
                                if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == Constants.BoxTypes.BoxSettingsCountry.TheNetherlands)
                                {
                                    NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone2.Val = FanSpeed;
                                }
                                else
                                {
                                    NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Val = FanSpeed;
                                }
                                break;
                            default:
                                NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPoutMax.Val = FanSpeed;
                                break;
                        }

                        // This raises the change notification for FanSpeed, so the lblSpeed
                        // binding re-reads the value and redraws the readout.
                        OnPropertyChanged("FanSpeed");
                    }
                };

                Badge btnMinus = Helpers.Controls.CreateBadge(60, 40, "-", NornetixColor.Green);
                btnMinus.Box.BoxNotification = true;

                btnMinus.MinimumWidthRequest = 28;
                btnMinus.MinimumHeightRequest = 28;
                btnMinus.WidthRequest = Device.RuntimePlatform == Device.Android ? 28 : Width * 0.2;
                btnMinus.HeightRequest = Device.RuntimePlatform == Device.Android ? 28 : Width * 0.2;

                btnMinus.HorizontalOptions = LayoutOptions.Center;
                btnMinus.Tapped += (s, e) =>
                {
                    // Mirrors the plus badge: the decrement happens only while FanSpeed is above
                    // Min. Example: Min 20, FanSpeed 21, and a tap gives 20; a further tap is
                    // ignored.
                    if (FanSpeed > minCalibValue)
                    {
                        FanSpeed--;
                        switch (ptype)
                        {
                            case EnergyCalibType.sup1:
                                if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == Constants.BoxTypes.BoxSettingsCountry.TheNetherlands)
                                {
                                    NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone1.Val = FanSpeed;
                                }
                                else
                                {
                                    NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Val = FanSpeed;
                                }
                                break;
                            case EnergyCalibType.sup2:
                                if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == Constants.BoxTypes.BoxSettingsCountry.TheNetherlands)
                                {
                                    NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone2.Val = FanSpeed;
                                }
                                else
                                {
                                    NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Val = FanSpeed;
                                }
                                break;
                            default:
                                NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPoutMax.Val = FanSpeed;
                                break;
                        }

                        OnPropertyChanged("FanSpeed");
                    }
                };

                NornetixLabel lblSpeed = Helpers.Controls.CreateHtmlLabel("", NornetixColor.Black, FontAttributes.Bold, 16);
                lblSpeed.VerticalOptions = LayoutOptions.Center;
                lblSpeed.HorizontalOptions = LayoutOptions.Center;
                lblSpeed.HorizontalTextAlignment = TextAlignment.Center;
                lblSpeed.FontSize = 36;
                // A one-way binding to this page's FanSpeed. IntToPascalConverter formats the
                // number for display.
                lblSpeed.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("FanSpeed", BindingMode.OneWay, new IntToPascalConverter(), source: this));

                // A PWM percentage of 0 shows no text instead of a formatted "0" description. Any
                // other value is inserted into the WizardStep3CFanPressureDescription resource
                // string.
                if (progressValue == 0)
                {
                    // No change notification is raised here. The binding to SpeedPercentageText is
                    // created a few lines later and reads the current value when it attaches.
                    SpeedPercentageText = "";
                }
                else
                {
                    SpeedPercentageText = String.Format(AppResources.WizardStep3CFanPressureDescription, progressValue);
                }
                
                NornetixLabel lblPercentage = Helpers.Controls.CreateHtmlLabel("", NornetixColor.Black, FontAttributes.None, 16);
                lblPercentage.VerticalOptions = LayoutOptions.Center;
                lblPercentage.HorizontalOptions = LayoutOptions.Center;
                lblPercentage.HorizontalTextAlignment = TextAlignment.Center;
                // Allows the percentage description to wrap onto a second line beside the large
                // readout.
                lblPercentage.Lines = 2;
                lblPercentage.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("SpeedPercentageText", BindingMode.OneWay, source: this));

                // The readout and percentage sit side by side in one horizontal stack, which is
                // placed as a single cell spanning the badge rows.
                Xamarin.Forms.StackLayout st = new Xamarin.Forms.StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Padding = new Thickness(5, 0, 10, 0),
                    Spacing = 0,
                    MinimumWidthRequest = 50
                };
                st.Children.Add(lblSpeed);
                st.Children.Add(lblPercentage);

                g.Children.Add(btnPlus, 1, 1);
                g.Children.Add(btnMinus, 1, 2);
    
                // Put after set button since the SetRowSpan don't work.
                g.Children.Add(st, 0, 1);
                Grid.SetRowSpan(st, 2);

                // Elements are added in this order, and it sets their visual order: title,
                // subtitle, calibration grid, then the next button at the bottom.
                wizardLayout.AddElement(lblTitle);
                wizardLayout.AddElement(lblSubTitle);
                wizardLayout.AddElement(g);
                wizardLayout.AddElement(btnNext);
            }
            catch (Exception ex)
            {
                // The error is written to the debug output and any loading dialog is dismissed, so
                // a failure does not leave the user blocked behind a spinner.
                System.Diagnostics.Debug.WriteLine("ERROR: " + ex.ToString());
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Timer callback started by RenderPressureZonesEnergyCalib. While the wizard shows
        /// AirCalibration, each tick saves one parameter, refreshes box info and updates the
        /// percentage text. Once the step changes, the tick stops the shared task, so the loop ends
        /// by itself after the user moves on.
        /// </summary>
        protected async void FanSpeedSyncEnergy()
        {
            if (wizardLayout.SelectedStep == WizardStepType.AirCalibration)
            {
                try
                {
                    int progressValue;
                    // The switch on ptype picks the parameter in the same way as the render and
                    // badge code. What is saved is exactly the value the badges last wrote to
                    // NornetixJSON.
                    switch (ptype)
                    {
                        case EnergyCalibType.sup1:
                            if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == Constants.BoxTypes.BoxSettingsCountry.TheNetherlands)
                            {
                                await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibPinMaxZone1);
                            }
                            else
                            {
                                await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibPinMax);
                            }
                            // Box info is refreshed only after the save is awaited, so the PWM
                            // percentage read next can reflect the value just sent.
                            await NornetixService.Instance.RefreshBoxInfo();
                            progressValue = NornetixService.Instance.NornetixJSON.Box.EnergyFan.SupplyFanPwmPercentage;
                            break;
                        case EnergyCalibType.sup2:
                            if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == Constants.BoxTypes.BoxSettingsCountry.TheNetherlands)
                            {
                                await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibPinMaxZone2);
                            }
                            else
                            {
                                await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibPinMax);
                            }
                            await NornetixService.Instance.RefreshBoxInfo();
                            progressValue = NornetixService.Instance.NornetixJSON.Box.EnergyFan.SupplyFanPwmPercentage;
                            break;
                        // The exhaust path saves CalibPoutMax and reads the exhaust fan's PWM
                        // percentage instead of the supply fan's.
                        default:
                            await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibPoutMax);
                            await NornetixService.Instance.RefreshBoxInfo();
                            progressValue = NornetixService.Instance.NornetixJSON.Box.EnergyFan.ExhaustFanPwmPercentage;
                            break;
                    }

                    // Same rule as in the render method: 0 gives empty text, and any other
                    // percentage fills the resource string.
                    if (progressValue == 0)
                    {
                        SpeedPercentageText = "";
                    }
                    else
                    {
                        SpeedPercentageText = String.Format(AppResources.WizardStep3CFanPressureDescription, progressValue);
                    }

                    // Unlike the first assignment during rendering, the binding already exists
                    // here. This notification is what makes lblPercentage show the new text.
                    OnPropertyChanged("SpeedPercentageText");
                }
                catch(Exception ex)
                {
                    ;
                }
            }
            else
            {
                // Reached on the first tick after the wizard leaves AirCalibration. The same
                // App-level task is stopped that RenderPressureZonesEnergyCalib replaces on each
                // render.
                App.WizardFanSpeedTask.Stop();
            }
        }
        #endregion

        #region StepEco_Setflow
        /// <summary>
        /// Eco step A is an introduction screen with title, subtitle and next button, and it does
        /// not touch the box. It creates btnNext and wires btnNext_Tapped; the calibration render
        /// method above later reuses that button and only changes its text.
        /// </summary>
        void StepAEco_BeforeCalib()
        {
            wizardLayout.SelectedBadge = Constants.WizardStepBadgeType.A;

            NornetixLabel lblTitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3ATitle, NornetixColor.Black, FontAttributes.Bold, 19);
            NornetixLabel lblSubTitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3ASubTitle, NornetixColor.TextGray, FontAttributes.None, 16);
            // A new button is created each time this step is shown, and the handler is attached to
            // that new instance. A handler on an earlier button instance does not carry over.
            btnNext = Helpers.Controls.CreateButton(AppResources.ApplicationButtonNext, NornetixColor.White, FontAttributes.Bold, 19, NornetixColor.Green, new Thickness(0, 0, 0, 0), 40);
            btnNext.VerticalOptions = LayoutOptions.End;
            btnNext.Tapped += btnNext_Tapped;

            wizardLayout.AddElement(lblTitle);
            wizardLayout.AddElement(lblSubTitle);
            wizardLayout.AddElement(btnNext);
        }

        /// <summary>
        /// Eco step B shows the flow settings. Badge B is selected and the bottom area hidden
        /// before the awaited connection check.
        /// </summary>
        async void StepBEco_SetFlow()
        {
            wizardLayout.SelectedBadge = Constants.WizardStepBadgeType.B;
            wizardLayout.HideBottom = true;

            var boxConnected = await NornetixService.Instance.IsBoxConnected();
            if (boxConnected)
            {
                // Two-zone eco boxes get a per-zone list and other boxes a master-only list.
                // ToList fixes the sequence into ZoneList before RenderSetFlowZonesEco reads it.
                if (NornetixService.Instance.IsEcoTwoZone)
                {
                    ZoneList = NornetixService.Instance.WizardBuildZonesEcoList().ToList();
                    RenderSetFlowZonesEco();
                }
                else
                {
                    ZoneList = NornetixService.Instance.WizardBuildMasterEcoList().ToList();
                    RenderSetFlowZonesEco();
                }
            }
            else
            {
                // With no connection, the alert runs on the UI thread and this same step is then
                // retried. A box that stays disconnected leads to a fresh alert after each one is
                // dismissed, until the box connects.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.ShowBoxConnectionAlert();
                    StepBEco_SetFlow();
                });
            }
        }
        #endregion

    }
}
