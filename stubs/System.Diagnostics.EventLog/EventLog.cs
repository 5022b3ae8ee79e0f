// Stand-in for the Windows Event Log on machines without it.
// Sources live in $STUB_MACHINE/eventlog/sources.txt (source TAB log name, one a line);
// entries go to $STUB_MACHINE/eventlog/<log name>.log
// (time TAB type TAB event ID TAB source TAB message, one a line).
#nullable enable

namespace System.Diagnostics
{
    public enum EventLogEntryType
    {
        Error = 1,
        Warning = 2,
        Information = 4,
        SuccessAudit = 8,
        FailureAudit = 16,
    }

    public class EventSourceCreationData
    {
        public EventSourceCreationData(string source, string logName)
        {
            Source = source;
            LogName = logName;
        }

        public string Source { get; set; }
        public string LogName { get; set; }
    }

    public class EventLog : IDisposable
    {
        private static readonly object Lock = new();
        private readonly string _logName;

        public EventLog(string logName)
        {
            _logName = logName;
        }

        public string Source { get; set; } = "";

        public static bool SourceExists(string source)
        {
            lock (Lock)
            {
                return FindLogName(source) is not null;
            }
        }

        /// <summary>
        /// A source that is already registered returns here silently; the real
        /// EventLog.CreateEventSource throws an ArgumentException instead.
        /// </summary>
        public static void CreateEventSource(EventSourceCreationData data)
        {
            lock (Lock)
            {
                if (FindLogName(data.Source) is not null)
                {
                    return;
                }
                File.AppendAllText(Path.Combine(Folder(), "sources.txt"), $"{data.Source}\t{data.LogName}\n");
            }
        }

        /// <summary>
        /// Neither checks nor registers the source: the line goes to the file of the log named in
        /// the constructor, whereas the real WriteEntry registers a missing source first.
        /// </summary>
        public void WriteEntry(string message, EventLogEntryType type, int eventID)
        {
            if (string.IsNullOrEmpty(Source))
            {
                throw new ArgumentException("Source property was not set before writing to the event log.");
            }
            string line = string.Join('\t',
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), type, eventID, OneLine(Source), OneLine(message));
            lock (Lock)
            {
                File.AppendAllText(Path.Combine(Folder(), _logName + ".log"), line + "\n");
            }
        }

        /// <summary>
        /// Close and Dispose do nothing here; the real class releases its event log handles.
        /// </summary>
        public void Close()
        {
        }

        public void Dispose()
        {
        }

        private static string Folder()
        {
            string machine = Environment.GetEnvironmentVariable("STUB_MACHINE")
                ?? throw new InvalidOperationException("STUB_MACHINE is not set: it must name the stand-in machine folder.");
            string folder = Path.Combine(machine, "eventlog");
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static string? FindLogName(string source)
        {
            string path = Path.Combine(Folder(), "sources.txt");
            if (!File.Exists(path))
            {
                return null;
            }
            foreach (string line in File.ReadLines(path))
            {
                string[] parts = line.Split('\t');
                if (parts.Length >= 2 && string.Equals(parts[0], source, StringComparison.OrdinalIgnoreCase))
                {
                    return parts[1];
                }
            }
            return null;
        }

        private static string OneLine(string text) =>
            text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Replace('\t', ' ');
    }
}
