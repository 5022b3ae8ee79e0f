/*
 * Watches disk health for each drive, matched by drive Name. The constructor reconciles the disk
 * configuration instances stored in the custom WMI namespace with the drives WMI reports now. It
 * seeds one configuration per drive when none exist, adds any that are missing, deletes those
 * whose drive is gone, and creates a checking entry for each present drive. Each OnWMIEventArrived
 * call rebuilds _configurationList from WMI, then writes a warning and launches the alarm program
 * for any reported drive whose HealthStatus is "Warning".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Versioning;
using ORMi;
using ProactiveMonitoringLibrary.WMI.Property;

namespace ProactiveMonitoringLibrary.WMI.EventWatcher;

[SupportedOSPlatform("windows")]
public class DiskWatcher : EventWatcher
{
    /// <summary>
    /// Rebuilt from WMI on every event; lookups match by Name, and the first match wins.
    /// </summary>
    private readonly List<BasicAlarmConfiguration> _configurationList = [];
    /// <summary>
    /// Alarm flags for each drive that outlive single events; entries here are only ever added.
    /// </summary>
    private readonly List<BasicAlarmChecking> _checkingList = [];

    /// <summary>
    /// Static, shared by all DiskWatcher instances, and replaced whole on each read.
    /// </summary>
    private static List<DiskConfigurationProperty> _diskConfigurationList = [];

    public DiskWatcher()
    {
        WMIHelper helper = new("root/SelmeriaIPC");

        _diskConfigurationList = helper.Query<DiskConfigurationProperty>().ToList();

        List<DiskProperty> instance = helper.Query<DiskProperty>().ToList();

        // Seeding also adds each new configuration to the list, so the loop below finds every name
        // and does not add it a second time.
        if (_diskConfigurationList.Count == 0)
        {
            Console.WriteLine("==============Init DiskConfiguration================");

            foreach (DiskProperty item in instance)
            {
                DiskConfigurationProperty configuration = new() { Name = item.Name };

                helper.AddInstance(configuration);
                _diskConfigurationList.Add(configuration);
            }
        }

        foreach (DiskProperty item in instance)
        {
            // Covers drives added after configurations were first stored; such a drive gets a
            // configuration with only its Name set.
            if (_diskConfigurationList.FirstOrDefault(x => x.Name == item.Name) == null)
            {
                DiskConfigurationProperty configuration = new() { Name = item.Name };

                helper.AddInstance(configuration);
                _diskConfigurationList.Add(configuration);
            }

            // Checking entries come from the drives present now, not from stored configurations,
            // and each starts with its flag clear.
            BasicAlarmChecking checking = new() { Name = item.Name };

            _checkingList.Add(checking);
        }

        //prevent the configuration are not same, when drivers are removed from the system.
        foreach (DiskConfigurationProperty disk in _diskConfigurationList)
        {
            // A configuration whose Name matches no current drive is deleted from WMI; it stays in
            // the in-memory list until UpdateConfiguration replaces that list.
            if (instance.FirstOrDefault(x => x.Name == disk.Name) == null)
            {
                helper.RemoveInstance(disk);
            }
        }
    }

    public void OnWMIEventArrived(List<DiskProperty>? diskInstances)
    {
        try
        {
            UpdateConfiguration();

            if (diskInstances != null)
            {
                foreach (DiskProperty instance in diskInstances)
                {
                    // A drive that was absent at construction gets a fresh entry, and i points to
                    // it because Add appends at index Count.
                    int i = _checkingList.FindIndex(c => c.Name == instance.Name);
                    if (i < 0)
                    {
                        i = _checkingList.Count;
                        _checkingList.Add(new() { Name = instance.Name });
                    }

                    BasicAlarmConfiguration? configuration = _configurationList.FirstOrDefault(c => c.Name == instance.Name);

                    // A drive with no configuration, or with alarms disabled, is skipped entirely,
                    // and its flag is left as it was.
                    if (configuration is { EnableAlarm: true })
                    {
                        // This is an exact, case-sensitive match; any other status clears the
                        // flag.
                        if (instance.HealthStatus == "Warning")
                        {
                            // The warning is written on every event for as long as the status
                            // stays Warning, not just the first time.
                            if (configuration.EnableEventLog)
                            {
                                Console.WriteLine("The health status of the disk (Serial Number : " + instance.SerialNumber + ") may have issues. Please check it as soon as possible.");
                                Logger.WriteToWindowsEvent("The health status of the disk (Serial Number : " + instance.SerialNumber + ") may have issues. Please check it as soon as possible.", EventLogEntryType.Warning, (ushort)EventID.HealthStatus);
                            }

                            // The flag allows one program launch per run of Warning events. For
                            // example, the statuses Warning, Warning, OK, Warning launch it twice,
                            // provided a path is set.
                            if (!_checkingList[i].AlarmFlag && !string.IsNullOrWhiteSpace(configuration.AlarmProgramPath))
                            {
                                ExecuteAlarmOutput(configuration.AlarmProgramPath);
                                _checkingList[i].AlarmFlag = true;
                            }
                        }
                        else
                        {
                            // Re-arms the alarm program once the drive reports anything other than
                            // Warning.
                            _checkingList[i].AlarmFlag = false;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error processing disk WMI event: " + ex.Message);
        }
    }

    private void UpdateConfiguration()
    {
        WMIHelper helper = new("root/SelmeriaIPC");

        _diskConfigurationList = helper.Query<DiskConfigurationProperty>().ToList();

        // Clearing and refilling means a configuration removed from WMI stops matching on this
        // same event.
        _configurationList.Clear();

        foreach (DiskConfigurationProperty item in _diskConfigurationList)
        {
            BasicAlarmConfiguration configuration = new()
            {
                Name = item.Name,
                EnableAlarm = item.EnableAlarm,
                EnableEventLog = item.EnableEventLog,
                AlarmProgramPath = item.AlarmProgramPath
            };

            _configurationList.Add(configuration);
        }
    }

    private enum EventID
    {
        HealthStatus = 201
    }
}
