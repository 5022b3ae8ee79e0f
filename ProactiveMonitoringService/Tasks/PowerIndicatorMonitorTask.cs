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
    public class PowerIndicatorMonitorTask
    {
        /// <summary>
        /// Monitor, update, and watch power indicator status until cancellation is requested.
        /// </summary>
        /// <param name="token">Token used to stop the monitoring loop gracefully.</param>
        /// <returns>A task that completes when monitoring stops.</returns>
        public async Task MonitorAsync(CancellationToken token)
        {
            PowerIndicatorMonitor powerIndicatorMonitor = null;
            PowerIndicatorProvider powerIndicatorProvider = null;
            PowerIndicatorWatcher powerIndicatorWatcher = null;

            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Built before the support check below, so construction runs and must succeed
                    // before the flag is read. A constructor failure is retried next cycle.
                    powerIndicatorMonitor ??= new PowerIndicatorMonitor();
                    powerIndicatorProvider ??= new PowerIndicatorProvider();
                    powerIndicatorWatcher ??= new PowerIndicatorWatcher();

                    // Gracefully exit if the platform doesn't support this monitor
                    if (PowerIndicatorMonitor._supportedConfig.Supported == false)
                    {
                        // Leaving here skips the delay and completes the task normally. This
                        // monitor then stays stopped until the service restarts, while Worker
                        // keeps waiting on the other tasks.
                        break;
                    }

                    var powerIndicatorStatus = powerIndicatorMonitor.GetPowerIndicatorStatus();
                    powerIndicatorProvider.UpdateToWMI(powerIndicatorStatus);
                    powerIndicatorWatcher.OnWMIEventArrived(powerIndicatorStatus);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"PowerIndicatorMonitorTask cycle failed: {ex}");
                }

                await Task.Delay(60000, token);
            }
        }
    }
}
