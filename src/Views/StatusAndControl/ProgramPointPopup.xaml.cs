/*
 * A popup page for editing one point of a zone's box program: a percentage from 0 to 100 and a
 * time of day. The constructor creates the view model, loads it from the given key and point, then
 * binds the entry and the time picker to it. The entry handlers and the plus/minus buttons keep
 * the value between 0 and 100. Save and Delete send the zone, the view model's program and its
 * point number to the box service. A non-null result replaces the shared program table; either way
 * every popup is closed, with an alert afterwards on failure.
 */
using ZalleDex.Service.BusinessObjects;
using ZalleDex.ViewModels.StatusAndControl;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static ZalleDex.Helpers.Constants;
using ZalleDex.Resources;
using Acr.UserDialogs;

namespace ZalleDex.Views.StatusAndControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramPointPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Zone number passed as the first argument to both service calls.
        /// </summary>
        int _zone;
        protected KeyValuePair<string, ProgramPoint> _programpoint;

        ProgramPointPopupViewModel ViewModel
        {
            get { return BindingContext as ProgramPointPopupViewModel;}
        }

        public ProgramPointPopup(int zone, KeyValuePair<string, ProgramPoint> programpoint)
        {
            InitializeComponent();

            BindingContext = new ProgramPointPopupViewModel();

            txtValue.FontSize = 16;
            txtValue.AdjustFontSize();
            txtValue.TextColor = NornetixColor.Black;

            pointTimePicker.Format = "H:mm";

            pointTimePicker.TextColor = NornetixColor.Black;

            btnAdd.BackgroundColor = NornetixColor.Green;
            btnAdd.FontSize = 19;
            btnAdd.AdjustFontSize();
            btnAdd.TextColor = NornetixColor.Black;
            btnRemove.BackgroundColor = NornetixColor.Green;
            btnRemove.FontSize = 19;
            btnRemove.AdjustFontSize();
            btnRemove.TextColor = NornetixColor.Black;
            btnDelete.BackgroundColor = NornetixColor.Red;
            btnDelete.FontSize = 19;
            btnDelete.AdjustFontSize();
            btnDelete.TextColor = NornetixColor.Black;
            btnSave.BackgroundColor = NornetixColor.Green;
            btnSave.FontSize = 19;
            btnSave.AdjustFontSize();
            btnSave.TextColor = NornetixColor.Black;

            _zone= zone;
            _programpoint = programpoint;

            // Loading runs before the bindings are attached, so the entry and picker are bound to
            // a view model that already holds this point.
            ViewModel.ExecuteLoadCommand(programpoint.Key, programpoint.Value);
            
            this.txtValue.SetBinding(Entry.TextProperty, new Binding("SettingTextBoxText", source: ViewModel));
            this.pointTimePicker.SetBinding(TimePicker.TimeProperty, new Binding("SettingTime", source: ViewModel));
        }

        void txtValue_Unfocused(object sender, FocusEventArgs e)
        {
            int valueBuffer = 0;
            // A failed parse leaves 0, so "abc" becomes 0 and "150" is clamped to 100.
            int.TryParse(txtValue.Text, out valueBuffer);
            valueBuffer = valueBuffer < 0 ? 0 : valueBuffer > 100 ? 100 : valueBuffer;
            txtValue.Text = valueBuffer.ToString();
        }

        void txtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            int valueBuffer = -1;
            bool parsed = int.TryParse(txtValue.Text, out valueBuffer);
            // Save stays disabled for empty, non-numeric or out-of-range text such as "101";
            // btnSave_Clicked relies on this when it calls int.Parse.
            btnSave.IsEnabled = parsed && valueBuffer >= 0 && valueBuffer <= 100;
        }

        void btnAdd_Clicked(object sender, EventArgs e)
        {
            int valueBuffer = 0;
            int.TryParse(txtValue.Text, out valueBuffer);
            // Off-step values round up to the next multiple of 5 (37 becomes 40), and values on a
            // step move one step further (40 becomes 45); the clamp then caps 98 or 100 at 100.
            if (valueBuffer % 5 != 0)
            {
                valueBuffer = valueBuffer + (5 - (valueBuffer % 5));
            }
            else
            {
                valueBuffer = valueBuffer + 5;
            }

            valueBuffer = valueBuffer < 0 ? 0 : valueBuffer > 100 ? 100 : valueBuffer;
            txtValue.Text = valueBuffer.ToString();
        }

        void btnRemove_Clicked(object sender, EventArgs e)
        {
            int valueBuffer = 0;
            int.TryParse(txtValue.Text, out valueBuffer);
            // Off-step values drop to the multiple of 5 below (37 becomes 35), and values on a
            // step go down one step (35 becomes 30); 0 would give -5, which is clamped back to 0.
            if (valueBuffer % 5 != 0)
            {
                valueBuffer = valueBuffer - (valueBuffer % 5);
            }
            else
            {
                valueBuffer = valueBuffer - 5;
            }

            valueBuffer = valueBuffer < 0 ? 0 : valueBuffer > 100 ? 100 : valueBuffer;
            txtValue.Text = valueBuffer.ToString();
        }

        async void btnSave_Clicked(object sender, EventArgs e)
        {
            // The loading dialog stays up while the service call is awaited and is disposed when
            // the block exits, including through the early return.
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
            {
                TimeSpan timeval = this.pointTimePicker.Time;
                int percentageval = int.Parse(txtValue.Text.Trim());
                var programs = await NornetixService.Instance.BoxService.EditBoxProgram(_zone, ViewModel.ZoneProgram, ViewModel.PointNumber, timeval, percentageval);
                if (programs != null)
                {
                    // The returned table replaces the shared copy so other screens reading it see
                    // the change.
                    NornetixService.Instance.NornetixJSON.BoxProgramTable = programs;
                    CloseAllPopup();
                    return;
                }
                else
                {
                    CloseAllPopup();
                    // The alert is queued on the main thread after the popups start closing.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await App.ShowActionNotPerformedAlert();
                    });

                }
            }
        }

        async void btnDelete_Clicked(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading))
            {
                var programs = await NornetixService.Instance.BoxService.DeleteBoxProgram(_zone, ViewModel.ZoneProgram, ViewModel.PointNumber);
                if (programs != null)
                {
                    NornetixService.Instance.NornetixJSON.BoxProgramTable = programs;
                    CloseAllPopup();
                    return;
                }
                else
                {
                    CloseAllPopup();
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await App.ShowActionNotPerformedAlert();
                    });

                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            CloseAllPopup();
            // Returning true stops the default back handling, so only the popup stack is closed.
            return true;
        }

        /// <summary>
        /// Pops every popup on the stack, not only this one; callers do not wait for it because it
        /// is async void.
        /// </summary>
        private async void CloseAllPopup()
        {
            await Navigation.PopAllPopupAsync();
        }
    }
}
