/*
 * Describes a service plan by name and by download and upload bandwidths in bits per second. A
 * null bandwidth is shown as "ADSL/VDSL" and has no fixed speed. The formatted properties scale a
 * bandwidth to the largest power of 1000 it reaches, and the operators order plans by download,
 * then upload.
 */
using System;

namespace Cyrarel.Plans
{
    public class Plan
    {
        // Properties
        public string Name { get; }
        public long? DownloadBandwidth { get; }
        public string FormattedDownloadBandwidth
        {
            get
            {
                if (DownloadBandwidth == null)
                    return "ADSL/VDSL";
                // E.g. 1500000000 gives "1.5 Gbps" and 50000000 gives "50 Mbps"; values under 1000
                // stay in bps.
                if ((DownloadBandwidth / Math.Pow(1000, 3)) >= 1)
                    return $"{Math.Round(DownloadBandwidth.Value / Math.Pow(1000, 3), 2)} Gbps";
                if ((DownloadBandwidth / Math.Pow(1000, 2)) >= 1)
                    return $"{Math.Round(DownloadBandwidth.Value / Math.Pow(1000, 2), 2)} Mbps";
                if ((DownloadBandwidth / 1000f) >= 1)
                    return $"{Math.Round(DownloadBandwidth.Value / 1000f, 2)} kbps";
                return $"{DownloadBandwidth} bps";
            }
        }
        public long? UploadBandwidth { get; }
        public string FormattedUploadBandwidth
        {
            get
            {
                if (UploadBandwidth == null)
                    return "ADSL/VDSL";
                if ((UploadBandwidth / Math.Pow(1000, 3)) >= 1)
                    return $"{Math.Round(UploadBandwidth.Value / Math.Pow(1000, 3), 2)} Gbps";
                if ((UploadBandwidth / Math.Pow(1000, 2)) >= 1)
                    return $"{Math.Round(UploadBandwidth.Value / Math.Pow(1000, 2), 2)} Mbps";
                if ((UploadBandwidth / 1000f) >= 1)
                    return $"{Math.Round(UploadBandwidth.Value / 1000f, 2)} kbps";
                return $"{UploadBandwidth} bps";
            }
        }
        /// <summary>
        /// Holds download then upload, as passed to the constructor.
        /// </summary>
        public long?[] Bandwidth { get; }

        // Constructors
        public Plan(string name, long? downloadBandwidth, long? uploadBandwidth)
        {
            this.Name = name;
            this.DownloadBandwidth = downloadBandwidth;
            this.UploadBandwidth = uploadBandwidth;
            this.Bandwidth = new long?[] { downloadBandwidth, uploadBandwidth };
        }

        // Operators
        public static bool operator <(Plan left, Plan right)
        {
            // Upload only breaks a tie in download. A null on either side of a lifted comparison
            // gives false, so a plan with no download speed is neither less nor greater than one
            // with a speed. Two null downloads count as equal and fall through to upload.
            if (left.DownloadBandwidth == right.DownloadBandwidth)
                return (left.UploadBandwidth < right.UploadBandwidth);
            return (left.DownloadBandwidth < right.DownloadBandwidth);
        }

        public static bool operator >(Plan left, Plan right)
        {
            if (left.DownloadBandwidth == right.DownloadBandwidth)
                return (left.UploadBandwidth > right.UploadBandwidth);
            return (left.DownloadBandwidth > right.DownloadBandwidth);
        }
    }
}
