/*
 * Returns the DatatypeLibrary for a given namespace URI string.
 */
using System;

namespace org.relaxng.datatype
{
	public interface DatatypeLibraryFactory
	{
		DatatypeLibrary createDatatypeLibrary(String namespaceURI);
	}
}
