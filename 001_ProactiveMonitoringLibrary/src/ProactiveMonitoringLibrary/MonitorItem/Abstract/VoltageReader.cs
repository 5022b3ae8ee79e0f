using ProactiveMonitoringLibrary.DeviceProfile;
using ProactiveMonitoringLibrary.MonitorPluginManager;

namespace ProactiveMonitoringLibrary.MonitorItem.Abstract
{
    public abstract class VoltageReader
    {
        /* Get voltage virtual protection method */
        public virtual double GetVoltageData()
        {
            return 0.0;
        }
    }
}
