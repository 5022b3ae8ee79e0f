/*
 * Watches network adapter connection status, matched by adapter Name. The constructor reconciles
 * the network configuration instances stored in the custom WMI namespace with the adapters WMI
 * reports now. It seeds one configuration per adapter if none exist, adds any that are missing,
 * removes those whose adapter is gone, and creates a checking entry for each adapter. Each
 * OnWMIEventArrived call rebuilds _configurationList from WMI, then warns and launches the alarm
 * program for any adapter whose ConnectionStatus is "Not Connected".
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
public class NetworkWatcher : EventWatcher
{
    /// <summary>
    /// Rebuilt from WMI on each event; lookups match by Name, and the first match is used.
    /// </summary>
    private readonly List<BasicAlarmConfiguration> _configurationList = [];
    /// <summary>
    /// Alarm flags for each adapter that persist between events; entries are added but never
    /// removed.
    /// </summary>
    private readonly List<BasicAlarmChecking> _checkingList = [];

    /// <summary>
    /// Static, so every NetworkWatcher instance shares the last list read.
    /// </summary>
    private static List<NetworkConfigurationProperty> _networkConfigurationList = [];

    public NetworkWatcher()
    {
        WMIHelper helper = new("root/SelmeriaIPC");

        _networkConfigurationList = helper.Query<NetworkConfigurationProperty>().ToList();

        List<NetworkProperty> instance = helper.Query<NetworkProperty>().ToList();

        // Seeded configurations are added to the list as well, so the loop below sees them and
        // does not add them again.
        if (_networkConfigurationList.Count == 0)
        {
            Console.WriteLine("==============Init NetworkConfiguration================");

            foreach (NetworkProperty item in instance)
            {
                NetworkConfigurationProperty configuration = new() { Name = item.Name };

                helper.AddInstance(configuration);
                _networkConfigurationList.Add(configuration);
            }
        }

        foreach (var item in instance)
        {
            // Adds a configuration for any adapter that appeared after configurations were first
            // stored, with only its Name filled in.
            if (_networkConfigurationList.FirstOrDefault(x => x.Name == item.Name) == null)
            {
                NetworkConfigurationProperty configuration = new() { Name = item.Name };

                helper.AddInstance(configuration);
                _networkConfigurationList.Add(configuration);
            }

            // Entries are built from the adapters present now, and each starts with its flag
            // clear.
            BasicAlarmChecking checking = new() { Name = item.Name };

            _checkingList.Add(checking);
        }

        //prevent the configuration are not same, when networks are removed from the system.
        foreach (NetworkConfigurationProperty network in _networkConfigurationList)
        {
            // A stored configuration for an adapter that no longer appears is deleted from WMI;
            // the in-memory copy remains until the next UpdateConfiguration.
            if (instance.FirstOrDefault(x => x.Name == network.Name) == null)
            {
                helper.RemoveInstance(network);
            }
        }
    }

    public void OnWMIEventArrived(List<NetworkProperty>? networkInstances)
    {
        try
        {
            UpdateConfiguration();

            if (networkInstances != null)
            {
                foreach (var instance in networkInstances)
                {
                    // An adapter not seen at construction gets a new entry, and i is its index
                    // because Add appends at position Count.
                    int i = _checkingList.FindIndex(c => c.Name == instance.Name);
                    if (i < 0)
                    {
                        i = _checkingList.Count;
                        _checkingList.Add(new() { Name = instance.Name });
                    }

                    BasicAlarmConfiguration? configuration = _configurationList.FirstOrDefault(c => c.Name == instance.Name);

                    // With no matching configuration, or with alarms disabled, the adapter is
                    // ignored and its flag stays unchanged.
                    if (configuration is { EnableAlarm: true })
                    {
                        // This is an exact string match; every other status counts as connected
                        // and clears the flag.
                        if (instance.ConnectionStatus == "Not Connected")
                        {
                            // The warning repeats on every event while the adapter stays
                            // disconnected.
                            if (configuration.EnableEventLog)
                            {
                                Console.WriteLine("Warning: Network adapter - " + instance.Name + " has not connected. Please check the status of the network as soon as possible.");
                                Logger.WriteToWindowsEvent("Warning: Network adapter - " + instance.Name + " has not connected. Please check the status of the network as soon as possible.", EventLogEntryType.Warning, (ushort)EventID.ConnectionStatus);
                            }

                            // Only the first event of a disconnected streak launches the program;
                            // for example, the statuses Not Connected, Not Connected, Connected,
                            // Not Connected launch it twice.
                            if (!_checkingList[i].AlarmFlag && !string.IsNullOrWhiteSpace(configuration?.AlarmProgramPath))
                            {
                                ExecuteAlarmOutput(configuration.AlarmProgramPath);
                                _checkingList[i].AlarmFlag = true;
                            }
                        }
                        else
                        {
                            // Re-arms the program for the next disconnection.
                            _checkingList[i].AlarmFlag = false;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error processing network WMI event: " + ex.Message);
        }
    }

    private void UpdateConfiguration()
    {
        WMIHelper helper = new("root/SelmeriaIPC");

        _networkConfigurationList = helper.Query<NetworkConfigurationProperty>().ToList();

        // Clearing and refilling drops configurations deleted from WMI from matching immediately.
        _configurationList.Clear();

        foreach (NetworkConfigurationProperty item in _networkConfigurationList)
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
        /// <summary>
        /// The 400 range identifies network events in the log.
        /// </summary>
        ConnectionStatus = 401,
    }
}
