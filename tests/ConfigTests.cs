using System.Linq;
using Cyrarel.Plans;
using Cyrarel.Servers;
using Xunit;

namespace Cyrarel.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void ShippedAppConfigListsPlansAndServers()
        {
            var plans = BroadbandPlans.Plans;
            var copper = plans.Single(x => x.DownloadBandwidth == null);
            Assert.Null(copper.UploadBandwidth);
            Assert.Equal("ADSL/VDSL", copper.FormattedDownloadBandwidth);
            Assert.Contains(plans, x => x.FormattedDownloadBandwidth == "300 Mbps" && x.FormattedUploadBandwidth == "100 Mbps");

            var servers = IperfServers.AllServers;
            Assert.Equal("Auto select", servers[0].Name);
            Assert.Null(servers[0].Url);
            // At least three servers: Auto select plus two or more real entries.
            Assert.True(servers.Length >= 3);
            Assert.Equal("127.0.0.1", IperfServers.DefaultServer.Url);
        }
    }
}
