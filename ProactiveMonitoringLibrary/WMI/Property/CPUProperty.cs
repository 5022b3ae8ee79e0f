/*
 * Maps the PM_CPU WMI class, keyed by Name, with a processor count and a utilization value.
 */
using ORMi;

namespace ProactiveMonitoringLibrary.WMI.Property;


[WMIClass("PM_CPU", Namespace = "root\\SelmeriaIPC")]
public class CPUProperty : WMIInstance
{
    [WMIProperty("Name", SearchKey = true)]
    public string Name { get; set; } = null!;

    /// <summary>
    /// WMIIgnoreOnUpdate keeps this value out of instance updates.
    /// </summary>
    [WMIProperty("ProcessorCount")]
    [WMIIgnoreOnUpdate]
    public int ProcessorCount { get; set; }

    [WMIProperty("Utilization")]
    public int Utilization { get; set; }
}
