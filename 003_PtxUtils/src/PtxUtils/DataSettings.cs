using System;
using System.Configuration;
using System.Linq;
using PtxUtils.Extensions;

namespace PtxUtils
{
	/// <summary>
	/// Application settings seen through the interface T. Default is the one process-wide
	/// settings object: the class in this assembly that derives from DataSettings{T}.
	/// </summary>
	public abstract class DataSettings<T> : ApplicationSettingsBase where T : class
	{
		private static readonly Lazy<T> defaultInstance = new Lazy<T>(() =>
			(T)Activator.CreateInstance(typeof(DataSettings<T>).Assembly.GetTypes()
				.Single(t => !t.IsAbstract && t.IsSubclassOf(typeof(DataSettings<T>)))));

		public static T Default
		{
			get { return defaultInstance.Value; }
		}

		/// <summary>
		/// Saves the settings, tolerating a locked or briefly unreadable settings file.
		/// </summary>
		public void SafeSave()
		{
			SettingsExtensions.SafeSave(this);
		}
	}
}
