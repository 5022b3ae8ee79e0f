/*
 * Polls voltage status every 10 seconds, writes the list to WMI and passes the same list to the
 * watcher. The monitor, provider and watcher are made on first use and reused; an exception at any
 * step is printed and skips the rest of that cycle.
 */
using ProactiveMonitoringLibrary.MonitorItem;
using ProactiveMonitoringLibrary.WMI.DataProvider;
using ProactiveMonitoringLibrary.WMI.EventWatcher;
using System;
using System.Threading.Tasks;
using System.Runtime.Versioning;
using System.Threading;

namespace ProactiveMonitoringService.Tasks
{
    [SupportedOSPlatform("windows")]
    public class VoltageMonitorTask
    {
        /// <summary>
        /// Monitor, update, and watch voltage status until cancellation is requested.
        /// </summary>
        /// <param name="token">Token used to stop the monitoring loop gracefully.</param>
        /// <returns>A task that completes when monitoring stops.</returns>
        public async Task MonitorAsync(CancellationToken token)
        {
            VoltageMonitor voltageMonitor = null;
            VoltageProvider voltageProvider = null;
            VoltageWatcher voltageWatcher = null;

            while (!token.IsCancellationRequested)
            {
                try
                {
                    // A throwing constructor leaves the variable null, so the next cycle tries
                    // again.
                    voltageMonitor ??= new VoltageMonitor();
                    voltageProvider ??= new VoltageProvider();
                    voltageWatcher ??= new VoltageWatcher();

                    var voltageStatusList = voltageMonitor.GetVoltageStatus();
                    // This runs before the watcher call; a failed write means the watcher skips
                    // this cycle's list.
                    voltageProvider.UpdateToWMI(voltageStatusList);
                    voltageWatcher.OnWMIEventArrived(voltageStatusList);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"VoltageMonitorTask cycle failed: {ex}");
                }

                // Cancellation during this wait throws outside the catch.
                await Task.Delay(10000, token);
            }
        }
    }
}
