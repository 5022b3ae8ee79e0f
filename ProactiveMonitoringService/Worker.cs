/*
 * A hosted background service that first sets up the custom WMI namespace and classes, then runs
 * twelve monitor loops in parallel until the host stops. The loops start only after WMI setup has
 * returned, and all of them share the host's stopping token. ExecuteAsync finishes only when every
 * loop has ended.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ProactiveMonitoringLibrary.MonitorItem;
using ProactiveMonitoringLibrary.WMI;
using ProactiveMonitoringLibrary.WMI.DataProvider;
using ProactiveMonitoringLibrary.WMI.EventWatcher;
using ProactiveMonitoringLibrary.WMI.Property;
using ProactiveMonitoringService.Tasks;
using System;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;

namespace ProactiveMonitoringService
{
    [SupportedOSPlatform("windows")]
    public class Worker : BackgroundService
    {
        private readonly ILogger<Worker> _logger;
        private readonly CPUMonitorTask _cpuMonitorTask;
        private readonly DiskMonitorTask _diskMonitorTask;
        private readonly MemoryMonitorTask _memoryMonitorTask;
        private readonly NetworkMonitorTask _networkMonitorTask;
        private readonly PartitionMonitorTask _partitionMonitorTask;
        private readonly PowerIndicatorMonitorTask _powerIndicatorMonitorTask;
        private readonly RAIDDiskMonitorTask _raidDiskMonitorTask;
        private readonly RAIDMonitorTask _raidMonitorTask;
        private readonly SerialPortMonitorTask _serialPortMonitorTask;
        private readonly TemperatureMonitorTask _temperatureMonitorTask;
        private readonly VoltageMonitorTask _voltageMonitorTask;
        private readonly ChassisIntrusionMonitorTask _chassisIntrusionMonitorTask;
        
        /// <summary>
        /// Each monitor task object is created once here; the loops build their own helper objects
        /// the first time they run.
        /// </summary>
        public Worker(ILogger<Worker> logger)
        {
            _logger = logger;
            _cpuMonitorTask = new CPUMonitorTask();
            _diskMonitorTask = new DiskMonitorTask();
            _memoryMonitorTask = new MemoryMonitorTask();
            _networkMonitorTask = new NetworkMonitorTask();
            _partitionMonitorTask = new PartitionMonitorTask();
            _powerIndicatorMonitorTask = new PowerIndicatorMonitorTask();
            _raidDiskMonitorTask = new RAIDDiskMonitorTask();
            _raidMonitorTask = new RAIDMonitorTask();
            _serialPortMonitorTask = new SerialPortMonitorTask();
            _temperatureMonitorTask = new TemperatureMonitorTask();
            _voltageMonitorTask = new VoltageMonitorTask();
            _chassisIntrusionMonitorTask = new ChassisIntrusionMonitorTask();
        }

        /// <summary>
        /// Each monitor task owns its own loop and its own provider/watcher instances.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            await EnsureWmiReadyAsync(stoppingToken);
            // EnsureWmiReadyAsync also returns normally when the token is cancelled before setup
            // succeeds, so this check keeps the loops from starting in that case.
            if (stoppingToken.IsCancellationRequested) return;

            // Task.Run unwraps the async delegate, so cpuTask completes when the loop itself ends;
            // passing stoppingToken means a loop is never started if the token is already
            // cancelled.
            var cpuTask = Task.Run(() => _cpuMonitorTask.MonitorAsync(stoppingToken), stoppingToken);
            var diskTask = Task.Run(() => _diskMonitorTask.MonitorAsync(stoppingToken), stoppingToken);
            var memoryTask = Task.Run(() => _memoryMonitorTask.MonitorAsync(stoppingToken), stoppingToken);
            var networkTask = Task.Run(() => _networkMonitorTask.MonitorAsync(stoppingToken), stoppingToken);
            var partitionTask = Task.Run(() => _partitionMonitorTask.MonitorAsync(stoppingToken), stoppingToken);
            var powerIndicatorTask = Task.Run(() => _powerIndicatorMonitorTask.MonitorAsync(stoppingToken), stoppingToken);
            var raidDiskTask = Task.Run(() => _raidDiskMonitorTask.MonitorAsync(stoppingToken), stoppingToken);
            var raidTask = Task.Run(() => _raidMonitorTask.MonitorAsync(stoppingToken), stoppingToken);
            var serialPortTask = Task.Run(() => _serialPortMonitorTask.MonitorAsync(stoppingToken), stoppingToken);
            var temperatureTask = Task.Run(() => _temperatureMonitorTask.MonitorAsync(stoppingToken), stoppingToken);
            var voltageTask = Task.Run(() => _voltageMonitorTask.MonitorAsync(stoppingToken), stoppingToken);
            var chassisIntrusionTask = Task.Run(() => _chassisIntrusionMonitorTask.MonitorAsync(stoppingToken), stoppingToken);

            // Waits for every loop. On shutdown the loops end as cancelled inside their delays, so
            // this await throws. The power indicator loop can end early on its own by breaking,
            // and that does not stop the others.
            await Task.WhenAll(cpuTask, diskTask, memoryTask, networkTask, partitionTask, powerIndicatorTask, raidDiskTask, raidTask, serialPortTask, temperatureTask, voltageTask, chassisIntrusionTask);
        }

        /// <summary>
        /// Ensure the custom WMI namespace and classes exist, retrying until WMI is usable.
        /// </summary>
        private static async Task EnsureWmiReadyAsync(CancellationToken token)
        {
            // Retries until setup succeeds or the token is cancelled; on cancellation the method
            // returns normally with nothing set up.
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Existing classes are deleted before the namespace and classes are created,
                    // so every start rebuilds them. A failure after the delete repeats the whole
                    // sequence, delete included, on the next try.
                    PM_WMI.DeleteWMIClasses();
                    PM_WMI.CreateWMINamespace(@"root\SelmeriaIPC");
                    PM_WMI.CreateWMIClasses();
                    return;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    // Any other failure is treated as WMI not being ready yet: only the message is
                    // printed, and the sequence is retried after 5 seconds.
                    Console.WriteLine("EnsureWmiReady: WMI not ready, retrying in 5s: " + ex.Message);
                    // Cancellation during this wait returns instead of throwing, so ExecuteAsync
                    // sees a normal return and relies on its own token check.
                    try { await Task.Delay(5000, token); }
                    catch (OperationCanceledException) { return; }
                }
            }
        }
    }
}
