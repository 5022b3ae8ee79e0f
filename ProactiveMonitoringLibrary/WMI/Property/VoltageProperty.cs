/*
 * Maps PM_Voltage, keyed by Name, with a Support flag, a double voltage reading and an optional
 * reference value.
 */
using ORMi;

namespace ProactiveMonitoringLibrary.WMI.Property;

[WMIClass("PM_Voltage", Namespace = "root\\SelmeriaIPC")]
public class VoltageProperty
{
    [WMIProperty("Name", SearchKey = true)]
    public string Name { get; set; } = null!;

    [WMIProperty("Support")]
    public bool Support { get; set; }

    [WMIProperty("Voltage")]
    public double Voltage { get; set; }

    /// <summary>
    /// Nullable, so a missing reference stays null, and two nulls compare equal in Equals.
    /// </summary>
    [WMIProperty("ReferenceValue")]
    public double? ReferenceValue { get; set; }

    public override bool Equals(object? obj)
    {
        return obj is VoltageProperty other &&
               Name == other.Name &&
               Support == other.Support &&
               Voltage == other.Voltage &&
               ReferenceValue == other.ReferenceValue;
    }

    public override int GetHashCode()
    {
        // Hashes only Name, Support and Voltage; objects equal under Equals still share a hash
        // because all three fields are among those it compares.
        return HashCode.Combine(Name, Support, Voltage);
    }
}
