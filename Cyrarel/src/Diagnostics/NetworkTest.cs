/*
 * Runs Windows ping, tracert and pathping through Terminal.GetOutput and parses their text. Each
 * host is first checked against a character pattern; a rejected host gives a result with no
 * entries and an "Invalid host name." error, and no command is run. Ping and Traceroute read the
 * output line by line, building Ping and Hop entries and taking the destination IP and any resolve
 * error from their lines, while Pathping keeps the raw text.
 */
using Cyrarel.Machine;
using Cyrarel.Net;
using Cyrarel.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Cyrarel.Diagnostics
{
    public static class NetworkTest
    {
        private const string InvalidHostMessage = "Invalid host name.";

        /// <summary>
        /// Only letters, digits, dots, colons and hyphens after the first character pass. A host
        /// therefore cannot add spaces, quotes or a leading "-" to the command line it is put into.
        /// A null or empty host is let through.
        /// </summary>
        private static bool IsSafeHost(string host)
        {
            return String.IsNullOrEmpty(host) || Regex.IsMatch(host, @"^[A-Za-z0-9.:][A-Za-z0-9.\-:]*$");
        }

        public static PingResult Ping(string host, uint numberOfPings = 4)
        {
            List<Ping> pings = new List<Ping>();
            string destination = String.Empty;
            string errorMessage = String.Empty;

            if (!IsSafeHost(host))
                return new PingResult(host, destination, pings.ToArray(), InvalidHostMessage);

            var lines = Terminal.GetOutput($"ping -n {numberOfPings} {host}").Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            foreach (string line in lines)
            {
                // Lines that match no branch, such as the statistics summary, are ignored, so
                // NumberOfPings counts only reply and failure lines.
                if (line.StartsWith("Pinging"))
                    destination = Regex.Match(line, Resources.IPRegex).Value;
                else if (line.Contains("Ping request could not find host"))
                {
                    // An unknown host stops parsing, leaving no pings and this line as the error.
                    errorMessage = line;
                    break;
                }
                else if (line.StartsWith("Reply from") && line.Contains("time"))
                {
                    // Keeps "<" as a minus sign, so "time<1ms" is stored as -1; Hop and Ping
                    // render it back as "<1". A reply without a time, such as "Reply from X:
                    // Destination host unreachable.", is a failed ping below.
                    float time = float.Parse(Regex.Match(line, @"(?<=time)[=<]\d+").Value.Replace("=", "").Replace("<", "-"));
                    pings.Add(new Ping(time));
                }
                else if (Regex.IsMatch(line, @"Destination \w+ unreachable|Request timed out|General failure|Unknown host"))
                    pings.Add(new Ping(null, line));
            }

            return new PingResult(host, destination, pings.ToArray(), errorMessage);
        }

        public static TracerouteResult Traceroute(string host, uint numberOfHops = 25)
        {
            List<Hop> hops = new List<Hop>();
            string destination = String.Empty;
            string errorMessage = String.Empty;

            if (!IsSafeHost(host))
                return new TracerouteResult(host, numberOfHops, destination, hops.ToArray(), InvalidHostMessage);

            var lines = Terminal.GetOutput($"tracert -h {numberOfHops} {host}").Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            // Branch order matters: a timed-out hop line also starts with its hop number. The
            // failure test must come before the numbered-line test, or the error text would become
            // the host name.
            foreach (string line in lines)
            {
                if (line.StartsWith("Tracing route to"))
                    destination = Regex.Match(line, Resources.IPRegex).Value;
                else if (line.Contains("Unable to resolve target system name"))
                {
                    errorMessage = line;
                    break;
                }
                else if (Regex.IsMatch(line, @"Destination \w+ unreachable|Request timed out|General failure|Unknown host"))
                {
                    // Failed hops hold three null latencies, with the text after the last "*", or
                    // after the hop number when there is no "*", kept as the error message.
                    var lastPing = Regex.Matches(line, @"^\s*\d*|\*").OfType<Match>().Last();
                    string info = line.Substring(lastPing.Index + lastPing.Length).Trim();
                    // Failed hops have an empty host, so their HostIP is empty and WasSuccessful
                    // is false.
                    hops.Add(new Hop(String.Empty, new float?[3], info));
                }
                else if (Regex.IsMatch(line, @"^\s*\d+"))
                {
                    // Each timing is the number before " ms" or a "*", and the host name is
                    // whatever follows the last of them.
                    var latencies = Regex.Matches(line, @"<?\d+ ms|\*").OfType<Match>().ToArray();
                    var last = latencies.Last();
                    string hopHost = line.Substring(last.Index + last.Length).Trim();

                    List<float?> latencyValues = new List<float?>();
                    foreach (var latency in latencies)
                    {
                        // A "*" match has no digits, giving empty text and a null latency. E.g. "
                        // 2  12 ms  *  14 ms  host-a" yields [12, null, 14] with host "host-a",
                        // and "<1 ms" becomes -1.
                        string latencyText = Regex.Match(latency.Value, @"<?\d+").Value.Replace("<", "-");
                        if (latencyText != String.Empty)
                            latencyValues.Add(float.Parse(latencyText));
                        else
                            latencyValues.Add(null);
                    }

                    hops.Add(new Hop(hopHost, latencyValues.ToArray()));
                }
            }

            return new TracerouteResult(host, numberOfHops, destination, hops.ToArray(), errorMessage);
        }

        public static PathPingResult Pathping(string host)
        {
            if (!IsSafeHost(host))
                return new PathPingResult(host, InvalidHostMessage);

            return new PathPingResult(host, Terminal.GetOutput("pathping " + host));
        }
    }
}
