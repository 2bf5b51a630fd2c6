/*
 * Builds the list of systems for the system-choice page by merging saved profiles with boxes found
 * on the local network, and deletes saved profiles on request. The load command reads the saved
 * items, then resolves "_http._tcp.local." hosts. For each host whose display name starts with
 * "NORNETIX", it points the shared Network.BoxNetworkIPAddress at that host and reads its node
 * info. A matching saved item is marked online; an unknown box is appended with a "(*)" marker.
 * Both commands share the IsBusy flag, and errors are swallowed.
 */
using ZalleDex.Service.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ZalleDex.Views;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Service.BusinessLogicLayer;
using Xamarin.Forms;
using Zeroconf;

namespace ZalleDex.ViewModels
{
    public class ChooseSystemPageViewModel : BaseViewModel
    {
        #region Field

        ICommand _loadCommand;
        /// <summary>
        /// Backing field for DeleteCommand, created on first access.
        /// </summary>
        public Command _deleteCommand;

        #endregion

        #region Property

        /// <summary>
        /// Backing store for SystemItems. The setter compares references, so each reload raises a
        /// change notification because it assigns a new collection.
        /// </summary>
        ObservableCollection<SystemItem> _systemItems { get; set; }
        public ObservableCollection<SystemItem> SystemItems
        {
            get
            {
                return _systemItems;
            }
            set
            {
                if (_systemItems != value)
                {
                    _systemItems = value;
                    OnPropertyChanged("SystemItems");
                }
            }
        }

        #endregion

        #region Constructor

        public ChooseSystemPageViewModel()
        {
            
        }

        #endregion

        #region Command

        /// <summary>
        /// Commands are created once and cached. Their async lambdas make Execute fire-and-forget,
        /// so only the IsBusy guard stops runs from overlapping.
        /// </summary>
        public ICommand LoadCommand => _loadCommand ?? (_loadCommand = new Command(async () => await ExecuteLoadCommand()));
        public ICommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new Command<SystemItem>(async (obj) => await ExecuteDeleteCommand(obj)));

        #endregion

        #region Task

        /// <summary>
        /// Deletes the profile keyed by SystemUniqueID on a background thread, then sends "Delete"
        /// with a new ChooseSystemPage as sender. A failure, including a null item, is swallowed
        /// and no message is sent.
        /// </summary>
        public async Task ExecuteDeleteCommand(SystemItem systemitem)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            await Task.Run(async () =>
            {
                try
                {
                    await NornetixService.Instance.DeleteProfile(systemitem.SystemUniqueID);
                    MessagingCenter.Send(new ChooseSystemPage(), "Delete");
                }
                catch (Exception) { }
            });

            // Reached even after a failure, because the task catches its own exceptions.
            IsBusy = false;
        }

        public async Task ExecuteLoadCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            await Task.Run(async () =>
            {
                try
                {
                    // Saved items are read without an online check, so every entry starts from its
                    // stored state and only discovered boxes are marked online below.
                    List<SystemItem> listItems = await NornetixService.Instance.GetSystemItems(onlineCheck: false, isInitOnlineCheck: true);
                    // Starts empty, so if discovery throws, the loop does nothing and only the
                    // saved items are shown.
                    IReadOnlyList<IZeroconfHost> hosts = new List<IZeroconfHost>();
                    try { hosts = await ZeroconfResolver.ResolveAsync("_http._tcp.local."); } catch (Exception) { }

                    foreach (IZeroconfHost host in hosts)
                    {
                        try
                        {
                        // The prefix match is case-sensitive, and host.Id is what gets used as the
                        // box address.
                        if (host.DisplayName.StartsWith("NORNETIX"))
                        {
                            // The shared address stays set after the loop, so it ends on the last
                            // matching host that reached this line.
                            Network.BoxNetworkIPAddress = host.Id;

                            var tempNodeService = await new NodeService().GetInfo(1, true);
                            if (tempNodeService != null)
                            {
                                // Matching is by serial number. A saved item whose SystemUniqueID
                                // equals serialnb is updated in place; otherwise a new entry is
                                // added.
                                if (listItems.Exists(f => tempNodeService.serialnb == f.SystemUniqueID))
                                {
                                    var item = listItems.Find(f => tempNodeService.serialnb == f.SystemUniqueID);
                                    item.SystemIsOnline = true;
                                    item.SystemIP = host.Id;
                                    item.SystemDescription = tempNodeService.NodeImageInfo.OfficialName;
                                    item.SystemTitle = tempNodeService.location != "" ? tempNodeService.location : string.Empty;
                                }
                                else
                                {
                                    // For a new box, "(*)" goes on the title when a location
                                    // exists and on the description otherwise, so the marker lands
                                    // on visible text.
                                    if (tempNodeService.location != "")
                                        listItems.Add(new SystemItem
                                        {
                                            SystemTitle = $"{tempNodeService.location} (*)",
                                            SystemDescription = tempNodeService.NodeImageInfo.OfficialName,
                                            SystemIP = host.Id,
                                            SystemUniqueID = tempNodeService.serialnb,
                                            SystemIsOnline = true
                                        });
                                    else
                                        listItems.Add(new SystemItem
                                        {
                                            SystemTitle = string.Empty,
                                            SystemDescription = $"{tempNodeService.NodeImageInfo.OfficialName} (*)",
                                            SystemIP = host.Id,
                                            SystemUniqueID = tempNodeService.serialnb,
                                            SystemIsOnline = true
                                        });

                                }
                            }
                        }
                        }
                        catch (Exception) { }
                    }

                    // Sorting by a descending bool puts online items (true) first. The sort is
                    // stable, so saved order is otherwise kept. If anything above throws,
                    // SystemItems keeps its previous value.
                    SystemItems = new ObservableCollection<SystemItem>(listItems.OrderByDescending(x => x.SystemIsOnline));
                }
                catch (Exception) { }
            });

            // Also reached on failure, which re-enables both commands.
            IsBusy = false;
        }

        #endregion
    }
}
