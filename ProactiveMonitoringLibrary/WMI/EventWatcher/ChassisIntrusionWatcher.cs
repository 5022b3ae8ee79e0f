/*
 * Watches chassis intrusion status in the root/SelmeriaIPC WMI namespace and raises alarms only
 * for sensors whose Support flag is set. The constructor seeds configuration instances when none
 * exist and builds one checking entry per supported sensor. Each OnWMIEventArrived call rebuilds
 * the configuration snapshot and then matches readings to configuration and checking entries by
 * Name. A non-OK status logs a warning when enabled and runs the alarm program once per episode,
 * latched by AlarmFlag until the status returns to OK.
 */
using ORMi;
using ProactiveMonitoringLibrary.WMI.Property;
using System.Diagnostics;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI.EventWatcher;

[SupportedOSPlatform("windows")]
public class ChassisIntrusionWatcher : EventWatcher
{
    /// <summary>
    /// Passed as the Windows event log ID, so every intrusion warning carries 1101.
    /// </summary>
    private enum EventID
    {
        ChassisIntrusionStatus = 1101
    }

    /// <summary>
    /// Static, so it is shared by every watcher instance; the constructor and UpdateConfiguration
    /// both replace it with a fresh query result.
    /// </summary>
    private static List<ChassisIntrusionConfigurationProperty> _chassisIntrusionConfigurationList = new List<ChassisIntrusionConfigurationProperty>();
    // Keep latest alarm information up-to-date
    private readonly List<BasicAlarmConfiguration> _configurationList = new List<BasicAlarmConfiguration>();
    // Keep latest checking information up-to-date
    private readonly List<BasicAlarmChecking> _checkingList = new List<BasicAlarmChecking>();

    public ChassisIntrusionWatcher()
    {
        WMIHelper helper = new WMIHelper(@"root/SelmeriaIPC");
        _chassisIntrusionConfigurationList = helper.Query<ChassisIntrusionConfigurationProperty>().ToList();
        List<ChassisIntrusionProperty> chassisIntrusionInstances = helper.Query<ChassisIntrusionProperty>().ToList();

        // Seeding runs only when no configuration instance exists at all, so existing settings are
        // never overwritten here.
        if (_chassisIntrusionConfigurationList.Count == 0)
        {
            Console.WriteLine($"==============Init ChassisIntrusionConfiguration================");
            foreach (ChassisIntrusionProperty instance in chassisIntrusionInstances)
            {
                if (instance.Support)
                {
                    // Only Name is set, so the new entry's alarm and event-log switches keep their
                    // defaults.
                    ChassisIntrusionConfigurationProperty newProp = new ChassisIntrusionConfigurationProperty
                    {
                        Name = instance.Name
                    };
                    helper.AddInstance(newProp);
                    _chassisIntrusionConfigurationList.Add(newProp);
                }
            }
        }
        foreach (ChassisIntrusionProperty instance in chassisIntrusionInstances)
        {
            if (instance.Support)
            {
                BasicAlarmChecking item = new BasicAlarmChecking
                {
                    Name = instance.Name
                };
                _checkingList.Add(item);
            }
        }
    }

    public void OnWMIEventArrived(List<ChassisIntrusionProperty> chassisIntrusionInstances)
    {
        try
        {
            // Refreshing before matching means edits made in WMI apply from the next event on.
            UpdateConfiguration();
            if (chassisIntrusionInstances != null)
            {
                foreach (var instance in chassisIntrusionInstances.Where(i => i.Support))
                {
                    int checkingListIndex = _checkingList.FindIndex(c => c.Name == instance.Name);
                    var configurationItem = _configurationList.FirstOrDefault(c => c.Name == instance.Name);
                    // A missing configuration entry, or EnableAlarm false, skips the sensor and
                    // leaves its AlarmFlag untouched.
                    if (configurationItem is { EnableAlarm: true })
                    {
                        // Any status other than exactly "OK" counts as intrusion. For example,
                        // statuses bad, bad, OK, bad with logging on give three warnings but only
                        // two program runs, on the first and fourth events.
                        if (instance.Status != "OK")
                        {
                            if (configurationItem.EnableEventLog)
                            {
                                Console.WriteLine($"Chassis intrusion of {instance.Name} has been detected. Please check device as soon as possible.");
                                Logger.WriteToWindowsEvent($"Chassis intrusion of {instance.Name} has been detected. Please check device as soon as possible.", EventLogEntryType.Warning, (int)EventID.ChassisIntrusionStatus);
                            }
                            // The flag is set only after a program run, so an empty path leaves it
                            // false.
                            if (_checkingList[checkingListIndex].AlarmFlag == false && !string.IsNullOrWhiteSpace(configurationItem.AlarmProgramPath))
                            {
                                ExecuteAlarmOutput(configurationItem.AlarmProgramPath);
                                _checkingList[checkingListIndex].AlarmFlag = true;
                            }
                        }
                        else
                        {
                            _checkingList[checkingListIndex].AlarmFlag = false;
                        }
                    }
                }
            }
            
        }
        catch (Exception ex)
        {
            // Any exception ends processing of the remaining instances for this event.
            Console.WriteLine("Error processing chassisIntrusion WMI event: " + ex.Message);
        }
    }

    /// <summary>
    /// Copies the four alarm fields from a fresh query into _configurationList, which
    /// OnWMIEventArrived searches by Name.
    /// </summary>
    private void UpdateConfiguration()
    {
        _chassisIntrusionConfigurationList = new WMIHelper(@"root/SelmeriaIPC").Query<ChassisIntrusionConfigurationProperty>().ToList();
        _configurationList.Clear(); // This operation only remove the item from _configurationlist

        foreach (var configurationInstance in _chassisIntrusionConfigurationList)
        {
            BasicAlarmConfiguration configurationItem = new BasicAlarmConfiguration
            {
                Name = configurationInstance.Name,
                EnableAlarm = configurationInstance.EnableAlarm,
                EnableEventLog = configurationInstance.EnableEventLog,
                AlarmProgramPath = configurationInstance.AlarmProgramPath
            };
            _configurationList.Add(configurationItem);
        }
    }
}
