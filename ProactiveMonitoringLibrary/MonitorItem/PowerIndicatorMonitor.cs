/*
 * Builds the power indicator status for the device. The constructor reads the device profile and
 * its support settings. GetPowerIndicatorStatus then picks a reader by the configured method,
 * reads one value and maps it to the states of two power modules. The constructor must run before
 * the status call, because both the reader choice and the SuperIO settings come from the profile
 * it loaded.
 */
using ProactiveMonitoringLibrary.DeviceProfile;
using ProactiveMonitoringLibrary.MonitorItem.Abstract;
using ProactiveMonitoringLibrary.WMI.Property;
using System.Runtime.Versioning;
using static ProactiveMonitoringLibrary.DeviceProfile.PowerIndicatorDeviceProfile;

namespace ProactiveMonitoringLibrary.MonitorItem
{
    [SupportedOSPlatform("windows")]
    public class PowerIndicatorMonitor
    {
        /// <summary>
        /// Static, so every instance shares it and each construction replaces it; the status call
        /// uses whatever the most recent constructor read.
        /// </summary>
        public static SupportConfiguration _supportedConfig;
        private readonly dynamic _jsonReader;

        /// <summary>
        /// The reader's value is matched exactly against these three constants; 0x03 is 0x01 and
        /// 0x02 together.
        /// </summary>
        private const int PowerModule1Active = 0x01;
        private const int PowerModule2Active = 0x02;
        private const int PowerModuleBothActive = 0x03;

        public PowerIndicatorMonitor()
        {
            _jsonReader = DeviceProfileReader.ReadJsonDeviceProfile();

            _supportedConfig = PowerIndicatorDeviceProfile.ReadSupportConfiguration(_jsonReader);
        }

        public PowerIndicatorProperty GetPowerIndicatorStatus()
        {
            var powerIndicator = new PowerIndicatorProperty
            {
                Name = "Power Indicator",
                Support = _supportedConfig.Supported
            };

            if (powerIndicator.Support)
            {
                // The cast on the BMC arm gives the switch arms a common reader type. Any other
                // method string yields no reader, which leaves both module fields unset.
                var reader = _supportedConfig.Method switch
                {
                    "SuperIO" => new SuperIOPowerIndicatorReader(PowerIndicatorDeviceProfile.ReadSuperIOConfiguration(_jsonReader)),
                    "BMC" => (PowerIndicatorReader)new BMCPowerIndicatorReader(),
                    _ => null
                };

                if (reader != null)
                {
                    var powerIndicatorValue = reader.GetPowerIndicatorData();
                    // Example: a value of 0x02 gives module 1 "Failed" and module 2 "Active". Any
                    // other value, such as 0 or 4, gives "Unknown" for both.
                    switch (powerIndicatorValue)
                    {
                        case PowerModule1Active:
                            powerIndicator.PowerModule1 = "Active";
                            powerIndicator.PowerModule2 = "Failed";
                            break;
                        case PowerModule2Active:
                            powerIndicator.PowerModule1 = "Failed";
                            powerIndicator.PowerModule2 = "Active";
                            break;
                        case PowerModuleBothActive:
                            powerIndicator.PowerModule1 = "Active";
                            powerIndicator.PowerModule2 = "Active";
                            break;
                        default:
                            powerIndicator.PowerModule1 = "Unknown";
                            powerIndicator.PowerModule2 = "Unknown";
                            break;
                    }
                }
            }

            return powerIndicator;
        }

    }
}
