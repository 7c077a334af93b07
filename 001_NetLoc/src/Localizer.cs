using System.Resources;

namespace NetLoc
{
	/// <summary>
	/// Looks up localized text.
	/// </summary>
	public class Localizer
	{
		/// <summary>
		/// Returns the localized form of the given text. Currently the text is returned unchanged.
		/// </summary>
		/// <param name="text">The text to localize.</param>
		/// <returns>The localized text.</returns>
		public static string Str(string text)
		{
			// Null and empty input come back as given; callers get exactly the reference they
			// passed in.
			return text;
		}
	}
}
