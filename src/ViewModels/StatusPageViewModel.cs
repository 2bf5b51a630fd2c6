/*
 * Loads the summary for the status page. This covers node 1's location and official name, the
 * overall, CO2 and humidity air-quality states, the last update time and a coloured system-status
 * message. ExecuteLoadCommand does all reads on a background task under the IsBusy guard. Each
 * property setter raises change notification so bound views refresh. The status message prefers
 * errors over warnings over the all-good text.
 */
using System;
using System.Linq;
using System.Windows.Input;

using System.Threading.Tasks;
using ZalleDex.ViewModels;
using ZalleDex.Models;

using Xamarin.Forms;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Controls;

using ZalleDex.Resources;
using ZalleDex.Service.BusinessObjects;

namespace ZalleDex.ViewModels
{
    public class StatusPageViewModel : BaseViewModel
    {
        #region Proprieties
        /// <summary>
        /// The setters below raise PropertyChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        ZoneQualityStatus _AirQualityStatus, _CO2AirQualityStatus, _RHAirQualityStatus;
        string _LastInfoUpdate, _BoxTitle, _BoxDescription, _SystemStatus;

        public ZoneQualityStatus AirQualityStatus
        {
            get { return _AirQualityStatus; }
            set{ _AirQualityStatus = value; OnPropertyChanged("AirQualityStatus"); }
        }
        public ZoneQualityStatus CO2AirQualityStatus
        {
            get { return _CO2AirQualityStatus; }
            set { _CO2AirQualityStatus = value; OnPropertyChanged("CO2AirQualityStatus"); }
        }
        public ZoneQualityStatus RHAirQualityStatus
        {
            get { return _RHAirQualityStatus; }
            set { _RHAirQualityStatus = value; OnPropertyChanged("RHAirQualityStatus"); }
        }

        public string LastInfoUpdate
        {
            get { return _LastInfoUpdate; }
            set { _LastInfoUpdate = value; OnPropertyChanged("LastInfoUpdate"); }
        }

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

        ICommand _loadCommand;

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ICommand LoadCommand => _loadCommand ?? (_loadCommand = new Command(async () => await ExecuteLoadCommand()));

        public async Task ExecuteLoadCommand()
        {
            // A tap during a running load is ignored.
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    // Both box strings come from node 1: the title from its location, the
                    // description from its official name.
                    BoxTitle = NornetixService.Instance.NornetixJSON.Nodes?.Where(w => w.node == 1).FirstOrDefault().location;
                    BoxDescription = NornetixService.Instance.NornetixJSON.Nodes?.Where(w => w.node == 1).FirstOrDefault().NodeImageInfo?.OfficialName;
                    AirQualityStatus = NornetixService.Instance.GetAirQuality(null);
                    CO2AirQualityStatus = NornetixService.Instance.GetCO2AirQuality(null);
                    RHAirQualityStatus = NornetixService.Instance.GetRHAirQuality(null);
                    LastInfoUpdate = NornetixService.Instance.GetLastInfoUpdate();

                    // All steps sit in one try, so an exception at any step leaves the remaining
                    // properties at their previous values.
                    var notifications = NornetixService.Instance.GetNotifications();

                    // An error notification takes precedence: with one warning and one error, the
                    // error text is formatted with "#ff0000". The warning text with "#f39200"
                    // appears only when there are no errors; otherwise the good text gets
                    // "#3FAE2A". The colour fills format argument {0}.
                    if (notifications.Any(a => a.NotificationsType.ToType().Equals(AppResources.NotificationTypeError)))
                    {
                        SystemStatus = String.Format(AppResources.StatusPageSystemStatusHasErrors, "#ff0000");
                    }
                    else if (notifications.Any(a => a.NotificationsType.ToType().Equals(AppResources.NotificationTypeWarning)))
                    {
                        SystemStatus = String.Format(AppResources.StatusPageSystemStatusHasWarnings, "#f39200");
                    }
                    else
                    {
                        SystemStatus = String.Format(AppResources.StatusPageSystemStatusGreat, "#3FAE2A");
                    }
                }
                catch { }
            });
            // Reached whether or not the task body threw, since its exceptions are caught inside
            // the task.
            IsBusy = false;
        }

        #endregion
    }
}
