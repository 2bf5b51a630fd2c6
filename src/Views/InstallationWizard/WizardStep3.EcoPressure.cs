/*
 * Runs two eco-fan steps of the installation wizard: a timed calibration and a manual
 * pressure-zone adjustment. StepEEco_Calibration sets the fan sub-state to zero, starts
 * calibration on the box and builds a countdown screen. It then polls the box until calibration is
 * reported valid, reports an error, or the local deadline passes. RenderPressureZonesEcoCalib lets
 * the user step one zone's maximum between its Min and Max with plus and minus badges, and changes
 * only the local model. A recurring FanSpeedSyncEco task pushes that value to the box and shows
 * the resulting fan PWM level. The page fields FanSpeed, ptype, TicksRemaining and
 * SpeedPercentageText carry state between these methods and the bound labels.
 */
using System;
using System.Threading.Tasks;
using ZalleDex.Controls.Badge;
using ZalleDex.Controls.LayoutWizard;
using ZalleDex.Helpers;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Models;
using ZalleDex.Renderers;
using ZalleDex.Resources;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms;
using ZalleDex.Views.InstallationWizard;
using Acr.UserDialogs;

namespace ZalleDex.Views.InstallationWizard
{
    public partial class WizardStep3 : ZalleDex.Controls.WizardContentPage.WizardContentPage
    {
        async Task StepEEco_Calibration(ZalleDex.Helpers.Constants.WizardStepBadgeType SelectedBadge)
        {
            // The loading dialog stays up only while the box commands run and is disposed before
            // the screen is built. ConfigMaxSubState is written to the model and saved before
            // StartCalib is sent, so calibration starts with that parameter already on the box.
            using (var dialog = Acr.UserDialogs.UserDialogs.Instance.Loading(ZalleDex.Resources.AppResources.ApplicationLoading))
            {
                NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.ConfigMaxSubState.Val = 0;
                await NornetixService.Instance.SaveEcoConfig(ModelTypes.EcoConfig.EcoFan, ModelTypes.EcoConfigParameters.EcoFan_ConfigMaxSubState);
                await NornetixService.Instance.SetCalibrationMode(BoxCalibrationCommands.StartCalib);
            }
            wizardLayout.SelectedBadge = SelectedBadge;
            wizardLayout.HideBottom = true;
            btnNext.Text = AppResources.ApplicationButtonNextStep;
            btnNext.VerticalOptions = LayoutOptions.EndAndExpand;
            // The next button stays disabled until the polling loop below ends, by whatever route.
            btnNext.IsEnabled = false;
            // On phones the progress-bar row is Auto-sized, so the three Star rows share the rest
            // of the height 2:2:1. On other idioms all four rows are Star rows in the ratio
            // 2:2:2:1.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                this.gridLayout = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, RowSpacing = 0, RowDefinitions = {
                        new RowDefinition {Height = new GridLength(2, GridUnitType.Star)},
                        new RowDefinition {Height = new GridLength(2,  GridUnitType.Auto)},
                        new RowDefinition {Height = new GridLength(2,  GridUnitType.Star)},
                        new RowDefinition {Height = new GridLength(1,  GridUnitType.Star)}
                    }
                };
            }
            else
            {
                this.gridLayout = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, RowSpacing = 0, RowDefinitions = {
                        new RowDefinition {Height = new GridLength(2, GridUnitType.Star)},
                        new RowDefinition {Height = new GridLength(2, GridUnitType.Star)},
                        new RowDefinition {Height = new GridLength(2, GridUnitType.Star)},
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
                    }
                };
            }

            // First layout line (title + description)
            var layout = new StackLayout { HorizontalOptions= LayoutOptions.FillAndExpand, VerticalOptions= LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical };
            var titleCalibration = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3DTitle, NornetixColor.Black, FontAttributes.Bold, 19);
            var labelCalibration1 = new Controls.NornetixLabel
            {
                TextColor = NornetixColor.TextGray,
                Text = string.Format(ZalleDex.Resources.AppResources.WizardStep3DSubTitle, (string.Format("{0:0.0}", NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanCalibInfo.CalibTotalTime / 60.0)).ToString()), 
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 16
            };
            
            labelCalibration1.AdjustFontSize();
            layout.Children.Add(titleCalibration);
            layout.Children.Add(labelCalibration1);
            gridLayout.Children.Add(layout, 0, 0);

            var progressBar = new CustomProgressBar { };
            // ticks keeps the total duration fixed for the progress arithmetic, while
            // TicksRemaining is overwritten with the box's remaining time on each poll.
            int ticks = TicksRemaining = NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanCalibInfo.CalibTotalTime;
            gridLayout.Children.Add(progressBar, 0, 1);

            var layoutTime = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical };
            var lbl = Helpers.Controls.CreateHtmlLabel(string.Empty, NornetixColor.Black, FontAttributes.None, 16);
            lbl.FontAttributes = FontAttributes.Bold;
            lbl.FontSize = 36;
            lbl.AdjustFontSize();
            lbl.HorizontalOptions = LayoutOptions.CenterAndExpand;
            // The binding source is this page, so the big label shows TicksRemaining through
            // TicksToTimeConverter rather than holding its own text.
            lbl.SetBinding(Label.TextProperty, new Binding("TicksRemaining", BindingMode.OneWay, new Converters.TicksToTimeConverter(), null, null, this));
            
            var lblMinuten = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3DTimer, Color.Black, FontAttributes.None, 16);

            lblMinuten.HorizontalOptions = LayoutOptions.Center;
            layoutTime.Children.Add(lbl);
            layoutTime.Children.Add(lblMinuten);
            gridLayout.Children.Add(layoutTime, 0, 2);
            // The page's shared btnNext is placed in the last grid row, below the timer.
            gridLayout.Children.Add(btnNext, 0, 3);

            wizardLayout.AddElement(gridLayout);
            await wizardLayout.ScrollToTop(false);

            // The deadline is measured on the local clock, so the loop stops after ticks seconds
            // even if the box never reports valid or an error. With ticks of 0 the loop body never
            // runs.
            DateTime endTime = DateTime.Now.AddSeconds(ticks);
            // lastCheck starts at the whole seconds left until endTime. Because of truncation this
            // is ticks or one less.
            int lastCheck = (int) (endTime - DateTime.Now).TotalSeconds;
            while (DateTime.Now < endTime)
            {
                // The cached EcoInfo is replaced on every poll and may become null, which is why
                // the next line checks it before use.
                NornetixService.Instance.NornetixJSON.EcoInfo = await NornetixService.Instance.BoxService.GetEcoInfo();

                if (NornetixService.Instance.NornetixJSON.EcoInfo != null && NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanCalibInfo != null)
                {
                    var timeLeft = NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanCalibInfo.CalibRemainingTime;
                    this.TicksRemaining = timeLeft;
                    // The fraction is (ticks - timeLeft + 1) / ticks. With ticks 300 and timeLeft
                    // 150, the bar animates to 151/300, about 0.50. Each call awaits a 250 ms
                    // animation, which slows the poll rate.
                    await progressBar.ProgressTo((1.0 / ticks) * ((ticks - timeLeft) + 1), 250, Easing.Linear);
                    // Validity and error are checked only when the remaining time drops below
                    // lastCheck, and the threshold then moves down 10 seconds. With ticks 300, the
                    // first check happens once remaining is below 299 or 300, and the next below
                    // 289 or 290. If the box's time jumps ahead, checks run on consecutive polls
                    // until the threshold catches up.
                    if (TicksRemaining < lastCheck)
                    {
                        lastCheck -= 10;
                        try
                        {
                            // On success the counter is zeroed and the button enabled at once. The
                            // break leads to the code after the loop, which animates the bar to
                            // full again.
                            if (NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanCalibInfo.CalibIsValid)
                            {
                                this.TicksRemaining = 0;
                                btnNext.IsEnabled = true;
                                await progressBar.ProgressTo(0, 250, Easing.Linear);
                                break;
                            }
                            else if (!NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanCalibInfo.CalibError.Equals("0x00000000"))
                            {
                                // Toon alert en cancel
                                this.TicksRemaining = 0;
                                // The alert is queued on the main thread without being awaited.
                                // The loop therefore leaves immediately, and StepAEco_BeforeCalib
                                // is called while the alert may still be pending. Any CalibError
                                // other than the compared string counts as a failure. If
                                // CalibError is null, Equals throws and the empty catch lets
                                // polling continue.
                                Device.BeginInvokeOnMainThread(async () => await App.ShowCalibrationError(NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanCalibInfo.CalibError));
                                this.StepAEco_BeforeCalib();
                                break;
                            }
                        }
                        catch (Exception) { }
                    }
                }
                // Each poll waits 100 ms plus the time taken by GetEcoInfo and the progress
                // animation.
                await Task.Delay(100);
            }
            // Reached after success, after an error or at the deadline. In every case the bar is
            // filled, the counter zeroed and the next button enabled.
            await progressBar.ProgressTo(1, 250, Easing.Linear);
            this.TicksRemaining = 0;
            btnNext.IsEnabled = true;
        }

        async Task RenderPressureZonesEcoCalib(EnergyCalibType ptype)
        {
            int FanMaximaVerwarmingHoog;
            int FanMinimaVerwarmingHoog;
            int FanMaximaVerwarmingLaag;

            // ptype is stored on the page so that FanSpeedSyncEco, running later on the timer,
            // saves the same zone that the badges edit.
            this.ptype = ptype;
            string title = "";
            string subtitle = "";

            if (ptype == EnergyCalibType.sup2)
            {
                // Max and Min of the zone setting bound the plus and minus badges; Val is the
                // starting value shown.
                FanMaximaVerwarmingLaag = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone2Max.Max;
                FanMinimaVerwarmingHoog = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone2Max.Min;
                FanMaximaVerwarmingHoog = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone2Max.Val;
                // The two-zone variant has separate texts for zone 1 and zone 2. A single-zone box
                // uses the same generic title for either ptype.
                if (NornetixService.Instance.IsEcoTwoZone)
                {
                    title = ZalleDex.Resources.AppResources.WizardStep3CEcoCalibrateEta2Title;
                    subtitle = ZalleDex.Resources.AppResources.WizardStep3CEcoCalibrateEta2Subtitle;
                }
                else
                {
                    title = ZalleDex.Resources.AppResources.WizardStep3CEcoCalibrateEtaTitle;
                    subtitle = ZalleDex.Resources.AppResources.WizardStep3CEcoCalibrateEtaSubtitle;
                }
                // FanSpeed starts from the stored zone maximum, so the first tap sets Val to that
                // value plus or minus one.
                FanSpeed = FanMaximaVerwarmingHoog; 
            }
            else
            {
                FanMaximaVerwarmingLaag = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone1Max.Max;
                FanMinimaVerwarmingHoog = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone1Max.Min;
                FanMaximaVerwarmingHoog = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone1Max.Val;
                
                if (NornetixService.Instance.IsEcoTwoZone)
                {
                    title = ZalleDex.Resources.AppResources.WizardStep3CEcoCalibrateEta1Title;
                    subtitle = ZalleDex.Resources.AppResources.WizardStep3CEcoCalibrateEta1Subtitle;
                }
                else
                {
                    title = ZalleDex.Resources.AppResources.WizardStep3CEcoCalibrateEtaTitle;
                    subtitle = ZalleDex.Resources.AppResources.WizardStep3CEcoCalibrateEtaSubtitle;
                }
                FanSpeed = FanMaximaVerwarmingHoog;
            }

            // Any previous sync task is stopped before a new one is created, so only the latest
            // instance keeps polling at WizardFanSpeedRefreshRateEnergyEco seconds.
            App.WizardFanSpeedTask?.Stop();
            App.WizardFanSpeedTask = new RecurringTask(FanSpeedSyncEco, TimeSpan.FromSeconds(Helpers.Constants.Network.WizardFanSpeedRefreshRateEnergyEco));
            App.WizardFanSpeedTask.Start();

            btnNext.Text = AppResources.ApplicationButtonNextStep;

            var lblCalibrationStep3 = ZalleDex.Helpers.Controls.CreateHtmlLabel(title, NornetixColor.Black, FontAttributes.Bold, 19);
            var lblCalibrationStep4 = ZalleDex.Helpers.Controls.CreateHtmlLabel(subtitle, NornetixColor.TextGray, FontAttributes.None, 16);
            var lblCalibrationStep4b = ZalleDex.Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3CFanEndSubTitle, NornetixColor.TextGray, FontAttributes.None, 16);
            Grid fanSpeedBadgeLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                RowDefinitions = {
                    new RowDefinition { Height=GridLength.Auto },
                    new RowDefinition { Height=GridLength.Auto }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Margin = new Thickness(10, 10),

            };

            var badgePlus = Helpers.Controls.CreateBadge(60, 40, "+", NornetixColor.Green, LayoutOptions.Center);
            badgePlus.Box.BoxNotification = true;
            // The tap changes only the local JSON model. The new value reaches the box on the next
            // FanSpeedSyncEco tick, which saves the zone parameter.
            badgePlus.Tapped += (s, e) => {
                // Max is an inclusive upper bound. With Max 150 and FanSpeed 150 the tap is
                // ignored, and with FanSpeed 149 it becomes 150.
                if (FanSpeed < FanMaximaVerwarmingLaag)
                {
                    FanSpeed++;
                    if (ptype == EnergyCalibType.sup2)
                    {
                        NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone2Max.Val = FanSpeed;
                    }
                    else
                    {
                        NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone1Max.Val = FanSpeed;
                    }
                    // Raising the change notification updates the label bound to FanSpeed through
                    // IntToPascalConverter.
                    this.OnPropertyChanged("FanSpeed");
                }
            };

            var badgeMinus = Helpers.Controls.CreateBadge(60, 40, "-", NornetixColor.Green, LayoutOptions.Center);
            badgeMinus.Box.BoxNotification = true;
            badgeMinus.Tapped += (s, e) => {
                // Min is an inclusive lower bound, mirroring the plus badge.
                if (FanSpeed > FanMinimaVerwarmingHoog)
                {
                    FanSpeed--;
                    if (ptype == EnergyCalibType.sup2)
                    {
                        NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone2Max.Val = FanSpeed;
                    }
                    else
                    {
                        NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone1Max.Val = FanSpeed;
                    }
                    this.OnPropertyChanged("FanSpeed");
                }
            };

            var fanSpeedBadge = ZalleDex.Helpers.Controls.CreateHtmlLabel("", NornetixColor.Black, FontAttributes.Bold, 16);

            fanSpeedBadge.VerticalOptions = LayoutOptions.Center;
            fanSpeedBadge.HorizontalOptions = LayoutOptions.Center;
            fanSpeedBadge.HorizontalTextAlignment = TextAlignment.Center;
            fanSpeedBadge.FontSize = 36;
            // The label is bound to the page's FanSpeed, so badge taps update it without any
            // direct reference to the label.
            fanSpeedBadge.SetBinding(Label.TextProperty, new Binding("FanSpeed", BindingMode.OneWay, new Converters.IntToPascalConverter(), null, null, this));

            // The initial description uses the stored zone value and is shown only for values from
            // 1 to 100. Later ticks replace it with the box's PWM level.
            if (FanSpeed != 0 && FanSpeed <= 100)
            {
                SpeedPercentageText = string.Format(AppResources.WizardStep3CFanPressureDescription, FanSpeed);
            }
            else
            {
                SpeedPercentageText = "";
            }
            var percentLabel = ZalleDex.Helpers.Controls.CreateHtmlLabel("", NornetixColor.Black, FontAttributes.None, 16);

            percentLabel.VerticalOptions = LayoutOptions.Center;
            percentLabel.HorizontalOptions = LayoutOptions.Center;
            percentLabel.HorizontalTextAlignment = TextAlignment.Center;
            percentLabel.Lines = 2;
            // The binding is created after SpeedPercentageText is assigned, so the label starts
            // with the text computed above.
            percentLabel.SetBinding(Label.TextProperty, new Binding("SpeedPercentageText", BindingMode.OneWay, null, null, null, this));
            var layoutFanSpeedLevel = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.CenterAndExpand, Padding = new Thickness(5, 0, 10, 0), Spacing = 0, MinimumWidthRequest = 50 };
            layoutFanSpeedLevel.Children.Add(fanSpeedBadge);
            layoutFanSpeedLevel.Children.Add(percentLabel);

            // Grid.Children.Add takes the column first and then the row. Both badges go in column
            // 1, plus above minus.
            fanSpeedBadgeLayout.Children.Add(badgePlus, 1, 1);
            fanSpeedBadgeLayout.Children.Add(badgeMinus, 1, 2);
            fanSpeedBadgeLayout.Children.Add(layoutFanSpeedLevel, 0, 1);
            // The value block spans two rows in column 0 so it sits beside both badges.
            Grid.SetRowSpan(layoutFanSpeedLevel, 2);

            // Elements are appended in display order: title, explanation, value with badges, then
            // the shared next button.
            wizardLayout.AddElement(lblCalibrationStep3);
            wizardLayout.AddElement(lblCalibrationStep4);
            wizardLayout.AddElement(fanSpeedBadgeLayout);
            wizardLayout.AddElement(btnNext);
        }

        // Sync the manual fan speed
        protected async void FanSpeedSyncEco()
        {
            // The sync runs only while the wizard is on the AirCalibration step. Otherwise the
            // else branch stops the recurring task, so it ends itself once the user moves on.
            if (wizardLayout.SelectedStep == WizardStepType.AirCalibration)
            {
                try
                {
                    int Level;
                    // The save sends the zone Max parameter whose Val the badges changed. The
                    // refresh that follows reads back the fan's actual PWM level.
                    if (ptype == EnergyCalibType.sup2)
                    {
                        await NornetixService.Instance.SaveEcoConfig(ModelTypes.EcoConfig.EcoFan, ModelTypes.EcoConfigParameters.EcoFan_PZone2Max);
                        await NornetixService.Instance.RefreshEcoInfo();
                        Level = NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanInfo.FanPWMLevel;
                    }
                    else
                    {
                        await NornetixService.Instance.SaveEcoConfig(ModelTypes.EcoConfig.EcoFan, ModelTypes.EcoConfigParameters.EcoFan_PZone1Max);
                        await NornetixService.Instance.RefreshEcoInfo();
                        Level = NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanInfo.FanPWMLevel;
                    }

                    // Only levels from 1 to 100 get a description. A 0 or an out-of-range value
                    // clears the text.
                    if (Level != 0 && Level <= 100)
                    {
                        SpeedPercentageText = string.Format(AppResources.WizardStep3CFanPressureDescription, Level);
                    }
                    else
                    {
                        SpeedPercentageText = "";
                    }

                    // Raised explicitly so the bound percentage label re-reads
                    // SpeedPercentageText.
                    OnPropertyChanged("SpeedPercentageText");
                }
                catch (Exception) { }
            }
            else
            {
                // Nothing is saved on this path. The timer is simply stopped.
                App.WizardFanSpeedTask.Stop();
            }
        }

        /// <summary>
        /// Increments FanSpeed up to an inclusive limit of 100 and writes it to
        /// BoxConfig.Fan.MaxHighLevel rather than to an eco zone. At 100 the call does nothing.
        /// </summary>
        void bxa(object s, EventArgs e)
        {
            if(FanSpeed < 100)
            {
                FanSpeed += 1;
                NornetixService.Instance.NornetixJSON.BoxConfig.Fan.MaxHighLevel.Val = FanSpeed;
                this.OnPropertyChanged("FanSpeed");
            }
        }
        /// <summary>
        /// Decrements FanSpeed down to an inclusive limit of 0 and writes it to the same
        /// MaxHighLevel value. At 0 the call does nothing.
        /// </summary>
        void bxb(object s, EventArgs e)
        {
            if(FanSpeed > 0)
            {
                FanSpeed -= 1;
                NornetixService.Instance.NornetixJSON.BoxConfig.Fan.MaxHighLevel.Val = FanSpeed;
                this.OnPropertyChanged("FanSpeed");
            }
        }
        
    }
}
