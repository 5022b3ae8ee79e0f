/*
 * Writes entries to the Windows event log under one event source. The source is registered on
 * first construction if it does not exist, and the log name and source name are the same string.
 */
using System.Diagnostics;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI.EventWatcher
{
    [SupportedOSPlatform("windows")]
    public class WindowsEventLogger
    {
        private readonly string _source;
        private readonly string _name;

        public WindowsEventLogger()
        {
            _name = "Proactive Monitoring";
            _source = "Proactive Monitoring";
            // Registering an event source normally requires administrative rights, so the first
            // construction on a machine should run elevated.
            if (!EventLog.SourceExists(_source))
            {
                EventLog.CreateEventSource(new EventSourceCreationData(_source, _name));
            }
        }

        public void WriteToWindowsEvent(string message, EventLogEntryType type, int eventID)
        {
            // Opens a new EventLog for each write, and the using declaration disposes it, so no
            // handle is held between calls.
            using var eventLog = new EventLog(_name)
            {
                Source = _source
            };
            eventLog.WriteEntry(message, type, eventID);
            eventLog.Close();
        }
    }
}
