/*
 * Maps PM_PowerIndicator, keyed by Name. It holds a status string for each of two power modules
 * and a Support flag.
 */
using ORMi;

namespace ProactiveMonitoringLibrary.WMI.Property;

[WMIClass("PM_PowerIndicator", Namespace = "root\\SelmeriaIPC")]
public class PowerIndicatorProperty : WMIInstance
{
    [WMIProperty("Name", SearchKey = true)]
    public string Name { get; set; } = null!;

    [WMIProperty("PowerModule1")]
    public string PowerModule1 { get; set; } = null!;

    [WMIProperty("PowerModule2")]
    public string PowerModule2 { get; set; } = null!;

    [WMIProperty("Support")]
    public bool Support { get; set; }
}
