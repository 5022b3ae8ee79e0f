/*
 * Maps PM_NetworkConfiguration, keyed by Name. It has one alarm switch and program path plus SNMP
 * trap and event log switches, and no thresholds.
 */
using ORMi;

namespace ProactiveMonitoringLibrary.WMI.Property;

[WMIClass("PM_NetworkConfiguration", Namespace = "root\\SelmeriaIPC")]
public class NetworkConfigurationProperty : WMIInstance
{
    [WMIProperty("Name", SearchKey = true)]
    public string Name { get; set; } = null!;

    [WMIProperty("EnableAlarm")]
    public bool EnableAlarm { get; set; }

    [WMIProperty("EnableSNMPTrap")]
    public bool EnableSNMPTrap { get; set; }

    [WMIProperty("AlarmProgramPath")]
    public string AlarmProgramPath { get; set; } = null!;

    [WMIProperty("EnableEventLog")]
    public bool EnableEventLog { get; set; }
}
