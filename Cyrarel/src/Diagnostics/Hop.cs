/*
 * Holds one traceroute hop: the host text, its per-probe latencies (null for a timed-out probe,
 * negative for a "<" time) and an optional error, with views that average and format them.
 */
using Cyrarel.Properties;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Cyrarel.Diagnostics
{
    public class Hop
    {
        public string Host { get; }

        public string HostIP
        {
            get
            {
                // Empty when Host has no match for the IP pattern.
                return Regex.Match(this.Host, Resources.IPRegex).Value;
            }
        }
        public float?[] Latencies { get; }
        public double? AverageLatency
        {
            get
            {
                if (Latencies.All(x => x == null))
                    return null;
                // Each latency is taken as its absolute value, so a stored -1 for "<1 ms" counts
                // as 1. E.g. [-1, 3, null] averages to 2, rounded to two places, while an all-null
                // or empty array gives null.
                var latencies = Latencies.Where(x => x != null).OfType<float>();
                float total = latencies.Sum(x => Math.Abs(x));
                int num = latencies.Count();
                if (num == 0)
                    return null;
                return Math.Round(total / num, 2);
            }
        }
        public string FormattedAverageLatency
        {
            get
            {
                if (AverageLatency == null)
                    return "∞";

                return $"{AverageLatency} ms";
            }
        }
        public string[] FormattedLatencies
        {
            get
            {
                return Latencies.Select(x => x == null ? "*" : x.ToString().Replace("-", "<") + " ms").ToArray();
            }
        }
        public string ErrorMessage { get; }
        public bool WasSuccessful
        {
            get
            {
                return !Latencies.All(x => x == null);
            }
        }

        public Hop(string host, float?[] latencies, string errorMessage = "")
        {
            Host = host;
            Latencies = latencies;
            ErrorMessage = errorMessage;
        }
    }
}
