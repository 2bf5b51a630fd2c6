/*
 * Fills the system-parameters screen with the box's title, description, power figures and two
 * on/off states, all read from the service's loaded JSON. ExecuteLoadCommand passes its body as a
 * delegate to the base class overload of the same name. BoxTitle and BoxDescription raise change
 * notifications; the power and state properties are plain auto-properties that raise none.
 */
using System;
using System.Threading.Tasks;
using static ZalleDex.Helpers.Constants;
using Xamarin.Forms;
using System.Linq;
using Acr.UserDialogs;
using ZalleDex.Resources;
using ZalleDex.Service.BusinessObjects;

namespace ZalleDex.ViewModels.StatusAndControl
{
    public class SystemParametersViewModel : BaseViewModel
    {
        private string _BoxTitle;
        private string _BoxDescription;

        public string BoxTitle
        {
            get { return _BoxTitle; }
            set
            {
                _BoxTitle = value;
                OnPropertyChanged("BoxTitle");
            }
        }

        public string BoxDescription
        {
            get { return _BoxDescription; }
            set
            {
                _BoxDescription = value;
                OnPropertyChanged("BoxDescription");
            }
        }

        public NodeInfo BoxNode { get; set; }
        public Int32 PowerNow { get; set; }
        public Int32 PowerAvg { get; set; }
        public Boolean NightBoost { get; set; } = false;
        public Boolean UnoccupiedSetting { get; set; } = false;

        #region Methods

        public async Task ExecuteLoadCommand()
        {
            await ExecuteLoadCommand(() =>
            {
                // The box is the node whose address equals MainNode.Box; null entries in the
                // node list are skipped.
                BoxNode = NornetixService.Instance.NornetixJSON.Nodes?.FirstOrDefault(w => w != null &&
                                                                                  w.node == (Int32)
                                                                                      MainNode
                                                                                          .Box);
                // Falls back to an empty title when no box node is found.
                BoxTitle = BoxNode?.location ?? string.Empty;
                BoxDescription = NornetixService.Instance.NornetixJSON.BoxDescription;

                // When IsEnergy is true the power values are left untouched and keep whatever they
                // held before.
                if (!NornetixService.Instance.IsEnergy)
                {
                    // Box performance takes precedence over the eco fan figures. If both are
                    // present Performance is used, if only EcoFanInfo is present the fan values
                    // are used, and a missing Box or neither source sets both to 0.
                    if (NornetixService.Instance.NornetixJSON.Box == null ||
                        (NornetixService.Instance.NornetixJSON.Box.Performance == null &&
                         NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanInfo == null))
                    {
                        PowerNow = 0;
                        PowerAvg = 0;
                    }
                    else if (NornetixService.Instance.NornetixJSON.Box.Performance != null)
                    {
                        PowerNow = NornetixService.Instance.NornetixJSON.Box.Performance.PowerNow;
                        PowerAvg = NornetixService.Instance.NornetixJSON.Box.Performance.PowerAvg;
                    }
                    else if (NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanInfo != null)
                    {
                        PowerNow = NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanInfo.FanPowerNow;
                        PowerAvg = NornetixService.Instance.NornetixJSON.EcoInfo.EcoFanInfo.FanPowerAvg;
                    }
                }

                // The node state is compared as an integer with EMPT, so UnoccupiedSetting is true
                // only in that state.
                UnoccupiedSetting = (Int32)(NodeTypes.NodeOperationState)BoxNode.state == (Int32) NodeTypes.NodeOperationState.EMPT;
                // Only a Val of exactly 1 counts as NightBoost on; 0 or any other number is off.
                NightBoost = (NornetixService.Instance.NornetixJSON.BoxConfig.NightBoost.Active.Val == 1);
            });
        }

        #endregion
    }
}
