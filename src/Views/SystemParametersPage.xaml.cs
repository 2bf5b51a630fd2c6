/*
 * Builds the system parameters screen in code after its view model has loaded, with a title,
 * either a power gauge or a box program control depending on IsEnergy, and switches for night
 * boost and unoccupied mode. The constructor queues Init on the main thread. Init sets the binding
 * context, awaits loading, may show a calibration alert, builds the layout and, when a gauge
 * exists, starts a recurring task that calls GaugeUpdate. OnDisappearing and OnAppearing stop and
 * restart that task. Switch toggles reach the service through SetOption, which shows a loading
 * dialog and turns exceptions into an alert and a false result.
 */
using Acr.UserDialogs;
using ZalleDex.Controls.Gauge;
using ZalleDex.Helpers;
using ZalleDex.Interfaces;
using ZalleDex.Models;
using ZalleDex.Resources;
using ZalleDex.ViewModels;
using ZalleDex.ViewModels.StatusAndControl;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalleDex.Views
{
	public partial class SystemParametersPage : ContentPage
    {
        /// <summary>
        /// Returns null until Init assigns BindingContext, so nothing may read it before then.
        /// </summary>
        private SystemParametersViewModel ViewModel => BindingContext as SystemParametersViewModel;

        private Gauge _gauge;
        /// <summary>
        /// Seconds between gauge refreshes, passed to TimeSpan.FromSeconds when the recurring task
        /// is created.
        /// </summary>
        private int _gaugeRefreshInterval = 4;
        /// <summary>
        /// Created only when a gauge is built, so it stays null for energy installations and before
        /// Init reaches its last step.
        /// </summary>
        private RecurringTask GaugeUpdateTask;
        /// <summary>
        /// Exactly one of _gauge and _boxProgram is created by Init, chosen by IsEnergy.
        /// </summary>
        private Controls.BoxProgram.BoxProgram _boxProgram;


        public SystemParametersPage()
        {
            InitializeComponent();

            // The constructor does not wait for Init, so the page can appear before its content
            // and polling task exist.
            Device.BeginInvokeOnMainThread(() =>
            {
                Init();
            });
        }

        /// <summary>
        /// Action to handle any method or promise call before showing the view
        /// </summary>
        private async void Init()
        {
            // Orientation is read once here and only used to size the gauge below.
            DeviceOrientations orientation = DependencyService.Get<IDeviceOrientation>().GetOrientation();
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = new SystemParametersViewModel();

            // Loading must finish before BoxTitle, BoxDescription, PowerNow, PowerAvg, NightBoost
            // and UnoccupiedSetting are read from the view model.
            await ViewModel.ExecuteLoadCommand();

            bool isEnergy = NornetixService.Instance.IsEnergy;
            Title = AppResources.SystemParametersPageTitle;

            ScrollView mainScrollView = new ScrollView();
            StackLayout mainStackLayout = new StackLayout()
            {
                Spacing = 15
            };

            StackLayout boxTitleStack = new StackLayout()
            {
                Spacing = 0,
                Margin = new Thickness(20, 0, 20, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical
            };

            Forms9Patch.Label boxTitle = new Forms9Patch.Label()
            {
                HtmlText = ViewModel.BoxTitle,
                FontSize = 19,
                FontAttributes = FontAttributes.Bold,
                TextColor = Constants.NornetixColor.Black
            };
            boxTitle.AdjustFontSize();

            Forms9Patch.Label boxDescription = new Forms9Patch.Label()
            {
                HtmlText = ViewModel.BoxDescription,
                FontSize = 16,
                TextColor = Constants.NornetixColor.TextGray
            };
            boxDescription.AdjustFontSize();

            // Eco installations check the fan calibration, others the box calibration. Comparing
            // the nullable result with false means missing calibration info gives null and shows
            // no alert; only an explicit invalid flag does. Init waits for the alert task before
            // building the layout.
            if (!isEnergy && NornetixService.Instance.IsEco && NornetixService.Instance.NornetixJSON.EcoInfo?.EcoFanCalibInfo?.CalibIsValid == false)
            {
                await App.ShowCalibrationAlert();
            }
            else if (!isEnergy && !NornetixService.Instance.IsEco && NornetixService.Instance.NornetixJSON.Box.Calibration?.CalibIsValid == false)
            {
                await App.ShowCalibrationAlert();
            }

            // Half the screen height in landscape and half the width otherwise; for example, a
            // portrait width of 400 gives a gauge height request of 200.
            double heightRequest = 0.5 * (orientation == DeviceOrientations.Landscape ?
                App.DisplayScreenHeight :
                App.DisplayScreenWidth);

            // The control chosen here is the same one added to the layout further down.
            if (!isEnergy)
                _gauge = new Gauge()
                {
                    Margin = new Thickness(20, 0, 20, 0),
                    NowValue = ViewModel.PowerNow,
                    AvgValue = ViewModel.PowerAvg,
                    HeightRequest = heightRequest
                };
            else
                _boxProgram = new Controls.BoxProgram.BoxProgram(true);
            
            // Each switch starts at the view model's current value; its handler runs only when the
            // toggle state changes after it is wired up.
            Controls.NornetixFrame.NornetixFrame nightBoostHolder = CreateParameterOption(
                AppResources.SystemParametersNightboost,
                ViewModel.NightBoost,
                NightboostSwitch_Toggled,
                "icon_nightboost.png");

            Controls.NornetixFrame.NornetixFrame unoccupiedSettingHolder = CreateParameterOption(
                AppResources.SystemParametersUnoccupiedSetting,
                ViewModel.UnoccupiedSetting,
                UnoccupiedSettingSwitch_Toggled,
                "icon_emptyhome.png");

            // Extra bottom space after the last option row.
            unoccupiedSettingHolder.Margin = new Thickness(0, 0, 0, 20);

            NoCapsButton restoreFactorySettingsButton = Helpers.Controls.CreateRoundedButton(AppResources.RestoreFactorySettings);
            restoreFactorySettingsButton.IsVisible = false;

            boxTitleStack.Children.Add(boxTitle);
            boxTitleStack.Children.Add(boxDescription);
            mainStackLayout.Children.Add(boxTitleStack);

            if (!isEnergy)
                mainStackLayout.Children.Add(_gauge);
            else
                mainStackLayout.Children.Add(_boxProgram);
                
            mainStackLayout.Children.Add(nightBoostHolder);
            mainStackLayout.Children.Add(unoccupiedSettingHolder);

            // Only installer users get the button in the layout.
            if (App.IsInstallerUser)
                mainStackLayout.Children.Add(restoreFactorySettingsButton);

            mainScrollView.Content = mainStackLayout;

            Controls.MenuLayout.MenuLayout mainContent = new Controls.MenuLayout.MenuLayout(mainScrollView, this, AppResources.SystemParametersPageTitle, Constants.NornetixColor.Green, Constants.PageSegmentUserType.EndUser);
            BackgroundColor = Color.White;

            Content = mainContent;

            // Polling is started only when a gauge exists to receive the values.
            if (!isEnergy)
            {
                // Obtain new info for gauge
                GaugeUpdateTask = new RecurringTask(GaugeUpdate, TimeSpan.FromSeconds(_gaugeRefreshInterval));
                GaugeUpdateTask.Start();
            }
        }

        /// <summary>
        /// Refreshes the box info, then copies power values into the gauge: box performance first,
        /// otherwise eco fan info, otherwise zeros. Any exception, including one from the refresh
        /// or from a null EcoInfo, is swallowed, so that poll leaves the gauge at its previous
        /// values.
        /// </summary>
        private async void GaugeUpdate()
        {
            try
            {
                await NornetixService.Instance.RefreshBoxInfo();

                if (NornetixService.Instance.NornetixJSON.Box != null)
                {
                    if (NornetixService.Instance.NornetixJSON.Box.Performance != null)
                    {
                        _gauge.NowValue = NornetixService.Instance.NornetixJSON.Box.Performance.PowerNow;
                        _gauge.AvgValue = NornetixService.Instance.NornetixJSON.Box.Performance.PowerAvg;
                    }
                    else if (NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanInfo != null)
                    {
                        _gauge.NowValue = NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanInfo.FanPowerNow;
                        _gauge.AvgValue = NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanInfo.FanPowerAvg;
                    }
                    else
                    {
                        _gauge.NowValue = 0;
                        _gauge.AvgValue = 0;
                    }
                }
                else
                {
                    _gauge.NowValue = 0;
                    _gauge.AvgValue = 0;
                }
            }
            catch
            {
                // No error action required
            }
        }

        private async void NightboostSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // Guard against a toggle event without a sender.
            if (sender == null)
                return;

            // The bool result is not used; SetOption has already shown an alert if the call threw.
            await SetNightboostOption(e.Value);
        }

        private async void UnoccupiedSettingSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            if (sender == null)
                return;

            await SetUnoccupiedOption(e.Value);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Polling pauses while the page is hidden and resumes in OnAppearing.
            GaugeUpdateTask?.Stop();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Polling stopped in OnDisappearing starts again here. Before Init has created the
            // task, there is nothing to start.
            GaugeUpdateTask?.Start();

            // The box program is refreshed on every appearance for energy installations; the null
            // check covers an appearance before Init has created it.
            if (NornetixService.Instance.IsEnergy && _boxProgram != null)
            {
                _boxProgram.Refresh();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The method returns true at once, which cancels the default back navigation. The
            // confirmation dialog then runs on the main thread, and only a yes answer asks the
            // platform service to close the app. If no implementation is registered, nothing
            // happens.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert(AppResources.ApplicationAlert, AppResources.ApplicationExit, AppResources.ApplicationYes, AppResources.ApplicationNo))
                {
                    var CloseApp = DependencyService.Get<IMethodsPlatforms>();
                    if (CloseApp != null)
                    {
                        CloseApp.CloseApp();
                    }
                }
            });

            return true;
        }

        
        /// <summary>
        /// Builds one framed row holding an optional icon, the option label and a switch wired to
        /// the given handler.
        /// </summary>
        private Controls.NornetixFrame.NornetixFrame CreateParameterOption(string optionName, bool toggled, EventHandler<ToggledEventArgs> paramSwitchToggledEvent, string imageSource)
        {
            // Set main layout for the item
            StackLayout parameterHolder = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal, // Using horizontal orientation to include the switch control at the end of the holder
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // The icon is added only when an image file name is supplied.
            if (imageSource != "")
            {
                parameterHolder.Children.Add(new Image()
                {
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Start,
                    Source = ImageSource.FromFile(imageSource),
                    Margin = new Thickness(0, 0, 5, 0)
                });
            }

            parameterHolder.Children.Add(new Label() // Include option name label and add it to the main layout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = optionName,
                TextColor = Constants.NornetixColor.TextGray,
                FontSize = 16
            });

            Switch parameterSwitch = new Switch() // Create new switch control
            {
                HorizontalOptions = LayoutOptions.End, // Locate at the end of the holder
                IsToggled = toggled,
            };
            parameterSwitch.Toggled += paramSwitchToggledEvent; // Bind event
            // The enabled state is read once when the row is built and is not updated if the
            // online state changes later.
            parameterSwitch.IsEnabled = NornetixService.Instance.isOnline;

            parameterHolder.Children.Add(parameterSwitch); // Add switch at the end of main holder

            return new Controls.NornetixFrame.NornetixFrame() { Content = parameterHolder }; // Return completed NornetixFrame
        }

        private async Task<bool> SetUnoccupiedOption(bool active)
        {
            // Switching on requests EMPT and switching off requests AUTO, passing 1 as the first
            // argument to SetOperationState.
            return await SetOption(async () =>
            {
                // Turning the switch off always sets AUTO, not whatever state was active before.
                Constants.NodeTypes.NodeOperationState state = active ?
                    Constants.NodeTypes.NodeOperationState.EMPT :
                    Constants.NodeTypes.NodeOperationState.AUTO;
                return await NornetixService.Instance.SetOperationState(1, state);
            });
        }

        private async Task<bool> SetNightboostOption(bool active)
        {
            return await SetOption(async () =>
            {
                // Writes 1 or 0 into the service's in-memory config and then saves only the night
                // boost active parameter. The in-memory value stays changed even if the save
                // fails.
                NornetixService.Instance.NornetixJSON.BoxConfig.NightBoost.Active.Val = active ? 1 : 0;
                return await NornetixService.Instance.SaveBoxConfig(Constants.ModelTypes.BoxConfig.NightBoost, Constants.ModelTypes.BoxConfigParameters.NightBoost_Active);
            });
        }

        /// <summary>
        /// Runs the given call inside a loading dialog that the using block closes whether the call
        /// returns or throws. A thrown exception queues an action-not-performed alert on the main
        /// thread and yields false. A false result returned without an exception is passed through
        /// without an alert.
        /// </summary>
        private async Task<bool> SetOption(Func<Task<bool>> function)
        {
            try
            {
                using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                {
                    return await function();
                }
            }
            catch
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.ShowActionNotPerformedAlert();
                });

                return false;
            }
        }
    }
}
