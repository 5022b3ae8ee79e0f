/*
 * Watches two power modules reported through WMI and raises an alarm when either reads "Failed".
 * The constructor stores a name-only default configuration only when none exists and the hardware
 * reports Support. Each event reloads the single configuration from WMI before checking the
 * modules. For a failed module it writes a console and event log warning on every event. The alarm
 * program runs once per failure stretch, tracked by a per-module flag that resets when that module
 * no longer reads "Failed".
 */
using ORMi;
using ProactiveMonitoringLibrary.WMI.Property;
using System;
using System.Diagnostics;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI.EventWatcher
{
    [SupportedOSPlatform("windows")]
    public class PowerIndicatorWatcher : EventWatcher
    {
        /// <summary>
        /// A single reused object whose fields UpdateConfiguration overwrites on every event.
        /// </summary>
        private readonly BasicAlarmConfiguration _configuration = new BasicAlarmConfiguration();
        /// <summary>
        /// Index 0 tracks module 1 and index 1 tracks module 2. True means the alarm program has
        /// already run for the current failure.
        /// </summary>
        private readonly bool[] _alarmFlag = new bool[2];
        private enum EventID
        {
            PowerModuleStatus = 601,
        }

        /// <summary>
        /// Static and nullable. It becomes null whenever a query finds no stored configuration
        /// instance.
        /// </summary>
        private static PowerIndicatorConfigurationProperty? _powerIndicatorConfiguration = new PowerIndicatorConfigurationProperty();

        public PowerIndicatorWatcher() : base()
        {
            var wmiHelper = new WMIHelper("root/SelmeriaIPC");
            _powerIndicatorConfiguration = wmiHelper.QueryFirstOrDefault<PowerIndicatorConfigurationProperty>();
            PowerIndicatorProperty powerIndicatorInstance = wmiHelper.QueryFirstOrDefault<PowerIndicatorProperty>()!;

            // A default configuration is created only when nothing is stored and the hardware
            // reports Support. In every other case nothing is written.
            if (_powerIndicatorConfiguration == null)
            {
                Console.WriteLine("==============Init PowerIndicatorConfiguration================");
                if (powerIndicatorInstance.Support)
                {
                    var newPowerIndicatorConfiguration = new PowerIndicatorConfigurationProperty
                    {
                        Name = powerIndicatorInstance.Name!,
                    };
                    wmiHelper.AddInstance(newPowerIndicatorConfiguration);
                }
            }
        }


        public void OnWMIEventArrived(PowerIndicatorProperty? powerIndicatorInstance)
        {
            try
            {
                // Reloading first makes configuration edits apply immediately. With no stored
                // configuration every flag reads false and the path reads null, so nothing is
                // reported.
                UpdateConfiguration();

                if (powerIndicatorInstance != null && powerIndicatorInstance.Support)
                {
                    // With alarms disabled neither module is examined, and both flags keep their
                    // last values.
                    if (_configuration.EnableAlarm)
                    {
                        // Exact, case-sensitive match. Any other value, including null, counts as
                        // not failed and re-arms the flag.
                        if (powerIndicatorInstance.PowerModule1 == "Failed")
                        {
                            if (_configuration.EnableEventLog)
                            {
                                Console.WriteLine("Power Module 1 has failed. Please check the status of the power module as soon as possible.");
                                Logger.WriteToWindowsEvent("Power Module 1 has failed. Please check the status of the power module as soon as possible.", EventLogEntryType.Warning, (int)EventID.PowerModuleStatus);
                            }
                            // The flag is set only after the program runs. With a blank path the
                            // flag stays false, so a later failed event runs the program once a
                            // path is configured.
                            if (!_alarmFlag[0] && !string.IsNullOrWhiteSpace(_configuration.AlarmProgramPath))
                            {
                                ExecuteAlarmOutput(_configuration.AlarmProgramPath!);
                                _alarmFlag[0] = true;
                            }
                        }
                        else
                        {
                            _alarmFlag[0] = false;
                        }

                        // Module 2 follows the same steps independently, using flag index 1, so
                        // one module recovering does not re-arm the other.
                        if (powerIndicatorInstance.PowerModule2 == "Failed")
                        {
                            if (_configuration.EnableEventLog)
                            {
                                Console.WriteLine("Power Module 2 has failed. Please check the status of the power module as soon as possible.");
                                Logger.WriteToWindowsEvent("Power Module 2 has failed. Please check the status of the power module as soon as possible.", EventLogEntryType.Warning, (int)EventID.PowerModuleStatus);
                            }
                            if (!_alarmFlag[1] && !string.IsNullOrWhiteSpace(_configuration.AlarmProgramPath))
                            {
                                ExecuteAlarmOutput(_configuration.AlarmProgramPath!);
                                _alarmFlag[1] = true;
                            }
                        }
                        else
                        {
                            _alarmFlag[1] = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error processing power indicator WMI event: " + ex.Message);
            }
        }

        private void UpdateConfiguration()
        {
            var wmiHelper = new WMIHelper("root/SelmeriaIPC");
            _powerIndicatorConfiguration = wmiHelper.QueryFirstOrDefault<PowerIndicatorConfigurationProperty>();

            _configuration.Name = _powerIndicatorConfiguration?.Name;
            // Comparing with true turns a missing configuration into false instead of a nullable
            // bool.
            _configuration.EnableAlarm = _powerIndicatorConfiguration?.EnableAlarm == true;
            _configuration.EnableEventLog = _powerIndicatorConfiguration?.EnableEventLog == true;
            _configuration.AlarmProgramPath = _powerIndicatorConfiguration?.AlarmProgramPath;
        }
    }
}
