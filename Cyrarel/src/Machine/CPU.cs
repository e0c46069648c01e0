using System;

namespace Cyrarel.Machine
{
    public class CPU
    {
        public string Name { get; }

        public ulong MaxClockSpeed { get; }

        public string FormattedMaxClockSpeed
        {
            get
            {
                // Units step by factors of 1000, tested from largest down, so the first unit
                // giving a value of at least 1 wins; 3,000,000,000 gives "3 GHz". Results are
                // rounded to two decimals and use the current culture's decimal separator.
                if (MaxClockSpeed / Math.Pow(1000, 3) >= 1)
                {
                    return Math.Round(MaxClockSpeed / Math.Pow(1000, 3), 2).ToString() + " GHz";
                }
                else if (MaxClockSpeed / Math.Pow(1000, 2) >= 1)
                {
                    return Math.Round((MaxClockSpeed / Math.Pow(1000, 2)), 2).ToString() + " MHz";
                }
                else if (((float)MaxClockSpeed) / 1000 >= 1)
                {
                    return Math.Round(((float)MaxClockSpeed) / 1000, 2).ToString() + " KHz";
                }
                else
                {
                    // Values below 1000 are printed unrounded as whole hertz.
                    return MaxClockSpeed.ToString() + " Hz";
                }
            }
        }

        public uint NumberOfCores { get; }

        public CPU(string name, ulong maxClockSpeed, uint numberOfCores)
        {
            Name = name;
            MaxClockSpeed = maxClockSpeed;
            NumberOfCores = numberOfCores;
        }
    }
}
