using Microsoft.Extensions.Logging.Abstractions;
using ORMi;
using ProactiveMonitoringLibrary.WMI.EventWatcher;
using ProactiveMonitoringLibrary.WMI.Property;
using ProactiveMonitoringService;
using ProactiveMonitoringService.Tasks;
using Xunit;

namespace ProactiveMonitoringTests;

// One test a job of shared/JOBS.md, on a copy of the sample machine.
public class JobTests
{
    [Fact]
    public async Task ServiceStartRecreatesMonitorClassesKeepsConfigurationAndRunsTheTasks()
    {
        using Machine m = new();
        await Machine.PrepareWmi();
        // The Old instance and the threshold of 77 are written after preparation, so the asserts
        // can tell that the service start rebuilds monitor classes but keeps configuration
        // classes.
        m.Write("wmi/root/SelmeriaIPC/PM_CPU.json", """{"Instances": [{"Name": "Old"}]}""");
        m.Write("wmi/root/SelmeriaIPC/PM_CPUConfiguration.json", """{"Instances": [{"Name": "Total", "UpperThreshold": 77}]}""");

        Worker worker = new(NullLogger<Worker>.Instance);
        await worker.StartAsync(CancellationToken.None);
        string[] monitorClasses = ["PM_CPU", "PM_Processor", "PM_Memory", "PM_Disk", "PM_Network", "PM_Partition", "PM_PowerIndicator", "PM_RAID", "PM_RAIDDisk", "PM_SerialPort", "PM_Temperature", "PM_Voltage", "PM_ChassisIntrusion"];
        // Polls every 100 ms, at most 300 times (about 30 s), until each monitor class has an
        // instance. On timeout it falls through to the asserts, which then fail instead of the
        // test hanging.
        for (int i = 0; i < 300 && monitorClasses.Any(c => m.Instances(c).Count == 0); i++)
        {
            await Task.Delay(100);
        }
        await worker.StopAsync(CancellationToken.None);

        Assert.All(monitorClasses, c => Assert.NotEmpty(m.Instances(c)));
        // Only the Total row read by the service is left; the Old instance written above is gone.
        Assert.Equal(["Total"], m.Instances("PM_CPU").Select(i => (string)i["Name"]!));
        Assert.Equal(77, (int)m.Instance("PM_CPUConfiguration", "Total")["UpperThreshold"]!);
        // 24 PM_ class files are expected: the 13 monitor classes listed above plus 11 others.
        Assert.Equal(24, Directory.GetFiles(Path.Combine(m.Folder, "wmi/root/SelmeriaIPC"), "PM_*.json").Length);
    }

    [Fact]
    public async Task CpuTask()
    {
        using Machine m = new();
        await Machine.PrepareWmi();
        CPUMonitorTask task = new();
        await Machine.RunCycle(task.MonitorAsync);

        // The sample data gives 21 for Total and 12 and 30 for processors 1 and 2. The alarm
        // threshold of 20 below uses 21 > 20 to expect the upper alarm with ID 102.
        Assert.Equal(21, (int)m.Instance("PM_CPU", "Total")["Utilization"]!);
        Assert.Equal(Environment.ProcessorCount, (int)m.Instance("PM_CPU", "Total")["ProcessorCount"]!);
        Assert.Equal(12, (int)m.Instance("PM_Processor", "1")["Utilization"]!);
        Assert.Equal(30, (int)m.Instance("PM_Processor", "2")["Utilization"]!);
        await m.AssertAlarm(task.MonitorAsync, "PM_CPUConfiguration", "Total", m.UpperAlarm(20), 102);
    }

    [Fact]
    public async Task MemoryTask()
    {
        using Machine m = new();
        await Machine.PrepareWmi();
        MemoryMonitorTask task = new();
        await Machine.RunCycle(task.MonitorAsync);

        var memory = m.Instance("PM_Memory", "Physical Memory");
        Assert.Equal(16270, (long)memory["TotalSize"]!);
        Assert.Equal(5011, (long)memory["AvailableSize"]!);
        // 69 matches the used share of memory: (16270 − 5011) / 16270 = 11259 / 16270 ≈ 0.692. The
        // threshold of 60 lies below it, so the upper alarm with ID 302 must fire.
        Assert.Equal(69, (int)memory["Utilization"]!);
        await m.AssertAlarm(task.MonitorAsync, "PM_MemoryConfiguration", "Physical Memory", m.UpperAlarm(60), 302);
    }

    [Fact]
    public async Task DiskTaskMergesVmdPortsAndRaisesHealthAlarm()
    {
        using Machine m = new();
        await Machine.PrepareWmi();
        DiskMonitorTask task = new();
        await Machine.RunCycle(task.MonitorAsync);

        // Sorted because publish order is not asserted; Port 3 is present even though it holds no
        // disk.
        Assert.Equal(["Port 0", "Port 1", "Port 2", "Port 3"], m.Instances("PM_Disk").Select(d => (string)d["Name"]!).Order());
        var raidMember = m.Instance("PM_Disk", "Port 1");
        // Port 1 is the RAID member with Warning health and an erase count of 49. Port 2 is a
        // plain disk and is expected to report -1 there.
        Assert.Equal(("Warning", "Active", "PHYF8123002B480BGN", 49), ((string)raidMember["HealthStatus"]!, (string)raidMember["SlotStatus"]!, (string)raidMember["SerialNumber"]!, (int)raidMember["EraseCount"]!));
        var plain = m.Instance("PM_Disk", "Port 2");
        Assert.Equal(("Good", "Samsung SSD 870 EVO 1TB", -1), ((string)plain["HealthStatus"]!, (string)plain["Model"]!, (int)plain["EraseCount"]!));
        Assert.Equal("No Disk", (string)m.Instance("PM_Disk", "Port 3")["SlotStatus"]!);
        await m.AssertAlarm(task.MonitorAsync, "PM_DiskConfiguration", "Port 1", m.BasicAlarm(), 201);

        // A disk that appears after the watcher started is checked, and so are the disks after it
        DiskWatcher watcher = new();
        // The Port 9 configuration is added only after the watcher is built, so the watcher must
        // read configurations at event time.
        new WMIHelper("root/SelmeriaIPC").AddInstance(new DiskConfigurationProperty { Name = "Port 9", EnableAlarm = true, AlarmProgramPath = m.AlarmProgram });
        watcher.OnWMIEventArrived([new() { Name = "Port 9", HealthStatus = "Warning" }, new() { Name = "Port 1", HealthStatus = "Warning" }]);
        // Three runs in all: AssertAlarm's one, then Port 9 and Port 1. Port 1 comes after the new
        // Port 9 in the same event, so its alarm shows that later entries are still handled.
        Assert.Equal(3, await m.WaitForAlarms(3));
    }

    [Fact]
    public async Task NetworkTask()
    {
        using Machine m = new();
        await Machine.PrepareWmi();
        NetworkMonitorTask task = new();
        string drivers = Path.Combine(m.Folder, "wmi/root/CIMV2/Win32_PnPSignedDriver.json");
        File.WriteAllText(drivers, File.ReadAllText(drivers).Replace("[", """[ { "DeviceClass": "NET", "DeviceID": "ROOT\\NET\\0000", "Location": "Virtual" },"""));
        await Machine.RunCycle(task.MonitorAsync);

        var connected = m.Instance("PM_Network", "Ethernet");
        // Ethernet should be connected at link speed 1000 with utilization 5. Ethernet 2 is not
        // connected, which is what the basic alarm with ID 401 reacts to.
        Assert.Equal(("Connected", 1000, 5), ((string)connected["ConnectionStatus"]!, (int)connected["LinkSpeed"]!, (int)connected["Utilization"]!));
        Assert.Equal("Not Connected", (string)m.Instance("PM_Network", "Ethernet 2")["ConnectionStatus"]!);
        await m.AssertAlarm(task.MonitorAsync, "PM_NetworkConfiguration", "Ethernet 2", m.BasicAlarm(), 401);
    }

    [Fact]
    public async Task PartitionTaskPublishesThisMachinesDrives()
    {
        using Machine m = new();
        await Machine.PrepareWmi();
        PartitionMonitorTask task = new();
        await Machine.RunCycle(task.MonitorAsync);

        // Expected names come from this host's own ready fixed and removable drives, so the check
        // follows whatever drives the test machine has.
        var drives = DriveInfo.GetDrives().Where(d => (d.DriveType == DriveType.Fixed || d.DriveType == DriveType.Removable) && d.IsReady).ToList();
        Assert.Equal(drives.Select(d => d.Name).Order(), m.Instances("PM_Partition").Select(p => (string)p["Name"]!).Order());
        var first = m.Instance("PM_Partition", drives[0].Name);
        // Sizes are compared in whole units of 1048576 bytes by integer division: a
        // 1,073,741,824-byte drive gives 1024.
        Assert.Equal(drives[0].TotalSize / 1048576, (long)first["TotalSize"]!);
        // With threshold 0, an alarm is expected for the first drive whatever its fill level.
        await m.AssertAlarm(task.MonitorAsync, "PM_PartitionConfiguration", drives[0].Name, m.UpperAlarm(0), 502);

        // Partitions that appear after the watcher started, with or without a configuration, and those after them are checked
        PartitionWatcher watcher = new();
        new WMIHelper("root/SelmeriaIPC").AddInstance(new PartitionConfigurationProperty { Name = "/new", EnableUpperAlarm = true, UpperAlarmProgramPath = m.AlarmProgram });
        watcher.OnWMIEventArrived([new() { Name = "/other", Utilization = 99 }, new() { Name = "/new", Utilization = 99 }, new() { Name = drives[0].Name, Utilization = 99 }]);
        // The total of 3 is AssertAlarm's run plus two of the three entries. Only /new and the
        // first drive have an alarm-enabled configuration; /other has none.
        Assert.Equal(3, await m.WaitForAlarms(3));
    }

    [Fact]
    public async Task PowerIndicatorTaskReadsSuperIO()
    {
        using Machine m = new();
        await Machine.PrepareWmi();
        PowerIndicatorMonitorTask task = new();
        await Machine.RunCycle(task.MonitorAsync);

        var indicator = m.Instance("PM_PowerIndicator", "Power Indicator");
        // Module 2 reads Failed, the state the basic alarm with ID 601 is expected to report.
        Assert.Equal(("Active", "Failed"), ((string)indicator["PowerModule1"]!, (string)indicator["PowerModule2"]!));
        await m.AssertAlarm(task.MonitorAsync, "PM_PowerIndicatorConfiguration", "Power Indicator", m.BasicAlarm(), 601);
    }

    [Fact]
    public async Task RaidTaskReadsDiskpartAndRstVolumes()
    {
        using Machine m = new();
        await Machine.PrepareWmi();
        RAIDMonitorTask task = new();
        await Machine.RunCycle(task.MonitorAsync);

        // Expects two software RAID volumes (mirror and RAID-5) followed by one Intel RST RAID 1
        // volume in Degraded state.
        Assert.Equal(
            ["SW RAID Volume1 Microsoft SW RAID Mirror Healthy", "SW RAID Volume2 Microsoft SW RAID RAID-5 Healthy", "Volume_0000 Intel RST RAID RAID 1 Degraded"],
            m.Instances("PM_RAID").Select(r => $"{r["Name"]} {r["Type"]} {r["Mode"]} {r["RedundancyStatus"]}"));
        await m.AssertAlarm(task.MonitorAsync, "PM_RAIDConfiguration", "Volume_0000", m.BasicAlarm(), 701);

        // Volumes that appear after the watcher started, with or without a configuration, and those after them are checked
        RAIDWatcher watcher = new();
        new WMIHelper("root/SelmeriaIPC").AddInstance(new RAIDConfigurationProperty { Name = "Volume_0001", EnableAlarm = true, AlarmProgramPath = m.AlarmProgram });
        watcher.OnWMIEventArrived([new() { Name = "Volume_0002", RedundancyStatus = "Degraded" }, new() { Name = "Volume_0001", RedundancyStatus = "Degraded" }, new() { Name = "Volume_0000", RedundancyStatus = "Degraded" }]);
        // AssertAlarm's run plus one each for Volume_0001, whose configuration appears after the
        // watcher started, and Volume_0000. Volume_0002 has no configuration.
        Assert.Equal(3, await m.WaitForAlarms(3));
    }

    [Fact]
    public async Task RaidDiskTask()
    {
        using Machine m = new();
        await Machine.PrepareWmi();
        RAIDDiskMonitorTask task = new();
        await Machine.RunCycle(task.MonitorAsync);

        // Each name is the volume name, a dash and the member's port; only the disk on port 1 has
        // failed, and it triggers the alarm with ID 801.
        Assert.Equal(
            ["Volume_0000-0 0 PHYF8123001A480BGN Normal", "Volume_0000-1 1 PHYF8123002B480BGN Failed"],
            m.Instances("PM_RAIDDisk").Select(d => $"{d["Name"]} {d["Port"]} {d["SerialNumber"]} {d["Status"]}"));
        await m.AssertAlarm(task.MonitorAsync, "PM_RAIDDiskConfiguration", "Volume_0000-1", m.BasicAlarm(), 801);

        // Disks that appear after the watcher started, with or without a configuration, and those after them are checked
        RAIDDiskWatcher watcher = new();
        new WMIHelper("root/SelmeriaIPC").AddInstance(new RAIDDiskConfigurationProperty { Name = "Volume_0001-0", EnableAlarm = true, AlarmProgramPath = m.AlarmProgram });
        watcher.OnWMIEventArrived([new() { Name = "Volume_0002-0", Status = "Failed" }, new() { Name = "Volume_0001-0", Status = "Failed" }, new() { Name = "Volume_0000-1", Status = "Failed" }]);
        // As with RAID volumes: one earlier run, then Volume_0001-0 and Volume_0000-1, while
        // Volume_0002-0 has no configuration.
        Assert.Equal(3, await m.WaitForAlarms(3));
    }

    [Fact]
    public async Task SerialPortTask()
    {
        using Machine m = new();
        await Machine.PrepareWmi();
        // Serial ports are only published; this job has no alarm check.
        await Machine.RunCycle(new SerialPortMonitorTask().MonitorAsync);

        Assert.Equal(
            ["COM1 115200 8 false 1", "COM2 9600 8 true 1"],
            m.Instances("PM_SerialPort").Select(p => $"{p["Name"]} {p["BaudRate"]} {p["BitsPerByte"]} {p["IsBusy"]} {p["StopBits"]}"));
    }

    [Fact]
    public async Task TemperatureTaskReadsSuperIOAndBmc()
    {
        using Machine m = new();
        await Machine.PrepareWmi();
        TemperatureMonitorTask task = new();
        await Machine.RunCycle(task.MonitorAsync);

        // PCIE Slot at 52 is the only listed reading above the threshold of 50 used for the alarm
        // with ID 902.
        Assert.Equal(["CPU 47", "Memory 38", "Mainboard 36", "PCIE Slot 52"], m.Instances("PM_Temperature").Select(t => $"{t["Name"]} {t["Temperature"]}"));
        await m.AssertAlarm(task.MonitorAsync, "PM_TemperatureConfiguration", "PCIE Slot", m.UpperAlarm(50), 902);
    }

    [Fact]
    public async Task VoltageTaskReadsSuperIOAndBmc()
    {
        using Machine m = new();
        await Machine.PrepareWmi();
        VoltageMonitorTask task = new();
        await Machine.RunCycle(task.MonitorAsync);

        // Each entry gives name, reading and reference value. Mainboard reads 12.1 against a
        // threshold of 12, so the upper alarm with ID 1002 fires.
        Assert.Equal(["CPU 1.8 1.8", "Memory 1.21 1.2", "Mainboard 12.1 12"], m.Instances("PM_Voltage").Select(v => $"{v["Name"]} {v["Voltage"]} {v["ReferenceValue"]}"));
        await m.AssertAlarm(task.MonitorAsync, "PM_VoltageConfiguration", "Mainboard", m.UpperAlarm(12), 1002);

        // A SuperIO read that fails is no reading of 0 V
        m.Write("hwmonitor.txt", "");
        await Machine.RunCycle(task.MonitorAsync);
        // After hwmonitor.txt is emptied, the next cycle must publish -1 for the CPU voltage.
        Assert.Equal(-1, (double)m.Instance("PM_Voltage", "CPU")["Voltage"]!);
    }

    [Fact]
    public async Task ChassisIntrusionTask()
    {
        using Machine m = new();
        await Machine.PrepareWmi();
        ChassisIntrusionMonitorTask task = new();
        await Machine.RunCycle(task.MonitorAsync);

        // The Host status text is checked exactly as published, then the basic alarm with ID 1101
        // is expected.
        Assert.Equal("Chassis Intrusion Detected.", (string)m.Instance("PM_ChassisIntrusion", "Host")["Status"]!);
        await m.AssertAlarm(task.MonitorAsync, "PM_ChassisIntrusionConfiguration", "Host", m.BasicAlarm(), 1101);
    }
}
