/*
 * Background workers that each run one stage of a connection check off the UI thread and then hand
 * control to the Controller, either with Next() or with DisplayErrorPage and an ErrorCode.
 * WiFiAndOncyraRel, NICSpeedTest and SystemInfoTest gather facts into the shared static Model or
 * private flags. FullConnectionTest runs the bandwidth, ping, traceroute, pathping and analysis
 * steps, writing results and concerns into Model, and SendResults uploads the finished HTML
 * report. In each worker the DoWork handler does the work and records its outcome, and the
 * RunWorkerCompleted handler reads that outcome to choose the next page, so outcomes must be set
 * before DoWork returns. Stages share data through Model: the analysis reads Model.AutoTuningLevel
 * stored by SystemInfoTest and Model.CurrentActiveNIC stored by NICSpeedTest.
 */
using Cyrarel.Machine;
using Cyrarel.MVC;
using Cyrarel.MVC.Pages;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using static Cyrarel.Globals;

namespace Cyrarel.Background
{
    /// <summary>
    /// Runs the bandwidth, ping/route and analysis steps on a worker thread, then either advances
    /// or shows the iPerf error page, or the failure page when a step throws; any failed step
    /// stops the later ones.
    /// </summary>
    class FullConnectionTest : BackgroundWorker
    {
        readonly Controller controller;
        readonly TestRunningPage page;
        /// <summary>
        /// Starts true so that only a failed iPerf step sends the user to the iPerf error page;
        /// terminal and analysis steps always return true.
        /// </summary>
        bool iPerfWasSuccessful = true;
        string errorMessage = "";

        public FullConnectionTest(Controller controller, TestRunningPage page)
        {
            this.controller = controller;
            this.page = page;


            // DoWork runs on a thread-pool thread. RunWorkerCompleted is raised back on the thread
            // that started the worker when it has a synchronization context, so the Controller
            // calls in TestCompleted run there.
            DoWork += DoTest;
            RunWorkerCompleted += TestCompleted;
        }

        void DoTest(object sender, DoWorkEventArgs e)
        {
            Model.TestStart = DateTime.Now;
            // A new run replaces the results and concerns of any earlier one.
            Model.PingTests.Clear();
            Model.TracerouteTests.Clear();
            Model.PathPingTests.Clear();
            Model.CustomPingTests.Clear();
            Model.CustomTracerouteTests.Clear();
            Model.CustomPathPingTests.Clear();
            Model.Concerns.Clear();

            if (!TryDoIPerfTests()) return;
            if (!TryDoTerminalTests()) return;
            if (!TryDoAnalysis()) return;


            // The blacklisted-process list is read again after the analysis, so Model ends up with
            // this final snapshot. The concern added in TryDoAnalysis reflects the earlier read.
            page.BottomText = "Performing final checks...";
            Model.RunningBlacklistedProcesses = SystemInfo.GetRunningBlacklistedProcesses();
            // Progress steps add up as follows: five from the iPerf stage, two or three per preset
            // site, three per custom server, and one here. Two preset sites with pathping and no
            // custom servers give 5 + 6 + 1 = 12, which equals PROGRESSBAR_MAXIMUM.
            page.StepProgressBar();


            // TestEnd is set only when every step finishes. An early return from an iPerf failure
            // leaves it unchanged.
            Model.TestEnd = DateTime.Now;
        }

        void TestCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An iPerf failure shows the iPerf error page, and an exception thrown in DoTest the
            // failure page with it.
            if (iPerfWasSuccessful && e.Error == null)
            {
                controller.Next();
                return;
            }

            // The bar is reset before either error page is shown, so a retry starts from zero.
            page.ResetProgressBar();
            if (e.Error != null)
            {
                controller.DisplayErrorPage(ErrorCode.GeneralFailure, e.Error.Message, e.Error);
                return;
            }

            // errorMessage holds the ErrorMessage of whichever of the four iPerf runs failed
            // first.
            StringBuilder message = new StringBuilder();
            message.AppendLine("The bandwidth test failed because of the following error:");
            message.AppendLine();
            message.AppendLine(errorMessage);
            message.AppendLine();
            message.AppendLine("Please try again later. If you continue to see this message, please contact your service provider.");

            controller.DisplayErrorPage(ErrorCode.IPerfError, message.ToString());
        }

        bool TryDoIPerfTests()
        {
            // If default "Auto Select" for testing server is selected benchmark all servers
            page.BottomText = "Finding best test server...";
            // The comparison is exact and case-sensitive against "Auto select". Any other name
            // keeps the chosen server. Either way the step advances the bar once.
            if (Model.TestingServer.Name == "Auto select") Model.TestingServer = Servers.IperfServers.FindBestServer();
            page.StepProgressBar();


            page.BottomText = "Testing download bandwidth...";
            // One IPerf instance is built from the plan's download and upload bandwidths and
            // reused for all four runs.
            IPerfWrapper.IPerf iperf = new IPerfWrapper.IPerf(GetIPerfBinaryPath(), Model.Plan.DownloadBandwidth, Model.Plan.UploadBandwidth);
            // On failure the out result is still read, for its ErrorMessage, and the method
            // returns at once, so the later runs never start.
            if (iperf.TryTestBandwidth(out IPerfWrapper.IPerfResult downloadTCPResult, Model.TestingServer.Url, IPerfWrapper.IPerf.Protocol.TCP, IPerfWrapper.IPerf.Direction.Download, 3, 10000))
            {
                Model.TCPDownloadBandwidth = downloadTCPResult;
                page.StepProgressBar();
            }
            else
            {
                iPerfWasSuccessful = false;
                errorMessage = downloadTCPResult.ErrorMessage;
                return false;
            }


            // The UDP download run is given the TCP download's measured average as its target
            // rate. For that reason it must follow a successful TCP download.
            double targetUDPDownloadBandwidth = downloadTCPResult.AverageBandwidth;
            if (iperf.TryTestBandwidth(out IPerfWrapper.IPerfResult downloadUDPResult, Model.TestingServer.Url, IPerfWrapper.IPerf.Protocol.UDP, IPerfWrapper.IPerf.Direction.Download, 3, 10000, targetUDPDownloadBandwidth))
            {
                Model.UDPDownloadBandwidth = downloadUDPResult;
                page.StepProgressBar();
            }
            else
            {
                iPerfWasSuccessful = false;
                errorMessage = downloadUDPResult.ErrorMessage;
                return false;
            }

            page.BottomText = "Testing upload bandwidth...";
            if (iperf.TryTestBandwidth(out IPerfWrapper.IPerfResult uploadTCPResult, Model.TestingServer.Url, IPerfWrapper.IPerf.Protocol.TCP, IPerfWrapper.IPerf.Direction.Upload, 3, 10000))
            {
                Model.TCPUploadBandwidth = uploadTCPResult;
                page.StepProgressBar();
            }
            else
            {
                iPerfWasSuccessful = false;
                errorMessage = uploadTCPResult.ErrorMessage;
                return false;
            }


            // In the same way, the upload UDP target comes from the TCP upload average just
            // measured.
            double targetUDPUploadBandwidth = uploadTCPResult.AverageBandwidth;
            if (iperf.TryTestBandwidth(out IPerfWrapper.IPerfResult uploadUDPResult, Model.TestingServer.Url, IPerfWrapper.IPerf.Protocol.UDP, IPerfWrapper.IPerf.Direction.Upload, 3, 10000, targetUDPUploadBandwidth))
            {
                Model.UDPUploadBandwidth = uploadUDPResult;
                page.StepProgressBar();
            }
            else
            {
                iPerfWasSuccessful = false;
                errorMessage = uploadUDPResult.ErrorMessage;
                return false;
            }

            return true;
        }


        /// <summary>
        /// Results are appended in site order. Preset sites come from the PingSitesSection
        /// configuration, and each site is pinged, traced and optionally pathpinged before the next
        /// one starts.
        /// </summary>
        bool TryDoTerminalTests()
        {
            // Do preset terminal tests
            var pingsServerConfig = ConfigurationManager.GetSection("PingSitesSection") as Configs.PingSitesConfigSection;
            // OfType skips any configuration element that is not a SiteElement. If the section is
            // absent, the as-cast yields null and reading Servers throws, which ends the run on
            // the failure page through e.Error.
            IEnumerable<(string Name, string Url)> sites = pingsServerConfig.Servers.OfType<Configs.SiteElement>().Select(x => (x.Name, x.Url));
            foreach ((string Name, string Url) in sites)
            {
                page.BottomText = $"Pinging {Name}...";
                Model.PingTests.Add(Diagnostics.NetworkTest.Ping(Url));
                page.StepProgressBar();


                page.BottomText = $"Tracing route to {Name}...";
                Model.TracerouteTests.Add(Diagnostics.NetworkTest.Traceroute(Url));
                page.StepProgressBar();


                // Pathping runs for preset sites only when IncludePathping is set, while custom
                // servers below always get all three tests.
                if (Model.IncludePathping)
                {
                    page.BottomText = $"Pathpinging {Name}...";
                    Model.PathPingTests.Add(Diagnostics.NetworkTest.Pathping(Url));
                    page.StepProgressBar();
                }
            }


            // Do custom terminal tests
            if (Model.IncludeCustomServers)
            {
                // Custom entries are used exactly as stored, as both the label and the target.
                // Duplicates are tested again.
                foreach (string customServer in Model.CustomServers)
                {
                    page.BottomText = $"Pinging {customServer}...";
                    Model.CustomPingTests.Add(Diagnostics.NetworkTest.Ping(customServer));
                    page.StepProgressBar();


                    page.BottomText = $"Tracing route to {customServer}...";
                    Model.CustomTracerouteTests.Add(Diagnostics.NetworkTest.Traceroute(customServer));
                    page.StepProgressBar();


                    page.BottomText = $"Pathpinging {customServer}...";
                    Model.CustomPathPingTests.Add(Diagnostics.NetworkTest.Pathping(customServer));
                    page.StepProgressBar();
                }
            }

            return true;
        }


        /// <summary>
        /// Concerns are appended in a fixed order: auto-tuning, blacklisted programs, WiFi, NIC,
        /// then gateway. The gateway check reads the first preset traceroute, so it needs at least
        /// one configured site. With none, First throws and the failure page is shown.
        /// </summary>
        bool TryDoAnalysis()
        {
            // If AutoTuning is not normal add to concerns
            if (Model.AutoTuningLevel != "normal" && Model.AutoTuningLevel != "N/A") Model.Concerns.Add(new Diagnostics.Analysis.Concern(Diagnostics.Analysis.Severity.Alert, "The auto-tuning level is not set to normal. This means that Windows will not be able to properly calculate the correct TCP rates and will most likely slow down your Internet speeds."));
            


            // Test if we're connected by wifi
            Model.RunningBlacklistedProcesses = SystemInfo.GetRunningBlacklistedProcesses();
            // SystemInfoTest has already refused to continue while blacklisted programs were
            // running, so any entry found at this point appeared after that check.
            if (Model.RunningBlacklistedProcesses.Count > 0) Model.Concerns.Add(new Diagnostics.Analysis.Concern(Diagnostics.Analysis.Severity.Alert, "One or more of the blacklisted programs was reopened during the test."));
            // The WiFi state is read again here because WiFiAndOncyraRel only checked it before
            // the test started.
            if (Diagnostics.NetworkStatus.ConnectedByWiFi) Model.Concerns.Add(new Diagnostics.Analysis.Concern(Diagnostics.Analysis.Severity.Alert, "Your computer connected to WiFi during the test. WiFi speeds will always be slower than an Ethernet connection."));


            // Analyse the NIC for concerns
            if (Diagnostics.Analysis.AnalyseNIC(Model.CurrentActiveNIC, Model.Plan, out List<Diagnostics.Analysis.Concern> nicConcerns)) Model.Concerns.AddRange(nicConcerns);

            
            // Check default gateway for concerns
            if (Diagnostics.Analysis.AnalyseTraceToDefaultGateway(Model.TracerouteTests.First(), out List<Diagnostics.Analysis.Concern> tracertConcerns)) Model.Concerns.AddRange(tracertConcerns);

            return true;
        }


        string GetIPerfBinaryPath()
        {
            // The path is resolved against the process's current working directory, which can
            // differ from the executable's folder when the program is launched from elsewhere.
            return Path.Combine(Directory.GetCurrentDirectory(), "iperf3.exe");
        }
    }

    /// <summary>
    /// Uploads the HTML results report as a multipart form with the contact email and ticket
    /// number, then advances or shows the send-failure page.
    /// </summary>
    public class SendResults : BackgroundWorker
    {
        readonly Controller controller;
        bool sendFailed = false;
        string errorMessage = "";

        public SendResults(Controller controller)
        {
            this.controller = controller;


            DoWork += DoSend;
            RunWorkerCompleted += Sent;
        }

        /// <summary>
        /// Every exception, including a non-success HTTP status turned into HttpRequestException,
        /// is caught here and turned into sendFailed and errorMessage. For this reason Sent checks
        /// only the flag and not e.Error.
        /// </summary>
        void DoSend(object sender, DoWorkEventArgs e)
        {
            try
            {
                byte[] fileByteArray = Encoding.UTF8.GetBytes(Model.FullResultsHTML);
                // Only the file name part of FullResultsPath is sent, as the form file's name. The
                // content itself comes from FullResultsHTML in memory, not from disk.
                string fileName = Path.GetFileName(Model.FullResultsPath);


                using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
                {
                    // The server reads the form fields by the names key, email, id and file.
                    var formData = new System.Net.Http.MultipartFormDataContent
                    {
                        { new System.Net.Http.StringContent("YOUR_UPLOAD_KEY"), "key" },
                        { new System.Net.Http.StringContent(Model.ContactEmail), "email" },
                        { new System.Net.Http.StringContent(Model.TicketNumber), "id" },
                        { new System.Net.Http.ByteArrayContent(fileByteArray, 0, fileByteArray.Length), "file", fileName }
                    };
                    // Result blocks this worker thread until the POST completes, which keeps the
                    // UI responsive while DoSend waits.
                    using (var response = client.PostAsync("http://results.example/app/uploadresults.php", formData)) if (!response.Result.IsSuccessStatusCode) throw new System.Net.Http.HttpRequestException(response.Result.ReasonPhrase);
                }
            }
            catch (Exception ex)
            {
                sendFailed = true;
                StringBuilder message = new StringBuilder();
                message.AppendLine("Could not send results because of the following error:");
                message.AppendLine();
                message.AppendLine(ex.Message);
                errorMessage = message.ToString();
            }
        }

        void Sent(object sender, RunWorkerCompletedEventArgs e)
        {
            if (sendFailed)
            {
                controller.DisplayErrorPage(ErrorCode.SendFailed, errorMessage);
                return;
            }

            controller.Next();
        }
    }

    /// <summary>
    /// Pre-test gate that checks connectivity and the link type before any measurements run.
    /// </summary>
    public class WiFiAndOncyraRel : BackgroundWorker
    {
        readonly Controller controller;
        bool connectedByWiFi = false;
        bool isOnline = true;



        public WiFiAndOncyraRel(Controller controller)
        {
            this.controller = controller;

            DoWork += DoTest;
            RunWorkerCompleted += TestCompleted;
        }

        void DoTest(object sender, DoWorkEventArgs e)
        {
            isOnline = Diagnostics.NetworkStatus.IsOnline();
            connectedByWiFi = Diagnostics.NetworkStatus.ConnectedByWiFi;
        }

        /// <summary>
        /// The checks run in priority order: an exception first, then offline, then WiFi. An
        /// offline machine therefore shows the offline page even if it is also on WiFi.
        /// </summary>
        void TestCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                controller.DisplayErrorPage(ErrorCode.GeneralFailure, e.Error.Message, e.Error);
                return;
            }
            if (!isOnline){
                controller.DisplayErrorPage(ErrorCode.Offline);
                return;
            }
            if (connectedByWiFi)
            {
                controller.DisplayErrorPage(ErrorCode.ConnectedByWiFi);
                return;
            }
            controller.Next();
        }
    }

    /// <summary>
    /// Records the active network adapter in Model and blocks the test when that adapter's link
    /// speed is below the plan's download bandwidth.
    /// </summary>
    public class NICSpeedTest : BackgroundWorker
    {
        readonly Controller controller;
        bool nicTooSlow;

        public NICSpeedTest(Controller controller)
        {
            this.controller = controller;

            DoWork += DoTest;
            RunWorkerCompleted += TestCompleted;
        }

        void DoTest(object sender, DoWorkEventArgs e)
        {
            Model.CurrentActiveNIC = SystemInfo.CurrentActiveNIC;
            // The values are compared as raw numbers, so both must use the same unit. An unknown
            // speed becomes long.MaxValue and a missing plan bandwidth becomes 0, and either case
            // passes. For example, a speed of 100000000 against a plan of 500000000 sets
            // nicTooSlow.
            nicTooSlow = (long)(Model.CurrentActiveNIC.Speed ?? long.MaxValue) < Model.Plan.DownloadBandwidth.GetValueOrDefault();
        }

        void TestCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                controller.DisplayErrorPage(ErrorCode.GeneralFailure, e.Error.Message, e.Error);
                return;
            }
            if (nicTooSlow)
            {
                controller.DisplayErrorPage(ErrorCode.NICTooSlow);
                return;
            }
            controller.Next();
        }
    }

    public class SystemInfoTest : BackgroundWorker
    {
        readonly Controller controller;

        public SystemInfoTest(Controller controller)
        {
            this.controller = controller;

            DoWork += DoTest;
            RunWorkerCompleted += TestCompleted;
        }

        /// <summary>
        /// The auto-tuning level stored here is what TryDoAnalysis later compares with "normal" and
        /// "N/A".
        /// </summary>
        void DoTest(object sender, DoWorkEventArgs e)
        {
            Model.AutoTuningLevel = SystemInfo.AutoTuningLevel;
            Model.RunningBlacklistedProcesses = SystemInfo.GetRunningBlacklistedProcesses();
        }

        void TestCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The branch depends only on Model, which DoTest filled in with the current
            // blacklisted-process list.
            if (Model.BlacklistedProcessesRunning) controller.DisplayErrorPage(ErrorCode.BlacklistedProcessesRunning);
            else controller.Next();
        }
    }

}
