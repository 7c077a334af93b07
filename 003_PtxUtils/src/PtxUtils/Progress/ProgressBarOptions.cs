/*
 * Two flags for progress control auto-sizing and whether its border shows.
 */
namespace PtxUtils.Progress
{
	[StableAPI]
	public sealed class ProgressBarOptions
	{
		[StableAPI]
		public bool AutoSizeControlToProgressBar = false;

		[StableAPI]
		public bool ShowProgressControlBorder = true;
	}
}
