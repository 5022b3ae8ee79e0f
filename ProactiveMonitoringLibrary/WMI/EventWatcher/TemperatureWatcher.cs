/*
 * Checks temperature readings against thresholds kept in WMI. The constructor loads the
 * configuration instances, seeding a default one per supported sensor if none exist at all, and
 * creates one alarm-checking state per supported sensor. On each OnWMIEventArrived, the
 * configuration is reloaded, every supported, in-range reading runs through the lower and upper
 * checks inherited from EventWatcher, and the resulting state is stored for the next event. The
 * two overrides supply the warning text and event IDs.
 */
using ORMi;
using ProactiveMonitoringLibrary.WMI.Property;
using System.Diagnostics;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI.EventWatcher
{
    [SupportedOSPlatform("windows")]
    public class TemperatureWatcher : EventWatcher
    {
        /// <summary>
        /// Static, so all TemperatureWatcher instances share it. It is replaced by every reload.
        /// </summary>
        private static List<TemperatureConfigurationProperty> _temperatureConfigurationList = [];
        private readonly List<ThresholdAlarmConfiguration> _configurationList = [];
        /// <summary>
        /// Per-sensor alarm state carried between events and matched to readings by Name. It is
        /// built only in the constructor.
        /// </summary>
        private readonly List<ThresholdAlarmChecking> _checkingList = [];
        /// <summary>
        /// Gives temperature warnings their own event IDs in the Windows event log, distinct from
        /// the voltage watcher's.
        /// </summary>
        private enum EventID
        {
            LowerThreshold = 901,
            UpperThreshold = 902,
        }

        public TemperatureWatcher()
        {
            var helper = new WMIHelper(@"root/SelmeriaIPC");
            _temperatureConfigurationList = [.. helper.Query<TemperatureConfigurationProperty>()];
            var temperatureInstances = helper.Query<TemperatureProperty>().ToList();
            // Defaults are created only when WMI holds no configuration at all. If some exist, a
            // sensor without an entry gets none and is skipped on every event.
            if (_temperatureConfigurationList.Count == 0)
            {
                Console.WriteLine("==============Init TemperatureConfiguration================");
                foreach (var temperatureInstance in temperatureInstances)
                {
                    if (temperatureInstance.Support == true)
                    {
                        TemperatureConfigurationProperty temperatureConfigurationInstance = new() { Name = temperatureInstance.Name };
                        helper.AddInstance(temperatureConfigurationInstance);
                        _temperatureConfigurationList.Add(temperatureConfigurationInstance);
                    }
                }
            }
            // States are created only for supported sensors, the same set that OnWMIEventArrived
            // processes.
            foreach (var temperatureInstance in temperatureInstances)
            {
                if (temperatureInstance.Support == true)
                {
                    ThresholdAlarmChecking checking = new()
                    {
                        Name = temperatureInstance.Name,
                    };

                    _checkingList.Add(checking);
                }
            }
        }

        public void OnWMIEventArrived(List<TemperatureProperty> temperatureInstances)
        {
            try
            {
                // Reloading first lets threshold changes made in WMI take effect for this same
                // batch.
                UpdateConfiguration();
                if (temperatureInstances != null)
                {
                    foreach (var instance in temperatureInstances.Where(i => i.Support))
                    {
                        // If a supported reading's Name had no state at construction, idx is -1
                        // and the indexer throws. The catch then stops processing of the remaining
                        // readings.
                        var idx = _checkingList.FindIndex(c => c.Name == instance.Name);
                        var checking = _checkingList[idx];

                        var configuration = _configurationList.FirstOrDefault(c => c.Name == instance.Name);
                        // Readings of exactly 0, or of 100 and above, leave the alarm state
                        // untouched. For example, 99 is checked and 100 is skipped.
                        if (configuration == null || instance.Temperature >= 100 || instance.Temperature == 0)
                        {
                            continue;
                        }
                        CheckLowerAlarm(configuration, ref checking, instance.Temperature);
                        CheckUpperAlarm(configuration, ref checking, instance.Temperature);

                        // Stores the state the checks returned through ref, so the next event
                        // continues from it.
                        _checkingList[idx] = checking;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a query error during the reload, is only written to the
                // console. No further readings are checked in this call.
                Console.WriteLine($"Error processing temperature WMI event: {ex.Message}");
            }
        }
        /// <summary>
        /// The warning goes to the event log with Warning type and ID 901, and the same text is
        /// printed to the console.
        /// </summary>
        protected override void CreateLowerEventLog(ThresholdAlarmConfiguration configuration, string value)
        {
            Logger.WriteToWindowsEvent($"Warning: {configuration.Name} temperature ({value}°C) is below the lower threshold ({configuration.LowerThreshold}°C).", EventLogEntryType.Warning, (int)EventID.LowerThreshold);
            Console.WriteLine($"Warning: {configuration.Name} temperature ({value}°C) is below the lower threshold ({configuration.LowerThreshold}°C).");
        }

        protected override void CreateUpperEventLog(ThresholdAlarmConfiguration configuration, string value)
        {
            Logger.WriteToWindowsEvent($"Warning: {configuration.Name} temperature ({value}°C) exceeds the upper threshold ({configuration.UpperThreshold}°C).", EventLogEntryType.Warning, (int)EventID.UpperThreshold);
            Console.WriteLine($"Warning: {configuration.Name} temperature ({value}°C) exceeds the upper threshold ({configuration.UpperThreshold}°C).");
        }

        /// <summary>
        /// Clearing before rebuilding makes configurations removed from WMI stop applying. Each
        /// entry copies its WMI instance's fields one to one.
        /// </summary>
        private void UpdateConfiguration()
        {
            var helper = new WMIHelper(@"root/SelmeriaIPC");
            _temperatureConfigurationList = helper.Query<TemperatureConfigurationProperty>().ToList();

            _configurationList.Clear();
            foreach (var item in _temperatureConfigurationList)
            {
                ThresholdAlarmConfiguration configuration = new()
                {
                    Name = item.Name,
                    EnableLowerAlarm = item.EnableLowerAlarm,
                    EnableUpperAlarm = item.EnableUpperAlarm,
                    EnableGracePeriod = item.EnableGracePeriod,
                    EnableEventLog = item.EnableEventLog,
                    LowerThreshold = item.LowerThreshold,
                    UpperThreshold = item.UpperThreshold,
                    GracePeriod = item.GracePeriod,
                    LowerAlarmProgramPath = item.LowerAlarmProgramPath,
                    UpperAlarmProgramPath = item.UpperAlarmProgramPath
                };
                _configurationList.Add(configuration);
            }
        }
    }
}
