/*
 * Mirrors network adapter status into WMI. NetworkMonitor's statuses are registered at
 * construction and kept in a static baseline list. UpdateToWMI rewrites an adapter only when its
 * Equals comparison with the stored entry of the same Name fails.
 */
using ORMi;
using ProactiveMonitoringLibrary.MonitorItem;
using ProactiveMonitoringLibrary.WMI.Property;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI.DataProvider
{
    [SupportedOSPlatform("windows")]
    public class NetworkProvider
    {
        private static readonly List<NetworkProperty> _networkTempData = [];

        public NetworkProvider()
        {
            WMIHelper helper = new(@"root/SelmeriaIPC");
            NetworkMonitor networkMonitor = new();
            foreach (var networkProperty in networkMonitor.GetNetworkStatus())
            {
                _networkTempData.Add(networkProperty);
                helper.AddInstance(networkProperty);
            }
        }

        public void UpdateToWMI(List<NetworkProperty> networkInstances)
        {
            var helper = new WMIHelper(@"root/SelmeriaIPC");
            foreach (NetworkProperty networkInstance in networkInstances)
            {
                var networkData = _networkTempData.FirstOrDefault(x => x.Name == networkInstance.Name);
                var idx = _networkTempData.FindIndex(x => x.Name == networkInstance.Name);
                // Adapters not present at construction find no baseline entry and are skipped. For
                // a changed adapter, idx points at the same entry found by FirstOrDefault, so that
                // entry is replaced.
                if (networkData != null && !networkData.Equals(networkInstance))
                {
                    helper.UpdateInstance(networkInstance);
                    _networkTempData[idx] = networkInstance;
                }
            }
        }
    }
}
