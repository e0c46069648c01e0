/*
 * Holds one test's raw output, outcome and parsed per-interval bit rates, and derives an average
 * and human-readable strings from them.
 */
using System;
using System.Linq;

namespace IPerfWrapper
{
  public class IPerfResult
  {
    public string Results { get; }
    public bool WasSuccessful { get; }
    public string Command { get; }
    public IPerf.Protocol Protocol { get; }
    public IPerf.Direction Direction { get; }
    public string Server { get; }
    public long[] Bandwidths { get; }
    /// <summary>
    /// The sum and the length are both integers, so the division runs in long arithmetic and drops
    /// the fraction before widening to double; rates 3 and 4 average to 3. Failed results carry
    /// null Bandwidths.
    /// </summary>
    public double AverageBandwidth => Bandwidths.Sum() / Bandwidths.Length;
    public string FormattedAverageBandwidth
    {
      get
      {
        // Units are scaled by 1000, as in parsing, so 1,000,000,000 bps is shown as 1 Gbps.
        if (AverageBandwidth / Math.Pow(1000, 3) >= 1)  return Math.Round(AverageBandwidth / Math.Pow(1000, 3), 2) + " Gbps";
        // For example, an average of 940,000,000 fails the Gbps check and yields "940 Mbps".
        if (AverageBandwidth / Math.Pow(1000, 2) >= 1) return Math.Round(AverageBandwidth / Math.Pow(1000, 2), 2) + " Mbps";
        if (AverageBandwidth / Math.Pow(1000, 1) >= 1) return Math.Round(AverageBandwidth / Math.Pow(1000, 1), 2) + " kbps";
        return AverageBandwidth + " bps";
      }
    }
    public double? CPUUsage { get; }
    /// <summary>
    /// A null CPU usage, as in download tests, formats as just "%".
    /// </summary>
    public string FormattedCPUUsage => CPUUsage + "%";

    public string ErrorMessage { get; }

    public IPerfResult(string results, bool wasSuccessful, string command, IPerf.Protocol protocol, IPerf.Direction direction,
      string server, long[] bandwidths, double? cpuUsage, string errorMessage)
    {
      Results = results;
      WasSuccessful = wasSuccessful;
      Command = command;
      Protocol = protocol;
      Direction = direction;
      Server = server;
      Bandwidths = bandwidths;
      CPUUsage = cpuUsage;
      ErrorMessage = errorMessage;
    }

  }
}
