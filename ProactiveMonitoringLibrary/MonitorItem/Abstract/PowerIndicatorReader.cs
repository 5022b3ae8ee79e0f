/*
 * Reads a two-bit power indicator in which bit 0 is the first source and bit 1 the second. The
 * base reader returns 0. The SuperIO reader queries two address/offset pairs from its profile
 * through a native HwMonitor call, and the BMC reader checks the status of the PSU1 and PSU2 input
 * sensors over IPMI.
 */
using ProactiveMonitoringLibrary.DeviceProfile;
using ProactiveMonitoringLibrary.MonitorPluginManager;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace ProactiveMonitoringLibrary.MonitorItem.Abstract
{
    public abstract class PowerIndicatorReader
    {
        /* Get power indicator virtual protection method */
        public virtual int GetPowerIndicatorData()
        {
            return 0;
        }
    }

    public class SuperIOPowerIndicatorReader : PowerIndicatorReader
    {
        /* SuperIO power indicator device profile configuration */
        private readonly PowerIndicatorDeviceProfile.SuperIOConfiguration _config;

        /* Constructor */
        public SuperIOPowerIndicatorReader(PowerIndicatorDeviceProfile.SuperIOConfiguration config) => _config = config;

        /* Get SuperIO power indicator status */
        public override int GetPowerIndicatorData()
        {
            int indicator = 0;
            // The bool results are discarded and the same variable is reused for both calls, so
            // P1's value must be copied into p1 before the second call writes to it.
            _ = GetPowerIndicator(_config.P1Address, _config.P1Offset, ref indicator);
            int p1 = indicator;
            _ = GetPowerIndicator(_config.P2Address, _config.P2Offset, ref indicator);
            // P2 is shifted into bit 1 and P1 stays in bit 0, so P1=1 and P2=0 gives 1, while both
            // set gives 3.
            return (indicator << 1) | p1;
        }

        /* SuperIO power indicator sensor library import */
        [DllImport("HwMonitor.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool GetPowerIndicator([In] int address, [In] int offset, [In, Out] ref int lpPowerIndicator);
    }

    public class BMCPowerIndicatorReader : PowerIndicatorReader
    {
        /* Get BMC power indicator status (override parent class method) */
        public override int GetPowerIndicatorData()
        {
            int val = 0;
            int val2 = 0;

            /* Get IPMI response data */
            string responseString = IPMIManager.ExecuteIPMICli("sdr get \"PSU1 Vin\"");
            var match = Regex.Match(responseString, @"Status\s*:(.*)", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                // The regex finds "Status" in any case, but the value test is an exact,
                // case-sensitive "ok". So "Status : ok" sets the bit, while "Status : OK" leaves
                // it 0.
                if (match.Groups[1].Value.Trim() == "ok")
                {
                    val = 1;
                }
            }

            responseString = IPMIManager.ExecuteIPMICli("sdr get \"PSU2 Vin\"");
            match = Regex.Match(responseString, @"Status\s*:(.*)", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                if (match.Groups[1].Value.Trim() == "ok")
                {
                    val2 = 1;
                }
            }
            return (val2 << 1) | val;
        }
    }

}
