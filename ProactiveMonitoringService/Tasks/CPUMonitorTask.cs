/*
 * Every 10 seconds reads CPU data, writes it to WMI through a provider, and hands the overall CPU
 * status to a watcher; processor status is only written, never watched. A failure anywhere in a
 * cycle is printed and skips the rest of that cycle.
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
    public class CPUMonitorTask
    {
        /// <summary>
        /// Monitor, update, and watch CPU status until cancellation is requested.
        /// </summary>
        /// <param name="token">Token used to stop the monitoring loop gracefully.</param>
        /// <returns>A task that completes when monitoring stops.</returns>
        public async Task MonitorAsync(CancellationToken token)
        {
            CPUProvider cpuProvider = null;
            CPUWatcher cpuWatcher = null;

            while (!token.IsCancellationRequested)
            {
                try
                {
                    // If a constructor throws, the variable stays null and ??= tries again on the
                    // next cycle; instances that were built are reused.
                    cpuProvider ??= new CPUProvider();
                    cpuWatcher ??= new CPUWatcher();

                    var cpuStatus = CpuMonitor.GetCPUStatus();
                    cpuProvider.UpdateToWMI(cpuStatus);
                    cpuWatcher.OnWMIEventArrived(cpuStatus);

                    var processorStatus = CpuMonitor.GetProcessorStatus();
                    cpuProvider.UpdateToWMI(processorStatus);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"CPUMonitorTask cycle failed: {ex}");
                }

                // This wait is outside the try, so cancellation during it throws
                // TaskCanceledException and ends the method as cancelled.
                await Task.Delay(10000, token);
            }
        }
    }
}
