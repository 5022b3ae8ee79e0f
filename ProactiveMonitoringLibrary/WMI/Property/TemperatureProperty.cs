/*
 * Maps PM_Temperature, keyed by Name, with a Support flag and an integer temperature reading.
 */
using ORMi;

namespace ProactiveMonitoringLibrary.WMI.Property;

[WMIClass("PM_Temperature", Namespace = "root\\SelmeriaIPC")]
public class TemperatureProperty
{
    [WMIProperty("Name", SearchKey = true)]
    public string Name { get; set; } = null!;

    [WMIProperty("Support")]
    public bool Support { get; set; }

    [WMIProperty("Temperature")]
    public int Temperature { get; set; }

    /// <summary>
    /// Equality covers all three properties, so any change in temperature makes two readings
    /// unequal.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is TemperatureProperty other &&
               Name == other.Name &&
               Support == other.Support &&
               Temperature == other.Temperature;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Name, Support, Temperature);
    }
}
