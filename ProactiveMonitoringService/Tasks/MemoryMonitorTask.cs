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
    public class MemoryMonitorTask
    {
        /// <summary>
        /// Monitor, update, and watch memory status until cancellation is requested.
        /// </summary>
        /// <param name="token">Token used to stop the monitoring loop gracefully.</param>
        /// <returns>A task that completes when monitoring stops.</returns>
        public async Task MonitorAsync(CancellationToken token)
        {
            // No monitor instance is kept because MemoryMonitor.GetMemoryStatus is static.
            // Provider and watcher are built lazily, so a constructor failure is retried next
            // cycle.
            MemoryProvider memoryProvider = null;
            MemoryWatcher memoryWatcher = null;

            while (!token.IsCancellationRequested)
            {
                try
                {
                    memoryProvider ??= new MemoryProvider();
                    memoryWatcher ??= new MemoryWatcher();

                    var memoryStatus = MemoryMonitor.GetMemoryStatus();
                    memoryProvider.UpdateToWMI(memoryStatus);
                    memoryWatcher.OnWMIEventArrived(memoryStatus);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"MemoryMonitorTask cycle failed: {ex}");
                }

                // There are 60 s between cycles. Cancellation ends the delay with an exception
                // that leaves the method.
                await Task.Delay(60000, token);
            }
        }
    }
}
