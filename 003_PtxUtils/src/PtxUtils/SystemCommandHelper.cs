namespace PtxUtils
{
    /// <summary>
    /// Utils done to support tethered scripture app download project on Linux.
    /// </summary>
    public static class SystemCommandHelper
    {
        /// <summary>
        /// Returns null if the process cannot start or exits non-zero, otherwise its whole standard
        /// output.
        /// </summary>
        public static string RunCommand(string command, string args)
        {
            using var cmdInfo = new System.Diagnostics.Process();
            cmdInfo.StartInfo.FileName = command;
            cmdInfo.StartInfo.Arguments = args;
            cmdInfo.StartInfo.UseShellExecute = false;
            cmdInfo.StartInfo.RedirectStandardOutput = true;
            try
            {
                cmdInfo.Start();
            }
            catch
            {
                return null;
            }

            // Output is read before waiting for exit, so a command filling the pipe buffer can go on.
            var output = cmdInfo.StandardOutput.ReadToEnd();
            cmdInfo.WaitForExit();
            if (cmdInfo.ExitCode != 0)
                return null;
            return output;
        }
    }
}
