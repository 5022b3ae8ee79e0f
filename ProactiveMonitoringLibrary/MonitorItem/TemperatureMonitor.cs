using Newtonsoft.Json.Linq;
using ProactiveMonitoringLibrary.DeviceProfile;
using ProactiveMonitoringLibrary.MonitorItem.Abstract;
using ProactiveMonitoringLibrary.WMI.Property;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.MonitorItem
{
    [SupportedOSPlatform("windows")]
    public class TemperatureMonitor
    {
        /* Device profile configuration reader objects */
        private readonly dynamic _jsonReader;

        /* Supported device configuration */
        private readonly List<TemperatureDeviceProfile.SupportConfiguration> _supportedConfig = [];

        /* Constructor of monitor object */
        public TemperatureMonitor()
        {
            /* Read json configuration file of device profile */
            _jsonReader = DeviceProfileReader.ReadJsonDeviceProfile();

            /* Create supported configuration list */
            foreach (var item in (IDictionary<string, JToken>)_jsonReader.Temperature)
            {
                /* Create supported configuration */
                dynamic cfg = TemperatureDeviceProfile.ReadSupportConfiguration(item.Key, _jsonReader);

                /* Add to supported configuration list */
                _supportedConfig.Add(cfg);
            }
        }

        /* Get temperature status */
        public List<TemperatureProperty> GetTemperatureStatus()
        {
            // Unsupported components are also listed, with Temperature 0.
            List<TemperatureProperty> temperatureList = [];

            /* Foreach supported configuration */
            foreach (var config in _supportedConfig)
            {
                /* Create temperature data object */
                TemperatureProperty temp = new()
                {
                    Name = config.Component,
                    Support = config.Supported,
                    Temperature = 0
                };

                /* Read temperature data if supported */
                if (temp.Support)
                {
                    // The cast on the first arm gives the switch the common type
                    // TemperatureReader, so the BMC arm converts to it. Any other Method value
                    // yields null.
                    var tempReader = config.Method switch
                    {
                        "SuperIO" => (TemperatureReader)new SuperIOTemperatureReader(TemperatureDeviceProfile.ReadSuperIOConfiguration(temp.Name, _jsonReader)),
                        "BMC" => new BMCTemperatureReader(temp.Name),
                        _ => null
                    };

                    // With no reader, Temperature stays 0 while Support stays true. The entry is
                    // still added, so the result always has one entry per configured component.
                    if (tempReader != null)
                    {
                        // A new reader is built on every call, so no reader state carries over
                        // between calls.
                        temp.Temperature = tempReader.GetTemperatureData();
                    }
                }
                /* Add to temperature data list */
                temperatureList.Add(temp);
            }
            /* Return result */
            return temperatureList;
        }
    }
}
