/*
 * Builds the HTML results report on a background thread. It loads an embedded template, fills each
 * {{placeholder}} with values read from Model, SystemInfo, NetworkStatus and Analysis, keeps the
 * finished page in Model.FullResultsHTML, and writes it to a timestamped file in the temp folder,
 * storing that path in Model.FullResultsPath. DoCompile runs as the DoWork handler and calls the
 * Generate*HTML helpers for repeated sections, and GetMaxYValue and GetYAxisStepSize for the chart
 * scales. Any exception is caught inside DoCompile and recorded in three fields, which
 * CompileCompleted reads afterwards to send the controller either to the error page or to the next
 * step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Cyrarel.Diagnostics;
using static Cyrarel.Diagnostics.Analysis;
using Cyrarel.Machine;
using Cyrarel.MVC;

namespace Cyrarel.Background
{
    /// <summary>
    /// A BackgroundWorker that wires its own DoWork and RunWorkerCompleted handlers, so a caller
    /// only constructs it and calls RunWorkerAsync; nothing starts before that call.
    /// </summary>
    class CompileResults : BackgroundWorker
    {
        /// <summary>
        /// Used only in CompileCompleted, after the work has finished, to move to the error page or
        /// the next step.
        /// </summary>
        private readonly Controller controller;
        /// <summary>
        /// Set by DoCompile's catch block and read by CompileCompleted, which runs after DoWork
        /// returns, so the write always happens before the read.
        /// </summary>
        private bool compileFailed = false;
        private string errorMessage = "";
        /// <summary>
        /// Kept with the message so the error page receives the full exception, including its type
        /// and stack trace.
        /// </summary>
        private Exception exception;

        public CompileResults(Controller controller)
        {
            this.controller = controller;

            // Both handlers are attached here, once, so running the same instance again would
            // reuse fields that a failed earlier run left set.
            this.DoWork += this.DoCompile;
            this.RunWorkerCompleted += this.CompileCompleted;
        }

        /// <summary>
        /// Runs on a thread-pool thread. Every exception is caught here, so e.Error in the
        /// completed handler stays null and the outcome travels through compileFailed instead.
        /// </summary>
        private void DoCompile(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Get the template, which is stored as a resource
                StringBuilder template = new StringBuilder();
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                // Single throws when no resource name, or more than one, ends in "template.html";
                // that exception is caught below and shown on the error page.
                string resourceName = assembly.GetManifestResourceNames().Single(str => str.EndsWith("template.html"));

                using (System.IO.Stream stream = assembly.GetManifestResourceStream(resourceName))
                using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                {
                    template.Append(reader.ReadToEnd());
                }

                // Get the model
                var nic = SystemInfo.CurrentActiveNIC;
                var processor = SystemInfo.Processor;
                // The plan and the four bandwidth results are read once here and reused below for
                // both the text fields and the performance ratings.
                var plan = Model.Plan;
                var tcpDownload = Model.TCPDownloadBandwidth;
                var tcpUpload = Model.TCPUploadBandwidth;
                var udpDownload = Model.UDPDownloadBandwidth;
                var udpUpload = Model.UDPUploadBandwidth;

                // Replace all the fields in the template
                template.Replace("{{version}}", Model.Version);
                template.Replace("{{plan}}", plan.Name);
                template.Replace("{{os}}", SystemInfo.OperatingSystem);
                template.Replace("{{cpuName}}", processor.Name);
                template.Replace("{{cpuNumOfCores}}", processor.NumberOfCores.ToString());
                template.Replace("{{totalPhysicalRAM}}", SystemInfo.Memory.FormattedTotalPhysicalMemory);
                template.Replace("{{freePhysicalRAM}}", SystemInfo.Memory.FormattedFreePhysicalMemory);
                template.Replace("{{totalVirtualRAM}}", SystemInfo.Memory.FormattedTotalVirtualMemory);
                template.Replace("{{freeVirtualRAM}}", SystemInfo.Memory.FormattedFreeVirtualMemory);
                template.Replace("{{cpuUsageTcpDown}}", tcpDownload.FormattedCPUUsage);
                template.Replace("{{cpuUsageTcpUp}}", tcpUpload.FormattedCPUUsage);
                // Values that may contain user input or command output go through Html, so
                // characters such as < or & show as text instead of breaking the page's markup.
                template.Replace("{{ticketNumber}}", Html(Model.TicketNumber));
                template.Replace("{{contactEmail}}", Html(Model.ContactEmail));
                template.Replace("{{testStart}}", Model.TestStart.ToString());
                template.Replace("{{testEnd}}", Model.TestEnd.ToString());
                template.Replace("{{pcMake}}", SystemInfo.Manufacturer);
                template.Replace("{{pcModel}}", SystemInfo.Model);
                template.Replace("{{ip}}", Html(NetworkStatus.GetWANIPAddress()));
                template.Replace("{{ipConfig}}", Html(NetworkStatus.GetIPConfig()));

                // Spaces become '+' because that is how a space is written in a URL query string;
                // for example, a name with three words gives "Word1+Word2+Word3".
                string cpuUrl = "https://www.cpubenchmark.net/cpu.php?cpu=" + processor.Name.Replace(" ", "+");
                template.Replace("{{cpuUrl}}", cpuUrl);

                // The issues table is built from Model.Concerns, highest severity first; see
                // GenerateIssuesHTML.
                template.Replace("{{issues}}", GenerateIssuesHTML());

                // Calculate the performances
                var nicPerformance = Analysis.GetNICPerformance(nic, plan);
                var autoTuningLevel = SystemInfo.AutoTuningLevel;

                // The string comparisons are exact and case-sensitive: "normal" rates Good, "N/A"
                // rates Unknown, and every other level, including an empty one, rates Bad.
                string autoTuningValue = "Bad";
                if (autoTuningLevel == "normal")
                    autoTuningValue = "Good";
                else if (autoTuningLevel =="N/A")
                    autoTuningValue = "Unknown";

                template.Replace("{{autoTuningValue}}", autoTuningValue);
                template.Replace("{{autoTuningLevel}}", autoTuningLevel);
                template.Replace("{{nicSpeed}}", nic.FormattedSpeed);
                // The rating's ToString gives its name, for example an enum member name, which the
                // template shows as the NIC value.
                template.Replace("{{nicValue}}", nicPerformance.ToString());
                template.Replace("{{nics}}", GenerateNICsHTML());

                // Download and upload are rated against the same NIC and plan, so they differ only
                // by the measured bandwidth result passed in.
                var tcpDownloadPerformance = Analysis.GetBandwidthPerformance(nic, plan, tcpDownload);
                var tcpUploadPerformance = Analysis.GetBandwidthPerformance(nic, plan, tcpUpload);

                template.Replace("{{tcpDownBandwidth}}", tcpDownload.FormattedAverageBandwidth);
                template.Replace("{{tcpDownValue}}", tcpDownloadPerformance.ToString());
                template.Replace("{{tcpUpBandwidth}}", tcpUpload.FormattedAverageBandwidth);
                template.Replace("{{tcpUpValue}}", tcpUploadPerformance.ToString());
                template.Replace("{{testingServer}}", Html(tcpDownload.Server));
                template.Replace("{{tcpDownCommand}}", Html(tcpDownload.Command));
                template.Replace("{{tcpDownOutput}}", Html(tcpDownload.Results));
                template.Replace("{{tcpUpCommand}}", Html(tcpUpload.Command));
                template.Replace("{{tcpUpOutput}}", Html(tcpUpload.Results));
                template.Replace("{{udpDownCommand}}", Html(udpDownload.Command));
                template.Replace("{{udpDownOutput}}", Html(udpDownload.Results));
                template.Replace("{{udpUpCommand}}", Html(udpUpload.Command));
                template.Replace("{{udpUpOutput}}", Html(udpUpload.Results));

                // Download chart
                double[] downloadBandwidths = tcpDownload.Bandwidths.Select(x => ConvertToMbps(x)).ToArray();
                // Values are written with a dot decimal separator whatever the culture, as the chart
                // script reads them.
                string downloadBandwidthsAxis = String.Join(", ", downloadBandwidths.Select(x => x.ToString(CultureInfo.InvariantCulture)));
                // The first label is singular and the loop starts at 2, so three samples give "'1
                // second', '2 seconds', '3 seconds', ". The first label is written even when there
                // are no samples.
                string downloadXAxisLabels = "'1 second', ";
                for (var i = 2; i <= tcpDownload.Bandwidths.Length; i++)
                {
                    downloadXAxisLabels += String.Format("'{0} seconds', ", i);
                }
                template.Replace("{{downloadBandwidths}}", downloadBandwidthsAxis);
                template.Replace("{{downloadXAxis}}", downloadXAxisLabels);

                // The chart's top value rounds the largest sample up; for example, samples of 23.4
                // and 8 Mbps give 30, and the step size for 30 is then 5.
                int maxDownloadValue = GetMaxYValue(downloadBandwidths);
                template.Replace("{{downloadMax}}", maxDownloadValue.ToString());
                double downloadStepSize = this.GetYAxisStepSize(maxDownloadValue);
                // Formatted with the invariant culture so a step such as 0.5 keeps a dot decimal
                // separator, as the chart values above do.
                template.Replace("{{downloadStepSize}}", downloadStepSize.ToString(CultureInfo.InvariantCulture));

                // Upload chart
                double[] uploadBandwidths = tcpUpload.Bandwidths.Select(x => ConvertToMbps(x)).ToArray();
                string uploadBandwidthsAxis = String.Join(", ", uploadBandwidths.Select(x => x.ToString(CultureInfo.InvariantCulture)));
                string uploadXAxisLabels = "'1 second', ";
                for (var i = 2; i <= tcpUpload.Bandwidths.Length; i++)
                {
                    uploadXAxisLabels += String.Format("'{0} seconds', ", i);
                }
                template.Replace("{{uploadBandwidths}}", uploadBandwidthsAxis);
                template.Replace("{{uploadXAxis}}", uploadXAxisLabels);

                int maxUploadValue = GetMaxYValue(uploadBandwidths);
                template.Replace("{{uploadMax}}", maxUploadValue.ToString());
                double uploadStepSize = this.GetYAxisStepSize(maxUploadValue);
                template.Replace("{{uploadStepSize}}", uploadStepSize.ToString(CultureInfo.InvariantCulture));

                // Running Processes
                var listOfRunningProcesses = SystemInfo.GetRunningProcesses();
                StringBuilder processBuilder = new StringBuilder();

                // Each process becomes one table row holding its encoded name and a right-aligned
                // memory figure; the template supplies the enclosing table.
                foreach (var p in listOfRunningProcesses)
                {
                    processBuilder.AppendLine("        <tr>");
                    processBuilder.AppendLine("                <td>" + Html(p.Name) + "</td><td align=\"right\">" + p.FormattedMemoryInKB + "</td>");
                    processBuilder.AppendLine("        </tr>");
                }

                template.Replace("{{runningProcesses}}", processBuilder.ToString());
                template.Replace("{{totalRunningProccesses}}", listOfRunningProcesses.Length.ToString());

                // Blacklisted Processes
                var listOfBlacklistedProcesses = Model.RunningBlacklistedProcesses.Select(x => String.Format("{0} ({1})", Html(x.ProcessName), x.Items.Count)).ToArray();
                // With no entries this still gives an empty paragraph, "<p></p>", which replaces
                // the placeholder.
                var blacklistedProcessList = "<p>" + String.Join("<br />", listOfBlacklistedProcesses) + "</p>";
                // An empty list maps to "Yes" and "Good"; one or more entries map to "No" and
                // "Poor".
                string blacklistRunning = listOfBlacklistedProcesses.Length == 0 ? "Yes" : "No";
                string blacklistValue = listOfBlacklistedProcesses.Length == 0 ? "Good" : "Poor";

                template.Replace("{{blacklistValue}}", blacklistValue);
                template.Replace("{{blacklistRunning}}", blacklistRunning);
                template.Replace("{{blacklistedApps}}", blacklistedProcessList);
                template.Replace("{{reopenedBlacklistedProcesses}}", listOfBlacklistedProcesses.Length.ToString());

                // Wifi
                bool isConnectedByWiFi = NetworkStatus.ConnectedByWiFi;
                // "block" and "none" are CSS display keywords, so the template's WiFi section is
                // shown only when the machine is connected by WiFi.
                string wifiDisplay = isConnectedByWiFi ? "block" : "none";
                string wifiValue = isConnectedByWiFi ? "Poor" : "Good";
                string wifiDisconnected = isConnectedByWiFi ? "No" : "Yes";

                template.Replace("{{wifiConnected}}", wifiDisplay);
                template.Replace("{{wifiValue}}", wifiValue);
                template.Replace("{{wifiDisconnected}}", wifiDisconnected);

                // Ping
                template.Replace("{{ping}}", GeneratePingHTML(Model.PingTests));
                template.Replace("{{traceroute}}", GenerateTracerouteHTML(Model.TracerouteTests));
                // When pathping is not included, the placeholder is replaced with an empty string,
                // so no literal {{pathpingTest}} is left in the page.
                template.Replace("{{pathpingTest}}", Model.IncludePathping ? GeneratePathPingHTML(Model.PathPingTests) : "");

                // Custom servers
                template.Replace("{{customServers}}", Model.IncludeCustomServers ? GenerateCustomServersHTML() : "");

                // The HTML is stored on the model before the file is written, so it stays
                // available in memory even if writing the file throws.
                Model.FullResultsHTML = template.ToString();

                string resultsFilePath = System.IO.Path.GetTempPath();
                // The timestamp uses hyphens and an underscore in place of colons and spaces,
                // which keeps the name valid as a Windows file name, and its to-the-second
                // precision separates reports made at different times.
                string resultsFileName = String.Concat("Results_", Model.TicketNumber, "_", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"), ".html");

                Model.FullResultsPath = System.IO.Path.Combine(resultsFilePath, resultsFileName);

                // Store it
                using (System.IO.StreamWriter sw = System.IO.File.CreateText(Model.FullResultsPath))
                {
                    sw.Write(Model.FullResultsHTML);
                }
            }
            catch (Exception ex)
            {
                // Only the flag, message and exception are recorded; Model.FullResultsHTML and
                // FullResultsPath may already have been set by the steps that finished before the
                // failure.
                this.compileFailed = true;
                this.errorMessage = ex.Message;
                this.exception = ex;
            }
        }

        /// <summary>
        /// BackgroundWorker raises this event through the synchronization context captured by
        /// RunWorkerAsync, which for a UI caller is the UI thread, so the controller can change
        /// pages here.
        /// </summary>
        private void CompileCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.compileFailed)
            {
                this.controller.DisplayErrorPage(Globals.ErrorCode.GeneralFailure, errorMessage, exception);
                // Returns right after showing the error page so that Next is not also called.
                return;
            }

            this.controller.Next();
        }

        /// <summary>
        /// Encodes HTML-special characters such as &lt;, &gt;, &amp; and quotes as entities, so the
        /// value is shown as text in the report.
        /// </summary>
        private static string Html(string value)
        {
            return System.Net.WebUtility.HtmlEncode(value);
        }

        private double ConvertToMbps(long value)
        {
            // Divides by 1,000,000; for example, 25,000,000 gives 25.0.
            return value / Math.Pow(1000, 2);
        }

        /// <summary>
        /// Returns the largest per-sample ceiling. Values of 10 or more go to the next multiple of
        /// ten strictly above them: 23.4 gives 30, and exactly 30 gives 40. Values from 5 up to 10
        /// give 10, from 1 up to 5 give 5, and anything below 1 gives 1. An empty array returns 0.
        /// </summary>
        private int GetMaxYValue(double[] values)
        {
            var max = 0;

            foreach (var val in values)
            {
                int ceiling;
                if (val/10 >= 1)
                {
                    // (val + 10) / 10, floored and times ten, rounds up to the next ten; for
                    // example, 10 gives 20 and 19.9 gives 20.
                    ceiling = (int) (Math.Floor((val + 10)/10)*10);
                }
                else
                {
                    if (val >= 5)
                    {
                        ceiling = 10;
                    }
                    else if (val >= 1)
                    {
                        ceiling = 5;
                    }
                    else
                    {
                        ceiling = 1;
                    }
                }

                if (ceiling > max) max = ceiling;
            }
            return max;
        }

        /// <summary>
        /// Picks a tick interval from the axis maximum: 700 gives 100, 120 gives 50, 60 gives 10,
        /// 30 gives 5, 5 gives 1, 1 gives 0.5, and 0 (from an empty sample list) gives 0.1.
        /// </summary>
        private double GetYAxisStepSize(int maxValue)
        {
            if (maxValue >= 500)
                return 100;
            else if (maxValue >= 100)
                return 50;
            else if (maxValue >= 50)
                return 10;
            else if (maxValue >= 10)
                return 5;
            else if (maxValue >= 5)
                return 1;
            else if (maxValue >= 1)
                return 0.5;
            else
                return 0.1;
        }
        
        private string GenerateIssuesHTML()
        {
            // Sorting by descending Severity puts the highest enum values first; items with equal
            // severity keep their original order, because OrderByDescending is stable.
            var concerns = Model.Concerns.OrderByDescending(x => x.Severity).ToList();
            StringBuilder concernsBuilder = new StringBuilder();

            // With no concerns, the method returns a short message instead of an empty table.
            if (concerns.Count == 0)
            {
                return "<p>No immediate issues found</p>";
            }

            concernsBuilder.AppendLine("<table class=\"summary\">");
            concernsBuilder.AppendLine("    <tr>");
            concernsBuilder.AppendLine("        <td class=\"header\" style=\"width: 100px;\">Severity</td>");
            concernsBuilder.AppendLine("        <td class=\"header\" style=\"width: 650px;\">Message</td>");
            concernsBuilder.AppendLine("    </tr>");

            foreach (var concern in concerns)
            {
                // Stays empty for any severity not listed below, which gives that cell an empty
                // class attribute.
                string cls = "";
                switch (concern.Severity)
                {
                    case Severity.Impeding:
                    case Severity.Fatal:
                        cls = "Poor";
                        break;
                    case Severity.Alert:
                        cls = "OK";
                        break;
                    case Severity.Notice:
                        cls = "Notice";
                        break;
                }

                concernsBuilder.AppendLine("    <tr>");
                concernsBuilder.AppendLine("        <td class=\"" + cls + "\">" + concern.Severity.ToString() + "</td>");
                concernsBuilder.AppendLine("        <td>" + concern.Message + "</td>");
                concernsBuilder.AppendLine("    </tr>");
            }

            concernsBuilder.AppendLine("</table>");
            concernsBuilder.AppendLine("<br />");

            return concernsBuilder.ToString();
        }

        private string GenerateNICsHTML()
        {
            // Lists every online NIC, not just the active one rated above; an empty list yields an
            // empty string.
            var nics = SystemInfo.OnlineNICs;

            StringBuilder nicsBuilder = new StringBuilder();

            foreach (var nic in nics)
            {
                nicsBuilder.AppendLine("    <tr>");
                nicsBuilder.AppendLine("        <td>" + Html(nic.Name) + "</td>");
                nicsBuilder.AppendLine("        <td>" + nic.FormattedSpeed + "</td>");
                nicsBuilder.AppendLine("    </tr>");
            }

            // Returns rows only; the template wraps them in its own table.
            return nicsBuilder.ToString();
        }

        /// <summary>
        /// Each result gets a heading, a table with one numbered row per ping, and a summary table.
        /// The row counter restarts at 1 for each result.
        /// </summary>
        private string GeneratePingHTML(List<PingResult> pingResults)
        {
            StringBuilder pingBuilder = new StringBuilder();

            foreach (var result in pingResults)
            {
                pingBuilder.AppendLine("<h4>Ping to " + Html(result.Host) + "</h4>");
                pingBuilder.AppendLine("<div class=\"tab\">");
                pingBuilder.AppendLine("<table class=\"ping\" cellpadding=\"5\">");
                pingBuilder.AppendLine("    <th>");
                pingBuilder.AppendLine("        <td class=\"header\">Host</td>");
                pingBuilder.AppendLine("        <td class=\"header\">Response</td>");
                pingBuilder.AppendLine("        <td class=\"header\">Latency</td>");
                pingBuilder.AppendLine("    </th>");

                int row = 1;
                foreach (var ping in result.Pings)
                {
                    pingBuilder.AppendLine("    <tr>");
                    pingBuilder.AppendLine(String.Format("        <td class=\"header\">{0}</td>", row++));
                    pingBuilder.AppendLine("        <td>" + Html(result.Host) + "</td>");

                    // A failed ping shows its own error message in the Response column.
                    string response = ping.WasSuccessful ? "Success" : ping.ErrorMessage;

                    pingBuilder.AppendLine("        <td>" + Html(response) + "</td>");
                    pingBuilder.AppendLine("        <td>" + ping.FormattedLatency + "</td>");
                    pingBuilder.AppendLine("    </tr>");
                }
                pingBuilder.AppendLine("</table>");
                pingBuilder.AppendLine("<br />");
                pingBuilder.AppendLine("<table>");
                pingBuilder.AppendLine("    <tr>");
                pingBuilder.AppendLine("        <td class=\"header\">Sent:</td>");
                pingBuilder.AppendLine(String.Format("        <td>{0}</td>", result.NumberOfPings));
                pingBuilder.AppendLine("    </tr>");
                pingBuilder.AppendLine("    <tr>");
                pingBuilder.AppendLine("        <td class=\"header\">Received:</td>");
                pingBuilder.AppendLine(String.Format("        <td>{0}</td>", result.NumberOfSuccessfulPings));
                pingBuilder.AppendLine("    </tr>");
                pingBuilder.AppendLine("    <tr>");
                pingBuilder.AppendLine("        <td class=\"header\">Success rate:</td>");
                pingBuilder.AppendLine("        <td>" + result.FormattedSuccessRate + "</td>");
                pingBuilder.AppendLine("    </tr>");
                pingBuilder.AppendLine("    <tr>");
                pingBuilder.AppendLine("        <td class=\"header\">Average latency:</td>");
                pingBuilder.AppendLine("        <td>" + result.FormattedAverageLatency + "</td>");
                pingBuilder.AppendLine("    </tr>");

                // The error row is added only when the whole result is marked failed, separately
                // from the errors of individual pings.
                if (result.Failed)
                {
                    pingBuilder.AppendLine("    <tr>");
                    pingBuilder.AppendLine("        <td class=\"header\">Error message:</td>");
                    pingBuilder.AppendLine("        <td>" + Html(result.ErrorMessage) + "</td>");
                    pingBuilder.AppendLine("    </tr>");
                }

                pingBuilder.AppendLine("</table>");
                pingBuilder.AppendLine("</div>");
            }

            return pingBuilder.ToString();
        }

        /// <summary>
        /// Each result gets a heading, one row per hop, a green or red status line, and a summary
        /// table.
        /// </summary>
        private string GenerateTracerouteHTML(List<TracerouteResult> tracerouteResults)
        {
            StringBuilder tracerouteBuilder = new StringBuilder();

            foreach (var result in tracerouteResults)
            {
                // The latency header spans as many columns as the first hop has latencies; with no
                // hops, the null-conditional and ?? operators fall back to 1.
                var maxColumns = result.Hops.FirstOrDefault()?.Latencies.Length ?? 1;

                tracerouteBuilder.AppendLine("<h4>Traceroute to " + Html(result.Host) + "</h4>");
                tracerouteBuilder.AppendLine("<div class=\"tab\">");
                tracerouteBuilder.AppendLine("<table class=\"ping\" cellpadding=\"5\">");
                tracerouteBuilder.AppendLine("    <th>");
                tracerouteBuilder.AppendLine(String.Format("        <td class=\"header\" colspan=\"{0}\">Latencies</td>", maxColumns));
                tracerouteBuilder.AppendLine("        <td class=\"header\">Average</td>");
                tracerouteBuilder.AppendLine("        <td class=\"header\">Destination</td>");
                tracerouteBuilder.AppendLine("    </th>");

                int row = 1;
                foreach (var hop in result.Hops)
                {
                    tracerouteBuilder.AppendLine("    <tr>");
                    tracerouteBuilder.AppendLine(String.Format("        <td class=\"header\">{0}</td>", row++));

                    // One cell is written per formatted latency, so a hop with fewer latencies
                    // than the first hop produces a shorter row.
                    foreach (var latency in hop.FormattedLatencies)
                    {
                        tracerouteBuilder.AppendLine("        <td>" + latency + "</td>");
                    }

                    tracerouteBuilder.AppendLine("        <td>" + hop.FormattedAverageLatency + "</td>");

                    // A hop that failed shows its error message in place of a host name.
                    var value = (hop.WasSuccessful ? hop.Host : hop.ErrorMessage);
                    tracerouteBuilder.AppendLine("        <td>" + Html(value) + "</td>");
                    tracerouteBuilder.AppendLine("    </tr>");
                }
                tracerouteBuilder.AppendLine("</table>");

                var color = result.Failed ? "red" : "green";
                // Prefixing "un" turns the status text into "Traceroute unsuccessful".
                var not = result.Failed ? "un" : "";

                tracerouteBuilder.AppendLine("<p style=\"color:" + color + ";\"><strong>Traceroute " + not +"successful</strong></p>");

                tracerouteBuilder.AppendLine("<table>");
                tracerouteBuilder.AppendLine("    <tr>");
                tracerouteBuilder.AppendLine(String.Format("        <td class=\"header\">Maximum number of hops:</td>"));
                tracerouteBuilder.AppendLine(String.Format("        <td>{0}</td>", result.MaxNumberOfHops));
                tracerouteBuilder.AppendLine("    </tr>");
                tracerouteBuilder.AppendLine("    <tr>");
                tracerouteBuilder.AppendLine("        <td class=\"header\">Number of hops to destination:</td>");

                // A failed trace never reached the destination, so its hop count is shown as
                // infinity instead of the number of hops recorded.
                var hopsToDestination = result.Failed ? "∞" : result.Hops.Length.ToString();
                tracerouteBuilder.AppendLine("        <td>" + hopsToDestination + "</td>");
                tracerouteBuilder.AppendLine("    </tr>");

                if (result.Failed)
                {
                    tracerouteBuilder.AppendLine("    <tr>");
                    tracerouteBuilder.AppendLine("        <td class=\"header\">Error message:</td>");
                    tracerouteBuilder.AppendLine("        <td>" + Html(result.ErrorMessage) + "</td>");
                    tracerouteBuilder.AppendLine("    </tr>");
                }

                tracerouteBuilder.AppendLine("</table>");
                tracerouteBuilder.AppendLine("</div>");
            }

            return tracerouteBuilder.ToString();
        }

        private string GeneratePathPingHTML(List<Net.PathPingResult> pathPingResults)
        {
            StringBuilder pathPingBuilder = new StringBuilder();

            foreach (var result in pathPingResults)
            {
                pathPingBuilder.AppendLine("<h4>Pathping to " + Html(result.Host) + "</h4>");
                pathPingBuilder.AppendLine("<div class=\"tab\">");
                // The raw output goes in a pre block so its spacing and line breaks are kept;
                // encoding it stops any angle brackets from being read as markup.
                pathPingBuilder.AppendLine("<pre class=\"mono\">" + Html(result.Value) + "</pre>");
                pathPingBuilder.AppendLine("</div>");
            }

            return pathPingBuilder.ToString();
        }

        /// <summary>
        /// Reuses the ping, traceroute and pathping generators on the custom-server lists under one
        /// heading, so the custom-server section uses the same layout as the default tests.
        /// </summary>
        private string GenerateCustomServersHTML()
        {
            StringBuilder customServerBuilder = new StringBuilder();
            customServerBuilder.AppendLine("<h3>Custom servers</h3>");
            customServerBuilder.AppendLine(GeneratePingHTML(Model.CustomPingTests));
            customServerBuilder.AppendLine(GenerateTracerouteHTML(Model.CustomTracerouteTests));
            customServerBuilder.AppendLine(GeneratePathPingHTML(Model.CustomPathPingTests));

            return customServerBuilder.ToString();
        }
    }
}
