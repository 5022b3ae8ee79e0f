/*
 * Maps PM_Network, keyed by Name. It describes an adapter's connection status, description, link
 * speed, PnP device ID and utilization, with value equality over all six properties.
 */
using ORMi;

namespace ProactiveMonitoringLibrary.WMI.Property;

[WMIClass("PM_Network", Namespace = "root\\SelmeriaIPC")]
public class NetworkProperty
{
    [WMIProperty("ConnectionStatus")]
    public string ConnectionStatus { get; set; } = null!;

    [WMIProperty("Description")]
    public string Description { get; set; } = null!;

    [WMIProperty("LinkSpeed")]
    public int LinkSpeed { get; set; }

    [WMIProperty("Name", SearchKey = true)]
    public string Name { get; set; } = null!;

    [WMIProperty("PNPDeviceID")]
    public string PNPDeviceID { get; set; } = null!;

    [WMIProperty("Utilization")]
    public int Utilization { get; set; }

    /// <summary>
    /// Utilization is included, so two readings of an otherwise unchanged adapter differ whenever
    /// utilization moves.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is NetworkProperty other &&
               ConnectionStatus == other.ConnectionStatus &&
               Description == other.Description && 
               LinkSpeed == other.LinkSpeed &&
               Name == other.Name &&
               PNPDeviceID == other.PNPDeviceID &&
               Utilization == other.Utilization;
    }

    /// <summary>
    /// Combines the same six fields that Equals compares, which keeps hashes consistent with
    /// equality.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(ConnectionStatus, Description, LinkSpeed, Name, PNPDeviceID, Utilization);
    }
}
