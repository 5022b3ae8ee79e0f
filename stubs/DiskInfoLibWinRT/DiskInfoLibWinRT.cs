// Stand-in for DiskInfoLibWinRT (the SMART library) on machines without it.
// UpdateAll() reads $STUB_MACHINE/smart.json: a JSON array of the disks attached now.
using System.Text.Json;

namespace DiskInfoLibWinRT
{
    public class Class
    {
        private static readonly JsonSerializerOptions Options = new()
        {
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };

        public IList<AtaSmartInfo> Info { get; private set; } = new List<AtaSmartInfo>();

        public void UpdateAll()
        {
            string machine = Environment.GetEnvironmentVariable("STUB_MACHINE")
                ?? throw new InvalidOperationException("STUB_MACHINE is not set: it must name the stand-in machine folder.");
            string path = Path.Combine(machine, "smart.json");
            Info = File.Exists(path)
                ? JsonSerializer.Deserialize<List<AtaSmartInfo>>(File.ReadAllText(path), Options) ?? new List<AtaSmartInfo>()
                : new List<AtaSmartInfo>();
        }
    }

    public class AtaSmartInfo
    {
        public string Model { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        public int ScsiBus { get; set; }
        public int ScsiTargetId { get; set; }
        public int PortIdentifier { get; set; }
        public string CommandTypeString { get; set; } = "";
        public List<SmartAttribute> Attributes { get; set; } = new();
    }

    public class SmartAttribute
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string RawValue { get; set; } = "";
    }
}
