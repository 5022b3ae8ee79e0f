/*
 * Maps PM_Memory, keyed by Name, and reports total and available size as 64-bit values alongside
 * an integer utilization.
 */
using ORMi;

namespace ProactiveMonitoringLibrary.WMI.Property;

[WMIClass("PM_Memory", Namespace = "root\\SelmeriaIPC")]
public class MemoryProperty
{
    [WMIProperty("AvailableSize")]
    public long AvailableSize { get; set; }

    [WMIProperty("Name", SearchKey = true)]
    public string Name { get; set; } = null!;

    [WMIProperty("TotalSize")]
    public long TotalSize { get; set; }

    [WMIProperty("Utilization")]
    public int Utilization { get; set; }
}
