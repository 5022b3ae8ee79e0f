/*
 * Holds the schema of every custom WMI class as two static tables. Each table maps a class name to
 * its properties, and each property to a CIM type and a key flag. PM_WMI.CreateClass reads each
 * inner table to add the properties and mark the key ones, so an edit here changes the classes
 * created on the next run. In every class listed, Name is a string and is the only key. The
 * monitor table describes readings such as utilization, sizes, statuses and sensor values. The
 * configuration table holds alarm flags, program paths, thresholds, grace periods and logging
 * switches.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI
{
    /// <summary>
    /// Names and CIM types here must agree with the ORMi-mapped classes. For example,
    /// PM_ChassisIntrusion has Name (String key), Support (Boolean) and Status (String), matching
    /// ChassisIntrusionProperty. Sizes are SInt64, utilization and thresholds are SInt32, and
    /// Voltage and ReferenceValue are Real64. The configuration classes do not share one shape.
    /// RAID, RAIDDisk and Voltage configuration have no EnableSNMPTrap, and Processor and
    /// SerialPort have no configuration class. readonly fixes only the field references, so the
    /// dictionaries themselves can still be modified.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal class WMIClassDictionary
    {
        // ================= WMI class of monitoring item =====================
        public static readonly Dictionary<string, Dictionary<string, (CimType Type, bool IsKey)>> wmiMonitorClasses = new Dictionary<string, Dictionary<string, (CimType Type, bool IsKey)>>
        {
            {
                "PM_CPU", new Dictionary<string, (CimType Type, bool IsKey)>
                {
                    {"Name", (CimType.String, true)},
                    {"ProcessorCount", (CimType.SInt32, false)},
                    {"Utilization", (CimType.SInt32, false)},
                }
            },

            {
                "PM_Disk", new Dictionary<string, (CimType Type, bool IsKey)>
                {
                    { "EraseCount", (CimType.SInt32, false)},
                    { "HealthStatus", (CimType.String, false) },
                    { "IsExist", (CimType.Boolean, false) },
                    { "LocationID", (CimType.SInt32, false) },
                    { "Model", (CimType.String, false) },
                    { "Name", (CimType.String, true) },
                    { "PortNumber", (CimType.SInt32, false) },
                    { "SerialNumber", (CimType.String, false) },
                    { "SlotStatus", (CimType.String, false) },
                    { "Bus", (CimType.SInt32, false) },
                    { "ID", (CimType.SInt32, false) },
                    { "PortIdentifier", (CimType.SInt32, false) },
                    { "CommandType", (CimType.String, false) },
                }
            },

            {
                "PM_Memory", new Dictionary<string, (CimType Type, bool IsKey)>
                {
                    { "AvailableSize", (CimType.SInt64, false) },
                    { "Name", (CimType.String,true) },
                    { "TotalSize", (CimType.SInt64, false) },
                    { "Utilization",(CimType.SInt32,false)}
                }
            },

            {
                "PM_Network", new Dictionary<string, (CimType Type, bool IsKey)>
                {
                    { "ConnectionStatus", (CimType.String,false)},
                    { "Description", (CimType.String,false) },
                    { "LinkSpeed", (CimType.SInt32,false)},
                    { "Name", (CimType.String,true) },
                    { "PNPDeviceID", (CimType.String,false) },
                    { "Utilization", (CimType.SInt32,false)}
                }
            },

            {
                "PM_Partition", new Dictionary<string,(CimType Type, bool IsKey)>
                {
                    { "AvailableSize",( CimType.SInt64,false )},
                    { "DriveType", (CimType.String,false) },
                    { "Name", (CimType.String,true) },
                    { "TotalSize",(CimType.SInt64, false) },
                    { "Utilization", ( CimType.SInt32,false)}
                }
            },

            {
                "PM_PowerIndicator", new Dictionary<string,(CimType Type, bool IsKey)>
                {
                    { "Name",( CimType.String,true )},
                    { "PowerModule1", (CimType.String,false) },
                    { "PowerModule2", (CimType.String,false) },
                    { "Support",(CimType.Boolean, false) },
                }
            },

            {
                "PM_Processor", new Dictionary<string, (CimType Type, bool IsKey)>
                {
                    { "Name", (CimType.String,true)},
                    { "Utilization", (CimType.SInt32,false)},
                }
            },

            {
                "PM_RAID", new Dictionary<string, (CimType Type, bool IsKey)>
                {
                    { "Mode", (CimType.String,false) },
                    { "Name", (CimType.String,true) },
                    { "RedundancyStatus", (CimType.String, false)},
                    { "Type", (CimType.String, false)}
                }
            },

            {
                "PM_RAIDDisk", new Dictionary<string, (CimType,bool)>
                {
                    { "Firmware", (CimType.String,false)},
                    { "Name", (CimType.String,true)},
                    { "Model", (CimType.String,false )},
                    { "Port", (CimType.SInt32,false) },
                    { "RAIDVolume", (CimType.String,false )},
                    { "SerialNumber", (CimType.String,false)},
                    { "Size", (CimType.String,false )},
                    { "Status", (CimType.String,false)}
                }
            },

            {
                "PM_SerialPort", new Dictionary<string, (CimType,bool)>
                {
                    { "BaudRate", (CimType.SInt32,false ) },
                    { "BitsPerByte", (CimType.SInt32,false) },
                    {"InstanceName",(CimType.String,false) },
                    {"IsBusy",(CimType.Boolean,false) },
                    {"Name", (CimType.String,true) },
                    {"StopBits", (CimType.SInt32,false) },

                }
            },
            {
                "PM_Temperature", new Dictionary<string, (CimType,bool)>
                {
                    {"Name", (CimType.String,true) },
                    {"Support",(CimType.Boolean,false) },
                    {"Temperature", (CimType.SInt32,false) },
                }
            },
            {
                "PM_Voltage", new Dictionary<string, (CimType,bool)>
                {
                    {"Name", (CimType.String,true) },
                    {"Support", (CimType.Boolean,false) },
                    {"Voltage",(CimType.Real64,false) },
                    {"ReferenceValue", (CimType.Real64,false) },
                }
            },
            {
                "PM_ChassisIntrusion", new Dictionary<string, (CimType,bool)>
                {
                    {"Name", (CimType.String,true) },
                    {"Support",(CimType.Boolean,false) },
                    {"Status", (CimType.String,false) },
                }
            },
        };

        // ================= WMI class of configuration item =====================
        public static readonly Dictionary<string, Dictionary<string, (CimType Type, bool IsKey)>> wmiConfigurationClasses = new Dictionary<string, Dictionary<string, (CimType Type, bool IsKey)>>
        {
            {
                "PM_CPUConfiguration", new Dictionary<string,(CimType,bool)>
                {
                    { "EnableEventLog", ( CimType.Boolean,false ) },
                    { "EnableGracePeriod", ( CimType.Boolean,false ) },
                    { "EnableLowerAlarm", (CimType.Boolean,false ) },
                    { "EnableUpperAlarm", ( CimType.Boolean, false ) },
                    { "EnableSNMPTrap", ( CimType.Boolean,false ) },
                    { "GracePeriod",( CimType.SInt32, false ) },
                    { "LowerAlarmProgramPath", ( CimType.String,false ) },
                    { "LowerThreshold", ( CimType.SInt32,false ) },
                    { "Name", ( CimType.String,true ) },
                    { "UpperAlarmProgramPath",( CimType.String, false ) },
                    { "UpperThreshold",( CimType.SInt32, false )}
                }
            },

            {
                "PM_DiskConfiguration", new Dictionary<string, (CimType,bool) >
                {
                    { "AlarmProgramPath", (CimType.String, false) },
                    { "EnableAlarm", (CimType.Boolean, false) },
                    { "EnableEventLog", (CimType.Boolean, false) },
                    { "EnableSNMPTrap", (CimType.Boolean, false) },
                    { "Name", (CimType.String,true) }
                }
            },

            {
                "PM_MemoryConfiguration", new Dictionary<string, (CimType, bool)>
                {
                    { "EnableEventLog", (CimType.Boolean, false)},
                    { "EnableGracePeriod", (CimType.Boolean, false) },
                    { "EnableLowerAlarm", (CimType.Boolean, false) },
                    { "EnableUpperAlarm", (CimType.Boolean, false) },
                    { "EnableSNMPTrap", (CimType.Boolean, false) },
                    { "GracePeriod", (CimType.SInt32, false) },
                    { "LowerAlarmProgramPath", (CimType.String, false) },
                    { "LowerThreshold", (CimType.SInt32, false) },
                    { "Name", (CimType.String, true) },
                    { "UpperAlarmProgramPath", (CimType.String, false) },
                    { "UpperThreshold", (CimType.SInt32, false) }
                }
            },

            {
                "PM_NetworkConfiguration", new Dictionary<string, (CimType, bool)>
                {
                    { "AlarmProgramPath", (CimType.String, false) },
                    {  "EnableAlarm", (CimType.Boolean, false) },
                    { "EnableEventLog", (CimType.Boolean, false) },
                    { "EnableSNMPTrap", (CimType.Boolean, false) },
                    { "Name", (CimType.String, true) }
                }
            },

            {
                "PM_PartitionConfiguration", new Dictionary<string, (CimType, bool)>
                {
                    { "EnableEventLog", (CimType.Boolean,false) },
                    { "EnableGracePeriod", (CimType.Boolean, false) },
                    { "EnableLowerAlarm",( CimType.Boolean,false) },
                    { "EnableUpperAlarm", (CimType.Boolean, false) },
                    { "EnableSNMPTrap", (CimType.Boolean,false) },
                    { "GracePeriod", (CimType.SInt32, false) },
                    { "LowerAlarmProgramPath", (CimType.String, false) },
                    { "LowerThreshold", (CimType.SInt32,false) },
                    { "Name", (CimType.String,true) },
                    { "UpperAlarmProgramPath",( CimType.String, false) },
                    { "UpperThreshold", (CimType.SInt32, false) }
                }
            },

            {
                "PM_PowerIndicatorConfiguration", new Dictionary<string, (CimType, bool)>
                {
                    { "AlarmProgramPath", (CimType.String, false) },
                    { "EnableAlarm",(CimType.Boolean,false) },
                    { "EnableEventLog", (CimType.Boolean,false) },
                    { "EnableSNMPTrap",(CimType.Boolean,false)},
                    { "Name", (CimType.String,true) }
                }
            },

            {
                "PM_RAIDConfiguration", new Dictionary<string, (CimType, bool)>
                {
                    { "AlarmProgramPath",(CimType.String,false) },
                    { "EnableAlarm",(CimType.Boolean, false) },
                    { "EnableEventLog", (CimType.Boolean, false) },
                    { "Name", (CimType.String, true) }
                }
            },

            {
                "PM_RAIDDiskConfiguration", new Dictionary<string, (CimType, bool)>
                {
                    { "AlarmProgramPath", (CimType.String,false ) },
                    { "EnableAlarm",( CimType.Boolean, false ) },
                    { "EnableEventLog", (CimType.Boolean,false ) },
                    { "Name", (CimType.String,true) }
                }
            },

            {
                "PM_TemperatureConfiguration", new Dictionary<string, (CimType, bool)>
                {
                    { "EnableEventLog",( CimType.Boolean, false ) },
                    { "EnableGracePeriod", (CimType.Boolean,false ) },
                    { "EnableLowerAlarm",( CimType.Boolean,false ) },
                    { "EnableUpperAlarm", (CimType.Boolean,false ) },
                    { "EnableSNMPTrap",( CimType.Boolean, false) },
                    { "GracePeriod", (CimType.SInt32, false) },
                    { "LowerAlarmProgramPath", ( CimType.String, false ) },
                    { "LowerThreshold", (CimType.SInt32, false) },
                    { "Name", (CimType.String, true) },
                    { "UpperAlarmProgramPath", (CimType.String, false) },
                    { "UpperThreshold", (CimType.SInt32, false) }
                }
            },

            {
                "PM_VoltageConfiguration", new Dictionary<string, (CimType, bool)>
                {
                    { "EnableEventLog", (CimType.Boolean,false) },
                    { "EnableGracePeriod", (CimType.Boolean, false) },
                    { "EnableLowerAlarm",( CimType.Boolean,false) },
                    { "EnableUpperAlarm", (CimType.Boolean, false) },
                    { "GracePeriod", (CimType.SInt32, false) },
                    { "LowerAlarmProgramPath", (CimType.String, false) },
                    { "LowerThreshold", (CimType.SInt32,false) },
                    { "Name", (CimType.String,true) },
                    { "UpperAlarmProgramPath",( CimType.String, false) },
                    { "UpperThreshold", (CimType.SInt32, false) }
                }
            },

            {
                "PM_ChassisIntrusionConfiguration", new Dictionary<string, (CimType, bool)>
                {
                    { "AlarmProgramPath",(CimType.String,false) },
                    { "EnableAlarm",(CimType.Boolean, false) },
                    { "EnableEventLog", (CimType.Boolean, false) },
                    { "EnableSNMPTrap", (CimType.Boolean,false) },
                    { "Name", (CimType.String, true) }
                }
            },
        };
      
    }
}
