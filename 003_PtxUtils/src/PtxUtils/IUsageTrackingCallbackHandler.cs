namespace PtxUtils
{
	/// <summary>
	/// Receives the usage callbacks of <see cref="UsageTrackingCallbacks"/>; the application
	/// implements it and hands it to UsageTrackingCallbacks.Initialize.
	/// </summary>
	public interface IUsageTrackingCallbackHandler
	{
		void TrackBeforeNavigate(object sender, string targetLink);

		void TrackContextMenu(object owner, object menu);
	}
}
