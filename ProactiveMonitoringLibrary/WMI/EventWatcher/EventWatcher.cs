/*
 * Base class for the watchers. It holds the settings and state shapes they copy WMI data into, a
 * shared Windows event logger, and the alarm logic. Threshold watchers call CheckLowerAlarm and
 * CheckUpperAlarm once per reading and pass their state by ref, so counters and flags carry over
 * between readings. Those methods call the virtual Create*EventLog hooks, which subclasses
 * override to write the messages, and start an external program through ExecuteAlarmOutput. Status
 * watchers keep only BasicAlarmChecking flags and call ExecuteAlarmOutput directly.
 */
using System;
using System.Diagnostics;
using System.Runtime.Versioning;

namespace ProactiveMonitoringLibrary.WMI.EventWatcher;

public class EventWatcher
{
    /// <summary>
    /// Settings for comparing one numeric reading against a lower and an upper bound. The
    /// thresholds are ints and are converted to the reading's type at compare time.
    /// </summary>
    public class ThresholdAlarmConfiguration
    {
        public string Name { get; set; }
        public bool EnableLowerAlarm { get; set; }
        public bool EnableUpperAlarm { get; set; }
        public bool EnableGracePeriod { get; set; }
        public int LowerThreshold { get; set; }
        public int UpperThreshold { get; set; }
        /// <summary>
        /// The number of consecutive out-of-range readings needed before an alarm fires; it is only
        /// consulted when EnableGracePeriod is set.
        /// </summary>
        public int GracePeriod { get; set; }
        public string LowerAlarmProgramPath { get; set; }
        public string UpperAlarmProgramPath { get; set; }
        public bool EnableEventLog { get; set; }
    }

    /// <summary>
    /// Settings for an on/off status check, matched to a device by Name.
    /// </summary>
    public class BasicAlarmConfiguration
    {
        public string Name { get; set; }
        public bool EnableAlarm { get; set; }
        public string AlarmProgramPath { get; set; }
        public bool EnableEventLog { get; set; }
    }

    /// <summary>
    /// State for one threshold watcher: counts of consecutive out-of-range readings, and whether
    /// each alarm program has already run.
    /// </summary>
    public class ThresholdAlarmChecking
    {
        public string Name { get; set; }
        public int LowerPeriodCount { get; set; }
        public int UpperPeriodCount { get; set; }
        public bool LowerAlarmFlag { get; set; }
        public bool UpperAlarmFlag { get; set; }
    }

    public class BasicAlarmChecking
    {
        public string Name { get; set; }
        public bool AlarmFlag { get; set; }
    }

    /// <summary>
    /// One logger per watcher instance, used both by the overrides and by the status checks.
    /// </summary>
    protected readonly WindowsEventLogger Logger = new();

    /// <summary>
    /// Empty by default; it is only called when EnableEventLog is set and the alarm condition
    /// holds.
    /// </summary>
    protected virtual void CreateLowerEventLog(ThresholdAlarmConfiguration configuration, string value)
    {

    }

    protected virtual void CreateUpperEventLog(ThresholdAlarmConfiguration configuration, string value)
    {

    }

    protected virtual void CreateCompareEventLog(ThresholdAlarmConfiguration configuration, string value)
    {

    }

    /// <summary>
    /// Reaching the bound counts, so a reading equal to LowerThreshold triggers just as one below
    /// it does. Convert.ChangeType turns the int threshold into T so that CompareTo compares values
    /// of the same type.
    /// </summary>
    protected void CheckLowerAlarm<T>(ThresholdAlarmConfiguration configuration, ref ThresholdAlarmChecking checking, T value) where T : IComparable<T>
    {
        if (configuration.EnableLowerAlarm)
        {
            if (value.CompareTo((T)Convert.ChangeType(configuration.LowerThreshold, typeof(T))) <= 0)
            {
                if (configuration.EnableGracePeriod)
                {
                    checking.LowerPeriodCount++;

                    // Example: with GracePeriod 3, threshold 10 and readings 5, 5, 5, the counts
                    // are 1, 2 and 3, and the third reading logs and starts the program. A
                    // GracePeriod of 0 or 1 fires on the first low reading.
                    if (checking.LowerPeriodCount >= configuration.GracePeriod)
                    {
                        if (configuration.EnableEventLog)
                        {
                            CreateLowerEventLog(configuration, value.ToString());
                        }

                        // The flag limits the program to one launch per low streak, while the log
                        // entry repeats on every low reading once the grace period has passed.
                        if (!string.IsNullOrWhiteSpace(configuration.LowerAlarmProgramPath) && !checking.LowerAlarmFlag)
                        {
                            ExecuteAlarmOutput(configuration.LowerAlarmProgramPath);
                            checking.LowerAlarmFlag = true;
                        }

                        // Pins the counter at GracePeriod so it cannot keep growing. The next low
                        // reading raises it above GracePeriod again and fires immediately.
                        checking.LowerPeriodCount = configuration.GracePeriod;
                    }
                }
                else
                {
                    if (configuration.EnableEventLog)
                    {
                        CreateLowerEventLog(configuration, value.ToString());
                    }

                    if (!string.IsNullOrWhiteSpace(configuration.LowerAlarmProgramPath) && !checking.LowerAlarmFlag)
                    {
                        ExecuteAlarmOutput(configuration.LowerAlarmProgramPath);
                        checking.LowerAlarmFlag = true;
                    }
                }
            }
        }

        // Runs for every reading after the check above. Once the alarm is off or the reading rises
        // strictly above the threshold, the streak and flag reset, so the next low reading
        // restarts the grace period and can launch the program again.
        if (!configuration.EnableLowerAlarm || value.CompareTo((T)Convert.ChangeType(configuration.LowerThreshold, typeof(T))) > 0)
        {
            checking.LowerPeriodCount = 0;
            checking.LowerAlarmFlag = false;
        }
    }

    protected void CheckUpperAlarm<T>(ThresholdAlarmConfiguration configuration, ref ThresholdAlarmChecking checking, T value) where T : IComparable<T>
    {
        if (configuration.EnableUpperAlarm)
        {
            // Mirrors the lower check: a reading equal to UpperThreshold counts as over.
            if (value.CompareTo((T)Convert.ChangeType(configuration.UpperThreshold, typeof(T))) >= 0)
            {
                if (configuration.EnableGracePeriod)
                {
                    checking.UpperPeriodCount++;

                    if (checking.UpperPeriodCount >= configuration.GracePeriod)
                    {
                        if (configuration.EnableEventLog)
                        {
                            CreateUpperEventLog(configuration, value.ToString());
                        }

                        if (!string.IsNullOrWhiteSpace(configuration.UpperAlarmProgramPath) && !checking.UpperAlarmFlag)
                        {
                            ExecuteAlarmOutput(configuration.UpperAlarmProgramPath);
                            checking.UpperAlarmFlag = true;
                        }

                        checking.UpperPeriodCount = configuration.GracePeriod;
                    }
                }
                else
                {
                    if (configuration.EnableEventLog)
                    {
                        CreateUpperEventLog(configuration, value.ToString());
                    }

                    if (!string.IsNullOrWhiteSpace(configuration.UpperAlarmProgramPath) && !checking.UpperAlarmFlag)
                    {
                        ExecuteAlarmOutput(configuration.UpperAlarmProgramPath);
                        checking.UpperAlarmFlag = true;
                    }
                }
            }
        }

        // Only a reading strictly below the threshold resets; a reading exactly at UpperThreshold
        // keeps the streak.
        if (!configuration.EnableUpperAlarm || value.CompareTo((T)Convert.ChangeType(configuration.UpperThreshold, typeof(T))) < 0)
        {
            checking.UpperPeriodCount = 0;
            checking.UpperAlarmFlag = false;
        }
    }

    /// <summary>
    /// Starts the program or file without waiting for it; UseShellExecute lets the path be anything
    /// the shell can open.
    /// </summary>
    protected static void ExecuteAlarmOutput(string alarmOutputPath)
    {
        try
        {
            Console.WriteLine("Executing alarm output: " + alarmOutputPath);
            // Dispose only releases the Process handle, and the started program keeps running.
            // Start can return null under shell execution, which is why the null-conditional call
            // is used.
            Process.Start(new ProcessStartInfo
            {
                FileName = alarmOutputPath,
                UseShellExecute = true,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Normal
            })?.Dispose();
        }
        catch (Exception ex)
        {
            // Launch failures are printed and swallowed, so the caller still sets its alarm flag
            // and does not try again during the same streak.
            Console.WriteLine("Error executing alarm output: " + ex.Message);
        }
    }
}
