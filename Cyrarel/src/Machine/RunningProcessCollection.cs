using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cyrarel.Machine
{
    /// <summary>
    /// A grouped collection of running processes which share a name.
    /// </summary>
    public class RunningProcessCollection : IEnumerable
    {
        /// <summary>
        /// The running processes with a common name.
        /// </summary>
        public List<RunningProcess> Items { get; }

        /// <summary>
        /// The name of the running process collection.
        /// </summary>
        public string ProcessName { get; }

        /// <summary>
        /// Container for running processes sharing a common name.
        /// </summary>
        /// <param name="processName">The name of the processes (e.g. chrome).</param>
        /// <param name="items">The running processes with a common name.</param>
        public RunningProcessCollection(string processName, List<RunningProcess> items)
        {
            ProcessName = processName;
            Items = items;
        }

        /// <summary>
        /// Container for running processes sharing a common name.
        /// </summary>
        /// <param name="processName">The name of the processes (e.g. chrome).</param>
        /// <param name="items">The running processes with a common name.</param>
        public RunningProcessCollection(string processName, RunningProcess[] items)
        {
            ProcessName = processName;
            Items = items.ToList();
        }

        /// <summary>
        /// Yields each process in list order; the enumerator is untyped, so consumers get object
        /// and must cast to RunningProcess.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (var process in Items)
            {
                yield return process;
            }
        }
    }
}
