/*
 * Maps PM_RAIDDisk, keyed by Name. It describes a member disk's firmware, model, port, volume,
 * serial number, size and status, with value equality over all eight properties.
 */
using ORMi;

namespace ProactiveMonitoringLibrary.WMI.Property;

[WMIClass("PM_RAIDDisk", Namespace = "root\\SelmeriaIPC")]
public class RAIDDiskProperty
{
    [WMIProperty("Firmware")]
    public string Firmware { get; set; } = null!;

    [WMIProperty("Name", SearchKey = true)]
    public string Name { get; set; } = null!;

    [WMIProperty("Model")]
    public string Model { get; set; } = null!;

    /// <summary>
    /// WMIIgnoreOnUpdate keeps Port out of instance updates, though Equals still compares it.
    /// </summary>
    [WMIProperty("Port")]
    [WMIIgnoreOnUpdate]
    public int Port { get; set; }

    [WMIProperty("RAIDVolume")]
    public string RAIDVolume { get; set; } = null!;

    [WMIProperty("SerialNumber")]
    public string SerialNumber { get; set; } = null!;

    /// <summary>
    /// Size is a string, so equality compares its text rather than a number.
    /// </summary>
    [WMIProperty("Size")]
    public string Size { get; set; } = null!;

    [WMIProperty("Status")]
    public string Status { get; set; } = null!;

    public override bool Equals(object? obj)
    {
        return obj is RAIDDiskProperty other &&
               Firmware == other.Firmware &&
               Name == other.Name &&
               Model == other.Model &&
               Port == other.Port &&
               RAIDVolume == other.RAIDVolume &&
               SerialNumber == other.SerialNumber &&
               Size == other.Size &&
               Status == other.Status;
    }

    /// <summary>
    /// Hashes the same eight fields that Equals compares, so equal disks always share a hash.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(Firmware, Name, Model, Port, RAIDVolume, SerialNumber, Size, Status);
    }
}
