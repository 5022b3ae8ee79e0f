/*
 * Reports the disks behind a RAID controller found through WMI. GetRAIDDiskStatus takes the first
 * controller whose caption matches one of two strings, runs the matching command-line tool and
 * parses its output with GetIntelDisks. It names each disk by its volume and its order within that
 * volume. It then adds a "Missing" entry for every name seen on an earlier call of this instance
 * but absent now. Those names live in _lastByName, so the result depends on the calls made before
 * on the same object.
 */
using System.Collections.Concurrent;
using System.Runtime.Versioning;
using ORMi;
using ProactiveMonitoringLibrary.MonitorPluginManager;
using ProactiveMonitoringLibrary.WMI.Property;
using ProactiveMonitoringLibrary.WMI.Win32_WMI;

namespace ProactiveMonitoringLibrary.MonitorItem
{
    [SupportedOSPlatform("windows")]
    public class RAIDDiskMonitor
    {
        /// <summary>
        /// One disk record parsed from the tool output. Each string field is "" when its key is
        /// absent, and PortNumber falls back to the disk's position within its volume.
        /// </summary>
        public struct RSTDiskInfo
        {
            public string ID;
            public string Type;
            public string DiskType;
            public string State;
            public string Size;
            public bool SystemDisk;
            public string Firmware;
            public string Usage;
            public string SerialNumber;
            public int PortNumber;
            public string Model;
            public string Volume;
        }
        /// <summary>
        /// Keeps the last property seen under each slot name across calls. Entries are overwritten
        /// but never removed, so an emptied slot is reported Missing on every later call until a
        /// disk fills it again. Like counters and currentNames, it compares names
        /// case-insensitively.
        /// </summary>
        private readonly Dictionary<string, RAIDDiskProperty> _lastByName = new Dictionary<string, RAIDDiskProperty>(StringComparer.OrdinalIgnoreCase);

        public List<RAIDDiskProperty> GetRAIDDiskStatus()
        {
            List<RAIDDiskProperty> raidDiskInstance = new List<RAIDDiskProperty>();
            var wmi = new WMIHelper("root/CIMV2");
            // Only the first matching controller is used. With none, the result is empty and
            // _lastByName is neither read nor updated.
            var controller = wmi.Query<Win32SCSIController>().FirstOrDefault(x => x.Caption.Contains("Intel RST VMD Managed Controller") || x.Caption.Contains("Intel(R) VROC SATA Controller"));

            if (controller != null)
            {
                IEnumerable<RSTDiskInfo> disks = null;

                // Both this test and the query above compare ordinally, so a controller found
                // above always takes one of these two branches.
                if (controller.Caption.Contains("Intel RST VMD Managed Controller", StringComparison.Ordinal))
                {
                    disks = GetIntelRaidDisks();
                }
                else if (controller.Caption.Contains("Intel(R) VROC SATA Controller", StringComparison.Ordinal))
                {
                    disks = GetIntelVROCDisks();
                }

                if (disks != null)
                {
                    // Stable per-volume numbering: MyVol-0, MyVol-1, ...
                    Dictionary<string, int> counters = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                    HashSet<string> currentNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                    foreach (var disk in disks)
                    {
                        string volumeKey = disk.Volume ?? "";
                        // Example: three disks in volume "Vol0" and one in "Vol1" are named
                        // Vol0-0, Vol0-1, Vol0-2 and Vol1-0. A disk with a null volume is counted
                        // under "", which gives "-0".
                        int index = counters.TryGetValue(volumeKey, out int used) ? used : 0;
                        counters[volumeKey] = index + 1;

                        var prop = new RAIDDiskProperty()
                        {
                            Name = $"{volumeKey}-{index}",
                            Firmware = disk.Firmware,
                            RAIDVolume = disk.Volume,
                            SerialNumber = disk.SerialNumber,
                            Size = disk.Size,
                            Status = disk.State,
                            Model = disk.Model,
                            Port = disk.PortNumber
                        };

                        raidDiskInstance.Add(prop);
                        currentNames.Add(prop.Name);
                        // Recording each name during this pass is what lets the next loop tell
                        // current slots from stale ones.
                        _lastByName[prop.Name] = prop;
                    }

                    // Emit "Missing" ONLY for disks that were previously in the same logical slot
                    foreach (var kv in _lastByName)
                    {
                        // Example: a previous call produced Vol0-0 and Vol0-1, and this call finds
                        // one disk, which becomes Vol0-0. Vol0-1 is then added as Missing with its
                        // last volume and port. Slots follow order, not serial number.
                        if (!currentNames.Contains(kv.Key))
                        {
                            var last = kv.Value;
                            raidDiskInstance.Add(new RAIDDiskProperty()
                            {
                                Name = last.Name,
                                RAIDVolume = last.RAIDVolume,
                                Port = last.Port,
                                Status = "Missing"
                                // keep Model/Firmware/Serial/Size blank on purpose
                            });
                        }
                    }
                }
            }

            // Ensure missing disks don't carry SN or Model over
            foreach (var disk in raidDiskInstance)
            {
                // This also blanks a disk whose own State from the tool reads "missing" in any
                // letter case. Entries added above for absent slots start with null in these four
                // fields and end with "".
                if (String.Equals(disk.Status, "Missing", StringComparison.OrdinalIgnoreCase))
                {
                    disk.Firmware = "";
                    disk.Model = "";
                    disk.SerialNumber = "";
                    disk.Size = "";
                }
            }

            return raidDiskInstance;
        }

        /// <summary>
        /// Parses the tool text line by line. A line starting "--DISKS IN VOLUME:" opens a disk
        /// section for that volume, and any other line starting "--" closes it. Inside a section,
        /// each "key: value" line is split at its first colon, so values may contain colons. An
        /// "ID" key starts a new disk record, and lines before the first ID are dropped because no
        /// record is open yet.
        /// </summary>
        private static List<RSTDiskInfo> GetIntelDisks(Func<string> cliExecutor)
        {
            List<RSTDiskInfo> disks = new List<RSTDiskInfo>();
            var outputStr = cliExecutor();

            string currentVolume = "";
            bool inVolumeDisksSection = false;
            int diskIndex = 0;
            Dictionary<string, string> current = null;

            // Writes the open record, if any, and advances diskIndex. It runs before each section
            // change and once after the loop; without those calls the last disk of a volume would
            // be lost.
            void Flush()
            {
                if (current == null) { return; }
                // Example: the third disk of a volume with no parsable "Port number" gets port 2,
                // because diskIndex counts from 0 and restarts at each volume header.
                int portNumberFallback = diskIndex;
                if (current.TryGetValue("Port number", out string pnRaw) && int.TryParse(pnRaw, out int parsedPn))
                {
                    portNumberFallback = parsedPn;
                }

                // SystemDisk is true only when "System Disk" parses as the bool true; a missing
                // key or other text gives false.
                disks.Add(new RSTDiskInfo
                {
                    Volume = currentVolume,
                    ID = current.GetValueOrDefault("ID", ""),
                    Type = current.GetValueOrDefault("Type", ""),
                    DiskType = current.GetValueOrDefault("Disk Type", ""),
                    State = current.GetValueOrDefault("State", ""),
                    Size = current.GetValueOrDefault("Size", ""),
                    SystemDisk = bool.TryParse(current.GetValueOrDefault("System Disk", ""), out var sys) && sys,
                    Firmware = current.GetValueOrDefault("Firmware", ""),
                    Usage = current.GetValueOrDefault("Usage", ""),
                    SerialNumber = current.GetValueOrDefault("Serial Number", ""),
                    PortNumber = portNumberFallback,
                    Model = current.GetValueOrDefault("Model", "")
                });
                current = null;
                diskIndex++;
            }

            var lines = outputStr.Split('\n');
            foreach (var lineRaw in lines)
            {
                var line = lineRaw.TrimEnd('\r');
                String trimmed = line.TrimStart();
                if (trimmed.StartsWith("--DISKS IN VOLUME:", StringComparison.OrdinalIgnoreCase))
                {
                    Flush();
                    String val = trimmed.Substring("--DISKS IN VOLUME:".Length).Trim();
                    // Example: "--DISKS IN VOLUME: Vol0 --" gives the volume name "Vol0". The
                    // trailing dashes are removed only when present.
                    if (val.EndsWith("--", StringComparison.Ordinal)) { val = val.Substring(0, val.Length - 2).Trim(); }
                    currentVolume = val;
                    inVolumeDisksSection = true;
                    diskIndex = 0;
                    continue;
                }
                if (trimmed.StartsWith("--", StringComparison.Ordinal))
                {
                    Flush();
                    inVolumeDisksSection = false;
                    continue;
                }

                if (!inVolumeDisksSection) { continue; }

                int idx = line.IndexOf(':');
                // Skips lines with no colon (-1) and lines starting with a colon (0), which would
                // give an empty key.
                if (idx < 1) { continue; }

                String key = line.Substring(0, idx).Trim();
                String value = line.Substring(idx + 1).Trim();

                if (key.Equals("ID", StringComparison.OrdinalIgnoreCase))
                {
                    // Flushing before a new record keeps the fields of one disk from running into
                    // the next.
                    Flush();
                    current = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                }
                if (current != null) { current[key] = value; }
                continue;
            }

            Flush();
            return disks;
        }
        /// <summary>
        /// The two wrappers differ only in the tool they run and its arguments; both outputs go
        /// through the same parser.
        /// </summary>
        private static List<RSTDiskInfo> GetIntelRaidDisks()
        {
            return GetIntelDisks(() => RstCliManager.ExecuteRstCli("--disableVersionCheck -I -v"));
        }

        private static List<RSTDiskInfo> GetIntelVROCDisks()
        {
            return GetIntelDisks(() => IntelVROCCliManager.ExecuteIntelVROCCli("-I -v"));
        }
    }
}
