/*
 * Reads host facts on demand, mostly through WMI queries with ManagementObjectSearcher and partly
 * through shell commands run by Terminal.GetOutput, and wraps them in NIC, RAM, CPU and
 * RunningProcess objects. Nothing is cached: every property read runs its queries again, and a
 * getter that reads NICs twice queries twice. Failures are mostly swallowed per WMI instance,
 * leaving defaults such as empty strings, zero, null or a placeholder adapter. The process methods
 * build on each other: raw processes are grouped by name, and the groups are then matched against
 * a list of regex patterns loaded from the web or, on any failure, from an embedded resource.
 */
using Cyrarel.Background;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Cyrarel.Machine
{
    /// <summary>
    /// For extracting information from the host operating system.
    /// </summary>
    public static class SystemInfo
    {
        /// <summary>
        /// The host operating system name.
        /// </summary>
        public static string OperatingSystem
        {
            get
            {
                // findstr /B keeps only lines that start with either label; if the command fails
                // GetOutput returns an empty string and this getter returns just " ()".
                string output = Terminal.GetOutput("systeminfo | findstr /B /C:\"OS Name\" /C:\"OS Version\"");
                // The lookbehind takes everything after the label to the end of that line, since .
                // does not match a newline; Trim removes the padding and the trailing carriage
                // return.
                string OSName = Regex.Match(output, @"(?<=OS Name:).*").Value.Trim();
                // The "N/A " token is dropped from the version text before it is wrapped in
                // parentheses after the name.
                string OSVersion = Regex.Match(output, @"(?<=OS Version:).*").Value.Trim().Replace("N/A ", "");
                return OSName + " (" + OSVersion + ")";
            }
        }

        /// <summary>
        /// The name of the host manufacturer.
        /// </summary>
        public static string Manufacturer
        {
            get 
            {
                var manufacturer = "";
                var searcher = new ManagementObjectSearcher("select * from Win32_ComputerSystem");
                // If several instances come back the last one wins; with none, the empty string is
                // returned.
                foreach (ManagementObject wmiObject in searcher.Get())
                {
                    manufacturer = (string)wmiObject["Manufacturer"];
                }

                return manufacturer;
            }
        }

        /// <summary>
        /// The model name for the host.
        /// </summary>
        public static string Model
        {
            get
            {
                var model = "";
                var searcher = new ManagementObjectSearcher("select * from Win32_ComputerSystem");
                // Same last-instance and empty-string rule as Manufacturer.
                foreach (ManagementObject wmiObject in searcher.Get())
                {
                    model = (string)wmiObject["Model"];
                }

                return model;
            }
        }

        /// <summary>
        /// A collection of <see cref="NIC"/> present on the host machine.
        /// </summary>
        public static NIC[] NICs
        {
            get
            {
                var list = new List<NIC>();
                using var searcher = new ManagementObjectSearcher("select * from Win32_NetworkAdapter");
                using var adapters = searcher.Get();

                foreach (ManagementObject mo in adapters)
                {
                    try
                    {
                        var name = (string)mo["Name"];
                        // Unboxing a null or differently typed Speed throws, and the catch skips
                        // that adapter, so every NIC in the result has a non-null Speed.
                        var speed = (ulong)mo["Speed"];
                        var netConnection = (bool)mo["NetEnabled"];
                        var physical = (bool)mo["PhysicalAdapter"];
                        list.Add(new NIC(name, speed, netConnection, physical));
                    }
                    catch { continue; }
                }

                return list.ToArray();
            }
        }

        /// <summary>
        /// The collection of active network cards from the host machine.
        /// </summary>
        public static NIC[] OnlineNICs
        {
            get
            {
                // With no adapters, or none enabled, a single placeholder is returned whose null
                // Speed formats as an empty string, so the array is never empty.
                if (NICs.Length == 0)
                {
                    return new NIC[] { new NIC("Unable to determine NIC", null, true, true) };
                }
                return NICs.Where((x) => x.NetEnabled).DefaultIfEmpty(new NIC("Unable to determine NIC", null, true, true)).ToArray();
            }
        }

        /// <summary>
        /// Determines the current active network card from the given host machine.
        /// </summary>
        public static NIC CurrentActiveNIC
        {
            get
            {
                if (NICs.Length == 0)
                {
                    return new NIC("Unable to determine NIC", null, true, true);
                }
                // Picks the first adapter in WMI order that is enabled, physical and whose name
                // lacks the case-sensitive text VirtualBox; otherwise the placeholder.
                return NICs.Where((x) => x.NetEnabled && x.PhysicalAdapter && !x.Name.Contains("VirtualBox"))
                    .DefaultIfEmpty(new NIC("Unable to determine NIC", null, true, true)).First();
            }
        }

        /// <summary>
        /// Container for RAM information for the host machine.
        /// </summary>
        public static RAM Memory
        {
            get
            {
                // Total physical memory stays 0 if the query yields nothing or the cast fails,
                // while the other three stay null, which RAM formats as empty strings.
                ulong TotalPhysicalMemory = 0;
                ulong? FreePhysicalMemory = null;
                ulong? TotalVirtualMemory = null;
                ulong? FreeVirtualMemory = null;

                var searcher = new ManagementObjectSearcher("select * from Win32_ComputerSystem");

                /* Gather total physical memory */
                foreach (ManagementObject mo in searcher.Get())
                {
                    try
                    {
                        TotalPhysicalMemory = (ulong)mo["TotalPhysicalMemory"];
                    }
                    catch { }
                }

                searcher = new ManagementObjectSearcher("select * from Win32_OperatingSystem");

                foreach (ManagementObject mo in searcher.Get())
                {
                    try
                    {
                        // Win32_OperatingSystem reports these in kilobytes, so each is scaled to
                        // bytes, e.g. 8388608 KB becomes 8589934592 bytes, which RAM shows as 8
                        // GB. If one cast throws, the values assigned before it are kept and the
                        // rest stay as they were.
                        FreePhysicalMemory = (ulong)mo["FreePhysicalMemory"] * 1024;
                        TotalVirtualMemory = (ulong)mo["TotalVirtualMemorySize"] * 1024;
                        FreeVirtualMemory = (ulong)mo["FreeVirtualMemory"] * 1024;
                    }
                    catch { }
                }

                return new RAM(TotalPhysicalMemory, FreePhysicalMemory, TotalVirtualMemory, FreeVirtualMemory);
            }
        }

        /// <summary>
        /// Gathers CPU information for the host machine.
        /// </summary>
        public static CPU Processor
        {
            get
            {
                string processorName = "";
                ulong processorSpeed = 0;
                uint processorCores = 0;

                var searcher = new ManagementObjectSearcher("select * from Win32_Processor");

                foreach (ManagementObject mo in searcher.Get())
                {
                    try
                    {
                        // Each processor instance overwrites the previous values, so on a
                        // multi-socket host all three come from the last one, e.g. 3400 MHz
                        // becomes 3400000000 Hz; a failed cast keeps whatever was set before it.
                        processorName = (string)mo["Name"];
                        // MaxClockSpeed is in MHz, scaled to Hz in a ulong, which holds any clock.
                        processorSpeed = (uint)mo["MaxClockSpeed"] * 1000000UL;
                        processorCores = (uint)mo["NumberOfCores"];
                    }
                    catch { }
                }

                return new CPU(processorName, processorSpeed, processorCores);
            }
        }

        /// <summary>
        /// The autotuning value of TCP receive window for the host machine.
        /// </summary>
        public static string AutoTuningLevel
        {
            get
            {
                // The lookbehind allows any spacing around the colon and \w+ captures one word of
                // the setting; if the label is absent Value is an empty string.
                return Regex.Match(Terminal.GetOutput("netsh interface tcp show global"), @"(?<=Receive Window Auto-Tuning Level\s*:\s*)\w+").Value;
            }
        }

        /// <summary>
        /// Gathers running process information from the OS and returns it in a usable
        /// format.
        /// </summary>
        /// <returns>An array of <see cref="RunningProcess"/>.</returns>
        public static RunningProcess[] GetRunningProcesses()
        {
            var list = new List<RunningProcess>();
            using var searcher = new ManagementObjectSearcher("select * from Win32_Process");
            using var processes = searcher.Get();

            foreach (ManagementObject mo in processes)
            {
                // Processes whose properties cannot be cast are left out, and each management
                // object is disposed in finally whether or not it was added.
                try
                {
                    var processId = (uint)mo["ProcessId"];
                    var name = (string)mo["Name"];
                    var workingSetSize = (ulong)mo["WorkingSetSize"];
                    list.Add(new RunningProcess(processId, name, workingSetSize));
                }
                catch { }
                finally { mo.Dispose(); }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Gathers running process information from the OS and returns it in a usable
        /// format. Groups processes by their common names.
        /// </summary>
        /// <returns>An array of <see cref="RunningProcessCollection"/>.</returns>
        public static RunningProcessCollection[] GetRunningProcessGroup()
        {
            var groups = new List<RunningProcessCollection>();

            // GroupBy uses the default string comparer, so names differing only in case form
            // separate groups; each group has at least one element, so First cannot fail.
            foreach (var processCollection in GetRunningProcesses().GroupBy((x) => x.Name).
                Select((x) => x.ToArray()).
                ToList())
            {
                var name = processCollection.First().Name;
                groups.Add(new RunningProcessCollection(name, processCollection));
            }

            return groups.ToArray();
        }

        /// <summary>
        /// Gathers running processes from the system which are in the blacklisted list.
        /// </summary>
        public static List<RunningProcessCollection> GetRunningBlacklistedProcesses()
        {
            var list = new List<String>();
            var output = new List<RunningProcessCollection>();

            try
            {
                // Any exception while downloading or parsing sends control to the embedded copy in
                // the catch block.
                using (WebClient wc = new WebClient())
                {
                    var xDocument = XDocument.Parse(wc.DownloadString("https://blacklist.example/app/processblacklist.xml"));
                    var processes = xDocument.Descendants("process");

                    foreach (var process in processes)
                    {
                        list.Add(process.Value);
                    }
                }
            }
            catch
            {
                var assembly = Assembly.GetExecutingAssembly();
                // Single throws unless exactly one embedded resource name ends with
                // processblacklist.xml, and that exception leaves this method.
                var resourceName = assembly.GetManifestResourceNames().Single(str => str.EndsWith("processblacklist.xml"));
        
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                using (StreamReader reader = new StreamReader(stream))
                {
                    var xDocument = XDocument.Parse(reader.ReadToEnd());
                    var processes = xDocument.Descendants("process");

                    foreach (var process in processes)
                    {
                        list.Add(process.Value);
                    }
                }
            }

            foreach (var processCollection in GetRunningProcessGroup())
            {
                foreach (var process in list)
                {
                    // Each entry is a regex pattern and IsMatch succeeds on a match anywhere in
                    // the name, ignoring case, so a pattern chrome matches a group named
                    // chrome.exe; an invalid pattern throws ArgumentException out of the method.
                    if (Regex.IsMatch(processCollection.ProcessName, process, RegexOptions.IgnoreCase))
                    {
                        output.Add(processCollection);
                    }
                }
            }

            return output;
        }
    }
}
