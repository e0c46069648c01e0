/*
 * Builds the full results report and sends it, each step run as a BackgroundWorker through
 * CheckTests.RunWorker on a fresh window. The static Model is filled by hand first, since both
 * steps read their inputs from it and write the report path and HTML back to it. The compiled HTML
 * is then checked on disk for filled placeholders, every test section and the chart calls, and the
 * sent report is looked up in the folder named by RESULTS_DIR.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Cyrarel.Background;
using Cyrarel.Diagnostics;
using Cyrarel.Machine;
using Cyrarel.MVC;
using Cyrarel.Net;
using Cyrarel.Plans;
using IPerfWrapper;
using Xunit;

namespace Cyrarel.Tests
{
    /// <summary>
    /// Compiling the report and sending it to the results stand-in that test.sh starts.
    /// </summary>
    public class ReportTests
    {
        /// <summary>
        /// Makes a successful result whose per-second bandwidths, in bits per second, are the only
        /// values that vary.
        /// </summary>
        static IPerfResult Result(IPerf.Protocol protocol, IPerf.Direction direction, params long[] bandwidths)
        {
            return new IPerfResult("iperf3 output", true, "iperf3 -c 127.0.0.1", protocol, direction, "127.0.0.1", bandwidths, 5.5, "");
        }

        /// <summary>
        /// Each run gets its own shown view and controller, disposed afterwards, and returns the
        /// heading of the page the worker ends on.
        /// </summary>
        static string RunWorker(Func<Controller, System.ComponentModel.BackgroundWorker> worker)
        {
            using (var view = new View())
            {
                view.Show();
                return CheckTests.RunWorker(view, worker(new Controller(view)));
            }
        }

        [Fact]
        public void CompiledReportFillsEveryField()
        {
            // Model is static and shared with other tests, so every field the report reads is set
            // and each result list is cleared before adding.
            Model.TicketNumber = "T-200";
            Model.ContactEmail = "customer@home.example";
            Model.Plan = BroadbandPlans.Plans.First(x => x.DownloadBandwidth != null);
            Model.TCPDownloadBandwidth = Result(IPerf.Protocol.TCP, IPerf.Direction.Download, 90_000_000, 95_500_000);
            Model.TCPUploadBandwidth = Result(IPerf.Protocol.TCP, IPerf.Direction.Upload, 400_000);
            Model.UDPDownloadBandwidth = Result(IPerf.Protocol.UDP, IPerf.Direction.Download, 90_000_000);
            Model.UDPUploadBandwidth = Result(IPerf.Protocol.UDP, IPerf.Direction.Upload, 19_000_000);
            Model.RunningBlacklistedProcesses = new List<RunningProcessCollection>();
            Model.IncludePathping = true;
            Model.CustomServers = new[] { "localhost" };
            Model.PingTests.Clear();
            Model.PingTests.Add(NetworkTest.Ping("127.0.0.1", 1));
            Model.TracerouteTests.Clear();
            Model.TracerouteTests.Add(NetworkTest.Traceroute("127.0.0.1", 3));
            Model.PathPingTests.Clear();
            Model.PathPingTests.Add(new PathPingResult("127.0.0.1", "pathping output"));
            Model.CustomPingTests.Clear();
            Model.CustomPingTests.Add(NetworkTest.Ping("localhost", 1));

            // On a machine whose culture writes decimals with a comma, the chart script still gets dots.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("Your details", RunWorker(controller => new CompileResults(controller)));
            }
            finally
            {
                // Null restores the system culture for threads created afterwards.
                CultureInfo.DefaultThreadCurrentCulture = null;
            }

            var html = File.ReadAllText(Model.FullResultsPath);
            Assert.Equal(Model.FullResultsHTML, html);
            // The file name carries the ticket number followed by digits, underscores and dashes.
            Assert.Matches(@"Results_T-200_[\d_-]+\.html$", Model.FullResultsPath);
            // No leftover double brace means every template placeholder was filled.
            Assert.DoesNotContain("{{", html);
            Assert.Contains("<h4>Ping to 127.0.0.1</h4>", html);
            Assert.Contains("<h4>Traceroute to 127.0.0.1</h4>", html);
            Assert.Contains("pathping output", html);
            Assert.Contains("<h4>Ping to localhost</h4>", html);
            // Bandwidths are shown in Mbps, so 90_000_000 becomes 90 and 95_500_000 becomes 95.5,
            // with one label per sample and a trailing comma after each.
            Assert.Contains("drawChart('downloadChart', [90, 95.5], ['1 second', '2 seconds', ], 100, 50);", html);
            // The single 400_000 sample becomes 0.4 with one label.
            Assert.Contains("drawChart('uploadChart', [0.4], ['1 second', ], 1, 0.5);", html);
        }

        [Fact]
        public void SendResultsUploadsReportToResultsServer()
        {
            // A fresh ticket tells this upload apart from others already stored.
            var ticket = Guid.NewGuid().ToString("N");
            Model.TicketNumber = ticket;
            Model.ContactEmail = "customer@home.example";
            Model.FullResultsHTML = "<html>Report for " + ticket + "</html>";
            Model.FullResultsPath = Path.Combine(Path.GetTempPath(), "Results_" + ticket + ".html");

            Assert.Equal("Your details", RunWorker(controller => new SendResults(controller)));

            // Each stored upload is a folder holding id, email and the report under its own file
            // name; Single fails if no folder or several carry this ticket.
            var stored = Directory.GetDirectories(Environment.GetEnvironmentVariable("RESULTS_DIR"))
                .Single(x => File.Exists(Path.Combine(x, "id")) && File.ReadAllText(Path.Combine(x, "id")) == ticket);
            Assert.Equal("customer@home.example", File.ReadAllText(Path.Combine(stored, "email")));
            Assert.Equal(Model.FullResultsHTML, File.ReadAllText(Path.Combine(stored, "Results_" + ticket + ".html")));
        }
    }
}
