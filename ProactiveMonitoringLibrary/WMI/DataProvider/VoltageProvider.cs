/*
 * Mirrors voltage readings into WMI namespace root/SelmeriaIPC. Construction takes one
 * VoltageMonitor reading, adds each result as an instance and stores it. Each UpdateToWMI call
 * pushes only readings that match a stored name and differ by Equals, and then stores them in
 * place.
 */
using ORMi;
using ProactiveMonitoringLibrary.MonitorItem;
using ProactiveMonitoringLibrary.WMI.Property;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI.DataProvider
{
    [SupportedOSPlatform("windows")]
    public class VoltageProvider
    {
        /// <summary>
        /// Static, so every VoltageProvider sees and extends the same stored list.
        /// </summary>
        private static readonly List<VoltageProperty> _voltageTempData = [];

        public VoltageProvider()
        {
            WMIHelper helper = new(@"root/SelmeriaIPC");
            VoltageMonitor voltageMonitor = new();
            foreach (var voltageProperty in voltageMonitor.GetVoltageStatus())
            {
                _voltageTempData.Add(voltageProperty);
                helper.AddInstance(voltageProperty);
            }
        }

        public void UpdateToWMI(List<VoltageProperty> voltageInstances)
        {
            var helper = new WMIHelper(@"root/SelmeriaIPC");
            foreach (VoltageProperty voltageInstance in voltageInstances)
            {
                var voltageData = _voltageTempData.FirstOrDefault(x => x.Name == voltageInstance.Name);
                var idx = _voltageTempData.FindIndex(x => x.Name == voltageInstance.Name);
                // A name added after construction is never published by this method; the stored
                // list only changes at an index found above.
                if (voltageData != null && !voltageData.Equals(voltageInstance))
                {
                    helper.UpdateInstance(voltageInstance);
                    _voltageTempData[idx] = voltageInstance;
                }
            }
        }
    }
}
