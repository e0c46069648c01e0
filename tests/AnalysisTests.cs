/*
 * Checks how Analysis judges the network card, the measured bandwidth and the trace to the default
 * gateway, using fixed plans and cards. The fibre plan carries its speeds, and the plan with null
 * speeds stands for copper. The card with a null speed stands for one whose speed could not be
 * read.
 */
using IPerfWrapper;
using Cyrarel.Diagnostics;
using Cyrarel.Machine;
using Cyrarel.Plans;
using Xunit;
using static Cyrarel.Diagnostics.Analysis;

namespace Cyrarel.Tests
{
    public class AnalysisTests
    {
        static readonly Plan Fibre = new Plan("Fibre 300", 300_000_000, 100_000_000);
        static readonly Plan Copper = new Plan("ADSL/VDSL", null, null);
        static readonly NIC Gigabit = new NIC("eth0", 1_000_000_000, true, true);
        static readonly NIC FastEthernet = new NIC("eth0", 100_000_000, true, true);
        static readonly NIC TenMegabit = new NIC("eth0", 10_000_000, true, true);
        static readonly NIC Unknown = new NIC("Unable to determine NIC", null, true, true);

        /// <summary>
        /// Builds a TCP download result whose only bandwidth sample is the given figure, in bits
        /// per second.
        /// </summary>
        static IPerfResult Download(long bandwidth)
        {
            return new IPerfResult("", true, "", IPerf.Protocol.TCP, IPerf.Direction.Download, "", new[] { bandwidth }, null, "");
        }

        [Fact]
        public void NetworkCardIsJudgedAgainstFibrePlanOrCopperMinimum()
        {
            // AnalyseNIC returns true exactly when it adds a concern. A 100 Mbps card under the
            // 300 Mbps plan is impeding, and on copper only the 10 Mbps card raises a concern, as
            // an alert. A card of unknown speed raises nothing.
            Assert.False(AnalyseNIC(Gigabit, Fibre, out _));
            Assert.True(AnalyseNIC(FastEthernet, Fibre, out var fibreConcerns));
            Assert.Equal(Severity.Impeding, Assert.Single(fibreConcerns).Severity);
            Assert.False(AnalyseNIC(FastEthernet, Copper, out _));
            Assert.True(AnalyseNIC(TenMegabit, Copper, out var copperConcerns));
            Assert.Equal(Severity.Alert, Assert.Single(copperConcerns).Severity);
            Assert.False(AnalyseNIC(Unknown, Fibre, out _));

            // Performance follows the same split: gigabit on fibre is Good, 100 Mbps is Poor on
            // fibre but OK on copper, 10 Mbps on copper is Poor, and the unknown card is Unknown.
            Assert.Equal(Performance.Good, GetNICPerformance(Gigabit, Fibre));
            Assert.Equal(Performance.Poor, GetNICPerformance(FastEthernet, Fibre));
            Assert.Equal(Performance.OK, GetNICPerformance(FastEthernet, Copper));
            Assert.Equal(Performance.Poor, GetNICPerformance(TenMegabit, Copper));
            Assert.Equal(Performance.Unknown, GetNICPerformance(Unknown, Copper));
        }

        [Fact]
        public void BandwidthIsGradedAgainstSlowerOfCardAndPlan()
        {
            // A 300 Mbps plan on a gigabit card: Poor under 75 Mbps, OK under 225 Mbps.
            Assert.Equal(Performance.Poor, GetBandwidthPerformance(Gigabit, Fibre, Download(74_999_999)));
            Assert.Equal(Performance.OK, GetBandwidthPerformance(Gigabit, Fibre, Download(75_000_000)));
            Assert.Equal(Performance.Good, GetBandwidthPerformance(Gigabit, Fibre, Download(225_000_000)));
            // A 100 Mbps card limits the same plan, so 80 Mbps is good.
            Assert.Equal(Performance.Good, GetBandwidthPerformance(FastEthernet, Fibre, Download(80_000_000)));
            // The copper plan has no speed to grade against, so any bandwidth is Unknown.
            Assert.Equal(Performance.Unknown, GetBandwidthPerformance(Gigabit, Copper, Download(20_000_000)));
        }

        [Fact]
        public void TraceToModemRaisesConcerns()
        {
            TracerouteResult Trace(params Hop[] hops) => new TracerouteResult("host", 25, "", hops);

            Assert.Equal(Severity.Fatal, Assert.Single(AnalyseTrace(Trace())).Severity);
            Assert.Empty(AnalyseTrace(Trace(new Hop("192.168.1.1", new float?[] { -1, -1, 1 }))));
            Assert.Equal(Severity.Impeding, Assert.Single(AnalyseTrace(Trace(new Hop("router [192.168.1.1]", new float?[] { 2, 3, 4 })))).Severity);
            Assert.Equal(Severity.Notice, Assert.Single(AnalyseTrace(Trace(new Hop("127.0.0.1", new float?[] { -1, -1, -1 })))).Severity);
            var silentModem = AnalyseTrace(Trace(new Hop("10.0.0.138", new float?[] { 1, 1, 1 }), new Hop("192.168.1.1", new float?[3])));
            Assert.Equal("Notice, Fatal", string.Join(", ", silentModem.ConvertAll(x => x.Severity)));
        }

        static System.Collections.Generic.List<Concern> AnalyseTrace(TracerouteResult trace)
        {
            // Every trace check also confirms that the method returns true exactly when it
            // produced concerns.
            Assert.Equal(AnalyseTraceToDefaultGateway(trace, out var concerns), concerns.Count > 0);
            return concerns;
        }
    }
}
