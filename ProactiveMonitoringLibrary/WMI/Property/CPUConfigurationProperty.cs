/*
 * Maps the PM_CPUConfiguration WMI class in root\\SelmeriaIPC, keyed by Name. It holds per-CPU
 * alarm settings: separate lower and upper alarms, each with its own threshold and program path,
 * plus grace period, SNMP trap and event log switches.
 */
using ORMi;

namespace ProactiveMonitoringLibrary.WMI.Property;

[WMIClass("PM_CPUConfiguration", Namespace = "root\\SelmeriaIPC")]
public class CPUConfigurationProperty : WMIInstance
{
    /// <summary>
    /// SearchKey marks Name as the key ORMi uses to identify this instance.
    /// </summary>
    [WMIProperty("Name", SearchKey = true)]
    public string Name { get; set; } = null!;

    [WMIProperty("EnableLowerAlarm")]
    public bool EnableLowerAlarm { get; set; }

    [WMIProperty("EnableUpperAlarm")]
    public bool EnableUpperAlarm { get; set; }

    [WMIProperty("EnableGracePeriod")]
    public bool EnableGracePeriod { get; set; }

    [WMIProperty("EnableSNMPTrap")]
    public bool EnableSNMPTrap { get; set; }

    [WMIProperty("LowerThreshold")]
    public int LowerThreshold { get; set; }

    [WMIProperty("UpperThreshold")]
    public int UpperThreshold { get; set; }

    [WMIProperty("GracePeriod")]
    public int GracePeriod { get; set; }

    [WMIProperty("LowerAlarmProgramPath")]
    public string LowerAlarmProgramPath { get; set; } = null!;

    [WMIProperty("UpperAlarmProgramPath")]
    public string UpperAlarmProgramPath { get; set; } = null!;

    [WMIProperty("EnableEventLog")]
    public bool EnableEventLog { get; set; }
}
