/*
 * Raises memory utilization alarms from WMI readings. On construction it makes sure the custom WMI
 * namespace holds a memory configuration instance, and adds one named after the memory instance
 * when the query returns none. Each OnWMIEventArrived call copies the current stored settings into
 * _configuration and then runs the base class lower and upper checks on the utilization. When a
 * check fires, it calls back into the overrides below to write the warnings.
 */
using System;
using System.Runtime.Versioning;
using ORMi;
using ProactiveMonitoringLibrary.WMI.Property;

namespace ProactiveMonitoringLibrary.WMI.EventWatcher;

[SupportedOSPlatform("windows")]
public class MemoryWatcher : EventWatcher
{
    /// <summary>
    /// Settings in the shape the base checks expect; they are overwritten field by field at the
    /// start of every event.
    /// </summary>
    private readonly ThresholdAlarmConfiguration _configuration = new();
    /// <summary>
    /// Holds both the lower and the upper streak counters and alarm flags across events; losing
    /// this object would restart grace periods and re-arm the programs.
    /// </summary>
    private ThresholdAlarmChecking _checking = new();

    /// <summary>
    /// Static, so every MemoryWatcher instance sees the most recent read.
    /// </summary>
    private static MemoryConfigurationProperty _memoryConfiguration = new();

    public MemoryWatcher()
    {
        WMIHelper helper = new("root/SelmeriaIPC");

        // The null-forgiving operator does not prevent null; the check below handles that case.
        _memoryConfiguration = helper.QueryFirstOrDefault<MemoryConfigurationProperty>()!;

        MemoryProperty instance = helper.QueryFirstOrDefault<MemoryProperty>();

        if (_memoryConfiguration == null)
        {
            Console.WriteLine("==============Init MemoryConfiguration================");

            MemoryConfigurationProperty configuration = new() { Name = instance.Name };

            helper.AddInstance(configuration);
        }
    }

    public void OnWMIEventArrived(MemoryProperty? memoryProperty)
    {
        try
        {
            // Settings are reloaded before each check, so changes stored in WMI apply from the
            // next event onward.
            UpdateConfiguration();

            if (memoryProperty != null)
            {
                // The lower and upper checks keep separate fields, so their order does not matter.
                CheckLowerAlarm(_configuration, ref _checking, memoryProperty.Utilization);
                CheckUpperAlarm(_configuration, ref _checking, memoryProperty.Utilization);
            }
        }
        catch (Exception ex)
        {
            // Any exception, for example from the WMI query, is printed and this event is skipped
            // without rethrowing.
            Console.WriteLine("Error processing memory WMI event: " + ex.Message);
        }
    }

    protected override void CreateLowerEventLog(ThresholdAlarmConfiguration configuration, string value)
    {
        // Memory warnings use IDs 301 and 302, which keep them apart from the CPU, disk and
        // network entries.
        Logger.WriteToWindowsEvent($"Warning: Memory utilization ({value}%) is below the lower threshold ({configuration.LowerThreshold}%).", System.Diagnostics.EventLogEntryType.Warning, (ushort)EventID.LowerThreshold);
        Console.WriteLine($"Warning: Memory Utilization ({value}%) is below the lower threshold ({configuration.LowerThreshold}%).");
    }

    protected override void CreateUpperEventLog(ThresholdAlarmConfiguration configuration, string value)
    {
        Logger.WriteToWindowsEvent($"Warning: Memory utilization ({value}%) exceeds the upper threshold ({configuration.UpperThreshold}%).", System.Diagnostics.EventLogEntryType.Warning, (ushort)EventID.UpperThreshold);
        Console.WriteLine($"Warning: Memory Utilization ({value}%) exceeds the upper threshold ({configuration.UpperThreshold}%).");
    }

    /// <summary>
    /// Every setting is copied explicitly; a new setting on the WMI class needs its own line here.
    /// </summary>
    private void UpdateConfiguration()
    {
        WMIHelper helper = new("root/SelmeriaIPC");

        _memoryConfiguration = helper.QueryFirstOrDefault<MemoryConfigurationProperty>()!;
        _configuration.Name = _memoryConfiguration.Name;
        _configuration.EnableLowerAlarm = _memoryConfiguration.EnableLowerAlarm;
        _configuration.EnableUpperAlarm = _memoryConfiguration.EnableUpperAlarm;
        _configuration.EnableGracePeriod = _memoryConfiguration.EnableGracePeriod;
        _configuration.EnableEventLog = _memoryConfiguration.EnableEventLog;
        _configuration.LowerThreshold = _memoryConfiguration.LowerThreshold;
        _configuration.UpperThreshold = _memoryConfiguration.UpperThreshold;
        _configuration.GracePeriod = _memoryConfiguration.GracePeriod;
        _configuration.LowerAlarmProgramPath = _memoryConfiguration.LowerAlarmProgramPath;
        _configuration.UpperAlarmProgramPath = _memoryConfiguration.UpperAlarmProgramPath;
    }

    private enum EventID
    {
        /// <summary>
        /// The 300 range identifies memory events in the log.
        /// </summary>
        LowerThreshold = 301,
        UpperThreshold = 302
    }
}
