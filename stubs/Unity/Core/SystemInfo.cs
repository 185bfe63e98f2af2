// Stand-in for the Unity engine: SystemInfo, read from this machine (/proc); unknown values are 0.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class SystemInfo
    {
        /// <summary>Total memory in MB, from /proc/meminfo.</summary>
        public static int systemMemorySize => (int)(ReadProcNumber("/proc/meminfo", "MemTotal") / 1024.0);

        public static int processorCount => Environment.ProcessorCount;

        /// <summary>Processor frequency in MHz, from /proc/cpuinfo (0 when it is not given there).</summary>
        public static int processorFrequency => (int)ReadProcNumber("/proc/cpuinfo", "cpu MHz");

        /// <summary>There is no graphics device here, so its memory is unknown: 0.</summary>
        public static int graphicsMemorySize => 0;

        /// <summary>The number after "key:" on the first line of the file starting with key; 0 when missing.</summary>
        private static double ReadProcNumber(string path, string key)
        {
            try
            {
                foreach (var line in File.ReadLines(path))
                {
                    if (!line.StartsWith(key, StringComparison.Ordinal))
                    {
                        continue;
                    }
                    int colon = line.IndexOf(':');
                    if (colon < 0)
                    {
                        continue;
                    }
                    var parts = line.Substring(colon + 1).Trim().Split(' ');
                    if (double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                    {
                        return value;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return 0.0;
        }
    }
}
