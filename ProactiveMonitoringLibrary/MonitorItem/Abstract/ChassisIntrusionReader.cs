/*
 * Reports chassis intrusion as a string. The base reader always answers "OK". The BMC reader is
 * bound to one IPMI command when it is constructed, and on each call it runs that command through
 * IPMIManager and scans the reply for a physical-security assertion.
 */
using ProactiveMonitoringLibrary.MonitorPluginManager;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ProactiveMonitoringLibrary.MonitorItem.Abstract
{
    public abstract class ChassisIntrusionReader
    {
        /* Get chassis intrusion virtual protection method */
        public virtual string GetChassisIntrusionData()
        {
            return "OK";
        }
    }

    public class BMCChassisIntrusionReader : ChassisIntrusionReader
    {
        /*  BMC chassis intrusion IPMI command */
        private static readonly Dictionary<string, string> IPMICommands = new()
        {
            { "Host", "sdr get \"Chassis Status\"" },
        };
        private readonly string _cmd;

        /* Constructor */
        public BMCChassisIntrusionReader(string component)
        {
            /* Assign chassis intrusion command */
            if (IPMICommands.TryGetValue(component, out string cmd))
            {
                _cmd = cmd;
            }
            else
            {
                // Keys are matched case-sensitively, so only the exact string "Host" is accepted,
                // and any other component fails at construction.
                throw new ArgumentException($"Unsupported component: {component}");
            }
        }
        /* Get chassis intrusion status */
        public override string GetChassisIntrusionData()
        {
            string responseString = IPMIManager.ExecuteIPMICli(_cmd);
            // (.*) stops at the end of the line, so only the text after the colon on the
            // "Assertion Events" line is checked; if that line is missing or lacks "Physical
            // Security", the result is "OK".
            var match = Regex.Match(responseString, @"Assertion Events\s*:(.*)", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                if (match.Groups[1].Value.Trim().Contains("Physical Security", StringComparison.OrdinalIgnoreCase))
                {
                    return "Chassis Intrusion Detected.";
                }
            }
            return "OK";
        }
    }
}
