/*
 * Runs lsb_release -a once, on first use of the class, and parses four values from its output.
 * Each line is matched by its leading label, and its value is the text after the last colon,
 * trimmed. If the command returns null, all four values stay null.
 */
using System;
using System.Linq;

namespace PtxUtils
{
    public static class LsbReleaseUtil
    {
        public static string DistributorID { get; private set; }
        public static string Description { get; private set; }
        public static string Release { get; private set; }
        public static string Codename { get; private set; }

        static LsbReleaseUtil()
        {
            var result = SystemCommandHelper.RunCommand("lsb_release", "-a");
            if (result == null)
                return;

            var lines = result.Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                var split = line.Split(new[] {':'});
                // Lines without a colon are skipped. A value that itself holds a colon keeps only
                // its last part, so "Description: A: B" gives "B".
                if (split != null && split.Count() >= 2)
                {
                    if (line.StartsWith("Distributor ID"))
                    {
                        DistributorID = split.Last().Trim();
                    }
                    else if (line.StartsWith("Description"))
                    {
                        Description = split.Last().Trim();
                    }
                    else if (line.StartsWith("Release"))
                    {
                        Release = split.Last().Trim();
                    }
                    else if (line.StartsWith("Codename"))
                    {
                        Codename = split.Last().Trim();
                    }
                }
            }
        }
    }
}
