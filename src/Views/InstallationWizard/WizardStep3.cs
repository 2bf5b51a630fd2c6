/*
 * Builds the air-calibration step of the installation wizard. The constructor asks the
 * NornetixService singleton for the product variant and picks a LayoutWizard with the matching
 * step value. It then wires up the title-bar buttons and adds two tappable labels to the bottom
 * stack, which lead to the previous and next wizard pages. Last, it starts the first phase for
 * that variant. The calibration duration grows with the valve count, and the tick countdown
 * notifies bindings whenever it changes.
 */
using System;
                using System.Collections.Generic;
                using Acr.UserDialogs;
                using ZalleDex.Controls;
                using ZalleDex.Controls.LayoutWizard;
                using ZalleDex.Controls.WizardContentPage;
                using ZalleDex.Helpers;
                using static ZalleDex.Helpers.Constants;
                using ZalleDex.Extensions;
                using ZalleDex.Models;
                using ZalleDex.Resources;
                using Forms9Patch;
                using Plugin.Permissions;
                using Plugin.Permissions.Abstractions;
                using SkiaSharp;
                using SkiaSharp.Views.Forms;
                using Xamarin.Forms;
                using Xamarin.Forms.Xaml;
                
                namespace ZalleDex.Views.InstallationWizard
                {
                public partial class WizardStep3 : WizardContentPage
                {
                Xamarin.Forms.Grid gridLayout;
                MaterialButton btnNext, btnNextEnergyZone2;
                int calibrationMode;
                public LayoutWizard wizardLayout;
                int _TicksRemaining;
                EnergyCalibType ptype;
                
                public int FanSpeed { get; set; }
                public string SpeedPercentageText { get; set; }
                public List<ZoneCalibration> ZoneList { get; set; }
                public int NumberOfValves { get; set; }
                /// <summary>
                /// Gives 60 minutes per valve plus 30 when NumberOfValves is set. For example, 3
                /// valves give 60 × 3 + 30 = 210. When the count is 0, it falls back to a flat 90.
                /// </summary>
                public int MinutesForCalibration {
                get {
                if (NumberOfValves != 0)
                return (60 * NumberOfValves) + 30;
                return 90;
                }
                }
                
                /// <summary>
                /// The setter raises PropertyChanged on every assignment, even when the value is
                /// unchanged, so any bound countdown display refreshes.
                /// </summary>
                public int TicksRemaining
                {
                get
                {
                return _TicksRemaining;
                }
                set
                {
                _TicksRemaining = value;
                OnPropertyChanged("TicksRemaining");
                }
                }
                
                public WizardStep3()
                {
                // The branch order matters. The Netherlands energy check comes first, and energy
                // units in other countries fall through to the Eco, valve and default branches.
                // Eco two-zone and the default case pass 5, single-zone Eco passes 4, and valve
                // units pass 3.
                if (NornetixService.Instance.IsEnergy && NornetixService.Instance.GetCountry == Helpers.Constants.BoxTypes.BoxSettingsCountry.TheNetherlands)
                {
                // NL Energy - NO silent focus
                Content = wizardLayout = new LayoutWizard(WizardStepType.AirCalibration, 5, this);
                }
                else if (NornetixService.Instance.IsEco)
                {
                // Eco - NO silent focus
                if (NornetixService.Instance.IsEcoTwoZone)
                {
                Content = wizardLayout = new LayoutWizard(WizardStepType.AirCalibration, 5, this);
                }
                else
                {
                Content = wizardLayout = new LayoutWizard(WizardStepType.AirCalibration, 4, this);
                }
                }
                else if (NornetixService.Instance.HasValves)
                {
                Content = wizardLayout = new LayoutWizard(WizardStepType.AirCalibration, 3, this);
                }
                else
                {
                Content = wizardLayout = new LayoutWizard(WizardStepType.AirCalibration, 5, this);
                }
                
                // The left title-bar button leaves the wizard through btnWizardQuit, and the right
                // one opens HelpPage without a navigation bar.
                wizardLayout.Nav.TitleBar.BtnLeft.Click += btnTitleBarLeft_Click;
                wizardLayout.Nav.TitleBar.BtnRight.Click += async (s, e) => { await NavigationExtensions.ToPageWithoutNavigationBar<HelpPage>(Navigation); };
                
                var arrowLeft = new Forms9Patch.Label() {
                Text = AppResources.WizardStep3ArrowLeft,
                TextColor = NornetixColor.TextGray,
                FontAttributes = FontAttributes.None,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(10, 0, 0, 10),
                VerticalTextAlignment = TextAlignment.End,
                Fit = LabelFit.Width,
                Lines = 2,
                };
                ((Xamarin.Forms.Label)arrowLeft).FontSize = 12;
                // The size of 12 is set through the base Label before AdjustFontSize runs, so the
                // adjustment works from that value.
                arrowLeft.AdjustFontSize();
                
                var arrowLeftRecognizer = new TapGestureRecognizer();
                // Tapping pushes a fresh WizardStep2 onto the navigation stack instead of popping
                // back, and it does so only while badge A is selected.
                arrowLeftRecognizer.Tapped += async (s, e) => {
                if (wizardLayout.SelectedBadge == WizardStepBadgeType.A && wizardLayout.SelectedBadge != WizardStepBadgeType.D)
                {
                await Navigation.PushAsync(new WizardStep2());
                }
                };
                arrowLeft.GestureRecognizers.Add(arrowLeftRecognizer);
                
                var arrowRight = new Forms9Patch.Label() {
                Text = AppResources.WizardStep3ArrowRight,
                TextColor = NornetixColor.TextGray,
                FontAttributes = FontAttributes.None,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0, 0, 10, 10),
                VerticalTextAlignment = TextAlignment.End,
                Fit = LabelFit.Width,
                Lines = 2,
                };
                ((Xamarin.Forms.Label)arrowRight).FontSize = 12;
                arrowRight.AdjustFontSize();
                var arrowRightRecognizer = new TapGestureRecognizer();
                // Mirrors the left label: while badge A is selected, tapping pushes a new
                // WizardStep4.
                arrowRightRecognizer.Tapped += (s, e) => {
                if (wizardLayout.SelectedBadge == WizardStepBadgeType.A && wizardLayout.SelectedBadge != WizardStepBadgeType.D)
                {
                Navigation.PushAsync(new WizardStep4());
                }
                };
                arrowRight.GestureRecognizers.Add(arrowRightRecognizer);
                
                // The left label is added before the right one, which keeps the back and forward
                // hints in that order within BottomStack.
                wizardLayout.BottomStack.Children.Add(arrowLeft);
                wizardLayout.BottomStack.Children.Add(arrowRight);
                
                // This choice differs from the layout selection above. Every energy unit starts
                // the energy phase whatever its country, Eco units start the Eco phase, and all
                // other units begin the silent-focus introduction on badge A.
                if (NornetixService.Instance.IsEnergy)
                StepAEnergy_BeforeCalib();
                else if (NornetixService.Instance.IsEco)
                StepAEco_BeforeCalib();
                else
                StepIntroduction_SilentFocus(WizardStepBadgeType.A);
                }

                /// <summary>
                /// Hands this page to btnWizardQuit so the wizard can be closed from the title bar.
                /// </summary>
                void btnTitleBarLeft_Click(object sender, EventArgs e)
                {
                btnWizardQuit(this);
                }
                }
                }
