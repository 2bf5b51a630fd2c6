/*
 * Builds the fan calibration step of the installation wizard for one zone. It reads that zone's
 * minimum, maximum and current value from the shared NornetixService JSON config, starts a
 * recurring FanSpeedSyncEco task, and adds to wizardLayout a title, a subtitle, a plus/minus
 * stepper beside a bound value label, and btnNext. Each tap moves FanSpeed by one within the
 * bounds and writes it back into PZone1Max.Val or PZone2Max.Val. Both render methods set the ptype
 * field, which IsEnergy, Title and Subtitle read. So one of them must run before those properties
 * mean anything.
 */
using System;
using System.Threading.Tasks;
using ZalleDex.Controls;
using ZalleDex.Controls.Badge;
using ZalleDex.Controls.WizardContentPage;
using ZalleDex.Models;
using ZalleDex.Resources;
using ZalleDex.Helpers;
using ZalleDex.Converters;
using static ZalleDex.Helpers.Constants;
using Xamarin.Forms;

namespace ZalleDex.Views.InstallationWizard
{
    public partial class WizardStep3 : WizardContentPage
    {
        /// <summary>
        /// Only sup2 selects zone 2 (PZone2Max). Any other value, eha included, takes the else
        /// branch and edits PZone1Max.
        /// </summary>
        public async Task RenderStepEco(EnergyCalibType ptype)
        {
            // Stored in the ptype field so that IsEnergy, Title and Subtitle reflect this step.
            // The tap handlers below capture the parameter rather than the field.
            this.ptype = ptype;
            string title = "";
            string subtitle = "";
            int max;
            int min;
            int fanSpeed;
            int pfanspeed = 0;
             

            // max, min and fanSpeed all come from the same zone object, so the stepper bounds and
            // its starting value stay consistent. For example, Min 50, Max 200 and Val 120 starts
            // the display at 120.
            if (ptype == EnergyCalibType.sup2)
            {
                max = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone2Max.Max;
                min = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone2Max.Min;
                fanSpeed = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone2Max.Val;
                // A two-zone unit gets zone-specific text (Eta1 or Eta2). A single-zone unit shows
                // the generic Eta title and subtitle for either zone.
                if (NornetixService.Instance.IsEcoTwoZone)
                {
                    title = AppResources.WizardStep3CEcoCalibrateEta2Title;
                    subtitle = AppResources.WizardStep3CEcoCalibrateEta2Subtitle;
                }
                else
                {
                    title = AppResources.WizardStep3CEcoCalibrateEtaTitle;
                    subtitle = AppResources.WizardStep3CEcoCalibrateEtaSubtitle;
                }
                // This comes from EcoInfo rather than EcoConfig, and it is read identically in
                // both branches. Only the zone-specific config values differ between them.
                pfanspeed = NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanInfo.FanPWMLevel;
            }
            else
            {
                max = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone1Max.Max;
                min = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone1Max.Min;
                fanSpeed = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone1Max.Val;
                if (NornetixService.Instance.IsEcoTwoZone)
                {
                    title = AppResources.WizardStep3CEcoCalibrateEta1Title;
                    subtitle = AppResources.WizardStep3CEcoCalibrateEta1Subtitle;
                }
                else
                {
                    title = AppResources.WizardStep3CEcoCalibrateEtaTitle;
                    subtitle = AppResources.WizardStep3CEcoCalibrateEtaSubtitle;
                }
                pfanspeed = NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanInfo.FanPWMLevel;

            }
            // Sets the starting value before the binding on fanSpeedLabel is created. The label
            // therefore shows this value as soon as it is attached.
            FanSpeed = fanSpeed;

            // The task calls FanSpeedSyncEco repeatedly, with a period of
            // Network.WizardFanSpeedRefreshRateEnergyEco seconds. It is stored in the static
            // App.WizardFanSpeedTask slot, and each render assigns a new instance there and starts
            // it.
            App.WizardFanSpeedTask = new RecurringTask(FanSpeedSyncEco, TimeSpan.FromSeconds(Network.WizardFanSpeedRefreshRateEnergyEco));
            App.WizardFanSpeedTask.Start();

            btnNext.Text = AppResources.ApplicationButtonNextStep;

            var label = Helpers.Controls.CreateHtmlLabel(title, NornetixColor.Black, FontAttributes.Bold, 19);
            var label2 = Helpers.Controls.CreateHtmlLabel(subtitle, NornetixColor.TextGray, FontAttributes.None, 16);
            var label3 = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3CFanEndSubTitle, NornetixColor.TextGray, FontAttributes.None, 16);

            // The star-width column 0 holds the value display. The auto-width column 1 holds the
            // two buttons, stacked one above the other.
            var grid = new Grid() { HorizontalOptions = LayoutOptions.Center, RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, }, ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } }, Margin = new Thickness(10, 10) };

            var btnplus = Helpers.Controls.CreateBadge(60, 40, "+", NornetixColor.Green, LayoutOptions.Center);
            btnplus.Box.BoxNotification = true;

            // The handler closes over the local max and min, so later changes to the config bounds
            // do not affect this page. With max 200, a tap at 199 gives 200, and further taps at
            // 200 are ignored.
            btnplus.Tapped += (s, e) => {
                if (FanSpeed < max)
                {
                    FanSpeed++;
                    // The new value is written straight into the shared config object, so anything
                    // that later reads or sends NornetixJSON sees the adjusted zone value.
                    if (ptype == EnergyCalibType.sup2)
                    {
                        NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone2Max.Val = FanSpeed;
                    }
                    else
                    {
                        NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone1Max.Val = FanSpeed;
                    }
                    // FanSpeed is changed through ++, so the notification is raised explicitly for
                    // the OneWay binding on fanSpeedLabel to pick up.
                    OnPropertyChanged("FanSpeed");
                }
            };

            var btnminus = Helpers.Controls.CreateBadge(60, 40, "-", NornetixColor.Green, LayoutOptions.Center);
            btnminus.Box.BoxNotification = true;

            btnminus.Tapped += (s, e) => {
                // This is the mirror of the plus guard. With min 50, a tap at 51 gives 50, and
                // further taps at 50 leave both FanSpeed and the config unchanged.
                if (FanSpeed > min)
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
                    OnPropertyChanged("FanSpeed");
                }
            };

            var fanSpeedLabel = Helpers.Controls.CreateHtmlLabel("", NornetixColor.Black, FontAttributes.Bold, 16);
            fanSpeedLabel.VerticalOptions = LayoutOptions.Center;
            fanSpeedLabel.HorizontalOptions = LayoutOptions.Center;
            fanSpeedLabel.HorizontalTextAlignment = TextAlignment.Center;
            fanSpeedLabel.FontSize = 36;
            // The binding's source is the page itself. IntToPascalConverter turns the integer
            // FanSpeed into the label text whenever FanSpeed change notifications arrive.
            fanSpeedLabel.SetBinding(Label.TextProperty, new Binding("FanSpeed", converter: new IntToPascalConverter(), mode: BindingMode.OneWay, source: this));

            // The live level is described only when it is non-zero and no more than 100. For
            // example, 45 produces the formatted pressure text, while 0 or 130 leaves the second
            // label empty.
            if (pfanspeed != 0 && pfanspeed <= 100)
            {
                SpeedPercentageText = string.Format(AppResources.WizardStep3CFanPressureDescription, pfanspeed);
            }
            else
            {
                SpeedPercentageText = "";
            }

            var fanSpeedPercentageLabel = Helpers.Controls.CreateHtmlLabel("", NornetixColor.Black, FontAttributes.None, 16);
            fanSpeedPercentageLabel.VerticalOptions = LayoutOptions.Center;
            fanSpeedPercentageLabel.HorizontalOptions = LayoutOptions.Center;
            fanSpeedPercentageLabel.HorizontalTextAlignment = TextAlignment.Center;
            // Two lines are allowed so that the formatted description can wrap under the large
            // value.
            fanSpeedPercentageLabel.Lines = 2;
            fanSpeedPercentageLabel.SetBinding(Label.TextProperty, new Binding("SpeedPercentageText", converter: null, mode: BindingMode.OneWay, source: this));

            // A vertical stack places the percentage description below the value. RenderStep
            // differs here by stacking them side by side.
            var fanSpeedStack = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.CenterAndExpand, Padding = new Thickness(5, 0, 10, 0), Spacing = 0, MinimumWidthRequest = 50 };
            fanSpeedStack.Children.Add(fanSpeedLabel);
            fanSpeedStack.Children.Add(fanSpeedPercentageLabel);

            // The buttons go in column 1 and the value stack in column 0. RowSpan 2 lets the value
            // stack sit beside both buttons.
            grid.Children.Add(btnplus, 1, 1);
            grid.Children.Add(btnminus, 1, 2);
            grid.Children.Add(fanSpeedStack, 0, 1);
            Grid.SetRowSpan(fanSpeedStack, 2);
            // Elements appear on the page in the order they are added, so btnNext is always added
            // last and ends up below the stepper.
            wizardLayout.AddElement(label);
            wizardLayout.AddElement(label2);
            wizardLayout.AddElement(grid);

            wizardLayout.AddElement(btnNext);
        }
        /// <summary>
        /// Variant of RenderStepEco that takes a nullable type. Its value stack is laid out
        /// horizontally instead of vertically.
        /// </summary>
        public async void RenderStep(EnergyCalibType? type = null)
        {
            // A call with no argument is treated as zone 1, matching the else branches below.
            ptype = type ?? EnergyCalibType.sup1;
            string title = "";
            string subtitle = "";
            int max;
            int min;
            int fanSpeed;
            int pfanspeed = 0;

            // The test uses the nullable parameter rather than the ptype field. A null argument
            // compares unequal to sup2 and therefore edits zone 1, which matches the ptype default
            // set above.
            if (type == EnergyCalibType.sup2)
            {
                max = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone2Max.Max;
                min = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone2Max.Min;
                fanSpeed = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone2Max.Val;
                if (NornetixService.Instance.IsEcoTwoZone)
                {
                    title = AppResources.WizardStep3CEcoCalibrateEta2Title;
                    subtitle = AppResources.WizardStep3CEcoCalibrateEta2Subtitle;
                }
                else
                {
                    title = AppResources.WizardStep3CEcoCalibrateEtaTitle;
                    subtitle = AppResources.WizardStep3CEcoCalibrateEtaSubtitle;
                }
                pfanspeed = NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanInfo.FanPWMLevel;
            }
            else
            {
                max = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone1Max.Max;
                min = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone1Max.Min;
                fanSpeed = NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone1Max.Val;
                if (NornetixService.Instance.IsEcoTwoZone)
                {
                    title = AppResources.WizardStep3CEcoCalibrateEta1Title;
                    subtitle = AppResources.WizardStep3CEcoCalibrateEta1Subtitle;
                }
                else
                {
                    title = AppResources.WizardStep3CEcoCalibrateEtaTitle;
                    subtitle = AppResources.WizardStep3CEcoCalibrateEtaSubtitle;
                }
                pfanspeed = NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanInfo.FanPWMLevel;

            }
            FanSpeed = fanSpeed;

            // This replaces the App.WizardFanSpeedTask slot in the same way as RenderStepEco.
            // Calling both methods leaves only the most recently created task in the slot.
            App.WizardFanSpeedTask = new RecurringTask(FanSpeedSyncEco, TimeSpan.FromSeconds(Network.WizardFanSpeedRefreshRateEnergyEco));
            App.WizardFanSpeedTask.Start();

            btnNext.Text = AppResources.ApplicationButtonNextStep;

            var label = Helpers.Controls.CreateHtmlLabel(title, NornetixColor.Black, FontAttributes.Bold, 19);
            var label2 = Helpers.Controls.CreateHtmlLabel(subtitle, NornetixColor.TextGray, FontAttributes.None, 16);
            var label3 = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3CFanEndSubTitle, NornetixColor.TextGray, FontAttributes.None, 16);

            var grid = new Grid() { HorizontalOptions = LayoutOptions.Center, RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, }, ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } }, Margin = new Thickness(10, 10) };

            var btnplus = Helpers.Controls.CreateBadge(60, 40, "+", NornetixColor.Green, LayoutOptions.Center);
            btnplus.Box.BoxNotification = true;

            // As in RenderStepEco, one tap changes FanSpeed by 1 within the bounds read above.
            btnplus.Tapped += (s, e) => {
                if (FanSpeed < max)
                {
                    FanSpeed++;
                    // The closure captures the nullable type. A null argument therefore writes to
                    // PZone1Max.Val, just as sup1 does.
                    if (type == EnergyCalibType.sup2)
                    {
                        NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone2Max.Val = FanSpeed;
                    }
                    else
                    {
                        NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone1Max.Val = FanSpeed;
                    }
                    // Raised by hand so the label shows the new value.
                    OnPropertyChanged("FanSpeed");
                }
            };

            var btnminus = Helpers.Controls.CreateBadge(60, 40, "-", NornetixColor.Green, LayoutOptions.Center);
            btnminus.Box.BoxNotification = true;

            btnminus.Tapped += (s, e) => {
                if (FanSpeed > min)
                {
                    FanSpeed--;
                    if (type == EnergyCalibType.sup2)
                    {
                        NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone2Max.Val = FanSpeed;
                    }
                    else
                    {
                        NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone1Max.Val = FanSpeed;
                    }
                    OnPropertyChanged("FanSpeed");
                }
            };

            var fanSpeedLabel = Helpers.Controls.CreateHtmlLabel("", NornetixColor.Black, FontAttributes.Bold, 16);
            fanSpeedLabel.VerticalOptions = LayoutOptions.Center;
            fanSpeedLabel.HorizontalOptions = LayoutOptions.Center;
            fanSpeedLabel.HorizontalTextAlignment = TextAlignment.Center;
            fanSpeedLabel.FontSize = 36;
            fanSpeedLabel.SetBinding(Label.TextProperty, new Binding("FanSpeed", converter: new IntToPascalConverter(), mode: BindingMode.OneWay, source: this));

            // This uses the same rule as RenderStepEco: a non-zero level of at most 100 is
            // formatted, and anything else gives empty text.
            if (pfanspeed != 0 && pfanspeed <= 100)
            {
                SpeedPercentageText = string.Format(AppResources.WizardStep3CFanPressureDescription, pfanspeed);
            }
            else
            {
                SpeedPercentageText = "";
            }

            var fanSpeedPercentageLabel = Helpers.Controls.CreateHtmlLabel("", NornetixColor.Black, FontAttributes.None, 16);
            fanSpeedPercentageLabel.VerticalOptions = LayoutOptions.Center;
            fanSpeedPercentageLabel.HorizontalOptions = LayoutOptions.Center;
            fanSpeedPercentageLabel.HorizontalTextAlignment = TextAlignment.Center;
            fanSpeedPercentageLabel.Lines = 2;
            fanSpeedPercentageLabel.SetBinding(Label.TextProperty, new Binding("SpeedPercentageText", converter: null, mode: BindingMode.OneWay, source: this));

            // A horizontal orientation places the value and its description on one row, which is
            // the only layout difference from RenderStepEco.
            var fanSpeedStack = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.CenterAndExpand, Padding = new Thickness(5, 0, 10, 0), Spacing = 0, MinimumWidthRequest = 50 };
            fanSpeedStack.Children.Add(fanSpeedLabel);
            fanSpeedStack.Children.Add(fanSpeedPercentageLabel);

            grid.Children.Add(btnplus, 1, 1);
            grid.Children.Add(btnminus, 1, 2);
            grid.Children.Add(fanSpeedStack, 0, 1);
            Grid.SetRowSpan(fanSpeedStack, 2);
            wizardLayout.AddElement(label);
            wizardLayout.AddElement(label2);
            wizardLayout.AddElement(grid);

            wizardLayout.AddElement(btnNext);
        }
        #region Energy Calibration

        /// <summary>
        /// Reports whether the current ptype is one of the calibration kinds. It is read from the
        /// field, not from either method's parameter.
        /// </summary>
        public bool IsEnergy
        {
            get
            {
                bool prop = false;
                // The enum names exactly three values, so this returns false only when ptype holds
                // a number that was cast without a named member.
                if (ptype == EnergyCalibType.eha || ptype == EnergyCalibType.sup1 || ptype == EnergyCalibType.sup2)
                    prop = true;
                return prop;
            }
        }
        /// <summary>
        /// Starts from the zone 1 text and overrides it for sup2 or eha. So sup1, or any unnamed
        /// value, yields Energy1Title.
        /// </summary>
        public string Title
        {
            get
            {
                string prop = AppResources.WizardStep3Energy1Title;
                if (ptype == EnergyCalibType.sup2)
                    prop = AppResources.WizardStep3Energy2Title;
                else if (ptype == EnergyCalibType.eha)
                    prop = AppResources.WizardStep3Energy3Title;
                return prop;
            }
        }
        /// <summary>
        /// Follows the same selection as Title: sup2 gives Energy2, eha gives Energy3, and every
        /// other value gives Energy1.
        /// </summary>
        public string Subtitle
        {
            get
            {
                string prop = AppResources.WizardStep3Energy1Subtitle;
                if (ptype == EnergyCalibType.sup2)
                    prop = AppResources.WizardStep3Energy2Subtitle;
                else if (ptype == EnergyCalibType.eha)
                    prop = AppResources.WizardStep3Energy3Subtitle;
                return prop;
            }
        }
        /// <summary>
        /// The values are explicit, so sup1 is 0 and is what default(EnergyCalibType) produces.
        /// Nothing in the two render methods branches on eha, so it differs only in IsEnergy, Title
        /// and Subtitle.
        /// </summary>
        public enum EnergyCalibType
        {
            sup1 = 0,
            sup2 = 1,
            eha = 2
        }


        #endregion
    }
}
