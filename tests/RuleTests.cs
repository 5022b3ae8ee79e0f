/*
 * Checks the monitoring rules through a Machine fixture that each test creates in a using block.
 * Tests write WMI host instances and tool output files into it, then call watchers, monitors and
 * monitor tasks. They then read back the event log, the alarm program runs and the PM_
 * configuration instances. Every test that reads or edits PM_ classes calls Machine.PrepareWmi
 * first.
 */
using Newtonsoft.Json.Linq;
using ProactiveMonitoringLibrary.MonitorItem;
using ProactiveMonitoringLibrary.MonitorItem.Abstract;
using ProactiveMonitoringLibrary.WMI.DataProvider;
using ProactiveMonitoringLibrary.WMI.EventWatcher;
using ProactiveMonitoringLibrary.WMI.Property;
using ProactiveMonitoringService.Tasks;
using System.Text.Json.Nodes;
using Xunit;

namespace ProactiveMonitoringTests;

// The rules that the jobs rest on.
public class RuleTests
{
    /// <summary>
    /// With an upper threshold of 80 and a grace period of 2, two readings in a row at or above 80
    /// are needed. 80 alone logs nothing, and 85 logs the first 102 entry and starts the alarm
    /// program.
    /// </summary>
    [Fact]
    public async Task ThresholdAlarmWaitsForTheGracePeriodAndRunsTheProgramOnceUntilRecovery()
    {
        using Machine m = new();
        await Machine.PrepareWmi();
        _ = new CPUProvider();
        CPUWatcher watcher = new();
        m.Edit("PM_CPUConfiguration", _ => true, new JsonObject
        {
            ["EnableUpperAlarm"] = true, ["UpperThreshold"] = 80, ["EnableGracePeriod"] = true, ["GracePeriod"] = 2,
            ["EnableLowerAlarm"] = true, ["LowerThreshold"] = 10, ["EnableEventLog"] = true,
            ["UpperAlarmProgramPath"] = m.AlarmProgram, ["LowerAlarmProgramPath"] = m.AlarmProgram
        });
        // Counts the log lines that carry 102 as a tab-delimited field; each match is mapped to 1
        // so that the array length is the count.
        int[] UpperEvents() => m.EventLog().Where(l => l.Contains("\t102\t")).Select(_ => 1).ToArray();

        watcher.OnWMIEventArrived(new CPUProperty { Name = "Total", Utilization = 80 });
        Assert.Empty(UpperEvents());
        watcher.OnWMIEventArrived(new CPUProperty { Name = "Total", Utilization = 85 });
        Assert.Single(UpperEvents());
        Assert.Equal(1, await m.WaitForAlarms(1));
        // A third high reading logs again, but the alarm program is not rerun, and the count
        // checked below still shows one run.
        watcher.OnWMIEventArrived(new CPUProperty { Name = "Total", Utilization = 90 });
        Assert.Equal(2, UpperEvents().Length);

        // 50 drops below the threshold and resets the grace count, so the next 81 alone logs
        // nothing and the program has still run only once.
        watcher.OnWMIEventArrived(new CPUProperty { Name = "Total", Utilization = 50 });
        watcher.OnWMIEventArrived(new CPUProperty { Name = "Total", Utilization = 81 });
        Assert.Equal(2, UpperEvents().Length);
        Assert.Equal(1, m.AlarmCount());
        // A second 81 in a row completes the grace period again. Since the alarm recovered in
        // between, the program runs a second time.
        watcher.OnWMIEventArrived(new CPUProperty { Name = "Total", Utilization = 81 });
        Assert.Equal(3, UpperEvents().Length);
        Assert.Equal(2, await m.WaitForAlarms(2));

        // The edit object holds only EnableGracePeriod, and after it the lower alarm fires on a
        // single reading.
        m.Edit("PM_CPUConfiguration", _ => true, new JsonObject { ["EnableGracePeriod"] = false });
        // The lower threshold is inclusive: 11 logs no 101 entry, while 10 logs one and runs the
        // program a third time.
        watcher.OnWMIEventArrived(new CPUProperty { Name = "Total", Utilization = 11 });
        Assert.DoesNotContain(m.EventLog(), l => l.Contains("\t101\t"));
        watcher.OnWMIEventArrived(new CPUProperty { Name = "Total", Utilization = 10 });
        Assert.Contains(m.EventLog(), l => l.Contains("\t101\t"));
        Assert.Equal(3, await m.WaitForAlarms(3));
    }

    [Fact]
    public async Task TemperatureAndVoltageWatchersSkipImpossibleReadings()
    {
        using Machine m = new();
        await Machine.PrepareWmi();
        // One cycle of each task comes before the edits; the last test shows a first cycle
        // creating the configuration instances.
        await Machine.RunCycle(new TemperatureMonitorTask().MonitorAsync);
        await Machine.RunCycle(new VoltageMonitorTask().MonitorAsync);
        m.Edit("PM_TemperatureConfiguration", _ => true, m.UpperAlarm(50));
        m.Edit("PM_VoltageConfiguration", _ => true, new JsonObject { ["EnableLowerAlarm"] = true, ["LowerThreshold"] = 5, ["EnableEventLog"] = true });
        TemperatureWatcher temperatureWatcher = new();
        VoltageWatcher voltageWatcher = new();

        // These readings leave the log empty: CPU at 100, memory temperature at 0 and voltage at
        // 0.9. This holds even though 100 is above the limit of 50 and 0.9 is below 5, so the
        // watchers drop such readings.
        temperatureWatcher.OnWMIEventArrived([new() { Name = "CPU", Support = true, Temperature = 100 }, new() { Name = "Memory", Support = true, Temperature = 0 }]);
        voltageWatcher.OnWMIEventArrived([new() { Name = "Memory", Support = true, Voltage = 0.9 }]);
        Assert.Empty(m.EventLog());

        temperatureWatcher.OnWMIEventArrived([new() { Name = "CPU", Support = true, Temperature = 99 }]);
        voltageWatcher.OnWMIEventArrived([new() { Name = "Memory", Support = true, Voltage = 1.0 }]);
        // Reads the third tab-separated field of each line. The 99 temperature and the 1.0 voltage
        // each log exactly one entry, in call order.
        Assert.Equal(["902", "1001"], m.EventLog().Select(l => l.Split('\t')[2]));
    }

    [Fact]
    public void DiskHealthSumsReallocatedAndPendingSectorsAndSlotsRememberUnpluggedDisks()
    {
        using Machine m = new();
        // The AHCI controller caption is written first. The SMART output lists ScsiTargetId 0 and
        // 1, and the result still has four ports, with slots 2 and 3 reported as No Disk.
        m.WriteHost("Win32_SCSIController", "root/CIMV2", new { Caption = "Standard SATA AHCI Controller" });
        // Attribute ids mix case (c5 and C5, AD). Disk A's AD raw value 10 becomes erase count 16,
        // so the raw value is read as hex; disk B has no AD and reports -1.
        const string healthy = """{"Model": "A", "SerialNumber": "SN-A", "ScsiBus": 0, "ScsiTargetId": 0, "CommandTypeString": "sat", "Attributes": [{"Id": "05", "RawValue": "40"}, {"Id": "c5", "RawValue": "24"}, {"Id": "09", "RawValue": "FFFF"}, {"Id": "AD", "Name": "Avg Erase Count", "RawValue": "10"}]}""";
        // Both disks carry the same 05 and C5 raw values. Only B adds a nonzero C6 raw value, and
        // only B is Warning.
        const string worn = """{"Model": "B", "SerialNumber": "SN-B", "ScsiBus": 0, "ScsiTargetId": 1, "CommandTypeString": "sat", "Attributes": [{"Id": "05", "RawValue": "40"}, {"Id": "C5", "RawValue": "24"}, {"Id": "C6", "RawValue": "01"}]}""";
        m.Write("smart.json", $"[{healthy}, {worn}]");
        DiskMonitor monitor = new();

        List<DiskProperty> disks = monitor.GetDiskHealthStatus();
        Assert.Equal(
            ["Port 0 Good 16 Active", "Port 1 Warning -1 Active", "Port 2 No Disk 0 No Disk", "Port 3 No Disk 0 No Disk"],
            disks.Select(d => $"{d.Name} {d.HealthStatus} {d.EraseCount} {d.SlotStatus}"));

        // The same monitor instance is queried again after disk B leaves the output. Port 1 turns
        // Unplugged rather than No Disk, and its serial number reads empty.
        m.Write("smart.json", $"[{healthy}]");
        disks = monitor.GetDiskHealthStatus();
        Assert.Equal(["Active", "Unplugged", "No Disk", "No Disk"], disks.Select(d => d.SlotStatus));
        Assert.Equal("", disks[1].SerialNumber);
    }

    [Fact]
    public void NetworkMatchesPerformanceCountersToAdaptersAndComputesUtilization()
    {
        using Machine m = new();
        const string id = @"PCI\VEN_8086&DEV_1533\5";
        m.WriteHost("Win32_NetworkAdapter", "root/CIMV2",
            new { Name = "Intel(R) I210 Gigabit Network Connection #2", NetConnectionID = "Ethernet 3", NetEnabled = true, PhysicalAdapter = true, PNPDeviceID = id, Manufacturer = "Intel" },
            new { Name = "Hyper-V Virtual Ethernet Adapter", NetConnectionID = "vEthernet", NetEnabled = true, PhysicalAdapter = true, PNPDeviceID = @"ROOT\VMS_MP\0000", Manufacturer = "Microsoft" });
        m.WriteHost("Win32_PnPSignedDriver", "root/CIMV2",
            new { DeviceClass = "NET", DeviceID = id, FriendlyName = "Intel(R) I210 Gigabit Network Connection #2", Location = "PCI bus 5" },
            new { DeviceClass = "NET", DeviceID = @"ROOT\VMS_MP\0000", FriendlyName = "Hyper-V Virtual Ethernet Adapter", Location = "0" });
        // Counter names replace ( ) with [ ] and # with _, yet the Intel counter is still paired
        // with its adapter.
        m.WriteHost("Win32_PerfFormattedData_Tcpip_NetworkInterface", "root/CIMV2",
            new { Name = "Intel[R] I210 Gigabit Network Connection _2", BytesTotalPersec = 6250000, CurrentBandwidth = 100000000 },
            new { Name = "Hyper-V Virtual Ethernet Adapter", BytesTotalPersec = 100, CurrentBandwidth = 10000000000 });

        // Only one adapter is returned, so the Hyper-V adapter is left out. The name comes from
        // NetConnectionID, and link speed 100000000 shows as 100. Utilization is 6250000 bytes per
        // second times 8, which is 50000000 bits, over 100000000, giving 50.
        NetworkProperty adapter = Assert.Single(new NetworkMonitor().GetNetworkStatus());
        Assert.Equal(("Ethernet 3", 100, 50), (adapter.Name, adapter.LinkSpeed, adapter.Utilization));
    }

    [Fact]
    public void VrocParsersReadVolumesAndDisksAndReportADiskThatDisappearsAsMissing()
    {
        using Machine m = new();
        m.WriteHost("Win32_SCSIController", "root/CIMV2", new { Caption = "Intel(R) VROC SATA Controller" });
        // Builds one disk block of the CLI text, with each field on its own line and a blank line
        // ending the block.
        string Disk(string id, string serial, int port) => $"ID: {id}\nState: Normal\nSize: 1.8 TB\nFirmware: F1\nSerial Number: {serial}\nModel: M\nPort number: {port}\n\n";
        string volumes = "--VOLUME INFORMATION--\n\nName: Data\nRaid Level: 5\nState: Normal\n\n--VOLUME INFORMATION--\n\nName: Boot\nRaid Level: 1\nState: Rebuilding\n\n";
        m.Write("IntelVROCCli.txt", volumes + "--DISKS IN VOLUME: Data --\n\n" + Disk("0-0", "S0", 0) + Disk("0-1", "S1", 1) + Disk("0-2", "S2", 2) + "--DISKS IN VOLUME: Boot --\n\n" + Disk("0-3", "S3", 3));

        // Two SW RAID entries come ahead of the two volumes parsed from the text, which is why the
        // first VROC volume sits at index 2.
        Assert.Equal(
            ["SW RAID Volume1 Mirror Healthy", "SW RAID Volume2 RAID-5 Healthy", "Data RAID 5 Normal", "Boot RAID 1 Rebuilding"],
            new RAIDMonitor().GetRAIDStatus().Select(r => $"{r.Name} {r.Mode} {r.RedundancyStatus}"));
        Assert.Equal("Intel VROC RAID", new RAIDMonitor().GetRAIDStatus()[2].Type);

        RAIDDiskMonitor monitor = new();
        // Disk names join the volume name with the disk's position inside that volume, so the disk
        // on port 3 is Boot-0.
        Assert.Equal(["Data-0 0 S0", "Data-1 1 S1", "Data-2 2 S2", "Boot-0 3 S3"], monitor.GetRAIDDiskStatus().Select(d => $"{d.Name} {d.Port} {d.SerialNumber}"));
        // Dropping S1 shifts S2 to the second position in Data, so the name Data-2 no longer
        // appears. The reused monitor reports Data-2 as Missing, with its earlier port 2 and empty
        // serial, model and size.
        m.Write("IntelVROCCli.txt", volumes + "--DISKS IN VOLUME: Data --\n\n" + Disk("0-0", "S0", 0) + Disk("0-2", "S2", 2) + "--DISKS IN VOLUME: Boot --\n\n" + Disk("0-3", "S3", 3));
        RAIDDiskProperty missing = monitor.GetRAIDDiskStatus().Single(d => d.Name == "Data-2");
        Assert.Equal(("Missing", 2, "", "", ""), (missing.Status, missing.Port, missing.SerialNumber, missing.Model, missing.Size));
    }

    [Fact]
    public async Task BmcBoardReadsItsSensorsThroughIpmiAndAnUnsupportedPowerIndicatorEndsItsTask()
    {
        using Machine m = new();
        JObject profile = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DeviceProfile", "DeviceProfile[SIPC-7200A].json")));
        // Sets every Method value in the copied profile to BMC and marks PowerIndicator
        // unsupported. The profile is then saved under the TESTBOARD1 name that the baseboard
        // ConfigOptions entry carries.
        foreach (JProperty method in profile.Descendants().OfType<JProperty>().Where(p => p.Name == "Method").ToList())
        {
            method.Value = "BMC";
        }
        profile["PowerIndicator"]!["Supported"] = false;
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "DeviceProfile", "DeviceProfile[TESTBOARD1].json"), profile.ToString());
        m.WriteHost("Win32_BaseBoard", "root/CIMV2", new { ConfigOptions = new[] { "TESTBOARD1 rev 2" } });
        // Sensor lines take the form name|value|status|. Chassis Status has an empty value and
        // status ok.
        m.Write("ipmi-sdr.txt", "VCORE Temp|61|ok|\nDIMM Temp|40.5|ok|\nSystem Temp|33|ok|\nVCCIN CPU|1.79|ok|\nVDDQ ABC|1.2|ok|\nP12V|11.9|ok|\nChassis Status||ok|\n");

        // The 40.5 DIMM reading shows as 40, and PCIE Slot reports -1, with no line in this text
        // for it.
        Assert.Equal(["CPU 61", "Memory 40", "Mainboard 33", "PCIE Slot -1"], new TemperatureMonitor().GetTemperatureStatus().Select(t => $"{t.Name} {t.Temperature}"));
        Assert.Equal(["CPU 1.79", "Memory 1.2", "Mainboard 11.9"], new VoltageMonitor().GetVoltageStatus().Select(v => $"{v.Name} {v.Voltage}"));
        Assert.Equal("OK", Assert.Single(new ChassisIntrusionMonitor().GetChassisIntrusionStatus()).Status);

        await Machine.PrepareWmi();
        // With PowerIndicator unsupported, the task is already completed when the call returns. It
        // records Support as false and creates no configuration.
        Task powerIndicatorTask = new PowerIndicatorMonitorTask().MonitorAsync(CancellationToken.None);
        Assert.True(powerIndicatorTask.IsCompletedSuccessfully);
        Assert.False(m.Instance("PM_PowerIndicator", "Power Indicator")["Support"]!.GetValue<bool>());
        Assert.Empty(m.Instances("PM_PowerIndicatorConfiguration"));

        // The reader returns 1 when PSU1 is ok and PSU2 is ns, and 2 when PSU1 is cr and PSU2 is
        // ok.
        m.Write("ipmi-sdr.txt", "PSU1 Vin|230|ok|\nPSU2 Vin||ns|\n");
        Assert.Equal(1, new BMCPowerIndicatorReader().GetPowerIndicatorData());
        m.Write("ipmi-sdr.txt", "PSU1 Vin||cr|\nPSU2 Vin|230|ok|\n");
        Assert.Equal(2, new BMCPowerIndicatorReader().GetPowerIndicatorData());
        // The BMC temperature reader rejects Fan as a sensor name.
        Assert.Throws<ArgumentException>(() => new BMCTemperatureReader("Fan"));
    }

    [Fact]
    public async Task ConfigurationIsCreatedOnTheFirstRunKeptWithItsSettingsAndRemovedForItemsThatAreGone()
    {
        using Machine m = new();
        await Machine.PrepareWmi();
        await Machine.RunCycle(new NetworkMonitorTask().MonitorAsync);
        // The first cycle creates a configuration for each adapter, with EnableAlarm false.
        Assert.Equal(["Ethernet", "Ethernet 2"], m.Instances("PM_NetworkConfiguration").Select(c => (string)c["Name"]!));
        Assert.All(m.Instances("PM_NetworkConfiguration"), c => Assert.False((bool)c["EnableAlarm"]!));

        m.Edit("PM_NetworkConfiguration", c => (string)c["Name"] == "Ethernet", m.BasicAlarm());
        // Ethernet 2 is renamed to Ethernet 5 in the host data before a second cycle runs. That
        // cycle removes the Ethernet 2 configuration and adds one for Ethernet 5, while Ethernet
        // keeps its edited alarm setting.
        m.Edit("Win32_NetworkAdapter", a => (string)a["NetConnectionID"] == "Ethernet 2", new JsonObject { ["NetConnectionID"] = "Ethernet 5" }, "root/CIMV2");
        await Machine.PrepareWmi();
        await Machine.RunCycle(new NetworkMonitorTask().MonitorAsync);

        Assert.Equal(["Ethernet", "Ethernet 5"], m.Instances("PM_NetworkConfiguration").Select(c => (string)c["Name"]!));
        Assert.True((bool)m.Instance("PM_NetworkConfiguration", "Ethernet")["EnableAlarm"]!);
    }
}
