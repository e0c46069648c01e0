/*
 * Tests the ping and traceroute parsing and the connection and running-program checks that come
 * before the full test. Ping and traceroute run against this machine, against an unresolvable
 * name, and through a shell script named cmd put first on PATH that prints fixed Windows-style
 * output. Each wizard check runs as a BackgroundWorker on a shown View, and WaitForOtherPage polls
 * until the heading changes, so the returned heading tells which page the check chose. PATH, a
 * private static field of NetworkStatus and a spawned process are each changed for one test and
 * restored in finally blocks.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Cyrarel.Background;
using Cyrarel.Diagnostics;
using Cyrarel.MVC;
using Xunit;

namespace Cyrarel.Tests
{
    /// <summary>
    /// The checks before the full test, through the Windows shell stand-in on PATH.
    /// </summary>
    public class CheckTests
    {
        /// <summary>
        /// Reads the single control named heading anywhere in the view; Find throws if there is
        /// none or more than one.
        /// </summary>
        internal static string Heading(View view) => WizardTests.Find<Label>(view, "heading").Text;

        /// <summary>
        /// The worker's own page change is what ends the wait, so the returned heading is the page
        /// it chose.
        /// </summary>
        internal static string RunWorker(View view, BackgroundWorker worker) => WaitForOtherPage(view, worker.RunWorkerAsync);

        /// <summary>
        /// Starts a step and pumps the window's messages until a page other than the one it shows is shown.
        /// </summary>
        internal static string WaitForOtherPage(View view, Action start)
        {
            // The baseline heading is read after start returns, so a page shown synchronously by
            // start becomes the baseline and the loop waits for the change after it.
            start();
            var heading = Heading(view);
            // DoEvents lets work posted to the window's thread, such as a page change, run between
            // 20 ms sleeps; after four minutes the loop gives up and the unchanged heading is
            // returned, failing the caller's assertion instead of hanging.
            for (var deadline = DateTime.Now.AddMinutes(4); Heading(view) == heading && DateTime.Now < deadline; Thread.Sleep(20))
                Application.DoEvents();
            return Heading(view);
        }

        [Fact]
        public void PingAndTracerouteToThisMachineSucceed()
        {
            // Asks for two pings, which the count of successful pings below must match.
            var ping = NetworkTest.Ping("127.0.0.1", 2);
            Assert.Equal("127.0.0.1", ping.Destination);
            Assert.Equal(2, ping.NumberOfSuccessfulPings);
            Assert.False(ping.Failed);
            // Loopback answers in under a millisecond, kept as a "<1" marker.
            Assert.Equal("<1 ms", ping.Pings[0].FormattedLatency);
            // Sub-millisecond replies are expected to average to 1, not 0.
            Assert.Equal(1, ping.AverageLatency);

            // Traceroute by name must report the resolved address as its destination and as the
            // last hop.
            var trace = NetworkTest.Traceroute("localhost", 5);
            Assert.Equal("127.0.0.1", trace.Destination);
            Assert.False(trace.Failed);
            Assert.Equal("127.0.0.1", trace.Hops.Last().HostIP);
            Assert.Equal(3, trace.Hops[0].Latencies.Length);
        }

        [Fact]
        public void PingAndTracerouteReadTimesOfAnyLengthAndUnreachableReplies()
        {
            // A shell that answers ping and tracert as over a real line, put first on PATH.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            var cmd = Path.Combine(folder.FullName, "cmd");
            // When the second argument is ping the script prints one unreachable reply and one
            // 12ms reply; otherwise it prints a trace with a sub-millisecond hop, a timed-out
            // probe and two hops that report unreachable; the quoted EOF stops the shell from
            // expanding anything in the text.
            File.WriteAllText(cmd, "#!/bin/sh\nif [ \"$2\" = ping ]; then cat <<'EOF'\nPinging nas.home.example [192.168.1.20] with 32 bytes of data:\n" +
                "Reply from 192.168.1.5: Destination host unreachable.\nReply from 192.168.1.20: bytes=32 time=12ms TTL=64\nEOF\n" +
                "else cat <<'EOF'\nTracing route to example.net [93.184.216.34]\nover a maximum of 25 hops:\n\n" +
                "  1    <1 ms    <1 ms    <1 ms  192.168.1.1\n  2    12 ms    11 ms    13 ms  core1.isp.example [203.0.113.1]\n" +
                "  3    25 ms     *       27 ms  93.184.216.34\n  4  203.0.113.9  reports: Destination host unreachable.\n" +
                "  5  203.0.113.9  reports: Destination net unreachable.\n\nTrace complete.\nEOF\nfi\n");
            // The script must be executable before PATH can lead to it, and waiting ensures the
            // mode is set first.
            Process.Start("chmod", "+x " + cmd).WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            // Prepended with the colon separator so this cmd is found before any other on PATH.
            Environment.SetEnvironmentVariable("PATH", folder.FullName + ":" + path);
            try
            {
                var ping = NetworkTest.Ping("nas.home.example");
                // An unreachable reply keeps its whole line as the latency text, while time=12ms
                // becomes 12 ms.
                Assert.Equal(new[] { "Reply from 192.168.1.5: Destination host unreachable.", "12 ms" }, ping.Pings.Select(x => x.FormattedLatency));

                var trace = NetworkTest.Traceroute("example.net");
                Assert.Equal("93.184.216.34", trace.Destination);
                // Per hop, <1 ms is read as -1, an asterisk as an empty entry, so 25 ms * 27 ms
                // gives 25,,27; hops that only report an error have three empty latencies and an
                // empty host, giving ",, ".
                Assert.Equal(new[] { "-1,-1,-1 192.168.1.1", "12,11,13 core1.isp.example [203.0.113.1]", "25,,27 93.184.216.34", ",, ", ",, " },
                    trace.Hops.Select(x => string.Join(",", x.Latencies) + " " + x.Host));
                // The error text is what follows the hop number, with its double space kept.
                Assert.Equal(new[] { "203.0.113.9  reports: Destination host unreachable.", "203.0.113.9  reports: Destination net unreachable." },
                    trace.Hops.Skip(3).Select(x => x.ErrorMessage));
            }
            finally
            {
                // Restored so later tests run the real commands again.
                Environment.SetEnvironmentVariable("PATH", path);
                folder.Delete(true);
            }
        }

        [Fact]
        public void NameThatDoesNotResolveFailsPingAndTraceroute()
        {
            // Names under .invalid are reserved and never resolve.
            var ping = NetworkTest.Ping("no-such-host.invalid");
            Assert.True(ping.Failed);
            Assert.Empty(ping.Pings);
            Assert.Equal("Ping request could not find host no-such-host.invalid. Please check the name and try again.", ping.ErrorMessage);

            var trace = NetworkTest.Traceroute("no-such-host.invalid");
            Assert.True(trace.Failed);
            Assert.Equal("Unable to resolve target system name no-such-host.invalid.", trace.ErrorMessage);
        }

        [Fact]
        public void ConnectionCheckGoesOnWhenOnlineAndShowsOfflinePageOtherwise()
        {
            using (var view = new View())
            {
                view.Show();
                var controller = new Controller(view);
                // With a working connection the check moves straight on to the details page.
                Assert.Equal("Your details", RunWorker(view, new WiFiAndOncyraRel(controller)));

                // The private static list is read by reflection; swapping in four .invalid names,
                // which cannot resolve, makes the same check report offline.
                var testIPs = typeof(NetworkStatus).GetField("testIPs", BindingFlags.NonPublic | BindingFlags.Static);
                var shipped = testIPs.GetValue(null);
                testIPs.SetValue(null, new[] { "a.invalid", "b.invalid", "c.invalid", "d.invalid" });
                try
                {
                    Assert.Equal("You are currently offline", RunWorker(view, new WiFiAndOncyraRel(controller)));
                }
                finally
                {
                    // Put back even if the assertion fails, since other tests rely on the check
                    // passing.
                    testIPs.SetValue(null, shipped);
                }
            }
        }

        [Fact]
        public void BlacklistCheckListsRunningProgramAndClosesIt()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            var program = Path.Combine(folder.FullName, "qbittorrent");
            // A copy of sleep named qbittorrent gives a running process with that name for 60
            // seconds, which the check must list as blacklisted.
            File.Copy("/bin/sleep", program);
            var blacklisted = Process.Start(program, "60");
            try
            {
                using (var view = new View())
                {
                    view.Show();
                    var controller = new Controller(view);
                    Assert.Equal("Programs are running that slow the test", RunWorker(view, new SystemInfoTest(controller)));
                    var listed = WizardTests.Find<ListView>(view, "processes").Items.Cast<ListViewItem>().Single();
                    // The row holds the program name and the count of its running instances, here
                    // one.
                    Assert.Equal(new[] { "qbittorrent", "1" }, listed.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text));

                    WizardTests.Find<Button>(view, "closePrograms").PerformClick();
                    // Clicking the button must end the process within five seconds, after which
                    // the same check moves on to the details page.
                    Assert.True(blacklisted.WaitForExit(5000));
                    Assert.Equal("Your details", RunWorker(view, new SystemInfoTest(controller)));
                }
            }
            finally
            {
                // Killed only if closing failed, so the temporary folder can be removed.
                if (!blacklisted.HasExited) blacklisted.Kill();
                folder.Delete(true);
            }
        }
    }
}
