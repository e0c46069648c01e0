/*
 * Holds one process's ID, name and optional memory size in bytes, which both formatting properties
 * turn into display text.
 */
using System;

namespace Cyrarel.Machine
{
    public class RunningProcess
    {
        public uint ProcessID { get; }

        public string Name { get; }

        public ulong? MemoryUsed { get; }
        /// <summary>
        /// Units step by factors of 1024, tested from largest down, so the first unit giving at
        /// least 1 wins; 1,572,864 gives "1.5 MB", rounded to two decimals.
        /// </summary>
        public string FormattedMemory
        {
            get
            {
                // A null memory size gives an empty string here and in FormattedMemoryInKB.
                if (MemoryUsed == null)
                {
                    return "";
                }
                else if (MemoryUsed / Math.Pow(1024, 3) >= 1)
                {
                    return Math.Round(MemoryUsed.Value / Math.Pow(1024, 3), 2).ToString() + " GB";
                }
                else if (MemoryUsed / Math.Pow(1024, 2) >= 1)
                {
                    return Math.Round(MemoryUsed.Value / Math.Pow(1024, 2), 2).ToString() + " MB";
                }
                else if (((float)MemoryUsed.Value) / 1024 >= 1)
                {
                    return Math.Round(((float)MemoryUsed.Value) / 1024, 2).ToString() + " KB";
                }
                else
                {
                    // Values below 1024 print unrounded as whole bytes.
                    return MemoryUsed.ToString() + " B";
                }
            }
        }
        public string FormattedMemoryInKB
        {
            get
            {
                if (MemoryUsed == null)
                {
                    return "";
                }
                // Divides by 1000 with integer division, truncating, so 1,572,864 gives "1572 KB".
                return string.Format("{0} KB", MemoryUsed / 1000);
            }
        }

        public RunningProcess(uint processID, string name, ulong? memory)
        {
            ProcessID = processID;
            Name = name;
            MemoryUsed = memory;
        }
    }
}
