/*
 * Every 10 seconds asks the temperature monitor for a status list, writes it into WMI through the
 * provider, then hands it to the watcher. The helper objects are created on first use and kept for
 * all later cycles, and any exception in a cycle is printed so the next poll still happens.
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
    public class TemperatureMonitorTask
    {
        /// <summary>
        /// Monitor, update, and watch temperature status until cancellation is requested.
        /// </summary>
        /// <param name="token">Token used to stop the monitoring loop gracefully.</param>
        /// <returns>A task that completes when monitoring stops.</returns>
        public async Task MonitorAsync(CancellationToken token)
        {
            TemperatureMonitor temperatureMonitor = null;
            TemperatureProvider temperatureProvider = null;
            TemperatureWatcher temperatureWatcher = null;

            while (!token.IsCancellationRequested)
            {
                try
                {
                    // If a constructor throws, its variable stays null and is built again after
                    // the next 10 second wait.
                    temperatureMonitor ??= new TemperatureMonitor();
                    temperatureProvider ??= new TemperatureProvider();
                    temperatureWatcher ??= new TemperatureWatcher();

                    var temperatureStatusList = temperatureMonitor.GetTemperatureStatus();
                    temperatureProvider.UpdateToWMI(temperatureStatusList);
                    temperatureWatcher.OnWMIEventArrived(temperatureStatusList);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"TemperatureMonitorTask cycle failed: {ex}");
                }

                // This wait is outside the try, so cancellation here ends the method as cancelled.
                await Task.Delay(10000, token);
            }
        }
    }
}
