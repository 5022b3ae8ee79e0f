/*
 * Keeps temperature readings in WMI namespace root/SelmeriaIPC. The constructor reads a
 * TemperatureMonitor once, adds every reading as an instance and records it in a static list.
 * UpdateToWMI looks up each new reading by name, and only when one is found and not Equals to it
 * does it update the WMI instance and overwrite the recorded entry, so later calls compare with
 * what WMI holds.
 */
using ORMi;
using ProactiveMonitoringLibrary.MonitorItem;
using ProactiveMonitoringLibrary.WMI.Property;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI.DataProvider
{
    [SupportedOSPlatform("windows")]
    public class TemperatureProvider
    {
        /// <summary>
        /// Static: the recorded readings outlive each provider object and build up across
        /// constructor calls.
        /// </summary>
        private static readonly List<TemperatureProperty> _temperatureTempData = [];

        public TemperatureProvider()
        {
            WMIHelper helper = new(@"root/SelmeriaIPC");
            TemperatureMonitor temperatureMonitor = new();
            foreach (var temperatureProperty in temperatureMonitor.GetTemperatureStatus())
            {
                _temperatureTempData.Add(temperatureProperty);
                helper.AddInstance(temperatureProperty);
            }
        }

        public void UpdateToWMI(List<TemperatureProperty> temperatureInstances)
        {
            var helper = new WMIHelper(@"root/SelmeriaIPC");
            foreach (TemperatureProperty temperatureInstance in temperatureInstances)
            {
                var temperatureData = _temperatureTempData.FirstOrDefault(x => x.Name == temperatureInstance.Name);
                var idx = _temperatureTempData.FindIndex(x => x.Name == temperatureInstance.Name);
                // Readings whose name was not present at construction are dropped here, because
                // FirstOrDefault gives null and FindIndex -1; with duplicate names both pick the
                // first match.
                if (temperatureData != null && !temperatureData.Equals(temperatureInstance))
                {
                    helper.UpdateInstance(temperatureInstance);
                    _temperatureTempData[idx] = temperatureInstance;
                }
            }
        }
    }
}
