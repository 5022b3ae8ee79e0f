/*
 * Mirrors RAID disk status into WMI. RAIDDiskMonitor's disks are registered once and kept in a
 * static baseline list. UpdateToWMI writes back a disk only when it differs, by Equals, from the
 * baseline entry with the same Name.
 */
using ORMi;
using ProactiveMonitoringLibrary.MonitorItem;
using ProactiveMonitoringLibrary.WMI.Property;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI.DataProvider
{
    [SupportedOSPlatform("windows")]
    public class RAIDDiskProvider
    {
        static private List<RAIDDiskProperty> _raidDiskTempData = [];

        public RAIDDiskProvider()
        {
            WMIHelper helper = new(@"root/SelmeriaIPC");
            RAIDDiskMonitor raidDiskMonitor = new();
            foreach (var raidDiskProperty in raidDiskMonitor.GetRAIDDiskStatus())
            {
                _raidDiskTempData.Add(raidDiskProperty);
                helper.AddInstance(raidDiskProperty);
            }
        }

        public void UpdateToWMI(List<RAIDDiskProperty> raidDiskInstances)
        {
            foreach (RAIDDiskProperty raidDiskInstance in raidDiskInstances)
            {
                var helper = new WMIHelper(@"root/SelmeriaIPC");
                var raidDiskData = _raidDiskTempData.FirstOrDefault(x => x.Name == raidDiskInstance.Name);
                var idx = _raidDiskTempData.FindIndex(x => x.Name == raidDiskInstance.Name);
                // Disks not found in the baseline are skipped. A changed disk replaces its
                // baseline entry, so repeating the same value on later calls writes nothing.
                if (raidDiskData != null && !raidDiskData.Equals(raidDiskInstance))
                {
                    helper.UpdateInstance(raidDiskInstance);
                    _raidDiskTempData[idx] = raidDiskInstance;
                }
            }
        }
    }
}
