/*
 * Alarms on RAID volumes whose redundancy status reported through WMI is neither "Healthy" nor
 * "Normal". Construction matches stored per-volume configurations against the volumes reported
 * now. It adds name-only defaults for new volumes, deletes entries with no matching volume and
 * seeds a checking record for each volume. Each event reloads the configuration list, then checks
 * every volume that has alarms enabled. A degraded volume gets a console and event log warning on
 * every event, and the alarm program runs once per degraded stretch. A good status re-arms the
 * record's flag.
 */
using ORMi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Versioning;
using ProactiveMonitoringLibrary.WMI.Property;

namespace ProactiveMonitoringLibrary.WMI.EventWatcher
{
    [SupportedOSPlatform("windows")]
    public class RAIDWatcher : EventWatcher
    {
        /// <summary>
        /// Per-volume alarm settings rebuilt from WMI on every event and matched by Name.
        /// </summary>
        private readonly List<BasicAlarmConfiguration> _configurationList = new List<BasicAlarmConfiguration>();
        /// <summary>
        /// Per-volume alarm flags that persist across events, looked up by Name.
        /// </summary>
        private readonly List<BasicAlarmChecking> _checkingList = new List<BasicAlarmChecking>();
        private enum EventID
        {
            RedundancyStatus = 701,
        }
        
        /// <summary>
        /// Static and shared by all instances. It is replaced at construction and on every reload.
        /// </summary>
        private static List<RAIDConfigurationProperty> _raidConfigurationList = new List<RAIDConfigurationProperty>();

        public RAIDWatcher() : base()
        {
            var wmiHelper = new WMIHelper("root/SelmeriaIPC");
            _raidConfigurationList = wmiHelper.Query<RAIDConfigurationProperty>().ToList();
            List<RAIDProperty> raidInstances = wmiHelper.Query<RAIDProperty>().ToList();
            
            // An empty store means first use, so a name-only default configuration is written for
            // every reported volume.
            if (_raidConfigurationList.Count == 0)
            {
                Console.WriteLine("==============Init RAIDConfiguration================");
                // Reinit _RAIDConfigurationList
                foreach (var instance in raidInstances)
                {
                    var newRAIDConfiguration = new RAIDConfigurationProperty
                    {
                        Name = instance.Name!,
                    };
                    // The local add keeps the next loop from writing a second instance for the
                    // same name.
                    wmiHelper.AddInstance(newRAIDConfiguration);
                    _raidConfigurationList.Add(newRAIDConfiguration);
                }
            }
            
            // Reinit _checkingList
            foreach (var instance in raidInstances)
            {
                //Add if instance is not present
                if (_raidConfigurationList.FirstOrDefault(x => x.Name == instance.Name) == null)
                {
                    // This handles volumes that appear after configuration was first stored.
                    var newRAIDConfiguration = new RAIDConfigurationProperty
                    {
                        Name = instance.Name!,
                    };
                    wmiHelper.AddInstance(newRAIDConfiguration);
                    _raidConfigurationList.Add(newRAIDConfiguration);
                }

                // Fresh records at construction mean no alarm counts as already raised.
                BasicAlarmChecking basicAlarmChecking = new BasicAlarmChecking
                {
                    Name = instance.Name!,
                };
                _checkingList.Add(basicAlarmChecking);
            }

            //Remove if instance is not present
            foreach (var raid in _raidConfigurationList)
            {
                // The entry is deleted from WMI only. The local list drops it at the next
                // UpdateConfiguration.
                if (raidInstances.FirstOrDefault(x => x.Name == raid.Name) == null)
                {
                    wmiHelper.RemoveInstance(raid);
                }
            }
        }

        public void OnWMIEventArrived(List<RAIDProperty>? raidInstances)
        {
            try
            {
                UpdateConfiguration();

                if (raidInstances != null)
                {
                    foreach (var instance in raidInstances)
                    {
                        // An unseen volume gets a record appended, so its index equals the Count
                        // before the add.
                        int index = _checkingList.FindIndex(c => c.Name == instance.Name);
                        if (index < 0)
                        {
                            index = _checkingList.Count;
                            _checkingList.Add(new BasicAlarmChecking { Name = instance.Name! });
                        }

                        var currentConfiguration = _configurationList.FirstOrDefault(c => c.Name == instance.Name);
                        
                        // This also fails for a null configuration. A volume without configuration
                        // or with alarms off is skipped, and its flag is unchanged.
                        if (currentConfiguration is { EnableAlarm: true })
                        {
                            // Both "Healthy" and "Normal" count as good. Any other text, including
                            // null, is abnormal and is reported on every event while it persists.
                            if (instance.RedundancyStatus != "Healthy" && instance.RedundancyStatus != "Normal")
                            {
                                if (currentConfiguration!.EnableEventLog)
                                {
                                    Console.WriteLine($"The redundancy status of {instance.Name} is {instance.RedundancyStatus}. Please check RAID status as soon as possible.");
                                    Logger.WriteToWindowsEvent($"The redundancy status of {instance.Name} is {instance.RedundancyStatus}. Please check RAID status as soon as possible.", EventLogEntryType.Warning, (int)EventID.RedundancyStatus);
                                }
                                // The flag is set only after the program runs. A blank path leaves
                                // it false, so a later degraded event retries once a path exists.
                                if (_checkingList[index].AlarmFlag == false)
                                {
                                    if (!string.IsNullOrWhiteSpace(currentConfiguration!.AlarmProgramPath))
                                    {
                                        ExecuteAlarmOutput(currentConfiguration.AlarmProgramPath!);
                                        _checkingList[index].AlarmFlag = true;
                                    }
                                }
                            }
                            else
                            {
                                // A good status re-arms the alarm for the next degradation.
                                _checkingList[index].AlarmFlag = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error processing raid WMI event: " + ex.Message);
            }
        }

        private void UpdateConfiguration()
        {
            var wmiHelper = new WMIHelper("root/SelmeriaIPC");
            _raidConfigurationList = wmiHelper.Query<RAIDConfigurationProperty>().ToList();

            // Clearing before refilling keeps settings removed from WMI from applying.
            _configurationList.Clear();
            foreach (var raidConfiguration in _raidConfigurationList)
            {
                BasicAlarmConfiguration config = new BasicAlarmConfiguration
                {
                    Name = raidConfiguration.Name!,
                    EnableAlarm = raidConfiguration.EnableAlarm,
                    EnableEventLog = raidConfiguration.EnableEventLog,
                    AlarmProgramPath = raidConfiguration.AlarmProgramPath
                };
                _configurationList.Add(config);
            }
        }
    }
}
