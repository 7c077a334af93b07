/*
 * Reports whether an internet connection is active. On Windows it asks the wininet
 * InternetGetConnectedState call, and on any other platform it answers true.
 */
using System.Runtime.InteropServices;

namespace PtxUtils
{
    public class InternetConnection
    {
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int description, int reservedValue);

        public static bool InternetConnectionActive()
        {
            if (Platform.IsWindows)
            {
                int description;
                return InternetGetConnectedState(out description, 0);
            }
            else
            {
                return true;
            }
        }
    }
}
