/*
 * Once a minute reads serial port status through a static call and writes it to WMI; there is no
 * watcher, so this loop only publishes the data.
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
    public class SerialPortMonitorTask
    {
        /// <summary>
        /// Exceptions in a cycle are printed and the loop continues; a cancelled token ends it
        /// during the delay with TaskCanceledException.
        /// </summary>
        public async Task MonitorAsync(CancellationToken token)
        {
            SerialPortProvider serialPortProvider = null;

            while (!token.IsCancellationRequested)
            {
                try
                {
                    serialPortProvider ??= new SerialPortProvider();

                    var serialPortStatusList = SerialPortMonitor.GetSerialPortStatus();
                    serialPortProvider.UpdateToWMI(serialPortStatusList);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"SerialPortMonitorTask cycle failed: {ex}");
                }

                await Task.Delay(60000, token);
            }
        }
    }
}
