/*
 * Reads processor load from WMI namespace root/CIMV2 through ORMi's WMIHelper and
 * Win32PerfFormattedDataPerfOSProcessor rows. GetCPUStatus takes the row named _Total as the
 * whole-machine figure, and GetProcessorStatus turns every other row into a per-processor entry.
 */
using ORMi;
using ProactiveMonitoringLibrary.WMI.Property;
using ProactiveMonitoringLibrary.WMI.Win32_WMI;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.MonitorItem
{
    [SupportedOSPlatform("windows")]
    public class CpuMonitor
    {
        public static CPUProperty GetCPUStatus()
        {
            Win32PerfFormattedDataPerfOSProcessor total = new WMIHelper("root/CIMV2").Query<Win32PerfFormattedDataPerfOSProcessor>().FirstOrDefault(x => x.Name == "_Total");

            // ProcessorCount comes from the .NET runtime, not from the WMI rows.
            return new CPUProperty
            {
                Name = "Total",
                ProcessorCount = Environment.ProcessorCount,
                Utilization = total.PercentProcessorTime
            };
        }

        public static List<ProcessorProperty> GetProcessorStatus()
        {
            return new WMIHelper("root/CIMV2").Query<Win32PerfFormattedDataPerfOSProcessor>()
                .Where(x => x.Name != "_Total")
                .Select((processor, index) => new ProcessorProperty
                {
                    Name = (index + 1).ToString(),
                    Utilization = processor.PercentProcessorTime
                })
                .ToList();
        }
    }
}
