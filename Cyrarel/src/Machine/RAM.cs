using System;

namespace Cyrarel.Machine
{
    /// <summary>
    /// Representation of <see cref="RAM"/> usage for the host.
    /// </summary>
    public class RAM
    {
        /// <summary>
        /// The <see cref="RAM"/> available for use by the host.
        /// </summary>
        public ulong TotalPhysicalMemory { get; }

        /// <summary>
        /// The <see cref="RAM"/> available for use by the host, formatted
        /// to its order of magnitude.
        /// </summary>
        public string FormattedTotalPhysicalMemory
        {
            // Units are binary: 1 GB here is 1024^3 bytes, so 1,610,612,736 bytes shows as "1.5
            // GB". Thresholds run largest first, so the first unit the value reaches at least 1 of
            // wins.
            get
            {
                if (TotalPhysicalMemory / Math.Pow(1024, 3) >= 1){
                    return Math.Round(TotalPhysicalMemory / Math.Pow(1024, 3), 2) + " GB";
                } else if (TotalPhysicalMemory / Math.Pow(1024, 2) >= 1)
                {
                    return Math.Round(TotalPhysicalMemory / Math.Pow(1024, 2), 2) + " MB";
                } else if (TotalPhysicalMemory / 1024f >= 1)
                {
                    return Math.Round(TotalPhysicalMemory / 1024f, 2) + " KB";
                }
                // Values under 1024 bytes, including zero, are printed as whole bytes with no
                // rounding.
                return TotalPhysicalMemory + " B";
            }
        }

        /// <summary>
        /// The <see cref="RAM"/> available and free for use by the host.
        /// </summary>
        public ulong? FreePhysicalMemory { get; }

        /// <summary>
        /// The <see cref="RAM"/> available and free for use by the host, formatted
        /// to its order of magnitude.
        /// </summary>
        public string FormattedFreePhysicalMemory
        {
            // A null value gives an empty string rather than a unit, so callers can show a blank
            // field when WMI gave nothing.
            get 
            { 
                if (FreePhysicalMemory == null)
                {
                    return "";
                }
                else if (FreePhysicalMemory / Math.Pow(1024, 3) >= 1)
                {
                    // Division of a nullable ulong by a double lifts to double?, hence the cast
                    // before rounding.
                    return Math.Round((double)(FreePhysicalMemory / Math.Pow(1024, 3)), 2) + " GB";
                }
                else if (FreePhysicalMemory / Math.Pow(1024, 2) >= 1)
                {
                    return Math.Round((double)(FreePhysicalMemory / Math.Pow(1024, 2)), 2) + " MB";
                }
                else if ((float)FreePhysicalMemory / 1024 >= 1)
                {
                    return Math.Round((double)(FreePhysicalMemory / 1024f), 2) + " KB";
                }
                return FreePhysicalMemory + " B";
            }
        }

        /// <summary>
        /// The maximum possible value of virtual memory for the host.
        /// </summary>
        public ulong? TotalVirtualMemory { get; }

        /// <summary>
        /// The maximum possible value of virtual memory for the host, formatted
        /// to its order of magnitude.
        /// </summary>
        public string FormattedTotalVirtualMemory
        {
            // Same binary scale as the physical memory figures, with null giving an empty string.
            get
            {
                if (TotalVirtualMemory == null)
                {
                    return "";
                }
                else if (TotalVirtualMemory / Math.Pow(1024, 3) >= 1)
                {
                    return Math.Round((double)(TotalVirtualMemory / Math.Pow(1024, 3)), 2) + " GB";
                }
                else if (TotalVirtualMemory / Math.Pow(1024, 2) >= 1)
                {
                    return Math.Round((double)(TotalVirtualMemory / Math.Pow(1024, 2)), 2) + " MB";
                }
                else if ((float)TotalVirtualMemory / 1024 >= 1)
                {
                    return Math.Round((double)(TotalVirtualMemory / 1024f), 2) + " KB";
                }
                return TotalVirtualMemory + " B";
            }
        }

        /// <summary>
        /// Unreserved available virtual memory for the host.
        /// </summary>
        public ulong? FreeVirtualMemory { get; }

        /// <summary>
        /// The virtual memory available and unreserved for use by the host, formatted
        /// to its order of magnitude.
        /// </summary>
        public string FormattedFreeVirtualMemory
        {
            // Same binary scale and null handling as the other formatted memory figures.
            get
            {
                if (FreeVirtualMemory == null)
                {
                    return "";
                }
                else if (FreeVirtualMemory / Math.Pow(1024, 3) >= 1)
                {
                    return Math.Round((double)(FreeVirtualMemory / Math.Pow(1024, 3)), 2) + " GB";
                }
                else if (FreeVirtualMemory / Math.Pow(1024, 2) >= 1)
                {
                    return Math.Round((double)(FreeVirtualMemory / Math.Pow(1024, 2)), 2) + " MB";
                }
                else if ((float)FreeVirtualMemory / 1024 >= 1)
                {
                    return Math.Round((double)(FreeVirtualMemory / 1024f), 2) + " KB";
                }
                return FreeVirtualMemory + " B";
            }
        }

        /// <summary>
        /// Container for host <see cref="RAM"/> details.
        /// </summary>
        public RAM(ulong totalPhysicalMemory, ulong? freePhysicalMemory, ulong? totalVirtualMemory, ulong? freeVirtualMemory)
        {
            // Total physical memory is never null; zero stands in when WMI gives nothing, and
            // formats as "0 B".
            TotalPhysicalMemory = totalPhysicalMemory;
            FreePhysicalMemory = freePhysicalMemory;
            TotalVirtualMemory = totalVirtualMemory;
            FreeVirtualMemory = freeVirtualMemory;
        }
    }
}
