/*
 * Polls network status every 30 seconds, writes the resulting list to WMI and forwards it to the
 * watcher. One monitor, provider and watcher are created on first use and shared by all cycles; an
 * exception in any step is printed and skips that cycle's later steps.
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
    public class NetworkMonitorTask
    {
        /// <summary>
        /// Monitor, update, and watch network status until cancellation is requested.
        /// </summary>
        /// <param name="token">Token used to stop the monitoring loop gracefully.</param>
        /// <returns>A task that completes when monitoring stops.</returns>
        public async Task MonitorAsync(CancellationToken token)
        {
            NetworkMonitor networkMonitor = null;
            NetworkProvider networkProvider = null;
            NetworkWatcher networkWatcher = null;

            while (!token.IsCancellationRequested)
            {
                try
                {
                    // If a constructor throws here, the variable stays null and construction is
                    // tried again on the next cycle.
                    networkMonitor ??= new NetworkMonitor();
                    networkProvider ??= new NetworkProvider();
                    networkWatcher ??= new NetworkWatcher();

                    var networkStatusList = networkMonitor.GetNetworkStatus();
                    networkProvider.UpdateToWMI(networkStatusList);
                    networkWatcher.OnWMIEventArrived(networkStatusList);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"NetworkMonitorTask cycle failed: {ex}");
                }

                // A cancelled token makes this wait throw, ending the task as cancelled; the while
                // condition only catches cancellation between cycles.
                await Task.Delay(30000, token);
            }
        }
    }
}
