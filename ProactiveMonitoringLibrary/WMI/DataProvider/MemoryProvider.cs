/*
 * Publishes memory status to WMI. It registers one instance from MemoryMonitor at construction and
 * rewrites it only when Utilization changes.
 */
using ORMi;
using ProactiveMonitoringLibrary.MonitorItem;
using ProactiveMonitoringLibrary.WMI.Property;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI.DataProvider
{
    [SupportedOSPlatform("windows")]
    public class MemoryProvider
    {
        /// <summary>
        /// Per-instance and not seeded from the constructor's reading, so it starts at 0. The first
        /// update with a nonzero Utilization therefore always writes.
        /// </summary>
        private int _memoryTempData;

        public MemoryProvider()
        {
            var helper = new WMIHelper(@"root/SelmeriaIPC");
            MemoryProperty memoryProperty = MemoryMonitor.GetMemoryStatus();
            helper.AddInstance(memoryProperty);
        }

        public void UpdateToWMI(MemoryProperty memoryInstance)
        {
            var helper = new WMIHelper(@"root/SelmeriaIPC");
            if (_memoryTempData != memoryInstance.Utilization)
            {
                helper.UpdateInstance(memoryInstance);
                _memoryTempData = memoryInstance.Utilization;
            }
        }
    }
}
