/*
 * Publishes power indicator status to WMI. The constructor registers PowerIndicatorMonitor's
 * instance. UpdateToWMI keeps no previous value and rewrites that instance on every call that
 * passes a supported indicator.
 */
using ORMi;
using ProactiveMonitoringLibrary.MonitorItem;
using ProactiveMonitoringLibrary.WMI.Property;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI.DataProvider
{
    [SupportedOSPlatform("windows")]
    public class PowerIndicatorProvider
    {
        public PowerIndicatorProvider()
        {
            var helper = new WMIHelper(@"root/SelmeriaIPC");
            PowerIndicatorMonitor indicatorMonitor = new();
            PowerIndicatorProperty powerIndicatorProperty = indicatorMonitor.GetPowerIndicatorStatus();
            helper.AddInstance(powerIndicatorProperty);
        }

        public void UpdateToWMI(PowerIndicatorProperty powerIndicatorInstance)
        {
            // When Support is false, nothing is written, so the WMI instance keeps whatever values
            // it last received.
            if (powerIndicatorInstance.Support)
            {
                var helper = new WMIHelper(@"root/SelmeriaIPC");
                helper.UpdateInstance(powerIndicatorInstance);
            }
        }
    }
}
