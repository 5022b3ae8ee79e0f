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
            
            MemoryProperty _memory = new MemoryProperty();

			_memory.Name = "Physical Memory";
			_memory.TotalSize = winOsInfo.TotalVisibleMemorySize / 1024;
			_memory.AvailableSize = winOsInfo.FreePhysicalMemory / 1024;
			_memory.Utilization = (int)(((double)(_memory.TotalSize - _memory.AvailableSize) / (double)_memory.TotalSize) * 100);

			return _memory;
		}

    }
}
