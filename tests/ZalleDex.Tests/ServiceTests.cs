/*
 * Tests the app's service layer directly against a started unit server, without the screens. The
 * constructor gives each test a fresh data folder, and Connect sets the unit's address, reads its
 * unique id and downloads its profile in that order. The tests then change the unit through the
 * service, read it back with fresh NodeService and BoxService calls, and check the results of
 * refused calls, unreachable calls, calibration and multicast discovery.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Box;
using Xunit;
using Zeroconf;
using ZalleDex.Helpers;
using ZalleDex.Service.BusinessLogicLayer;
using static ZalleDex.Helpers.Constants;

namespace ZalleDex.Tests
{
    /// <summary>The service layer's jobs against the unit stand-in, through the app's own code.</summary>
    public class ServiceTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts on a new data folder with
        /// no unit chosen.
        /// </summary>
        public ServiceTests()
        {
            Phone.Init();
        }

        /// <summary>
        /// The address must be set before the id is read, and the id before CreateFile, which
        /// downloads the profile of that unit.
        /// </summary>
        static async Task<NornetixService> Connect(BoxServer box)
        {
            Network.BoxNetworkIPAddress = box.Address;
            Network.BoxUniqueID = await NornetixService.GetBoxUniqueID(true);
            Assert.True(await NornetixService.Instance.CreateFile());
            return NornetixService.Instance;
        }

        [Fact]
        public async Task DownloadingAUnitGivesItsProfileAndARefreshPicksUpAChange()
        {
            await using var box = await BoxServer.StartAsync("standard");
            var service = await Connect(box);

            var profile = service.NornetixJSONList.Profiles["RS12345678"];
            Assert.Equal(6, profile.Nodes.Count);
            Assert.Equal(6, profile.NodeConfigs.Count);
            Assert.NotNull(profile.BoxConfig.Fan);
            Assert.Equal("IDLE", profile.Box.Calibration.CalibState);

            // Changed on the unit directly, bypassing the app, so only the refresh can bring it
            // into the profile.
            await new HttpClient().GetStringAsync(box.Url + "/nodeconfigset?node=3&para=Location&value=Bedroom");
            Assert.True(await service.RefreshFile());
            Assert.Equal("Bedroom", service.NornetixJSON.Nodes.Single(n => n.node == 3).location);
        }

        [Fact]
        public async Task ChangesReachTheUnitAndComeBackInTheNextRead()
        {
            await using var box = await BoxServer.StartAsync("standard");
            var service = await Connect(box);

            Assert.True(await service.SetOperationState(2, NodeTypes.NodeOperationState.CNT2));
            var config = service.NornetixJSON.NodeConfigs.Single(c => c.node == 4);
            config.Location = "Study";
            Assert.True(await service.SaveNodeConfig(config, ModelTypes.NodeConfig.Location));
            service.NornetixJSON.BoxConfig.Fan.HeadCount.Val = 2;
            Assert.True(await service.SaveBoxConfig(ModelTypes.BoxConfig.Fan, ModelTypes.BoxConfigParameters.Fan_HeadCount));

            // Fresh service objects read the unit again, so the checks do not rely on the cached
            // profile.
            var nodes = await new NodeService().GetNodeInfoList();
            Assert.Equal(NodeTypes.NodeOperationState.CNT2, (NodeTypes.NodeOperationState)nodes.Single(n => n.node == 2).state);
            Assert.Equal("Study", nodes.Single(n => n.node == 4).location);
            Assert.Equal(2, (await new BoxService().GetConfig()).Fan.HeadCount.Val);
        }

        [Fact]
        public async Task RefusedOrUnreachableCallsGiveFalse()
        {
            await using var box = await BoxServer.StartAsync("standard");
            var service = await Connect(box);

            // The unit refuses this state; the call gives false and the cached state stays AUTO.
            Assert.False(await service.SetOperationState(2, NodeTypes.NodeOperationState.Minus));
            Assert.Equal(NodeTypes.NodeOperationState.AUTO, (NodeTypes.NodeOperationState)service.NornetixJSON.Nodes.Single(n => n.node == 2).state);

            // With the server stopped, each call below cannot reach the unit: saves and checks
            // give false and GetInfo gives null.
            await box.App.StopAsync();
            var config = service.NornetixJSON.NodeConfigs.Single(c => c.node == 2);
            config.Location = "Hall";
            Assert.False(await service.SaveNodeConfig(config, ModelTypes.NodeConfig.Location));
            Assert.False(await service.IsBoxConnected());
            Assert.Null(await new BoxService().GetInfo());
        }

        [Fact]
        public async Task CalibrationRunsThenIsValid()
        {
            await using var box = await BoxServer.StartAsync("standard", calibSeconds: 1);
            Network.BoxNetworkIPAddress = box.Address;
            var boxService = new BoxService();

            Assert.True(await boxService.SetCalibrationMode(BoxCalibrationCommands.StartCalib));
            var running = (await boxService.GetInfo()).Calibration;
            Assert.Equal("CALIBRATING", running.CalibState);
            Assert.False(running.CalibIsValid);

            // Waits half a second past the one-second calibration before reading the result.
            await Task.Delay(1500);
            var done = (await boxService.GetInfo()).Calibration;
            Assert.Equal("IDLE", done.CalibState);
            Assert.True(done.CalibIsValid);
        }

        [Fact]
        public async Task DiscoveryFindsTheAdvertisingUnit()
        {
            // Port 0 lets the system pick a free port; --mdns makes the unit advertise itself.
            var app = Program.Build(new[] { "--unit", "eco", "--mdns", "--urls", "http://127.0.0.1:0" });
            await app.StartAsync();
            try
            {
                var hosts = await ZeroconfResolver.ResolveAsync("_http._tcp.local.", TimeSpan.FromSeconds(2));
                var host = Assert.Single(hosts);
                Assert.Equal("NORNETIX-RS45678901", host.DisplayName);
                // The unit answers from this machine, so its address is the loopback address.
                Assert.Equal("127.0.0.1", host.Id);
            }
            finally
            {
                await app.StopAsync();
            }
        }
    }
}
