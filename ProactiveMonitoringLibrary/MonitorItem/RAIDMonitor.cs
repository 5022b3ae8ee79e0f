/*
 * Lists RAID volumes from two sources in one list. GetRAIDStatus first adds software RAID volumes
 * parsed from the text _diskPartManager returns for "list volume". When WMI reports a controller
 * with one of two captions, it then adds the volumes GetIntelVolumes parses from that controller's
 * command-line tool. Each entry carries a name, a source type label, a mode and a redundancy
 * status. Software volumes always come before controller volumes in the result.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using ORMi;
using ProactiveMonitoringLibrary.MonitorPluginManager;
using ProactiveMonitoringLibrary.WMI.Property;
using ProactiveMonitoringLibrary.WMI.Win32_WMI;

namespace ProactiveMonitoringLibrary.MonitorItem
{
    [SupportedOSPlatform("windows")]
    public class RAIDMonitor
    {
        /// <summary>
        /// Created once per monitor with the "list volume" command and reused by every
        /// GetSWRaidVolumes call.
        /// </summary>
        public DiskPartManager _diskPartManager;

        public RAIDMonitor()
        {
            _diskPartManager = new DiskPartManager("list volume");
        }

        public List<RAIDProperty> GetRAIDStatus()
        {
            List<RAIDProperty> raidInstances = new List<RAIDProperty>();
            List<VolumeInfo> swRaidVolumes = GetSWRaidVolumes();
            if (swRaidVolumes != null)
            {
                foreach (var volume in swRaidVolumes)
                {
                    var instance = new RAIDProperty
                    {
                        Name = volume.Name,
                        Type = "Microsoft SW RAID",
                        Mode = volume.Type,
                        RedundancyStatus = volume.Status
                    };
                    raidInstances.Add(instance);
                }
            }

            WMIHelper wmi = new WMIHelper("root/CIMV2");
            // Only the first controller with either caption is used; without one, only software
            // volumes are returned.
            var controller = wmi.Query<Win32SCSIController>().FirstOrDefault(x => x.Caption.Contains("Intel RST VMD Managed Controller") || x.Caption.Contains("Intel(R) VROC SATA Controller"));

            if (controller != null)
            {
                IEnumerable<RSTVolumeInfo> rstVolumes = null;
                string type = "";

                // The type label set here is applied to every volume from the chosen tool.
                if (controller.Caption.Contains("Intel RST VMD Managed Controller", StringComparison.Ordinal))
                {
                    rstVolumes = GetIntelRaidVolumes();
                    type = "Intel RST RAID";
                }
                else if (controller.Caption.Contains("Intel(R) VROC SATA Controller", StringComparison.Ordinal))
                {
                    rstVolumes = GetIntelVROCVolumes();
                    type = "Intel VROC RAID";
                }

                if (rstVolumes != null)
                {
                    foreach (var volume in rstVolumes)
                    {
                        // Mode joins the parsed level, so "Raid Level: 5" gives "RAID 5".
                        // RedundancyStatus is the tool's State text as it stands.
                        RAIDProperty volumeInstance = new RAIDProperty()
                        {
                            Name = volume.Name,
                            Type = type,
                            Mode = $"RAID {volume.RaidLevel}",
                            RedundancyStatus = volume.State
                        };
                        raidInstances.Add(volumeInstance);
                    }
                }
            }

            return raidInstances;
        }

        /// <summary>
        /// Keeps only volumes whose type names a RAID layout and numbers them in order of
        /// appearance. An empty reply gives an empty list.
        /// </summary>
        private List<VolumeInfo> GetSWRaidVolumes()
        {
            List<VolumeInfo> volumeInstances = new List<VolumeInfo>();
            int raidVolumeNum = 1;
            String result = _diskPartManager.SendCommand("list volume");
            if (result != "")
            {
                // Groups: 1 is the volume number, 2 an optional single capital letter, and 3 the
                // label, matched lazily so it stops before the next fields. Group 4 is a word for
                // the file system, 5 the type, which may contain a hyphen, 6 a size such as "931
                // GB", 7 the status and 8 an optional trailing word read as Info.
                Regex rx = new Regex(@"Volume\s+(\d+)\s+([A-Z]?)\s+(.*?)\s+(\w+)\s+([\w-]+)\s+([\d.]+ [A-Z]+)\s+(\w+)[ \t]*(\w+)?");
                MatchCollection matches = rx.Matches(result);
                var raidTypes = new[] { "Mirror", "Stripe", "Spanned", "RAID-5" };

                foreach (Match match in matches)
                {
                    String volumeStr = match.Groups[2].Value;
                    String type = match.Groups[5].Value;

                    // The type test is a case-insensitive substring check against the four layouts
                    // above; any other type is skipped.
                    if (Array.Exists(raidTypes, raidType => type.Contains(raidType, StringComparison.OrdinalIgnoreCase)))
                    {
                        // Example: if the matches are volume 0 of type Simple and volume 2 of type
                        // Mirror, volume 2 becomes "SW RAID Volume1". Numbering counts kept
                        // volumes only and restarts on each call.
                        VolumeInfo volume = new VolumeInfo
                        {
                            Name = $"SW RAID Volume{raidVolumeNum++}",
                            VolumeNumber = int.Parse(match.Groups[1].Value),
                            DriveLetter = volumeStr,
                            Label = match.Groups[3].Value,
                            FileSystem = match.Groups[4].Value,
                            Type = type,
                            Size = match.Groups[6].Value,
                            Status = match.Groups[7].Value,
                            Info = match.Groups[8].Value
                        };
                        volumeInstances.Add(volume);
                    }
                }
            }

            return volumeInstances;
        }

        /// <summary>
        /// Fields of one matched volume line. Name is the generated label; the other fields come
        /// straight from the regex groups.
        /// </summary>
        public struct VolumeInfo
        {
            public string DriveLetter { get; set; }
            public string FileSystem { get; set; }
            public string Info { get; set; }
            public string Label { get; set; }
            public string Name { get; set; }
            public string Size { get; set; }
            public string Status { get; set; }
            public string Type { get; set; }
            public int VolumeNumber { get; set; }
        }

        /// <summary>
        /// One volume parsed from the controller tool. Missing or unparsable numbers are 0, and
        /// missing or unparsable flags are false.
        /// </summary>
        public struct RSTVolumeInfo
        {
            public string CachePolicy { get; set; }
            public bool Initialized { get; set; }
            public string Name { get; set; }
            public int NumDisks { get; set; }
            public int RaidLevel { get; set; }
            public string Size { get; set; }
            public string State { get; set; }
            public bool System { get; set; }
            public string StripeSize { get; set; }
        }

        /// <summary>
        /// Parses the tool text line by line. Each line starting "--VOLUME INFORMATION--" flushes
        /// any open record and opens a new one, so every such section yields an entry even with no
        /// fields. Any other "--" line flushes and closes the section. Inside a section, lines are
        /// split at their first colon into key and value, stored case-insensitively, and a repeated
        /// key overwrites the earlier value.
        /// </summary>
        private static List<RSTVolumeInfo> GetIntelVolumes(Func<string> cliExecutor)
        {
            List<RSTVolumeInfo> volumes = new List<RSTVolumeInfo>();
            var outputStr = cliExecutor();

            bool inVolumeInfoSection = false;
            Dictionary<string, string> current = null;

            // Reads the known keys from the open record. Absent keys become "", and numeric keys
            // are parsed with the invariant culture, falling back to 0.
            void Flush()
            {
                if (current == null) { return; }

                volumes.Add(new RSTVolumeInfo()
                {
                    Name = current.GetValueOrDefault("Name", ""),
                    RaidLevel = int.TryParse(current.GetValueOrDefault("Raid Level", ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out int level) ? level : 0,
                    Size = current.GetValueOrDefault("Size", ""),
                    StripeSize = current.GetValueOrDefault("StripeSize", ""),
                    NumDisks = int.TryParse(current.GetValueOrDefault("Num Disks", ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out int numDisks) ? numDisks : 0,
                    State = current.GetValueOrDefault("State", ""),
                    System = bool.TryParse(current.GetValueOrDefault("System", ""), out bool systemBool) && systemBool,
                    Initialized = bool.TryParse(current.GetValueOrDefault("Initialized", ""), out bool initialized) && initialized,
                    CachePolicy = current.GetValueOrDefault("Cache Policy", "")
                });
                current = null;
            }

            var lines = outputStr.Split('\n');
            foreach (var lineRaw in lines)
            {
                var line = lineRaw.TrimEnd('\r');
                String trimmed = line.TrimStart();

                if (trimmed.StartsWith("--VOLUME INFORMATION--", StringComparison.OrdinalIgnoreCase))
                {
                    Flush();
                    current = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    inVolumeInfoSection = true;
                    continue;
                }

                if (trimmed.StartsWith("--", StringComparison.Ordinal))
                {
                    Flush();
                    inVolumeInfoSection = false;
                    continue;
                }

                if (!inVolumeInfoSection) { continue; }

                int idx = line.IndexOf(':');
                // Skips lines with no colon or with the colon first, since neither has a usable
                // key.
                if (idx < 1) { continue; }

                String key = line.Substring(0, idx).Trim();
                String value = line.Substring(idx + 1).Trim();

                if (current != null)
                {
                    current[key] = value;
                }
            }

            // Writes the last volume when the output ends without a closing "--" line.
            Flush();
            return volumes;
        }

        /// <summary>
        /// The two wrappers differ only in the tool they run and its arguments; both outputs share
        /// one parser.
        /// </summary>
        private static List<RSTVolumeInfo> GetIntelRaidVolumes()
        {
            return GetIntelVolumes(() => RstCliManager.ExecuteRstCli("--disableVersionCheck -I -v"));
        }

        private static List<RSTVolumeInfo> GetIntelVROCVolumes()
        {
            return GetIntelVolumes(() => IntelVROCCliManager.ExecuteIntelVROCCli("-I -v"));
        }
    }
}
