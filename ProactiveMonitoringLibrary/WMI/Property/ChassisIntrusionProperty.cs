/*
 * Maps the PM_ChassisIntrusion reading and its PM_ChassisIntrusionConfiguration settings in
 * root\SelmeriaIPC to C# objects through ORMi attributes. The property names and types match the
 * schema that WMIClassDictionary defines for these two classes. The reading type has value
 * equality over all three fields, so two snapshots can be compared. Only the configuration type
 * derives from WMIInstance.
 */
using ORMi;
using System;

namespace ProactiveMonitoringLibrary.WMI.Property
{
    [WMIClass("PM_ChassisIntrusion", Namespace = "root\\SelmeriaIPC")]
    public class ChassisIntrusionProperty
    {
        /// <summary>
        /// SearchKey marks Name as the property ORMi uses to find the instance, matching the only
        /// key flag in the schema.
        /// </summary>
        [WMIProperty("Name", SearchKey = true)]
        public string Name { get; set; }

        [WMIProperty("Support")]
        public bool Support { get; set; }

        [WMIProperty("Status")]
        public string Status { get; set; }

        public override bool Equals(object obj)
        {
            if (obj is not ChassisIntrusionProperty other)
                return false;

            return Name == other.Name &&
                   Support == other.Support &&
                   Status == other.Status;
        }

        /// <summary>
        /// This hashes the same three fields that Equals compares, so equal objects always produce
        /// equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(Name, Support, Status);
        }
    }

    [WMIClass("PM_ChassisIntrusionConfiguration", Namespace = "root\\SelmeriaIPC")]
    public class ChassisIntrusionConfigurationProperty : WMIInstance
    {
        [WMIProperty("Name", SearchKey = true)]
        public string Name { get; set; }

        [WMIProperty("EnableAlarm")]
        public bool EnableAlarm { get; set; }

        [WMIProperty("EnableSNMPTrap")]
        public bool EnableSNMPTrap { get; set; }

        [WMIProperty("AlarmProgramPath")]
        public string AlarmProgramPath { get; set; }

        [WMIProperty("EnableEventLog")]
        public bool EnableEventLog { get; set; }
    }
}
