/*
 * Builds server lists from the ServersSection configuration and picks the server with the lowest
 * average ping latency. DefaultServer is the entry flagged as default, and AllServers puts an
 * "Auto select" entry with no URL ahead of the configured ones. FindBestServer pings each
 * URL-bearing server and falls back to DefaultServer.
 */
using Cyrarel.Configs;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Cyrarel.Servers
{
    public static class IperfServers
    {
        /// <summary>
        /// Throws when no entry is flagged default, so FindBestServer fails before any ping if the
        /// flag is absent.
        /// </summary>
        public static Server DefaultServer => (ConfigurationManager.GetSection("ServersSection") as ServersConfigSection)
               .Servers.OfType<ServerElement>().FirstOrDefault(x => x.IsDefault) is { } serverElement
               ? new Server { Name = serverElement.Name, Url = serverElement.Url } : throw new Exception("Default server missing from App.config.");

        public static Server[] AllServers
        {
            get
            {
                // This entry's null Url is what FindBestServer checks to skip it.
                List<Server> serverList = new List<Server>
                {
                   new Server{ Name = "Auto select", Url = null }
                };
                var serversConfig = ConfigurationManager.GetSection("ServersSection") as ServersConfigSection;
                serverList.AddRange(serversConfig.Servers.OfType<ServerElement>().Select(x => new Server { Name = x.Name, Url = x.Url }));

                return serverList.ToArray();
            }
        }

        public static Server FindBestServer()
        {
            // Starting at float.MaxValue lets the first pinged server with any smaller average
            // replace the default.
            float latency = float.MaxValue;
            var server = DefaultServer;

            foreach (var srv in AllServers)
            {
                if (srv.Url != default)
                {
                    var ping = Diagnostics.NetworkTest.Ping(srv.Url, 2u);

                    // Strict less-than keeps the earlier server on a tie: with averages 20 and 20,
                    // the first stays chosen.
                    if (ping.AverageLatency < latency)
                    {
                        latency = ping.AverageLatency;
                        server = srv;
                    }
                }
            }

            return server;
        }
    }

    public class Server
    {
        public string Url { get; set; }

        public string Name { get; set; }
    }
}
