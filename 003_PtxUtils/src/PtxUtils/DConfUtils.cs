/*
 * Runs the dconf tool with "read" for a setting key and returns its standard output. ScaleFactor
 * reads one fixed key once, trims line breaks and caches the text, so the empty result of a failed
 * start is cached as well.
 */
using System.Diagnostics;

namespace PtxUtils
{
    public class DConfUtils
    {
        private static string _scaleFactor;
        public static string ScaleFactor
        {
            get { return _scaleFactor ?? (_scaleFactor = Read("/com/ubuntu/user-interface/scale-factor").Trim(new[] { '\n', '\r' })); }
        }

        public static string Read(string confSetting)
        {
            using var p = new Process();

            p.StartInfo.FileName = "dconf";
            p.StartInfo.Arguments = string.Format("read '{0}'", (confSetting ?? string.Empty).Replace("'", "'\\''"));
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;

            try
            {
                p.Start();
            }
            catch
            {

                // Any failure to start, such as dconf being absent, yields an empty string instead
                // of an exception.
                return string.Empty;
            }
            // The output is read before waiting for exit, so output that fills the pipe can't keep
            // the process from exiting.
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();

            return output;
        }

    }
}
