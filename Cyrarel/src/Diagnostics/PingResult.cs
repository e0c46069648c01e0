/*
 * Summarises one ping run. The counts, success rate and average latency are derived from the
 * parsed Ping entries and recomputed on every read, not stored.
 */
using System;
using System.Linq;

namespace Cyrarel.Diagnostics
{
    public class PingResult
    {
        public string Host { get; }
        public string Destination { get; }
        public Ping[] Pings { get; }
        public int NumberOfPings
        {
            get => Pings.Length; 
        }
        public int NumberOfSuccessfulPings
        {
            get => Pings.Count(x => x.WasSuccessful); 
        }
        public float AverageLatency
        {
            get
            {
                // With no replies the average is infinity, which FormattedAverageLatency shows as
                // "∞". This check also keeps GetAverage from dividing by zero.
                if (NumberOfSuccessfulPings == 0)
                    return float.PositiveInfinity;

                // Latencies may be negative "<" markers, so Abs turns them back into 1 before
                // averaging, as Hop does.
                float[] latencies = Pings.Where(x => x.Latency != null).Select(x => Math.Abs(x.Latency.Value)).ToArray();
                return this.GetAverage(latencies);
            }
        }
        public string FormattedAverageLatency
        {
            get
            {
                if (!float.IsInfinity(AverageLatency))
                    return $"{AverageLatency} ms";

                return "∞";
            }
        }
        public string ErrorMessage { get; }
        public double SuccessRate
        {
            get
            {
                if (NumberOfSuccessfulPings == 0)
                    return 0;

                // E.g. 3 replies out of 4 pings give 75. The zero check above also covers a result
                // with no pings, such as a rejected host, so it reads 0 and Failed rather than
                // NaN.
                return (double)NumberOfSuccessfulPings / NumberOfPings * 100;
            }
        }
        public string FormattedSuccessRate
        {
            get
            {
                return $"{SuccessRate}%";
            }
        }
        public bool Failed
        {
            get
            {
                return SuccessRate == 0;
            }
        }

        public PingResult(string server, string destination, Ping[] pings, string errorMessage = "")
        {
            this.Host = server;
            this.Destination = destination;
            this.Pings = pings;
            this.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Callers must pass a non-empty array.
        /// </summary>
        private float GetAverage(float[] values)
        {
            return values.Sum() / values.Length;
        }
    }
}
