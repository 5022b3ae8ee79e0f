/*
 * Every 10 seconds fetches RAID disk status, writes the list to WMI, then lets the watcher process
 * it. The monitor, provider and watcher persist across cycles once created, and any exception in a
 * cycle is printed to the console without stopping the loop.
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
    public class RAIDDiskMonitorTask
    {
        /// <summary>
        /// Monitor, update, and watch RAID disk status until cancellation is requested.
        /// </summary>
        /// <param name="token">Token used to stop the monitoring loop gracefully.</param>
        /// <returns>A task that completes when monitoring stops.</returns>
        public async Task MonitorAsync(CancellationToken token)
        {
            RAIDDiskMonitor raidDiskMonitor = null;
            RAIDDiskProvider raidDiskProvider = null;
            RAIDDiskWatcher raidDiskWatcher = null;

            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Construction is retried each cycle until it succeeds, because a throwing
                    // constructor leaves its variable null.
                    raidDiskMonitor ??= new RAIDDiskMonitor();
                    raidDiskProvider ??= new RAIDDiskProvider();
                    raidDiskWatcher ??= new RAIDDiskWatcher();

                    var raidDiskStatusList = raidDiskMonitor.GetRAIDDiskStatus();
                    raidDiskProvider.UpdateToWMI(raidDiskStatusList);
                    raidDiskWatcher.OnWMIEventArrived(raidDiskStatusList);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"RAIDDiskMonitorTask cycle failed: {ex}");
                }

                // Cancellation during this wait throws TaskCanceledException outside the try, so
                // the method ends as cancelled.
                await Task.Delay(10000, token);
            }
        }
    }
}
