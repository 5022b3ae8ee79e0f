using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using ProactiveMonitoringLibrary.MonitorItem;
using ProactiveMonitoringLibrary.WMI.DataProvider;
using ProactiveMonitoringService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProactiveMonitoringTests;

// A machine folder of the test's own, copied from the sample machine stubs/machine:
// STUB_MACHINE names it and stubs/bin comes first on PATH.
public sealed class Machine : IDisposable
{
    /// <summary>
    /// Walks up from the test output folder until one holds stubs/bin, so tests find the stubs
    /// wherever the build puts them.
    /// </summary>
    public static readonly string Root = FindRoot();

    /// <summary>
    /// Each machine gets a fresh temporary folder, so no file a test writes is seen by another
    /// test.
    /// </summary>
    public string Folder { get; } = Directory.CreateTempSubdirectory("pm-machine-").FullName;

    public string AlarmProgram => Path.Combine(Folder, "alarm.sh");

    public Machine()
    {
        CopyFolder(Path.Combine(Root, "stubs", "machine"), Folder);
        // Managed readers see this value; the next line sets it for native code.
        Environment.SetEnvironmentVariable("STUB_MACHINE", Folder);
        setenv("STUB_MACHINE", Folder, 1);
        string bin = Path.Combine(Root, "stubs", "bin");
        string path = Environment.GetEnvironmentVariable("PATH") ?? "";
        // PATH lives for the whole test process, so the stub folder is put in front only once, not
        // once per machine.
        if (!path.StartsWith(bin + ":"))
        {
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        }
        // Each run of the alarm program appends one line, which AlarmCount counts.
        File.WriteAllText(AlarmProgram, $"#!/bin/sh\necho alarm >> '{Folder}/alarm-marks.txt'\n");
        // Mode 0755: owner may read, write and run; group and others may read and run.
        File.SetUnixFileMode(AlarmProgram, (UnixFileMode)0b111_101_101);

        // A new machine is a new service process: forget what the library keeps in static fields across cycles.
        SetStatic(typeof(DiskMonitor), "_slotFlag", new bool[20]);
        SetStatic(typeof(CPUProvider), "_cpuTempData", 0);
        SetStatic(typeof(CPUProvider), "_processorTempData", new List<int>());
    }

    /// <summary>
    /// Removes the whole folder. STUB_MACHINE keeps pointing at it until the next machine sets it
    /// again.
    /// </summary>
    public void Dispose() => Directory.Delete(Folder, true);

    /* Worker's WMI preparation: old monitor classes deleted, namespace and classes created */
    public static Task PrepareWmi() =>
        (Task)typeof(Worker).GetMethod("EnsureWmiReadyAsync", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [CancellationToken.None])!;

    /* One cycle of a monitor task: its token is cancelled once the first cycle has run */
    public static async Task RunCycle(Func<CancellationToken, Task> monitorAsync)
    {
        using CancellationTokenSource source = new();
        Task task = monitorAsync(source.Token);
        // Cancellation comes only after monitorAsync has handed back its task.
        source.Cancel();
        try
        {
            // Only cancellation is swallowed; any other failure in the cycle fails the test.
            await task;
        }
        catch (OperationCanceledException)
        {
        }
    }

    public List<JsonObject> Instances(string className, string namespacePath = "root/SelmeriaIPC")
    {
        string file = Path.Combine(Folder, "wmi", namespacePath, className + ".json");
        // A class file that does not exist yet reads as no instances.
        return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))!["Instances"]!.AsArray().Select(i => i!.AsObject()).ToList() : [];
    }

    /// <summary>
    /// Throws unless exactly one instance has that name.
    /// </summary>
    public JsonObject Instance(string className, string name) => Instances(className).Single(i => (string)i["Name"] == name);

    /* Edits the instances of a class file that match, as a person would */
    public void Edit(string className, Func<JsonObject, bool> match, JsonObject changes, string namespacePath = "root/SelmeriaIPC")
    {
        string file = Path.Combine(Folder, "wmi", namespacePath, className + ".json");
        JsonObject content = JsonNode.Parse(File.ReadAllText(file))!.AsObject();
        foreach (JsonObject instance in content["Instances"]!.AsArray().Select(i => i!.AsObject()).Where(match))
        {
            foreach (var change in changes)
            {
                // A JSON node can belong to only one parent, so each matching instance gets its
                // own copy.
                instance[change.Key] = change.Value?.DeepClone();
            }
        }
        File.WriteAllText(file, content.ToJsonString());
    }

    public void Write(string file, string text) => File.WriteAllText(Path.Combine(Folder, file), text);

    /// <summary>
    /// Wraps the instances as {"Instances": [...]}, the shape Instances and Edit read.
    /// </summary>
    public void WriteHost(string className, string namespacePath, params object[] instances) =>
        Write(Path.Combine("wmi", namespacePath, className + ".json"), JsonSerializer.Serialize(new { Instances = instances }));

    public string[] EventLog()
    {
        string file = Path.Combine(Folder, "eventlog", "Proactive Monitoring.log");
        // No log file yet means no events, so Assert.Empty passes before anything is logged.
        return File.Exists(file) ? File.ReadAllLines(file) : [];
    }

    public int AlarmCount()
    {
        string file = Path.Combine(Folder, "alarm-marks.txt");
        return File.Exists(file) ? File.ReadAllLines(file).Length : 0;
    }

    public JsonObject UpperAlarm(int threshold) => new()
    {
        ["EnableUpperAlarm"] = true,
        ["UpperThreshold"] = threshold,
        ["EnableEventLog"] = true,
        ["UpperAlarmProgramPath"] = AlarmProgram
    };

    public JsonObject BasicAlarm() => new()
    {
        ["EnableAlarm"] = true,
        ["EnableEventLog"] = true,
        ["AlarmProgramPath"] = AlarmProgram
    };

    /* Turns an item's alarm on in its configuration instance, runs the next cycle, and checks the Event Log line and the one alarm program run */
    public async Task AssertAlarm(Func<CancellationToken, Task> monitorAsync, string configurationClass, string name, JsonObject alarm, int eventID)
    {
        Assert.Empty(EventLog());
        Edit(configurationClass, i => (string)i["Name"] == name, alarm);
        await RunCycle(monitorAsync);
        Assert.Equal(1, await WaitForAlarms(1));
        // Log lines are tab-separated: field 1 is the level and field 2 is the event ID.
        Assert.Contains(EventLog(), line => line.Split('\t')[1] == "Warning" && line.Split('\t')[2] == eventID.ToString());
    }

    /* The alarm program runs on its own: waits until it has run that often */
    public async Task<int> WaitForAlarms(int count)
    {
        // Waits at most 50 × 100 ms = 5 s. It returns the count even if too few runs arrived, so
        // the caller's assertion reports the shortfall.
        for (int i = 0; i < 50 && AlarmCount() < count; i++)
        {
            await Task.Delay(100);
        }
        return AlarmCount();
    }

    /* The native SuperIO stand-in reads the process environment, which Environment.SetEnvironmentVariable leaves alone */
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    private static void SetStatic(Type type, string field, object value) =>
        type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, value);

    private static void CopyFolder(string from, string to)
    {
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string relative = Path.GetRelativePath(from, file);
            // The event log and the monitor's own WMI namespace are left out, so each machine
            // starts with no events, and PrepareWmi creates the namespace.
            if (relative.StartsWith("eventlog") || relative.Contains("SelmeriaIPC"))
            {
                continue;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(to, relative))!);
            File.Copy(file, Path.Combine(to, relative));
        }
    }

    private static string FindRoot()
    {
        string folder = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(folder, "stubs", "bin")))
        {
            // AppContext.BaseDirectory ends with a separator, so the first step only trims it and
            // checks the same folder again.
            folder = Path.GetDirectoryName(folder)!;
        }
        return folder;
    }
}
