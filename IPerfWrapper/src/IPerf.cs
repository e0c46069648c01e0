/*
 * Runs the iperf3 client as a child process to measure TCP or UDP throughput against a server,
 * then turns its text output into an IPerfResult. Each test call builds an argument string,
 * mapping download to the -R reverse flag. It launches the tool through RunBandwidthTest and hands
 * the captured text to ParseResults, along with a readable copy of the command. The per-direction
 * limits given to the constructor matter only when both are set: for TCP they pick the stream
 * count, and for UDP they replace the requested rate. TryTestBandwidth repeats a test, pausing
 * between tries, until one succeeds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace IPerfWrapper
{
  public class IPerf
  {
    public enum Protocol
    {
      TCP,
      UDP
    }

    public enum Direction
    {
      Download,
      Upload
    }

    /// <summary>
    /// Path of the executable that is actually launched; the "iperf3 " prefix in the recorded
    /// command is for display only.
    /// </summary>
    private readonly string applicationPath;
    /// <summary>
    /// Per-direction rates in the units of iperf3's -b option; null means no limit, and neither
    /// limit has any effect unless both are set.
    /// </summary>
    private readonly long? maxDownloadBandwidth;
    private readonly long? maxUploadBandwidth;

    public IPerf(string applicationPath, long? maxDownloadBandwidth, long? maxUploadBandwidth)
    {
      this.maxDownloadBandwidth = maxDownloadBandwidth;
      this.maxUploadBandwidth = maxUploadBandwidth;
      this.applicationPath = applicationPath;
    }

    /// <summary>
    /// Dispatches on protocol; bandwidth is the UDP target rate and is ignored for TCP, and an
    /// undefined protocol value yields null.
    /// </summary>
    public IPerfResult TestBandwidth(string server, Protocol protocol, Direction direction, double? bandwidth = null)
    {
      switch (protocol)
      {
        case Protocol.TCP:
          return TestTCPBandwidth(server, direction);

        case Protocol.UDP:
          return TestUDPBandwidth(server, direction, bandwidth);

        default:
          return null;
      }
    }

    private IPerfResult TestTCPBandwidth(string server, Direction direction)
    {
      string command;

      // Both limits must be present; with only one set, the test runs as unlimited with the
      // default 10 streams.
      var shouldLimitBandwidth = maxDownloadBandwidth != null && maxUploadBandwidth != null;

      var reverse = direction == Direction.Download ? " -R" : "";

      var serverArgument = QuoteArgument(server);

      if (shouldLimitBandwidth)
      {
        // Above 200,000,000 for the direction tested, the test uses 24 parallel streams instead
        // of the default 10.
        var connectionAmount = (direction == Direction.Download ? maxDownloadBandwidth : maxUploadBandwidth) > 200_000_000 ? 24 : 10; // Set the amount of connections that we should use based on the maximum bandwidth 
        // The iperf3 flags are -V for verbose output, -p 5001 for the port, -P for parallel
        // streams, -t 20 for a 20-second run, and -R to reverse so the server sends.
        command = $"-c {serverArgument} -V -p 5001 -P {connectionAmount} -t 20{reverse}";
      }
      else
      {
        command = $"-c {serverArgument} -V -p 5001 -P 10 -t 20{reverse}";
      }

      return ParseResults("iperf3 " + command, Protocol.TCP, direction, server, RunBandwidthTest(command));
    }

    private IPerfResult TestUDPBandwidth(string server, Direction direction, double? bandwidth)
    {
      // UDP requires a rate even when a configured limit will replace it below.
      if (bandwidth == null)
        throw new ArgumentException("Bandwidth cannot be null");

      string command;

      var shouldLimitBandwidth = maxDownloadBandwidth != null && maxUploadBandwidth != null;

      var reverse = direction == Direction.Download ? " -R" : "";

      var serverArgument = QuoteArgument(server);

      if (!shouldLimitBandwidth)
      {
        command = $"-c {serverArgument} -V -p 5001 -u -b {bandwidth}{reverse}";
      }
      else
      {
        // With limits configured, this direction's limit is sent as -b and the caller's bandwidth
        // is not used.
        var limitedBandwidth = direction == Direction.Download ? maxDownloadBandwidth.Value : maxUploadBandwidth.Value;

        command = $"-c {serverArgument} -V -p 5001 -u -b {limitedBandwidth}{reverse}";
      }

      return ParseResults("iperf3 " + command, Protocol.UDP, direction, server, RunBandwidthTest(command));
    }

    /// <summary>
    /// Quotes a value for a Windows command line: backslashes stay literal unless they precede a
    /// quote, where they are doubled and one more is added to escape the quote. Trailing
    /// backslashes are doubled so the closing quote stays a delimiter. For example, a\"b becomes
    /// "a\\\"b", C:\x\ becomes "C:\x\\", and null becomes "".
    /// </summary>
    private static string QuoteArgument(string value)
    {
      var builder = new StringBuilder("\"");
      var backslashes = 0;
      foreach (var c in value ?? "")
      {
        if (c == '\\')
        {
          backslashes++;
          continue;
        }

        builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
        backslashes = 0;
        builder.Append(c);
      }

      builder.Append('\\', backslashes * 2);
      builder.Append('"');
      return builder.ToString();
    }

    private string RunBandwidthTest(string command)
    {
      try
      {
        var processInfo = new ProcessStartInfo(applicationPath, command)
        {
          RedirectStandardOutput = true,
          RedirectStandardError = true,
          UseShellExecute = false,
          CreateNoWindow = true
        };

        using var process = new Process
        {
          StartInfo = processInfo
        };

        process.Start();
        // Reading to the end blocks until the tool closes its output. iperf3 writes its
        // "iperf3: error - " line to standard error, so that is read too and added after the
        // output. Any failure to start returns an empty string, which ParseResults reports as
        // unsuccessful.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd() + error.Result;
        process.WaitForExit();
        return output;
      }
      catch
      {
        return "";
      }
    }

    /// <summary>
    /// Makes up to numberOfAttempts tries, sleeping waitTime milliseconds after each failure. The
    /// result holds the last attempt, or null when numberOfAttempts is zero or less.
    /// </summary>
    public bool TryTestBandwidth(out IPerfResult result, string url, Protocol protocol, Direction direction,
      int numberOfAttempts = 3, int waitTime = 10_000, double? bandwidth = null)
    {
      result = null;
      for (var i = 0; i < numberOfAttempts; i++)
      {
        result = TestBandwidth(url, protocol, direction, bandwidth);

        if (result.WasSuccessful)
          return true;

        Thread.Sleep(waitTime);
      }

      return false;
    }

    /// <summary>
    /// Empty text gives an unsuccessful result with an empty message, and text containing iperf3's
    /// error marker gives an unsuccessful result carrying that message. Anything else is parsed as
    /// a successful run.
    /// </summary>
    private IPerfResult ParseResults(string command, Protocol protocol, Direction direction, string server, string results)
    {
      // Get the bits per second and see if we need to multiple it by 1000^2 (for Mbit), 1000^3 (for Gbit)
      // Create an array of bps per second

      if (results == string.Empty)
      {
        return new IPerfResult(results, false, command, protocol, direction, server, null, null, "");
      }

      if (results.Contains("iperf3: error - "))
      {
        // Takes the rest of the line after the marker and drops one trailing colon, so "iperf3:
        // error - unable to connect to server:" yields "unable to connect to server".
        var match = Regex.Match(results, @"(?<=iperf3: error - ).*").Value;
        match = Regex.Replace(match, @":$", "");
        return new IPerfResult(results, false, command, protocol, direction, server, null, null, match);
      }

      var bandwidths = new List<long>();
      double value;
      string measurementType;

      switch (protocol)
      {
        case Protocol.TCP:
          // All lines of results that contain a speed indicator
          var tcpMatches = Regex.Matches(results, @"^\[SUM\].*$", RegexOptions.Multiline)
            .OfType<Match>()
            .Select(x => x.Value)
            .ToList();

          // With -P, iperf3 ends with two [SUM] totals, one for the sender and one for the
          // receiver; dropping them leaves one rate per reporting interval.
          tcpMatches.RemoveRange(tcpMatches.Count - 2, 2); // Remove the last two elements 

          foreach (var match in tcpMatches)
          {
            // Extract the remainder speed and get the size indicator (K/M/G)
            value = double.Parse(Regex.Match(match, @"(\d+\.)?\d+(?= .?bits/sec)").Value, CultureInfo.InvariantCulture);
            // The character just before "bits/sec" is the unit prefix, or a space for plain bits,
            // which matches no branch and leaves the value unscaled. For example, "940 Mbits/sec"
            // gives 940 × 1000² = 940,000,000.
            measurementType = Regex.Match(match, @".(?=bits/sec)").Value;

            if (measurementType.Equals("G", StringComparison.InvariantCultureIgnoreCase))
              value *= Math.Pow(1000, 3);
            else if (measurementType.Equals("M", StringComparison.InvariantCultureIgnoreCase))
              value *= Math.Pow(1000, 2);
            else if (measurementType.Equals("K", StringComparison.InvariantCultureIgnoreCase))
              value *= 1000;

            bandwidths.Add((long)value);
          }

          break;

        case Protocol.UDP:
          // Extract the line of results that contains a speed indicator
          var udpMatches = Regex.Matches(results, @"(\d+\.)?\d+ .?bits/sec")
            .OfType<Match>()
            .Select(x => x.Value)
            .ToList();
          // Only the last rate printed is kept, so a UDP result holds a single-element array.
          var udpMatch = udpMatches.Last();

          // Extract the remainder speed and get the size indicator (K/M/G)
          value = double.Parse(Regex.Match(udpMatch, @"(\d+\.)?\d+").Value, CultureInfo.InvariantCulture);
          measurementType = Regex.Match(udpMatch, @".(?=bits/sec)").Value;

          if (measurementType.Equals("G", StringComparison.InvariantCultureIgnoreCase))
            value *= Math.Pow(1000, 3);
          else if (measurementType.Equals("M", StringComparison.InvariantCultureIgnoreCase))
            value *= Math.Pow(1000, 2);
          else if (measurementType.Equals("K", StringComparison.InvariantCultureIgnoreCase))
            value *= 1000;

          bandwidths.Add((long)value);
          break;
      }

      // CPU load is read from the first local sender or receiver utilisation figure; iperf3
      // prints none in download (-R) mode, which leaves it null.
      var cpuMatch = Regex.Match(results, @"(?<=CPU Utilization: local/(sender|receiver) )((\d+\.)?\d+)");
      double? cpuUsage = cpuMatch.Success ? double.Parse(cpuMatch.Value, CultureInfo.InvariantCulture) : null;

      return new IPerfResult(results, true, command, protocol, direction, server, bandwidths.ToArray(), cpuUsage, "");
    }

    /// <summary>
    /// Runs a command through cmd /c and echoes its standard output line by line as it is produced.
    /// Standard error is not redirected, and exceptions are printed to the error stream instead of
    /// being thrown.
    /// </summary>
    public static void GetLiveOutput(string command)
    {
      try
      {
        var processInfo = new ProcessStartInfo("cmd", "/c " + command)
        {
          RedirectStandardOutput = true,
          UseShellExecute = false,
          CreateNoWindow = true
        };

        using var process = new Process
        {
          StartInfo = processInfo
        };

        process.Start();

        while (!process.StandardOutput.EndOfStream)
        {
          Console.WriteLine(process.StandardOutput.ReadLine());
        }
      }
      catch (Exception e)
      {
        Console.Error.WriteLine(e.Message);
      }
    }
  }
}
