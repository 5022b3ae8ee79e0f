/*
 * Once a minute asks a chassis intrusion monitor for a status list, writes it to WMI through the
 * provider, then gives the same list to the watcher. The monitor, provider and watcher are created
 * on first use and then reused, so any state they hold carries over between polls.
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
    public class ChassisIntrusionMonitorTask
    {
        /// <summary>
        /// Monitor, update, and watch chassis intrusion status until cancellation is requested.
        /// </summary>
        /// <param name="token">Token used to stop the monitoring loop gracefully.</param>
        /// <returns>A task that completes when monitoring stops.</returns>
        public async Task MonitorAsync(CancellationToken token)
        {
            ChassisIntrusionMonitor chassisIntrusionMonitor = null;
            ChassisIntrusionProvider chassisIntrusionProvider = null;
            ChassisIntrusionWatcher chassisIntrusionWatcher = null;

            while (!token.IsCancellationRequested)
            {
                try
                {
                    // A throwing constructor leaves its variable null, so creation is tried again
                    // after the next 60 second wait.
                    chassisIntrusionMonitor ??= new ChassisIntrusionMonitor();
                    chassisIntrusionProvider ??= new ChassisIntrusionProvider();
                    chassisIntrusionWatcher ??= new ChassisIntrusionWatcher();

                    var chassisIntrusionStatusList = chassisIntrusionMonitor.GetChassisIntrusionStatus();
                    // The WMI write runs before the watcher; if it throws, the watcher misses this
                    // cycle's list.
                    chassisIntrusionProvider.UpdateToWMI(chassisIntrusionStatusList);
                    chassisIntrusionWatcher.OnWMIEventArrived(chassisIntrusionStatusList);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"ChassisIntrusionMonitorTask cycle failed: {ex}");
                }

                // Cancellation here throws TaskCanceledException outside the catch.
                await Task.Delay(60000, token);
            }
        }
    }
}
