/*
 * Maps PM_Partition, keyed by Name. It reports a drive type string, total and available size as
 * 64-bit values, and an integer utilization.
 */
using ORMi;

namespace ProactiveMonitoringLibrary.WMI.Property;

[WMIClass("PM_Partition", Namespace = "root\\SelmeriaIPC")]
public class PartitionProperty
{
    [WMIProperty("AvailableSize")]
    public long AvailableSize { get; set; }

    [WMIProperty("DriveType")]
    public string DriveType { get; set; } = null!;

    [WMIProperty("Name", SearchKey = true)]
    public string Name { get; set; } = null!;

    [WMIProperty("TotalSize")]
    public long TotalSize { get; set; }

    [WMIProperty("Utilization")]
    public int Utilization { get; set; }
}
