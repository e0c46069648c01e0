using System;
using System.Diagnostics;
using System.Reflection;

namespace Cyrarel.Machine
{
    /// <summary>
    /// For running native commands from shells.
    /// </summary>
    public static class Terminal
    {
        /// <summary>
        /// Runs a new command as a process.
        /// </summary>
        public static void RunCommand(string command)
        {
            GetOutput(command);
        }

        /// <summary>
        /// Runs a new command as a process and returns the output from it.
        /// </summary>
        public static string GetOutput(string command)
        {
            // Any failure to start or read the shell gives an empty string, so callers parsing the
            // output get empty matches instead of exceptions.
            try
            {
                var info = new ProcessStartInfo("cmd", "/c " + command)
                {
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using var process = new Process()
                {
                    StartInfo = info
                };

                process.Start();

                // Reads stdout to the end, which blocks until the command closes its output;
                // stderr is not redirected.
                return process.StandardOutput.ReadToEnd();
            }
            catch
            {
                return "";
            }
        }

        public static void TerminateProcess(string processName)
        {
            try
            {
                // Quotes and percent signs are stripped so the name cannot close the quoted
                // argument or trigger cmd variable expansion.
                var safeName = (processName ?? "").Replace("\"", "").Replace("%", "");
                Terminal.RunCommand("taskkill /IM \"" + safeName + "\" /F");
            }
            catch (TargetInvocationException)
            {}
        }
    }
}
