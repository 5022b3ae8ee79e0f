/*
 * Maps PM_SerialPort, keyed by Name. It holds baud rate, bits per byte, stop bits, an instance
 * name and a busy flag, with value equality over all six properties.
 */
using ORMi;

namespace ProactiveMonitoringLibrary.WMI.Property;

[WMIClass("PM_SerialPort", Namespace = "root\\SelmeriaIPC")]
public class SerialPortProperty
{
    [WMIProperty("BaudRate")]
    public int BaudRate { get; set; }

    [WMIProperty("BitsPerByte")]
    public int BitsPerByte { get; set; }

    [WMIProperty("InstanceName")]
    public string InstanceName { get; set; } = null!;

    [WMIProperty("IsBusy")]
    public bool IsBusy { get; set; }

    [WMIProperty("Name", SearchKey = true)]
    public string Name { get; set; } = null!;

    [WMIProperty("StopBits")]
    public int StopBits { get; set; }

    /// <summary>
    /// IsBusy is compared, so a port going busy or idle makes two otherwise identical readings
    /// unequal.
    /// </summary>
    public override bool Equals(object? obj)
    {
        return obj is SerialPortProperty other &&
               BaudRate == other.BaudRate &&
               BitsPerByte == other.BitsPerByte &&
               InstanceName == other.InstanceName &&
               IsBusy == other.IsBusy &&
               Name == other.Name &&
               StopBits == other.StopBits;
    }

    /// <summary>
    /// Combines the same six fields that Equals checks, keeping hash and equality consistent.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(BaudRate, BitsPerByte, InstanceName, IsBusy, Name, StopBits);
    }
}
