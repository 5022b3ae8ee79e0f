/*
 * Mirrors disk health into WMI. DiskMonitor's statuses are registered once and kept as a static
 * baseline. UpdateToWMI writes back only named disks whose Equals comparison with their baseline
 * entry fails.
 */
using ORMi;
using ProactiveMonitoringLibrary.MonitorItem;
using ProactiveMonitoringLibrary.WMI.Property;

namespace ProactiveMonitoringLibrary.WMI.DataProvider
{
    public class DiskProvider
    {
        private static readonly List<DiskProperty> _diskTempData = [];

        public DiskProvider()
        {
            WMIHelper helper = new(@"root/SelmeriaIPC");
            DiskMonitor diskMonitor = new();
            foreach (var diskProperty in diskMonitor.GetDiskHealthStatus())
            {
                _diskTempData.Add(diskProperty);
                helper.AddInstance(diskProperty);
            }
        }

        public void UpdateToWMI(List<DiskProperty> diskInstances)
        {
            var helper = new WMIHelper(@"root/SelmeriaIPC");
            foreach (DiskProperty diskInstance in diskInstances)
            {
                var diskTempData = _diskTempData.FirstOrDefault(x => x.Name == diskInstance.Name);
                var idx = _diskTempData.FindIndex(x => x.Name == diskInstance.Name);
                // Disks missing from the baseline are ignored rather than added. A changed disk
                // replaces its baseline entry, so the same change is written only once.
                if (diskTempData != null && !diskTempData.Equals(diskInstance))
                {
                    helper.UpdateInstance(diskInstance);
                    _diskTempData[idx] = diskInstance;
                }
            }
        }
    }
}
