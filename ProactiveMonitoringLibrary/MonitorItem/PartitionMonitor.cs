/*
 * Lists each ready fixed or removable drive with its letter, type, sizes in megabytes and the
 * whole-number percentage of space in use. Drives that are not ready are skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using ProactiveMonitoringLibrary.WMI.Property;

namespace ProactiveMonitoringLibrary.MonitorItem
{
    public class PartitionMonitor
    {
        [SupportedOSPlatform("windows")]
        public static List<PartitionProperty> GetPartitionStatus()
        {
            // Define partition monitor method
            List<PartitionProperty> partitions = new List<PartitionProperty>();

            foreach (DriveInfo drive in DriveInfo.GetDrives().Where(drive => drive.DriveType == DriveType.Fixed || drive.DriveType == DriveType.Removable))
            {
                if (drive.IsReady)
                {
                    PartitionProperty partition = new PartitionProperty();

                    // A root such as "C:\" becomes "C".
                    partition.Name = drive.Name.Split(':')[0];
                    partition.DriveType = drive.DriveType.ToString();
                    // 1048576 is 1024 * 1024, so bytes become whole megabytes, rounded down.
                    partition.AvailableSize = drive.AvailableFreeSpace / 1048576;
                    partition.TotalSize = drive.TotalSize / 1048576;

                    // Zero-size drives report 0 instead of dividing by zero. Example: 500,000 MB
                    // total and 125,000 MB available give (375,000 / 500,000) * 100 = 75.
                    if (partition.TotalSize > 0)
                    {
                        partition.Utilization = (int)(((double)(partition.TotalSize - partition.AvailableSize) / partition.TotalSize) * 100);
                    }
                    else
                    {
                        partition.Utilization = 0;
                    }

                    partitions.Add(partition); // Add this partition feild to partition array
                }
            }

            return partitions;
        }
    }
}
