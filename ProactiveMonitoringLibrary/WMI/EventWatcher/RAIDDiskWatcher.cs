/*
 * Alarms on RAID member disks whose WMI status is anything other than "Normal". Construction
 * matches stored per-disk configurations against the disks reported now. It adds name-only
 * defaults for new disks, deletes entries with no matching disk and seeds one checking record per
 * disk. Each event reloads the configuration list, then checks every disk that has alarms enabled.
 * An abnormal disk gets a console and event log warning on every event, and the alarm program runs
 * once per abnormal stretch using the record's flag. A "Normal" status clears the flag.
 */
using ORMi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProactiveMonitoringLibrary.WMI.Property;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI.EventWatcher
{
    [SupportedOSPlatform("windows")]
    public class RAIDDiskWatcher : EventWatcher
    {
        /// <summary>
        /// Per-disk alarm settings rebuilt from WMI on every event and matched to disks by Name.
        /// </summary>
        private readonly List<BasicAlarmConfiguration> _configurationList = new List<BasicAlarmConfiguration>();
        /// <summary>
        /// Per-disk alarm flags that persist across events, looked up by Name.
        /// </summary>
        private readonly List<BasicAlarmChecking> _checkingList = new List<BasicAlarmChecking>();
        private enum EventID
        {
            DiskStatus = 801,
        }
        
        /// <summary>
        /// Static, so all instances share it. It is replaced at construction and on every
        /// configuration reload.
        /// </summary>
        private static List<RAIDDiskConfigurationProperty> _raidDiskConfigurationList = new List<RAIDDiskConfigurationProperty>();

        public RAIDDiskWatcher() : base()
        {
            var wmiHelper = new WMIHelper("root/SelmeriaIPC");
            _raidDiskConfigurationList = wmiHelper.Query<RAIDDiskConfigurationProperty>().ToList();
            List<RAIDDiskProperty> raidDiskInstances = wmiHelper.Query<RAIDDiskProperty>().ToList();
            
            // With nothing stored yet, a name-only default configuration is written for every
            // reported disk.
            if (_raidDiskConfigurationList.Count == 0)
            {
                Console.WriteLine("==============Init RAIDDiskConfiguration================");
                // Reinit _RAIDDiskConfigurationList
                foreach (var instance in raidDiskInstances)
                {
                    var newRAIDDiskConfiguration = new RAIDDiskConfigurationProperty
                    {
                        Name = instance.Name!,
                    };
                    // Adding to the local list as well stops the following loop from creating a
                    // duplicate for the same name.
                    wmiHelper.AddInstance(newRAIDDiskConfiguration);
                    _raidDiskConfigurationList.Add(newRAIDDiskConfiguration);
                }
            }
            
            // Reinit _checkingList
            foreach (var instance in raidDiskInstances)
            {
                //Add if instance is not present
                if (_raidDiskConfigurationList.FirstOrDefault(x => x.Name == instance.Name) == null)
                {
                    // This covers disks that appear after configuration was first stored.
                    var newRAIDDiskConfiguration = new RAIDDiskConfigurationProperty
                    {
                        Name = instance.Name!,
                    };
                    wmiHelper.AddInstance(newRAIDDiskConfiguration);
                    _raidDiskConfigurationList.Add(newRAIDDiskConfiguration);
                }

                // Every disk present at construction starts with a fresh record, so no alarm is
                // considered already raised.
                BasicAlarmChecking basicAlarmChecking = new BasicAlarmChecking
                {
                    Name = instance.Name!,
                };
                _checkingList.Add(basicAlarmChecking);
            }

            //Remove if instance is not present
            foreach (var raidDisk in _raidDiskConfigurationList)
            {
                // The entry is deleted from WMI only. The local copy disappears at the next
                // UpdateConfiguration.
                if (raidDiskInstances.FirstOrDefault(x => x.Name == raidDisk.Name) == null)
                {
                    wmiHelper.RemoveInstance(raidDisk);
                }
            }
        }

        public void OnWMIEventArrived(List<RAIDDiskProperty>? raidDiskInstances)
        {
            try
            {
                UpdateConfiguration();

                if (raidDiskInstances != null)
                {
                    foreach (var instance in raidDiskInstances)
                    {
                        // A disk not seen at construction gets a record appended, so its index
                        // equals the Count before the add.
                        int index = _checkingList.FindIndex(c => c.Name == instance.Name);
                        if (index < 0)
                        {
                            index = _checkingList.Count;
                            _checkingList.Add(new BasicAlarmChecking { Name = instance.Name! });
                        }

                        var currentConfiguration = _configurationList.FirstOrDefault(c => c.Name == instance.Name);

                        // The property pattern also fails for a null configuration. A disk with no
                        // configuration or with alarms off is skipped, and its flag is left as it
                        // was.
                        if (currentConfiguration is { EnableAlarm: true })
                        {
                            // Exact, case-sensitive comparison. Any other status text, null
                            // included, is treated as abnormal.
                            if (instance.Status != "Normal")
                            {
                                if (currentConfiguration!.EnableEventLog)
                                {
                                    Console.WriteLine($"The status of disk (Serial Number : {instance.SerialNumber}) in Intel RAID {instance.RAIDVolume} is {instance.Status}. Please check disk status as soon as possible.");
                                    Logger.WriteToWindowsEvent($"The status of disk (Serial Number : {instance.SerialNumber}) in Intel RAID {instance.RAIDVolume} is {instance.Status}. Please check disk status as soon as possible.", EventLogEntryType.Warning, (int)EventID.DiskStatus);
                                }
                                // The flag is set only when the program actually runs. A blank
                                // path leaves it false, so a later abnormal event tries again.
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
                                // A Normal reading re-arms the alarm, so the next abnormal status
                                // runs the program again.
                                _checkingList[index].AlarmFlag = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error processing raid disk WMI event: " + ex.Message);
            }
        }

        private void UpdateConfiguration()
        {
            var wmiHelper = new WMIHelper("root/SelmeriaIPC");
            _raidDiskConfigurationList = wmiHelper.Query<RAIDDiskConfigurationProperty>().ToList();

            // Clearing before refilling drops settings that were removed from WMI.
            _configurationList.Clear();
            foreach (var raidDiskConfiguration in _raidDiskConfigurationList)
            {
                BasicAlarmConfiguration config = new BasicAlarmConfiguration
                {
                    Name = raidDiskConfiguration.Name!,
                    EnableAlarm = raidDiskConfiguration.EnableAlarm,
                    EnableEventLog = raidDiskConfiguration.EnableEventLog,
                    AlarmProgramPath = raidDiskConfiguration.AlarmProgramPath
                };
                _configurationList.Add(config);
            }
        }
    }
}
