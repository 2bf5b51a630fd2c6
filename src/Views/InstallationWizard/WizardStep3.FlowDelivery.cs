/*
 * Builds the wizard step 3 screens where the installer nudges a fan value up or down with plus and
 * minus badges while a recurring task polls the box. ObtainFlowDelivery starts a poll task, awaits
 * a calibration command to the box, then lays out a title, a grid holding the bound value beside
 * the two badges, and the next button. ObtainEnergyCalibrationFlow first picks a range, texts and
 * a reference fan percentage from the calibration type, then replaces the poll task with the
 * energy variant and builds a similar grid that shows the value through a pressure converter. Both
 * methods share the FanSpeed property and App.WizardFanSpeedTask. Each badge tap writes FanSpeed
 * straight into the shared NornetixJSON model and raises a change notice so the bound label
 * redraws.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZalleDex.Controls;
using ZalleDex.Converters;
using ZalleDex.Helpers;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Models;
using ZalleDex.Resources;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace ZalleDex.Views.InstallationWizard
{
    public partial class WizardStep3 : Controls.WizardContentPage.WizardContentPage
    {
        private async Task ObtainFlowDelivery()
        {
            // Polling starts before the calibration command is awaited, so FanSpeedSync may
            // already run while the box changes mode. The task is kept on App, which lets
            // ObtainEnergyCalibrationFlow stop and replace it later.
            App.WizardFanSpeedTask = new RecurringTask(FanSpeedSync, TimeSpan.FromSeconds(Helpers.Constants.Network.WizardFanSpeedRefreshRate));
            App.WizardFanSpeedTask.Start();
            // The controls below are built only after this call completes. If it throws, none of
            // them are added to wizardLayout.
            await NornetixService.Instance.SetCalibrationMode(Helpers.Constants.BoxCalibrationCommands.ConfigMax);
            
            // btnNext is a shared page button. Its caption is set here because it is appended last
            // to this screen's layout.
            btnNext.Text = AppResources.ApplicationButtonNextStep;
            
            var labelTitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3CTitle, 
                NornetixColor.Black,
                FontAttributes.Bold, 
                19);
            
            var labelSubtitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3CFanSubTitle, 
                NornetixColor.TextGray,
                FontAttributes.None, 
                16);
            
            var labelEndSubtitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3CFanEndSubTitle, 
                NornetixColor.TextGray,
                FontAttributes.None, 
                16);

            // Four star rows weighted 1, 2, 2, 1. Only rows 1 and 2 receive children, so rows 0
            // and 3 act as flexible padding that keeps the badges and the value vertically
            // centred. Both columns size to their content.
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Star},
                    new RowDefinition {Height = new GridLength(2, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(2, GridUnitType.Star)},
                    new RowDefinition {Height = GridLength.Star},
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = GridLength.Auto}
                }
            };
            
            // The plus and minus badges are created with identical arguments and differ only in
            // their label and their tap handler.
            var badge_increase = Helpers.Controls.CreateBadge(
                60,
                40,
                "+",
                NornetixColor.Green,
                LayoutOptions.Center
            );

            badge_increase.Box.BoxNotification = true;
            badge_increase.Tapped += (s, e) =>
            {
                // The upper bound is the fixed constant WizardFanSpeedMax, not a value from the
                // box config. For example, with FanSpeed one below that constant, a tap raises it
                // to the maximum and every further tap is ignored.
                if (FanSpeed < Helpers.Constants.BoxConstants.WizardFanSpeedMax)
                {
                    FanSpeed += 1;

                    // The new value is written into the shared configuration model at once, so
                    // whatever later reads NornetixJSON sees the installer's latest choice without
                    // an explicit save here.
                    NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPoutMax.Val = FanSpeed;
                    // FanSpeed changes by direct assignment here, so this explicit notice is what
                    // makes the OneWay binding on fanSpeedLabel pick up the new number.
                    OnPropertyChanged("FanSpeed");
                }
            };

            var badge_decrease = Helpers.Controls.CreateBadge(
                60,
                40,
                "-",
                NornetixColor.Green,
                LayoutOptions.Center
            );

            badge_decrease.Box.BoxNotification = true;
            badge_decrease.Tapped += (s, e) =>
            {
                // Mirrors the increase handler with WizardFanSpeedMin as the floor. Together they
                // keep FanSpeed between the two constants, provided it started inside that range.
                if (FanSpeed > Helpers.Constants.BoxConstants.WizardFanSpeedMin)
                {
                    FanSpeed -= 1;

                    // Writes to the same CalibPoutMax field as the increase handler, so both
                    // directions edit one stored value.
                    NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPoutMax.Val = FanSpeed;
                    OnPropertyChanged("FanSpeed");
                }
            };

            // Created with empty text. The binding below supplies the real content as soon as it
            // is set.
            var fanSpeedLabel = Helpers.Controls.CreateHtmlLabel("",
                NornetixColor.Black,
                FontAttributes.Bold,
                16
            );
            fanSpeedLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            fanSpeedLabel.HorizontalOptions = LayoutOptions.Center;
            fanSpeedLabel.HorizontalTextAlignment = TextAlignment.Center;
            fanSpeedLabel.FontSize = 36;
            fanSpeedLabel.AdjustFontSize();
            // The binding source is passed explicitly as this page, so it does not depend on the
            // label's BindingContext. IntToPercentConverter turns the integer FanSpeed into the
            // displayed text.
            fanSpeedLabel.SetBinding(Label.TextProperty, new Binding("FanSpeed", BindingMode.OneWay, new IntToPercentConverter(), null, null, this));


            // In this variant the description under the value is a fixed resource string. The
            // energy variant binds it to SpeedPercentageText instead.
            var speedPercentageLabel = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3CFanPercentDescription,
                NornetixColor.Black,
                FontAttributes.None,
                16
            );
            speedPercentageLabel.VerticalOptions = LayoutOptions.CenterAndExpand;

            var layoutSpeed = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0, Padding = new Thickness(0, 0, 10, 0),
                MinimumWidthRequest = 50
            };

            layoutSpeed.Children.Add(fanSpeedLabel);
            layoutSpeed.Children.Add(speedPercentageLabel);

            grid.Children.Add(badge_increase, 1, 1);
            grid.Children.Add(badge_decrease, 1, 2);
            // Grid.Children.Add takes column then row: the value stack goes in column 0 at row 1,
            // and the badges sit in column 1 at rows 1 and 2.
            grid.Children.Add(layoutSpeed, 0, 1);
            // Spanning both badge rows centres the value vertically between the plus and minus
            // buttons.
            Grid.SetRowSpan(layoutSpeed, 2);

            // The order of AddElement calls fixes the top-to-bottom order on screen: title,
            // subtitle, grid, closing text, then the next button.
            wizardLayout.AddElement(labelTitle);
            wizardLayout.AddElement(labelSubtitle);
            wizardLayout.AddElement(grid);
            wizardLayout.AddElement(labelEndSubtitle);
            wizardLayout.AddElement(btnNext);
        }

        /// <summary>
        /// ptype selects which stored calibration field is edited. sup1 and sup2 use the supply
        /// inlet fields, and every other value falls to the default branch with CalibPoutMax and
        /// the exhaust fan.
        /// </summary>
        private async Task ObtainEnergyCalibrationFlow(EnergyCalibType ptype)
        {
            // max and min are captured by the tap handlers below. The limits are therefore fixed
            // when the screen is built, and later changes to the config Min/Max do not move them.
            int max = 0;
            int min = 0;

            string calibTitle = "";
            string calibSubtitle = "";
            int pressure = 0;

            switch (ptype)
            {
                case EnergyCalibType.sup1:
                    // The per-zone fields CalibPinMaxZone1 and CalibPinMaxZone2 are used only when
                    // the box is two-zone and its country is TheNetherlands. In every other case
                    // both supply types share CalibPinMax, and with it one range.
                    if(NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == ZalleDex.Helpers.Constants.BoxTypes.BoxSettingsCountry.TheNetherlands) {
                        max = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone1.Max;
                        min = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone1.Min;
                        if(NornetixService.Instance.IsEnergyTwoZone) {
                            calibTitle = AppResources.WizardStep3CEnergyCalibrateSup1Title;
                            calibSubtitle = AppResources.WizardStep3CEnergyCalibrateSup1Subtitle;
                        }
                        else
                        {
                            calibTitle = AppResources.WizardStep3CEnergyCalibrateSupTitle;
                            calibSubtitle = AppResources.WizardStep3CEnergyCalibrateSupSubtitle;
                        }
                    }
                    else
                    {
                        max = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Max;
                        min = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Min;
                        calibTitle = AppResources.WizardStep3CEnergyCalibrateSupTitle;
                        calibSubtitle = AppResources.WizardStep3CEnergyCalibrateSupSubtitle;
                    }
                    // Both supply types read the supply fan PWM percentage. The value only feeds
                    // the description text under the number and does not affect the range.
                    pressure = NornetixService.Instance.NornetixJSON.Box.EnergyFan.SupplyFanPwmPercentage;
                break;
                case EnergyCalibType.sup2:
                    if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == Helpers.Constants.BoxTypes.BoxSettingsCountry.TheNetherlands) {
                        max = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone2.Max;
                        min = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone2.Min;
                        if(NornetixService.Instance.IsEnergyTwoZone) {
                            calibTitle = AppResources.WizardStep3CEnergyCalibrateSup2Title;
                            calibSubtitle = AppResources.WizardStep3CEnergyCalibrateSup2Subtitle;
                        }
                        else
                        {
                            calibTitle = AppResources.WizardStep3CEnergyCalibrateSupTitle;
                            calibSubtitle = AppResources.WizardStep3CEnergyCalibrateSupSubtitle;
                        }
                    }
                    else
                    {
                        max = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Max;
                        min = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Min;
                        calibTitle = AppResources.WizardStep3CEnergyCalibrateSupTitle;
                        calibSubtitle = AppResources.WizardStep3CEnergyCalibrateSupSubtitle;
                    }
                    pressure = NornetixService.Instance.NornetixJSON.Box.EnergyFan.SupplyFanPwmPercentage;
                break;
                // Any ptype other than sup1 or sup2 lands here and uses the exhaust fan percentage
                // together with the CalibPoutMax range.
                default:
                        max = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPoutMax.Max;
                        min = NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPoutMax.Min;
                        calibTitle = AppResources.WizardStep3CEnergyCalibrateEhaTitle;
                        calibSubtitle = AppResources.WizardStep3CEnergyCalibrateEhaSubtitle;
                        pressure = NornetixService.Instance.NornetixJSON.Box.EnergyFan.ExhaustFanPwmPercentage;
                break;
            }

            // The energy variant polls with its own refresh interval and sync method. It stops and
            // replaces whatever task App.WizardFanSpeedTask held before.
            App.WizardFanSpeedTask?.Stop();
            // Uses a separate refresh constant and FanSpeedSyncEnergy. Because the old task is
            // stopped first, only one poller is left running through App.WizardFanSpeedTask.
            App.WizardFanSpeedTask = new RecurringTask(FanSpeedSyncEnergy, TimeSpan.FromSeconds(Helpers.Constants.Network.WizardFanSpeedRefreshRateEnergyEco));
            App.WizardFanSpeedTask.Start();
            btnNext.Text = AppResources.ApplicationButtonNextStep;
            
            var labelTitle = Helpers.Controls.CreateHtmlLabel(calibTitle,
                NornetixColor.Black,
                FontAttributes.Bold, 
                19);
            
            var labelSubtitle = Helpers.Controls.CreateHtmlLabel(calibSubtitle,
                NornetixColor.TextGray,
                FontAttributes.None, 
                16);
            
            var labelEndSubtitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3CFanEndSubTitle, 
                NornetixColor.TextGray,
                FontAttributes.None, 
                16);

            // Column 0 is star-sized, so the value stack takes the width the badges leave over.
            // The margin keeps the block off the layout edges.
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto}
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Auto}
                },
                Margin = new Thickness(10, 10)
            };
            
            var badge_increase = Helpers.Controls.CreateBadge(
                60,
                40,
                "+",
                NornetixColor.Green,
                LayoutOptions.Center
            );

            badge_increase.Box.BoxNotification = true;
            badge_increase.Tapped += (s, e) =>
            {
                // Bounded by the captured max rather than a constant. For example, with min 40 and
                // max 100, FanSpeed 99 becomes 100 on one tap and then stays there.
                if (FanSpeed < max)
                {
                    FanSpeed += 1;

                    // Repeats the same type, zone and country test used when choosing the range.
                    // This makes the value land in the same field whose Min and Max bounded it.
                    switch (ptype)
                    {
                        case EnergyCalibType.sup1:
                            if(NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == ZalleDex.Helpers.Constants.BoxTypes.BoxSettingsCountry.TheNetherlands) {
                                NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone1.Val = FanSpeed;
                            }
                            else
                            {
                                NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Val = FanSpeed;
                            }
                        break;
                        case EnergyCalibType.sup2:
                            if(NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == ZalleDex.Helpers.Constants.BoxTypes.BoxSettingsCountry.TheNetherlands) {
                                NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone2.Val = FanSpeed;
                            }
                            else
                            {
                                NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Val = FanSpeed;
                            }
                        break;
                        default:
                            // Matches the field used by ObtainFlowDelivery, so both screens edit
                            // the same stored value for the exhaust case.
                            NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPoutMax.Val = FanSpeed;
                        break;
                    }

                    OnPropertyChanged("FanSpeed");
                }
            };

            var badge_decrease = Helpers.Controls.CreateBadge(
                60,
                40,
                "-",
                NornetixColor.Green,
                LayoutOptions.Center
            );

            badge_decrease.Box.BoxNotification = true;
            badge_decrease.Tapped += (s, e) =>
            {
                // Mirrors the increase handler with the captured min as the floor. FanSpeed then
                // stays within the selected field's range, provided it started inside it.
                if (FanSpeed > min)
                {
                    FanSpeed -= 1;

                    switch (ptype)
                    {
                        case EnergyCalibType.sup1:
                            if(NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == ZalleDex.Helpers.Constants.BoxTypes.BoxSettingsCountry.TheNetherlands) {
                                NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMaxZone1.Val = FanSpeed;
                            }
                            else
                            {
                                NornetixService.Instance.NornetixJSON.BoxConfig.Energy.CalibPinMax.Val = FanSpeed;
                            }
                        break;
                        case EnergyCalibType.sup2:
                            if(NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == ZalleDex.Helpers.Constants.BoxTypes.BoxSettingsCountry.TheNetherlands) {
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

            var fanSpeedLabel = Helpers.Controls.CreateHtmlLabel("",
                NornetixColor.Black,
                FontAttributes.Bold,
                16
            );
            fanSpeedLabel.VerticalOptions = LayoutOptions.Center;
            fanSpeedLabel.HorizontalOptions = LayoutOptions.Center;
            fanSpeedLabel.HorizontalTextAlignment = TextAlignment.Center;
            fanSpeedLabel.FontSize = 36;
            // Same binding pattern as the fan screen, but IntToPascalConverter renders the integer
            // as a pressure reading instead of a percentage.
            fanSpeedLabel.SetBinding(Label.TextProperty, new Binding("FanSpeed", BindingMode.OneWay, new IntToPascalConverter(), null, null, this));

            // A zero percentage yields empty text instead of a formatted sentence. Otherwise the
            // percentage, for example 55, is inserted into the resource's format placeholder.
            if(pressure != 0) {
                SpeedPercentageText = string.Format(AppResources.WizardStep3CFanPressureDescription, pressure);
            }
            else
            {
                SpeedPercentageText = "";
            }

            var speedPercentageLabel = Helpers.Controls.CreateHtmlLabel("",
                NornetixColor.Black,
                FontAttributes.None,
                16
            );
            speedPercentageLabel.VerticalOptions = LayoutOptions.Center;
            speedPercentageLabel.HorizontalOptions = LayoutOptions.Center;
            speedPercentageLabel.HorizontalTextAlignment = TextAlignment.Center;
            // Caps the description at two lines so a long translated sentence cannot push the
            // badges out of place.
            speedPercentageLabel.Lines = 2;
            // Bound to this page's SpeedPercentageText, so the description can change without
            // rebuilding the label.
            speedPercentageLabel.SetBinding(Label.TextProperty, new Binding("SpeedPercentageText", BindingMode.OneWay, null, null, null, this));

            var layoutSpeed = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(5, 0, 10, 0),
                Spacing = 0,
                MinimumWidthRequest = 50
            };

            layoutSpeed.Children.Add(fanSpeedLabel);
            layoutSpeed.Children.Add(speedPercentageLabel);

            grid.Children.Add(badge_increase, 1, 1);
            grid.Children.Add(badge_decrease, 1, 2);
            grid.Children.Add(layoutSpeed, 0, 1);
            Grid.SetRowSpan(layoutSpeed, 2);

            // Adds title, subtitle, grid and next button in that order; this screen has no closing
            // text line.
            wizardLayout.AddElement(labelTitle);
            wizardLayout.AddElement(labelSubtitle);
            wizardLayout.AddElement(grid);
            wizardLayout.AddElement(btnNext);
        }
    }
}
