/*
 * AddParameter takes name/value pairs with a ValidationContext; CreateDatatype yields a Datatype.
 */
using System;

namespace org.relaxng.datatype
{
	
	public interface DatatypeBuilder
	{
		void  AddParameter(String name, String strValue, ValidationContext context);
		Datatype CreateDatatype();
	}
}
