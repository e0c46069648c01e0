using System;

namespace Cyrarel.Machine
{
    /// <summary>
    /// Representation of a network card on the host.
    /// </summary>
    public class NIC
    {
        /// <summary>
        /// The name of the network card.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The speed in bits per second of the network card.
        /// </summary>
        public ulong? Speed { get; }

        /// <summary>
        /// Formats the <see cref="Speed"/> based on its order of magnitude.
        /// </summary>
        public string FormattedSpeed {
            // Network speed uses decimal units: 1 Gbps is 1000^3 bits per second, so 2,500,000,000
            // shows as "2.5 Gbps".
            get
            {
                if (Speed == null)
                {
                    // Null speed, as used by the "Unable to determine NIC" placeholder, formats as
                    // an empty string.
                    return "";
                }
                else if (Speed / Math.Pow(1000, 3) >= 1)
                {
                    return Math.Round((double)(Speed / Math.Pow(1000, 3)), 2) + " Gbps";
                }
                else if (Speed / Math.Pow(1000, 2) >= 1)
                {
                    return Math.Round((double)(Speed / Math.Pow(1000, 2)), 2) + " Mbps";
                }
                else if ((float)Speed / 1000 >= 1)
                {
                    return Math.Round((double)(Speed / 1000f), 2) + " kbps";
                }
                // Speeds under 1000 bits per second, including zero, are printed whole.
                return Speed + " bps";
            }
        }

        /// <summary>
        /// Indicates if the network card is enabled.
        /// </summary>
        public bool NetEnabled { get; }

        /// <summary>
        /// Determines if the network card is a physical adapter.
        /// </summary>
        public bool PhysicalAdapter { get; }

        /// <summary>
        /// Container for network card information.
        /// </summary>
        /// <param name="name">The name of the network card.</param>
        /// <param name="speed">The speed in bits per second of the network card.</param>
        /// <param name="netEnabled">Indicates if the network card is enabled.</param>
        /// <param name="physicalAdapter">Determines if the network card is a physical adapter.</param>
        public NIC(string name, ulong? speed, bool netEnabled, bool physicalAdapter)
        {
            Name = name;
            Speed = speed;
            NetEnabled = netEnabled;
            PhysicalAdapter = physicalAdapter;
        }
    }
}
