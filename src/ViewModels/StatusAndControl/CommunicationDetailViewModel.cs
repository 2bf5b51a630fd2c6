/*
 * Looks up the node whose number equals componentID in the shared NornetixJSON and publishes its
 * official name as ComponentName, on a background task under the IsBusy guard. When no such node
 * exists, or it has no image info, ComponentName keeps its earlier value. An exception shows the
 * file-read alert instead, posted to the main thread because the catch runs on a background
 * thread.
 */
using System;
using System.Linq;

using System.Threading.Tasks;
using ZalleDex.ViewModels;
using ZalleDex.Models;

using Xamarin.Forms;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Service.BusinessObjects;

using ZalleDex.Resources;

namespace ZalleDex.ViewModels.StatusAndControl
{
    public class CommunicationDetailViewModel : BaseViewModel
    {
        #region Proprieties
        string _componentName;

        /// <summary>
        /// The colour is fixed to green for every component.
        /// </summary>
        public Color ComponentsColor => NornetixColor.Green;
        public string ComponentName
        {
            get { return _componentName; }
            set { _componentName = value; OnPropertyChanged("ComponentName"); }
        }
        #endregion

        public async Task ExecuteLoadCommand(int componentID)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            await Task.Run(() =>
            {
                try
                {
                    var node = NornetixService.Instance.NornetixJSON.Nodes?.FirstOrDefault( w => w.node == componentID);

                    if (node != null && node.NodeImageInfo != null)
                    {
                        ComponentName = node.NodeImageInfo.OfficialName;
                    }
                }
                #region Exceptions
                catch
                {
                    Device.BeginInvokeOnMainThread(async () => {
                        await App.ShowFileReadErrorAlert();
                    });
                }

                #endregion
            });
            IsBusy = false;
        }
    }
}
