/*
 * Imports saved settings from a stored system profile onto the current unit in three sub-steps, A,
 * B and C, all drawn into one LayoutWizard and tracked by its SelectedBadge. The constructor
 * builds the layout and shows step A. The Next and Back handlers read the badge to decide whether
 * to switch sub-step or push WizardStep1 or WizardStep3. Step B loads the view model's list of
 * systems, and selecting a row stores it in _SystemToImport. Next then copies that profile's box
 * configuration and matching node configurations into NornetixService.Instance.NornetixJSON, saves
 * them, and shows step C. BtnNext is created once in step A and reused by the later steps, so
 * StepA must run before StepB or StepC.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using ZalleDex.Controls;
using ZalleDex.Controls.LayoutWizard;
using ZalleDex.Controls.WizardContentPage;
using ZalleDex.Extensions;
using ZalleDex.Helpers;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Resources;
using ZalleDex.Service.BusinessObjects;
using ZalleDex.ViewModels.InstallationWizard;
using Xamarin.Forms;

namespace ZalleDex.Views.InstallationWizard
{
    /// <summary>
    ///     The wizard import step2 page
    /// </summary>
    /// <seealso cref="WizardContentPage" />
    public class WizardStep2 : WizardContentPage
    {
        /// <summary>
        /// Set together with _SystemToImport when a list row is selected and inserted into the step
        /// C subtitle; it stays null until a selection is made.
        /// </summary>
        private string _ImportSettingName;
        /// <summary>
        /// Null when BindingContext holds any other type, which makes StepB return at once.
        /// </summary>
        private WizardStep2ViewModel ViewModel => BindingContext as WizardStep2ViewModel;
        /// <summary>
        /// Created by StepA and shared with steps B and C, which change its text and enabled state
        /// instead of building a new button.
        /// </summary>
        private Forms9Patch.MaterialButton BtnNext;
        private LayoutWizard wizardLayout;
        /// <summary>
        /// Built anew by each StepB call; the selection handler walks its ItemsSource to clear the
        /// highlight of the unselected rows.
        /// </summary>
        private ListView listImportSettings;
        /// <summary>
        /// The chosen row; its SystemUniqueID is the key into NornetixJSONList.Profiles when Next
        /// runs the import in step B.
        /// </summary>
        private SystemItem _SystemToImport;

        #region WizardStep2
        /// <summary>
        /// Initializes a new instance of the <see cref="WizardStep2"/> class.
        /// </summary>
        public WizardStep2()
        {
            BindingContext = new WizardStep2ViewModel();

            // Kept in a field because every handler reads its SelectedBadge to know which sub-step
            // is on screen.
            Content = wizardLayout = new LayoutWizard(Constants.WizardStepType.ImportSettings, 3, this);

            wizardLayout.Nav.TitleBar.BtnLeft.Click += btnTitleBarLeft_Click;
            wizardLayout.Nav.TitleBar.BtnRight.Click += async (s, e) => await Navigation.ToPageWithoutNavigationBar<HelpPage>();

            Forms9Patch.Label labelArrowLeft = new Forms9Patch.Label
            {
                Text = AppResources.WizardStep2ArrowLeft,
                TextColor = Constants.NornetixColor.TextGray,
                FontAttributes = FontAttributes.None,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(10, 0, 0, 10),
                VerticalTextAlignment = TextAlignment.End,
                Fit = Forms9Patch.LabelFit.Width,
                Lines = 2,
                FontSize = 12
            };
            labelArrowLeft.AdjustFontSize();

            var tapArrowLeft = new TapGestureRecognizer();
            tapArrowLeft.Tapped += async (s, e) =>
            {
                // The arrow labels act only in step A; steps B and C set HideBottom, and a tap
                // there does nothing anyway.
                if (wizardLayout.SelectedBadge == Constants.WizardStepBadgeType.A)
                    await Navigation.PushAsync(new WizardStep1());
            };
            labelArrowLeft.GestureRecognizers.Add(tapArrowLeft);

            Forms9Patch.Label labelArrowRight = new Forms9Patch.Label
            {
                Text = AppResources.WizardStep2ArrowRight,
                TextColor = Constants.NornetixColor.TextGray,
                FontAttributes = FontAttributes.None,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0, 0, 10, 10),
                VerticalTextAlignment = TextAlignment.End,
                Fit = Forms9Patch.LabelFit.Width,
                Lines = 2,
                FontSize = 12
            };
            labelArrowRight.AdjustFontSize();

            var tapArrowRight = new TapGestureRecognizer();
            tapArrowRight.Tapped += async (s, e) =>
            {
                // Same guard as the left arrow: only in step A does this tap skip ahead to
                // WizardStep3.
                if (wizardLayout.SelectedBadge == Constants.WizardStepBadgeType.A)
                    await Navigation.PushAsync(new WizardStep3());
            };
            labelArrowRight.GestureRecognizers.Add(tapArrowRight);

            wizardLayout.BottomStack.Children.Add(labelArrowLeft);
            wizardLayout.BottomStack.Children.Add(labelArrowRight);

            // Step A is drawn first; it also creates BtnNext, which StepB and StepC rely on.
            StepA();
        }

        /// <summary>
        ///     Btns the title bar left_ click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void btnTitleBarLeft_Click(object sender, EventArgs e)
        {
            // btnWizardQuit comes from the WizardContentPage base and receives this page.
            btnWizardQuit(this);
        }

        /// <summary>
        ///     Btns the back tapped.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private async void btnBack_Tapped(object sender, EventArgs e)
        {
            // In step A, Back leaves for WizardStep3; in step C it returns to the list of systems.
            // Step B adds no Back button, and its Skip button pushes WizardStep3 itself.
            if (wizardLayout.SelectedBadge == Constants.WizardStepBadgeType.A)
            {
                await Navigation.PushAsync(new WizardStep3());
            }
            else if (wizardLayout.SelectedBadge == Constants.WizardStepBadgeType.C)
            {
                StepB();
            }
        }

        /// <summary>
        ///     Btns the next tapped.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private async void btnNext_Tapped(object sender, EventArgs e)
        {
            // Next drives the sub-steps: A opens the list, B runs the import, C moves on to
            // WizardStep3.
            if (wizardLayout.SelectedBadge == Constants.WizardStepBadgeType.A)
            {
                StepB();
            }
            else if (wizardLayout.SelectedBadge == Constants.WizardStepBadgeType.B)
            {
                // The loading dialog stays up until the using block ends, so it covers every box
                // and node save.
                using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                {
                    foreach (ModelTypes.BoxConfig enumBoxConfig in Enum.GetValues(typeof(ModelTypes.BoxConfig)))
                    {
                        // A BoxConfigParameters value is saved under a BoxConfig group only when
                        // its name contains that group's name, so a parameter whose name contains
                        // several group names is saved once per group.
                        foreach (ModelTypes.BoxConfigParameters item in Enum.GetValues(typeof(ModelTypes.BoxConfigParameters)))
                            if (item.ToString().Contains(enumBoxConfig.ToString()))
                            {
                                // The whole box configuration of the chosen profile replaces the
                                // current one in memory before each save, since a save adopts the
                                // unit's answer, so every SaveBoxConfig call sends the imported values.
                                NornetixService.Instance.NornetixJSON.BoxConfig = NornetixService.Instance.NornetixJSONList.Profiles[_SystemToImport.SystemUniqueID].BoxConfig;
                                await NornetixService.Instance.SaveBoxConfig(enumBoxConfig, item);
                            }
                    }

                    // check nodes
                    List<KeyValuePair<NodeConfig, NodeInfo>> nodes = new List<KeyValuePair<NodeConfig, NodeInfo>>();

                    // Only nodes listed in the chosen profile are considered; nodes the current
                    // unit has but the profile lacks are left untouched.
                    foreach (NodeConfig node in NornetixService.Instance.NornetixJSONList.Profiles[_SystemToImport.SystemUniqueID].NodeConfigs)
                    {
                        NodeInfo currentNodeInfo = NornetixService.Instance.NornetixJSON.Nodes.Find(f => f.node == node.node);
                        NodeInfo importNodeInfo = NornetixService.Instance.NornetixJSONList.Profiles[_SystemToImport.SystemUniqueID].Nodes.Find(f => f.node == node.node);

                        // Node 1 is imported without the type check applied to other nodes.
                        if (node.node == 1)
                        {
                            nodes.Add(new KeyValuePair<NodeConfig, NodeInfo>(node, importNodeInfo));
                        }
                        // A node the current unit lacks is not of the same type.
                        else if (currentNodeInfo?.devtype.Equals(importNodeInfo.devtype) == true && currentNodeInfo.subtype == importNodeInfo.subtype)
                        {
                            nodes.Add(new KeyValuePair<NodeConfig, NodeInfo>(node, importNodeInfo));
                        }
                    }

                    foreach (KeyValuePair<NodeConfig, NodeInfo> item in nodes)
                    {
                        // The imported config and info replace the current entries at the
                        // positions of the entries with the same node number, so the order and
                        // length of both lists are kept.
                        int indexOfcurrentNodeConfigs = NornetixService.Instance.NornetixJSON.NodeConfigs.IndexOf(NornetixService.Instance.NornetixJSON.NodeConfigs.Find(f => f.node == item.Key.node));
                        NornetixService.Instance.NornetixJSON.NodeConfigs[indexOfcurrentNodeConfigs] = item.Key;
                        int indexOfcurrentNodes = NornetixService.Instance.NornetixJSON.Nodes.IndexOf(NornetixService.Instance.NornetixJSON.Nodes.Find(f => f.node == item.Value.node));
                        NornetixService.Instance.NornetixJSON.Nodes[indexOfcurrentNodes] = item.Value;

                        // Every NodeConfig enum value is saved for each imported node, one awaited
                        // call after another.
                        foreach (ModelTypes.NodeConfig enumNodeConfig in Enum.GetValues(typeof(ModelTypes.NodeConfig)))
                        {
                            await NornetixService.Instance.SaveNodeConfig(item.Key, enumNodeConfig);
                        }
                    }
                }

                // StepC runs after the dialog is disposed, so the summary appears only once every
                // save has returned.
                StepC();
            }
            else if (wizardLayout.SelectedBadge == Constants.WizardStepBadgeType.C)
            {
                await Navigation.PushAsync(new WizardStep3());
            }
        }

        /// <summary>
        ///     Handles the ItemSelected event of the listImportSettings control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SelectedItemChangedEventArgs" /> instance containing the event data.</param>
        private void listImportSettings_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // BtnNext is enabled only here, so Import in step B can't be pressed before a system
            // has been picked.
            var item = e.SelectedItem as SystemItem;

            _SystemToImport = item;
            this._ImportSettingName = item.SystemTitle;

            item.SetBackgroundColor(true);
            BtnNext.IsEnabled = true;

            // Clears the highlight of every other row so only the tapped row stays marked.
            foreach (SystemItem child in listImportSettings.ItemsSource)
            {
                if (child != item)
                {
                    child.SetBackgroundColor(false);
                }
            }
        }

        private void listImportSettings_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            ListView view = sender as ListView;

            // Runs on every appearing row and sets the height to item count times 60, e.g. 4
            // systems give 240; the cast assumes ItemsSource is an ObservableCollection of
            // SystemItem.
            if (((ObservableCollection<SystemItem>) view.ItemsSource) != null)
            {
                view.HeightRequest = ((ObservableCollection<SystemItem>)view.ItemsSource).Count * 60;
            }
        }

        /// <summary>
        ///     Добавяне стъпка 1
        /// </summary>
        private void StepA()
        {
            // The badge is what the tap handlers check, so it is set together with the step's
            // content.
            wizardLayout.SelectedBadge = Constants.WizardStepBadgeType.A;

            // HTML LABLES
            NornetixLabel labelTitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep2ATitle, Constants.NornetixColor.Black,
                FontAttributes.Bold, 19);
            NornetixLabel labelSubTitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep2ASubTitle, Constants.NornetixColor.TextGray,
                FontAttributes.None, 16);

            Forms9Patch.MaterialButton btnBack = Helpers.Controls.CreateButton(AppResources.WizardStep2AButtonBack, Constants.NornetixColor.White, FontAttributes.Bold, 19, Constants.NornetixColor.ButtonGray, new Thickness(0, 10, 0, 0), 40);
            btnBack.HorizontalOptions = LayoutOptions.FillAndExpand;
            // Back and Next both route through shared handlers that branch on the current badge.
            btnBack.Tapped += btnBack_Tapped;

            BtnNext = Helpers.Controls.CreateButton(AppResources.WizardStep2AButtonNext, Constants.NornetixColor.White, FontAttributes.Bold, 19, Constants.NornetixColor.Green, new Thickness(0, 10, 0, 0), 40);
            BtnNext.HorizontalOptions = LayoutOptions.FillAndExpand;
            BtnNext.Tapped += btnNext_Tapped;

            StackLayout layoutButtons = new StackLayout();
            layoutButtons.Orientation = StackOrientation.Horizontal;
            layoutButtons.HorizontalOptions = LayoutOptions.FillAndExpand;

            layoutButtons.Children.Add(btnBack);
            layoutButtons.Children.Add(BtnNext);

            wizardLayout.AddElement(labelTitle);
            wizardLayout.AddElement(labelSubTitle);
            wizardLayout.AddElement(layoutButtons);
        }
        private async void StepB()
        {
            // When the guard fails, the badge and content stay as they were, so the tap that led
            // here leaves the page unchanged.
            if (ViewModel == null || !ViewModel.CanLoadMore || ViewModel.IsBusy)
                return;

            // Past the guard ViewModel.IsBusy is false, so this clears the page's busy state.
            IsBusy = ViewModel.IsBusy;

            wizardLayout.SelectedBadge = Constants.WizardStepBadgeType.B;
            wizardLayout.HideBottom = true;

            // Awaited before the list is built so ItemsSource and the counts below reflect the
            // loaded systems.
            await ViewModel.ExecuteLoadCommand();
            BtnNext.Text = AppResources.WizardStep2BButtonImport;
            // Stays disabled until a row is selected, which sets _SystemToImport.
            BtnNext.IsEnabled = false;

            // HTML LABLES
            NornetixLabel labelTitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep2BTitle, Constants.NornetixColor.Black,
                FontAttributes.Bold, 19);

            listImportSettings = new ListView
            {
                ItemTemplate = new DataTemplate(typeof(ViewCells.WizardStep2Cell)),
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemsSource = ViewModel.ListSystemItem,
            };

            listImportSettings.ItemAppearing += listImportSettings_ItemAppearing;
            listImportSettings.ItemSelected += listImportSettings_ItemSelected;
            // An empty list is hidden, and the subtitle below gets a bold no-systems notice in its
            // place.
            listImportSettings.IsVisible = ViewModel.ListSystemItem.Count > 0 ? true : false;

            string labelSubTitleText = AppResources.WizardStep2BSubTitle + ((ViewModel.ListSystemItem.Count <= 0) ? $"\n\r\n\r\t<b>{AppResources.WizardStep2BNoSystems}</b>" : "");

            NornetixLabel labelSubTitle = Helpers.Controls.CreateHtmlLabel(labelSubTitleText, Constants.NornetixColor.TextGray, FontAttributes.None, 16);

            Forms9Patch.MaterialButton btnSkip = Helpers.Controls.CreateButton(AppResources.WizardStep2BSkip, Constants.NornetixColor.White, FontAttributes.Bold, 19, Constants.NornetixColor.ButtonGray, new Thickness(0, 10, 0, 0), 40);
            // Skip moves on without importing anything.
            btnSkip.Tapped += async (s, e) => await Navigation.PushAsync(new WizardStep3());

            wizardLayout.AddElement(labelTitle);
            wizardLayout.AddElement(labelSubTitle);
            wizardLayout.AddElement(listImportSettings);
            wizardLayout.AddElement(BtnNext);
            wizardLayout.AddElement(btnSkip);
        }
        private void StepC()
        {
            wizardLayout.SelectedBadge = Constants.WizardStepBadgeType.C;
            wizardLayout.HideBottom = true;
            // HTML LABLES
            NornetixLabel labelTitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep2CTitle, Constants.NornetixColor.Black,
                FontAttributes.Bold, 19);
            // _ImportSettingName is the title of the row selected in step B.
            NornetixLabel labelSubTitle = Helpers.Controls.CreateHtmlLabel(string.Format(AppResources.WizardStep2CSubTitle, _ImportSettingName), Constants.NornetixColor.TextGray,
                FontAttributes.None, 16);

            // Relabelled for moving on; with the badge at C, its handler pushes WizardStep3.
            BtnNext.Text = AppResources.ApplicationButtonNextStep;

            NornetixLabel labelSecondSubTitle = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep2CSecondSubTitle, Constants.NornetixColor.TextGray, FontAttributes.None, 16);

            Forms9Patch.MaterialButton btnBack = Helpers.Controls.CreateButton(AppResources.WizardStep2CButtonBack, Constants.NornetixColor.White,
                FontAttributes.Bold, 19,
                Constants.NornetixColor.ButtonGray, new Thickness(0, 10, 0, 0), 40);
            // At badge C, btnBack_Tapped calls StepB again, which reloads the list subject to
            // StepB's guard.
            btnBack.Tapped += btnBack_Tapped;

            wizardLayout.AddElement(labelTitle);
            wizardLayout.AddElement(labelSubTitle);
            wizardLayout.AddElement(BtnNext);

            wizardLayout.AddElement(labelSecondSubTitle);
            wizardLayout.AddElement(btnBack);
        }
        #endregion
    }
}
