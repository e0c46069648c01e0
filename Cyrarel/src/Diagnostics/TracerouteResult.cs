/*
 * Holds the parsed hops and error of one tracert run.
 */
using System.Linq;
using Cyrarel.Machine;
using Cyrarel.Properties;

namespace Cyrarel.Diagnostics
{
    public class TracerouteResult
    {
        public string Host { get; }
        public uint MaxNumberOfHops { get; }
        public string Destination { get; }
        public Hop[] Hops { get; }
        public string ErrorMessage { get; }
        public bool Failed
        {
            get
            {
                // The trace counts as failed when there are no hops or the last hop got no reply
                // at all, whatever earlier hops did.
                return (Hops.LastOrDefault()?.WasSuccessful) != true;
            }
        }

        public TracerouteResult(string host, uint maxNumberOfHops, string destination, Hop[] hops, string errorMessage = "")
        {
            this.Host = host;
            this.MaxNumberOfHops = maxNumberOfHops;
            this.Destination = destination;
            this.Hops = hops;
            this.ErrorMessage = errorMessage;
        }
    }
}
