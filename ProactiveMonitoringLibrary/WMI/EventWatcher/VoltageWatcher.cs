/*
 * Checks voltage readings against thresholds stored in WMI. The constructor loads the
 * configuration instances, creating a default per supported sensor when none exist, and builds one
 * alarm-checking state per sensor reported. Each OnWMIEventArrived call reloads the configuration,
 * runs the inherited lower and upper checks on every supported reading of at least 1.0 V, and
 * saves the updated state. The overrides format the warnings with volt units.
 */
using ORMi;
using ProactiveMonitoringLibrary.WMI.Property;
using System.Diagnostics;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI.EventWatcher
{
    [SupportedOSPlatform("windows")]
    public class VoltageWatcher : EventWatcher
    {
        /// <summary>
        /// Shared by every VoltageWatcher because it is static, and overwritten on each reload.
        /// </summary>
        private static List<VoltageConfigurationProperty> _voltageConfigurationList = [];
        private readonly List<ThresholdAlarmConfiguration> _configurationList = [];
        /// <summary>
        /// Alarm state per sensor, looked up by Name and kept across events. Entries are added only
        /// during construction.
        /// </summary>
        private readonly List<ThresholdAlarmChecking> _checkingList = [];

        /// <summary>
        /// Event IDs that keep voltage warnings separate from temperature ones in the Windows event
        /// log.
        /// </summary>
        private enum EventID
        {
            LowerThreshold = 1001,
            UpperThreshold = 1002,
        }

        public VoltageWatcher()
        {
            var helper = new WMIHelper(@"root/SelmeriaIPC");
            _voltageConfigurationList = [.. helper.Query<VoltageConfigurationProperty>()];
            var voltageInstances = helper.Query<VoltageProperty>().ToList();
            // Seeding runs only when WMI holds no voltage configuration at all. A sensor added
            // later stays without configuration and is skipped.
            if (_voltageConfigurationList.Count == 0)
            {
                Console.WriteLine("==============Init VoltageConfiguration================");
                foreach (var voltageInstance in voltageInstances)
                {
                    if (voltageInstance.Support == true)
                    {
                        VoltageConfigurationProperty voltageConfigurationInstance = new() { Name = voltageInstance.Name };
                        helper.AddInstance(voltageConfigurationInstance);
                        _voltageConfigurationList.Add(voltageConfigurationInstance);
                    }
                }
            }
            // Unlike the configuration seeding, states are created for every reported sensor,
            // supported or not. The lookup below therefore finds a state for any sensor present at
            // construction.
            foreach (var voltageInstance in voltageInstances)
            {
                ThresholdAlarmChecking checking = new()
                {
                    Name = voltageInstance.Name,
                };

                _checkingList.Add(checking);

            }
        }

        public void OnWMIEventArrived(List<VoltageProperty> voltageInstances)
        {
            try
            {
                // Reloaded on every event so threshold edits in WMI apply immediately.
                UpdateConfiguration();
                if (voltageInstances != null)
                {
                    foreach (var instance in voltageInstances.Where(i => i.Support))
                    {
                        // A Name that was not reported at construction gives -1 and the indexer
                        // throws, which ends the batch through the catch.
                        var idx = _checkingList.FindIndex(c => c.Name == instance.Name);
                        var checking = _checkingList[idx];

                        var configuration = _configurationList.FirstOrDefault(c => c.Name == instance.Name);
                        // Readings below 1.0 are skipped without changing state. For example, 0.9
                        // is ignored and 1.0 is checked.
                        if (configuration == null || instance.Voltage < 1.0)
                        {
                            continue;
                        }
                        CheckLowerAlarm(configuration, ref checking, instance.Voltage);
                        CheckUpperAlarm(configuration, ref checking, instance.Voltage);

                        // Writes back the state the checks updated through ref, so the next event
                        // resumes from it.
                        _checkingList[idx] = checking;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are printed and swallowed, so readings after the failing one are not
                // checked in this call.
                Console.WriteLine($"Error processing voltage WMI event: {ex.Message}");
            }


        }
        /// <summary>
        /// Logged as a Warning with ID 1001 and echoed to the console.
        /// </summary>
        protected override void CreateLowerEventLog(ThresholdAlarmConfiguration configuration, string value)
        {
            Logger.WriteToWindowsEvent($"Warning: {configuration.Name} voltage ({value} V) is below the lower threshold ({configuration.LowerThreshold} V).", EventLogEntryType.Warning, (int)EventID.LowerThreshold);
            Console.WriteLine($"Warning: {configuration.Name} voltage ({value} V) is below the lower threshold ({configuration.LowerThreshold} V).");
        }

        protected override void CreateUpperEventLog(ThresholdAlarmConfiguration configuration, string value)
        {
            Logger.WriteToWindowsEvent($"Warning: {configuration.Name} voltage ({value} V) exceeds the upper threshold ({configuration.UpperThreshold} V).", EventLogEntryType.Warning, (int)EventID.UpperThreshold);
            Console.WriteLine($"Warning: {configuration.Name} voltage ({value} V) exceeds the upper threshold ({configuration.UpperThreshold} V).");
        }

        /// <summary>
        /// Clears and rebuilds the converted list from a fresh query, so removed configurations
        /// stop applying and each field is copied one to one.
        /// </summary>
        private void UpdateConfiguration()
        {
            var helper = new WMIHelper(@"root/SelmeriaIPC");
            _voltageConfigurationList = helper.Query<VoltageConfigurationProperty>().ToList();

            _configurationList.Clear();
            foreach (var item in _voltageConfigurationList)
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
