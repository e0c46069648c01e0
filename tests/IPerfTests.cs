using System.Globalization;
using System.Threading;
using IPerfWrapper;
using Xunit;

namespace Cyrarel.Tests
{
    /// <summary>
    /// Runs Debian's iperf3 against the iperf3 server that test.sh starts on 127.0.0.1.
    /// </summary>
    public class IPerfTests
    {
        [Fact]
        public void TcpDownloadAndUdpUploadAgainstLocalServer()
        {
            var iperf = new IPerf("iperf3", 100_000_000, 20_000_000);
            // On a machine whose culture writes decimals with a comma; iperf3 writes them with a dot.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.True(iperf.TryTestBandwidth(out var download, "127.0.0.1", IPerf.Protocol.TCP, IPerf.Direction.Download, 1, 0));
                Assert.EndsWith(" -R", download.Command);
                // One sample a second for the 20 second test.
                Assert.InRange(download.Bandwidths.Length, 19, 21);
                // Loopback stays under 100 Gbit/s; a rate misread as 301 for 30.1 would not.
                Assert.All(download.Bandwidths, x => Assert.InRange(x, 1, 99_999_999_999));

                // With the plan's limits set, UDP upload runs at the plan's 20 Mbit/s.
                Assert.True(iperf.TryTestBandwidth(out var upload, "127.0.0.1", IPerf.Protocol.UDP, IPerf.Direction.Upload, 1, 0, 1_000_000));
                Assert.Contains("-u -b 20000000", upload.Command);
                Assert.Single(upload.Bandwidths);
                Assert.Matches(@"^(19,[5-9]\d*|20(,\d+)?) Mbps$", upload.FormattedAverageBandwidth);
                Assert.NotNull(upload.CPUUsage);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void RefusedServerGivesIperfErrorText()
        {
            var iperf = new IPerf("iperf3", null, null);

            Assert.False(iperf.TryTestBandwidth(out var result, "127.0.0.3", IPerf.Protocol.TCP, IPerf.Direction.Download, 1, 0));
            Assert.False(result.WasSuccessful);
            Assert.Equal("unable to connect to server: Connection refused", result.ErrorMessage);
        }
    }
}
