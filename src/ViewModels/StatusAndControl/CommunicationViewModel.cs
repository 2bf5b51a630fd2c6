/*
 * Builds the list of nodes on one network type for a communications screen. ExecuteLoadItems,
 * guarded by IsBusy, runs on a background task. It takes the node list for the requested type from
 * NornetixService's network statistics, maps each node to a Communication row and replaces
 * listCommunications with a new collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using System.Threading.Tasks;
using ZalleDex.ViewModels;
using ZalleDex.Models;

using Xamarin.Forms;
using ZalleDex.Service.BusinessObjects;
using static ZalleDex.Helpers.Constants;

namespace ZalleDex.ViewModels.StatusAndControl
{
    public class CommunicationViewModel : BaseViewModel
    {
        #region Privates

        /// <summary>
        /// Backing store; write it through listCommunications so the change is announced.
        /// </summary>
        ObservableCollection<Communication> _listCommunications { get; set; }

        public ObservableCollection<Communication> listCommunications
        {
            get { return _listCommunications; }
            set
            {
                if (_listCommunications != value)
                {
                    _listCommunications = value;
                    OnPropertyChanged("listCommunications");
                }
            }
        }
        #endregion

        #region  Constructors

        public CommunicationViewModel()
        {
            listCommunications = new ObservableCollection<Communication>();
        }

        /// <summary>
        /// While a load is running, a second call returns the current list at once.
        /// </summary>
        public async Task<ObservableCollection<Communication>> ExecuteLoadItems(NodeTypes.NodeNetwork type)
        {
            if (IsBusy)
                return listCommunications;

            IsBusy = true;

            await Task.Run(() =>
            {
                try
                {
                    // Description joins the official name and node number: node 5 gives
                    // "OfficialName (5)", or " (5)" when NodeImageInfo is null. NodeID and
                    // componentID both hold the node number, and the status image comes from the
                    // node's air quality.
                    var communications = NornetixService.Instance.GetNetworkStatisticsList()[type].Select(s => new Communication
                    {
                        NodeID = s.node,
                        Location = s.location,
                        Description = s.NodeImageInfo?.OfficialName + " (" + s.node + ")",
                        ZoneImage = s.NodeImageInfo?.Image,
                        StatusImage = NornetixService.Instance.GetAirQuality(s).ToImage(),
                        componentID = s.node
                    }).ToList();

                    if (communications == null)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await App.ShowBoxConnectionAlert();
                        });
                    }
                    else
                    {
                        listCommunications = new ObservableCollection<Communication>(communications);
                    }
                }
                #region Exceptions
                catch (Exception)
                { }

                #endregion
            });

            // Exceptions thrown while building the rows are discarded inside the task, so the
            // previous list is returned and IsBusy is still reset.
            IsBusy = false;
            return listCommunications;
        }

        #endregion
    }
}
