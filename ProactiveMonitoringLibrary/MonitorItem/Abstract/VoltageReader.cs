/*
 * Voltage readers share one override, GetVoltageData, which returns volts or -1 on failure. The
 * Super I/O reader calls a native HwMonitor.dll function with register settings from a device
 * profile. The BMC reader runs a fixed sdr query per component through IPMIManager and parses the
 * reading out of its text output.
 */
using ProactiveMonitoringLibrary.DeviceProfile;
using ProactiveMonitoringLibrary.MonitorPluginManager;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace ProactiveMonitoringLibrary.MonitorItem.Abstract
{
    public abstract class VoltageReader
    {
        /* Get voltage virtual protection method */
        public virtual double GetVoltageData()
        {
            return 0.0;
        }
    }

    public class SuperIOVoltageReader : VoltageReader
    {
        private readonly VoltageDeviceProfile.SuperIOConfiguration _config;
        [DllImport("HwMonitor.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetVoltageSensorValue([In] int sioIndex, [In] int sioData, [In] int index, [In] int offset, [In, Out] ref int sensorData);

        public SuperIOVoltageReader(VoltageDeviceProfile.SuperIOConfiguration config)
        {
            _config = config;
        }

        public override double GetVoltageData()
        {
            int sensorData = 0;
            // The profile's MSB and LSB base address values are passed as the native call's
            // sioIndex and sioData arguments; a false return means no valid reading.
            if (!GetVoltageSensorValue(_config.BaseAddressMSB, _config.BaseAddressLSB, _config.Index, _config.Offset, ref sensorData))
            {
                return -1;
            }

            // The raw value is taken as millivolts, for example 1234 becomes 1.234 and rounds to
            // 1.2.
            return Math.Round((double)sensorData / 1000, 1);
        }
    }

    public class BMCVoltageReader : VoltageReader
    {
        /// <summary>
        /// These keys are the only components the constructor accepts; each maps to the sdr get
        /// command for one sensor name.
        /// </summary>
        private static readonly Dictionary<string, string> IPMICommands = new()
        {
            { "CPU", "sdr get \"VCCIN CPU\"" },
            { "Memory", "sdr get \"VDDQ ABC\"" },
            { "Mainboard", "sdr get \"P12V\"" }
        };
        private readonly string _cmd;

        public BMCVoltageReader(string component)
        {
            if (!IPMICommands.TryGetValue(component, out _cmd))
            {
                throw new ArgumentException($"Unsupported component: {component}");
            }
        }

        public override double GetVoltageData()
        {
            string output = MonitorPluginManager.IPMIManager.ExecuteIPMICli(_cmd);

            // For output containing "Sensor Reading : 1.82 ..." this captures 1.82; a value with a
            // minus sign does not match, and invariant culture keeps "." as the decimal point.
            Match match = Regex.Match(output, @"Sensor Reading\s*:\s*([\d\.]+)");
            if (match.Success && double.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double voltageValue))
            {
                return voltageValue;
            }

            return -1;
        }
    }
}
