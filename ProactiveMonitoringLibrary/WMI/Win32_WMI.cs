/*
 * Maps built-in Windows WMI classes to C# objects through ORMi so that their data can be queried
 * as typed instances. These include serial port details, network adapters and interface counters,
 * operating system memory, processor load, signed drivers, disk drives and SCSI controllers. Each
 * class names its WMI source in WMIClass, and most properties name their WMI field in WMIProperty.
 */
using ORMi;

namespace ProactiveMonitoringLibrary.WMI.Win32_WMI
{
        /// <summary>
        /// These fields are the same as the non-key properties of PM_SerialPort: BaudRate,
        /// BitsPerByte, InstanceName, IsBusy and StopBits.
        /// </summary>
        [WMIClass("MSSerial_CommInfo")]
        public class MSSerial_CommInfo : WMIInstance
        {
            [WMIProperty("BaudRate")]
            public int BaudRate { get; set; }

            [WMIProperty("BitsPerByte")]
            public int BitsPerByte { get; set; }

            [WMIProperty("InstanceName")]
            public string InstanceName { get; set; }

            [WMIProperty("IsBusy")]
            public bool IsBusy { get; set; }

            [WMIProperty("StopBits")]
            public int StopBits { get; set; }
        }

        /// <summary>
        /// InstanceName also appears on MSSerial_CommInfo, so a port name can be paired with that
        /// port's communication settings.
        /// </summary>
        [WMIClass("MSSerial_PortName")]
        public class MSSerial_PortName : WMIInstance
        {
            [WMIProperty("PortName")]
            public string PortName { get; set; }

            [WMIProperty("InstanceName")]
            public string InstanceName { get; set; }
        }

        [WMIClass("Win32_BaseBoard")]
        public class Win32BaseBoard : WMIInstance
        {
            /// <summary>
            /// These properties carry no WMIProperty attribute, so they depend on the C# name being
            /// the same as the WMI property name.
            /// </summary>
            public string[] ConfigOptions { get; set; }

            public string Product { get; set; }

            public string SerialNumber { get; set; }
        }

        [WMIClass("Win32_NetworkAdapter")]
        public class Win32NetworkAdapter : WMIInstance
        {
            [WMIProperty("Name")]
            public string Name { get; set; }

            [WMIProperty("NetConnectionID")]
            public string NetConnectionID { get; set; }

            /// <summary>
            /// NetEnabled shows whether the adapter is enabled. PhysicalAdapter separates real
            /// hardware from virtual adapters.
            /// </summary>
            [WMIProperty("NetEnabled")]
            public bool NetEnabled { get; set; }

            [WMIProperty("PhysicalAdapter")]
            public bool PhysicalAdapter { get; set; }

            [WMIProperty("PNPDeviceID")]
            public string PNPDeviceID { get; set; }

            [WMIProperty("Manufacturer")]
            public string Manufacturer { get; set; }
        }

        [WMIClass("Win32_OperatingSystem")]
        public class Win32OperatingSystemInfo : WMIInstance
        {
            /// <summary>
            /// Win32_OperatingSystem reports both values in kilobytes, so 8 GB of visible memory
            /// reads as 8388608.
            /// </summary>
            [WMIProperty("FreePhysicalMemory")]
            public long FreePhysicalMemory { get; set; }

            [WMIProperty("TotalVisibleMemorySize")]
            public long TotalVisibleMemorySize { get; set; }
        }

        [WMIClass("Win32_PerfFormattedData_PerfOS_Processor")]
        public class Win32PerfFormattedDataPerfOSProcessor : WMIInstance
        {
            [WMIProperty("Name")]
            public string Name { get; set; }

            /// <summary>
            /// The formatted counter is a percentage from 0 to 100 for each processor. The instance
            /// named "_Total" gives the average across all processors.
            /// </summary>
            [WMIProperty("PercentProcessorTime")]
            public int PercentProcessorTime { get; set; }
        }

        [WMIClass("Win32_PerfFormattedData_Tcpip_NetworkInterface")]
        public class Win32PerfFormattedDataNetworkInterface : WMIInstance
        {
            [WMIProperty("Name")]
            public string Name { get; set; }

            /// <summary>
            /// The byte counters are bytes per second, while CurrentBandwidth is bits per second.
            /// So BytesTotalPersec must be multiplied by 8 before comparing it with the bandwidth;
            /// for example, 12500000 B/s on a 1000000000 bit/s link is 10%.
            /// </summary>
            [WMIProperty("BytesTotalPersec")]
            public double BytesTotalPersec { get; set; }

            [WMIProperty("BytesReceivedPersec")]
            public double BytesReceivedPersec { get; set; }

            [WMIProperty("BytesSentPersec")]
            public double BytesSentPersec { get; set; }

            [WMIProperty("CurrentBandwidth")]
            public double CurrentBandwidth { get; set; }
        }

        [WMIClass("Win32_PnPSignedDriver")]
        public class Win32PnPSignedDriver : WMIInstance
        {
            [WMIProperty("DeviceClass")]
            public string DeviceClass { get; set; }

            [WMIProperty("DeviceID")]
            public string DeviceID { get; set; }

            [WMIProperty("FriendlyName")]
            public string FriendlyName { get; set; }

            [WMIProperty("HardWareID")]
            public string HardWareID { get; set; }

            [WMIProperty("Location")]
            public string Location { get; set; }
        }

        [WMIClass("Win32_DiskDrive")]
        public class Win32DiskDrive : WMIInstance
        {
            [WMIProperty("Caption")]
            public string Caption { get; set; }

            [WMIProperty("FirmwareRevision")]
            public string FirmwareRevision { get; set; }

            [WMIProperty("InterfaceType")]
            public string InterfaceType { get; set; }

            [WMIProperty("Model")]
            public string Model { get; set; }

            [WMIProperty("MediaType")]
            public string MediaType { get; set; }

            [WMIProperty("PNPDeviceID")]
            public string PNPDeviceID { get; set; }

            [WMIProperty("SerialNumber")]
            public string SerialNumber { get; set; }

            /// <summary>
            /// SCSIBus, SCSIPort and SCSITargetId together give the disk's position on its
            /// controller.
            /// </summary>
            [WMIProperty("SCSIBus")]
            public int SCSIBus { get; set; }

            [WMIProperty("SCSIPort")]
            public int SCSIPort { get; set; }

            [WMIProperty("SCSITargetId")]
            public int SCSITargetId { get; set; }

            [WMIProperty("Status")]
            public string Status { get; set; }
        }

        /// <summary>
        /// PNPDeviceID is a field this type shares with Win32DiskDrive and Win32NetworkAdapter.
        /// </summary>
        [WMIClass("Win32_SCSIController")]
        public class Win32SCSIController : WMIInstance
        {
            [WMIProperty("Caption")]
            public string Caption { get; set; }

            [WMIProperty("PNPDeviceID")]
            public string PNPDeviceID { get; set; }
        }
}
