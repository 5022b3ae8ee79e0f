/*
 * Reports connection status, link speed and utilization for physical network adapters by joining
 * three WMI sources. The constructor caches network-class signed drivers. GetNetworkStatus reads
 * performance counters and adapters, then links each counter instance to a driver by friendly name
 * and to an adapter by PnP device ID.
 */
using ORMi;
using ProactiveMonitoringLibrary.WMI.Property;
using ProactiveMonitoringLibrary.WMI.Win32_WMI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.MonitorItem
{
    [SupportedOSPlatform("windows")]
    public class NetworkMonitor
    {
        /// <summary>
        /// Static and replaced on every construction, so all instances share the driver list from
        /// the most recent constructor call.
        /// </summary>
        private static List<Win32PnPSignedDriver> _signedDrivers = new List<Win32PnPSignedDriver>();

        public NetworkMonitor()
        {
            // Only NET-class drivers that have both a device ID and a location are kept; the
            // DeviceID is the key used for the lookup into NetworkPropertyMapping.
            _signedDrivers = new WMIHelper("root/CIMV2")
                    .Query<Win32PnPSignedDriver>()
                    .Where(x => x.DeviceClass == "NET" && x.DeviceID != null && x.Location != null)
                    .ToList();
        }

        public List<NetworkProperty> GetNetworkStatus()
        {
            List<NetworkProperty> networkAdapters = new List<NetworkProperty>();

            var winHelper = new WMIHelper("root/CIMV2");

            List<Win32PerfFormattedDataNetworkInterface> formattedNicDatas = winHelper
                .Query<Win32PerfFormattedDataNetworkInterface>()
                .ToList();

            // Keyed by PnP device ID; only physical adapters with a PCI or ROOT device ID and a
            // manufacturer other than Microsoft are included.
            var NetworkPropertyMapping = winHelper
                .Query<Win32NetworkAdapter>()
                .Where(x => x.PhysicalAdapter
                    && (x.PNPDeviceID.Contains("PCI") || x.PNPDeviceID.Contains("ROOT"))
                    && x.Manufacturer != "Microsoft")
                .ToList()
                .ToDictionary(adapter => adapter.PNPDeviceID, adapter => new NetworkProperty
                {
                    Name = adapter.NetConnectionID,
                    PNPDeviceID = adapter.PNPDeviceID,
                    ConnectionStatus = adapter.NetEnabled ? "Connected" : "Not Connected",
                    Description = adapter.Name
                });

            foreach (var formattedNicData in formattedNicDatas)
            {
                // Maps '[', ']' and '_' in the performance-counter instance name to '(', ')' and
                // '#' so the name can equal a driver FriendlyName.
                string name = formattedNicData.Name
                    .Replace("[", "(")
                    .Replace("]", ")")
                    .Replace("_", "#");

                // For compare Win32_NetworkAdapter data,need get Win32_PnPSignedDriver.DeviceID                
                var driver = _signedDrivers.FirstOrDefault(driver => driver.FriendlyName?.CompareTo(name) == 0);

                // An adapter is returned only when its counter instance, driver and adapter entry
                // all link up; adapters without a counter instance are omitted.
                if (driver != null &&
                    NetworkPropertyMapping.TryGetValue(driver.DeviceID, out NetworkProperty property))
                {

                    if (property.ConnectionStatus == "Connected")
                    {
                        // A connected adapter reporting zero bandwidth keeps its default
                        // Utilization and LinkSpeed.
                        if (formattedNicData.CurrentBandwidth > 0)
                        {
                            // Bits per second divided by one percent of the bandwidth. Example:
                            // 12,500,000 bytes/s on 1,000,000,000 bit/s gives 100,000,000 /
                            // 10,000,000 = 10.
                            property.Utilization = (int)Math.Round(formattedNicData.BytesTotalPersec * 8F / (formattedNicData.CurrentBandwidth / 100F));
                            // Converts bit/s to Mbit/s; for example, 1,000,000,000 gives 1000.
                            property.LinkSpeed = (int)(formattedNicData.CurrentBandwidth / 1000 / 1000);
                        }
                    }
                    else
                    {
                        property.LinkSpeed = 0;
                        property.Utilization = 0;
                    }

                    networkAdapters.Add(property);
                }
            }

            return networkAdapters;
        }

    }
}
