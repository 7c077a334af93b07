/*
 * Gives a DatatypeBuilder for a base type name, or a Datatype by local name.
 */
using System;

namespace org.relaxng.datatype
{
	public interface DatatypeLibrary
	{
		DatatypeBuilder CreateDatatypeBuilder(String baseTypeLocalName);
		Datatype CreateDatatype(String localTypeName);
	}
}
