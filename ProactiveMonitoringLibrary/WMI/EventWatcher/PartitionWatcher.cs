/*
 * Raises utilization threshold alarms for disk partitions read through WMI. The constructor
 * matches the stored per-partition configuration instances against the partitions currently
 * reported. It creates name-only defaults for new partitions, deletes stored entries whose
 * partition is gone, and seeds one checking record per partition. Each call to OnWMIEventArrived
 * first rebuilds the threshold configuration list from WMI, so edits to the stored configuration
 * take effect on the next event. It then passes each partition's utilization to the base class
 * lower and upper checks. The two overrides supply the warning text and event IDs for those
 * directions.
 */
using ORMi;
using ProactiveMonitoringLibrary.WMI.Property;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI.EventWatcher
{
    [SupportedOSPlatform("windows")]
    public class PartitionWatcher : EventWatcher
    {
        /// <summary>
        /// Threshold settings rebuilt from the stored configuration on every event and matched to
        /// partitions by Name.
        /// </summary>
        private readonly List<ThresholdAlarmConfiguration> _configurationList = new List<ThresholdAlarmConfiguration>();
        /// <summary>
        /// Per-partition alarm state that persists across events, kept in step with
        /// _configurationList by Name, not by position.
        /// </summary>
        private readonly List<ThresholdAlarmChecking> _checkingList = new List<ThresholdAlarmChecking>();
        /// <summary>
        /// Event IDs written with the Windows event log entries, one per threshold direction.
        /// </summary>
        private enum EventID
        {
            LowerThreshold = 501,
            UpperThreshold = 502,
        }

        /// <summary>
        /// Static, so every PartitionWatcher shares this list. The constructor and
        /// UpdateConfiguration each replace it with a fresh query result.
        /// </summary>
        private static List<PartitionConfigurationProperty> _partitionConfigurationList = new List<PartitionConfigurationProperty>();

        public PartitionWatcher() : base()
        {
            // Every configuration and partition query in this class goes to the same custom WMI
            // namespace.
            var wmiHelper = new WMIHelper("root/SelmeriaIPC");
            _partitionConfigurationList = wmiHelper.Query<PartitionConfigurationProperty>().ToList();
            List<PartitionProperty> partitionInstances = wmiHelper.Query<PartitionProperty>().ToList();

            // An empty store means no configuration has been saved yet, so a default carrying only
            // the partition name is created for every partition found. Example: two partitions and
            // no stored entries give two new instances.
            if (_partitionConfigurationList.Count == 0)
            {
                Console.WriteLine("==============Init PartitionConfiguration================");
                // Reinit _partitionConfigurationList
                foreach (var instance in partitionInstances)
                {
                    var newPartitionConfiguration = new PartitionConfigurationProperty
                    {
                        Name = instance.Name!,
                    };
                    // AddInstance writes the new configuration into WMI. The local add keeps the
                    // list in step, so the next loop finds the name and does not create it again.
                    wmiHelper.AddInstance(newPartitionConfiguration);
                    _partitionConfigurationList.Add(newPartitionConfiguration);
                }
            }
            
            // Reinit _checkingList
            foreach (var instance in partitionInstances)
            {
                //Add if instance is not present
                if (_partitionConfigurationList.FirstOrDefault(x => x.Name == instance.Name) == null)
                {
                    // This covers partitions that appear after configuration was first stored. On
                    // a first run the branch above has already added every name, so this does not
                    // fire.
                    var newPartitionConfiguration = new PartitionConfigurationProperty
                    {
                        Name = instance.Name!,
                    };
                    wmiHelper.AddInstance(newPartitionConfiguration);
                    _partitionConfigurationList.Add(newPartitionConfiguration);
                }

                // Every partition present at construction gets a fresh checking record, so alarm
                // state starts cleared each time a watcher is built.
                ThresholdAlarmChecking thresholdAlarmChecking = new ThresholdAlarmChecking
                {
                    Name = instance.Name!,
                };
                _checkingList.Add(thresholdAlarmChecking);
            }

            //Remove if instance is not present
            foreach (var partition in _partitionConfigurationList)
            {
                // A stored configuration with no reported partition is deleted from WMI. It stays
                // in the local list until UpdateConfiguration queries again.
                if (partitionInstances.FirstOrDefault(x => x.Name == partition.Name) == null)
                {
                    wmiHelper.RemoveInstance(partition);
                }
            }
        }

        /// <summary>
        /// Receives the current partition readings. The catch keeps one failing event from
        /// propagating and prints only the exception message.
        /// </summary>
        public void OnWMIEventArrived(List<PartitionProperty>? partitionInstances)
        {
            try
            {
                // Reloading first means thresholds changed in WMI since the last event apply to
                // this one.
                UpdateConfiguration();

                if (partitionInstances != null)
                {
                    foreach (var instance in partitionInstances)
                    {
                        // Records are found by name. A partition not seen at construction gets a
                        // new record appended, and its index is the Count before the add.
                        int index = _checkingList.FindIndex(c => c.Name == instance.Name);
                        if (index < 0)
                        {
                            index = _checkingList.Count;
                            _checkingList.Add(new ThresholdAlarmChecking { Name = instance.Name! });
                        }
                        var thresholdAlarmChecking = _checkingList[index];

                        // A partition without matching configuration is skipped. Its checking
                        // record still exists, ready for when configuration appears.
                        var currentConfiguration = _configurationList.FirstOrDefault(c => c.Name == instance.Name);
                        if (currentConfiguration == null)
                        {
                            continue;
                        }

                        // Both checks receive the same checker by ref and may replace it. Lower
                        // runs before upper. Storing the checker back at the same index keeps the
                        // updated state for the next event.
                        CheckLowerAlarm(currentConfiguration!, ref thresholdAlarmChecking, instance.Utilization!);
                        CheckUpperAlarm(currentConfiguration!, ref thresholdAlarmChecking, instance.Utilization!);

                        _checkingList[index] = thresholdAlarmChecking;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error processing partition WMI event: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the same warning to the Windows event log under the lower-threshold ID and to the
        /// console. The value is the utilization already formatted as text.
        /// </summary>
        protected override void CreateLowerEventLog(ThresholdAlarmConfiguration configuration, string value)
        {
            Logger.WriteToWindowsEvent($"Warning: partition {configuration.Name} utilization ({value} %) is below the lower threshold ({configuration.LowerThreshold} %).", EventLogEntryType.Warning, (int)EventID.LowerThreshold);
            Console.WriteLine($"Warning: partition {configuration.Name} utilization ({value} %) is below the lower threshold ({configuration.LowerThreshold} %).");
        }

        /// <summary>
        /// Same as the lower case but uses the upper threshold and the upper-threshold event ID.
        /// </summary>
        protected override void CreateUpperEventLog(ThresholdAlarmConfiguration configuration, string value)
        {
            Logger.WriteToWindowsEvent($"Warning: partition {configuration.Name} utilization ({value} %) exceeds the upper threshold ({configuration.UpperThreshold} %).", EventLogEntryType.Warning, (int)EventID.UpperThreshold);
            Console.WriteLine($"Warning: partition {configuration.Name} utilization ({value} %) exceeds the upper threshold ({configuration.UpperThreshold} %).");
        }

        private void UpdateConfiguration()
        {
            // Queries again on every event and clears the list before refilling it. This stops
            // configurations deleted from WMI from lingering between events.
            var wmiHelper = new WMIHelper("root/SelmeriaIPC");
            _partitionConfigurationList = wmiHelper.Query<PartitionConfigurationProperty>().ToList();

            _configurationList.Clear();
            foreach (var partitionConfiguration in _partitionConfigurationList)
            {
                ThresholdAlarmConfiguration config = new ThresholdAlarmConfiguration
                {
                    Name = partitionConfiguration.Name!,
                    EnableLowerAlarm = partitionConfiguration.EnableLowerAlarm,
                    EnableUpperAlarm = partitionConfiguration.EnableUpperAlarm,
                    EnableGracePeriod = partitionConfiguration.EnableGracePeriod,
                    EnableEventLog = partitionConfiguration.EnableEventLog,
                    LowerThreshold = partitionConfiguration.LowerThreshold,
                    UpperThreshold = partitionConfiguration.UpperThreshold,
                    GracePeriod = partitionConfiguration.GracePeriod,
                    LowerAlarmProgramPath = partitionConfiguration.LowerAlarmProgramPath,
                    UpperAlarmProgramPath = partitionConfiguration.UpperAlarmProgramPath
                };
                _configurationList.Add(config);
            }
        }
    }
}
