/*
 * Turns a dynamic JSON configuration object into three lists of SCSI device settings, one for each
 * disk group under its "Disk" property: VMDRAID, VMDNoRAID and NoVMD. ReadConfiguration is the
 * only entry point. Each group is read by the same loop, which copies four optional fields from
 * every entry into an SCSIConfig and appends it to that group's list. The three lists are returned
 * together in a DiskConfiguration.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Linq.Expressions;



using Microsoft.CSharp.RuntimeBinder;


namespace ProactiveMonitoringLibrary.DeviceProfile
{
    public class DiskDeviceProfile
    {

        /// <summary>
        /// When built by ReadConfiguration, none of the three lists is null; a group missing from
        /// the JSON gives an empty list.
        /// </summary>
        public struct DiskConfiguration
        {

            public List<SCSIConfig> VMDRAIDSCSI;
            public List<SCSIConfig> VMDNORAIDSCSI;
            public List<SCSIConfig> NoVMDSCSI;
        }

        public struct SCSIConfig
        {
            /// <summary>
            /// The fields are nullable so that a key missing from an entry reads as null instead of
            /// failing the cast.
            /// </summary>
            public int? Bus;
            public int? TargetID;



            public int? PortIdentifier;
            public string CommandType;
        }

        public static DiskConfiguration ReadConfiguration(dynamic JsonReader)
        {
            var vscsiConfiglist = new List<SCSIConfig>();
            var vnscsiConfiglist = new List<SCSIConfig>();
            var nscsiConfiglist = new List<SCSIConfig>();

            // With no Disk property at all, all three lists come back empty rather than null.
            if (JsonReader.Disk == null)

            {

                return new DiskConfiguration{VMDRAIDSCSI = vscsiConfiglist, VMDNORAIDSCSI= vnscsiConfiglist, NoVMDSCSI= nscsiConfiglist};
            }

            if (JsonReader.Disk.VMDRAID != null)
            {
                // The group object is treated as a name-to-token dictionary; entry names are
                // ignored and only their values are read, in document order.
                foreach (var SCSI in (IDictionary<string, JToken>)JsonReader.Disk.VMDRAID)
                {
                    var SCSIconfig = SCSI.Value;
                    var config = new SCSIConfig();
                    // The JSON keys SCSIBus and SCSIID fill Bus and TargetID.
                    config.Bus = (int?)SCSIconfig["SCSIBus"];
                    config.TargetID = (int?)SCSIconfig["SCSIID"];
                    config.PortIdentifier = (int?)SCSIconfig["PortIdentifier"];

                    config.CommandType = (string)SCSIconfig["CommandType"];
                    vscsiConfiglist.Add(config);
                }
            }
            if (JsonReader.Disk.VMDNoRAID != null)
            {
                foreach (var SCSI in (IDictionary<string, JToken>)JsonReader.Disk.VMDNoRAID)
                {
                    var SCSIconfig = SCSI.Value;
                    var config = new SCSIConfig();
                    config.Bus = (int?)SCSIconfig["SCSIBus"];
                    config.TargetID = (int?)SCSIconfig["SCSIID"];
                    config.PortIdentifier = (int?)SCSIconfig["PortIdentifier"];

                    config.CommandType = (string)SCSIconfig["CommandType"];
                    vnscsiConfiglist.Add(config);
                }
            }

            if (JsonReader.Disk.NoVMD != null)
            {
                foreach (var SCSI in (IDictionary<string, JToken>)JsonReader.Disk.NoVMD)
                {
                    var SCSIconfig = SCSI.Value;
                    var config = new SCSIConfig();
                    config.Bus = (int?)SCSIconfig["SCSIBus"];
                    config.TargetID = (int?)SCSIconfig["SCSIID"];
                    config.PortIdentifier = (int?)SCSIconfig["PortIdentifier"];

                    config.CommandType = (string)SCSIconfig["CommandType"];
                    nscsiConfiglist.Add(config);
                }

            }

            return new DiskConfiguration { VMDRAIDSCSI = vscsiConfiglist, VMDNORAIDSCSI = vnscsiConfiglist, NoVMDSCSI = nscsiConfiglist };
        }


    }
}
