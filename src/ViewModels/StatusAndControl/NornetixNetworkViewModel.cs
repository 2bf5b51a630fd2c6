/*
 * Loads the pairing overview: the box node is shown as Master and the other paired components as a
 * list, both read from data NornetixService already holds. Work runs on a thread-pool thread
 * behind the same IsBusy guard that ComponentViewModel uses.
 */
using ZalleDex.Models;
using ZalleDex.Service;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static ZalleDex.Helpers.Constants;
using System.Net.NetworkInformation;
using ZalleDex.Service.BusinessObjects;

namespace ZalleDex.ViewModels.StatusAndControl
{
    public class NornetixNetworkViewModel : BaseViewModel
    {

        
        public Color ComponentsColor
        {
            get
            {
                return NornetixColor.Green;
            }
        }

        /// <summary>
        /// Both are plain auto-properties, so replacing them raises no change notice through their
        /// own setters.
        /// </summary>
        public PairComponents Master { get; set; }
        public ObservableCollection<PairComponents> ListViewPairComponents { get; set; }

        public async Task ExecuteLoadCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            await Task.Run(() =>
            {
                try
                {
                    // The first node that reports itself as a box becomes Master. Without one, an
                    // empty PairComponents is used, so Master is never null after a load that
                    // succeeds.
                    var pairNode = NornetixService.Instance.NornetixJSON.Nodes?.FirstOrDefault(w => w.IsBox());
                    if(pairNode != null)
                        Master = new PairComponents
                        {
                            Title = pairNode.location,
                            SubTitle = pairNode.NodeImageInfo?.OfficialName,
                            Icon = pairNode.NodeImageInfo?.Icon,
                            IsIndicatorActive = pairNode.show,
                            IsLinkingActive = pairNode.link
                        };
                    else
                        Master = new PairComponents();

                    // A null result becomes an empty collection.
                    var nodes = NornetixService.Instance.GetPairComponentsList(false);
                    if (nodes != null)
                        ListViewPairComponents = new ObservableCollection<PairComponents>(nodes);
                    else
                        ListViewPairComponents = new ObservableCollection<PairComponents>();
                }
                catch (Exception)
                {
                    Device.BeginInvokeOnMainThread(async () => { await App.ShowFileReadErrorAlert(); });
                }
                return;
            });

            IsBusy = false;
        }
    }
}
