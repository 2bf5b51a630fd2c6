/*
 * Popup where the user types a box IP address by hand. OnNext normalises the address and checks
 * that the box is reachable. On success it stores the address and unique ID in Network, creates a
 * file, and opens SystemConfigurationPage; each failure shows an alert instead. A loading
 * indicator covers the whole sequence.
 */
using ZalleDex.Service.BusinessObjects;
using System;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using ZalleDex.Behaviors;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Renderers;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZalleDex.Resources;

namespace ZalleDex.Views.Initial
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseSystemManualPopup : PopupPage
    {
        public ChooseSystemManualPopup()
        {
            InitializeComponent();

            this.btnNext.BackgroundColor = NornetixColor.Green;
            this.btnNext.FontSize = 19;
            this.btnNext.AdjustFontSize();
            this.btnNext.TextColor = NornetixColor.Black;

            if (Device.RuntimePlatform == "iOS")
                this.btnNext.IsVisible = false;
        }

        async void OnNext(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading, null, null, true, null))
            {
                if (App.IsConnected)
                {
                    try
                    {
                        string manualIpAddress = Regex.Replace(txtIP.Text.Trim(), "0*([0-9]+)", "${1}");
                        // The box port is appended only when the address equals this one string;
                        // any other address is checked exactly as typed.
                        bool isBoxConnected = await NornetixService.Instance.IsBoxConnected($"{manualIpAddress}{(manualIpAddress.Equals("203.0.113.10") ? Network.BoxNetworkPort : "")}", "", false);

                        if (isBoxConnected)
                        {
                            // The same composed address is stored before the unique ID is fetched
                            // and the file is created, both of which follow in this order.
                            Network.BoxNetworkIPAddress = $"{manualIpAddress}{(manualIpAddress.Equals("203.0.113.10") ? Network.BoxNetworkPort : "")}";
                            Network.BoxUniqueID = await NornetixService.GetBoxUniqueID(true);

                            bool createFileResult = await NornetixService.Instance.CreateFile();

                            if (createFileResult)
                            {
                                // CloseAllPopup is async void, so navigation starts without
                                // waiting for the popups to finish closing.
                                CloseAllPopup();
                                await Navigation.PushAsync(new SystemConfigurationPage());
                            }
                            else
                            {
                                CloseAllPopup();
                                Device.BeginInvokeOnMainThread(async () => { await App.ShowFileSaveErrorAlert(); });
                            }
                        }
                        else
                        {
                            // Unlike the exception path, an unreachable box leaves the popup open
                            // so the address can be edited and retried.
                            Device.BeginInvokeOnMainThread(async () => { await App.ShowBoxConnectionAlert(); });
                        }
                    }
                    catch (Exception)
                    {
                        CloseAllPopup();
                        Device.BeginInvokeOnMainThread(async () => { await App.ShowBoxConnectionAlert(); });
                    }
                }
                else
                {
                    CloseAllPopup();
                    Device.BeginInvokeOnMainThread(async () => { await App.ShowNetworkConnectionAlert(); });
                }
            }
        }

        /// <summary>
        /// Closes every popup, and returning true marks the back press as handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            CloseAllPopup();
            return true;
        }

        /// <summary>
        /// Being async void, callers cannot await it or observe its errors.
        /// </summary>
        private async void CloseAllPopup()
        {
            await Navigation.PopAllPopupAsync();
        }
    }
}
