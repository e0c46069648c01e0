/*
 * Drives the wizard through its View and Controller: the details page's Next rule, the full test
 * with its failure and retry, and the test-mode rules on error pages. All tests share the static
 * Model, PATH, culture and config, so parallel runs are disabled for the whole assembly. Find is
 * the shared lookup every test class uses to reach controls by name. Private controller state and
 * an in-memory config property are set by reflection or directly, and the config is restored in a
 * finally block.
 */
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Cyrarel;
using Cyrarel.Configs;
using Cyrarel.Diagnostics;
using Cyrarel.Machine;
using Cyrarel.MVC;
using Cyrarel.Plans;
using Cyrarel.Servers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cyrarel.Tests
{
    public class WizardTests
    {
        /// <summary>
        /// Searches all nested controls; Single throws if the name is missing or used more than
        /// once.
        /// </summary>
        internal static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        [Fact]
        public void DetailsPageKeepsNextDisabledUntilTicketNumberAndEmailAreFilled()
        {
            // As at the program's start, before anything is entered.
            Model.TicketNumber = Model.ContactEmail = null;
            using (var view = new View())
            {
                view.Show();
                var next = Find<Button>(view, "next");
                // Clicking Next with both fields empty leaves the page as it is, and Next stays
                // disabled.
                next.PerformClick();
                Assert.False(next.Enabled);

                var ticketNumber = Find<TextBox>(view, "ticketNumber");
                var contactEmail = Find<TextBox>(view, "contactEmail");

                ticketNumber.Text = "T-100";
                Assert.False(next.Enabled);
                contactEmail.Text = "customer@home.example";
                // Next turns on only once both fields hold text, and the typed text reaches the
                // Model at once.
                Assert.True(next.Enabled);
                Assert.Equal("T-100", Model.TicketNumber);

                ticketNumber.Text = " ";
                // A ticket number of only whitespace counts as empty.
                Assert.False(next.Enabled);

                Find<Button>(view, "back").PerformClick();
                // Back leaves the details page, so its text boxes are gone from the window.
                Assert.Empty(view.Controls.Find("ticketNumber", true));
            }
        }

        [Fact]
        public void FullTestMeasuresChosenServerAndReplacesEarlierResults()
        {
            Model.Plan = BroadbandPlans.Plans.First(x => x.DownloadBandwidth != null);
            Model.TestingServer = IperfServers.AllServers[0];
            Model.CustomServers = new[] { "localhost" };
            Model.IncludePathping = false;
            Model.AutoTuningLevel = "normal";
            Model.CurrentActiveNIC = new NIC("lo", null, true, true);
            // Cleared so the checks at the end can only pass on results from this run.
            Model.TCPDownloadBandwidth = Model.UDPDownloadBandwidth = Model.TCPUploadBandwidth = Model.UDPUploadBandwidth = null;
            // Left from an earlier run.
            Model.PingTests.Add(new PingResult("stale.example", "", new Ping[0]));
            Model.Concerns.Add(new Analysis.Concern(Analysis.Severity.Notice, "stale"));

            using (var view = new View())
            {
                view.Show();
                var controller = new Controller(view);
                // Next from the applications check shows the test page and starts the full test on it.
                typeof(Controller).GetField("currentPageNumber", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, 4);
                // With no server marked as the default, "Auto select" throws: the failure page shows
                // the error, and Retry runs the test again once the settings are mended.
                var servers = (ServersConfigSection)ConfigurationManager.GetSection("ServersSection");
                // Single fails unless exactly one server is marked default; changing the
                // property's value alters only the loaded configuration, not the file.
                var isDefault = servers.Servers.OfType<ServerElement>().Single(x => x.IsDefault).ElementInformation.Properties["isDefault"];
                isDefault.Value = false;
                try
                {
                    // Next from the page set above starts the full test, which fails while no
                    // server is default.
                    Assert.Equal("Failure", CheckTests.WaitForOtherPage(view, controller.Next));
                    Assert.Contains("Default server missing from App.config.", Find<TextBox>(view, "details").Text);
                }
                finally
                {
                    // Restoring the mark before Retry lets Auto select pick a server.
                    isDefault.Value = true;
                }
                Assert.Equal("Compiling results...", CheckTests.WaitForOtherPage(view, controller.Retry));
                // Compiling and sending follow by themselves; they end before the window closes.
                CheckTests.WaitForOtherPage(view, () => { });
                CheckTests.WaitForOtherPage(view, () => { });
            }

            // Auto select was replaced by the concrete server chosen for the run.
            Assert.NotEqual("Auto select", Model.TestingServer.Name);
            Assert.All(new[] { Model.TCPDownloadBandwidth, Model.UDPDownloadBandwidth, Model.TCPUploadBandwidth, Model.UDPUploadBandwidth }, x => Assert.True(x.WasSuccessful));
            // Only the default server and the custom server were tested, so the stale entry was
            // dropped.
            Assert.Equal(new[] { "127.0.0.1", "localhost" }, Model.PingTests.Select(x => x.Host));
            Assert.Equal(new[] { "127.0.0.1", "localhost" }, Model.TracerouteTests.Select(x => x.Host));
            Assert.Equal("localhost", Assert.Single(Model.CustomPingTests).Host);
            Assert.Equal("localhost", Assert.Single(Model.CustomTracerouteTests).Host);
            // The earlier concern was also cleared by the new run.
            Assert.DoesNotContain(Model.Concerns, x => x.Message == "stale");
        }

        [Fact]
        public void TestModeGoesOnFromOfflinePageButNotFromIperfError()
        {
            Model.TestMode = true;
            try
            {
                using (var view = new View())
                {
                    view.Show();
                    var controller = new Controller(view);
                    var next = Find<Button>(view, "next");
                    // In test mode the offline page still lets the user go on.
                    controller.DisplayErrorPage(Globals.ErrorCode.Offline);
                    Assert.True(next.Visible && next.Enabled);
                    controller.DisplayErrorPage(Globals.ErrorCode.IPerfError, "unable to connect to server");
                    // An iperf error hides Next even in test mode.
                    Assert.False(next.Visible);
                }
            }
            finally
            {
                // Reset so other tests run outside test mode.
                Model.TestMode = false;
            }
        }
    }
}
