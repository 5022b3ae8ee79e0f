/*
 * Builds one status entry per disk slot defined in the device profile, fills in the entries that
 * match a physically detected disk, and marks each slot as Active, Unplugged or No Disk. The
 * constructor loads the slot configuration, and GetDiskHealthStatus then picks the slot list from
 * the profile depending on whether a VMD controller is present. It matches each slot to a detected
 * disk by a bus-based location ID and takes health, erase count, model and serial number from that
 * disk's SMART data. On VMD systems it merges the duplicated halves of the slot list before
 * returning it.
 */
using Microsoft.Win32;
using ORMi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.Versioning;
using DiskInfoLibWinRT;
using ProactiveMonitoringLibrary.DeviceProfile;
using ProactiveMonitoringLibrary.WMI.Property;
using ProactiveMonitoringLibrary.WMI.Win32_WMI;

namespace ProactiveMonitoringLibrary.MonitorItem
{
    [SupportedOSPlatform("windows")]
    public class DiskMonitor
    {
        /// <summary>
        /// Static, so it is shared by all instances and kept across calls; a slot position that was
        /// Active in any earlier call reports "Unplugged" once its disk is gone instead of "No
        /// Disk".
        /// </summary>
        private static bool[] _slotFlag = new bool[20];
        /// <summary>
        /// One shared disk-info source for all instances; its Info collection is refreshed by
        /// UpdateAll on each GetDiskHealthStatus call before any matching is done.
        /// </summary>
        private static DiskInfoLibWinRT.Class _winrtInstances = new DiskInfoLibWinRT.Class();
        /// <summary>
        /// Static and overwritten by every constructor call, so all instances use the profile read
        /// most recently.
        /// </summary>
        private static DiskDeviceProfile.DiskConfiguration _diskConfig;

        /// <summary>
        /// Must run before GetDiskHealthStatus, which reads the slot lists from _diskConfig.
        /// </summary>
        public DiskMonitor()
        {
            dynamic deviceProfile = DeviceProfileReader.ReadJsonDeviceProfile();
            _diskConfig = DiskDeviceProfile.ReadConfiguration(deviceProfile);
        }

        public List<DiskProperty> GetDiskHealthStatus()
        {
            List<DiskProperty> diskInstances = new List<DiskProperty>();
            List<DiskProperty> disks;

            //Check Win32_SCSIController exist. If exist, that means system have VMD SCSI controller.
            Win32SCSIController vmdController = new WMIHelper("root/CIMV2").Query<Win32SCSIController>().FirstOrDefault(x => 
                x.Caption.Contains("Intel RST VMD Managed Controller") || x.Caption.Contains("Intel(R) VROC SATA Controller"));

            // The non-RAID entries come first and the RAID entries second; the VMD merge further
            // down pairs entry i with entry i + Count/2, so this order must be kept.
            List<DiskDeviceProfile.SCSIConfig> diskConfigList = _diskConfig.VMDNORAIDSCSI
                .Concat(_diskConfig.VMDRAIDSCSI).ToList();

            // Without a matching controller only the NoVMDSCSI list is used and the merge step is
            // skipped.
            diskConfigList = vmdController is not null ? diskConfigList : _diskConfig.NoVMDSCSI; 

            //Create diskProperty instance to append the physical disk information.
            AddDiskInstances(diskInstances, diskConfigList);

            // Refreshes the detected disk data so the matching below sees current drives.
            _winrtInstances.UpdateAll();


            foreach (var info in _winrtInstances.Info)
            {
                // Print Disk Model
                Console.WriteLine("Model : " + info.Model);

                // print Disk Serial
                Console.WriteLine("Serial Number : " + info.SerialNumber);

                // print SCSI location of the disk
                Console.WriteLine("Bus : " + info.ScsiBus + " Id : " + info.ScsiTargetId + " Port Identifier : " + info.PortIdentifier);

                Console.WriteLine("Command Type : " + info.CommandTypeString);
            }
            Console.WriteLine();

            // Each slot takes the first detected disk whose computed location ID equals the slot's
            // LocationID and, when the slot sets a command type, whose command type matches it
            // case-insensitively.
            for (int driveIndex = 0; driveIndex < diskInstances.Count; driveIndex++)
            {
                DiskProperty instance = diskInstances[driveIndex];

                AtaSmartInfo? matchedInfo;

                // Disks with the CS command type are matched by port identifier
                if (string.Equals(instance.CommandType, "cs", StringComparison.OrdinalIgnoreCase))
                {
                    // Match Disk by Port Identifier
                    matchedInfo = _winrtInstances.Info
                    .Where(c =>
                    {
                        // A disk-side bus or port term counts only when the slot defines it;
                        // otherwise it is 0, which mirrors GetValueOrDefault in
                        // GetDiskInstanceLocationID. Example: Bus 1 and PortIdentifier 2 give 1 *
                        // 100 + 2 = 102.
                        int computedLocationID = (instance.Bus.HasValue ? Convert.ToInt32(c.ScsiBus) : 0) * 100
                                               + (instance.PortIdentifier.HasValue ? Convert.ToInt32(c.PortIdentifier) : 0);
                        return computedLocationID == instance.LocationID &&
                               (string.IsNullOrEmpty(instance.CommandType) || string.Equals(c.CommandTypeString, instance.CommandType, StringComparison.OrdinalIgnoreCase));
                    })
                    .FirstOrDefault();

                }
                else
                {
                    //Match Disk by TargetId
                    matchedInfo = _winrtInstances.Info
                    .Where(c =>
                    {
                        int computedLocationID = (instance.Bus.HasValue ? Convert.ToInt32(c.ScsiBus) : 0) * 100
                                               + (instance.ID.HasValue ? Convert.ToInt32(c.ScsiTargetId) : 0);
                        return computedLocationID == instance.LocationID &&
                               (string.IsNullOrEmpty(instance.CommandType) || string.Equals(c.CommandTypeString, instance.CommandType, StringComparison.OrdinalIgnoreCase));
                    })
                    .FirstOrDefault();
                }

                // Slots without a match keep the defaults from AddDiskInstances: IsExist false and
                // HealthStatus "No Disk".
                if (matchedInfo != null)
                {
                    // A summed raw value above 100 gives "Warning". For example, a sum of 0x0A =
                    // 10 gives "Good".
                    diskInstances[driveIndex].HealthStatus = GetDiskHealthRawData(matchedInfo)
                            > 100 ? "Warning" : "Good";
                    diskInstances[driveIndex].EraseCount = GetEraseCountRawData(matchedInfo);
                    diskInstances[driveIndex].Model = matchedInfo.Model;
                    diskInstances[driveIndex].SerialNumber = matchedInfo.SerialNumber;
                    diskInstances[driveIndex].IsExist = true;
                }
            }

            //For VMD, need revise the List for display (Combine the Real PhysicalDrive to the same Port)
            if (vmdController is not null)
            {
                // Integer division, so with 8 entries slot 0 is paired with slot 4, slot 1 with
                // slot 5, and so on.
                int driveCount = diskInstances.Count / 2;

                for (int driveIndex = 0; driveIndex < driveCount; driveIndex++)
                {
                    //Because it is VMD,One drive will appear in two instances
                    //There will be only one instance with data in the two instances
                    var driveBefore = diskInstances[driveIndex];
                    var driveAfter = diskInstances[driveIndex + driveCount];

                    //Check that the Model must not be empty and one of two must have value
                    if (!string.IsNullOrEmpty(driveBefore.Model))
                    {
                        driveAfter.Model = "Remove";
                    }
                    else if (!string.IsNullOrEmpty(driveAfter.Model))
                    {
                        driveBefore.Model = "Remove";
                    }
                    else
                    {
                        driveAfter.Model = "Remove";
                    }

                    // The entry that is kept takes the first half's port number and name, so
                    // whichever half survives is labelled "Port {driveIndex}".
                    driveAfter.PortNumber = driveBefore.PortNumber;
                    driveAfter.Name = GetDiskInstanceName(driveIndex);
                }

                //Removed a duplicated drive
                disks = diskInstances.Where(d => d.Model != "Remove").ToList();
            }
            else
            {
                disks = diskInstances;
            }

            // Flags are indexed by position in the returned list, which is the merged list on VMD
            // systems.
            for (int driveIndex = 0; driveIndex < disks.Count; driveIndex++)
            {
                if (disks[driveIndex].IsExist)
                {
                    disks[driveIndex].SlotStatus = "Active";
                    _slotFlag[driveIndex] = true;
                }
                else
                {
                    // "Unplugged" means this position held a disk in some earlier call during the
                    // process lifetime.
                    disks[driveIndex].SlotStatus = _slotFlag[driveIndex] ? "Unplugged" : "No Disk";
                }
            }

            return disks;
        }

        /// <summary>
        /// Creates one empty entry per configured slot, in configuration order; PortNumber and the
        /// "Port n" name come from the list index.
        /// </summary>
        private static void AddDiskInstances(List<DiskProperty> diskInstances, List<DiskDeviceProfile.SCSIConfig> diskConfigList)
        {
            for (int index = 0; index < diskConfigList.Count; index++)
            {
                DiskProperty disk = new DiskProperty
                {
                    PortNumber = index,
                    SerialNumber = "",
                    EraseCount = 0,
                    Model = "",
                    IsExist = false,
                    HealthStatus = "No Disk",
                    LocationID = GetDiskInstanceLocationID(diskConfigList[index]),
                    Name = GetDiskInstanceName(index),
                    Bus = diskConfigList[index].Bus,
                    ID = diskConfigList[index].TargetID,
                    PortIdentifier = diskConfigList[index].PortIdentifier,
                    CommandType = diskConfigList[index].CommandType
                };

                diskInstances.Add(disk);
            }
        }


        private static string GetDiskInstanceName(int portNumber)
        {
            return $"Port {portNumber}";
        }

        /// <summary>
        /// Location ID is bus * 100 plus either the port identifier (for the "cs" command type) or
        /// the target ID; missing values count as 0. Example: Bus 2 and TargetID 5 give 205.
        /// </summary>
        private static int GetDiskInstanceLocationID(DiskDeviceProfile.SCSIConfig value)
        {
            if (string.Equals(value.CommandType, "cs", StringComparison.OrdinalIgnoreCase))
            {
                return (value.Bus.GetValueOrDefault() * 100) + value.PortIdentifier.GetValueOrDefault();
            }

            return (value.Bus.GetValueOrDefault() * 100) + value.TargetID.GetValueOrDefault();
        }

        /// <summary>
        /// Sums the raw values of SMART attributes 05, C5 and C6, read as hexadecimal; attributes
        /// that are missing or can't be parsed add nothing, so a disk without them sums to 0.
        /// </summary>
        private static int GetDiskHealthRawData(AtaSmartInfo smartInfo)
        {
            int diskHealth = 0;

            string[] targetIds = { "05", "C5", "C6" };

            foreach (var attribute in smartInfo.Attributes)
            {
                if (targetIds.Contains(attribute.Id.ToUpper()) &&
                    int.TryParse(attribute.RawValue, System.Globalization.NumberStyles.HexNumber, null, out int value))
                {
                    diskHealth += value;
                }
            }

            return diskHealth;
        }

        /// <summary>
        /// Returns the first parseable hexadecimal raw value of an attribute with either name, or
        /// -1 when there is none.
        /// </summary>
        private static int GetEraseCountRawData(AtaSmartInfo smartInfo)
        {
            int eraseCount = -1;

            string[] attributeNames = { "Average Erase Count", "Avg Erase Count" };

            foreach (var attribute in smartInfo.Attributes)
            {
                if (attributeNames.Contains(attribute.Name) &&
                    int.TryParse(attribute.RawValue, System.Globalization.NumberStyles.HexNumber, null, out int value))
                {
                    eraseCount = value;
                    break;
                }
            }

            return eraseCount;
        }
    }
}
