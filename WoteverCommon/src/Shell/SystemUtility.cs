using System.Diagnostics;

namespace WoteverCommon.Shell
{
    public static class SystemUtility
    {
        /// <summary>
        /// Starts a program, document or URL through the shell, without asking for raised rights.
        /// </summary>
        public static void ExecuteProcessUnElevated(string command) => ExecuteProcessUnElevated(command, "", null);

        public static void ExecuteProcessUnElevated(string command, string arguments, string workingDirectory)
        {
            Process.Start(new ProcessStartInfo(command, arguments ?? "") { UseShellExecute = true, WorkingDirectory = workingDirectory ?? "" });
        }
    }
}
