/*
 * Maps PM_Processor, keyed by Name, with a single integer utilization.
 */
using ORMi;

namespace ProactiveMonitoringLibrary.WMI.Property;

[WMIClass("PM_Processor", Namespace = "root\\SelmeriaIPC")]
public class ProcessorProperty : WMIInstance
{
    [WMIProperty("Name", SearchKey = true)]
    public string Name { get; set; } = null!;

    [WMIProperty("Utilization")]
    public int Utilization { get; set; }
}
