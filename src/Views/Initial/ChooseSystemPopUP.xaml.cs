/*
 * Shows the location and official name of node 1 from the shared NornetixService data, and lets
 * the user rename or delete that system. A new location is written when the description field
 * loses focus and rolled back if saving fails. Deleting asks for confirmation, removes the
 * profile, closes every popup and opens ChooseSystemPage.
 */
using System;
using Acr.UserDialogs;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Resources;
using ZalleDex.Service;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalleDex.Views.Initial
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseSystemPopUP : Rg.Plugins.Popup.Pages.PopupPage
    {
        public ChooseSystemPopUP()
        {
            InitializeComponent();
            // The null-conditionals leave both texts null when Nodes is missing or holds no node
            // 1.
            var box = NornetixService.Instance.NornetixJSON.Nodes?.Find(w => w.node == 1);
            txtName.DescriptionText = box?.location;
            txtName.SubtitleText = box?.NodeImageInfo?.OfficialName;
            // Without this subscription edits would only change the field and never reach the
            // saved config.
            txtName.txtDescription.Unfocused += txtName_Unfocused;
        }

        private void OnDeleteTap(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // DisplayAlert yields true only for the Yes button, so No leaves the profile
                    // untouched.
                    var result = await DisplayAlert(AppResources.ApplicationAlert, AppResources.SystemConfigurationDeleteSystem,
                        AppResources.ApplicationYes, AppResources.ApplicationNo);

                    if (result)
                    {
                        await NornetixService.Instance.DeleteProfile(Network.BoxUniqueID);
                        CloseAllPopup();

                        await Navigation.PushAsync(new ChooseSystemPage());
                    }
                });
            }
        }

        /// <summary>
        /// The node entry and its config are changed together so the shown and saved locations stay
        /// equal.
        /// </summary>
        async void txtName_Unfocused(System.Object sender, FocusEventArgs e)
        {
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
            {
                var nodeInfo = NornetixService.Instance.NornetixJSON.Nodes?.Find(w => w.node == 1);
                var nodeconfig = NornetixService.Instance.NornetixJSON.NodeConfigs?.Find(w => w.node == 1);
                var oldValue = nodeInfo?.location;

                // If either entry is missing, nothing is saved, but the control's handler below
                // still runs.
                if (nodeInfo != null && nodeconfig != null)
                {
                    // Both copies are set before saving; if the old value is "Kitchen" and the
                    // save of "Garage" fails, both copies and the field return to "Kitchen".
                    nodeInfo.location = txtName.txtDescription.Text;
                    nodeconfig.Location = txtName.txtDescription.Text;
                    var result = await NornetixService.Instance.SaveNodeConfig(nodeconfig, ModelTypes.NodeConfig.Location);

                    if (!result)
                    {
                        nodeInfo.location = oldValue;
                        nodeconfig.Location = oldValue;
                        txtName.txtDescription.Text = oldValue;
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await App.ShowBoxConnectionAlert();
                        });
                    }
                }

                // The control's own unfocus handling runs after the save attempt, whatever its
                // result.
                txtName.txtDescription_Unfocused(sender, e);
            }
        }

        private async void CloseAllPopup()
        {
            await Navigation.PopAllPopupAsync();
        }
    }
}
