/*
 * Publishes partition status to WMI. The partitions from PartitionMonitor are registered at
 * construction and kept in a static baseline that all instances share. UpdateToWMI rewrites a
 * partition, matched by Name, when its utilization moves.
 */
using ORMi;
using ProactiveMonitoringLibrary.MonitorItem;
using ProactiveMonitoringLibrary.WMI.Property;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI.DataProvider
{
    [SupportedOSPlatform("windows")]
    public class PartitionProvider
    {
        static private List<PartitionProperty> _partitionTempData = [];

        public PartitionProvider()
        {
            var helper = new WMIHelper(@"root/SelmeriaIPC");
            foreach (var partitionProperty in PartitionMonitor.GetPartitionStatus())
            {
                _partitionTempData.Add(partitionProperty);
                helper.AddInstance(partitionProperty);
            }
        }

        public void UpdateToWMI(List<PartitionProperty> partitionInstances)
        {
            var helper = new WMIHelper(@"root/SelmeriaIPC");
            foreach (PartitionProperty partitionInstance in partitionInstances)
            {
                var partitionData = _partitionTempData.FirstOrDefault(p => p.Name == partitionInstance.Name);
                var idx = _partitionTempData.FindIndex(p => p.Name == partitionInstance.Name);
                // Only Utilization is compared, not the whole object. A change in any other field
                // is not written until the utilization also changes, and it is then written
                // together with it.
                if (partitionData != null && partitionData.Utilization != partitionInstance.Utilization)
                {
                    helper.UpdateInstance(partitionInstance);
                    _partitionTempData[idx] = partitionInstance;
                }
            }

        }
    }
}
