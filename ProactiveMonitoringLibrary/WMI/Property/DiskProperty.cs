/*
 * Maps the PM_Disk WMI class in root\\SelmeriaIPC and describes one disk by name, model, serial
 * number, health, slot, port, bus and erase count. Equals and GetHashCode give value equality over
 * all thirteen mapped properties. Two readings compare equal only when every reported value
 * matches.
 */
using ORMi;

namespace ProactiveMonitoringLibrary.WMI.Property;

[WMIClass("PM_Disk", Namespace = "root\\SelmeriaIPC")]
public class DiskProperty
{
    [WMIProperty("EraseCount")]
    public int EraseCount { get; set; }

    [WMIProperty("HealthStatus")]
    public string HealthStatus { get; set; } = null!;

    [WMIProperty("IsExist")]
    public bool IsExist { get; set; }

    [WMIProperty("LocationID")]
    public int LocationID { get; set; }

    [WMIProperty("Model")]
    public string Model { get; set; } = null!;

    [WMIProperty("Name", SearchKey = true)]
    public string Name { get; set; } = null!;

    [WMIProperty("PortNumber")]
    public int PortNumber { get; set; }

    [WMIProperty("SerialNumber")]
    public string SerialNumber { get; set; } = null!;

    [WMIProperty("SlotStatus")]
    public string SlotStatus { get; set; } = null!;

    /// <summary>
    /// Bus, ID and PortIdentifier are nullable, so an absent WMI value stays null; two nulls
    /// compare equal in Equals.
    /// </summary>
    [WMIProperty("Bus")]
    public int? Bus { get; set; }

    [WMIProperty("ID")]
    public int? ID { get; set; }

    [WMIProperty("PortIdentifier")]
    public int? PortIdentifier { get; set; }

    [WMIProperty("CommandType")]
    public string CommandType { get; set; } = null!;

    public override bool Equals(object? obj)
    {
        // Strings compare by ordinal value with ==, so a change in letter case alone makes two
        // readings unequal.
        if (obj is DiskProperty other)
        {
            return EraseCount == other.EraseCount &&
                   HealthStatus == other.HealthStatus &&
                   IsExist == other.IsExist &&
                   LocationID == other.LocationID &&
                   Model == other.Model &&
                   Name == other.Name &&
                   PortNumber == other.PortNumber &&
                   SerialNumber == other.SerialNumber &&
                   SlotStatus == other.SlotStatus &&
                   Bus == other.Bus &&
                   ID == other.ID &&
                   PortIdentifier == other.PortIdentifier &&
                   CommandType == other.CommandType;
        }

        return false;
    }

    public override int GetHashCode()
    {
        // Adds the same thirteen fields that Equals compares, so equal objects always share a
        // hash, and null strings or nullable values hash without throwing.
        var hash = new HashCode();
        hash.Add(EraseCount);
        hash.Add(HealthStatus);
        hash.Add(IsExist);
        hash.Add(LocationID);
        hash.Add(Model);
        hash.Add(Name);
        hash.Add(PortNumber);
        hash.Add(SerialNumber);
        hash.Add(SlotStatus);
        hash.Add(Bus);
        hash.Add(ID);
        hash.Add(PortIdentifier);
        hash.Add(CommandType);
        return hash.ToHashCode();
    }
}
