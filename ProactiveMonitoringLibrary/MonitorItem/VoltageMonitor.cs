using Newtonsoft.Json.Linq;
using ProactiveMonitoringLibrary.DeviceProfile;
using ProactiveMonitoringLibrary.MonitorItem.Abstract;
using ProactiveMonitoringLibrary.WMI.Property;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.MonitorItem
{
    /// <summary>
    /// The profile is read only once, in the constructor, so the component list stays fixed for the
    /// monitor's lifetime.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class VoltageMonitor
    {
        /* Device profile configuration reader objects */
        private readonly dynamic _jsonReader;

        /* Supported device configuration */
        private readonly List<VoltageDeviceProfile.SupportConfiguration> _supportedConfig = [];

        /* Constructor of monitor object */
        public VoltageMonitor()
        {
            /* Read json configuration file of device profile */
            _jsonReader = DeviceProfileReader.ReadJsonDeviceProfile();

            /* Create supported configuration list */
            foreach (var item in (IDictionary<string, JToken>)_jsonReader.Voltage)
            {
                /* Create supported configuration */
                dynamic cfg = VoltageDeviceProfile.ReadSupportConfiguration(item.Key, _jsonReader);

                /* Add to supported configuration list */
                _supportedConfig.Add(cfg);
            }
        }

        /* Get voltage status */
        public List<VoltageProperty> GetVoltageStatus()
        {
            // Holds one entry per configuration, in profile order, whether or not it is supported.
            List<VoltageProperty> voltageList = [];

            /* Foreach supported configuration */
            foreach (var config in _supportedConfig)
            {
                /* Create voltage data object */
                VoltageProperty volt = new()
                {
                    Name = config.Component,
                    Support = config.Supported,
                    Voltage = 0.0,
                    ReferenceValue = config.ReferenceValue
                };

                /* Read voltage data if supported */
                if (volt.Support)
                {
                    // Method names are matched exactly and case-sensitively, so any other value
                    // gives no reader and the voltage is not read.
                    VoltageReader voltReader =
                        config.Method switch
                        {
                            "SuperIO" => new SuperIOVoltageReader(VoltageDeviceProfile.ReadSuperIOConfiguration(volt.Name, _jsonReader)),
                            "BMC" => new BMCVoltageReader(volt.Name),
                            _ => null
                        };
                    // Entries with an unknown method stay at 0.0, the same value as unsupported
                    // components, and are still added to the list.
                    if (voltReader != null)
                    {
                        volt.Voltage = voltReader.GetVoltageData();
                    }
                }
                /* Add to voltage data list */
                voltageList.Add(volt);
            }
            /* Return result */
            return voltageList;
        }
    }
}
