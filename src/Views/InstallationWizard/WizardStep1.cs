/*
 * Runs the first installation wizard screen as three sub-steps, A, B and C, inside one
 * LayoutWizard, whose SelectedBadge records the current sub-step. The constructor builds the
 * layout, wires the title bar, adds a bottom label that jumps to WizardStep2 while on A, and then
 * shows A. One btnNext handler branches on SelectedBadge. From A it turns install mode on,
 * refreshes nodes and shows B. From B it turns install mode off, refreshes the file and shows C.
 * From C it pushes WizardStep2, and C's back button returns to B with install mode on again.
 * btnNext is created only in StepA and reused by StepB and StepC, so StepA must run first.
 */
using Acr.UserDialogs;
using Forms9Patch;
using MR.Gestures;
using System;
using System.Collections.ObjectModel;
using ZalleDex.Controls;
using ZalleDex.Controls.LayoutWizard;
using ZalleDex.Controls.WizardContentPage;
using ZalleDex.Extensions;
using ZalleDex.Helpers;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Resources;
using ZalleDex.ViewCells;
using ZalleDex.ViewModels.InstallationWizard;
using Xamarin.Forms;

namespace ZalleDex.Views.InstallationWizard
{
    public class WizardStep1 : WizardContentPage
    {
        #region ViewModel

        /// <summary>
        /// Returns null when BindingContext is not a WizardStepViewModel; StepB checks for that
        /// null before it uses the view model.
        /// </summary>
        private WizardStepViewModel ViewModel
        {
            get { return BindingContext as WizardStepViewModel; }
        }

        #endregion

        #region Controls

        #region Global

        /// <summary>
        /// Created once in StepA and re-added by every later sub-step, so its single Tapped handler
        /// has to work out the current sub-step from SelectedBadge.
        /// </summary>
        MaterialButton btnNext;
        /// <summary>
        /// Holds the sub-step state (SelectedBadge), the bottom area and the element list that each
        /// step method adds to.
        /// </summary>
        LayoutWizard wizardLayout;

        #endregion

        #region StepB

        /// <summary>
        /// Rebuilt on every StepB call, including each refresh tap.
        /// </summary>
        MR.Gestures.ListView listViewPairComponents;
        NornetixLabel lblNoComponents;

        #endregion

        #endregion

        #region Constructor

        public WizardStep1()
        {
            // Initialize Binding Context
            BindingContext = new WizardStepViewModel();

            //Layout
            Content = wizardLayout = new LayoutWizard(WizardStepType.PairComponents, 3, this);
            // The left title bar button leaves the wizard through btnWizardQuit.
            wizardLayout.Nav.TitleBar.BtnLeft.Click += btnTitleBarLeft_Click;
            // The right title bar button opens the help page without a navigation bar.
            wizardLayout.Nav.TitleBar.BtnRight.Click += async (s, e) => await Navigation.ToPageWithoutNavigationBar<HelpPage>();

            // RELATED PROCEDURE
            var LabelRight = new Forms9Patch.Label
            {
                Text = AppResources.WizardStep1ArrowRight,
                TextColor = NornetixColor.TextGray,
                FontAttributes = FontAttributes.None,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0, 0, 10, 10),
                VerticalTextAlignment = TextAlignment.End,
                Fit = LabelFit.Width,
                Lines = 2,
            };
            LabelRight.FontSize = 12;
            LabelRight.AdjustFontSize();

            var TapLabelRight = new TapGestureRecognizer();
            TapLabelRight.Tapped += (s, e) =>
            {
                // Acts only on sub-step A; StepB and StepC set HideBottom, and taps on B or C do
                // nothing here.
                if (wizardLayout.SelectedBadge == WizardStepBadgeType.A)
                {
                    // The push is not awaited, so the handler returns before navigation completes.
                    Navigation.PushAsync(new WizardStep2());
                }
            };

            LabelRight.GestureRecognizers.Add(TapLabelRight);

            // Add it to light content
            wizardLayout.BottomStack.Children.Add(LabelRight);

            //Refresh UI
            StepA();
        }
        #endregion

        #region Event Handlers        

        void btnTitleBarLeft_Click(object sender, EventArgs e)
        {
            btnWizardQuit(this);
        }

        #region Global

        /// <summary>
        /// Dispatches on the current badge, so the same button advances A to B, B to C, and C to
        /// WizardStep2.
        /// </summary>
        async void btnNext_Tapped(object sender, EventArgs e)
        {
            if (wizardLayout.SelectedBadge == WizardStepBadgeType.A)
            {
                using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                {
                    // The install mode result is kept but checked only after RefreshNodes, so
                    // nodes are refreshed even when enabling fails.
                    var result = await NornetixService.Instance.SetInstallMode(true);

                    await NornetixService.Instance.RefreshNodes();

                    if (!result)
                    {
                        // The failure alert is queued on the main thread and does not block, so
                        // StepB still runs right after.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // First Wizard Step Installerror alert
                            await App.SetInstallerFailedAlert();
                        });
                    }
                }

                // Called after the loading dialog is disposed; StepB opens its own loading dialog
                // for the item load.
                StepB();
            }
            else if (wizardLayout.SelectedBadge == WizardStepBadgeType.B)
            {
                using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                {
                    // Install mode is switched off before the file refresh, the reverse of the
                    // A-to-B order.
                    await NornetixService.Instance.SetInstallMode(false);
                    await NornetixService.Instance.RefreshFile();
                }

                StepC();
            }
            else if (wizardLayout.SelectedBadge == WizardStepBadgeType.C)
            {
                // The last sub-step hands over to the next wizard page.
                await Navigation.PushAsync(new WizardStep2());
            }
        }

        #endregion

        #region StepC

        /// <summary>
        /// Leaves C for B and restores install mode and the node list that the B-to-C transition
        /// switched off.
        /// </summary>
        async void btnBack_Tapped(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
            {
                // The badge is set before the awaits; StepB sets it to B again once it passes its
                // guard.
                wizardLayout.SelectedBadge = WizardStepBadgeType.B;
                await NornetixService.Instance.SetInstallMode(true);
                await NornetixService.Instance.RefreshNodes();
            } 

            StepB();
        }

        #endregion

        #region StepB

        /// <summary>
        /// Sizes the list to its content: height is item count times 70, so 4 paired components
        /// give 280. Each appearing item recomputes the same value. ItemsSource is assumed to be an
        /// ObservableCollection of PairComponents.
        /// </summary>
        private void listViewPairComponents_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var lst = sender as MR.Gestures.ListView;

            if (lst?.ItemsSource != null)
            {
                lst.HeightRequest = ((ObservableCollection<Models.PairComponents>)lst.ItemsSource).Count * 70;
            }
        }

        #endregion

        #endregion

        #region Frontend Methods

        private void StepA()
        {
            wizardLayout.SelectedBadge = WizardStepBadgeType.A;

            //create Labels
            var lblAInstallation = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep1ATitle, NornetixColor.Black,
                FontAttributes.Bold, 19);
            var lblAInstallationOpties = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep1ASubTitle,
                NornetixColor.TextGray, FontAttributes.None, 16);

            //create Buttons
            btnNext = Helpers.Controls.CreateButton(AppResources.ApplicationButtonNext, NornetixColor.White,
                FontAttributes.Bold, 19, NornetixColor.Green, new Thickness(0, 10, 0, 0), 40);

            //create Bindings
            btnNext.Tapped += btnNext_Tapped;

            wizardLayout.AddElement(lblAInstallation);
            wizardLayout.AddElement(lblAInstallationOpties);
            wizardLayout.AddElement(btnNext);
        }

        /// <summary>
        /// Async void, so callers continue at its first await. It returns without changes when
        /// there is no view model, CanLoadMore is false, or the view model reports busy.
        /// </summary>
        public async void StepB()
        {
            if (ViewModel == null || !ViewModel.CanLoadMore || ViewModel.IsBusy) 
            {
                return;
            }

            // Copies the view model's busy flag to the page's own IsBusy.
            base.IsBusy = ViewModel.IsBusy;
            wizardLayout.SelectedBadge = WizardStepBadgeType.B;
            wizardLayout.HideBottom = true;
            // Resets the text, because StepC changes it to the next-step caption and the back
            // button comes back here.
            btnNext.Text = AppResources.ApplicationButtonNext;
            btnNext.VerticalOptions = LayoutOptions.End;

            //create Stacklayout
            var lblStackB = new Xamarin.Forms.StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 0
            };

            //create Images
            var imgRefresh = new Xamarin.Forms.Image
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Source = Xamarin.Forms.ImageSource.FromFile("refresh.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center

            };

            //create Tapgesturerecognizer
            var tGrefreshPairableComponenten = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };

            //create Binding
            tGrefreshPairableComponenten.Tapped += async (s, e) =>
            {
                // StepB returns to this block at its first await, so this loading dialog closes
                // before the rebuilt list has loaded.
                using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
                {
                    await NornetixService.Instance.RefreshNodes();

                    // Rebuilds the whole B view after the node refresh, creating a new list and
                    // labels.
                    StepB();
                }
            };

            imgRefresh.GestureRecognizers.Add(tGrefreshPairableComponenten);

            var lblAZoekenspan = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep1BTitle, NornetixColor.Black,
                FontAttributes.Bold, 19);
            lblAZoekenspan.VerticalOptions = LayoutOptions.Center;

            var lblAZoekenspan2 = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep1BSubTitle,
                NornetixColor.TextGray, FontAttributes.None, 16);

            //Add children
            lblStackB.Children.Add(lblAZoekenspan);
            lblStackB.Children.Add(imgRefresh);

            // Shown in place of the list when the load returns null or no items.
            lblNoComponents = Helpers.Controls.CreateHtmlLabel("<br>&emsp;" + AppResources.NoComponentsPairedAlertMessage, NornetixColor.TextGray,
                    FontAttributes.None, 16);

            //Listview
            listViewPairComponents = new MR.Gestures.ListView()
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    // Each cell gets a reference to this page.
                    return new WizardStepCell(this);
                }),
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = ViewModel.IsBusy,
                SeparatorColor = NornetixColor.LightGray
            };

            listViewPairComponents.ItemAppearing += listViewPairComponents_ItemAppearing;

            // Clearing the selection removes the highlight so the same row can be tapped again.
            // The resulting null selection event just sets null again.
            listViewPairComponents.ItemSelected += (o, e) =>
            {
                //deselect listviewitem
                listViewPairComponents.SelectedItem = null;
            };

            // Add ui elements

            wizardLayout.AddElement(lblStackB);
            wizardLayout.AddElement(lblAZoekenspan2);

            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
            {
                // Runs inside the loading dialog so the spinner covers the item fetch.
                var list = await ViewModel.ExecuteLoadItems();

                listViewPairComponents.ItemsSource = list;
                // The list was created with IsVisible bound to the earlier busy state; it is
                // updated here from IsNotBusy after loading.
                listViewPairComponents.IsVisible = ViewModel.IsNotBusy;

                // A null list and an empty list are treated alike: the no-components label is
                // added instead of the list.
                if (list == null || list.Count == 0)
                {
                    wizardLayout.AddElement(lblNoComponents);
                }
                else
                {
                    wizardLayout.AddElement(listViewPairComponents);
                }
            }

            // Added last so the button sits below either the list or the empty label.
            wizardLayout.AddElement(btnNext);
        }

        /// <summary>
        /// Shows the finished state, where btnNext leads to WizardStep2 and a separate button
        /// returns to B.
        /// </summary>
        private void StepC()
        {
            wizardLayout.SelectedBadge = WizardStepBadgeType.C;
            wizardLayout.HideBottom = true;

            // Changes the shared button's caption; StepB restores it when the back button is used.
            btnNext.Text = AppResources.ApplicationButtonNextStep;

            //create laben
            var lblCInstallatieKlaar = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep1CTitle,
                NornetixColor.Black, FontAttributes.Bold, 19);
            var lblCAlleInstellingen = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep1CSubTitle,
                NornetixColor.TextGray, FontAttributes.None, 16);

            //Create button
            var btnCTerugNaarInstalleren = Helpers.Controls.CreateButton(
                AppResources.WizardStep1CButtonBack, NornetixColor.White, FontAttributes.Bold, 19, NornetixColor.ButtonGray,
                new Thickness(0, 10, 0, 0), 40);


            //Create binding
            btnCTerugNaarInstalleren.Tapped += btnBack_Tapped;

            var lblTerugNaarInstalleren = Helpers.Controls.CreateHtmlLabel(AppResources.WizardStep1CLabelButtonBack,
                NornetixColor.TextGray, FontAttributes.None, 16);

            // Add ui controls and method
            wizardLayout.AddElement(lblCInstallatieKlaar);
            wizardLayout.AddElement(lblCAlleInstellingen);
            // btnNext comes before the back explanation and back button, so moving forward is the
            // first action shown.
            wizardLayout.AddElement(btnNext);
            wizardLayout.AddElement(lblTerugNaarInstalleren);
            wizardLayout.AddElement(btnCTerugNaarInstalleren);
        }

        #endregion
    }
}
