/*
 * Reads the operating system's WMI memory counters, which are given in kilobytes, and turns them
 * into megabyte totals and a whole-number percentage of memory in use.
 */
using ORMi;
using ProactiveMonitoringLibrary.WMI.Property;
using ProactiveMonitoringLibrary.WMI.Win32_WMI;
using System.Linq;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.MonitorItem
{
    [SupportedOSPlatform("windows")]
    // Class representing a memory monitor and it's methods
    public class MemoryMonitor
    {
        public static MemoryProperty GetMemoryStatus()
        {
            Win32OperatingSystemInfo winOsInfo = new WMIHelper("root/CIMV2").Query<Win32OperatingSystemInfo>().FirstOrDefault();
            
            MemoryProperty memory = new MemoryProperty();

			memory.Name = "Physical Memory";
			// Example: 16,777,216 KB total gives 16384 MB, and 8,388,608 KB free gives 8192 MB.
			memory.TotalSize = winOsInfo.TotalVisibleMemorySize / 1024;
			memory.AvailableSize = winOsInfo.FreePhysicalMemory / 1024;
			// Computed in double, then truncated; with the values above, (16384 - 8192) / 16384 *
			// 100 = 50.
			memory.Utilization = (int)(((double)(memory.TotalSize - memory.AvailableSize) / memory.TotalSize) * 100);

			return memory;
		}

    }
}
