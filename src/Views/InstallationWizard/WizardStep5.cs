/*
 * Runs the installation wizard's home-settings screens inside one page, and the constructor picks
 * one of three flows from the energy flag and the box country. Each screen method sets
 * wizardLayout.SelectedBadge and adds its controls. The shared Next handler reads that badge to
 * decide what comes next, so the badge is the only record of which screen is current. Radio
 * handlers keep the chosen head count and building type in two fields; these are written to the
 * JSON config and saved to file, and the writes to the box are queued with App.AddWizardAction. A
 * flow ends in WizardCompleted, or with a connection alert when no box is reachable on the last
 * non-energy screen.
 */
using ZalleDex.Helpers;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Views;
using ZalleDex.Resources;
using System;
using Xamarin.Forms;
using ZalleDex.Extensions;
using Acr.UserDialogs;
using ZalleDex.Models;
using System.Collections.Generic;
using ZalleDex.Controls;

namespace ZalleDex.Views.InstallationWizard
{
    /// <summary>
    /// Wizard Step 5.
    /// </summary>
    public class WizardStep5 : Controls.WizardContentPage.WizardContentPage
    {
        /// <summary>
        /// Built once in the constructor and used by every screen method; its SelectedBadge tells
        /// BtnStepNext_Tapped and the back-link handlers which screen is showing.
        /// </summary>
        private Controls.LayoutWizard.LayoutWizard wizardLayout;
        /// <summary>
        /// Head count for the box, kept between 1 and 3 by RadioInhabitantsNbr_CheckedChanged; the
        /// default 3 makes StepA preselect index 2, the third option.
        /// </summary>
        private int _headCount = 3;
        /// <summary>
        /// Building type stored as the raw radio index, 0 or 1 with StepB's two options; it starts
        /// at 0, so StepB preselects the first option until the user picks.
        /// </summary>
        private int _groundBound;

        /// <summary>
        /// Editeur de programme
        /// </summary>
        private Controls.BoxProgram.BoxProgram _boxProgram;

        /// <summary>
        /// Initializes a new instance of the <see cref="WizardStep5"/> class.
        /// </summary>
        public WizardStep5()
        {
            // The flow is fixed here. Energy gives StepAEnergy then project information.
            // Non-energy in the Netherlands gives project information only. Every other case gives
            // StepA, StepB, then project information. The number passed to LayoutWizard in each
            // branch equals the count of screens its flow shows: 2, 1 and 3.
            if (NornetixService.Instance.IsEnergy)
            {
                // The chained assignment both shows the layout and keeps it in the field that
                // every step method adds its elements to.
                Content = wizardLayout = new Controls.LayoutWizard.LayoutWizard(Constants.WizardStepType.HomeSettings, 2, this);

                // titleBar
                wizardLayout.Nav.TitleBar.BtnLeft.Click += btnTitleBarLeft_Click;
                // The right title-bar button opens the help page; the same two handlers are
                // attached in each branch.
                wizardLayout.Nav.TitleBar.BtnRight.Click += async (s, e) =>
                {
                    await Navigation.ToPageWithoutNavigationBar<HelpPage>();
                };

                // The BoxProgram editor created by this screen is the one OnAppearing refreshes
                // later.
                StepAEnergy();
            }
            else if (NornetixService.Instance.IsEnergy == false && NornetixService.Instance.GetCountry == Constants.BoxTypes.BoxSettingsCountry.TheNetherlands)
            {
                Content = wizardLayout = new Controls.LayoutWizard.LayoutWizard(Constants.WizardStepType.HomeSettings, 1, this);

                // titleBar
                wizardLayout.Nav.TitleBar.BtnLeft.Click += btnTitleBarLeft_Click;
                wizardLayout.Nav.TitleBar.BtnRight.Click += async (s, e) =>
                {
                    await Navigation.ToPageWithoutNavigationBar<HelpPage>();
                };

                // This is the flow's only screen, and it sets badge A, so Next from it goes
                // straight to WizardCompleted.
                StepProjectInformation();
            }
            else
            {
                Content = wizardLayout = new Controls.LayoutWizard.LayoutWizard(Constants.WizardStepType.HomeSettings, 3, this);

                // titleBar
                wizardLayout.Nav.TitleBar.BtnLeft.Click += btnTitleBarLeft_Click;
                wizardLayout.Nav.TitleBar.BtnRight.Click += async (s, e) =>
                {
                    await Navigation.ToPageWithoutNavigationBar<HelpPage>();
                };

                // Starts the three-screen flow on the inhabitants choice.
                StepA();
            }
        }

        void btnTitleBarLeft_Click(object sender, EventArgs e)
        {
            // Hands the left title-bar tap to the inherited btnWizardQuit, whatever screen is
            // showing.
            btnWizardQuit(this);
        }

        /// <summary>
        /// Shared Next handler for every screen. Traced by badge: energy goes A, then project
        /// information as B, then done; the Netherlands goes A (project information), then done;
        /// otherwise A, then B, then project information as C, then done.
        /// </summary>
        async void BtnStepNext_Tapped(object sender, EventArgs e)
        {
            // The loading dialog is disposed when the block ends, after any awaited save or
            // completion inside it has finished.
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
            {
                if (wizardLayout.SelectedBadge == Constants.WizardStepBadgeType.A)
                {
                    if (NornetixService.Instance.IsEnergy)
                    {
                        // Nothing from the energy screen A is saved by this handler; project
                        // information follows with badge B.
                        StepProjectInformation();
                    }
                    else
                    {
                        if (!NornetixService.Instance.IsEnergy && NornetixService.Instance.GetCountry == Constants.BoxTypes.BoxSettingsCountry.TheNetherlands)
                        {
                            // In the Netherlands flow badge A belongs to the project information
                            // screen, so its Next ends the wizard here without saving head count
                            // or building type.
                            await WizardCompleted();
                        }
                        else
                        {
                            // The value is written to the JSON model and saved to the file first;
                            // sending it to the unit is only queued, so it still happens when no
                            // box is connected at this point. The queued action sets it again just
                            // before it saves, since the config may have been re-read by then.
                            NornetixService.Instance.NornetixJSON.BoxConfig.Fan.HeadCount.Val = _headCount;

                            await NornetixService.Instance.SaveFile();

                            // on sauvegarde la modification côté box (queue)
                            App.AddWizardAction(new TaskReference(() =>
                            {
                                // The lambda reads the field when the queued action runs, not when
                                // it is queued, so it sends whatever _headCount holds then,
                                // including a later change made after going back to StepA.
                                NornetixService.Instance.NornetixJSON.BoxConfig.Fan.HeadCount.Val = _headCount;
                                return NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Fan, ModelTypes.BoxConfigParameters.Fan_HeadCount);
                            }));

                            // Each pass through screen A queues one more head-count action, so
                            // going back from B and forward again queues it a second time.
                            StepB();
                        }
                    }
                }
                else if (wizardLayout.SelectedBadge == Constants.WizardStepBadgeType.B)
                {
                    if (NornetixService.Instance.IsEnergy)
                    {
                        // The energy flow ends after project information, which carries badge B in
                        // that flow.
                        await WizardCompleted();
                    }
                    else
                    {
                        // Non-energy screen B leads to project information with badge C; the
                        // building type is saved only when Next is tapped on that screen.
                        StepProjectInformation();
                    }
                }
                else if (wizardLayout.SelectedBadge == Constants.WizardStepBadgeType.C)
                {
                    // Building type is saved and queued only here, on the last screen, while head
                    // count is saved and queued when leaving screen A.
                    NornetixService.Instance.NornetixJSON.BoxConfig.Fan.GroundBound.Val = _groundBound;

                    await NornetixService.Instance.SaveFile();

                    App.AddWizardAction(new TaskReference(() =>
                    {
                        // Like the head-count action, this reads _groundBound when the queued
                        // action runs.
                        NornetixService.Instance.NornetixJSON.BoxConfig.Fan.GroundBound.Val = _groundBound;
                        return NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Fan, ModelTypes.BoxConfigParameters.Fan_GroundBound);
                    }));

                    // Stop-calibration is queued and the wizard completed only when the connection
                    // check passes. Otherwise the page stays on screen C, so Next can be tapped
                    // again, and that saves and queues the building type once more.
                    if (await NornetixService.Instance.IsBoxConnected(null, "", false))
                    {
                        App.AddWizardAction(new TaskReference(() => NornetixService.Instance.SetCalibrationMode(Constants.BoxCalibrationCommands.StopCalib)));

                        await WizardCompleted();
                    }
                    else
                    {
                        // le bloc UI est traité sur le thread principal
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // The alert is posted to the main thread and not awaited by this
                            // handler, so the loading dialog closes without waiting for it to be
                            // dismissed.
                            await App.ShowBoxConnectionAlert();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Writes fixed values, head count 4 and building type 1, in place of the user's choices.
        /// It then saves the file, queues both box writes, and ends like screen C's Next:
        /// stop-calibration and completion when connected, the alert otherwise. Its queued actions
        /// do not set the values again before sending, so they send what the JSON config holds when
        /// they run.
        /// </summary>
        async void skipHomeSettings()
        {
            NornetixService.Instance.NornetixJSON.BoxConfig.Fan.HeadCount.Val = 4;
            NornetixService.Instance.NornetixJSON.BoxConfig.Fan.GroundBound.Val = 1;

            await NornetixService.Instance.SaveFile();

            // on sauvegarde la modification côté box (queue)
            App.AddWizardAction(new TaskReference(() => NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Fan, ModelTypes.BoxConfigParameters.Fan_GroundBound)));
            App.AddWizardAction(new TaskReference(() => NornetixService.Instance.SaveBoxConfig(ModelTypes.BoxConfig.Fan, ModelTypes.BoxConfigParameters.Fan_HeadCount)));

            if (await NornetixService.Instance.IsBoxConnected(null, "", false))
            {
                // Fonction calibration à mettre à off
                App.AddWizardAction(new TaskReference(() => NornetixService.Instance.SetCalibrationMode(Constants.BoxCalibrationCommands.StopCalib)));

                await WizardCompleted();
            }
            else
            {
                // le bloc UI est traité sur le thread principal
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.ShowBoxConnectionAlert();
                });
            }
        }

        /// <summary>
        /// The int argument is not used; the index is read from the radio's group instead. Index 0,
        /// 1 or 2 gives head count 1, 2 or 3, so picking the third option (index 2) stores 3.
        /// </summary>
        void RadioInhabitantsNbr_CheckedChanged(object sender, int e)
        {
            var boundGroupRadio = sender as Controls.RadioButton.CustomRadioButton;
            var id = GetSelectedRadio(boundGroupRadio);
            // A null sender, or a button whose Id is -1, gives -1 and leaves the previous count
            // unchanged.
            if (id < 0)
                return;
            _headCount = id + 1;
        }

        /// <summary>
        /// Stores the raw index, so the first option stores 0 and the second 1; a -1 from
        /// GetSelectedRadio keeps the old value.
        /// </summary>
        void RadioBuildingType_CheckedChanged(object sender, int e)
        {
            var boundGroupRadio = sender as Controls.RadioButton.CustomRadioButton;
            var id = GetSelectedRadio(boundGroupRadio);
            if (id < 0)
                return;
            _groundBound = id;
        }

        /// <summary>
        /// Back on non-energy screen B rebuilds screen A, which preselects the stored head count.
        /// </summary>
        void btnStepBBack_Tapped(object sender, EventArgs e)
        {
            StepA();
        }

        /// <summary>
        /// Back from energy project information rebuilds screen A, and with it a new program
        /// editor.
        /// </summary>
        void btnStepBBackEnergy_Tapped(object sender, EventArgs e)
        {
            StepAEnergy();
        }

        /// <summary>
        /// Back from non-energy project information rebuilds B, preselecting the stored building
        /// type.
        /// </summary>
        void btnStepCBack_Tapped(object sender, EventArgs e)
        {
            StepB();
        }

        // step 5a
        void StepA()
        {
            // Badge A is set first because BtnStepNext_Tapped and the back link both read it to
            // know this screen is current.
            wizardLayout.SelectedBadge = Constants.WizardStepBadgeType.A;

            // actions
            var actions = new List<KeyValuePair<NornetixLabel, NornetixLabel>>{
                new KeyValuePair<NornetixLabel, NornetixLabel>(Helpers.Controls.CreateHtmlLabel("1",  Constants.NornetixColor.Black, FontAttributes.Bold),null),
                new KeyValuePair<NornetixLabel, NornetixLabel>(Helpers.Controls.CreateHtmlLabel("2",  Constants.NornetixColor.Black, FontAttributes.Bold),null),
                new KeyValuePair<NornetixLabel, NornetixLabel>(Helpers.Controls.CreateHtmlLabel("3 " + AppResources.WizardStep5AInhabitants,  Constants.NornetixColor.Black, FontAttributes.Bold),null),
            };

            // titre
            var title = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep5ATitle, Constants.NornetixColor.Black, FontAttributes.Bold, 19);

            // sous-titre
            var subTitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep5ASubTitle, Constants.NornetixColor.TextGray);

            // radiobutton
            var lstGroup = Helpers.Controls.CreateRadioButtons(actions, RadioInhabitantsNbr_CheckedChanged, _headCount - 1, Constants.BindableRadioGroupOrientation.Vertical);

            // btn
            var btnStepNext = Helpers.Controls.CreateButton(AppResources.ApplicationButtonNext, Constants.NornetixColor.White, FontAttributes.Bold, 19, Constants.NornetixColor.Green);
            // With badge A and no energy flag, the shared handler saves the head count, queues it
            // for the box and opens StepB.
            btnStepNext.Tapped += BtnStepNext_Tapped;
            btnStepNext.HorizontalOptions = LayoutOptions.FillAndExpand;

            // Back btn
            var btnBack = new Forms9Patch.Label()
            {
                Text = AppResources.WizardStep5ArrowLeft,
                TextColor = Constants.NornetixColor.TextGray,
                FontAttributes = FontAttributes.None,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(10, 0, 0, 10),
                VerticalTextAlignment = TextAlignment.End,
                Fit = Forms9Patch.LabelFit.Width,
                Lines = 2
            };
            btnBack.AdjustFontSize();
            var bckGesture = new TapGestureRecognizer();
            // The badge is checked at tap time, so the link returns to step 4 only while screen A
            // is current; it pushes a new WizardStep4 page rather than popping this one.
            bckGesture.Tapped += (s, e) =>
            {
                     if (wizardLayout.SelectedBadge == Constants.WizardStepBadgeType.A)
                         Navigation.PushAsync(new WizardStep4());
             };
            btnBack.GestureRecognizers.Add(bckGesture);
            // Cleared first so that coming back to screen A replaces the back link instead of
            // adding a second one.
            wizardLayout.BottomStack.Children.Clear();
            wizardLayout.BottomStack.Children.Add(btnBack);

            // add elements
            wizardLayout.AddElement(title);
            wizardLayout.AddElement(subTitle);
            wizardLayout.AddElement(lstGroup);
            wizardLayout.AddElement(btnStepNext);
        }

        // step 5b
        void StepB()
        {
            wizardLayout.SelectedBadge = Constants.WizardStepBadgeType.B;
            // HideBottom is set on every screen after A in this flow; the step-4 link left in
            // BottomStack also ignores taps now, because the badge is B.
            wizardLayout.HideBottom = true;

            // titre
            var title = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep5BTitle, Constants.NornetixColor.Black, FontAttributes.Bold, 19);

            // sous-titre
            var subTitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep5BSubTitle, Constants.NornetixColor.TextGray);

            // actions
            var actions = new List<KeyValuePair<Label, Label>>{
                new KeyValuePair<Label, Label>(
                    Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep5BRadio1Text,  Constants.NornetixColor.Black, FontAttributes.Bold),
                    Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep5BRadio1Description, Constants.NornetixColor.TextGray)),
                new KeyValuePair<Label, Label>(
                    Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep5BRadio2Text,  Constants.NornetixColor.Black, FontAttributes.Bold),
                    Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep5BRadio2Description, Constants.NornetixColor.TextGray))
            };

            // radiobutton
            var lstGroup = Helpers.Controls.CreateRadioButtons(actions, RadioBuildingType_CheckedChanged, _groundBound, Constants.BindableRadioGroupOrientation.Vertical);

            // btn
            var stackBtn = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 20 };
            var btnStepNext = Helpers.Controls.CreateButton(AppResources.ApplicationButtonNext, Constants.NornetixColor.White, FontAttributes.Bold, 19, Constants.NornetixColor.Green);
            btnStepNext.HorizontalOptions = LayoutOptions.FillAndExpand;

            // Back and Next share one horizontal row, Back added first so it sits on the left.
            btnStepNext.Tapped += BtnStepNext_Tapped;
            var btnBack = Helpers.Controls.CreateButton(AppResources.ApplicationButtonBack, Constants.NornetixColor.White, FontAttributes.Bold, 19, Constants.NornetixColor.ButtonGray);
            btnBack.HorizontalOptions = LayoutOptions.FillAndExpand;
            btnBack.Tapped += btnStepBBack_Tapped;
            stackBtn.Children.Add(btnBack);
            stackBtn.Children.Add(btnStepNext);

            // add elements
            wizardLayout.AddElement(title);
            wizardLayout.AddElement(subTitle);
            wizardLayout.AddElement(lstGroup);
            wizardLayout.AddElement(stackBtn);
        }

        /// <summary>
        /// Returns the selected index of the radio's parent group, or -1 for a null radio or one
        /// whose Id is -1. The parent must be a BindableRadioGroup, or the cast throws
        /// InvalidCastException.
        /// </summary>
        int GetSelectedRadio(Controls.RadioButton.CustomRadioButton radio)
        {
            if (radio == null || radio.Id == -1)
                return -1;
            return ((Controls.RadioButton.BindableRadioGroup)radio.Parent).SelectedIndex;
        }

        // step 5c
        void StepProjectInformation()
        {
            // Shared last screen. Each branch sets the badge that Next will read: B for energy, A
            // for the Netherlands, C otherwise. It also sets which back control is shown.
            var stackBtn = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 20 };
            var btnStepNext = Helpers.Controls.CreateButton(AppResources.ApplicationButtonNext, Constants.NornetixColor.White, FontAttributes.Bold, 19, Constants.NornetixColor.Green);
            btnStepNext.HorizontalOptions = LayoutOptions.FillAndExpand;
            btnStepNext.Tapped += BtnStepNext_Tapped;

            if (NornetixService.Instance.IsEnergy)
            {
                // Energy: Back returns to StepAEnergy, and badge B makes Next complete the wizard.
                wizardLayout.HideBottom = true;
                wizardLayout.SelectedBadge = Constants.WizardStepBadgeType.B;

                var btnBack = Helpers.Controls.CreateButton(AppResources.ApplicationButtonBack, Constants.NornetixColor.White, FontAttributes.Bold, 19, Constants.NornetixColor.ButtonGray);
                btnBack.HorizontalOptions = LayoutOptions.FillAndExpand;
                btnBack.Tapped += btnStepBBackEnergy_Tapped;
                stackBtn.Children.Add(btnBack);
                stackBtn.Children.Add(btnStepNext);
            }
            else if (!NornetixService.Instance.IsEnergy && NornetixService.Instance.GetCountry == Constants.BoxTypes.BoxSettingsCountry.TheNetherlands)
            { 
                // Badge A lets Next end the wizard and lets the bottom link go back to step 4,
                // since this is the flow's first and only screen.
                wizardLayout.SelectedBadge = Constants.WizardStepBadgeType.A;
               
                // Back btn
                var btnBack = new Forms9Patch.Label()
                {
                    Text = AppResources.WizardStep5ArrowLeft,
                    TextColor = Constants.NornetixColor.TextGray,
                    FontAttributes = FontAttributes.None,
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(10, 0, 0, 10),
                    VerticalTextAlignment = TextAlignment.End,
                    Fit = Forms9Patch.LabelFit.Width,
                    Lines = 2
                };
                btnBack.AdjustFontSize();
                var bckGesture = new TapGestureRecognizer();
                bckGesture.Tapped += (s, e) =>
                {
                    if (wizardLayout.SelectedBadge == Constants.WizardStepBadgeType.A)
                        Navigation.PushAsync(new WizardStep4());
                };
                btnBack.GestureRecognizers.Add(bckGesture);
                wizardLayout.BottomStack.Children.Clear();
                wizardLayout.BottomStack.Children.Add(btnBack);

                // btn
                stackBtn.Children.Add(btnStepNext);
            }
            else
            {
                wizardLayout.HideBottom = true;
                // Badge C makes Next save the building type and check the box connection before
                // completing.
                wizardLayout.SelectedBadge = Constants.WizardStepBadgeType.C;

                var btnBack = Helpers.Controls.CreateButton(AppResources.ApplicationButtonBack, Constants.NornetixColor.White, FontAttributes.Bold, 19, Constants.NornetixColor.ButtonGray);
                btnBack.HorizontalOptions = LayoutOptions.FillAndExpand;
                btnBack.Tapped += btnStepCBack_Tapped;
                stackBtn.Children.Add(btnBack);
                stackBtn.Children.Add(btnStepNext);
            }

            // titre
            var title = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep5ProjectInformationTitle, Constants.NornetixColor.Black, FontAttributes.Bold, 19);

            // description
            var subTitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep5ProjectInformationSubTitle, Constants.NornetixColor.TextGray);

            // Informations projet
            var projectInformation = new Controls.ProjectInformation.ProjectInformationControl();


            wizardLayout.AddElement(title);
            wizardLayout.AddElement(subTitle);
            // A new project information control is created on each visit, and nothing in this page
            // reads a value back from it.
            wizardLayout.AddElement(projectInformation);
            wizardLayout.AddElement(stackBtn);
        }

        /// <summary>
        /// Energy screen A shows the program editor instead of a radio group and saves nothing
        /// itself.
        /// </summary>
        void StepAEnergy()
        {
            wizardLayout.SelectedBadge = Constants.WizardStepBadgeType.A;

            // titre
            var title = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep5AEnergyTitle, Constants.NornetixColor.Black, FontAttributes.Bold, 19);

            // sous-titre
            var subTitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep5AEnergySubTitle, Constants.NornetixColor.TextGray);

            // btn
            var btnStepNext = Helpers.Controls.CreateButton(AppResources.ApplicationButtonNext, Constants.NornetixColor.White, FontAttributes.Bold, 19, Constants.NornetixColor.Green);
            btnStepNext.Tapped += BtnStepNext_Tapped;

            // Back btn
            var btnBack = new Forms9Patch.Label()
            {
                Text = AppResources.WizardStep5ArrowLeft,
                TextColor = Constants.NornetixColor.TextGray,
                FontAttributes = FontAttributes.None,
                FontSize = 12,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(10, 0, 0, 10),
                VerticalTextAlignment = TextAlignment.End,
                Fit = Forms9Patch.LabelFit.Width,
                Lines = 2
            };
            btnBack.AdjustFontSize();
            var bckGesture = new TapGestureRecognizer();
            bckGesture.Tapped += (s, e) =>
            {
                if (wizardLayout.SelectedBadge == Constants.WizardStepBadgeType.A)
                    Navigation.PushAsync(new WizardStep4());
            };
            btnBack.GestureRecognizers.Add(bckGesture);
            wizardLayout.BottomStack.Children.Clear();
            wizardLayout.BottomStack.Children.Add(btnBack);

            // editeur programme
            _boxProgram = new Controls.BoxProgram.BoxProgram(false);

            // add elements
            wizardLayout.AddElement(title);
            wizardLayout.AddElement(subTitle);
            // _boxProgram is replaced on every visit, so OnAppearing always refreshes the editor
            // that is currently shown.
            wizardLayout.AddElement(_boxProgram);
            wizardLayout.AddElement(btnStepNext);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (NornetixService.Instance.IsEnergy)
            {
                // Runs each time the page appears, including on return from another page; ?. skips
                // the refresh when no editor has been created.
                _boxProgram?.Refresh();
            }
        }
    }
}
