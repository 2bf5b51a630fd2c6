using System.Linq;
using System.Threading.Tasks;
using Box;
using Xunit;
using ZalleDex.Helpers;
using ZalleDex.Service.BusinessLogicLayer;

namespace ZalleDex.Tests
{
    public class NodeServiceTests
    {
        [Fact]
        public async Task NodeListOfTheUnitArrivesWithEveryNodesInfo()
        {
            await using var box = await BoxServer.StartAsync("standard");
            Constants.Network.BoxNetworkIPAddress = box.Address;

            var nodes = await new NodeService().GetNodeInfoList();

            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, nodes.Select(n => n.node).OrderBy(n => n));
            Assert.Equal("RS12345678", nodes.Single(n => n.node == 1).serialnb);
        }
    }
}
