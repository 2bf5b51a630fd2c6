/*
 * Loads the notification list and builds an HTML summary line that counts errors, warnings and
 * informational notices. ExecuteLoadItems fetches the notifications on a background task and
 * counts each kind by comparing the converted NotificationsType with the matching resource string.
 * From those counts it assembles DescriptionText out of colored, pluralised parts. It then
 * optionally narrows the list to errors and publishes it through listNotifications, or shows the
 * connection alert on the main thread when the service returned null. Each count and text property
 * raises its own change notification on every set.
 */
using ZalleDex.Controls.NornetixNotification;
using ZalleDex.Helpers;
using ZalleDex.Resources;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZalleDex.Models;
using Xamarin.Forms;

namespace ZalleDex.ViewModels.Notifications
{
    public class NotificationsViewModel : BaseViewModel
    {

		#region Attributes
        ObservableCollection<NornetixNotification> _listNotifications { get; set; }

		public ObservableCollection<NornetixNotification> listNotifications 
        {
			get { return _listNotifications; }
			set 
			{
                if (_listNotifications != value)
                {
                    _listNotifications = value;
                    OnPropertyChanged("listNotifications");
                }
			}
		}
        private int _notificationCritical = 0;
        /// <summary>
        /// Change notifications are raised under the property names, so bindings to
        /// numberOfErrors and the other counts are refreshed.
        /// </summary>
        public int numberOfErrors {
            get { return _notificationCritical; }
            set 
            { 
                _notificationCritical = value;
                OnPropertyChanged("numberOfErrors");
            }
        }
		private int _notificationWarning = 0;
		public int numberOfWarnings
		{
            get { return _notificationWarning; }
			set
			{
				_notificationWarning = value;
				OnPropertyChanged("numberOfWarnings");
			}
		}
        private int _notificationInfo = 0;
		public int numberOfInfos
		{
            get { return _notificationInfo; }
			set
			{
				_notificationInfo = value;
				OnPropertyChanged("numberOfInfos");
			}
		}
        private string _DescriptionText;
		public string DescriptionText
		{
			get { return _DescriptionText; }
			set
			{
				_DescriptionText = value;
				OnPropertyChanged("DescriptionText");
			}
		}
      
		#endregion
		public NotificationsViewModel()
		{
            listNotifications = new ObservableCollection<NornetixNotification>();
		}

      /// <summary>
      /// With showCritical true, only error notifications are published, but the counts and the
      /// summary still cover every kind. While a load is already running, the current list is
      /// returned unchanged.
      /// </summary>
      public async Task<ObservableCollection<NornetixNotification>> ExecuteLoadItems(Boolean showCritical = false)
      {
          if (IsBusy)
              return listNotifications;

          IsBusy = true;

          await Task.Run(() =>
          {
              try
              {
                  var notifications = NornetixService.Instance.GetNotifications();
                  // A null result from the service gives counts of zero through the
                  // null-conditional and ?? 0, so the summary then takes the no-notifications
                  // branch.
                  numberOfErrors =
                      notifications?.Where(
                          w => w.NotificationsType.ToType() == AppResources.NotificationTypeError).Count() ?? 0;
                  numberOfWarnings =
                      notifications?.Where(
                          w => w.NotificationsType.ToType() == AppResources.NotificationTypeWarning).Count() ?? 0;
                  numberOfInfos =
                      notifications?.Where(
                          w => w.NotificationsType.ToType() == AppResources.NotificationTypeInfo).Count() ?? 0;

                  DescriptionText = String.Format(AppResources.NotificationsPageDescription, numberOfErrors,
                      "#ff0000", numberOfWarnings, "#f39200", numberOfInfos, "#0000ff");

                  if (numberOfErrors == 0 && numberOfWarnings == 0 && numberOfInfos == 0)
                  {
                      DescriptionText = AppResources.NotificationsPageDescription2NoNotifications + ".";
                  }
                  else
                  {
                      // The singular lead-in is chosen when the first non-zero count, taken in the
                      // order errors, warnings, infos, is exactly 1: errors 0, warnings 1, infos 3
                      // gives ThereIs, while errors 2, warnings 1 gives ThereAre.
                      DescriptionText = ((numberOfErrors == 1 ||
                                          (numberOfErrors == 0 && numberOfWarnings == 1) ||
                                          (numberOfErrors == 0 && numberOfWarnings == 0 && numberOfInfos == 1))
                          ? AppResources.NotificationsPageDescription2ThereIs
                          : AppResources.NotificationsPageDescription2ThereAre) + " ";

                      if (numberOfErrors > 0)
                      {
                          // Each part is wrapped in bold font tags with its own color, and the
                          // noun switches to its plural resource when the count is above 1.
                          DescriptionText += "<b><font color=\"#ff0000\">" + numberOfErrors.ToString() + " " +
                                             ((numberOfErrors > 1)
                                                 ? AppResources.NotificationsPageDescription2Errors
                                                 : AppResources.NotificationsPageDescription2Error) + "</font></b>";
                      }

                      // The separator after the errors part depends on what follows. Both warnings
                      // and infos give a comma, only one of them gives " en ", and neither gives
                      // nothing. For errors 1, warnings 2, infos 3 the text joins error part,
                      // comma, warning part, " en ", info part, then a period.
                      if (numberOfErrors > 0)
                      {
                          if (numberOfWarnings > 0 || numberOfInfos > 0)
                          {
                              if (numberOfWarnings > 0 && numberOfInfos > 0)
                              {
                                  DescriptionText += ", ";
                              }
                              else
                              {
                                  DescriptionText += " en ";
                              }
                          }
                      }

                      if (numberOfWarnings > 0)
                      {
                          DescriptionText += "<b><font color=\"#f39200\">" + numberOfWarnings.ToString() + " " +
                                             ((numberOfWarnings > 1)
                                                 ? AppResources.NotificationsPageDescription2Warnings
                                                 : AppResources.NotificationsPageDescription2Warning) + "</font></b>";
                      }

                      // Warnings and infos are always joined by " en ", whether or not an errors
                      // part came before them.
                      if (numberOfWarnings > 0 && numberOfInfos > 0)
                      {
                          DescriptionText += " en ";
                      }

                      if (numberOfInfos > 0)
                      {
                          DescriptionText += "<b><font color=\"#0000ff\">" + numberOfInfos.ToString() + " " +
                                             ((numberOfInfos > 1)
                                                 ? AppResources.NotificationsPageDescription2Informations
                                                 : AppResources.NotificationsPageDescription2Information) +
                                             "</font></b>";
                      }
                      DescriptionText += ".";
                  }

                  // Filtering happens only after the summary is built, which is why the counts
                  // still include every kind.
                  if (showCritical)
                  {
                      notifications = notifications?.Where(w => w.NotificationsType.ToType() == AppResources.NotificationTypeError).ToList();
                  }
                  // A null list leaves listNotifications as it was. The alert call is marshalled
                  // to the main thread because this code runs on a background task.
                  if (notifications == null)
                  {
                      Device.BeginInvokeOnMainThread(async () =>
                      {
                          await App.ShowBoxConnectionAlert();
                      });
                  }
                  else
                  {
                      // A new collection replaces the old one, so the setter raises the
                      // listNotifications change.
                      listNotifications = new ObservableCollection<NornetixNotification>(notifications);
                  }
              }
              catch (Exception)
              {
            
              }
          });

          IsBusy = false;

          return listNotifications;
      }
    }
}
