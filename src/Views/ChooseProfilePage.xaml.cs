/*
 * Lets the user choose an end-user or installer profile before moving on to ChooseSystemPage. Init
 * runs on the main thread to stop the running broadcaster task, style the page and attach the tap
 * handlers. The end-user option clears the stored PIN code, while a matching installer code sets
 * App.IsInstallerUser and creates or updates the shared NornetixService file. The back button asks
 * before closing the app through a platform service.
 */
using System;
using Xamarin.Forms;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Resources;
using ZalleDex.Extensions;
using Acr.UserDialogs;
using ZalleDex.Interfaces;

namespace ZalleDex.Views
{
    public partial class ChooseProfilePage : ContentPage
    {
        #region Constructor
        public ChooseProfilePage()
        {
            InitializeComponent();
            // Init uses the elements named in the XAML, so InitializeComponent must run before it.
            // Queuing Init here keeps all the UI changes and gesture wiring on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                Init();
            });
        }


        #endregion

        #region Methods
        /// <summary>
        /// Init Interface Elements
        /// </summary>
        void Init()
        {
            // Stop Broadcaster
            if (App.RunningTask.IsTaskRunning)
                App.RunningTask.Stop();

            // Background Color
            this.BackgroundColor = NornetixColor.Green;
            this.MainGrid.BackgroundColor = NornetixColor.Green;

            this.chooseProfilePageTitleLabel.FontSize = 22;
            this.chooseProfilePageTitleLabel.AdjustFontSize();

            this.chooseProfileLabel.FontSize = 19;
            this.chooseProfileLabel.AdjustFontSize();

            this.lblChooseProfileEndUser.FontSize = 19;
            this.lblChooseProfileEndUser.AdjustFontSize();

            this.lblChooseProfileInstaller.FontSize = 19;
            this.lblChooseProfileInstaller.AdjustFontSize();

            this.installerCodeLabel.FontSize = 16;
            this.installerCodeLabel.AdjustFontSize();

            this.installerCodeEntry.FontSize = 16;
            this.installerCodeEntry.AdjustFontSize();

            // Hide NavigationBar
            NavigationPage.SetHasNavigationBar(this, false);

            var installerTapRecognizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };

            // Tapping the installer option only swaps which controls are visible. No profile is
            // chosen until a matching code is typed into installerCodeEntry.
            installerTapRecognizer.Tapped += ((s, e) =>
            {
                // Show Code Field
                chooseProfileLabel.IsVisible = false;
                installerCodeContainer.IsVisible = true;
            });

            btInstallerUser.GestureRecognizers.Add(installerTapRecognizer);


            var userTapRecognizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };

            // The loading dialog is disposed when the using block ends, after navigation is
            // awaited, so it stays visible through the file save and the page change.
            userTapRecognizer.Tapped += (async(s, e) =>
            {
                // Show Loading
                using (UserDialogs.Instance.Loading(@AppResources.ApplicationLoading))
                {
                    App.IsInstallerUser = false;

                    if (NornetixService.Instance.NornetixJSONExists)
                    {
                        // The PIN code is set to zero and the file is saved only when a file
                        // already exists. With no file, the end-user choice writes nothing.
                        NornetixService.Instance.NornetixJSONList.PINCode = 0;
                        await NornetixService.Instance.SaveFile();
                    }

                    // Routing to ChooseSystemPage
                    await Navigation.ToPageWithoutNavigationBar<ChooseSystemPage>();
                }
            });

            btEndUser.GestureRecognizers.Add(userTapRecognizer);
        }


        /// <summary>
        /// Text Entry Changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void InstallerCodeEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This handler runs on every text change. Nothing happens until the whole text equals
            // one of the two configured PINs, so a partly typed code matches neither and is
            // ignored.
            if (installerCodeEntry.Text.Equals(Confs.InstallerUserPINCode.ToString()) || installerCodeEntry.Text.Equals(Confs.InstallerUserPINCode2.ToString()))
            {
                // Show Loading
                using (UserDialogs.Instance.Loading(@AppResources.ApplicationLoading))
                {
                    App.IsInstallerUser = true;

                    try
                    {
                        // A new file is created when none exists. Otherwise the first installer
                        // PIN is assigned only when PINCode reads zero, and this branch does not
                        // call SaveFile.
                        if (!NornetixService.Instance.NornetixJSONExists)
                            await NornetixService.Instance.CreateFile();
                        // Save pin if don't exists in Param File
                        else if (NornetixService.Instance.PINCode == 0)
                            NornetixService.Instance.NornetixJSONList.PINCode = Confs.InstallerUserPINCode;

                        // Routing to ChooseSystemPage
                        await Navigation.ToPageWithoutNavigationBar<ChooseSystemPage>();
                    }
                    catch (Exception)
                    {
                        // If file creation or navigation throws, the page goes back to the profile
                        // choice and the installer flag is dropped, so the user must choose again.
                        chooseProfileLabel.IsVisible = true;
                        installerCodeContainer.IsVisible = false;
                        App.IsInstallerUser = false;
                    }
                }
            }
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Sobreescribimos el método BackButtonHandler para que al pulsar el botón "Atrás" de nuestro Terminal, salga un cuadro de diálogo, que nos pregunte si queremos salir de la aplicación, si la respuesta es afirmativa, cerraremos la App, si no nos mantendremos en ella.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // The dialog result is awaited inside a queued callback because this override has to
            // return its value at once.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert(@AppResources.ApplicationAlert, @AppResources.ApplicationExit, @AppResources.ApplicationYes, @AppResources.ApplicationNo))
                {
                    // When no IMethodsPlatforms implementation is found, the null check skips
                    // CloseApp and the app stays open.
                    var CloseService = DependencyService.Get<IMethodsPlatforms>();
                    if (CloseService != null)
                        CloseService.CloseApp();
                }
            });

            // Returning true suppresses the default back behaviour, so the page stays unless the
            // user confirms the exit.
            return true;
        }
        #endregion
    }
}
