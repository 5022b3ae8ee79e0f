/*
 * Runs external command-line tools as child processes and returns what they print to standard
 * output. CliManager.Execute starts the program by name, with no shell and no window, optionally
 * feeds text to its standard input, reads the output to the end and waits for exit. The small
 * public classes each fix one program name (ipmitool, rstcli64, IntelVROCCli, diskpart) and pass
 * their arguments through unchanged. Standard error is not redirected.
 */
using System.Diagnostics;

namespace ProactiveMonitoringLibrary.MonitorPluginManager
{
    internal static class CliManager
    {
        /* Run a command line program found on PATH and return its standard output */
        public static string Execute(string fileName, string arguments, string input = null)
        {
            using Process process = new()
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = arguments,
                    RedirectStandardInput = input != null,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };
            process.Start();
            if (input != null)
            {
                process.StandardInput.Write(input);
                // Closing standard input marks the end of input, so a tool that reads until then,
                // such as diskpart fed a script, does not wait for more.
                process.StandardInput.Close();
            }
            // Output is read to the end before WaitForExit because a child whose output pipe fills
            // up blocks on writing and would never exit while the parent waits for it.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    public static class IPMIManager
    {
        public static string ExecuteIPMICli(string arguments) => CliManager.Execute("ipmitool", arguments);
    }

    public static class RstCliManager
    {
        public static string ExecuteRstCli(string arguments) => CliManager.Execute("rstcli64", arguments);
    }

    public static class IntelVROCCliManager
    {
        public static string ExecuteIntelVROCCli(string arguments) => CliManager.Execute("IntelVROCCli", arguments);
    }

    public class DiskPartManager
    {
        public DiskPartManager(string command)
        {
        }

        /* Run diskpart with the command and exit on its standard input */
        public string SendCommand(string command) => CliManager.Execute("diskpart", "", $"{command}\nexit\n");
    }
}
