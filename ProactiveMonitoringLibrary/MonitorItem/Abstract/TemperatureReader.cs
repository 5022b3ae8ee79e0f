/*
 * Produces an integer temperature for one component. The base reader returns 0. The SuperIO reader
 * picks a native HwMonitor call based on its profile's component and scales the raw value. The BMC
 * reader maps the component name to an IPMI sdr command at construction, parses the "Sensor
 * Reading" field from each reply, and uses -1 when no reading can be taken.
 */
using ProactiveMonitoringLibrary.DeviceProfile;
using ProactiveMonitoringLibrary.MonitorPluginManager;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace ProactiveMonitoringLibrary.MonitorItem.Abstract
{
    public abstract class TemperatureReader
    {
        /* Get temperature virtual protection method */
        public virtual int GetTemperatureData()
        {
            return 0;
        }
    }
    public class SuperIOTemperatureReader : TemperatureReader
    {
        /* SuperIO temperature device profile configuration */
        private readonly TemperatureDeviceProfile.SuperIOConfiguration _config;

        /* Constructor */
        public SuperIOTemperatureReader(TemperatureDeviceProfile.SuperIOConfiguration config) => _config = config;

        /* Get SuperIO temperature status */
        public override int GetTemperatureData()
        {
            int val = 0;
            // Only the exact string "CPU" selects the CPU sensor call with its offset; every other
            // component reads the mainboard sensor.
            if (_config.Component == "CPU")
            {
                _ = GetCPUTemperatureSensorValue(_config.BaseAddressMSB, _config.BaseAddressLSB, _config.Index, _config.Offset, ref val);
            }
            else
            {
                _ = GetMainboardTemperatureSensorValue(_config.BaseAddressMSB, _config.BaseAddressLSB, _config.Index, ref val);
            }
            // Integer division truncates, so a raw 45500 becomes 45. The native bool result is
            // ignored, so if the call leaves val unset, 0 is returned.
            return val / 1000;
        }

        /* SuperIO temperature sensor library import */
        [DllImport("HwMonitor.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool GetCPUTemperatureSensorValue([In] int sioIndex, [In] int sioData, [In] int msrIndex, [In] int msrOffset, [In, Out] ref int sensorData);
        [DllImport("HwMonitor.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool GetMainboardTemperatureSensorValue([In] int sioIndex, [In] int sioData, [In] int index, [In, Out] ref int sensorData);
    }

    public class BMCTemperatureReader : TemperatureReader
    {
        /* BMC temperature IPMI command */
        /* Component : Command */
        private static readonly Dictionary<string, string> IPMICommands = new()
        {
            { "CPU", "sdr get \"VCORE Temp\"" },
            { "Memory", "sdr get \"DIMM Temp\"" },
            { "Mainboard", "sdr get \"System Temp\"\t" },
            { "PCIE Slot", "sdr get \"PCIe Slot Temp\"" },
        };
        private readonly string _cmd;

        /* Constructor */
        public BMCTemperatureReader(string component)
        {
            /* Assign temperature command */
            if (IPMICommands.TryGetValue(component, out string cmd))
            {
                _cmd = cmd;
            }
            else
            {
                // Only the four listed keys, matched case-sensitively, are accepted; anything else
                // throws before any IPMI command runs.
                throw new ArgumentException($"Unsupported component: {component}");
            }
        }
        /* Get BMC temperature status */
        public override int GetTemperatureData()
        {
            string responseString = IPMIManager.ExecuteIPMICli(_cmd);
            // The capture allows only digits and dots, so a reply such as "Sensor Reading : -5"
            // does not match and yields -1. The label match here is case-sensitive.
            var match = Regex.Match(responseString, @"Sensor Reading\s*:\s*([\d\.]+)");
            if (match.Success)
            {
                if (double.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double temp))
                {
                    // The cast truncates toward zero, so 45.9 becomes 45; a capture like "1.2.3"
                    // fails to parse and falls through to -1.
                    return (int)temp;
                }
            }
            return -1;
        }
    }
}
