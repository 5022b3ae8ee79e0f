/*
 * Mirrors serial port settings into WMI namespace root/SelmeriaIPC. The constructor calls the
 * static SerialPortMonitor.GetSerialPortStatus once, adds each port as an instance and keeps a
 * copy. UpdateToWMI writes back only ports already known by name whose new reading is not Equals
 * to the kept copy, and then keeps the new one.
 */
using ORMi;
using ProactiveMonitoringLibrary.MonitorItem;
using ProactiveMonitoringLibrary.WMI.Property;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI.DataProvider
{
    [SupportedOSPlatform("windows")]
    public class SerialPortProvider
    {
        /// <summary>
        /// Shared by every SerialPortProvider; a second constructor call adds the ports again
        /// rather than replacing them.
        /// </summary>
        private static readonly List<SerialPortProperty> _serialPortTempData = [];

        public SerialPortProvider()
        {
            WMIHelper helper = new(@"root/SelmeriaIPC");
            foreach (var serialPortProperty in SerialPortMonitor.GetSerialPortStatus())
            {
                _serialPortTempData.Add(serialPortProperty);
                helper.AddInstance(serialPortProperty);
            }
        }

        public void UpdateToWMI(List<SerialPortProperty> serialPortInstances)
        {
            var helper = new WMIHelper(@"root/SelmeriaIPC");
            foreach (SerialPortProperty serialPortInstance in serialPortInstances)
            {
                var serialPortData = _serialPortTempData.FirstOrDefault(x => x.Name == serialPortInstance.Name);
                var idx = _serialPortTempData.FindIndex(x => x.Name == serialPortInstance.Name);
                // Name matching is exact and case-sensitive, so "com1" would not match a cached
                // "COM1" and would be skipped.
                if (serialPortData != null && !serialPortData.Equals(serialPortInstance))
                {
                    helper.UpdateInstance(serialPortInstance);
                    _serialPortTempData[idx] = serialPortInstance;
                }
            }
        }
    }
}
