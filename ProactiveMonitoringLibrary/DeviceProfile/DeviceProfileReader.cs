/*
 * Loads the device profile for this machine. The model name comes from the WMI base board record
 * and selects DeviceProfile[model].json. That file is parsed into a dynamic object, the shape that
 * ReadSupportConfiguration indexes.
 */
using Newtonsoft.Json;
using ORMi;
using ProactiveMonitoringLibrary.WMI.Win32_WMI;
using System;
using System.IO;
using System.Text.Json.Nodes;

namespace ProactiveMonitoringLibrary.DeviceProfile
{
    public class DeviceProfileReader
    {
        /// <summary>
        /// The model is the first 10 characters of the first ConfigOptions entry, so that entry
        /// must have at least 10 characters or Substring throws.
        /// </summary>
        private static string GetModelName()
        {
            WMIHelper WMI = new WMIHelper("root/CIMV2");

            // Get the base board
            Win32BaseBoard BaseBoard = WMI.QueryFirstOrDefault<Win32BaseBoard>();

            // Extract the model name
            return BaseBoard.ConfigOptions[0].Substring(0, 10);            
        }

        /// <summary>
        /// Setting the process-wide current directory first makes the relative DeviceProfile path
        /// resolve beside the application binaries.
        /// </summary>
        public static dynamic ReadJsonDeviceProfile()
        {
            // Get model name
            string ModelName = GetModelName();

            // Set path to device profile library
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            // Read configuration
            var configFile = File.ReadAllText(Path.Combine("DeviceProfile", $"DeviceProfile[{ModelName}].json"));
            dynamic reader = JsonConvert.DeserializeObject(configFile);

            return reader;
        }
    }
}
