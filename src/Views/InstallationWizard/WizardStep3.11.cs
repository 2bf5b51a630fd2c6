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
        /// Periodic tick for the eco unit while the calibration step is shown. It pushes the zone's
        /// maximum pressure to the unit, reads back the fan PWM level and republishes
        /// SpeedPercentageText. On any other step it stops the shared recurring task, so leaving
        /// the step ends the polling.
        /// </summary>
        private async void FanSpeedSyncEco()
        {
            // This is an async void method run by a timer, so an exception left uncaught here
            // would not return to any caller. The catch below ends the tick quietly and the next
            // tick tries again.
            try
            {
                // The selected step is checked on every tick because the task is started once and
                // is not stopped by the render methods.
                if (wizardLayout.SelectedStep == Helpers.Constants.WizardStepType.AirCalibration)
                {
                    int pfanspeed;
                    // ptype chooses which zone's value is sent: sup2 sends PZone2Max and every
                    // other value sends PZone1Max.
                    if (ptype == EnergyCalibType.sup2)
                    {
                        // The save has to finish before the refresh, otherwise the PWM level read
                        // back would reflect the old setting.
                        await NornetixService.Instance.SaveEcoConfig(ModelTypes.EcoConfig.EcoFan, ModelTypes.EcoConfigParameters.EcoFan_PZone2Max);
                        await NornetixService.Instance.RefreshEcoInfo();
                        pfanspeed = NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanInfo.FanPWMLevel;
                    }
                    else
                    {
                        await NornetixService.Instance.SaveEcoConfig(ModelTypes.EcoConfig.EcoFan, ModelTypes.EcoConfigParameters.EcoFan_PZone1Max);
                        await NornetixService.Instance.RefreshEcoInfo();
                        pfanspeed = NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanInfo.FanPWMLevel;
                    }
                    // Only 1 to 100 is shown as a percentage. Zero and anything above 100 clear
                    // the text. For example, 57 gives the formatted description, while 0 or 120
                    // give "".
                    if (pfanspeed != 0 && pfanspeed <= 100)
                    {
                        SpeedPercentageText = string.Format(AppResources.WizardStep3CFanPressureDescription, pfanspeed);
                    }
                    else
                    {
                        SpeedPercentageText = "";
                    }
                    // SpeedPercentageText is an auto-property that raises no notification itself,
                    // so the bound label only updates through this explicit call.
                    OnPropertyChanged("SpeedPercentageText");
                }
                else
                {
                    // Stopping here relies on App.WizardFanSpeedTask still holding the task this
                    // method was scheduled with.
                    App.WizardFanSpeedTask.Stop();
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Energy-unit version of the periodic tick. sup1 and sup2 save a supply-fan PinMax
        /// parameter and read SupplyFanPwmPercentage. Every other type saves PoutMax and reads
        /// ExhaustFanPwmPercentage.
        /// </summary>
        private async void FanSpeedSyncEnergy()
        {
            try
            {
                if (wizardLayout.SelectedStep == Helpers.Constants.WizardStepType.AirCalibration)
                {
                    int pfanspeed;
                    if (ptype == EnergyCalibType.sup2)
                    {
                        // The per-zone parameters are used only for a two-zone energy unit set to
                        // the Netherlands. Otherwise both supply zones share the single PinMax
                        // parameter. The FanSpeed property uses the same test, so the value edited
                        // and the value saved stay the same one.
                        if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.TheNetherlands)
                        {
                            await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibPinMaxZone2);
                        }
                        else
                        {
                            await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibPinMax);
                        }
                        // The refresh runs after the save so the percentage read back matches the
                        // value just sent.
                        await NornetixService.Instance.RefreshBoxInfo();
                        pfanspeed = NornetixService.Instance.NornetixJSON.Box.EnergyFan.SupplyFanPwmPercentage;
                    }
                    else if (ptype == EnergyCalibType.sup1)
                    {
                        if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.TheNetherlands)
                        {
                            await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibPinMaxZone1);
                        }
                        else
                        {
                            await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibPinMax);
                        }
                        await NornetixService.Instance.RefreshBoxInfo();
                        pfanspeed = NornetixService.Instance.NornetixJSON.Box.EnergyFan.SupplyFanPwmPercentage;
                    }
                    else
                    {
                        await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibPoutMax);
                        await NornetixService.Instance.RefreshBoxInfo();
                        pfanspeed = NornetixService.Instance.NornetixJSON.Box.EnergyFan.ExhaustFanPwmPercentage;
                    }
                    // Unlike the eco tick, there is no upper bound of 100 here. Any value other
                    // than zero is formatted and shown.
                    if (pfanspeed != 0)
                    {
                        SpeedPercentageText = string.Format(AppResources.WizardStep3CFanPressureDescription, pfanspeed);
                    }
                    else
                    {
                        SpeedPercentageText = "";
                    }
                    // The change has to be raised explicitly, because the property setter does not
                    // notify.
                    OnPropertyChanged("SpeedPercentageText");
                }
                else
                {
                    App.WizardFanSpeedTask.Stop();
                }
            }
            catch(Exception ex)
            {}


        }

        /// <summary>
        /// Builds the eco calibration page for one zone and starts the eco polling task. It stores
        /// ptype first, because FanSpeed and FanSpeedSyncEco read the field rather than the
        /// argument.
        /// </summary>
        public async Task RenderStepEco(EnergyCalibType ptype)
        {
            this.ptype = ptype;
            string title = "";
            string subtitle = "";
            int max;
            int min;
            int fanSpeed;
            int pfanspeed = 0;
             

            // The local max and min bound the plus and minus buttons. The title text depends only
            // on whether the eco unit is two-zone. A one-zone unit shows the same generic title
            // for either zone.
            if (ptype == EnergyCalibType.sup2)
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
                // This is the PWM level from the last info refresh, used for the first text before
                // the first tick runs.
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

            // Each render creates a new task and overwrites App.WizardFanSpeedTask, so the stop
            // calls in the tick only reach the most recent task.
            App.WizardFanSpeedTask = new RecurringTask(FanSpeedSyncEco, TimeSpan.FromSeconds(Network.WizardFanSpeedRefreshRateEnergyEco));
            App.WizardFanSpeedTask.Start();

            btnNext.Text = AppResources.ApplicationButtonNextStep;

            var label = Helpers.Controls.CreateHtmlLabel(title, NornetixColor.Black, FontAttributes.Bold, 19);
            var label2 = Helpers.Controls.CreateHtmlLabel(subtitle, NornetixColor.TextGray, FontAttributes.None, 16);
            var label3 = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3CFanEndSubTitle, NornetixColor.TextGray, FontAttributes.None, 16);

            // The grid has two columns: the value stack on the left, and the plus and minus badges
            // stacked on the right.
            var grid = new Grid() { HorizontalOptions = LayoutOptions.Center, RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, }, ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } }, Margin = new Thickness(10, 10) };

            var btnplus = Helpers.Controls.CreateBadge(60, 40, "+", NornetixColor.Green, LayoutOptions.Center);
            btnplus.Box.BoxNotification = true;

            // The step is bounded by the local max captured when the page was built. One tap
            // changes the value by exactly 1 and writes it into the eco zone value chosen by
            // ptype. That value reaches the unit on the next tick, not on the tap itself.
            btnplus.Tapped += (s, e) => {
                if (FanSpeed < max)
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
                    // Raised by hand so the FanSpeed binding runs again through
                    // IntToPascalConverter.
                    OnPropertyChanged("FanSpeed");
                }
            };

            var btnminus = Helpers.Controls.CreateBadge(60, 40, "-", NornetixColor.Green, LayoutOptions.Center);
            btnminus.Box.BoxNotification = true;

            // This is the mirror of the plus handler. Taps at min are ignored, so the value never
            // drops below the bound captured at build time.
            btnminus.Tapped += (s, e) => {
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
            // The binding is one-way with this page as source. The label shows FanSpeed converted
            // by IntToPascalConverter and never writes back.
            fanSpeedLabel.SetBinding(Label.TextProperty, new Binding("FanSpeed", converter: new IntToPascalConverter(), mode: BindingMode.OneWay, source: this));

            // The same 1 to 100 rule as the eco tick, so the first frame matches later updates.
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

            var fanSpeedStack = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.CenterAndExpand, Padding = new Thickness(5, 0, 10, 0), Spacing = 0, MinimumWidthRequest = 50 };
            fanSpeedStack.Children.Add(fanSpeedLabel);
            fanSpeedStack.Children.Add(fanSpeedPercentageLabel);

            grid.Children.Add(btnplus, 1, 1);
            grid.Children.Add(btnminus, 1, 2);
            grid.Children.Add(fanSpeedStack, 0, 1);
            // The value stack spans both rows, so it sits level with both buttons.
            Grid.SetRowSpan(fanSpeedStack, 2);
            wizardLayout.AddElement(label);
            wizardLayout.AddElement(label2);
            wizardLayout.AddElement(grid);

            wizardLayout.AddElement(btnNext);
        }
        /// <summary>
        /// Variant of RenderStepEco that takes a nullable type. It keeps the current value in the
        /// captured local fanSpeed instead of the FanSpeed property, so taps change that local and
        /// the eco zone value, not the energy config. Its value stack is laid out horizontally
        /// instead of vertically.
        /// </summary>
        public async void RenderStep(EnergyCalibType? type = null)
        {
            // The nullable argument is cast directly, so a call with no argument does not reach
            // the code below.
            ptype = (EnergyCalibType)type;
            string title = "";
            string subtitle = "";
            int max;
            int min;
            int fanSpeed;
            int pfanspeed = 0;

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

            // This replaces any earlier polling task in the same way as RenderStepEco does.
            App.WizardFanSpeedTask = new RecurringTask(FanSpeedSyncEco, TimeSpan.FromSeconds(Network.WizardFanSpeedRefreshRateEnergyEco));
            App.WizardFanSpeedTask.Start();

            btnNext.Text = AppResources.ApplicationButtonNextStep;

            var label = Helpers.Controls.CreateHtmlLabel(title, NornetixColor.Black, FontAttributes.Bold, 19);
            var label2 = Helpers.Controls.CreateHtmlLabel(subtitle, NornetixColor.TextGray, FontAttributes.None, 16);
            var label3 = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep3CFanEndSubTitle, NornetixColor.TextGray, FontAttributes.None, 16);

            var grid = new Grid() { HorizontalOptions = LayoutOptions.Center, RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, }, ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } }, Margin = new Thickness(10, 10) };

            var btnplus = Helpers.Controls.CreateBadge(60, 40, "+", NornetixColor.Green, LayoutOptions.Center);
            btnplus.Box.BoxNotification = true;

            // The closure keeps its own copy of fanSpeed from build time. Repeated taps build on
            // that copy, not on a value re-read from the config.
            btnplus.Tapped += (s, e) => {
                if (fanSpeed < max)
                {
                    fanSpeed++;
                    if (type == EnergyCalibType.sup2)
                    {
                        NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone2Max.Val = fanSpeed;
                    }
                    else
                    {
                        NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone1Max.Val = fanSpeed;
                    }
                    // This raises FanSpeed, but the label's getter reads the energy config, which
                    // these taps do not change.
                    OnPropertyChanged("FanSpeed");
                }
            };

            var btnminus = Helpers.Controls.CreateBadge(60, 40, "-", NornetixColor.Green, LayoutOptions.Center);
            btnminus.Box.BoxNotification = true;

            btnminus.Tapped += (s, e) => {
                if (fanSpeed > min)
                {
                    fanSpeed--;
                    if (type == EnergyCalibType.sup2)
                    {
                        NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone2Max.Val = fanSpeed;
                    }
                    else
                    {
                        NornetixService.Instance.NornetixJSON.EcoConfig.EcoFan.PZone1Max.Val = fanSpeed;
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

            // Initial text, using the same 1 to 100 rule as the eco tick.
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
        /// The zone or fan being calibrated. Every property below and every tick method branches on
        /// it, so it has to be set before the bindings are read or the task starts.
        /// </summary>
        public EnergyCalibType ptype;
        /// <summary>
        /// True for all three declared values, so it is false only for an undeclared cast value.
        /// </summary>
        public bool IsEnergy
        {
            get
            {
                bool prop = false;
                if (ptype == EnergyCalibType.eha || ptype == EnergyCalibType.sup1 || ptype == EnergyCalibType.sup2)
                    prop = true;
                return prop;
            }
        }
        /// <summary>
        /// sup1 and any undeclared value fall through to the Energy1 text.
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
        /// The lower bound for the energy fan value. It follows the same zone, country and fan
        /// choice as FanSpeed, so the bound always belongs to the value being edited.
        /// </summary>
        public int MinFanSpeed
        {
            get
            {
                int prop = NornetixService.Instance.NornetixJSON.Box.EnergyConfig.SupplyFanConfig.PinMax.Min;
                if (ptype == EnergyCalibType.sup2)
                {
                    if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.TheNetherlands)
                        prop = NornetixService.Instance.NornetixJSON.Box.EnergyConfig.SupplyFanConfig.PinMaxZone2.Min;
                    else
                        prop = NornetixService.Instance.NornetixJSON.Box.EnergyConfig.SupplyFanConfig.PinMax.Min;
                }
                if (ptype == EnergyCalibType.sup1)
                {
                    if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.TheNetherlands)
                        prop = NornetixService.Instance.NornetixJSON.Box.EnergyConfig.SupplyFanConfig.PinMaxZone1.Min;
                    else
                        prop = NornetixService.Instance.NornetixJSON.Box.EnergyConfig.SupplyFanConfig.PinMax.Min;
                }
                if (ptype == EnergyCalibType.eha)
                {
                    prop = NornetixService.Instance.NornetixJSON.Box.EnergyConfig.ExhaustFanConfig.PoutMax.Min;
                }
                return prop;
            }
        }
        /// <summary>
        /// The upper bound, selected by the same rules as MinFanSpeed.
        /// </summary>
        public int MaxFanSpeed
        {
            get
            {
                int prop = NornetixService.Instance.NornetixJSON.Box.EnergyConfig.SupplyFanConfig.PinMax.Max;
                if (ptype == EnergyCalibType.sup2)
                {
                    if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.TheNetherlands)
                        prop = NornetixService.Instance.NornetixJSON.Box.EnergyConfig.SupplyFanConfig.PinMaxZone2.Max;
                    else
                        prop = NornetixService.Instance.NornetixJSON.Box.EnergyConfig.SupplyFanConfig.PinMax.Max;
                }
                if (ptype == EnergyCalibType.sup1)
                {
                    if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.TheNetherlands)
                        prop = NornetixService.Instance.NornetixJSON.Box.EnergyConfig.SupplyFanConfig.PinMaxZone1.Max;
                    else
                        prop = NornetixService.Instance.NornetixJSON.Box.EnergyConfig.SupplyFanConfig.PinMax.Max;
                }
                if (ptype == EnergyCalibType.eha)
                {
                    prop = NornetixService.Instance.NornetixJSON.Box.EnergyConfig.ExhaustFanConfig.PoutMax.Max;
                }
                return prop;
            }
        }

        /// <summary>
        /// This reads and writes the energy box config in place. The setter changes only the local
        /// JSON model. The unit sees the change when a tick saves the matching parameter. An
        /// undeclared ptype reads PinMax and writes nothing.
        /// </summary>
        public int FanSpeed
        {
            get
            {
                // Default for a value that matches no branch. sup1 and sup2 overwrite it below.
                int prop = NornetixService.Instance.NornetixJSON.Box.EnergyConfig.SupplyFanConfig.PinMax.Val;
                if (ptype == EnergyCalibType.sup2)
                {
                    if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.TheNetherlands)
                        prop = NornetixService.Instance.NornetixJSON.Box.EnergyConfig.SupplyFanConfig.PinMaxZone2.Val;
                    else
                        prop = NornetixService.Instance.NornetixJSON.Box.EnergyConfig.SupplyFanConfig.PinMax.Val;
                }
                if (ptype == EnergyCalibType.sup1)
                {
                    if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.TheNetherlands)
                        prop = NornetixService.Instance.NornetixJSON.Box.EnergyConfig.SupplyFanConfig.PinMaxZone1.Val;
                    else
                        prop = NornetixService.Instance.NornetixJSON.Box.EnergyConfig.SupplyFanConfig.PinMax.Val;
                }
                if (ptype == EnergyCalibType.eha)
                {
                    prop = NornetixService.Instance.NornetixJSON.Box.EnergyConfig.ExhaustFanConfig.PoutMax.Val;
                }
                return prop;
            }
            set
            {
                // The setter chooses its target with the same conditions as the getter, so a set
                // followed by a get returns the value just set.
                if (ptype == EnergyCalibType.sup2)
                {
                    if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.TheNetherlands)
                        NornetixService.Instance.NornetixJSON.Box.EnergyConfig.SupplyFanConfig.PinMaxZone2.Val = value;
                    else
                        NornetixService.Instance.NornetixJSON.Box.EnergyConfig.SupplyFanConfig.PinMax.Val = value;
                }
                else if (ptype == EnergyCalibType.sup1)
                {
                    if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.TheNetherlands)
                        NornetixService.Instance.NornetixJSON.Box.EnergyConfig.SupplyFanConfig.PinMaxZone1.Val = value;
                    else
                        NornetixService.Instance.NornetixJSON.Box.EnergyConfig.SupplyFanConfig.PinMax.Val = value;
                }
                else if (ptype == EnergyCalibType.eha)
                {
                    NornetixService.Instance.NornetixJSON.Box.EnergyConfig.ExhaustFanConfig.PoutMax.Val = value;
                }
            }
        }
        /// <summary>
        /// A plain auto-property. Whoever changes it must call OnPropertyChanged itself for the
        /// bound label to update.
        /// </summary>
        public string SpeedPercentageText
        {
            get;
            set;
        } = "";
        /// <summary>
        /// sup1 and sup2 are the two supply zones, and eha selects the exhaust PoutMax path. The
        /// numeric values matter wherever an int is cast to this type.
        /// </summary>
        public enum EnergyCalibType
        {
            sup1 = 0,
            sup2 = 1,
            eha = 2
        }

        /// <summary>
        /// Energy polling tick. Its body is the same as FanSpeedSyncEnergy: the same save, refresh
        /// and read order, and the same zero-only filter on the percentage.
        /// </summary>
        private async void FanSpeedSync()
        {
            try
            {
                if (wizardLayout.SelectedStep == Helpers.Constants.WizardStepType.AirCalibration)
                {
                    int pfanspeed;
                    if (ptype == EnergyCalibType.sup2)
                    {
                        if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.TheNetherlands)
                        {
                            await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibPinMaxZone2);
                        }
                        else
                        {
                            await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibPinMax);
                        }
                        await NornetixService.Instance.RefreshBoxInfo();
                        pfanspeed = NornetixService.Instance.NornetixJSON.Box.EnergyFan.SupplyFanPwmPercentage;
                    }
                    else if (ptype == EnergyCalibType.sup1)
                    {
                        if (NornetixService.Instance.IsEnergyTwoZone && NornetixService.Instance.GetCountry == BoxTypes.BoxSettingsCountry.TheNetherlands)
                        {
                            await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibPinMaxZone1);
                        }
                        else
                        {
                            await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibPinMax);
                        }
                        await NornetixService.Instance.RefreshBoxInfo();
                        pfanspeed = NornetixService.Instance.NornetixJSON.Box.EnergyFan.SupplyFanPwmPercentage;
                    }
                    else
                    {
                        await NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Energy, ModelTypes.BoxConfigParameters.Energy_CalibPoutMax);
                        await NornetixService.Instance.RefreshBoxInfo();
                        pfanspeed = NornetixService.Instance.NornetixJSON.Box.EnergyFan.ExhaustFanPwmPercentage;
                    }
                    // Zero clears the text. Any other value, including one above 100, is shown as
                    // it is.
                    if (pfanspeed != 0)
                    {
                        SpeedPercentageText = string.Format(AppResources.WizardStep3CFanPressureDescription, pfanspeed);
                    }
                    else
                    {
                        SpeedPercentageText = "";
                    }
                    OnPropertyChanged("SpeedPercentageText");
                }
                else
                {
                    // Leaving the calibration step ends polling, which relies on the app-wide task
                    // reference being this task.
                    App.WizardFanSpeedTask.Stop();
                }
            }
            catch (Exception ex)
            {

            }
        }

        #endregion
    }
}
