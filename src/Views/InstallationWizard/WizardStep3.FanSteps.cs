/*
 * Builds the sub-steps of the third installation wizard page that calibrate the ventilation fan:
 * an introduction, a choice of calibration mode, a maximum fan speed adjustment and a flow
 * calibration. Each *_SilentFocus method marks its step badge, shows the bottom area only for
 * badge A, and adds freshly built controls to wizardLayout. The steps share page state: btnNext
 * (created and wired in the introduction step and re-added by later steps with new text),
 * calibrationMode, FanSpeed, ZoneList and the app-wide App.WizardFanSpeedTask. The two steps that
 * talk to the box first check the connection, and if it fails they show an alert and fall back to
 * the introduction step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using ZalleDex.Controls;
using ZalleDex.Controls.Badge;
using ZalleDex.Controls.LayoutWizard;
using ZalleDex.Controls.RadioButton;
using ZalleDex.Converters;
using ZalleDex.Helpers;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Models;
using ZalleDex.Resources;
using Plugin.Connectivity;
using Xamarin.Forms;
using ZalleDex.Controls.WizardContentPage;

namespace ZalleDex.Views.InstallationWizard
{
    using Controls = ZalleDex.Helpers.Controls;

    public partial class WizardStep3 : WizardContentPage
    {
        /// <summary>
        /// Radio listener
        /// </summary>
        /// <param name="sender">Who sent the event</param>
        /// <param name="e">State of the radio</param>
        private void Radio_CheckedChanged(object sender, int e)
        {
            var radioButton = sender as CustomRadioButton;

            if (radioButton == null || radioButton.Id == -1)
            {
                return;
            }

            this.calibrationMode = ((BindableRadioGroup)radioButton.Parent).SelectedIndex;
        }


        private void StepIntroduction_SilentFocus(WizardStepBadgeType stepBadge)
        {
            this.wizardLayout.SelectedBadge = stepBadge;
            // HideBottom is true for every badge except A, so only the introduction badge shows
            // the bottom area.
            this.wizardLayout.HideBottom = stepBadge != WizardStepBadgeType.A;

            // Returning to the introduction stops the periodic FanSpeedSync polling started by the
            // fan speed step. This includes the fallback after a lost box connection.
            if (App.WizardFanSpeedTask.IsTaskRunning)
            {
                App.WizardFanSpeedTask.Stop();
            }

            var wizardIntroTitle = Controls.CreateHtmlLabel(AppResources.WizardStep3ATitle, NornetixColor.Black, FontAttributes.Bold, 19);
            var wizardIntroSubTitle = Controls.CreateHtmlLabel(AppResources.WizardStep3ASubTitle, NornetixColor.TextGray, FontAttributes.None, 16);

            // A new button is created and wired here each time this step is built. The later steps
            // only change its Text and add this same instance again.
            btnNext = Controls.CreateButton(
            AppResources.ApplicationButtonNext,
            NornetixColor.White,
            FontAttributes.Bold,
            19,
            NornetixColor.Green,
            defalutFontSize: 40);

            btnNext.VerticalOptions = LayoutOptions.End;
            btnNext.Tapped += btnNext_Tapped;

            wizardLayout.AddElement(wizardIntroTitle);
            wizardLayout.AddElement(wizardIntroSubTitle);
            wizardLayout.AddElement(btnNext);
        }

        private void StepCalibrationMode_SilentFocus(WizardStepBadgeType stepBadge)
        {
            this.wizardLayout.SelectedBadge = stepBadge;
            this.wizardLayout.HideBottom = stepBadge != WizardStepBadgeType.A;

            var wizardTitle = Controls.CreateHtmlLabel(AppResources.WizardStep3BTitle, NornetixColor.Black, FontAttributes.Bold, 19);
            var wizardSubTitle = Controls.CreateHtmlLabel(AppResources.WizardStep3BSubTitle, NornetixColor.TextGray, FontAttributes.None, 16);

            var wizardModeOption1Text = Controls.CreateHtmlLabel(AppResources.WizardStep3BRadio1Text, NornetixColor.Black, FontAttributes.Bold, 19);

            var wizardModeOption1Description = new NornetixLabel
            {
                TextColor = NornetixColor.TextGray,
                Text = AppResources.WizardStep3BRadio1Description,
                FontSize = 16
            };
            wizardModeOption1Description.AdjustFontSize();

            var wizardModeOption2Text= Controls.CreateHtmlLabel(AppResources.WizardStep3BRadio2Text, NornetixColor.Black, FontAttributes.Bold, 19);

            var wizardModeOption2Description = new NornetixLabel
            {
                TextColor = NornetixColor.TextGray,
                Text = AppResources.WizardStep3BRadio2Description,
                FontSize = 16
            };
            wizardModeOption2Description.AdjustFontSize();

            // The two label pairs become vertical radio options in the order shown, so index 0 is
            // option 1 and index 1 is option 2. Passing calibrationMode keeps the previous choice
            // selected when the user comes back to this step.
            var wizardModeOption2Radio1 = Controls.CreateRadioButtons(new List<KeyValuePair<NornetixLabel, NornetixLabel>>()
            {
                new KeyValuePair<NornetixLabel, NornetixLabel>(wizardModeOption1Text, wizardModeOption1Description),
                new KeyValuePair<NornetixLabel, NornetixLabel>(wizardModeOption2Text, wizardModeOption2Description)
            }, Radio_CheckedChanged, this.calibrationMode, BindableRadioGroupOrientation.Vertical);

            btnNext.Text = AppResources.ApplicationButtonNext;

            wizardLayout.AddElement(wizardTitle);
            wizardLayout.AddElement(wizardSubTitle);
            wizardLayout.AddElement(wizardModeOption2Radio1);
            wizardLayout.AddElement(btnNext);
        }

        private async void StepCalibrationSetFanspeed_SilentFocus(WizardStepBadgeType stepBadge)
        {
            this.wizardLayout.SelectedBadge = stepBadge;
            this.wizardLayout.HideBottom = stepBadge != WizardStepBadgeType.A;

            // FanSpeed is seeded from the box's stored MaxHighLevel value before rendering, so the
            // adjuster starts at the current configuration.
            if (await NornetixService.Instance.IsBoxConnected())
            {
                FanSpeed = NornetixService.Instance.NornetixJSON.BoxConfig.Fan.MaxHighLevel.Val;
                await RenderCalibrateSystemFanSpeed();
            }
            else
            {
                // The alert and the return to the introduction are queued on the UI thread. The
                // introduction step is rebuilt only after the alert's await completes.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Show dialog
                    await App.ShowBoxConnectionAlert();

                    this.StepIntroduction_SilentFocus(WizardStepBadgeType.A);
                });
            }
        }

        private async void StepCalibrationFlows_SilentFocus(WizardStepBadgeType stepBadge)
        {
            this.wizardLayout.SelectedBadge = stepBadge;
            this.wizardLayout.HideBottom = stepBadge != WizardStepBadgeType.A;

            if (await NornetixService.Instance.IsBoxConnected())
            {
                // Both branches render the same exhaust vent view. Only the source of ZoneList
                // differs: the zones list when the box has valves, otherwise the master list,
                // copied with ToList.
                if (NornetixService.Instance.HasValves)
                {
                    ZoneList = NornetixService.Instance.WizardBuildZonesList().ToList();
                    RenderCalibrateSystemExaustVent();
                }
                else
                {
                    ZoneList = NornetixService.Instance.WizardBuildMasterList().ToList();
                    RenderCalibrateSystemExaustVent();
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Show dialog
                    await App.ShowBoxConnectionAlert();

                    this.StepIntroduction_SilentFocus(WizardStepBadgeType.A);
                });
            }
        }

        private async System.Threading.Tasks.Task RenderCalibrateSystemFanSpeed()
        {
            // Replaces App.WizardFanSpeedTask with a task that runs FanSpeedSync every
            // Network.WizardFanSpeedRefreshRate seconds. The task is started before the ConfigMax
            // calibration command is awaited.
            App.WizardFanSpeedTask = new RecurringTask(FanSpeedSync,
                TimeSpan.FromSeconds(Network.WizardFanSpeedRefreshRate));

            App.WizardFanSpeedTask.Start();

            await NornetixService.Instance.SetCalibrationMode(BoxCalibrationCommands.ConfigMax);

            btnNext.Text = AppResources.ApplicationButtonNextStep;

            var wizardTitle = Controls.CreateHtmlLabel(AppResources.WizardStep3CTitle, NornetixColor.Black, FontAttributes.Bold, 19);
            var wizardFanSubTitle = Controls.CreateHtmlLabel(AppResources.WizardStep3CFanSubTitle, NornetixColor.TextGray, FontAttributes.None, 16);
            var wizardFanEndSubtitle = Controls.CreateHtmlLabel(AppResources.WizardStep3CFanEndSubTitle, NornetixColor.TextGray, FontAttributes.None, 16);

            // The rows are weighted 1:2:2:1, so the two middle rows holding the buttons take two
            // thirds of the height. The three Auto columns size to their content.
            var fanGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.Center,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{Height=GridLength.Star},
                    new RowDefinition{Height=new GridLength(2, GridUnitType.Star)},
                    new RowDefinition{Height=new GridLength(2, GridUnitType.Star)},
                    new RowDefinition{Height=GridLength.Star}
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{ Width = GridLength.Auto},
                    new ColumnDefinition{ Width = GridLength.Auto},
                    new ColumnDefinition{ Width = GridLength.Auto}
                }
            };

            var positiveSymbolButton = Controls.CreateBadge(60d, 40d, "+", NornetixColor.Green, LayoutOptions.Center);
            positiveSymbolButton.Box.BoxNotification = true;
            positiveSymbolButton.Tapped += (s, e) =>
            {
                // FanSpeed stays within 0 to 100 inclusive. At 100 a tap does nothing; at 99 it
                // becomes 100. The new value is written into NornetixJSON, and OnPropertyChanged
                // refreshes the bound label.
                if (FanSpeed < 100)
                {
                    FanSpeed++;

                    NornetixService.Instance.NornetixJSON.BoxConfig.Fan.MaxHighLevel.Val = FanSpeed;

                    OnPropertyChanged("FanSpeed");
                }
            };

            var negativeSymbolButton = Controls.CreateBadge(60d, 40d, "-", NornetixColor.Green, LayoutOptions.Center);
            negativeSymbolButton.Box.BoxNotification = true;
            negativeSymbolButton.Tapped += (s, e) =>
            {
                // Mirrors the plus button at the lower bound. At 0 a tap does nothing, and at 1 it
                // becomes 0, which is then stored in MaxHighLevel.Val and announced.
                if (FanSpeed > 0)
                {
                    FanSpeed--;

                    NornetixService.Instance.NornetixJSON.BoxConfig.Fan.MaxHighLevel.Val = FanSpeed;

                    OnPropertyChanged("FanSpeed");
                }
            };

            // The label starts empty and gets its text only from the binding below. FontSize 36
            // replaces the 16 passed to CreateHtmlLabel before AdjustFontSize runs.
            var percentValue = Controls.CreateHtmlLabel("", NornetixColor.Black, FontAttributes.Bold, 16);
            percentValue.VerticalOptions = LayoutOptions.CenterAndExpand;
            percentValue.HorizontalOptions = LayoutOptions.Center;
            percentValue.HorizontalTextAlignment = TextAlignment.Center;
            percentValue.FontSize = 36;
            percentValue.AdjustFontSize();

            // A OneWay binding to this page's FanSpeed through IntToPercentConverter. The
            // OnPropertyChanged("FanSpeed") calls in the tap handlers are what refresh it.
            percentValue.SetBinding(Label.TextProperty, new Binding("FanSpeed", BindingMode.OneWay, new IntToPercentConverter(), null, null, this));

            var wizardFanPercentSubtitle = Controls.CreateHtmlLabel(AppResources.WizardStep3CFanPercentDescription, NornetixColor.Black, FontAttributes.None, 16);
            wizardFanPercentSubtitle.VerticalOptions = LayoutOptions.CenterAndExpand;

            var fanPercentStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0,
                Padding = new Thickness(0, 0, 10, 0),
                MinimumWidthRequest = 50
            };

            fanPercentStackLayout.Children.Add(percentValue);
            fanPercentStackLayout.Children.Add(wizardFanPercentSubtitle);

            // Grid.Children.Add takes the column before the row. Plus goes to column 1 row 1 and
            // minus to column 1 row 2.
            fanGrid.Children.Add(positiveSymbolButton, 1, 1);
            fanGrid.Children.Add(negativeSymbolButton, 1, 2);
            // The percent display sits in column 0 and spans rows 1 and 2, so it is centred beside
            // both buttons.
            fanGrid.Children.Add(fanPercentStackLayout, 0, 1);
            Grid.SetRowSpan(fanPercentStackLayout, 2);

            wizardLayout.AddElement(wizardTitle);
            wizardLayout.AddElement(wizardFanSubTitle);
            wizardLayout.AddElement(fanGrid);
            wizardLayout.AddElement(wizardFanEndSubtitle);
            wizardLayout.AddElement(btnNext);
        }
    }
}
