/*
 * Publishes CPU utilization to WMI. The constructor registers one aggregate instance named "Total"
 * and one instance per logical processor, named "1", "2" and so on. Each UpdateToWMI overload
 * writes a reading only when it differs from the last value it recorded. Those recorded values are
 * static, so all CPUProvider objects share them.
 */
using ORMi;
using ProactiveMonitoringLibrary.WMI.Property;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI.DataProvider
{
    [SupportedOSPlatform("windows")]
    public class CPUProvider
    {
        /// <summary>
        /// Starts at 0 to match the "Total" instance registered with Utilization 0, so a first
        /// reading of 0 is never written.
        /// </summary>
        private static int _cpuTempData = 0;
        private static List<int> _processorTempData = [];

        public CPUProvider()
        {
            var helper = new WMIHelper(@"root/SelmeriaIPC");
            CPUProperty cpuProperty = new()
            {
                Name = "Total",
                ProcessorCount = Environment.ProcessorCount,
                Utilization = 0
            };
            helper.AddInstance(cpuProperty);
            for (int i = 0; i < cpuProperty.ProcessorCount; i++)
            {
                ProcessorProperty processorProperty = new()
                {
                    Name = (i + 1).ToString(),
                    Utilization = 0
                };
                _processorTempData.Add(processorProperty.Utilization);
                helper.AddInstance(processorProperty);
            }
        }

        public void UpdateToWMI(CPUProperty cpuInstance)
        {
            var helper = new WMIHelper(@"root/SelmeriaIPC");
            if (_cpuTempData != cpuInstance.Utilization)
            {
                helper.UpdateInstance(cpuInstance);
                _cpuTempData = cpuInstance.Utilization;
            }
        }

        public void UpdateToWMI(List<ProcessorProperty> processorInstances)
        {
            var count = 0;
            var helper = new WMIHelper(@"root/SelmeriaIPC");
            foreach (ProcessorProperty processorInstance in processorInstances)
            {
                // Readings are matched by position, not by Name. The list passed in must follow
                // the constructor's processor order, and a list longer than _processorTempData
                // makes the indexer throw.
                if (_processorTempData[count] != processorInstance.Utilization)
                {
                    helper.UpdateInstance(processorInstance);
                    _processorTempData[count] = processorInstance.Utilization;
                }
                count++;
            }
        }
    }
}
