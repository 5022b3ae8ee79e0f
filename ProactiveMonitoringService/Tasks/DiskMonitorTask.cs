/*
 * Every 15 seconds collects disk health as a list of DiskProperty items, stores the list in WMI,
 * then passes it to the watcher. The three helper objects are built on first use and kept, and an
 * exception from any step is printed so polling continues.
 */
using ProactiveMonitoringLibrary.MonitorItem;
using ProactiveMonitoringLibrary.WMI.DataProvider;
using ProactiveMonitoringLibrary.WMI.EventWatcher;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.Versioning;
using System.Threading;

namespace ProactiveMonitoringService.Tasks
{
    [SupportedOSPlatform("windows")]
    public class DiskMonitorTask
    {
        /// <summary>
        /// Monitor, update, and watch disk health status until cancellation is requested.
        /// </summary>
        /// <param name="token">Token used to stop the monitoring loop gracefully.</param>
        /// <returns>A task that completes when monitoring stops.</returns>
        public async Task MonitorAsync(CancellationToken token)
        {
            DiskMonitor diskMonitor = null;
            DiskProvider diskProvider = null;
            DiskWatcher diskWatcher = null;
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Objects built before a failed cycle survive it; only those still null are
                    // constructed again.
                    diskMonitor ??= new DiskMonitor();
                    diskProvider ??= new DiskProvider();
                    diskWatcher ??= new DiskWatcher();

                    List<ProactiveMonitoringLibrary.WMI.Property.DiskProperty> diskList = diskMonitor.GetDiskHealthStatus();
                    diskProvider.UpdateToWMI(diskList);
                    diskWatcher.OnWMIEventArrived(diskList);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"DiskMonitorTask cycle failed: {ex}");
                }
                // This wait is outside the try, so a cancelled token makes it throw and ends the
                // loop as cancelled instead of through the while check.
                await Task.Delay(15000, token);
            }
        }
    }
}
