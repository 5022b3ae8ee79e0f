/*
 * Once a minute reads partition status through the static PartitionMonitor.GetPartitionStatus,
 * writes it to WMI and passes it to the watcher. Only the provider and watcher are instances, made
 * on first use and reused.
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
    public class PartitionMonitorTask
    {
        /// <summary>
        /// Monitor, update, and watch partition status until cancellation is requested.
        /// </summary>
        /// <param name="token">Token used to stop the monitoring loop gracefully.</param>
        /// <returns>A task that completes when monitoring stops.</returns>
        public async Task MonitorAsync(CancellationToken token)
        {
            PartitionProvider partitionProvider = null;
            PartitionWatcher partitionWatcher = null;

            while (!token.IsCancellationRequested)
            {
                try
                {
                    // A failed construction leaves the variable null, so ??= tries again next
                    // cycle.
                    partitionProvider ??= new PartitionProvider();
                    partitionWatcher ??= new PartitionWatcher();

                    var partitionStatusList = PartitionMonitor.GetPartitionStatus();
                    // If the WMI write throws, the watcher does not see this cycle's list.
                    partitionProvider.UpdateToWMI(partitionStatusList);
                    partitionWatcher.OnWMIEventArrived(partitionStatusList);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"PartitionMonitorTask cycle failed: {ex}");
                }

                // Cancellation here throws outside the catch and ends the method.
                await Task.Delay(60000, token);
            }
        }
    }
}
