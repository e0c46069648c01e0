/*
 * Grades diagnostic results against a plan and the network card. The Analyse methods fill a new
 * list of Concern values, each a Severity with a user-facing message, and return whether that list
 * is non-empty; the Get methods return a Performance grade instead. Nothing is kept between calls.
 * Card speeds and plan bandwidths are compared as raw bits-per-second numbers, as the 25000000
 * threshold for 25 Mbps shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrarel.Machine;
using Cyrarel.Plans;
using IPerfWrapper;

namespace Cyrarel.Diagnostics
{
    public static class Analysis
    {
        private static readonly string[] defaultGateways = new string[] { "192.168.1.1", "192.168.20.1", "192.168.178.1", "10.1.1.1" };

        public enum Severity
        {
            Notice,
            Alert,
            Impeding,
            Fatal
        }

        public struct Concern
        {
            public Severity Severity { get; }
            public string Message { get; }

            public Concern(Severity result, string message)
            {
                this.Severity = result;
                this.Message = message;
            }
        }

        public enum Performance
        {
            Good,
            OK,
            Poor,
            Unknown
        }

        /// <summary>
        /// With no hops the result is one Fatal concern and an early return. Otherwise only the
        /// first hop whose IP is in defaultGateways is judged: no replies at all is Fatal, and an
        /// average over 1 ms is Impeding. The break leaves later hops unchecked.
        /// </summary>
        public static bool AnalyseTraceToDefaultGateway(TracerouteResult result, out List<Concern> concerns)
        {
            concerns = new List<Concern>();

            if (result.Hops.Length == 0)
            {
                concerns.Add(new Concern(Severity.Fatal, "The traceroute has failed. This indicates that your computer has lost Internet connectivity during the test."));
                return true;
            }

            if (!defaultGateways.Contains(result.Hops[0].HostIP))
            {
                concerns.Add(new Concern(Severity.Notice, "The first hop in the traceroute was not to a recognised modem. Your service provider will need to analyse this test result."));
            }

            foreach (var hop in result.Hops)
            {
                if (defaultGateways.Contains(hop.HostIP))
                {
                    if (hop.AverageLatency == null)
                        concerns.Add(new Concern(Severity.Fatal, "The modem cannot be pinged. Please check your Internet connection."));
                    else if (hop.AverageLatency > 1)
                        concerns.Add(new Concern(Severity.Impeding, "The latency to the modem was above 1 ms. This could indicate an issue with the connection between your computer and the modem."));
                    break;
                }
            }

            return (concerns.Count > 0);
        }

        public static bool AnalyseNIC(NIC nic, Plan plan, out List<Concern> concerns)
        {
            concerns = new List<Concern>();

            // An unknown card speed gives an empty list and false, as there is nothing to compare.
            if (nic.Speed == null)
                return false;

            // Without a plan download speed the card is held to the 25 Mbps ADSL ceiling and only
            // raises an Alert. With one, a card slower than the plan is Impeding, e.g. a 100000000
            // card on a 300000000 plan.
            if (plan.DownloadBandwidth == null)
            {
                if (nic.Speed < 25000000UL)
                    concerns.Add(new Concern(Severity.Alert, $"Your network card can only support speeds as high as ({nic.FormattedSpeed}). This is lower than the maximum speed of an ADSL connection (25 Mbps). Your Internet speeds may be limited by the network card in your computer."));
            }
            else if (nic.Speed < (ulong)plan.DownloadBandwidth.Value)
                concerns.Add(new Concern(Severity.Impeding, $"Your network card can only support speeds as high as ({nic.FormattedSpeed}). This is lower than the maximum speed of your fibre plan ({plan.FormattedDownloadBandwidth}). Your Internet speeds will be limited by the network card in your computer."));

            return (concerns.Count > 0);
        }

        public static Performance GetBandwidthPerformance(NIC nic, Plan plan, IPerfResult result)
        {
            double actualBandwidth = result.AverageBandwidth;
            // The test direction picks the download or upload plan bandwidth to grade against.
            long?   expectedBandwidth = result.Direction == IPerf.Direction.Download ? plan.DownloadBandwidth : plan.UploadBandwidth;

            if (expectedBandwidth == null)
                return Performance.Unknown;

            // The slower of card and plan sets the ceiling, and a null card speed makes the lifted
            // comparison false, so the plan figure is used. E.g. plan 100000000 with card
            // 1000000000: 60000000 measured is under 75% and OK, while 20000000 is under 25% and
            // Poor.
            long constrainingSpeed = nic.Speed < (ulong)expectedBandwidth ? (long)nic.Speed.Value : expectedBandwidth.Value;

            if (actualBandwidth < (constrainingSpeed * 0.25))
                return Performance.Poor;

            if (actualBandwidth < (constrainingSpeed * 0.75))
                return Performance.OK;

            return Performance.Good;
        }

        public static Performance GetNICPerformance(NIC nic, Plan plan)
        {
            if (nic.Speed == null)
                return Performance.Unknown;

            if (plan.DownloadBandwidth == null)
            {
                long actualBandwidth = (long)nic.Speed.Value;

                if (actualBandwidth <= 10000000)
                    return Performance.Poor;

                if (actualBandwidth <= 100000000)
                    return Performance.OK;

                return Performance.Good;
            }
            else
            {
                long actualBandwidth = (long)nic.Speed.Value;
                long expectedBandwidth = plan.DownloadBandwidth.Value;

                // A card slower than the plan is Poor outright; otherwise the same fixed steps as
                // without a plan apply, so a 100000000 card on a 50000000 plan is OK.
                if (actualBandwidth < expectedBandwidth)
                    return Performance.Poor;

                if (actualBandwidth <= 10000000)
                    return Performance.Poor;

                if (actualBandwidth <= 100000000)
                    return Performance.OK;

                return Performance.Good;
            }
        }
    }
}
