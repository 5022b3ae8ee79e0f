/*
 * Raises CPU utilization alarms from WMI readings. The constructor checks that a CPU configuration
 * instance exists in the custom WMI namespace, and adds one named after the CPU instance when none
 * is found. Each OnWMIEventArrived call rereads that configuration into _configuration, then hands
 * the utilization to the base class lower and upper threshold checks. Those checks call back into
 * the two overrides here to write the event log and console warnings.
 */
using System;
using System.Runtime.Versioning;
using ORMi;
using ProactiveMonitoringLibrary.WMI.Property;

namespace ProactiveMonitoringLibrary.WMI.EventWatcher;

[SupportedOSPlatform("windows")]
public class CPUWatcher : EventWatcher
{
    /// <summary>
    /// The WMI settings in the base class shape. It is refilled in place on every event before the
    /// checks run, so the checks see the settings as stored at that moment.
    /// </summary>
    private readonly ThresholdAlarmConfiguration _configuration = new();
    /// <summary>
    /// Grace period counters and alarm flags that persist from one event to the next. Both checks
    /// share this object, but the lower check and the upper check each use their own fields.
    /// </summary>
    private ThresholdAlarmChecking _checking = new();

    /// <summary>
    /// Static, so the last WMI read is shared by every CPUWatcher instance.
    /// </summary>
    private static CPUConfigurationProperty _cpuConfiguration = new();

    public CPUWatcher()
    {
        WMIHelper helper = new("root/SelmeriaIPC");

        // The null-forgiving operator only quiets the compiler; a null result is handled just
        // below.
        _cpuConfiguration = helper.QueryFirstOrDefault<CPUConfigurationProperty>()!;

        CPUProperty instance = helper.QueryFirstOrDefault<CPUProperty>();

        if (_cpuConfiguration == null)
        {
            Console.WriteLine("==============Init CPUConfiguration================");

            CPUConfigurationProperty configuration = new() { Name = instance.Name };

            helper.AddInstance(configuration);
        }
    }

    public void OnWMIEventArrived(CPUProperty? cpuInstance)
    {
        try
        {
            // Rereading before every check lets edits to the WMI configuration take effect on the
            // next event without a restart.
            UpdateConfiguration();

            if (cpuInstance != null)
            {
                // Each check touches only its own counter and flag, so running lower before upper
                // does not change the outcome.
                CheckLowerAlarm(_configuration, ref _checking, cpuInstance.Utilization);
                CheckUpperAlarm(_configuration, ref _checking, cpuInstance.Utilization);
            }
        }
        catch (Exception ex)
        {
            // Any failure, including a failed WMI read, is printed and the event is dropped
            // without rethrowing.
            Console.WriteLine("Error processing cpu WMI event: " + ex.Message);
        }
    }

    protected override void CreateLowerEventLog(ThresholdAlarmConfiguration configuration, string value)
    {
        // Event ID 101 separates a low CPU warning from a high one, which uses 102.
        Logger.WriteToWindowsEvent($"Warning: CPU utilization ({value}%) is below the lower threshold ({configuration.LowerThreshold}%).", System.Diagnostics.EventLogEntryType.Warning, (ushort)EventID.LowerThreshold);
        Console.WriteLine($"Warning: CPU utilization ({value}%) is below the lower threshold ({configuration.LowerThreshold}%).");
    }

    protected override void CreateUpperEventLog(ThresholdAlarmConfiguration configuration, string value)
    {
        Logger.WriteToWindowsEvent($"Warning: CPU utilization ({value}%) exceeds the upper threshold ({configuration.UpperThreshold}%).", System.Diagnostics.EventLogEntryType.Warning, (ushort)EventID.UpperThreshold);
        Console.WriteLine($"Warning: CPU utilization ({value}%) exceeds the upper threshold ({configuration.UpperThreshold}%).");
    }

    /// <summary>
    /// Fields are copied one by one, so a setting added to the WMI class also needs a line here
    /// before the checks can see it.
    /// </summary>
    private void UpdateConfiguration()
    {
        WMIHelper helper = new("root/SelmeriaIPC");

        _cpuConfiguration = helper.QueryFirstOrDefault<CPUConfigurationProperty>()!;
        _configuration.Name = _cpuConfiguration.Name;
        _configuration.EnableLowerAlarm = _cpuConfiguration.EnableLowerAlarm;
        _configuration.EnableUpperAlarm = _cpuConfiguration.EnableUpperAlarm;
        _configuration.EnableGracePeriod = _cpuConfiguration.EnableGracePeriod;
        _configuration.EnableEventLog = _cpuConfiguration.EnableEventLog;
        _configuration.LowerThreshold = _cpuConfiguration.LowerThreshold;
        _configuration.UpperThreshold = _cpuConfiguration.UpperThreshold;
        _configuration.GracePeriod = _cpuConfiguration.GracePeriod;
        _configuration.LowerAlarmProgramPath = _cpuConfiguration.LowerAlarmProgramPath;
        _configuration.UpperAlarmProgramPath = _cpuConfiguration.UpperAlarmProgramPath;
    }

    private enum EventID
    {
        /// <summary>
        /// CPU uses IDs 101 and 102, disk uses 201, memory uses 301 and 302, and network uses 401,
        /// so log readers can tell the sources apart.
        /// </summary>
        LowerThreshold = 101,
        UpperThreshold = 102
    }
}
