/*
 * Loads the box title, description and coloured system status for the system configuration page.
 * ExecuteLoadCommand runs on a background task under the IsBusy guard. The title comes from node
 * 1's location, the description from NornetixJSON.BoxDescription, and the status message from the
 * service's notifications, with errors taking precedence over warnings.
 */
using System;
using System.Linq;
using ZalleDex.Resources;

using System.Threading.Tasks;
using ZalleDex.ViewModels;
using ZalleDex.Models;

using Xamarin.Forms;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Controls;
using Zeroconf;

namespace ZalleDex.ViewModels
{
    public class SystemConfigurationViewModel : BaseViewModel
    {
        #region Proprieties

        string _BoxTitle, _BoxDescription, _SystemStatus;

        public string BoxTitle
        {
            get { return _BoxTitle; }
            set { _BoxTitle = value; OnPropertyChanged("BoxTitle"); }
        }

        public string BoxDescription
        {
            get { return _BoxDescription; }
            set { _BoxDescription = value; OnPropertyChanged("BoxDescription"); }
        }

        public string SystemStatus
        {
            get { return _SystemStatus; }
            set { _SystemStatus = value; OnPropertyChanged("SystemStatus"); }
        }

        #endregion

        #region FileRead Command

        Command _loadCommand;

        /// <summary>
        /// Created on first access; its CanExecute returns true only while IsBusy is false at the
        /// moment it is queried.
        /// </summary>
        public Command LoadCommand => _loadCommand ?? (_loadCommand = new Command(async () => await ExecuteLoadCommand(), () => { return !IsBusy; }));

        public async Task ExecuteLoadCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    // First() throws when there is no node 1; the catch below discards that,
                    // leaving all three properties unchanged for this load.
                    BoxTitle = NornetixService.Instance.NornetixJSON.Nodes?.Where(w => w.node == 1).First().location;
                    BoxDescription = NornetixService.Instance.NornetixJSON.BoxDescription;

                    var notifications = NornetixService.Instance.GetNotifications();

                    // The precedence matches the status page: errors give "#ff0000", warnings
                    // "#f39200" and otherwise "#3FAE2A", each passed as argument {0} of the
                    // resource string.
                    if (notifications.Any(a => a.NotificationsType.ToType().Equals(AppResources.NotificationTypeError)))
                    {
                        SystemStatus = String.Format(AppResources.SystemConfigurationStatusHasErrors, "#ff0000");
                    }
                    else if (notifications.Any(a => a.NotificationsType.ToType().Equals(AppResources.NotificationTypeWarning)))
                    {
                        SystemStatus = String.Format(AppResources.SystemConfigurationStatusHasWarnings, "#f39200");
                    }
                    else
                    {
                        SystemStatus = String.Format(AppResources.SystemConfigurationStatusGreat, "#3FAE2A");
                    }

                }
                catch (Exception) { }
            });
            // Reached even after an exception, since it is caught inside the task.
            IsBusy = false;
        }
        #endregion
    }
}
