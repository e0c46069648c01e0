using System;
using IPerfWrapper;

namespace IPerfWrapper.Example
{
    /// <summary>
    /// Measures the TCP download speed from an iperf3 server on port 5001, then shows the live
    /// output of one iperf3 command. Usage: Example.exe SERVER
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            var server = args.Length > 0 ? args[0] : "127.0.0.1";
            // No plan limits; iperf3 is found on PATH.
            var iperf = new IPerf("iperf3", null, null);

            if (iperf.TryTestBandwidth(out var result, server, IPerf.Protocol.TCP, IPerf.Direction.Download, 1, 0))
                Console.WriteLine($"TCP download from {server}: {result.FormattedAverageBandwidth}, CPU usage: {result.FormattedCPUUsage}");
            else
                Console.WriteLine($"TCP download from {server} failed: {result.ErrorMessage}");

            IPerf.GetLiveOutput($"iperf3 -c {server} -p 5001 -t 3");
        }
    }
}
