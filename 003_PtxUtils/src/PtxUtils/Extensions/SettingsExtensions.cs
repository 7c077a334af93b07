using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;

namespace PtxUtils.Extensions
{
	/// <summary>
	/// Defines an extension for saving settings
	/// </summary>
	public static class SettingsExtensions
    {
		/// <summary>
		/// Calls save. If there is an issue, we'll try it again after waiting for 10 ms, and if it
		/// fails after 3 tries, we'll just ignore it. A locked file is ignored straight away. We don't
		/// want to crash to the user if we are simply unable to save.
		/// </summary>
		public static void SafeSave(this ApplicationSettingsBase settings)
		{
			var tryCounter = 1;
			while(true) {
				try {
					settings.Save();
					break;
				}catch(Exception ex) {
					// Other exception types are rethrown. An IOException ends the attempt at once;
					// a configuration or XML error is retried, for at most three attempts with 10
					// ms between them.
					if(ex is ConfigurationException || ex is IOException || ex is XmlException) {
						if(ex is IOException) {
							Trace.TraceWarning("File locked when saving Configuration file - ignoring save");
							break;
						}
						if(tryCounter >= 3) {
							Trace.TraceWarning("Couldn't save configuration after three tries - ignoring save");
							break;
						}
						Thread.Sleep(10);
					}else {
						throw;
					}
				}
				++tryCounter;
			}
		}

    }
}
