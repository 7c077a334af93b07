namespace PtxUtils
{
	/// <summary>
	/// Container for objects to use as callbacks when a hyperlink is clicked or a context
	/// menu is opened.
	/// These callbacks are implemented outside PtxUtils because some of the functions have
	/// dependancies on other projects. These functions can be set in the app to avoid the
	/// circular project dependancy issue.
	/// </summary>
	public class UsageTrackingCallbacks
	{
		/// <summary>
		/// There is one process-wide handler shared by all callers. Until Initialize is called,
		/// both tracking methods do nothing.
		/// </summary>
		private static IUsageTrackingCallbackHandler callbackHandler;

		/// <summary>
		/// Set the handler that receives the usage callbacks
		/// </summary>
		public static void Initialize(IUsageTrackingCallbackHandler handler)
		{
			callbackHandler = handler;
		}

		/// <summary>
		/// Callback method used when hypelinks are clicked in the WebBrowser control
		/// </summary>
		/// <param name="sender">object sending the event</param>
		/// <param name="targetLink">URL of the hyperlink target</param>
		public static void BeforeNavigateUsage(object sender, string targetLink)
		{
			if (callbackHandler != null)
				callbackHandler.TrackBeforeNavigate(sender, targetLink);
		}

		/// <summary>
		/// Callback method used when a context menu is opened
		/// </summary>
		public static void ContextMenuUsage(object owner, object menu)
		{
			if (callbackHandler != null)
				callbackHandler.TrackContextMenu(owner, menu);
		}
	}
}
