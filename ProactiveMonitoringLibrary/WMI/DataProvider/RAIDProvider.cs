/*
 * Publishes RAID status to WMI namespace root/SelmeriaIPC. The constructor takes one RAIDMonitor
 * reading, adds each entry as an instance and caches it. UpdateToWMI later writes only readings
 * whose name is cached and whose value differs, then replaces the cached copy.
 */
using ORMi;
using ProactiveMonitoringLibrary.MonitorItem;
using ProactiveMonitoringLibrary.WMI.Property;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI.DataProvider
{
    [SupportedOSPlatform("windows")]
    public class RAIDProvider
    {
        /// <summary>
        /// Static, so all RAIDProvider objects share one cache and each constructor call appends
        /// another full set.
        /// </summary>
        private static readonly List<RAIDProperty> _raidTempData = [];

        public RAIDProvider()
        {
            WMIHelper helper = new(@"root/SelmeriaIPC");
            RAIDMonitor raidMonitor = new();
            foreach (var raidProperty in raidMonitor.GetRAIDStatus())
            {
                _raidTempData.Add(raidProperty);
                helper.AddInstance(raidProperty);
            }
        }

        public void UpdateToWMI(List<RAIDProperty> raidInstances)
        {
            var helper = new WMIHelper(@"root/SelmeriaIPC");
            foreach (RAIDProperty raidInstance in raidInstances)
            {
                var raidData = _raidTempData.FirstOrDefault(x => x.Name == raidInstance.Name);
                var idx = _raidTempData.FindIndex(x => x.Name == raidInstance.Name);
                // A name the constructor never read gives null and index -1, so it is neither
                // written nor cached.
                if (raidData != null && !raidData.Equals(raidInstance))
                {
                    helper.UpdateInstance(raidInstance);
                    _raidTempData[idx] = raidInstance;
                }
            }
        }
    }
}
