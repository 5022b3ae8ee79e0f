/*
 * Lists serial ports from the WMI root/WMI namespace. Each port-name entry becomes a property, and
 * its settings come from the communication-info entry with the same InstanceName. The info query
 * runs again for each port.
 */
using ProactiveMonitoringLibrary.WMI.Property;
using ProactiveMonitoringLibrary.WMI.Win32_WMI;
using ORMi;

namespace ProactiveMonitoringLibrary.MonitorItem
{
    public class SerialPortMonitor
    {
        public static List<SerialPortProperty> GetSerialPortStatus()
        {
            var server = new WMIHelper("root/WMI");

            List<MSSerial_PortName> serialPortNames = server.Query<MSSerial_PortName>().ToList();

            List<SerialPortProperty> serialPortInstances = new List<SerialPortProperty>();

            foreach (var item in serialPortNames)
            {
                SerialPortProperty serialPortInstance = new SerialPortProperty();
                serialPortInstance.Name = item.PortName;
                serialPortInstance.InstanceName = item.InstanceName;

                // Matching requires CompareTo to return zero. When no info entry matches, baud
                // rate, bits per byte, the busy flag and stop bits keep their defaults.
                var comInfo = server.Query<MSSerial_CommInfo>().Where(x => x.InstanceName.CompareTo(serialPortInstance.InstanceName) == 0).FirstOrDefault();
                if (comInfo != null)
                {
                    serialPortInstance.BaudRate = comInfo.BaudRate;
                    serialPortInstance.BitsPerByte = comInfo.BitsPerByte;
                    serialPortInstance.IsBusy = comInfo.IsBusy;
                    serialPortInstance.StopBits = comInfo.StopBits;
                }

                serialPortInstances.Add(serialPortInstance);
            }

            return serialPortInstances;
        }
    }
}
