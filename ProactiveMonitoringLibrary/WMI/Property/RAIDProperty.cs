/*
 * Maps PM_RAID, keyed by Name. It holds the array's mode, type and redundancy status as strings,
 * with value equality over all four.
 */
using ORMi;

namespace ProactiveMonitoringLibrary.WMI.Property;

[WMIClass("PM_RAID", Namespace = "root\\SelmeriaIPC")]
public class RAIDProperty
{
    [WMIProperty("Mode")]
    public string Mode { get; set; } = null!;

    [WMIProperty("Name", SearchKey = true)]
    public string Name { get; set; } = null!;

    [WMIProperty("RedundancyStatus")]
    public string RedundancyStatus { get; set; } = null!;

    [WMIProperty("Type")]
    public string Type { get; set; } = null!;

    /// <summary>
    /// Each string compares by ordinal value, so a change in redundancy status text alone makes two
    /// readings unequal.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is RAIDProperty other &&
               Mode == other.Mode &&
               Name == other.Name &&
               RedundancyStatus == other.RedundancyStatus &&
               Type == other.Type;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Mode, Name, RedundancyStatus, Type);
    }
}
