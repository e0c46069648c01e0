/*
 * Reports local network state: whether a wireless adapter is connected, whether a configured test
 * address answers a ping, and the public IP and ipconfig text from shell commands.
 */
using System;
using System.Linq;
using System.Management;
using Cyrarel.Machine;

namespace Cyrarel.Diagnostics
{
    public static class NetworkStatus
    {
        public static bool ConnectedByWiFi
        {
            get
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_NetworkAdapter");
                using var moc = searcher.Get();
                foreach (ManagementObject mo in moc)
                {
                    // An adapter with a null property makes the unboxing cast or Contains throw,
                    // and the empty catch skips it. Only an adapter named like Wi-Fi or Wireless
                    // with NetConnectionStatus 2 gives true.
                    try
                    {
                        string conName = (string)mo["NetConnectionID"];
                        ushort conStatus = (ushort)mo["NetConnectionStatus"];
                        if (conName.Contains("Wi-Fi") || conName.Contains("Wireless"))
                        {
                            if (conStatus == 2)
                                return true;
                        }
                    }
                    catch { }
                    finally { mo.Dispose(); }
                }
                return false;
            }
        }

        private static string[] testIPs = System.Configuration.ConfigurationManager.AppSettings["OnlineTestIPs"].Split(',');

        public static bool IsOnline()
        {
            // Pings the configured addresses once each, in order, and stops at the first reply.
            // OnlineTestIPs is read once, when the class is first used, and needs at least four
            // comma-separated entries.
            if (NetworkTest.Ping(testIPs[0], 1).NumberOfSuccessfulPings == 1)
                return true;
            else if (NetworkTest.Ping(testIPs[1], 1).NumberOfSuccessfulPings == 1)
                return true;
            else if (NetworkTest.Ping(testIPs[2], 1).NumberOfSuccessfulPings == 1)
                return true;
            else if (NetworkTest.Ping(testIPs[3], 1).NumberOfSuccessfulPings == 1)
                return true;

            return false;
        }

        public static string GetWANIPAddress()
        {
            return Terminal.GetOutput("curl http://ipinfo.io/ip").Trim();
        }

        public static string GetIPConfig()
        {
            return Terminal.GetOutput("ipconfig -all").Trim();
        }
    }
}
