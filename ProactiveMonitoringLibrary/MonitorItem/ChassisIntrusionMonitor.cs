using Newtonsoft.Json.Linq;
using ProactiveMonitoringLibrary.DeviceProfile;
using ProactiveMonitoringLibrary.MonitorItem.Abstract;
using ProactiveMonitoringLibrary.WMI.Property;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.MonitorItem
{
    /// <summary>
    /// One configuration is built per key of the profile's ChassisIntrusion section, once at
    /// construction, and every later status call reuses that list.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class ChassisIntrusionMonitor
    {
        /* Device profile configuration reader objects */
        private readonly dynamic _jsonReader;

        /* Supported device configuration */
        private readonly List<ChassisIntrusionDeviceProfile.SupportConfiguration> _supportedConfig = [];

        /* Constructor of monitor object */
        public ChassisIntrusionMonitor()
        {
            /* Read json configuration file of device profile */
            _jsonReader = DeviceProfileReader.ReadJsonDeviceProfile();

            /* Create supported configuration list */
            foreach (var item in (IDictionary<string, JToken>)_jsonReader.ChassisIntrusion)
            {
                /* Create supported configuration */
                dynamic cfg = ChassisIntrusionDeviceProfile.ReadSupportConfiguration(item.Key, _jsonReader);

                /* Add to supported configuration list */
                _supportedConfig.Add(cfg);
            }
        }

        /* Get chassis intrusion status */
        public List<ChassisIntrusionProperty> GetChassisIntrusionStatus()
        {
            List<ChassisIntrusionProperty> chassisIntrusionList = [];

            /* Foreach supported configuration */
            foreach (var config in _supportedConfig)
            {
                /* Create chassis intrusion data object */
                ChassisIntrusionProperty chassisIntrusion = new()
                {
                    Name = config.Component,
                    Support = config.Supported
                };

                /* Read chassis intrusion data if supported */
                if (chassisIntrusion.Support)
                {
                    // Only the "BMC" method has a reader. Any other method keeps the entry but
                    // leaves Status unset.
                    var chassisIntrusionReader = config.Method switch
                    {
                        "BMC" => (ChassisIntrusionReader)new BMCChassisIntrusionReader(chassisIntrusion.Name),
                        _ => null
                    };

                    if (chassisIntrusionReader != null)
                    {
                        chassisIntrusion.Status = chassisIntrusionReader.GetChassisIntrusionData();
                    }
                }
                /* Add to chassis intrusion data list */
                chassisIntrusionList.Add(chassisIntrusion);
            }
            /* Return result */
            return chassisIntrusionList;
        }
    }
}
