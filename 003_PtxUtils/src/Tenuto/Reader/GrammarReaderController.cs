using System;
using System.Xml;

namespace Tenuto.Reader
{
	/// <summary>
	/// error should not return, so an implementation must throw or otherwise stop; returning from
	/// warning lets reading carry on.
	/// </summary>
	public interface GrammarReaderController
	{
		/// <summary>inform the controller that an error has occurred.
		/// This method is called when a fatal error is detected.
		/// This method should not return.
		/// </summary>
		void error( String msg, IXmlLineInfo location );
		
		/// <summary>inform the controller that  a warning condition has occurred.
		/// This method is called when a potential sytax error is detected.
		/// This method can return, and if it does the detected error will be ignored.
		/// Relax verifier does not call the warning method, but future implementation may
		/// generate warning errors.
		/// </summary>
		void warning( String msg, IXmlLineInfo location );
	}
}
