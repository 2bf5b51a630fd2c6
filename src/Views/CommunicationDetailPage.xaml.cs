/*
 * Shows one network component's communication details: a header with its name and link type, an
 * optional battery notice, and a graph of its links to node 1 and to any intermediate RF hop. The
 * constructor queues Init on the main thread. Init loads the view model, builds the layout and
 * fills the graph through GetComponents. GetComponents also writes the header texts, so the header
 * must exist before it runs. RefreshInformation reloads the data and swaps in a new graph, relying
 * on the graph being the layout's last child.
 */
using ZalleDex.Controls.ConnectionsGraph;
using ZalleDex.Controls.CustomLabel;
using ZalleDex.Controls.Navigation;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Resources;
using ZalleDex.ViewModels.StatusAndControl;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalleDex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunicationDetailPage : ContentPage
    {
        /// <summary>
        /// Node number of the component shown; GetComponents matches it against each node's node
        /// field.
        /// </summary>
        int ID;
        private EditableLabel header;
        private StackLayout layout;
        private Label batteryMessage;

        /// <summary>
        /// Null until Init assigns a CommunicationDetailViewModel, or if BindingContext holds
        /// another type.
        /// </summary>
        private CommunicationDetailViewModel ViewModel
        {
            get { return BindingContext as CommunicationDetailViewModel; }
        }

        public CommunicationDetailPage(int componentID)
        {
            InitializeComponent();

            ID = componentID;

            // Queued rather than called directly, so the page is built after the constructor
            // returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                Init();
            });
        }

        private async void Init()
        {
            // Starts the app-wide running task if it is not already running before loading begins.
            if (!App.RunningTask.IsTaskRunning)
                App.RunningTask.Start();

            BindingContext = new CommunicationDetailViewModel();
            await ViewModel.ExecuteLoadCommand(ID);

            BackgroundColor = Color.White;
            layout = new StackLayout() { Margin = new Thickness(0, 0, 0, 0), Orientation = StackOrientation.Vertical, BackgroundColor = Color.White};

            StackLayout mainLayout = new StackLayout();
            header = new EditableLabel { HorizontalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(0, (Device.RuntimePlatform == "Android") ? 10 : 20, 0, 20), IconPosition = IconPosition.None, WithSubtitle = true, BackgroundColor = NornetixColor.White};
            batteryMessage = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = Color.White, TextColor = NornetixColor.Red, Text = AppResources.CommunicationDetailBatteryMessage, FontSize = 16, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0, 0, 0, 20) };

            // Must follow the header's creation because GetComponents sets header.DescriptionText
            // and SubtitleText.
            List<ConnectionsGraph.Component> nodes = GetComponents();

            // Replaces the margin set above: top is 40 on iOS and 20 elsewhere. Bottom is 0 when
            // the battery message will sit directly under the header, otherwise 20.
            header.Margin = new Thickness(0, Device.RuntimePlatform == "iOS" ? 40 : 20, 0, (nodes.Count > 1 && (int)(NodeTypes.NodeDeviceType)nodes[1].NodeInfo.devtype == (int)NodeTypes.NodeDeviceType.UCBAT) ? 0 : 20);

            layout.Children.Add(mainLayout);
            layout.Children.Add(header);
            // nodes[1] is the component for ID; the notice appears only for a UCBAT device.
            if (nodes.Count > 1 && (int)(NodeTypes.NodeDeviceType)nodes[1].NodeInfo.devtype == (int)NodeTypes.NodeDeviceType.UCBAT)
                layout.Children.Add(batteryMessage);
            // Added last on purpose: RefreshInformation removes the last child to replace the
            // graph.
            layout.Children.Add(new ConnectionsGraph(nodes));

            ScrollView scrollView = new ScrollView();
            scrollView.Content = layout;
            Content = scrollView;

            NavigationController navController = new NavigationController();
            mainLayout.Children.Add(navController.CreateNav(this, TitleBar.BarBtnEnum.bbBack, ViewModel.ComponentName, NornetixColor.Green));
        }

        private List<ConnectionsGraph.Component> GetComponents()
        {
            List<ConnectionsGraph.Component> nodes = new List<ConnectionsGraph.Component>();
            // The node whose number is 1 always goes into index 0, the component for ID into index
            // 1. Each graph link below is built from these positions.
            ConnectionsGraph.Component focusNode = NornetixService.Instance.NornetixJSON.Nodes?.Where(x => x.node == 1).Select(s => new ConnectionsGraph.Component { NodeInfo = s }).FirstOrDefault();
            ConnectionsGraph.Component component = NornetixService.Instance.NornetixJSON.Nodes?.Where(x => x.node == ID).Select(s => new ConnectionsGraph.Component { NodeInfo = s }).FirstOrDefault();
            nodes.Add(focusNode);
            nodes.Add(component);

            if ((int)(NodeTypes.NodeNetwork)component.NodeInfo.netw == (int)NodeTypes.NodeNetwork.RF)
            {
                // With a location, the title is "location - link type" and the subtitle starts
                // with "OfficialName (node) - ". Without one, the title is "OfficialName (node) -
                // link type" and the subtitle carries only the last-update text.
                header.DescriptionText = ((component.NodeInfo.location != "") ? component.NodeInfo.location : component.NodeInfo.NodeImageInfo.OfficialName + " (" + component.NodeInfo.node + ")") + " - " + AppResources.CommunicationRf;
                header.SubtitleText = ((component.NodeInfo.location != "" ) ? component.NodeInfo.NodeImageInfo.OfficialName + " (" + component.NodeInfo.node + ") - " : "") + string.Format(AppResources.LastUpdateInfo, NornetixService.Instance.GetLastInfoUpdate());
            }
            else
            {
                header.DescriptionText = ((component.NodeInfo.location != "") ? component.NodeInfo.location : component.NodeInfo.NodeImageInfo.OfficialName + " (" + component.NodeInfo.node + ")") + " - " + AppResources.CommunicationWired;
                header.SubtitleText = ((component.NodeInfo.location != "") ? component.NodeInfo.NodeImageInfo.OfficialName + " (" + component.NodeInfo.node + ") - " : "") + string.Format(AppResources.LastUpdateInfo, NornetixService.Instance.GetLastInfoUpdate());
            }

            // An RF component whose hop_via differs from its own address reaches node 1 through
            // another RF node. That node is added as index 2 when it is found.
            if (component.NodeInfo.addr != component.NodeInfo.hop_via && (int)(NodeTypes.NodeNetwork)component.NodeInfo.netw == (int)NodeTypes.NodeNetwork.RF)
            {
                ConnectionsGraph.Component hopComponent = NornetixService.Instance.NornetixJSON.Nodes?.Where(x => x.addr == component.NodeInfo.hop_via && (int)(NodeTypes.NodeNetwork)x.netw == (int)NodeTypes.NodeNetwork.RF).Select(s => new ConnectionsGraph.Component { NodeInfo = s }).FirstOrDefault();
                if (hopComponent != null)
                    nodes.Add(hopComponent);
            }

            // Converts a raw byte reading to dBm: raw 200 gives (72 / 2) - 74 = -38, and raw 100
            // gives (-28 / 2) - 74 = -88. Integer division truncates toward zero.
            int rssi_n2h = ((nodes[1].NodeInfo.rssi_n2m - 128) / 2) - 74;
            nodes[0].ConnectionInfo = new List<ConnectionsGraph.ConnectionInfo> { new ConnectionsGraph.ConnectionInfo(nodes[1], GetConnectionStrength(nodes[1], rssi_n2h), rssi_n2h) };
            // With a hop, the component links to the hop and to node 1, and the hop links to node
            // 1. Without one, the component links only to node 1.
            if (nodes.Count > 2)
            {
                int rssi_n2h_n2m = ((nodes[1].NodeInfo.rssi_n2h - 128) / 2) - 74;
                int rssi_n2m_m2m = ((nodes[1].NodeInfo.rssi_n2m - 128) / 2) - 74;
                nodes[1].ConnectionInfo = new List<ConnectionsGraph.ConnectionInfo> { new ConnectionsGraph.ConnectionInfo(nodes[2], GetConnectionStrength(nodes[1], rssi_n2h_n2m), rssi_n2h_n2m), new ConnectionsGraph.ConnectionInfo(nodes[0], GetConnectionStrength(nodes[2], rssi_n2m_m2m), rssi_n2m_m2m) };
                int rssi_n2h_h2m = ((nodes[2].NodeInfo.rssi_n2m - 128) / 2) - 74;
                nodes[2].ConnectionInfo = new List<ConnectionsGraph.ConnectionInfo> { new ConnectionsGraph.ConnectionInfo(nodes[0], GetConnectionStrength(nodes[2], rssi_n2h_h2m), rssi_n2h_h2m) };
            }
            else
            {
                int rssi_n2h_n2m = ((nodes[1].NodeInfo.rssi_n2m - 128) / 2) - 74;
                nodes[1].ConnectionInfo = new List<ConnectionsGraph.ConnectionInfo> { new ConnectionsGraph.ConnectionInfo(nodes[0], GetConnectionStrength(nodes[1], rssi_n2h_n2m), rssi_n2h_n2m) };
            }
            return nodes;
        }

        /// <summary>
        /// Returns None unless the network value is 0 or RF.
        /// </summary>
        private ConnectionStrength GetConnectionStrength(ConnectionsGraph.Component component, int dBmValue)
        {
            ConnectionStrength state = ConnectionStrength.None;
            // For network 0 only cerr counts: 10 is None, 1 to 9 is Weak, 0 is Good, and any other
            // value leaves None.
            if ((int)(NodeTypes.NodeNetwork)component.NodeInfo.netw == 0)
            {
                if (component.NodeInfo.cerr == 10)
                    state = ConnectionStrength.None;
                else if (component.NodeInfo.cerr > 0 && component.NodeInfo.cerr < 10)
                    state = ConnectionStrength.Weak;
                else if (component.NodeInfo.cerr == 0)
                    state = ConnectionStrength.Good;
            }
            else if ((int)(NodeTypes.NodeNetwork)component.NodeInfo.netw == (int)NodeTypes.NodeNetwork.RF)
            {
                // Below -95 dBm is Bad, above -85 dBm is Good, and -95 to -85 inclusive is Weak.
                // For example, -90 gives Weak.
                if (dBmValue < -95)
                    state = ConnectionStrength.Bad;
                else if (dBmValue > -85)
                    state = ConnectionStrength.Good;
                else
                    state = ConnectionStrength.Weak;

                // Readings of 0 and 255 replace the dBm result. A UCBAT device is graded by cerr
                // (10 is Bad, 1 to 9 Weak, 0 Good), and any other device gets None.
                if (component.NodeInfo.rssi_n2m == 00 && component.NodeInfo.rssi_n2h == 255)
                {
                    if ((int)(NodeTypes.NodeDeviceType)component.NodeInfo.devtype == (int)NodeTypes.NodeDeviceType.UCBAT)
                    {
                        if (component.NodeInfo.cerr == 10)
                            state = ConnectionStrength.Bad;
                        else if (component.NodeInfo.cerr > 0 && component.NodeInfo.cerr < 10)
                            state = ConnectionStrength.Weak;
                        else if (component.NodeInfo.cerr == 0)
                            state = ConnectionStrength.Good;
                    }
                    else
                    {
                        state = ConnectionStrength.None;
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// Must run after Init has built layout. GetComponents also rewrites the header texts, but
        /// the battery message is not re-evaluated here.
        /// </summary>
        public async void RefreshInformation()
        {
            await ViewModel.ExecuteLoadCommand(ID);

            List<ConnectionsGraph.Component> nodes = GetComponents();
            // Removes the previous graph, which Init added as the last child.
            layout.Children.RemoveAt(layout.Children.Count - 1);
            layout.Children.Add(new ConnectionsGraph(nodes));
        }
    }
}
