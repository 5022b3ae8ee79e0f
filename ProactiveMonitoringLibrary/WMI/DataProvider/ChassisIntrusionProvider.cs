/*
 * Mirrors chassis intrusion status into WMI. The constructor registers each status reported by
 * ChassisIntrusionMonitor and keeps it as a baseline in a static list that all instances share.
 * UpdateToWMI writes back an incoming instance only when Equals says it differs from the baseline
 * entry with the same Name, then replaces that baseline entry.
 */
using ORMi;
using ProactiveMonitoringLibrary.MonitorItem;
using ProactiveMonitoringLibrary.WMI.Property;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI.DataProvider
{
    [SupportedOSPlatform("windows")]
    public class ChassisIntrusionProvider
    {
        private static readonly List<ChassisIntrusionProperty> _chassisIntrusionTempData = [];

        public ChassisIntrusionProvider()
        {
            WMIHelper helper = new(@"root/SelmeriaIPC");
            ChassisIntrusionMonitor chassisIntrusionMonitor = new();
            foreach (var chassisIntrusionProperty in chassisIntrusionMonitor.GetChassisIntrusionStatus())
            {
                _chassisIntrusionTempData.Add(chassisIntrusionProperty);
                helper.AddInstance(chassisIntrusionProperty);
            }
        }

        public void UpdateToWMI(List<ChassisIntrusionProperty> chassisIntrusionInstances)
        {
            var helper = new WMIHelper(@"root/SelmeriaIPC");
            foreach (ChassisIntrusionProperty chassisIntrusionInstance in chassisIntrusionInstances)
            {
                var chassisIntrusionTempData = _chassisIntrusionTempData.FirstOrDefault(x => x.Name == chassisIntrusionInstance.Name);
                var idx = _chassisIntrusionTempData.FindIndex(x => x.Name == chassisIntrusionInstance.Name);
                // An instance whose Name is not in the baseline gets null here and is skipped, so
                // sensors that appear after construction are never written. In that case idx is -1
                // but goes unused.
                if (chassisIntrusionTempData != null && !chassisIntrusionTempData.Equals(chassisIntrusionInstance))
                {
                    helper.UpdateInstance(chassisIntrusionInstance);
                    _chassisIntrusionTempData[idx] = chassisIntrusionInstance;
                }
            }
        }
    }
}
