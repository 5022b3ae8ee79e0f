/*
 * Maps PM_RAIDDiskConfiguration, keyed by Name. Like the RAID configuration, it has only alarm,
 * program path and event log settings.
 */
using ORMi;

namespace ProactiveMonitoringLibrary.WMI.Property;

[WMIClass("PM_RAIDDiskConfiguration", Namespace = "root\\SelmeriaIPC")]
public class RAIDDiskConfigurationProperty : WMIInstance
{
    [WMIProperty("Name", SearchKey = true)]
    public string Name { get; set; } = null!;

    [WMIProperty("EnableAlarm")]
    public bool EnableAlarm { get; set; }

    [WMIProperty("AlarmProgramPath")]
    public string AlarmProgramPath { get; set; } = null!;

    [WMIProperty("EnableEventLog")]
    public bool EnableEventLog { get; set; }
}
