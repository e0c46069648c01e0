// Stand-in for the WMI classes of System.Management, which Mono implements without any working
// query. It answers the five WQL classes the program asks for from this machine's /proc and /sys,
// with each value boxed in the type WMI gives it. Nothing here holds a handle, so Dispose has
// nothing to release.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> properties;

        public ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName] => properties.TryGetValue(propertyName, out var value) ? value : null;

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly IEnumerable<ManagementObject> objects;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator() => objects.GetEnumerator();

        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string className;

        /// <summary>
        /// Takes a query of the form "select * from CLASS".
        /// </summary>
        public ManagementObjectSearcher(string queryString)
        {
            className = queryString.Trim().Split(' ').Last();
        }

        public ManagementObjectCollection Get() => new ManagementObjectCollection(Query());

        public void Dispose() { }

        private IEnumerable<ManagementObject> Query()
        {
            switch (className.ToLowerInvariant())
            {
                case "win32_process": return Processes();
                case "win32_computersystem": return new[] { ComputerSystem() };
                case "win32_operatingsystem": return new[] { OperatingSystem() };
                case "win32_processor": return new[] { Processor() };
                case "win32_networkadapter": return NetworkAdapters();
                default: throw new NotSupportedException("WMI class not supported: " + className);
            }
        }

        private static string Read(string path)
        {
            try { return File.ReadAllText(path).Trim(); }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// A field of a "Name: value" file such as /proc/meminfo, without its unit; 0 when absent.
        /// </summary>
        private static ulong Field(string text, string name)
        {
            var match = Regex.Match(text ?? "", "^" + name + @":\s*(\d+)", RegexOptions.Multiline);
            return match.Success ? ulong.Parse(match.Groups[1].Value) : 0;
        }

        private static IEnumerable<ManagementObject> Processes()
        {
            foreach (var folder in Directory.GetDirectories("/proc").Where(x => Regex.IsMatch(Path.GetFileName(x), @"^\d+$")))
            {
                var name = Read(folder + "/comm");
                var status = Read(folder + "/status");
                // A process that ended since the listing, or that ended and waits to be reaped, is
                // left out.
                if (name == null || Regex.IsMatch(status ?? "", @"^State:\s*Z", RegexOptions.Multiline)) continue;
                yield return new ManagementObject(new Dictionary<string, object>
                {
                    ["ProcessId"] = uint.Parse(Path.GetFileName(folder)),
                    ["Name"] = name,
                    ["WorkingSetSize"] = Field(status, "VmRSS") * 1024,
                });
            }
        }

        private static ManagementObject ComputerSystem()
        {
            return new ManagementObject(new Dictionary<string, object>
            {
                ["Manufacturer"] = Read("/sys/class/dmi/id/sys_vendor") ?? "",
                ["Model"] = Read("/sys/class/dmi/id/product_name") ?? "",
                ["TotalPhysicalMemory"] = Field(Read("/proc/meminfo"), "MemTotal") * 1024,
            });
        }

        /// <summary>
        /// Memory figures in kilobytes, as WMI gives them.
        /// </summary>
        private static ManagementObject OperatingSystem()
        {
            var meminfo = Read("/proc/meminfo");
            return new ManagementObject(new Dictionary<string, object>
            {
                ["FreePhysicalMemory"] = Field(meminfo, "MemAvailable"),
                ["TotalVirtualMemorySize"] = Field(meminfo, "MemTotal") + Field(meminfo, "SwapTotal"),
                ["FreeVirtualMemory"] = Field(meminfo, "MemAvailable") + Field(meminfo, "SwapFree"),
            });
        }

        private static ManagementObject Processor()
        {
            var cpuinfo = Read("/proc/cpuinfo") ?? "";
            var name = Regex.Match(cpuinfo, @"^(model name|Hardware)\s*:\s*(.+)$", RegexOptions.Multiline).Groups[2].Value;
            if (name == "") name = RuntimeInformation.OSArchitecture + " processor";
            // cpufreq gives kilohertz; WMI gives megahertz.
            uint.TryParse(Read("/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq"), out var maxFrequency);
            // Logical processors that share a core count once.
            var cores = Directory.GetDirectories("/sys/devices/system/cpu", "cpu*")
                .Select(x => Read(x + "/topology/thread_siblings_list")).Where(x => x != null).Distinct().Count();
            return new ManagementObject(new Dictionary<string, object>
            {
                ["Name"] = name,
                ["MaxClockSpeed"] = maxFrequency / 1000,
                ["NumberOfCores"] = (uint)(cores > 0 ? cores : Environment.ProcessorCount),
            });
        }

        private static IEnumerable<ManagementObject> NetworkAdapters()
        {
            foreach (var folder in Directory.GetDirectories("/sys/class/net"))
            {
                var name = Path.GetFileName(folder);
                var wireless = name.StartsWith("wl") || Directory.Exists(folder + "/wireless");
                // The kernel gives megabits per second, or -1 or nothing when it does not know.
                long.TryParse(Read(folder + "/speed"), out var speed);
                yield return new ManagementObject(new Dictionary<string, object>
                {
                    ["Name"] = name,
                    ["NetConnectionID"] = wireless ? "Wi-Fi (" + name + ")" : name,
                    ["Speed"] = speed > 0 ? (object)((ulong)speed * 1000000) : null,
                    ["NetEnabled"] = (Convert.ToInt32(Read(folder + "/flags") ?? "0", 16) & 1) == 1,
                    ["PhysicalAdapter"] = Read(folder + "/type") == "1",
                    ["NetConnectionStatus"] = (ushort)(Read(folder + "/carrier") == "1" ? 2 : 7),
                });
            }
        }
    }
}
