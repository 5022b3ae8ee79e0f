/*
 * Polls RAID status every 10 seconds, writes the list to WMI and passes it to the watcher, using
 * helper objects that are built on first use and then reused.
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
    public class RAIDMonitorTask
    {
        /// <summary>
        /// Runs until the token is cancelled. Exceptions in a cycle are printed and the loop
        /// continues, but cancellation during the delay ends the method with TaskCanceledException.
        /// </summary>
        public async Task MonitorAsync(CancellationToken token)
        {
            RAIDMonitor raidMonitor = null;
            RAIDProvider raidProvider = null;
            RAIDWatcher raidWatcher = null;

            while (!token.IsCancellationRequested)
            {
                try
                {
                    raidMonitor ??= new RAIDMonitor();
                    raidProvider ??= new RAIDProvider();
                    raidWatcher ??= new RAIDWatcher();

                    var raidStatusList = raidMonitor.GetRAIDStatus();
                    // The watcher runs only after a successful WMI write.
                    raidProvider.UpdateToWMI(raidStatusList);
                    raidWatcher.OnWMIEventArrived(raidStatusList);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"RAIDMonitorTask cycle failed: {ex}");
                }

                await Task.Delay(10000, token);
            }
        }
    }
}
