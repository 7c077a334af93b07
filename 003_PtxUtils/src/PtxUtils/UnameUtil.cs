/*
 * Caches the output of uname -m, or null on failure, as Machine.
 */
namespace PtxUtils
{
	public static class UnameUtil
	{
		static UnameUtil()
		{
			Machine = SystemCommandHelper.RunCommand("uname", "-m");
		}

		public static string Machine { get; private set; }
	}
}
